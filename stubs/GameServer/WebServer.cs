// Stand-in for the game's servers: the web service and the leaderboard service, HTTP POST /json/reply/<RequestName> with a JSON body, answered with the response DTO as JSON.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Net.Leaderboard.Dto;
using PrileTia.Nornelia.Net.Result;
using PrileTia.Nornelia.Net.Web.Dto;
using PrileTia.Nornelia.Net.Web.Enum;
using PrileTia.Nornelia.UserType;

namespace GameServer
{
	internal class WebServer
	{
		delegate object Handler(Call call, string json, out ServerResult result);

		readonly GameServerStandIn _server;
		readonly Dictionary<string, Handler> _handlers = new Dictionary<string, Handler>();
		readonly Dictionary<long, KeyValuePair<long, string>> _orders = new Dictionary<long, KeyValuePair<long, string>>();
		readonly Dictionary<long, string> _referrals = new Dictionary<long, string>();
		HttpListener _listener;
		long _nextOrder = 1;
		int _port;

		public WebServer(GameServerStandIn server)
		{
			_server = server;
			RegisterAccount();
			RegisterExternal();
			RegisterProfile();
			RegisterLeaderboard();
		}

		/// <summary>The endpoint is the request type's name unless given; the response DTO is always sent, with Result set.</summary>
		void On<TReq, TResp>(Func<Call, TReq, TResp, ServerResult> fn, string name = null) where TReq : new() where TResp : new()
		{
			_handlers[name ?? typeof(TReq).Name] = (Call call, string json, out ServerResult result) =>
			{
				TResp resp = new TResp();
				TReq req = (string.IsNullOrWhiteSpace(json) ? default(TReq) : JsonConvert.DeserializeObject<TReq>(json)) ?? new TReq();
				result = fn(call, req, resp);
				return resp;
			};
		}

		public int Start(int port)
		{
			_port = port;
			_listener = new HttpListener();
			_listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			_listener.Start();
			Thread t = new Thread(Accept) { IsBackground = true };
			t.Start();
			return port;
		}

		public void Stop() { _listener.Close(); }

		void Accept()
		{
			try
			{
				while (true)
				{
					HttpListenerContext ctx = _listener.GetContext();
					ThreadPool.QueueUserWorkItem(_ => Serve(ctx));
				}
			}
			catch (Exception) { }
		}

		void Serve(HttpListenerContext ctx)
		{
			try
			{
				string path = ctx.Request.Url.AbsolutePath, json;
				using (StreamReader reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8)) json = reader.ReadToEnd();
				string name = path.StartsWith("/json/reply/") ? path.Substring("/json/reply/".Length).Trim('/') : path;
				Call call = new Call();
				ServerResult result = ServerResult.INVALID_OPCODE;
				object resp = null;
				JObject body;
				Handler h;
				lock (_server.Gate)
				{
					try
					{
						if (_handlers.TryGetValue(name, out h)) resp = h(call, json, out result);
					}
					catch (Exception e)
					{
						result = ServerResult.UNKNOWN_ERROR;
						_server.Write("web " + name + " failed: " + e);
					}
					body = resp == null ? new JObject() : JObject.FromObject(resp);
					body["Result"] = (int)result;
				}
				_server.Write("web " + name + " -> " + (int)result + " (" + result + ")");
				byte[] bytes = Encoding.UTF8.GetBytes(body.ToString(Formatting.None));
				ctx.Response.StatusCode = 200;
				ctx.Response.ContentType = "application/json";
				ctx.Response.ContentLength64 = bytes.Length;
				ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
				ctx.Response.Close();
				_server.Push(call);
			}
			catch (Exception e)
			{
				_server.Write("web request failed: " + e.Message);
				try { ctx.Response.Abort(); } catch (Exception) { }
			}
		}

		Account ByToken(string token) { return _server.ByToken(token); }

		static void Login(Account a, out string serverTime, out string token)
		{
			serverTime = GameServerStandIn.Now();
			token = a.Token;
		}

