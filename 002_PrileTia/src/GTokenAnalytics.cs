/*
 * Routes game analytics events to a native tracker for the current platform. Every public method
 * of GTokenAnalytics reads GoPlaySdk.Instance.TYPE_DEVICE, then on iOS calls a HookPlugin native
 * function and on Android calls the matching GtokenAndroidPlugin method, which reaches Java
 * classes through Unity's AndroidJavaClass and AndroidJavaObject. Exceptions thrown by these
 * platform calls are caught and logged rather than passed to the caller, and on any other device
 * type the methods only log. On Android the tracking methods share one lazily fetched
 * event-metrics object kept in a static field: the first call looks it up and later calls reuse
 * it.
 */
using UnityEngine;
using System;
using GoPlaySDK;

/// <summary>
/// Static facade with no state of its own: each method logs its call, then takes at most one of the
/// two platform branches, reading the device value from GoPlaySdk.Instance again on every call.
/// </summary>
public class GTokenAnalytics
{
	/// <summary>
	/// Starts the native tracker with the given currency. On iOS every identifier is gathered here
	/// from GoPlaySdk.Instance; on Android the one-argument GtokenAndroidPlugin overload gathers
	/// them itself and reads the Android app id and version instead of the iOS ones.
	/// </summary>
	public static void StartGoPlayTracker(string currency)
	{
		Debug.Log ("StartGoPlayTracker - currency: " + currency);
		// Only the IOS and Android values are handled; any other TYPE_DEVICE value skips both
		// branches, so the call produces a log line and nothing else.
		if (GoPlaySdk.Instance.TYPE_DEVICE == (int)AppUtils.PlatformDevice.IOS) 
		{
			try
			{				
				// Argument order follows the native signature: AppId_iOS goes to track_guid,
				// App_ID to track_id and App_Name to track_name, and the literal true fills the
				// is_debug parameter, so the iOS tracker is always started with that flag set.
				HookPlugin.initGoPayHooBridge (GoPlaySdk.Instance.Game_ID, GoPlaySdk.Instance.AppId_iOS, 
					GoPlaySdk.Instance.App_ID, GoPlaySdk.Instance.App_Name, currency, true, GoPlaySdk.Instance.VersionIOS);
			}
			catch (System.Exception e)
			{
				// The exception is swallowed, and neither its type nor its message is logged, only
				// a platform label chosen by comparing TYPE_DEVICE with 1, so callers get no
				// signal that the call failed.
				Debug.Log ("fail - StartGoPlayTracker: " + (GoPlaySdk.Instance.TYPE_DEVICE == 1 ? "IOS" : "Android"));
			}
		} 
		else if (GoPlaySdk.Instance.TYPE_DEVICE == (int)AppUtils.PlatformDevice.Android) 
		{
			try
			{
				// The plugin reads the identifiers itself and calls the Java initialize method
				// only if Unity reports a current activity.
				GtokenAndroidPlugin.startGoPlayUnityBridgeWithTracker(currency);
			}
			catch (System.Exception e)
			{
				Debug.Log ("fail - StartGoPlayTracker: " + (GoPlaySdk.Instance.TYPE_DEVICE == 1 ? "IOS" : "Android"));
			}
		}
	}

	/// <summary>
	/// Sends a login event for username; on Android it is dropped without error if the
	/// event-metrics object cannot be obtained yet.
	/// </summary>
	public static void loginTracking(string username)
	{
		Debug.Log ("loginTracking: "+ username);
		if (GoPlaySdk.Instance.TYPE_DEVICE == (int)AppUtils.PlatformDevice.IOS) {
			try
			{
				HookPlugin.trackLogin (username);
			}
			catch (System.Exception e) 
			{
				Debug.Log ("fail - loginTracking: " + (GoPlaySdk.Instance.TYPE_DEVICE == 1 ? "IOS" : "Android"));
			}
		} else if (GoPlaySdk.Instance.TYPE_DEVICE == (int)AppUtils.PlatformDevice.Android) {
			try
			{
				GtokenAndroidPlugin.loginTracking (username);
			}
			catch (System.Exception e) 
			{
				Debug.Log ("fail - loginTracking: " + (GoPlaySdk.Instance.TYPE_DEVICE == 1 ? "IOS" : "Android"));
			}
		}
	}

