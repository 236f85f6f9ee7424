// Stand-in for Unity Analytics (UnityEngine.Analytics.AnalyticsEvent, AnalyticsResult): prints each custom event.
using System.Collections.Generic;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult
    {
        Ok
    }

    public static class AnalyticsEvent
    {
        /// <summary>
        /// Nothing is sent, unlike Unity Analytics, and the result is always Ok.
        /// </summary>
        public static AnalyticsResult Custom(string customEventName, IDictionary<string, object> eventData = null)
        {
            List<string> pairs = new List<string>();
            if (eventData != null)
            {
                foreach (KeyValuePair<string, object> pair in eventData)
                    pairs.Add(pair.Key + "=" + pair.Value);
            }
            Debug.Log("[Unity Analytics] Custom: " + customEventName + " {" + string.Join(", ", pairs) + "}");
            return AnalyticsResult.Ok;
        }
    }
}
