// Stand-in for the game's servers: starts the Photon lobby/game server, the web and leaderboard service and the chat server on 127.0.0.1, and holds the accounts in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Battle;
using PrileTia.Nornelia.Domain.HeroInfo;
using PrileTia.Nornelia.Security.Token;
using PrileTia.Nornelia.UserType;

namespace GameServer
{
	public class GameServerStandIn
	{
		internal readonly object Gate = new object();
		internal readonly Dictionary<long, Account> Accounts = new Dictionary<long, Account>();
		internal readonly Catalog Catalog = Catalog.Load();
		long _nextUId = 100001;
		PhotonServer _photon;
		WebServer _web;
		ChatServer _chat;

		public int PhotonPort { get; private set; }
		public int WebPort { get; private set; }
		public int ChatPort { get; private set; }
		/// <summary>Writes one line per request when set (the console program sets Console.WriteLine).</summary>
		public Action<string> Log { get; set; }
		/// <summary>PVP matches end at this many seconds (the time limit of the 001 Match); boss fights at the boss's own length if shorter.</summary>
		public int MatchSeconds { get; set; } = 180;
		/// <summary>A found match waits this long for a decline before both sides are told it is on.</summary>
		public double MatchConfirmSeconds { get; set; } = 5;
		/// <summary>The game server's host as the lobby hands it out (GAMESERVER_HOST).</summary>
		public string Host { get; set; } = Environment.GetEnvironmentVariable("GAMESERVER_HOST") ?? "127.0.0.1";

		/// <summary>Starts the three servers on 127.0.0.1; a port of 0 picks a free one.</summary>
		public void Start(int photonPort = 0, int webPort = 0, int chatPort = 0)
		{
			_photon = new PhotonServer(this);
			PhotonPort = _photon.Start(photonPort);
			_web = new WebServer(this);
			WebPort = _web.Start(webPort == 0 ? FreePort() : webPort);
			_chat = new ChatServer(this);
			ChatPort = _chat.Start(chatPort);
		}

		public void Stop()
		{
			if (_photon != null) _photon.Stop();
			if (_web != null) _web.Stop();
			if (_chat != null) _chat.Stop();
		}

		static int FreePort()
		{
			TcpListener l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return port;
		}

		internal PhotonServer Photon { get { return _photon; } }

		/// <summary>Posts an announcement to the players in the public chat rooms.</summary>
		public void Announce(string message) { lock (Gate) _chat.Announce(message); }

		/// <summary>Sends the events a request raised, after its answer.</summary>
		internal void Push(Call call) { _photon.Flush(call); }

		internal void Write(string line)
		{
			Action<string> log = Log;
			if (log != null) log(line);
		}

		internal static string Now() { return DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ"); }

		/// <summary>The account a token names, or null when the token is not one this server issued.</summary>
		internal Account ByToken(string token)
		{
			TokenData data = string.IsNullOrEmpty(token) ? null : TokenData.DecodeToken(token);
			Account a;
			return data != null && Accounts.TryGetValue(data.UId, out a) && a.TokenPass == data.TokenPass ? a : null;
		}

		internal Account ById(long uid)
		{
			Account a;
			return Accounts.TryGetValue(uid, out a) ? a : null;
		}

		internal Account Find(Func<Account, bool> match)
		{
			foreach (Account a in Accounts.Values)
				if (match(a)) return a;
			return null;
		}

		internal Account Create(string nickname, AccountType type)
		{
			long uid = _nextUId++;
			Account a = new Account { UId = uid, TokenPass = Guid.NewGuid().ToString("N") };
			a.User = new UserInfo { UId = uid, AccountType = type };
			a.Profile = new ProfileInfo { UId = uid, Nickname = string.IsNullOrEmpty(nickname) ? "Player" + uid : nickname, BattleTag = (string.IsNullOrEmpty(nickname) ? "Player" : nickname) + "#" + uid, Language = string.Empty, Status = UserStatus.OFFLINE };
			a.Player = new PlayerInfo { Gold = 1000, Gem = 100 };
			a.Game = new GameInfo
			{
				HeavenHeroesPurchased = new Dictionary<string, HeroSkins>(), HellHeroesPurchased = new Dictionary<string, HeroSkins>(),
				HeavenHeroesUnlocked = new List<int>(), HellHeroesUnlocked = new List<int>(), HeroSkinCollected = new List<int>(),
				PortraitsCollected = new List<int>(), HeroesDeck = new Dictionary<string, Deck>(), GiftsList = new List<GiftListItem>(),
				Gifts = new List<Gift>(), InAppBundlePurchased = new Dictionary<string, int>(),
			};
			foreach (KeyValuePair<int, Faction> hero in Catalog.HeroFaction)
				if (!Catalog.UnlockConditions.ContainsKey(hero.Key))
					a.Game.HeroesOf(hero.Value)[hero.Key.ToString()] = new HeroSkins();
			a.History = new HistoryRecord { CompletedHeavenStage = new Dictionary<string, int>(), CompletedHellStage = new Dictionary<string, int>(), HeavenLevel = 1, HellLevel = 1 };
			Accounts[uid] = a;
			return a;
		}
	}

