// Stand-in for the GameAnalytics Unity SDK (GameAnalyticsSDK, GameAnalyticsSDK.Events): records nothing and sends nothing.
// GAPlatform and GAPlatformSignUp are the game's own (002_PrileTia/src/GameAnalyticsSDK/Platform.cs).
using System.Collections.Generic;

namespace GameAnalyticsSDK
{
	public enum GAResourceFlowType { Source, Sink }

	public enum GAProgressionStatus { Start, Complete, Fail }

	public enum GAErrorSeverity { Error }

	/// <summary>The settings asset: one build entry and the three login-source dimension values the game indexes.</summary>
	public class Settings
	{
		public List<string> Build = new List<string> { string.Empty };
		/// <summary>
		/// These values are fixed here, whereas in the GameAnalytics SDK the settings lists come
		/// from the Settings asset set up in the editor.
		/// </summary>
		public List<string> CustomDimensions02 = new List<string> { "GToken", "Facebook", "GooglePlayGames" };
	}

	/// <summary>
	/// Every method here has an empty body, whereas the GameAnalytics SDK records these events and
	/// sends them to the GameAnalytics service.
	/// </summary>
	public static class GameAnalytics
	{
		static readonly Settings _settings = new Settings();

		public static Settings SettingsGA { get { return _settings; } }

		public static void SetCustomId(string customId) { }
		public static void SetFacebookId(string facebookId) { }
		public static void SetCustomDimension01(string dimension) { }
		public static void SetCustomDimension02(string dimension) { }
		public static void NewDesignEvent(string eventName) { }
		public static void NewErrorEvent(GAErrorSeverity severity, string message) { }
		public static void NewResourceEvent(GAResourceFlowType flowType, string currency, float amount, string itemType, string itemId) { }
		public static void NewProgressionEvent(GAProgressionStatus status, string progression01, string progression02, string progression03) { }
		public static void NewProgressionEvent(GAProgressionStatus status, string progression01, string progression02, string progression03, int score) { }
		public static void NewBusinessEvent(string currency, int amount, string itemType, string itemId, string cartType) { }
	}
}

namespace GameAnalyticsSDK.Events
{
	public static class GA_Design
	{
		public static void NewEvent(string eventName) { }
		public static void NewEvent(string eventName, float eventValue) { }
	}
}