	/// <summary>
	/// Records a completed registration, passing username and countryCode unchanged to both
	/// platforms.
	/// </summary>
	public static void registrationTracking(string username, string countryCode)
	{
		Debug.Log ("registrationTracking" + username + " - "+ countryCode);
		if (GoPlaySdk.Instance.TYPE_DEVICE == (int)AppUtils.PlatformDevice.IOS) {
			try
			{
				HookPlugin.trackRegistrationCompletes (username, countryCode);
			}
			catch (System.Exception e) 
			{
				Debug.Log ("fail - registrationTracking: " + (GoPlaySdk.Instance.TYPE_DEVICE == 1 ? "IOS" : "Android"));
			}
		} else if (GoPlaySdk.Instance.TYPE_DEVICE == (int)AppUtils.PlatformDevice.Android) {
			try
			{
			GtokenAndroidPlugin.registrationTracking (username, countryCode);
		}
		catch (System.Exception e) 
		{
			Debug.Log ("fail - registrationTracking: " + (GoPlaySdk.Instance.TYPE_DEVICE == 1 ? "IOS" : "Android"));}
		}
	}

	/// <summary>
	/// Records the start of a tutorial: both branches end in a trackTutorialStarts call, and no
	/// user or duration data is sent.
	/// </summary>
	public static void startTutorialCompleteTracking()
	{
		Debug.Log ("startTutorialCompleteTracking");
		if (GoPlaySdk.Instance.TYPE_DEVICE == (int)AppUtils.PlatformDevice.IOS) {
			try
			{
				HookPlugin.trackTutorialStarts ();
			}
			catch (System.Exception e) 
			{
				Debug.Log ("fail - startTutorialCompleteTracking: " + (GoPlaySdk.Instance.TYPE_DEVICE == 1 ? "IOS" : "Android"));
			}
		} else if (GoPlaySdk.Instance.TYPE_DEVICE == (int)AppUtils.PlatformDevice.Android) {
			try
			{
				GtokenAndroidPlugin.startTutorialCompleteTracking ();
			}
			catch (System.Exception e) 
			{
				Debug.Log ("fail - startTutorialCompleteTracking: " + (GoPlaySdk.Instance.TYPE_DEVICE == 1 ? "IOS" : "Android"));
			}
		}
	}

	/// <summary>
	/// Both branches end in a trackTutorialCompletes call that takes no arguments, so the native
	/// side gets no tutorial name or duration.
	/// </summary>
	public static void endTutorialCompleteTracking()
	{
		Debug.Log ("endTutorialCompleteTracking");
		if (GoPlaySdk.Instance.TYPE_DEVICE == (int)AppUtils.PlatformDevice.IOS) {
			try
			{
				HookPlugin.trackTutorialCompletes ();
			}
			catch (System.Exception e) 
			{
				Debug.Log ("fail - endTutorialCompleteTracking: " + (GoPlaySdk.Instance.TYPE_DEVICE == 1 ? "IOS" : "Android"));
			}
		} else if (GoPlaySdk.Instance.TYPE_DEVICE == (int)AppUtils.PlatformDevice.Android) {
			try
			{
				GtokenAndroidPlugin.endTutorialCompleteTracking ();
			}
			catch (System.Exception e) 
			{
				Debug.Log ("fail - endTutorialCompleteTracking: " + (GoPlaySdk.Instance.TYPE_DEVICE == 1 ? "IOS" : "Android"));
			}
		}
	}

