/*
 * Exposes the Audience Network SDK build string as a static property.
 */
namespace AudienceNetwork
{
	public class SdkVersion
	{
		public static string Build
		{
			get
			{
				return "5.0.1";
			}
		}
	}
}
