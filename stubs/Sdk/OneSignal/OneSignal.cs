// Stand-in for the OneSignal push plug-in (OneSignal): registers nothing; no notification ever arrives.
using System.Collections.Generic;

public static class OneSignal
{
	public delegate void NotificationReceived(string message, Dictionary<string, object> additionalData, bool isActive);

	public static void Init(string appId, string googleProjectNumber, NotificationReceived inNotificationDelegate) { }
}
