// Stand-in for Firebase Analytics (Firebase.Analytics.FirebaseAnalytics, Parameter): prints each event and user property.
using System.Collections.Generic;
using UnityEngine;

namespace Firebase.Analytics
{
    public class Parameter
    {
        internal readonly string name;
        internal readonly string value;

        public Parameter(string parameterName, string parameterValue)
        {
            name = parameterName;
            value = parameterValue;
        }
    }

    /// <summary>
    /// Calls only write a log line in this stub, whereas Firebase Analytics records events and
    /// properties for upload.
    /// </summary>
    public static class FirebaseAnalytics
    {
        public static void LogEvent(string name)
        {
            Debug.Log("[Firebase Analytics] LogEvent: " + name);
        }

        public static void LogEvent(string name, params Parameter[] parameters)
        {
            List<string> pairs = new List<string>();
            foreach (Parameter parameter in parameters)
                pairs.Add(parameter.name + "=" + parameter.value);
            Debug.Log("[Firebase Analytics] LogEvent: " + name + " {" + string.Join(", ", pairs) + "}");
        }

        public static void SetUserProperty(string name, string property)
        {
            Debug.Log("[Firebase Analytics] SetUserProperty: " + name + "=" + property);
        }
    }
}