	internal class Account
	{
		public long UId;
		public string Username, Password, TokenPass;
		public UserInfo User;
		public ProfileInfo Profile;
		public PlayerInfo Player;
		public GameInfo Game;
		public HistoryRecord History;
		public readonly HashSet<string> Wishlist = new HashSet<string>();
		public int Tutorial;
		/// <summary>PVP wins and losses by the faction played: heaven at 0, hell at 1.</summary>
		public readonly int[] Wins = new int[2], Losses = new int[2];
		public string Token { get { return new TokenData { UId = UId, TokenPass = TokenPass }.EncodeToken(); } }

		/// <summary>A new nickname; the battle tag follows it (nickname#UId).</summary>
		public void Rename(string nickname)
		{
			Profile.Nickname = nickname;
			Profile.BattleTag = nickname + "#" + UId;
		}
	}

	internal static class GameInfoExtensions
	{
		public static Dictionary<string, HeroSkins> HeroesOf(this GameInfo g, Faction f) { return f == Faction.HELL ? g.HellHeroesPurchased : g.HeavenHeroesPurchased; }
		public static List<int> UnlockedOf(this GameInfo g, Faction f) { return f == Faction.HELL ? g.HellHeroesUnlocked : g.HeavenHeroesUnlocked; }
		public static bool Owns(this GameInfo g, int heroId)
		{
			string id = heroId.ToString();
			return g.HeavenHeroesPurchased.ContainsKey(id) || g.HellHeroesPurchased.ContainsKey(id) || g.HeavenHeroesUnlocked.Contains(heroId) || g.HellHeroesUnlocked.Contains(heroId);
		}
	}

	/// <summary>The game data the server needs, read from the client's Resources/DB when it can be found (env GAMESERVER_DATA or a parent folder).</summary>
	internal class Catalog
	{
		public readonly Dictionary<int, Faction> HeroFaction = new Dictionary<int, Faction>();
		public readonly Dictionary<int, int> SkinHero = new Dictionary<int, int>();
		public readonly Dictionary<int, HeroUnlockConditions> UnlockConditions = new Dictionary<int, HeroUnlockConditions>();
		public readonly Dictionary<int, JObject> Levels = new Dictionary<int, JObject>();
		public readonly List<RoomEntry> Rooms = new List<RoomEntry>();
		public readonly List<int> Portraits = new List<int>();
		public readonly Dictionary<int, JObject> Bosses = new Dictionary<int, JObject>();
		public Dictionary<int, HeroStats> Heroes = new Dictionary<int, HeroStats>();
		public Dictionary<int, ComboInfo> Combos = new Dictionary<int, ComboInfo>();
		public Dictionary<int, ProjectileStats> Projectiles = new Dictionary<int, ProjectileStats>();
		public Dictionary<int, TrapInfo> Traps = new Dictionary<int, TrapInfo>();
		public XElement Ai = new XElement("AIRepo");
		string _dir;

		/// <summary>The battle map of a room path ("Levels/map_1" is Bundle/Src/Map/map_1.json beside DB), read anew for each match.</summary>
		public MapInfo Map(string path)
		{
			return JsonConvert.DeserializeObject<MapInfo>(File.ReadAllText(Path.Combine(_dir, "..", "Bundle", "Src", "Map", path.Substring(path.LastIndexOf('/') + 1) + ".json")));
		}
		public readonly List<string> PublicRooms = new List<string>();

