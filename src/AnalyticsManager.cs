/*
 * A singleton MonoBehaviour that forwards analytics calls to an IAnalytics implementation and logs
 * event names along the way. The implementation is created and initialized in Start, so every
 * method, focus changes included, drops calls made before Start through its null check. Android
 * analytics is always the implementation chosen here, and it is initialized with the serialized
 * context.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;

public class AnalyticsManager: MonoBehaviour
{
    private static AnalyticsManager _instance = null;
    public static AnalyticsManager instance { get { return _instance; } }

    [SerializeField]
    private AnalyticsContext _context = null;

    private IAnalytics _analytics = null;

    private void Awake()
    {        
        _instance = this;
    }

    private void Start()
    {
        _analytics = new AnalyticsAndroid();

        if (_analytics != null)
            _analytics.Initialize(_context);
    }

    public void LogPurchaseEvent(IAPContext iapContext_, Product product_)
    {
        if (_analytics != null)
        {
            Utils.log("AnalyticsManager::LogPurchaseEvent(): " + iapContext_.sku);
            _analytics.LogPurchaseEvent(iapContext_, product_);
        }
    }

    public void LogEvent(string name_, Dictionary<string, string> parameters_ = null)
    {
        if (_analytics != null)
        {
            Utils.log("AnalyticsManager::LogEvent(): " + name_);
            _analytics.LogEvent(name_, parameters_);
        }
    }

    public void LogConversionEvent(string name_, Dictionary<string, string> parameters_)
    {
        if (_analytics != null)
        {
            Utils.log("AnalyticsManager::LogConversionEvent(): " + name_);
            _analytics.LogConversionEvent(name_, parameters_);
        }
    }

    public void SetUserProperty(string name_, string property_)
    {
        if (_analytics != null)
        {
            _analytics.SetUserProperty(name_, property_);
        }
    }

    // Check for application focus
    private void OnApplicationFocus(bool focus_)
    {
        if(_analytics != null)
        {
            _analytics.HandleApplicationFocus(focus_);
        }
    }
}