	/// <summary>
	/// Records a game pause with no payload.
	/// </summary>
	public static void pauseGameTracking()
	{
		Debug.Log ("pauseGameTracking");
		if (GoPlaySdk.Instance.TYPE_DEVICE == (int)AppUtils.PlatformDevice.IOS) {
			try
			{
				HookPlugin.trackPauseGame ();
			}
			catch (System.Exception e) 
			{
				Debug.Log ("fail - pauseGameTracking: " + (GoPlaySdk.Instance.TYPE_DEVICE == 1 ? "IOS" : "Android"));
			}
		} else if (GoPlaySdk.Instance.TYPE_DEVICE == (int)AppUtils.PlatformDevice.Android) {
			try
			{
				GtokenAndroidPlugin.pauseGameTracking ();
			}
			catch (System.Exception e) 
			{
				Debug.Log ("fail - pauseGameTracking: " + (GoPlaySdk.Instance.TYPE_DEVICE == 1 ? "IOS" : "Android"));
			}
		}
	}

	/// <summary>
	/// Passes the level name and number to both platforms in the same order.
	/// </summary>
	public static void levelStartTracking(string levelName, int levelNumber)
	{
		Debug.Log ("levelStartTracking");
		if (GoPlaySdk.Instance.TYPE_DEVICE == (int)AppUtils.PlatformDevice.IOS) {
			try
			{
				HookPlugin.trackLevelStarts (levelName, levelNumber);
			}
			catch (System.Exception e) 
			{
				Debug.Log ("fail - levelStartTracking: " + (GoPlaySdk.Instance.TYPE_DEVICE == 1 ? "IOS" : "Android"));
			}
		} else if (GoPlaySdk.Instance.TYPE_DEVICE == (int)AppUtils.PlatformDevice.Android) {
			try
			{
				GtokenAndroidPlugin.levelStartTracking (levelName, levelNumber);
			}
			catch (System.Exception e) 
			{
				Debug.Log ("fail - levelStartTracking: " + (GoPlaySdk.Instance.TYPE_DEVICE == 1 ? "IOS" : "Android"));
			}
		}
	}

	/// <summary>
	/// Takes no arguments, so the level that finished is not identified in this call.
	/// </summary>
	public static void levelCompleteTracking()
	{
		Debug.Log ("levelCompleteTracking");
		if (GoPlaySdk.Instance.TYPE_DEVICE == (int)AppUtils.PlatformDevice.IOS) 
		{
			try
			{
				HookPlugin.trackLevelCompletes ();
			}
			catch (System.Exception e) 
			{
				Debug.Log ("fail - levelStartTracking: " + (GoPlaySdk.Instance.TYPE_DEVICE == 1 ? "IOS" : "Android"));
			}
		} else if (GoPlaySdk.Instance.TYPE_DEVICE == (int)AppUtils.PlatformDevice.Android) {
			try
			{
				GtokenAndroidPlugin.levelCompleteTracking ();
			}
			catch (System.Exception e) 
			{
				Debug.Log ("fail - levelStartTracking: " + (GoPlaySdk.Instance.TYPE_DEVICE == 1 ? "IOS" : "Android"));
			}
		}
	}
	/// <summary>
	/// Sends the achievement name and reward as two strings, in that order, to both platforms.
	/// </summary>
	public static void achievementCompleteTracking(string achievementName, string achievementReward)
	{
		Debug.Log ("achievementCompleteTracking");
		if (GoPlaySdk.Instance.TYPE_DEVICE == (int)AppUtils.PlatformDevice.IOS) {
			try
			{
				HookPlugin.trackAchievementCompletes (achievementName, achievementReward);
			}
			catch (System.Exception e) 
			{
				Debug.Log ("fail - achievementCompleteTracking: " + (GoPlaySdk.Instance.TYPE_DEVICE == 1 ? "IOS" : "Android"));
			}
		} else if (GoPlaySdk.Instance.TYPE_DEVICE == (int)AppUtils.PlatformDevice.Android) {
			try
			{
				GtokenAndroidPlugin.achievementCompleteTracking (achievementName, achievementReward);
			}
			catch (System.Exception e) 
			{
				Debug.Log ("fail - achievementCompleteTracking: " + (GoPlaySdk.Instance.TYPE_DEVICE == 1 ? "IOS" : "Android"));
			}
		}
	}

