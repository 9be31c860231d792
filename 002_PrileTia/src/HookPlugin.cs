/*
 * Declares the native functions that GTokenAnalytics calls on iOS; DllImport with "__Internal"
 * binds each one to code linked into the app binary itself rather than to a separate library.
 */
using UnityEngine;
using System.Runtime.InteropServices;

public class HookPlugin 
{
	/// <summary>
	/// Parameter names and order here define what callers must pass; C# strings and bools are
	/// marshaled by the default interop rules.
	/// </summary>
	[DllImport("__Internal")]
	public static extern void initGoPayHooBridge (string game_id, string track_guid, string track_id, string track_name, string currency, bool is_debug, string version);

	[DllImport("__Internal")]
	public static extern void trackLogin (string username);

	[DllImport("__Internal")]
	public static extern void trackRegistrationCompletes (string username, string country_code);

	[DllImport("__Internal")]
	public static extern void trackSessionStarts ();

	[DllImport("__Internal")]
	public static extern void trackTutorialStarts ();

	[DllImport("__Internal")]
	public static extern void trackTutorialCompletes ();

	[DllImport("__Internal")]
	public static extern void trackEnterScreen (string screen_name);

	[DllImport("__Internal")]
	public static extern void trackPauseGame ();

	[DllImport("__Internal")]
	public static extern void trackLevelStarts (string level_name, int level_number);

	[DllImport("__Internal")]
	public static extern void trackLevelCompletes ();

	[DllImport("__Internal")]
	public static extern void trackAchievementCompletes (string achievement_name, string achievement_reward);

	[DllImport("__Internal")]
	public static extern void trackSessionEnds ();

	/// <summary>
	/// Segregation comes fourth here, before the token value, quantity and free flag, unlike the
	/// Android purchase path.
	/// </summary>
	[DllImport("__Internal")]
	public static extern void purchaseTracking(string transaction_id, string exchange_option_type, string exchange_option_identifier, string segregation, double goplay_token_value, int quantity, bool is_free);

	/// <summary>
	/// Returns the country code string from native code; GTokenAnalytics returns it as is.
	/// </summary>
	[DllImport("__Internal")]
	public static extern string getCurrentCountryCode();
}
