// Stand-in for the Facebook SDK for Unity (Facebook.Unity): a local sign-in with no network.
// PRILETIA_FB_USER = the signed-in user id (unset: every login is cancelled);
// PRILETIA_FB_FRIENDS = comma-separated "id" or "id:name" entries returned for "/me/friends".
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Facebook.Unity
{
	public enum HttpMethod { GET, DELETE }

	public interface ILoginResult
	{
		string Error { get; }
		string RawResult { get; }
	}

	public interface IGraphResult
	{
		string Error { get; }
		string RawResult { get; }
	}

	public interface IAppRequestResult
	{
		string RawResult { get; }
	}

	class FBResult : ILoginResult, IGraphResult, IAppRequestResult
	{
		public string Error { get; set; }
		public string RawResult { get; set; }
	}

	public class AccessToken
	{
		public static AccessToken CurrentAccessToken { get; internal set; }

		public string UserId { get; internal set; }
		public string TokenString { get; internal set; }
		public DateTime ExpirationTime { get; internal set; }
	}

	public static class FB
	{
		public static bool IsInitialized { get; private set; }
		public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

		public static void Init(Action onInitComplete)
		{
			// The callback runs before Init returns, whereas the real SDK completes initialisation
			// asynchronously.
			IsInitialized = true;
			if (onInitComplete != null)
				onInitComplete();
		}

		public static void LogInWithReadPermissions(IEnumerable<string> permissions, Action<ILoginResult> callback)
		{
			string user = Environment.GetEnvironmentVariable("PRILETIA_FB_USER");
			FBResult result = new FBResult { RawResult = "{\"cancelled\":true}" };
			if (!string.IsNullOrEmpty(user))
			{
				// The token string and its 60-day expiry are made up locally rather than issued by
				// Facebook.
				AccessToken.CurrentAccessToken = new AccessToken { UserId = user, TokenString = "fb-token-" + user, ExpirationTime = DateTime.UtcNow.AddDays(60) };
				result.RawResult = JsonConvert.SerializeObject(new { user_id = user, access_token = AccessToken.CurrentAccessToken.TokenString });
			}
			if (callback != null)
				callback(result);
		}

		public static void LogOut()
		{
			AccessToken.CurrentAccessToken = null;
		}

		/// <summary>Answers "/me/friends..." with the friends setting and any other query with an empty result.</summary>
		public static void API(string query, HttpMethod method, Action<IGraphResult> callback)
		{
			FBResult result = new FBResult();
			// Any DELETE reports success without a request being sent, whereas the real SDK sends
			// it to the Graph API.
			if (!IsLoggedIn)
				result.Error = "not logged in";
			else if (method == HttpMethod.DELETE)
				result.RawResult = "{\"success\":true}";
			else
			{
				List<Dictionary<string, string>> data = new List<Dictionary<string, string>>();
				string friends = Environment.GetEnvironmentVariable("PRILETIA_FB_FRIENDS");
				if (query.StartsWith("/me/friends") && !string.IsNullOrEmpty(friends))
				{
					foreach (string entry in friends.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
					{
						string[] parts = entry.Trim().Split(new[] { ':' }, 2);
						data.Add(new Dictionary<string, string> { { "id", parts[0] }, { "name", parts.Length > 1 ? parts[1] : parts[0] } });
					}
				}
				result.RawResult = JsonConvert.SerializeObject(new { data = data });
			}
			if (callback != null)
				callback(result);
		}

		/// <summary>There is no request dialog: every app request is cancelled.</summary>
		public static void AppRequest(string message, IEnumerable<string> to, IEnumerable<object> filters, IEnumerable<string> excludeIds,
			int? maxRecipients, string data, string title, Action<IAppRequestResult> callback)
		{
			if (callback != null)
				callback(new FBResult { RawResult = "{\"cancelled\":true}" });
		}
	}
}