	/// <summary>
	/// Records a session start; nothing here tracks whether a session is already open, so repeated
	/// calls send repeated events.
	/// </summary>
	public static void startSessionTracking()
	{
		Debug.Log ("startSessionTracking");
		if (GoPlaySdk.Instance.TYPE_DEVICE == (int)AppUtils.PlatformDevice.IOS) {
			try
			{
				HookPlugin.trackSessionStarts ();
			}
			catch (System.Exception e) 
			{
				Debug.Log ("fail - startSessionTracking: " + (GoPlaySdk.Instance.TYPE_DEVICE == 1 ? "IOS" : "Android"));
			}
		} else if (GoPlaySdk.Instance.TYPE_DEVICE == (int)AppUtils.PlatformDevice.Android) {
			try
			{
				GtokenAndroidPlugin.startSessionTracking ();
			}
			catch (System.Exception e) 
			{
				Debug.Log ("fail - startSessionTracking: " + (GoPlaySdk.Instance.TYPE_DEVICE == 1 ? "IOS" : "Android"));
			}
		}
	}

	/// <summary>
	/// Like the start call it keeps no state, so an end without a matching start is still sent.
	/// </summary>
	public static void endSessionTracking()
	{
		Debug.Log ("endSessionTracking");
		if (GoPlaySdk.Instance.TYPE_DEVICE == (int)AppUtils.PlatformDevice.IOS) {
			try
			{
				HookPlugin.trackSessionEnds ();
			}
			catch (System.Exception e) 
			{
				Debug.Log ("fail - endSessionTracking: " + (GoPlaySdk.Instance.TYPE_DEVICE == 1 ? "IOS" : "Android"));
			}
		} else if (GoPlaySdk.Instance.TYPE_DEVICE == (int)AppUtils.PlatformDevice.Android) {
			try
			{
				GtokenAndroidPlugin.endSessionTracking ();
			}
			catch (System.Exception e) 
			{
				Debug.Log ("fail - endSessionTracking: " + (GoPlaySdk.Instance.TYPE_DEVICE == 1 ? "IOS" : "Android"));
			}
		}
	}

	public static void purchaseTracking(Exchange ex)
	{
		purchaseTracking(ex.TransactionId.ToString(), ex.ExchangeType.ToString(), ex.ExchangeOptionIdentifier.ToString(), Convert.ToDouble(ex.GoPlayTokenValue), ex.Quantity, ex.IsFree, ex.Segregation);
	}

	/// <summary>
	/// Sends one purchase record; the same seven values reach both platforms, but each native side
	/// expects its own argument order.
	/// </summary>
	public static void purchaseTracking(string transaction_id, string exchange_option_type, string exchange_option_identifier, double goplay_token_value, int quantity, bool is_free, string segregation)
	{
		Debug.Log ("purchaseTracking");
		if (GoPlaySdk.Instance.TYPE_DEVICE == (int)AppUtils.PlatformDevice.IOS) {
			try
			{
				// The iOS native signature puts segregation fourth, ahead of the token value,
				// quantity and free flag, so the arguments are reordered here to match it.
				HookPlugin.purchaseTracking (transaction_id, exchange_option_type, exchange_option_identifier, segregation, goplay_token_value, quantity, is_free);
			}
			catch (System.Exception e) 
			{
				Debug.Log ("fail - purchaseTracking: " + (GoPlaySdk.Instance.TYPE_DEVICE == 1 ? "IOS" : "Android"));
			}
		} else if (GoPlaySdk.Instance.TYPE_DEVICE == (int)AppUtils.PlatformDevice.Android) {
			try
			{
			// Android keeps the C# parameter order; the plugin wraps the values in a Java Exchange
			// object before tracking.
			GtokenAndroidPlugin.purchaseTracking (transaction_id, exchange_option_type, exchange_option_identifier, goplay_token_value, quantity, is_free, segregation);
		}
		catch (System.Exception e) 
		{
			Debug.Log ("fail - purchaseTracking: " + (GoPlaySdk.Instance.TYPE_DEVICE == 1 ? "IOS" : "Android"));
		}
		}
	}

