// Stand-in for the GoPlay SDK (GoPlaySDK): a local account sign-in with no network.
// PRILETIA_GOPLAY_USER = "username:password" of an existing account (unset: only accounts registered in this run exist).
using System;
using System.Collections.Generic;

namespace GoPlaySDK
{
	public enum Gender { None }

	public enum Error { None, InvalidUsernameOrPassword, UsernameTaken, LoginErrorFacebook }

	public static class AppUtils
	{
		public enum PlatformDevice { IOS = 1, Android = 2 }
	}

	public interface IResult
	{
	}

	public class GoPlayProfile
	{
		public long Id { get; set; }
		public string UserName { get; set; }
		public string NickName { get; set; }
		public string Email { get; set; }
	}

	public class LoginResult : IResult
	{
		public bool Succeeded { get; set; }
		public string Message { get; set; }
		public Error ErrorCode { get; set; }
		public GoPlayProfile Profile { get; set; }
	}

	public class RegisterResult : IResult
	{
		public bool Succeeded { get; set; }
		public string Message { get; set; }
		public Error ErrorCode { get; set; }
		public GoPlayProfile Profile { get; set; }
	}

	public class UserSession
	{
		public string SessionId { get; set; }
	}

	public class Exchange
	{
		public Guid TransactionId { get; set; }
		public string ExchangeType { get; set; }
		public string ExchangeOptionIdentifier { get; set; }
		public decimal GoPlayTokenValue { get; set; }
		public int Quantity { get; set; }
		public bool IsFree { get; set; }
		public string Segregation { get; set; }
	}

	/// <summary>Results are handed to the OnLogin/OnRegister/OnLogOut handlers before the call returns.</summary>
	public class GoPlaySdk
	{
		static readonly GoPlaySdk _instance = new GoPlaySdk();
		readonly Dictionary<string, KeyValuePair<string, GoPlayProfile>> _accounts = new Dictionary<string, KeyValuePair<string, GoPlayProfile>>();

		public static GoPlaySdk Instance { get { return _instance; } }

		GoPlaySdk()
		{
			UserSession = new UserSession { SessionId = string.Empty };
			Game_ID = App_ID = App_Name = AppId_Android = AppId_iOS = VersionAndroid = VersionIOS = string.Empty;
		}

		public event Action<IResult> OnLogin;
		public event Action<IResult> OnRegister;
		public event Action<IResult> OnLogOut;

		public bool UseLiveServer { get; set; }
		public int TYPE_DEVICE { get; set; }
		public string Game_ID { get; private set; }
		public string App_ID { get; private set; }
		public string App_Name { get; private set; }
		public string AppId_Android { get; private set; }
		public string AppId_iOS { get; private set; }
		public string VersionAndroid { get; private set; }
		public string VersionIOS { get; private set; }
		public UserSession UserSession { get; private set; }

		static GoPlayProfile NewProfile(string username, string nickname, string email)
		{
			// Ids come from a hash of the lower-cased user name, so a name always maps to the same
			// Id, whereas the GoPlay service issues Ids itself.
			long id = 17;
			foreach (char ch in username.ToLowerInvariant())
				id = (id * 31 + ch) % 1000000007;
			return new GoPlayProfile { Id = id, UserName = username, NickName = nickname ?? username, Email = email ?? string.Empty };
		}

		KeyValuePair<string, GoPlayProfile>? Find(string username)
		{
			KeyValuePair<string, GoPlayProfile> account;
			if (_accounts.TryGetValue(username.ToLowerInvariant(), out account))
				return account;
			string setting = Environment.GetEnvironmentVariable("PRILETIA_GOPLAY_USER");
			if (string.IsNullOrEmpty(setting))
				return null;
			string[] parts = setting.Split(new[] { ':' }, 2);
			if (!string.Equals(parts[0], username, StringComparison.OrdinalIgnoreCase))
				return null;
			return new KeyValuePair<string, GoPlayProfile>(parts.Length > 1 ? parts[1] : string.Empty, NewProfile(parts[0], null, null));
		}

		public void Login(string username, string password)
		{
			LoginResult result = new LoginResult();
			KeyValuePair<string, GoPlayProfile>? account = Find(username ?? string.Empty);
			if (account.HasValue && account.Value.Key == (password ?? string.Empty))
			{
				result.Succeeded = true;
				result.Profile = account.Value.Value;
				UserSession.SessionId = Guid.NewGuid().ToString("N");
			}
			else
			{
				result.ErrorCode = Error.InvalidUsernameOrPassword;
				result.Message = "Invalid username or password";
			}
			if (OnLogin != null)
				OnLogin(result);
		}

		/// <summary>
		/// Birthday, country, gender and referralCode are ignored here, whereas the real SDK sends
		/// them with the registration.
		/// </summary>
		public void Register(string username, string password, string email, string nickname, DateTime? birthday, string country, Gender gender, string referralCode)
		{
			RegisterResult result = new RegisterResult();
			if (string.IsNullOrEmpty(username) || Find(username).HasValue)
			{
				result.ErrorCode = Error.UsernameTaken;
				result.Message = "Username is not available";
			}
			else
			{
				result.Succeeded = true;
				result.Profile = NewProfile(username, nickname, email);
				_accounts[username.ToLowerInvariant()] = new KeyValuePair<string, GoPlayProfile>(password ?? string.Empty, result.Profile);
				UserSession.SessionId = Guid.NewGuid().ToString("N");
			}
			if (OnRegister != null)
				OnRegister(result);
		}

		public void LogOut()
		{
			UserSession.SessionId = string.Empty;
			if (OnLogOut != null)
				OnLogOut(new LoginResult { Succeeded = true });
		}
	}
}
