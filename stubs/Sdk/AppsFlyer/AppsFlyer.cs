// Stand-in for the AppsFlyer Unity plug-in (AppsFlyer): tracks nothing.
using System.Collections.Generic;

/// <summary>
/// Every method here has an empty body and tracks nothing, whereas the AppsFlyer plug-in sends
/// launches and events to the AppsFlyer service.
/// </summary>
public static class AppsFlyer
{
	public static void setAppsFlyerKey(string key) { }
	public static void setAppID(string appID) { }
	public static void setCustomerUserID(string id) { }
	public static void trackAppLaunch() { }
	public static void trackEvent(string eventName, string eventValue) { }
	public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues) { }
}
