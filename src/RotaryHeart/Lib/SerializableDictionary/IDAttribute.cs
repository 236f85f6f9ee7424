/*
 * Field-only attribute carrying a string identifier, set by the constructor and read through Id.
 */
using System;

namespace RotaryHeart.Lib.SerializableDictionary
{
	[AttributeUsage(AttributeTargets.Field)]
	public class IDAttribute : System.Attribute
	{
		private string _id;
		public string Id { get { return _id; } }

		public IDAttribute(string id)
		{
			_id = id;
		}
	}
}