	/// <summary>
	/// Records entry to a named screen, passing screenName unchanged to both platforms.
	/// </summary>
	public static void trackEnterScreen(string screenName)
	{
		Debug.Log ("purchaseTracking");
		if (GoPlaySdk.Instance.TYPE_DEVICE == (int)AppUtils.PlatformDevice.IOS) {
			try
			{
				HookPlugin.trackEnterScreen (screenName);
			}
			catch (System.Exception e) 
			{
				Debug.Log ("fail - trackEnterScreen: " + (GoPlaySdk.Instance.TYPE_DEVICE == 1 ? "IOS" : "Android"));
			}
		} else if (GoPlaySdk.Instance.TYPE_DEVICE == (int)AppUtils.PlatformDevice.Android) {
			try
			{
				GtokenAndroidPlugin.trackEnterScreen (screenName);
			}
			catch (System.Exception e) 
			{
				Debug.Log ("fail - trackEnterScreen: " + (GoPlaySdk.Instance.TYPE_DEVICE == 1 ? "IOS" : "Android"));
			}
		}
	}

	/// <summary>
	/// Asks the platform for the device's country code. The result starts as string.Empty, so an
	/// unsupported device type or a failed native call returns an empty string.
	/// </summary>
	public static string getCurrentCountryCode()
	{
		Debug.Log ("getCurrentCountryCode");
		string country = string.Empty;
		if (GoPlaySdk.Instance.TYPE_DEVICE == (int)AppUtils.PlatformDevice.IOS) {
			try
			{
				country = HookPlugin.getCurrentCountryCode ();
			}
			catch (System.Exception e) 
			{
				Debug.Log ("fail - getCurrentCountryCode: " + (GoPlaySdk.Instance.TYPE_DEVICE == 1 ? "IOS" : "Android"));
			}
		} else if (GoPlaySdk.Instance.TYPE_DEVICE == (int)AppUtils.PlatformDevice.Android) {
			try
			{
				country = GtokenAndroidPlugin.getCurrentCountryCode ();
			}
			catch (System.Exception e) 
			{
				Debug.Log ("fail - getCurrentCountryCode: " + (GoPlaySdk.Instance.TYPE_DEVICE == 1 ? "IOS" : "Android"));
			}
		}
		return  country;
	}
}
	
/// <summary>
/// Android side of the tracker. The event methods share one pattern: if no event-metrics object is
/// cached, they read Unity's current activity, and only when it is non-null ask the Java Playground
/// class for getEventMetrics and cache the result. The event is sent only if an object is cached,
/// so events fired before an activity exists are dropped silently. Once the object is cached, these
/// methods reuse it and do not read the activity again.
/// </summary>
public class GtokenAndroidPlugin
{
	#region android plugin variables
	private static AndroidJavaObject plug = null;
	/// <summary>
	/// Java event-metrics object shared by all event methods. It stays null until getEventMetrics
	/// returns an object, so every call before that repeats the lookup; nothing here clears it.
	/// </summary>
	private static AndroidJavaObject plugEvent = null;
	/// <summary>
	/// Unity's current activity as last read; every lookup overwrites it. Initialization passes it
	/// to Java, while the other methods only check it for null.
	/// </summary>
	private static AndroidJavaObject activityContext = null;

	#endregion

	/// <summary>
	/// Convenience overload that pulls game id, app name, Android app id, app id and Android
	/// version from GoPlaySdk.Instance, in the parameter order of the overload below.
	/// </summary>
	public static void startGoPlayUnityBridgeWithTracker(string currency)
	{
		startGoPlayUnityBridgeWithTracker(GoPlaySdk.Instance.Game_ID, GoPlaySdk.Instance.App_Name, 
			GoPlaySdk.Instance.AppId_Android, GoPlaySdk.Instance.App_ID, currency, GoPlaySdk.Instance.VersionAndroid);
	}