		Account ByName(string username)
		{
			return string.IsNullOrEmpty(username) ? null : _server.Find(a => string.Equals(a.Username, username, StringComparison.OrdinalIgnoreCase));
		}

		Account ByEmail(string email)
		{
			return string.IsNullOrEmpty(email) ? null : _server.Find(a => string.Equals(a.User.Email, email, StringComparison.OrdinalIgnoreCase));
		}

		void RegisterAccount()
		{
			On<LoginActualRequest, LoginActualResponse>((c, q, r) =>
			{
				Account a = ByName(q.Username);
				if (a == null || a.Password != q.Password) return ServerResult.INVALID_USERNAME_OR_PASSWORD;
				Login(a, out r.ServerTime, out r.Token);
				return ServerResult.SUCCESS;
			});
			On<LoginGuestRequest, LoginGuestResponse>((c, q, r) =>
			{
				Account a = _server.ById(q.UId);
				if (a == null || a.User.AccountType != AccountType.GuestAccount || a.Password != q.Password) return ServerResult.INVALID_USERNAME_OR_PASSWORD;
				Login(a, out r.ServerTime, out r.Token);
				return ServerResult.SUCCESS;
			});
			On<RegisterGuestRequest, RegisterGuestResponse>((c, q, r) =>
			{
				Account a = _server.Create(q.Nickname, AccountType.GuestAccount);
				a.Password = a.TokenPass;
				r.Token = a.Token;
				return ServerResult.SUCCESS;
			});
			On<RegisterActualRequest, RegisterActualResponse>((c, q, r) =>
			{
				ServerResult check = CheckNewLogin(q.Username, q.Password, q.Email);
				if (check != ServerResult.SUCCESS) return check;
				Account a = _server.Create(q.Nickname ?? q.Username, AccountType.ActualAccount);
				a.Username = q.Username;
				a.Password = q.Password;
				a.User.Email = q.Email;
				r.Token = a.Token;
				return ServerResult.SUCCESS;
			});
			On<UpgradeGuestRequest, UpgradeGuestResponse>((c, q, r) =>
			{
				Account a = ByToken(q.Token);
				if (a == null) return ServerResult.INVALID_TOKEN;
				if (a.User.AccountType != AccountType.GuestAccount) return ServerResult.INVALID_UPGRADE;
				ServerResult check = CheckNewLogin(q.Username, q.Password, q.UserEmail);
				if (check != ServerResult.SUCCESS) return check;
				a.Username = q.Username;
				a.Password = q.Password;
				a.User.Email = q.UserEmail;
				a.User.AccountType = AccountType.ActualAccount;
				return ServerResult.SUCCESS;
			});
			On<ChangePasswordRequest, ChangePasswordResponse>((c, q, r) =>
			{
				Account a = ByToken(q.Token);
				if (a == null) return ServerResult.INVALID_TOKEN;
				if (a.Password != q.OldPassword) return ServerResult.PASSWORD_DOES_NOT_MATCH;
				if (string.IsNullOrEmpty(q.NewPassword)) return ServerResult.INVALID_PASSWORD;
				if (q.NewPassword == q.OldPassword) return ServerResult.INVALID_PASSWORD_SAME_OLD;
				a.Password = q.NewPassword;
				return ServerResult.SUCCESS;
			});
			On<ResetPasswordRequest, ResetPasswordResponse>((c, q, r) => ByName(q.Username) == null ? ServerResult.INVALID_USERNAME : ServerResult.SUCCESS);
			On<ChangeEmailRequest, ChangeEmailResponse>((c, q, r) =>
			{
				Account a = ByToken(q.Token);
				if (a == null) return ServerResult.INVALID_TOKEN;
				if (a.Password != q.Password) return ServerResult.PASSWORD_DOES_NOT_MATCH;
				if (string.IsNullOrEmpty(q.NewEmail) || !q.NewEmail.Contains("@")) return ServerResult.INVALID_EMAIL;
				Account other = ByEmail(q.NewEmail);
				if (other != null && other != a) return ServerResult.DUPLICATE_EMAIL;
				a.User.Email = q.NewEmail;
				a.User.EmailVerified = false;
				c.Invalidate(a, UpdateDataType.USERINFO);
				return ServerResult.SUCCESS;
			});
			On<SendVerificationEmailRequest, SendVerificationEmailResponse>((c, q, r) => ByToken(q.Token) == null ? ServerResult.INVALID_TOKEN : ServerResult.SUCCESS);
			On<VerifyEmailRequest, VerifyEmailResponse>((c, q, r) =>
			{
				Account a = ByToken(q.Token);
				if (a == null) return ServerResult.INVALID_TOKEN;
				a.User.EmailVerified = !string.IsNullOrEmpty(a.User.Email);
				c.Invalidate(a, UpdateDataType.USERINFO);
				return ServerResult.SUCCESS;
			});
			On<AddReferralRequest, AddReferralResponse>((c, q, r) =>
			{
				Account a = ByToken(q.Token);
				if (a == null) return ServerResult.INVALID_TOKEN;
				if (_referrals.ContainsKey(a.UId)) return ServerResult.REFERRAL_ID_EXISTS;
				long uid;
				Account referrer = ByName(q.ReferralId) ?? (long.TryParse(q.ReferralId, out uid) ? _server.ById(uid) : null);
				if (referrer == null || referrer == a) return ServerResult.INVALID_REFERRAL_ID;
				_referrals[a.UId] = q.ReferralId;
				return ServerResult.SUCCESS;
			});
			On<IAPRequest, IAPResponse>((c, q, r) => Order(q, out r.OrderNo));
			On<IAPRequest, IAPPayPalResponse>((c, q, r) =>
			{
				ServerResult result = Order(q, out r.OrderNo);
				if (result == ServerResult.SUCCESS) r.ApprovalUrl = "http://127.0.0.1:" + _port + "/paypal/approve?orderId=" + r.OrderNo;
				return result;
			}, "IAPPayPalRequest");
			// The billing stand-in never pays, so no receipt or PayPal approval can be validated.
			On<IAPValidatReceiptRequest, IAPValidateReceiptResponse>((c, q, r) => _orders.ContainsKey(q.OrderNo) ? ServerResult.IAP_VALIDATION_FAILED : ServerResult.INVALID_ORDERID);
			On<IAPPayPalVerifyRequest, IAPPayPalVerifyResponse>((c, q, r) => _orders.ContainsKey(q.OrderId) ? ServerResult.PAYPAL_VERIFICATION_FAIL : ServerResult.INVALID_ORDERID);
		}