		public static Catalog Load()
		{
			Catalog c = new Catalog();
			string dir = c._dir = Environment.GetEnvironmentVariable("GAMESERVER_DATA") ?? FindDb();
			foreach (JObject h in Read(dir, "hero.json"))
				if (h["faction"] != null) c.HeroFaction[(int)h["id"]] = (Faction)(int)h["faction"];
			foreach (JObject s in Read(dir, "skin.json")) c.SkinHero[(int)s["id"]] = (int)s["heroid"];
			foreach (JObject p in Read(dir, "portrait.json")) c.Portraits.Add((int)p["id"]);
			foreach (JObject m in Read(dir, "message.json"))
				if ((string)m["id"] == "96") foreach (JToken l in m["language"]) c.PublicRooms.Add((string)l["value"]);
			foreach (JObject u in Read(dir, "herounlockconditions.json")) c.UnlockConditions[(int)u["HeroId"]] = u.ToObject<HeroUnlockConditions>();
			foreach (JObject l in Read(dir, "level.json")) c.Levels[(int)l["id"]] = l;
			foreach (JObject b in Read(dir, "boss.json")) c.Bosses[(int)b["id"]] = b;
			foreach (JObject h in Read(dir, "herostats.json")) c.Heroes[(int)h["HeroId"]] = h.ToObject<HeroStats>();
			foreach (JObject h in Read(dir, "comboinfo.json")) c.Combos[(int)h["ComboId"]] = h.ToObject<ComboInfo>();
			foreach (JObject h in Read(dir, "projectilestats.json")) c.Projectiles[(int)h["ProjectileId"]] = h.ToObject<ProjectileStats>();
			foreach (JObject h in Read(dir, "trapinfo.json")) c.Traps[(int)h["TrapId"]] = h.ToObject<TrapInfo>();
			if (dir != null && File.Exists(Path.Combine(dir, "ai.xml"))) c.Ai = XElement.Load(Path.Combine(dir, "ai.xml"));
			if (dir != null) LevelUpRewardManager.GetInstance().LoadDataFromJson(Path.Combine(dir, "levelupreward.json"));
			foreach (JObject r in Read(dir, "pvproom.json"))
			{
				int gold = (int)r["cost_gold"], gems = (int)r["cost_gems"];
				c.Rooms.Add(new RoomEntry
				{
					RoomTypeId = (int)r["id"], RoomType = gold > 0 || gems > 0 ? PrileTia.Nornelia.RoomType.Ranked : PrileTia.Nornelia.RoomType.NonRanked,
					RoomStatus = PrileTia.Nornelia.RoomStatus.Open, MapName = (string)r["path"], EntranceFee = gems > 0 ? gems : gold,
					CurrencyType = gems > 0 ? PrileTia.Nornelia.CurrencyType.Gem : PrileTia.Nornelia.CurrencyType.Gold,
					LevelLimit = new List<int> { (int)r["min_level"], (int)r["max_level"] }, HasChest = (bool)r["spinreward"], SkipHeroCheck = (bool)r["skipherocheck"],
					OpenTime = DateTime.UtcNow.Date, OpenDuration = 24 * 60, StartDate = DateTime.UtcNow.Date, EndDate = DateTime.UtcNow.Date.AddYears(1),
					WinnerExp = 50, LoserExp = 10, WinnerReward = 100, BossId = (int?)r["bossid"] ?? 0,
				});
			}
			return c;
		}

		static string FindDb()
		{
			foreach (string start in new[] { AppContext.BaseDirectory, Environment.CurrentDirectory })
				for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent)
				{
					string p = Path.Combine(d.FullName, "002_PrileTia", "Resources", "DB");
					if (Directory.Exists(p)) return p;
				}
			return null;
		}

		static JArray Read(string dir, string file)
		{
			string path = dir == null ? null : Path.Combine(dir, file);
			return path != null && File.Exists(path) ? JArray.Parse(File.ReadAllText(path)) : new JArray();
		}
	}
}
