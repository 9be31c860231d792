// Stand-in for Google Play Games for Unity (GooglePlayGames, GooglePlayGames.BasicApi): a local sign-in with no network.
// PRILETIA_GPGS_USER = "id" or "id:name" of the signed-in player (unset: sign-in fails);
// PRILETIA_GPGS_FRIENDS = comma-separated "id" or "id:name" entries returned by LoadFriends.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using GooglePlayGames.BasicApi;

namespace GooglePlayGames.BasicApi
{
	public enum CommonStatusCodes { Success, SignInRequired }

	public class PlayGamesClientConfiguration
	{
		public class Builder
		{
			public PlayGamesClientConfiguration Build() { return new PlayGamesClientConfiguration(); }
		}
	}
}

namespace GooglePlayGames
{
	class PlayGamesUserProfile : IUserProfile
	{
		public PlayGamesUserProfile(string entry, bool isFriend)
		{
			string[] parts = (entry ?? string.Empty).Trim().Split(new[] { ':' }, 2);
			id = parts[0];
			userName = parts.Length > 1 ? parts[1] : parts[0];
			this.isFriend = isFriend;
		}

		public string id { get; private set; }
		public string userName { get; private set; }
		public bool isFriend { get; private set; }
	}

	class PlayGamesLocalUser : ILocalUser
	{
		PlayGamesUserProfile _user;

		public PlayGamesLocalUser() { friends = new IUserProfile[0]; }

		public bool authenticated { get { return _user != null; } }
		public string id { get { return _user != null ? _user.id : string.Empty; } }
		public string userName { get { return _user != null ? _user.userName : string.Empty; } }
		public bool isFriend { get { return false; } }
		public IUserProfile[] friends { get; private set; }

		public void Authenticate(Action<bool> callback)
		{
			string user = Environment.GetEnvironmentVariable("PRILETIA_GPGS_USER");
			_user = string.IsNullOrEmpty(user) ? null : new PlayGamesUserProfile(user, false);
			if (callback != null)
				callback(authenticated);
		}

		public void LoadFriends(Action<bool> callback)
		{
			List<IUserProfile> list = new List<IUserProfile>();
			string setting = Environment.GetEnvironmentVariable("PRILETIA_GPGS_FRIENDS");
			if (authenticated && !string.IsNullOrEmpty(setting))
				foreach (string entry in setting.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
					list.Add(new PlayGamesUserProfile(entry, true));
			if (authenticated)
				friends = list.ToArray();
			if (callback != null)
				callback(authenticated);
		}

		public void SignOut() { _user = null; }
	}

	public class PlayGamesPlatform : ISocialPlatform
	{
		readonly PlayGamesLocalUser _localUser = new PlayGamesLocalUser();

		public static PlayGamesPlatform Instance { get; private set; }

		public static void InitializeInstance(PlayGamesClientConfiguration configuration)
		{
			// The configuration is ignored here, whereas the real InitializeInstance keeps it for
			// the client it creates.
			Instance = new PlayGamesPlatform();
		}

		/// <summary>Makes this platform the one behind UnityEngine.Social.</summary>
		public static void Activate()
		{
			if (Instance == null)
				Instance = new PlayGamesPlatform();
			Social.Active = Instance;
		}

		public ILocalUser localUser { get { return _localUser; } }

		public void GetServerAuthCode(Action<CommonStatusCodes, string> callback)
		{
			if (_localUser.authenticated)
				callback(CommonStatusCodes.Success, "gpgs-auth-" + _localUser.id);
			else
				callback(CommonStatusCodes.SignInRequired, null);
		}

		public void SignOut() { _localUser.SignOut(); }

		public void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			// Progress is not recorded: the callback only reports whether a player is signed in.
			if (callback != null)
				callback(_localUser.authenticated);
		}

		/// <summary>
		/// No achievements screen is shown, whereas the plug-in opens the Play Games achievements
		/// screen.
		/// </summary>
		public void ShowAchievementsUI() { }
	}
}