		ServerResult CheckNewLogin(string username, string password, string email)
		{
			if (string.IsNullOrWhiteSpace(username)) return ServerResult.INVALID_USERNAME;
			if (string.IsNullOrEmpty(password)) return ServerResult.INVALID_PASSWORD;
			if (ByName(username) != null) return ServerResult.DUPLICATE_USERNAME;
			if (!string.IsNullOrEmpty(email) && !email.Contains("@")) return ServerResult.INVALID_EMAIL;
			if (ByEmail(email) != null) return ServerResult.DUPLICATE_EMAIL;
			return ServerResult.SUCCESS;
		}

		ServerResult Order(IAPRequest q, out long orderNo)
		{
			orderNo = 0;
			if (_server.ById(q.BuyerId) == null) return ServerResult.INVALID_USERID;
			if (string.IsNullOrEmpty(q.ProductId)) return ServerResult.INVALID_ITEMID;
			orderNo = _nextOrder++;
			_orders[orderNo] = new KeyValuePair<long, string>(q.BuyerId, q.ProductId);
			return ServerResult.SUCCESS;
		}

		/// <summary>Facebook and Google Play ids as the sign-in stand-ins give them; GToken ids as GoPlay gives them. Nothing is checked with the providers.</summary>
		static string ExternalId(Account a, ExternalProvider p)
		{
			return p == ExternalProvider.Facebook ? a.User.FbUserId : p == ExternalProvider.GooglePlay ? a.User.GoogleId : a.User.GTokenId;
		}

