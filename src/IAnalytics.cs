/*
 * Contract for an analytics backend: it is initialized with a context, then logs plain, conversion
 * and purchase events, sets user properties and receives application focus changes.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine.Purchasing;

public interface IAnalytics
{
	void Initialize(AnalyticsContext context_);

	void LogEvent(string name_, Dictionary<string, string> parameters_ = null);

	void LogConversionEvent(string name_, Dictionary<string, string> parameters_);

	void LogPurchaseEvent(IAPContext iapContext_, Product product_);
	
	void SetUserProperty(string name_, string property_);
	
	void HandleApplicationFocus(bool focus_);
}
