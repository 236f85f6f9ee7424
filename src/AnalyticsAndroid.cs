/*
 * Sends analytics to three services: Firebase, Unity Analytics and AppsFlyer. Initialize registers
 * AppsFlyer and records the result of Firebase's dependency check. Until that check reports
 * Available, Firebase calls are skipped, while Unity Analytics events are still sent. Conversion
 * events go only to AppsFlyer. Purchase events are sent as AppsFlyer receipt validation, which
 * unwraps the product's Google Play receipt into its payload json and signature.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.Purchasing;

public class AnalyticsAndroid : IAnalytics
{
    [Serializable]
    private struct GooglePurchaseReceipt
    {
        public string Payload;
    }    

    [Serializable]
    private struct GooglePurchasePayload
    {
        public string json;
        public string signature;
    }

    /// <summary>
    /// This starts as unavailable, so any Firebase logging before Initialize is skipped.
    /// </summary>
    private Firebase.DependencyStatus _firebaseStatus = Firebase.DependencyStatus.UnavailableOther;

    public void Initialize(AnalyticsContext context_)
    {
        // register with appsFlyer
        AppsFlyer.setAppID(context_.AppsFlier.AppID);
        AppsFlyer.init(context_.AppsFlier.DevKey);

        // register with firebase
        _firebaseStatus = Firebase.FirebaseApp.CheckDependencies();
    }

    public void LogEvent(string name_, Dictionary<string, string> parameters_ = null)
    {
        // Firebase is used only when the dependency check succeeded; the string parameters become
        // Firebase Parameter objects.
        if(_firebaseStatus == Firebase.DependencyStatus.Available)
        {
            if(parameters_ != null)
            {
                List<Firebase.Analytics.Parameter> parameters = new List<Firebase.Analytics.Parameter>();

                foreach(KeyValuePair<string, string> pair in parameters_)
                {
                    parameters.Add(new Firebase.Analytics.Parameter(pair.Key, pair.Value));
                }

                Firebase.Analytics.FirebaseAnalytics.LogEvent(name_, parameters.ToArray());
            }
            else
            {
                Firebase.Analytics.FirebaseAnalytics.LogEvent(name_);
            }
        }

        // Unity Analytics gets the same event whatever the Firebase status, with its values
        // widened to object.
        if(parameters_ != null)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();

            foreach (KeyValuePair<string, string> pair in parameters_)
            {
                parameters.Add(pair.Key, pair.Value);                
            }

            AnalyticsEvent.Custom(name_, parameters);
        }
        else
        {
            AnalyticsEvent.Custom(name_);
        }
    }

    public void LogConversionEvent(string name_, Dictionary<string, string> parameters_)
    {
        AppsFlyer.trackRichEvent(name_, parameters_);
    }

    public void LogPurchaseEvent(IAPContext iapContext_, Product product_)
    {
        try
        {
            string keyPart1 = "YOUR_GOOGLE_PLAY_";
            string keyPart2 = "LICENSE_PUBLIC_KEY_";
            string keyPart3 = "PLACEHOLDER";

            Utils.log("AnalyticsAndroid: Validate Receipt: " + iapContext_.sku);

            // appsflyer needs the json payload extracted from the product
            GooglePurchaseReceipt googleReceipt = JsonUtility.FromJson<GooglePurchaseReceipt>(product_.receipt);
            GooglePurchasePayload googlePayload = JsonUtility.FromJson<GooglePurchasePayload>(googleReceipt.Payload);

            // The license key is joined from three parts. The cost is sent as its default string
            // form, with the currency fixed to USD.
            AppsFlyer.validateReceipt(keyPart1 + keyPart2 + keyPart3, googlePayload.json, googlePayload.signature, iapContext_.cost.ToString(), "USD", null);
        }
        catch(Exception e)
        {
            Utils.log("AnalyticsAndroid: Validate Receipt: ERROR: " + e);            
        }
    }

    public void SetUserProperty(string name_, string property_)
    {
        if(_firebaseStatus == Firebase.DependencyStatus.Available)
        {
            Firebase.Analytics.FirebaseAnalytics.SetUserProperty(name_, property_);            
        }
    }

    public void HandleApplicationFocus(bool focus_)
    {

    }
}