		static void SetExternalId(Account a, ExternalProvider p, string id)
		{
			if (p == ExternalProvider.Facebook) a.User.FbUserId = id;
			else if (p == ExternalProvider.GooglePlay) a.User.GoogleId = id;
			else a.User.GTokenId = id;
		}

		Account ByExternal(ExternalProvider p, string id)
		{
			return string.IsNullOrEmpty(id) ? null : _server.Find(a => ExternalId(a, p) == id);
		}

		static ServerResult Duplicate(ExternalProvider p)
		{
			return p == ExternalProvider.Facebook ? ServerResult.DUPLICATE_FBUSER_ID : p == ExternalProvider.GooglePlay ? ServerResult.DUPLICATE_GOOGLE_ID : ServerResult.GTOKEN_ID_EXISTS;
		}

		void RegisterExternal()
		{
			On<LoginExternalRequest, LoginExternalResponse>((c, q, r) =>
			{
				if (string.IsNullOrEmpty(q.UserId)) return ServerResult.LOGIN_FAILURE;
				Account a = ByExternal(q.ExternalProvider, q.UserId);
				if (a == null)
				{
					a = _server.Create(q.Username, AccountType.ActualAccount);
					SetExternalId(a, q.ExternalProvider, q.UserId);
					r.IsNewAccount = true;
				}
				Login(a, out r.ServerTime, out r.Token);
				return ServerResult.SUCCESS;
			});
			On<RegisterExternalRequest, RegisterExternalResponse>((c, q, r) =>
			{
				if (ByExternal(q.ExternalProvider, q.UserId) != null) return Duplicate(q.ExternalProvider);
				if (!string.IsNullOrEmpty(q.Username))
				{
					ServerResult check = CheckNewLogin(q.Username, q.Password, q.Email);
					if (check != ServerResult.SUCCESS) return check;
				}
				Account a = _server.Create(q.Nickname ?? q.Username, AccountType.ActualAccount);
				a.Username = q.Username;
				a.Password = q.Password;
				a.User.Email = q.Email;
				SetExternalId(a, q.ExternalProvider, q.UserId);
				Login(a, out r.ServerTime, out r.Token);
				return ServerResult.SUCCESS;
			});
			On<GTokenLoginRequest, GTokenLoginResponse>((c, q, r) =>
			{
				if (string.IsNullOrEmpty(q.GTokenId)) return ServerResult.INVALID_GTOKEN_ID;
				Account a = ByExternal(ExternalProvider.GToken, q.GTokenId) ?? ByExternal(ExternalProvider.Facebook, q.FbId);
				if (a == null)
				{
					a = _server.Create(q.Nickname, AccountType.ActualAccount);
					a.User.Email = q.Email;
					a.User.FbUserId = q.FbId;
				}
				a.User.GTokenId = q.GTokenId;
				Login(a, out r.ServerTime, out r.Token);
				return ServerResult.SUCCESS;
			});
			On<GTokenBindRequest, GTokenBindResponse>((c, q, r) =>
			{
				Account a = ByToken(q.Token);
				if (a == null) return ServerResult.INVALID_TOKEN;
				if (string.IsNullOrEmpty(q.GTokenId)) return ServerResult.INVALID_GTOKEN_ID;
				Account other = ByExternal(ExternalProvider.GToken, q.GTokenId);
				if (other != null && other != a) return ServerResult.GTOKEN_ID_EXISTS;
				a.User.GTokenId = q.GTokenId;
				c.Invalidate(a, UpdateDataType.USERINFO);
				return ServerResult.SUCCESS;
			});
			On<BindExternalAccountRequest, BindExternalAccountResponse>((c, q, r) =>
			{
				Account a = _server.ById(q.UId);
				if (a == null) return ServerResult.INVALID_USERID;
				if (string.IsNullOrEmpty(q.UserId)) return ServerResult.INVALID_USERDATA;
				Account other = ByExternal(q.ExternalProvider, q.UserId);
				if (other != null && other != a) return Duplicate(q.ExternalProvider);
				SetExternalId(a, q.ExternalProvider, q.UserId);
				r.UserInfo = a.User;
				c.Invalidate(a, UpdateDataType.USERINFO);
				return ServerResult.SUCCESS;
			});
			On<UnBindExternalAccountRequest, UnBindExternalAccountResponse>((c, q, r) =>
			{
				Account a = _server.ById(q.UId);
				if (a == null) return ServerResult.INVALID_USERID;
				if (ExternalId(a, q.ExternalProvider) == null) return ServerResult.INVALID_USERDATA;
				if (a.Username == null && !string.IsNullOrEmpty(q.Username))
				{
					ServerResult check = CheckNewLogin(q.Username, q.Password, null);
					if (check != ServerResult.SUCCESS) return check;
					a.Username = q.Username;
					a.Password = q.Password;
				}
				SetExternalId(a, q.ExternalProvider, null);
				r.UserInfo = a.User;
				c.Invalidate(a, UpdateDataType.USERINFO);
				return ServerResult.SUCCESS;
			});
			On<CheckExternalAccountRequest, CheckExternalAccountResponse>((c, q, r) =>
			{
				if (ByToken(q.Token) == null) return ServerResult.INVALID_TOKEN;
				r.Exists = ByExternal(q.ExternalProvider, q.Id) != null;
				return ServerResult.SUCCESS;
			});
		}

