/*
 * Wraps the Facebook Unity SDK as the game's Facebook login and social provider, reached through a
 * lazily created singleton. Each public action (login, bind, unbind, friend queries, invite)
 * follows one chain: FB.Init if needed, then a read-permission login if needed, then a callback.
 * That callback reads the SDK's current access token and reports through an event or through
 * GameClientMgr. Friend queries page through Graph API results, collecting ids in
 * facebookFriendsIds. The in-game friend filter also caches entries in facebookFriendsData.
 * Unlinking chains two permission DELETE calls before logging out.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using Facebook.Unity;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using PrileTia.Nornelia.Net.External.Authen;
using PrileTia.Nornelia.Net.External.Authen.FacebookAuthen;
using PrileTia.Nornelia.Net.External.Social;
using PrileTia.Nornelia.Net.External.Social.FacebookSocial;
using PrileTia.Nornelia.Net.Web.Enum;
using PrileTia.Nornelia.Net.Result;

namespace PrileTia.Nornelia.Net.External.FacebookExternal
{
	public class FacebookProvider : IAuthenProvider, ISocialProvider
	{
		/// <summary>
		/// Only LogOut reads this flag here; while it is false, LogOut returns without calling the
		/// SDK.
		/// </summary>
		public static bool initialized = false;

		/// <summary>
		/// Read permissions requested by every login this provider starts, whichever flow triggers
		/// it.
		/// </summary>
		private string[] _permission = new string[] { "email", "user_friends" };
		/* Invite message */
		public int MSGID_INVITE_TITLE = 500;
		/// <summary>
		/// String ids passed to LanguageManager.GetString for the invite dialog's message and
		/// title.
		/// </summary>
		public int MSGID_INVITE_MSG = 501;

		/// <summary>
		/// Friend ids gathered across Graph result pages by both friend flows. The list is cleared
		/// once the final page is handed to GameClientMgr, or when a page reports an error.
		/// </summary>
		List<string> facebookFriendsIds = new List<string>();
		/// <summary>
		/// Friend entries (id, name, picture) merged across pages for FilterNorneliaFriends, which
		/// clears it when it finishes.
		/// </summary>
		Hashtable facebookFriendsData = new Hashtable();

		/// <summary>
		/// Private, so callers go through Instance.
		/// </summary>
		private FacebookProvider() {
		}


		/// <summary>
		/// Read from AccessToken.CurrentAccessToken on each access, so it reflects whatever session
		/// the SDK holds at that moment.
		/// </summary>
		public static string Token
		{
			get
			{
				return AccessToken.CurrentAccessToken.TokenString;
			}
		}

		public static string ID
		{
			get
			{
				return AccessToken.CurrentAccessToken.UserId;
			}
		}

		private static FacebookProvider _instance = null;
		/// <summary>
		/// Created on first access; the log line marks that first creation.
		/// </summary>
		public static FacebookProvider Instance
		{
			get
			{
				if(_instance == null)
				{
					Debug.Log("No FB Instance available");
					_instance = new FacebookProvider();
				}

				return _instance;
			}
		}

		public ExternalProvider ProviderType
		{
			get
			{
				return ExternalProvider.FACEBOOK;
			}
		}

		/// <summary>
		/// Raised from the SDK callbacks below. They report the login outcome, the bind outcome,
		/// the local unbind check (OnUnBindAccount) and the completed remote unlink
		/// (OnUnBindAccountResult).
		/// </summary>
		public event OnLoggedInResult OnLoggedInResult;
		public event OnUnBindAccountResult OnUnBindAccountResult;
		public event OnBindAccountResult OnBindAccountResult;
		public event OnUnBindAccount OnUnBindAccount;

		/// <summary>
		/// use PrileTia.Nornelia.Net External FacebookProvider login
		/// 	if (!FB.IsInitialized)
		///	{
		/// 		FB.Init(...)
		///	}
		/// login done ..
		/// </summary>
		public void Login(IAuthenData data)
		{
			// If the SDK is already initialized, the completion step runs synchronously; otherwise
			// FB.Init invokes it later.
			if(FB.IsInitialized)
			{
				this.OnInitCompleted();
			}
			else
			{
				Debug.Log("FB Init");
				FB.Init(this.OnInitCompleted);
			}
		}

		private void OnInitCompleted()
		{
			Debug.Log("FB Init done");
			
			// An existing session skips the login dialog and passes null, which LoginCallback
			// handles like a dialog result.
			if (!FB.IsLoggedIn)
			{
				FB.LogInWithReadPermissions(_permission, LoginCallback);
			}
			else
			{
				this.LoginCallback(null);
			}
		}

		private void LoginCallback(ILoginResult fbResult)
		{
			IAuthenResult authenResult = new FacebookAuthenResult();

			Debug.Log("FB Logn callback");

			if (fbResult != null)
			{
				Debug.Log(fbResult.Error + " : " + fbResult.RawResult);
			}

			// The outcome comes from FB.IsLoggedIn, not from fbResult. A null fbResult from an
			// existing session still yields SUCCESS, and a cancelled or failed dialog yields FAIL.
			if (FB.IsLoggedIn)
			{
				authenResult.Result = LoginResult.SUCCESS;
				authenResult.UserId = AccessToken.CurrentAccessToken.UserId;
				authenResult.ProviderType = this.ProviderType;
				authenResult.AccessToken = AccessToken.CurrentAccessToken.TokenString;
				authenResult.AccessTokenExpireDate = AccessToken.CurrentAccessToken.ExpirationTime;
				Debug.Log("FB Logged in");
				Debug.Log("FB ID " + AccessToken.CurrentAccessToken.UserId);
			}
			else
			{
				authenResult.Result = LoginResult.FAIL;
				Debug.Log("User cancelled login");
			}

			// Without a subscriber the result is dropped.
			if (this.OnLoggedInResult != null)
			{
				this.OnLoggedInResult(authenResult);
			}
		}

		/// <summary>
		/// use FacebookProvider logout
		/// 
		/// 	FB.LogOut();
		/// 
		/// </summary>
		public void LogOut(IAuthenData data)
		{
			if (!initialized)
			{
				return;
			}

			FB.LogOut();
		}

		// -----   聯動  -----

		public void BindingAccount(ISocialData data) {
			// Same init and login chain as Login, but it ends in BindingCallBack, whose outcome
			// goes to OnBindAccountResult.
			if(FB.IsInitialized)
			{
				if (!FB.IsLoggedIn)
				{
					FB.LogInWithReadPermissions(_permission, BindingCallBack);
				}
				else
				{
					BindingCallBack(null);
				}
			}
			else
			{
				Debug.Log("FB Init");
				FB.Init(this.OnInitBindingCompleted);
			}
		}

		/// <summary>
		/// Reached only when BindingAccount had to initialize the SDK first.
		/// </summary>
		private void OnInitBindingCompleted()
		{
			Debug.Log("FB Init done");
			
			if (!FB.IsLoggedIn)
			{
				FB.LogInWithReadPermissions(_permission, BindingCallBack);
			}
			else
			{
				this.BindingCallBack(null);
			}
		}

		private void BindingCallBack(ILoginResult fbResult)
		{
			FacebookSocialResult socialResult = new FacebookSocialResult();

			// As in LoginCallback, success depends only on whether a session exists once the
			// dialog closes.
			if (FB.IsLoggedIn)
			{
				socialResult.Result = SocialResult.BindSuccess;
				socialResult.UserId = AccessToken.CurrentAccessToken.UserId;
				socialResult.AccessToken = AccessToken.CurrentAccessToken.TokenString;
				socialResult.ProviderType = ExternalProvider.FACEBOOK;
				Debug.Log("FB ID " + AccessToken.CurrentAccessToken.UserId);
			}
			else
			{
				socialResult.Result = SocialResult.BindFailed;
				Debug.Log("User cancelled login");
			}

			if (this.OnBindAccountResult != null)
			{
				this.OnBindAccountResult(socialResult);
			}
		}

		// FB unbind being callback 只打 log 用..(沒有 NorneLia Server 溝通，只有 UI 畫面通知)
		public void UnBindingAccount(ISocialData data) {

			// Needs a live session so the callback can report the user id and token being unbound.
			// The report goes to OnUnBindAccount, not OnUnBindAccountResult.
			if(FB.IsInitialized)
			{
				if (!FB.IsLoggedIn)
				{
					FB.LogInWithReadPermissions(_permission, UnBindingCallBack);
				}
				else
				{
					UnBindingCallBack(null);
				}
			}
			else
			{
				Debug.Log("FB Init");
				FB.Init(this.OnInitUnBindingCompleted);
			}
		}

		/// <summary>
		/// Reached only when UnBindingAccount had to initialize the SDK first.
		/// </summary>
		private void OnInitUnBindingCompleted()
		{
			Debug.Log("FB Init done");
			
			if (!FB.IsLoggedIn)
			{
				FB.LogInWithReadPermissions(_permission, UnBindingCallBack);
			}
			else
			{
				this.UnBindingCallBack(null);
			}
		}

		private void UnBindingCallBack(ILoginResult fbResult)
		{
			FacebookSocialResult socialResult = new FacebookSocialResult();

			// UnBindFailed here means no session could be obtained, for example because the user
			// closed the login dialog.
			if (FB.IsLoggedIn)
			{
				socialResult.Result = SocialResult.UnBindSuccess;
				socialResult.UserId = AccessToken.CurrentAccessToken.UserId;
				socialResult.AccessToken = AccessToken.CurrentAccessToken.TokenString;
				socialResult.ProviderType = ExternalProvider.FACEBOOK;
				Debug.Log("FB ID " + AccessToken.CurrentAccessToken.UserId);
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

		/* Used to send unlink fb message to server and server call FB open API, please do not call it directly! */
		public void ExternalUnbind() {
			// Does nothing without a session. Otherwise it runs two chained DELETE calls,
			// OnRevokePermission and then OnDeauthorizeApp, each started from the previous call's
			// callback.
			if(FB.IsLoggedIn)
			{
				FB.API("/me/permissions/" + _permission, HttpMethod.DELETE,OnRevokePermission);
			}
		}

		// 先取消 Permission
		private void OnRevokePermission(IGraphResult fbresult)
		{
			// Issued whatever the first call returned; fbresult is not examined.
			FB.API("/me/permissions", HttpMethod.DELETE, OnDeauthorizeApp);
		}

		// 取消授權 App
		private void OnDeauthorizeApp(IGraphResult fbresult)
		{
			// Reports UnBindSuccess without looking at the Graph response, then logs out so the
			// next Facebook action starts a fresh login.
			FacebookSocialResult unbindResult = new FacebookSocialResult();
			unbindResult.Result = SocialResult.UnBindSuccess;
			unbindResult.ProviderType = ExternalProvider.FACEBOOK;
			this.OnUnBindAccountResult(unbindResult);
			FB.LogOut();
		}

		/* if bind failed, unlink fb app permission first */
		public void BindFailed() {
			Debug.Log("BindFailed");
			// Same two-call revoke chain as ExternalUnbind, but it ends in a logout alone and
			// raises no event.
			if(FB.IsLoggedIn)
			{
				FB.API("/me/permissions/" + _permission, HttpMethod.DELETE,OnRevokePermission_BindFailed);
			}
		}
		private void OnRevokePermission_BindFailed(IGraphResult fbresult)
		{
			FB.API("/me/permissions", HttpMethod.DELETE, OnDeauthorizeApp_BindFailed);
		}
		private void OnDeauthorizeApp_BindFailed(IGraphResult fbresult)
		{
			FB.LogOut();
		}

		/// <summary>
		/// Starts or continues the paged friend-id query. The paging helper calls back in with the
		/// next page's path, so one logical query spans several calls.
		/// </summary>
		public void GetFriends(string customQueryString = null)
		{
			string defaultQueryString = "/me/friends";
			if(!string.IsNullOrEmpty(customQueryString))
			{
				defaultQueryString = customQueryString;
			}
			FB.API(defaultQueryString, HttpMethod.GET, _getFriendsCallback);
		}

		/// <summary>
		/// Lets GetFacebookFriendsNextPage re-enter whichever flow requested the page: GetFriends
		/// or GetFbFriendsInNorneliaWithQueryString.
		/// </summary>
		private delegate void GetFacebookFriendsDelegate(string facebookQueryString);


		private void _getFriendsCallback(IGraphResult result)
		{
			// An error or empty body ends the query: collected ids are dropped and nothing is sent
			// to GameClientMgr.
			if(!string.IsNullOrEmpty(result.Error) || string.IsNullOrEmpty(result.RawResult))
			{
				facebookFriendsIds.Clear();
				return;
			}

			// Newtonsoft leaves nested JSON values as JToken objects inside the Hashtable, which
			// is why data and paging are cast to JArray and JToken.
			Hashtable fbFriendsData = JsonConvert.DeserializeObject<Hashtable>(result.RawResult);

			/* 把取得的 facebook friends 寫入 List */
			if(fbFriendsData.ContainsKey("data"))
			{
				JArray data = fbFriendsData["data"] as JArray;
				if(data != null)
				{
					for(int i = 0; i < data.Count; i++)
					{
						JToken d = data[i];
						// Entries without an id are skipped.
						if(d != null && !string.IsNullOrEmpty(d.Value<string>("id")))
						{
							facebookFriendsIds.Add(d.Value<string>("id"));
						}
					}
				}
			}

			/* 
			 * 確認 facebook 回傳資料中有無 paging 及 next ，若無表示好友已取完.. 
			 * 若有則需去服務器取得該 url(FB.API("url"...))，直到取得 Facebook 回傳的資料中無 next 資料為止
			*/
			bool isFBFriendsNextPage = this.GetFacebookFriendsNextPage(fbFriendsData, this.GetFriends);
			// When another page was requested, this call stops here. Ids keep accumulating until a
			// page without a usable next link arrives.
			if(!isFBFriendsNextPage)
			{
				/* 取得 nornelia 有註冊且可連動綁訂的 使用者名單 */
				GameClientMgr.GetFbFriends(facebookFriendsIds.ToArray());

				// Cleared after the handoff so the next query starts empty.
				facebookFriendsIds.Clear();
			}

		}

		/* 回傳 facebook 回傳的資訊中，是否有 next ，有，依照 url 再次 call Facebook.API 取得資料 */
		private bool GetFacebookFriendsNextPage(Hashtable fbFriendsData, GetFacebookFriendsDelegate getFacebookFriends)
		{
			// Returns false, meaning last page, when paging is missing, next is empty or the regex
			// finds no match. It returns true only after firing the next request.
			if(fbFriendsData.ContainsKey("paging"))
			{
				var page = fbFriendsData["paging"] as JToken;
				if(!string.IsNullOrEmpty(page.Value<string>("next")))
				{
					string queryNext = page.Value<string>("next");
					Regex r = new Regex(@"/\w+/friends.*");
					Match m = r.Match(queryNext);
					if(m.Success)
					{
						string url = m.Value;
						getFacebookFriends(url);

						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Starts the query whose filtered result reaches
		/// GameClientMgr.serverMgr.OnFbFriendsInNorneliaCallback through FilterNorneliaFriends.
		/// </summary>
		public void GetFbFriendsInNornelia() {
			if(FB.IsInitialized)
			{
				if(!FB.IsLoggedIn) {
					FB.LogInWithReadPermissions(_permission, OnGetFbFriendsInNorneliaCallback);
				} else {
					this.OnGetFbFriendsInNorneliaCallback(null);
				}
			}
			else
			{
				Debug.Log("FB Init");
				FB.Init(this.OnInitGetFbFriendsInNorneliaCompleted);
			}
		}

		/// <summary>
		/// The login result is not examined; the friend query is sent in either case.
		/// </summary>
		private void OnGetFbFriendsInNorneliaCallback(ILoginResult result) {
			this.GetFbFriendsInNorneliaWithQueryString();
		}

		private void GetFbFriendsInNorneliaWithQueryString(string customQueryString = null) {
			// Asks for name and picture as well as id, because FilterNorneliaFriends builds its
			// output from these cached fields.
			string defaultQueryString = "/me/friends?fields=id,name,picture";
			if(!string.IsNullOrEmpty(customQueryString))
			{
				defaultQueryString = customQueryString;
			}

			FB.API(defaultQueryString, HttpMethod.GET, _getFbFriendsInNorneliaCallback);
		}

		private void OnInitGetFbFriendsInNorneliaCompleted()
		{
			if (!FB.IsLoggedIn)
			{
				FB.LogInWithReadPermissions(_permission, OnGetFbFriendsInNorneliaCallback);
			}
			else
			{
				this.OnGetFbFriendsInNorneliaCallback(null);
			}
		}

		private void _getFbFriendsInNorneliaCallback(IGraphResult result)
		{
			// On a Graph error the collected ids and cached entries are cleared and the failure
			// callback fires.
			if(!string.IsNullOrEmpty(result.Error))
			{
				facebookFriendsIds.Clear();
				this.FilterNorneliaFriends(ServerResult.FAILED, null);
				return;
			}

			// Each page is merged into facebookFriendsData before its ids are collected, so the
			// cache holds name and picture for every id later sent to the server.
			Hashtable fbFriendsData = JsonConvert.DeserializeObject<Hashtable>(result.RawResult);

			/* 複製 fbFriendsData */
			this.CopyFacebookFriendsData(fbFriendsData, this.facebookFriendsData);

			/* 把取得的 facebook friends 寫入 List */
			if(fbFriendsData.ContainsKey("data"))
			{
				JArray data = fbFriendsData["data"] as JArray;
				if(data != null)
				{
					for(int i = 0; i < data.Count; i++)
					{
						JToken d = data[i];
						if(d != null && !string.IsNullOrEmpty(d.Value<string>("id")))
						{
							facebookFriendsIds.Add(d.Value<string>("id"));
						}
					}

					/* 未取得 Facebook 的 Data ，判斷為取得失敗，邏輯上不應該由這裡發出 */
					if(facebookFriendsIds.Count < 0 && GameClientMgr.serverMgr.OnFbFriendsInNorneliaCallback != null)
					{
						GameClientMgr.serverMgr.OnFbFriendsInNorneliaCallback(ServerResult.FAILED, null);
					}

				}
			}

			/* 
			 * 確認 facebook 回傳資料中有無 paging 及 next ，若無表示好友已取完.. 
			 * 若有則需去服務器取得該 url(FB.API("url"...))，直到取得 Facebook 回傳的資料中無 next 資料為止
			*/
			bool isFBFriendsNextPage = this.GetFacebookFriendsNextPage(fbFriendsData, this.GetFbFriendsInNorneliaWithQueryString);
			// On the last page, the ids go to GameClientMgr.GetFbFriends with
			// FilterNorneliaFriends as its completion callback. The cache is left for that
			// callback to read and clear.
			if(!isFBFriendsNextPage)
			{
				/* 取得 nornelia 有註冊的 使用者名單 */
				GameClientMgr.GetFbFriends(facebookFriendsIds.ToArray(), false, this.FilterNorneliaFriends);

				facebookFriendsIds.Clear();
			}

		}

		/* 緩存 fb callback 資料到 facebookFriendsData */
		private void CopyFacebookFriendsData(Hashtable source, Hashtable target)
		{
			// Merges one page's data array into target["data"], skipping duplicate ids. The first
			// page is copied into a new JArray, and later pages add only ids not yet present.
			// Example: cached ids 1,2 plus page ids 2,3 leave 1,2,3. A page without a data array
			// changes nothing.
			JArray data = null;
			if (source.ContainsKey("data"))
			{
				data = source["data"] as JArray;
			 }

			if (data == null) {
				 return;
			}

			if (!target.ContainsKey("data")) {
				 target.Add("data", new JArray(data));
			} else {
				 var tdata = target["data"] as JArray;
				for(int i = 0; i < data.Count; i++)
				{
					JToken d1 = data[i];
					string d1ID = d1.Value<string>("id");

					bool isSame = false;
					// A linear scan per incoming entry, so each merge costs page size times cache
					// size comparisons.
					for(int j = 0; j < tdata.Count; j++)
					{
						JToken d2 = tdata[j];
						string d2ID = d2.Value<string>("id");
						if(d2ID == d1ID)
						{
							isSame = true;
							break;
						}
					}
					if(!isSame)
					{
						tdata.Add(d1);
					}
				}
			}
		}


		/* 
		 * 將 facebookFriendsData 和 recvData Hashtable merged 之後，去除已存在本機FB好友列表中已經是 FB 好友的資料，
		 * 接著發出 Event OnFbFriendsInNornelia(...)
		 */
		public void FilterNorneliaFriends(ServerResult result, object obj, object parm = null)
		{
			// Any result other than SUCCESS is reported as FAILED, while SUCCESS with a null obj
			// reports nothing. Either way facebookFriendsData is cleared at the end, so the next
			// query starts from an empty merge.
			if(result == ServerResult.SUCCESS)
			{
				if(obj != null)
				{
					var cachedFriendsData = this.facebookFriendsData;
					List<DATASET> list = new List<DATASET>();

					// obj is read as a map from Facebook id to game UID; ids absent from it get
					// UID 0.
					Dictionary<string, long> uidRecv = obj as Dictionary<string, long>;
					if (cachedFriendsData.ContainsKey("data"))
					{
						JArray d1 = cachedFriendsData["data"] as JArray;
						if(d1 != null)
						{
							/* 用來對應 */
							for(int i = 0; i < d1.Count; i++)
							{
								JToken d2 = d1[i];
								if(d2 != null)
								{
									DATASET p = new DATASET();

									/* FB ID */
									string d2ID = d2.Value<string>("id");
									if(!string.IsNullOrEmpty(d2ID)) 
									{
										// Example: with map {A: 7}, A is dropped if 7 is already a
										// friend or has a pending add. B is missing from the map,
										// keeps UID 0, and is listed unless 0 is a key in either
										// collection.
										long uid = 0;
										if(uidRecv.ContainsKey(d2ID))
										{
											uid = uidRecv[d2ID];
										}

										/* 加過好友 或 好友送出但未加入 */
										if(GameClientMgr.GetFriendList().ContainsKey(uid) || GameClientMgr.GetPendingFriendAdd().ContainsKey(uid))
										{
											// Skips only this entry; the loop moves on to the next
											// cached friend.
											continue;
										}
										else
										{
											p.Add("fbid", d2ID);

											/* UID */
											p.Add("UID", uid);

											/* NickName */
											if(!string.IsNullOrEmpty(d2.Value<string>("name")))
											{
												p.Add("nickname", d2.Value<string>("name"));
											}

											/* Profile Picture */
											if(d2.Value<JToken>("picture") != null)
											{
												// Follows the Graph picture shape picture.data.url;
												// entries without a url get no url key.
												JToken d3 = d2.Value<JToken>("picture");
												JToken d4 = d3["data"];
												if(!string.IsNullOrEmpty(d4.Value<string>("url")))
												{
													p.Add("url", d4.Value<string>("url"));
												}
											}

											list.Add(p);
										}
									}

								}
							}
						}
					
					}

					// Matches are wrapped under "list" in a DATASET before being passed on.
					DATASET outputResult = new DATASET();
					outputResult.Add("list", list);


					/* 回傳符合可連動 List ，若不為0-發出 OnFbFriendsInNornelia , for mono 取得
					   伺服器以此資訊判斷綁定未成功或未符合可連動條件需重設 ServerMgr FB Login
					*/
					if(list.Count > 0 && GameClientMgr.serverMgr.OnFbFriendsInNorneliaCallback != null)
					{
						// Fired only when at least one match remains; an empty match list raises
						// neither success nor failure.
						GameClientMgr.serverMgr.OnFbFriendsInNorneliaCallback(ServerResult.SUCCESS, outputResult);
					}

				}
			}
			else
			{
				/* 發出 ev OnFbFriendsInNornelia 果是 fail --失敗 ><" */
				if(GameClientMgr.serverMgr.OnFbFriendsInNorneliaCallback != null)
				{
					GameClientMgr.serverMgr.OnFbFriendsInNorneliaCallback(ServerResult.FAILED, null);
				}
			}

			/* 處理完 FB API 返回資料 , 清除  */
			this.facebookFriendsData.Clear();
		}


		/* facebook share invite friends API*/
		public void Invite()
		{
			// Same init and login chain as Login, ending in an app-request dialog instead of a
			// result event.
			if(FB.IsInitialized)
			{
				if (!FB.IsLoggedIn)
				{
					FB.LogInWithReadPermissions(_permission, OnInviteCallback);
				}
				else
				{
					this.OnInviteCallback(null);
				}
			}
			else
			{
				Debug.Log("FB Init");
				FB.Init(this.OnInitInviteCompleted);
			}
		}

		private void OnInitInviteCompleted()
		{
			
			if (!FB.IsLoggedIn)
			{
				FB.LogInWithReadPermissions(_permission, OnInviteCallback);
			}
			else
			{
				this.OnInviteCallback(null);
			}
		}

		private void OnInviteCallback(ILoginResult result)
		{
			// Opens the app-request dialog with localized message and title; its outcome reaches
			// only _getInvitableFriendsCallback.
			FB.AppRequest(LanguageManager.GetString(MSGID_INVITE_MSG), null, null, null, null, string.Empty, LanguageManager.GetString(MSGID_INVITE_TITLE), _getInvitableFriendsCallback);
		}

		/* 回傳結果: 取消時帶有 cancelled ，成功送出請求時帶有 request 及 to */
		private void _getInvitableFriendsCallback(IAppRequestResult result)
		{
			Debug.LogWarning("_getInvitableFriendsCallback " + result.RawResult);

			// Only logs; no event or server call follows either outcome.
			if(result != null)
			{
				var resultObj = JsonConvert.DeserializeObject<Hashtable>(result.RawResult);

				if(resultObj.ContainsKey("cancelled")){
					Debug.LogWarning("Invite cancelled " + result.RawResult);
				}else if(resultObj.ContainsKey("request")){
					Debug.LogWarning("Invite sent " + result.RawResult);
			    }
			}
		}

	}
}