	/// <summary>
	/// Reads the current activity and passes it, with the identifiers, to the static Java
	/// initialize method, which takes trackingAppGuid and appID before appName, so the parameters
	/// are reordered here. It does not fill plugEvent; the event methods fetch that on their own.
	/// </summary>
	public static void startGoPlayUnityBridgeWithTracker(string gameID, string appName, 
		string trackingAppGuid, string appID, string currency, string version)
	{
		// The using block disposes only the UnityPlayer class wrapper; the activity object it
		// returned stays in the static field after the block ends.
		using (AndroidJavaClass plugin = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
		{
			activityContext = plugin.GetStatic<AndroidJavaObject>("currentActivity");
		}

		using (AndroidJavaClass b = new AndroidJavaClass("com.gtoken.common.Playground")) 
		{
			// Without an activity, initialize is skipped with no error and no log entry.
			if (activityContext != null) 
			{
				b.CallStatic("initialize", activityContext, gameID, trackingAppGuid, appID, appName,
					currency, version);
			}
		}
	}

	/// <summary>
	/// The lookup steps before the final Java call are repeated in each event method, so a change
	/// to the lookup has to be made in every copy.
	/// </summary>
	public static void startSessionTracking()
	{
		if (plugEvent == null) 
		{
			using (AndroidJavaClass plugin = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			{
				activityContext = plugin.GetStatic<AndroidJavaObject>("currentActivity");
			}

			using (AndroidJavaClass b = new AndroidJavaClass("com.gtoken.common.Playground")) 
			{
				if (activityContext != null) 
				{
					// getEventMetrics is a static call on Playground; if it returns null,
					// plugEvent stays null and the next event call repeats the lookup.
					plugEvent = b.CallStatic <AndroidJavaObject>("getEventMetrics");
				}
			}
		}
		// Sends only when an object is cached; otherwise the session-start event is discarded
		// without logging.
		if (plugEvent != null) 
		{
			plugEvent.Call ("trackSessionStarts");
		}
	}

	/// <summary>
	/// Same lookup as startSessionTracking, then sends trackSessionEnds with no arguments.
	/// </summary>
	public static void endSessionTracking()
	{
		if (plugEvent == null) 
		{
			using (AndroidJavaClass plugin = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			{
				activityContext = plugin.GetStatic<AndroidJavaObject>("currentActivity");
			}

			using (AndroidJavaClass b = new AndroidJavaClass("com.gtoken.common.Playground")) 
			{
				if (activityContext != null) 
				{
					plugEvent = b.CallStatic <AndroidJavaObject>("getEventMetrics");
				}
			}
		}
		if (plugEvent != null) 
		{
			plugEvent.Call ("trackSessionEnds");
		}
	}

	public static void loginTracking(string username)
	{
		if (plugEvent == null) 
		{
			using (AndroidJavaClass plugin = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			{
				activityContext = plugin.GetStatic<AndroidJavaObject>("currentActivity");
			}

			using (AndroidJavaClass b = new AndroidJavaClass("com.gtoken.common.Playground")) 
			{
				if (activityContext != null) 
				{
					plugEvent = b.CallStatic <AndroidJavaObject>("getEventMetrics");
				}
			}
		}
		if (plugEvent != null) 
		{
			// The Java trackLogin method receives the username string as its only argument.
			plugEvent.Call ("trackLogin", username);
		}
	}

	/// <summary>
	/// Same lookup, then forwards username and countryCode in that order to
	/// trackRegistrationCompletes.
	/// </summary>
	public static void registrationTracking(string username, string countryCode)
	{
		if (plugEvent == null) 
		{
			using (AndroidJavaClass plugin = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			{
				activityContext = plugin.GetStatic<AndroidJavaObject>("currentActivity");
			}

			using (AndroidJavaClass b = new AndroidJavaClass("com.gtoken.common.Playground")) 
			{
				if (activityContext != null) 
				{
					plugEvent = b.CallStatic <AndroidJavaObject>("getEventMetrics");
				}
			}
		}
		if (plugEvent != null) 
		{
			plugEvent.Call ("trackRegistrationCompletes", username, countryCode);
		}
	}

	public static void tutorialCompleteTracking(string username, int minsDuration)
	{
	}

	public static void startTutorialCompleteTracking()
	{
		if (plugEvent == null) 
		{
			using (AndroidJavaClass plugin = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			{
				activityContext = plugin.GetStatic<AndroidJavaObject>("currentActivity");
			}

			using (AndroidJavaClass b = new AndroidJavaClass("com.gtoken.common.Playground")) 
			{
				if (activityContext != null) 
				{
					plugEvent = b.CallStatic <AndroidJavaObject>("getEventMetrics");
				}
			}
		}
		if (plugEvent != null) 
		{
			// Don't need param. So using trackTutorialStart from SDK
			plugEvent.Call ("trackTutorialStarts");
		}
	}

	public static void endTutorialCompleteTracking()
	{
		if (plugEvent == null) 
		{
			using (AndroidJavaClass plugin = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			{
				activityContext = plugin.GetStatic<AndroidJavaObject>("currentActivity");
			}

			using (AndroidJavaClass b = new AndroidJavaClass("com.gtoken.common.Playground")) 
			{
				if (activityContext != null) 
				{
					plugEvent = b.CallStatic <AndroidJavaObject>("getEventMetrics");
				}
			}
		}
		if (plugEvent != null) 
		{
			// Don't need param. So using trackTutorialCompletes from SDK
			plugEvent.Call ("trackTutorialCompletes");
		}
	}

	/// <summary>
	/// Same lookup, then sends the screen name to the Java trackEnterScreen method.
	/// </summary>
	public static void trackEnterScreen(string screenName)
	{
		if (plugEvent == null) 
		{
			using (AndroidJavaClass plugin = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			{
				activityContext = plugin.GetStatic<AndroidJavaObject>("currentActivity");
			}

			using (AndroidJavaClass b = new AndroidJavaClass("com.gtoken.common.Playground")) 
			{
				if (activityContext != null) 
				{
					plugEvent = b.CallStatic <AndroidJavaObject>("getEventMetrics");
				}
			}
		}
		if (plugEvent != null) 
		{
			plugEvent.Call ("trackEnterScreen", screenName);
		}
	}

	/// <summary>
	/// Same lookup, then sends trackPauseGame with no arguments.
	/// </summary>
	public static void pauseGameTracking()
	{
		if (plugEvent == null) 
		{
			using (AndroidJavaClass plugin = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			{
				activityContext = plugin.GetStatic<AndroidJavaObject>("currentActivity");
			}

			using (AndroidJavaClass b = new AndroidJavaClass("com.gtoken.common.Playground")) 
			{
				if (activityContext != null) 
				{
					plugEvent = b.CallStatic <AndroidJavaObject>("getEventMetrics");
				}
			}
		}
		if (plugEvent != null) 
		{
			plugEvent.Call ("trackPauseGame");
		}
	}

	/// <summary>
	/// Same lookup, then sends the level name and its number, as a Java int, to trackLevelStarts.
	/// </summary>
	public static void levelStartTracking(string levelName, int levelNumber)
	{
		if (plugEvent == null) 
		{
			using (AndroidJavaClass plugin = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			{
				activityContext = plugin.GetStatic<AndroidJavaObject>("currentActivity");
			}

			using (AndroidJavaClass b = new AndroidJavaClass("com.gtoken.common.Playground")) 
			{
				if (activityContext != null) 
				{
					plugEvent = b.CallStatic <AndroidJavaObject>("getEventMetrics");
				}
			}
		}
		if (plugEvent != null) 
		{
			plugEvent.Call ("trackLevelStarts", levelName, levelNumber);
		}
	}

	public static void levelCompleteTracking()
	{
		if (plugEvent == null) 
		{
			using (AndroidJavaClass plugin = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			{
				activityContext = plugin.GetStatic<AndroidJavaObject>("currentActivity");
			}

			using (AndroidJavaClass b = new AndroidJavaClass("com.gtoken.common.Playground")) 
			{
				if (activityContext != null) 
				{
					plugEvent = b.CallStatic <AndroidJavaObject>("getEventMetrics");
				}
			}
		}
		if (plugEvent != null) 
		{
			// Don't need param. So using trackLevelCompletes of SDK
			plugEvent.Call ("trackLevelCompletes");
		}
	}

	/// <summary>
	/// Same lookup, then forwards the achievement name and reward strings to
	/// trackAchievementCompletes.
	/// </summary>
	public static void achievementCompleteTracking(string achievementName, string achievementReward)
	{
		if (plugEvent == null) 
		{
			using (AndroidJavaClass plugin = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			{
				activityContext = plugin.GetStatic<AndroidJavaObject>("currentActivity");
			}

			using (AndroidJavaClass b = new AndroidJavaClass("com.gtoken.common.Playground")) 
			{
				if (activityContext != null) 
				{
					plugEvent = b.CallStatic <AndroidJavaObject>("getEventMetrics");
				}
			}
		}
		if (plugEvent != null) 
		{
			plugEvent.Call ("trackAchievementCompletes", achievementName, achievementReward);
		}
	}

	/// <summary>
	/// Same lookup, but the values are packed into one Java object instead of being passed as
	/// separate arguments.
	/// </summary>
	public static void purchaseTracking(string transaction_id, string exchange_option_type, 
		string exchange_option_identifier, double goplay_token_value, int quantity, 
		bool is_free, string segregation)
	{
		if (plugEvent == null) 
		{
			using (AndroidJavaClass plugin = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			{
				activityContext = plugin.GetStatic<AndroidJavaObject>("currentActivity");
			}

			using (AndroidJavaClass b = new AndroidJavaClass("com.gtoken.common.Playground")) 
			{
				if (activityContext != null) 
				{
					plugEvent = b.CallStatic <AndroidJavaObject>("getEventMetrics");
				}
			}
		}
		if (plugEvent != null) 
		{
			// Builds a Java Exchange with its constructor arguments in this method's parameter
			// order: id, type, identifier, token value as double, quantity as int, free flag as
			// boolean, then segregation. trackPurchase receives this single object.
			AndroidJavaObject exchange = new AndroidJavaObject(
				"com.gtoken.common.metrics.model.Exchange", transaction_id, exchange_option_type,
				exchange_option_identifier, goplay_token_value, quantity, is_free, segregation);

			plugEvent.Call ("trackPurchase", exchange);
		}
	}

	/// <summary>
	/// Unlike the event methods, this does not use the cached plugEvent. It queries the default
	/// Java Locale directly each time. It returns an empty string when there is no current activity.
	/// </summary>
	public static string getCurrentCountryCode()
	{
		string countryCode = string.Empty;
		using (AndroidJavaClass plugin = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
		{
			// Like the event methods, this overwrites the shared activityContext field, although
			// here it is used only for the non-null check.
			activityContext = plugin.GetStatic<AndroidJavaObject>("currentActivity");
		}

		using (AndroidJavaClass b = new AndroidJavaClass ("com.gtoken.common.utils.LocaleUtils")) 
		{
			if (activityContext != null) 
			{
				using (AndroidJavaClass locale = new AndroidJavaClass("java.util.Locale"))
				using (AndroidJavaObject defaultLocale = locale.CallStatic<AndroidJavaObject>("getDefault"))
				{
					// Java's getCountry gives the country or region code of the default locale,
					// usually two upper-case letters, or an empty string when the locale has no
					// country.
					countryCode = defaultLocale.Call<string>("getCountry");
				}
				Debug.Log ("xxxx code :" + countryCode);
			}
		}

	    return countryCode;
	}
}