		void RegisterProfile()
		{
			On<GetAccountInfoRequest, GetAccountInfoResponse>((c, q, r) =>
			{
				Account me = ByToken(q.Token), a = q.UId <= 0 ? me : _server.ById(q.UId);
				if (me == null) return ServerResult.INVALID_TOKEN;
				if (a == null) return ServerResult.INVALID_USERID;
				r.userInfo = a.User;
				return ServerResult.SUCCESS;
			});
			On<GetProfileInfoRequest, GetProfileInfoResponse>((c, q, r) =>
			{
				Account me = ByToken(q.Token), a = q.UId <= 0 ? me : _server.ById(q.UId);
				if (me == null) return ServerResult.INVALID_TOKEN;
				r.profileInfo = a == null ? null : a.Profile;
				if (q.UIdList != null)
				{
					r.ProfileInfoList = new List<ProfileInfo>();
					foreach (long uid in q.UIdList)
						if ((a = _server.ById(uid)) != null) r.ProfileInfoList.Add(a.Profile);
				}
				else if (r.profileInfo == null) return ServerResult.INVALID_USERID;
				return ServerResult.SUCCESS;
			});
			On<ChangeNicknameRequest, ChangeNicknameResponse>((c, q, r) =>
			{
				Account a = ByToken(q.Token);
				if (a == null) return ServerResult.INVALID_TOKEN;
				if (string.IsNullOrWhiteSpace(q.NewNickname)) return ServerResult.INVAILD_NICKNAME;
				a.Rename(q.NewNickname);
				c.Invalidate(a, UpdateDataType.PROFILEINFO);
				return ServerResult.SUCCESS;
			});
			On<SearchUserRequest, SearchUserResponse>((c, q, r) =>
			{
				string key = (q.KeyWord ?? string.Empty).Trim();
				if (key.Length == 0) return ServerResult.INVALID_KEYWORD;
				r.UserResults = new List<ProfileInfo>();
				foreach (Account a in _server.Accounts.Values)
					if (a.UId.ToString() == key || a.Profile.Nickname.IndexOf(key, StringComparison.OrdinalIgnoreCase) >= 0 || a.Profile.BattleTag.Equals(key, StringComparison.OrdinalIgnoreCase))
						r.UserResults.Add(a.Profile);
				return ServerResult.SUCCESS;
			});
			On<GetUIdByFbIdRequest, GetUIdByFbIdResponse>((c, q, r) =>
			{
				if (ByToken(q.Token) == null) return ServerResult.INVALID_TOKEN;
				r.UId = new Dictionary<string, long>();
				foreach (string id in q.FbId ?? new string[0])
				{
					Account a = ByExternal(ExternalProvider.Facebook, id);
					if (a != null) r.UId[id] = a.UId;
				}
				return ServerResult.SUCCESS;
			});
		}

