// Stand-in for the AppsFlyer attribution SDK's Unity plugin (global static AppsFlyer): prints what the game sends.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Every call here only writes a log line, whereas the AppsFlyer plugin sends the data to its
/// servers.
/// </summary>
public static class AppsFlyer
{
    public static void setAppID(string appID)
    {
        Debug.Log("[AppsFlyer] setAppID: " + appID);
    }

    public static void init(string devKey)
    {
        Debug.Log("[AppsFlyer] init: " + devKey);
    }

    public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
    {
        Debug.Log("[AppsFlyer] trackRichEvent: " + eventName + " " + describe(eventValues));
    }

    public static void validateReceipt(string publicKey, string purchaseData, string signature, string price, string currency, Dictionary<string, string> extraParams = null)
    {
        Debug.Log("[AppsFlyer] validateReceipt: " + purchaseData + ", price " + price + " " + currency + " " + describe(extraParams));
    }

    public static void updateServerUninstallToken(string token)
    {
        Debug.Log("[AppsFlyer] updateServerUninstallToken: " + token);
    }

    private static string describe(Dictionary<string, string> values)
    {
        if (values == null)
            return "{}";
        List<string> pairs = new List<string>();
        foreach (KeyValuePair<string, string> pair in values)
            pairs.Add(pair.Key + "=" + pair.Value);
        return "{" + string.Join(", ", pairs) + "}";
    }
}
