namespace TapjoyUnity
{
	public class TapjoyCallbacksSample : TapjoyRuntimeCallbacks
	{
        /// <summary>
        /// An empty string supplies no user id.
        /// </summary>
        public override string GetFyberUserId()
        {
            // Use your own user id, null or an empty string
            return string.Empty;
        }
    }
}