		/// <summary>Every player by PVP net wins (then UId): one entry for each faction played, with its wins and losses; one for both factions if none.</summary>
		List<LeaderboardEntry> World(PrileTia.Nornelia.UserType.Faction? faction)
		{
			List<LeaderboardEntry> list = new List<LeaderboardEntry>();
			// Heaven (0) and hell (1) where played; a player with no PVP yet stands once, for both.
			foreach (Account a in _server.Accounts.Values)
				for (int f = 0; f < 2; f++)
					if (a.Wins[f] + a.Losses[f] > 0 || f == 1 && a.Wins[0] + a.Losses[0] == 0)
						list.Add(new LeaderboardEntry { UId = a.UId, Name = a.Profile.Nickname, Win = a.Wins[f], Loss = a.Losses[f], NetWin = a.Wins[f] - a.Losses[f], PortraitId = a.Profile.Portrait,
							Faction = a.Wins[f] + a.Losses[f] > 0 ? (PrileTia.Nornelia.UserType.Faction)f : PrileTia.Nornelia.UserType.Faction.BOTH });
			list.Sort((x, y) => x.NetWin != y.NetWin ? y.NetWin.CompareTo(x.NetWin) : x.UId.CompareTo(y.UId));
			for (int i = 0; i < list.Count; i++) list[i].Rank = list[i].OldRank = i + 1;
			// The world board asks with NONE (the client's season board) and splits the whole list by faction itself.
			return faction.HasValue && faction.Value != PrileTia.Nornelia.UserType.Faction.NONE ? list.GetFactionLeaderboard(faction.Value) : list;
		}

