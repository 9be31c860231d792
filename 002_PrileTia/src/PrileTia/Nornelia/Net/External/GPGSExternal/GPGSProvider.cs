/*
 * Adapts GPGSManager to the same login and social interfaces the Facebook provider implements,
 * reached through a lazily created singleton. Login reuses an existing auth code or asks
 * GPGSManager to authenticate. LoginCallback then turns the returned DATASET into a
 * GPGSAuthenResult raised through OnLoggedInResult. Unbinding reports synchronously from
 * GPGSManager's current user id. ExternalUnbind reports success at once through
 * OnUnBindAccountResult.
 */
using System;

using PrileTia.Nornelia.Net.External.Authen;
using PrileTia.Nornelia.Net.External.Authen.GPGSAuthen;
using PrileTia.Nornelia.Net.External.Social;
using PrileTia.Nornelia.Net.External.Social.GPGSSocial;
using PrileTia.Nornelia.Net.Web.Enum;

namespace PrileTia.Nornelia.Net.External.GPGSExternal
{
	public class GPGSProvider : IAuthenProvider, ISocialProvider
	{
		public static bool initialized = false;

		private GPGSProvider() {
		}

		/// <summary>
		/// Read from GPGSManager on each access; a null or empty UserId is treated below as not
		/// signed in.
		/// </summary>
		public static string ID
		{
			get
			{
				return GPGSManager.UserId;
			}
		}

		public static string Username
		{
			get
			{
				return GPGSManager.Username;
			}
		}

		public static string AuthCode
		{
			get
			{
				return GPGSManager.AuthCode;
			}
		}

		private static GPGSProvider _instance = null;
		public static GPGSProvider Instance
		{
			get
			{
				if (_instance == null) {
					Debug.Log("No GPGSProvider Instance available");
					_instance = new GPGSProvider();
				}

				return _instance;
			}
		}

		public ExternalProvider ProviderType
		{
			get
			{
				return ExternalProvider.GPGS;
			}
		}

		public event OnLoggedInResult OnLoggedInResult;
		public event OnUnBindAccountResult OnUnBindAccountResult;
		public event OnBindAccountResult OnBindAccountResult;
		public event OnUnBindAccount OnUnBindAccount;

		public void Login(IAuthenData data)
		{
			// An existing auth code skips authentication. A DATASET with comparebool = true is
			// built locally, so LoginCallback reports success without a new authentication.
			if (!string.IsNullOrEmpty(GPGSManager.AuthCode)) {
				DATASET parm = new DATASET();
				parm.Add("comparebool", true);
				this.LoginCallback(parm);
			}
			else { GPGSManager.AuthenticateUser(LoginCallback); }
		}
		
		private void LoginCallback(DATASET parm)
		{
			IAuthenResult authenResult = new GPGSAuthenResult();
			// Defaults to FAIL. Only a DATASET whose comparebool converts to true flips it to
			// SUCCESS, so null, a missing key or false all fail.
			authenResult.Result = LoginResult.FAIL;

			if (parm != null && parm is DATASET)
			{
				DATASET data = parm;

				bool iscompare = false;
				if (data.ContainsKey("comparebool"))
				{
					iscompare = Convert.ToBoolean(data["comparebool"]);
				}

				if (iscompare)
				{
					authenResult.Result = LoginResult.SUCCESS;
					authenResult.UserId = GPGSProvider.ID;
					authenResult.ProviderType = this.ProviderType;
					authenResult.Username = GPGSProvider.Username;
					// The auth code is passed as the access token; AccessTokenExpireDate keeps its
					// default value.
					authenResult.AccessToken = GPGSProvider.AuthCode;
				}
			}

			if (this.OnLoggedInResult != null)
			{
				this.OnLoggedInResult(authenResult);
			}
		}

		public void LogOut(IAuthenData data)
		{
		}
		
		public void BindingAccount(ISocialData data) { }

		// GPGS unbind being callback
		public void UnBindingAccount(ISocialData data) {
			
			// Decided from GPGSManager.UserId alone, with no sign-in attempt, so the event is
			// raised before this method returns.
			GPGSSocialResult socialResult = new GPGSSocialResult();
			
			/* 若 GPGSManager.UserId 為null 視為尚未登入GPGS */
			if (!string.IsNullOrEmpty(GPGSManager.UserId))
			{
				socialResult.Result = SocialResult.UnBindSuccess;
				socialResult.UserId = GPGSManager.UserId;
				socialResult.AccessToken = GPGSManager.AuthCode;
				socialResult.ProviderType = ExternalProvider.GPGS;
				Debug.Log("GPGS ID " + GPGSManager.UserId);
			}
			else
			{
				socialResult.Result = SocialResult.UnBindFailed;
				Debug.Log("User cancelled login");
			}
			
			if (this.OnUnBindAccount != null)
			{
				this.OnUnBindAccount(socialResult);
			}
		}

		public void ExternalUnbind() {
			// Makes no remote call; success goes to OnUnBindAccountResult immediately.
			GPGSSocialResult unbindResult = new GPGSSocialResult();
			unbindResult.Result = SocialResult.UnBindSuccess;
			unbindResult.ProviderType = ExternalProvider.GPGS;
			this.OnUnBindAccountResult(unbindResult);
		}

		public void GetFriends() { }
		public void Invite() { }
	}
}