		static Season Season()
		{
			DateTime start = new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, 1, 0, 0, 0, DateTimeKind.Utc);
			return new Season { SeasonId = 1, StartTime = start, EndTime = start.AddMonths(1) };
		}

		List<TeamLeaderboardEntry> TeamBoard()
		{
			List<TeamLeaderboardEntry> list = new List<TeamLeaderboardEntry>();
			foreach (TeamInfo t in _server.Photon.Teams.Values)
				list.Add(new TeamLeaderboardEntry { ID = t.ID, Name = t.Name, LeaderID = t.LeaderID, LeaderName = t.LeaderBattleTag, Logo = t.Logo, Mode = t.Mode, Level = 1, MemberCount = t.TeamMembers.FindAll(m => m.Status == PrileTia.Nornelia.Domain.Enum.TeamMemberStatus.Active).Count, MaxMemCount = t.MaxMemCount, Win = t.Win, Lose = t.Lose, NetWin = t.NetWin });
			list.Sort((x, y) => x.NetWin != y.NetWin ? y.NetWin.CompareTo(x.NetWin) : x.ID.CompareTo(y.ID));
			for (int i = 0; i < list.Count; i++) list[i].Rank = i + 1;
			return list;
		}

		List<ClanLeaderboardEntry> ClanBoard(PrileTia.Nornelia.UserType.Faction? faction)
		{
			List<ClanLeaderboardEntry> list = new List<ClanLeaderboardEntry>();
			foreach (ClanInfo k in _server.Photon.Clans.Values)
				if (!faction.HasValue || k.Faction == faction.Value)
					list.Add(JObject.FromObject(_server.Photon.ClanView(k)).ToObject<ClanLeaderboardEntry>());
			list.Sort((x, y) => x.Point != y.Point ? y.Point.CompareTo(x.Point) : x.ID.CompareTo(y.ID));
			for (int i = 0; i < list.Count; i++) list[i].Rank = i + 1;
			return list;
		}

		void RegisterLeaderboard()
		{
			On<GetLeaderboardRequest, GetLeaderboardResponse>((c, q, r) =>
			{
				if (ByToken(q.Token) == null) return ServerResult.INVALID_TOKEN;
				r.Leaderboard = World(q.Faction);
				r.SeasonStartTime = Season().StartTime;
				r.SeasonEndTime = Season().EndTime;
				return ServerResult.SUCCESS;
			});
			On<GetLeaderboardHistoryRequest, GetLeaderboardHistoryResponse>((c, q, r) => { if (ByToken(q.Token) == null) return ServerResult.INVALID_TOKEN; r.Leaderboard = World(null); return ServerResult.SUCCESS; });
			On<GetRankRequest, GetRankResponse>((c, q, r) =>
			{
				Account me = ByToken(q.Token);
				if (me == null) return ServerResult.INVALID_TOKEN;
				long uid = q.UId <= 0 ? me.UId : q.UId;
				LeaderboardEntry e = World(null).Find(x => x.UId == uid);
				if (e == null) return ServerResult.INVALID_USERID;
				LeaderboardEntry f = q.Faction.HasValue ? World(q.Faction).Find(x => x.UId == uid) : e;
				r.Rank = new Rank { World = e.Rank, League = f != null ? f.Rank : e.Rank };
				return ServerResult.SUCCESS;
			});
			On<GetFriendsWorldRanksRequest, GetFriendsWorldRanksResponse>((c, q, r) =>
			{
				if (ByToken(q.Token) == null) return ServerResult.INVALID_TOKEN;
				r.RankList = new Dictionary<long, LeaderboardEntry>();
				foreach (LeaderboardEntry e in World(q.Faction))
					if (q.FriendList != null && q.FriendList.Contains(e.UId)) r.RankList[e.UId] = e;
				return ServerResult.SUCCESS;
			});
			On<GetBossLeaderboardRequest, GetBossLeaderboardResponse>((c, q, r) =>
			{
				if (ByToken(q.Token) == null) return ServerResult.INVALID_TOKEN;
				r.Leaderboard = new List<BossLeaderboardEntry>(_server.Photon.BossRecords.Values);
				r.Leaderboard.Sort((x, y) => y.Damaged.CompareTo(x.Damaged));
				for (int i = 0; i < r.Leaderboard.Count; i++) r.Leaderboard[i].Rank = i + 1;
				return ServerResult.SUCCESS;
			});
			On<GetTeamLeaderboardRequest, GetTeamLeaderboardResponse>((c, q, r) => { if (ByToken(q.Token) == null) return ServerResult.INVALID_TOKEN; r.Leaderboard = TeamBoard(); return ServerResult.SUCCESS; });
			On<GetTeamRankRequest, GetTeamRankResponse>((c, q, r) =>
			{
				if (ByToken(q.Token) == null) return ServerResult.INVALID_TOKEN;
				TeamLeaderboardEntry e = TeamBoard().Find(x => x.ID == q.TeamId);
				if (e == null) return ServerResult.TEAM_DOEST_NOT_EXIST;
				r.Rank = e.Rank;
				return ServerResult.SUCCESS;
			});
			On<GetClanLeaderboardRequest, GetClanLeaderboardResponse>((c, q, r) => { if (ByToken(q.Token) == null) return ServerResult.INVALID_TOKEN; r.Leaderboard = ClanBoard(q.Faction); return ServerResult.SUCCESS; });
			On<GetClanRankRequest, GetClanRankResponse>((c, q, r) =>
			{
				if (ByToken(q.Token) == null) return ServerResult.INVALID_TOKEN;
				ClanLeaderboardEntry e = ClanBoard(q.Faction).Find(x => x.ID == q.ClanId);
				if (e == null) return ServerResult.CLAN_DOEST_NOT_EXIST;
				r.Rank = e.Rank;
				return ServerResult.SUCCESS;
			});
			On<GetCurrentSeasonRequest, GetCurrentSeasonResponse>((c, q, r) => { r.Season = Season(); return ServerResult.SUCCESS; });
			On<GetSeasonsRequest, GetSeasonsResponse>((c, q, r) => { r.Seasons = new List<Season> { Season() }; return ServerResult.SUCCESS; });
		}
	}
}
