// Stand-in for the game's servers: matchmaking in the Photon lobby and the game server that runs each PVP, friend PVP or boss match with the 001 Match.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using ExitGames.Client.Photon;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PrileTia.Nornelia.AI;
using PrileTia.Nornelia.BattleLogic;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Net.Photon.Dto;
using PrileTia.Nornelia.Net.Photon.Enum;
using PrileTia.Nornelia.Net.Result;
using Frame = ExitGames.Client.Photon.PhotonStandInWire.Frame;
using Wire = ExitGames.Client.Photon.PhotonStandInWire;

namespace GameServer
{
	/// <summary>One match from the lobby's find to its end: both sides (side 1 of a boss fight is the boss), their decks and, once both accept, the 001 Match.</summary>
	internal class Game
	{
		public long Id;
		public RoomEntry Room;
		public bool Friend;
		public readonly Account[] Players = new Account[2];
		public readonly Deck[] Decks = new Deck[2];
		public readonly bool[] Accepted = new bool[2], Ready = new bool[2];
		public readonly Peer[] Peers = new Peer[2];
		public readonly List<Peer> Spectators = new List<Peer>();
		public readonly DateTime Found = DateTime.UtcNow;
		public bool Declined;
		public Timer Confirm;
		public Match Match;
		public readonly List<AiController> Ai = new List<AiController>();
		public JObject Boss;

		public int Side(Account a) { return a == null ? -1 : Players[0] == a ? 0 : Players[1] == a ? 1 : -1; }
		public IEnumerable<Peer> Viewers { get { return Peers.Where(p => p != null).Concat(Spectators); } }
	}

	internal partial class PhotonServer
	{
		const float Tick = 0.05f;
		readonly Dictionary<long, Game> _games = new Dictionary<long, Game>();
		readonly List<KeyValuePair<Account, FindMatchRequest>> _queue = new List<KeyValuePair<Account, FindMatchRequest>>();
		readonly Dictionary<long, FindTargetMatchRequest> _targets = new Dictionary<long, FindTargetMatchRequest>();
		long _nextMatchId = 1;

		/// <summary>The battle event args travel as the custom types the client registers in PhotonClient.Start, under the same codes.</summary>
		static void RegisterBattleTypes()
		{
			Type[] types = { typeof(BattleHeroSpawnSucceedEventArgs), typeof(BattleHeroUpdateEventArgs), typeof(BattleHeroStateChangeEventArgs), typeof(BattleHeroHitEventArgs),
				typeof(BattleArtifactHitEventArgs), typeof(BattleMatchUpdateEventArgs), typeof(BattleProjectileSpawnedEventArgs), typeof(BattleProjectileUpdateEventArgs),
				typeof(BattleTrapSpawnedEventArgs), typeof(BattleTrapUpdateEventArgs), typeof(BattleEffectAppliedEventArgs), typeof(BattleEffectRemovedEventArgs),
				typeof(BattleObjectRemovedEventArgs), typeof(BattleProjectileHitEventArgs) };
			for (int i = 0; i < types.Length; i++)
				Wire.RegisterType(types[i], (byte)(i + 1), (SerializeMethod)Delegate.CreateDelegate(typeof(SerializeMethod), types[i].GetMethod("Serialize")),
					(DeserializeMethod)Delegate.CreateDelegate(typeof(DeserializeMethod), types[i].GetMethod("Deserialize")));
		}

		void RegisterMatchHandlers()
		{
			RegisterBattleTypes();
			On<GetPVPRoomsRequest, GetPVPRoomsResponse>(ClientRequestCode.GetPVPRoomsRequest, (c, q, r) => { r.RoomList = Server.Catalog.Rooms; return ServerResult.SUCCESS; });
			On<GetMatchListRequest, GetMatchListResponse>(ClientRequestCode.GetMatchListRequest, (c, q, r) =>
			{
				r.MatchList = _games.Values.Where(g => g.Match != null && g.Boss == null && g.Room.RoomTypeId == q.RoomTypeId && g.Match.Status == MatchStatus.Started)
					.Select(g => new MatchInfo { MatchId = g.Id, MatchMode = MatchMode.OneOnOne, GameServerIP = Server.Host, Players = g.Players.Select(a => a.Profile).ToList() }).ToList();
				return ServerResult.SUCCESS;
			});
			On<FindMatchRequest, FindMatchResponse>(ClientRequestCode.FindMatchRequest, (c, q, r) =>
			{
				RoomEntry room = Server.Catalog.Rooms.Find(x => x.RoomTypeId == q.RoomTypeId);
				if (room == null || q.Deck == null || q.Deck.SelectedHeroes.Count == 0) return ServerResult.MATCHMAKING_FAILED;
				if (room.CurrencyType == PrileTia.Nornelia.CurrencyType.Gem ? c.Me.Player.Gem < room.EntranceFee : c.Me.Player.Gold < room.EntranceFee) return ServerResult.INSUFFICENT_GOLDS_OR_GEMS;
				_queue.RemoveAll(x => x.Key == c.Me);
				JObject boss;
				if (room.BossId > 0 && Server.Catalog.Bosses.TryGetValue(room.BossId, out boss))
				{
					ServerResult start = BossStart(c);
					if (start != ServerResult.SUCCESS) return start;
					Deck deck = new Deck();
					foreach (JToken e in boss["enemies"]) { deck.SelectedHeroes.Add((int)e["id"]); deck.SelectedSkins.Add(0); }
					Found(c, NewGame(room, c.Me, q.Deck, null, deck, boss));
					return ServerResult.SUCCESS;
				}
				int i = _queue.FindIndex(x => x.Value.RoomTypeId == q.RoomTypeId);
				if (i < 0) { _queue.Add(new KeyValuePair<Account, FindMatchRequest>(c.Me, q)); return ServerResult.SUCCESS; }
				KeyValuePair<Account, FindMatchRequest> other = _queue[i];
				_queue.RemoveAt(i);
				Found(c, NewGame(room, other.Key, other.Value.Deck, c.Me, q.Deck, null));
				return ServerResult.SUCCESS;
			});
			On<FindTargetMatchRequest, FindTargetMatchResponse>(ClientRequestCode.FindTargetMatchRequest, (c, q, r) =>
			{
				RoomEntry room = Server.Catalog.Rooms.Find(x => x.RoomTypeId == q.RoomTypeId);
				Account friend = Server.ById(q.OpponentId);
				if (room == null || friend == null || q.Deck == null || q.Deck.SelectedHeroes.Count == 0) return ServerResult.MATCHMAKING_FAILED;
				FindTargetMatchRequest other;
				_targets[c.Me.UId] = q;
				if (!_targets.TryGetValue(friend.UId, out other) || other.OpponentId != c.Me.UId) return ServerResult.SUCCESS;
				_targets.Remove(friend.UId);
				_targets.Remove(c.Me.UId);
				Game g = NewGame(room, friend, other.Deck, c.Me, q.Deck, null);
				g.Friend = true;
				Found(c, g);
				return ServerResult.SUCCESS;
			});
			OnString(ClientRequestCode.LeaveMatchMakingRequest, c => { Leave(c.Me.UId); return ServerResult.SUCCESS; });
			On<AcceptMatchRequest, AcceptMatchResponse>(ClientRequestCode.AcceptMatchRequest, (c, q, r) =>
			{
				Game g;
				int side = _games.TryGetValue(q.MatchId, out g) ? g.Side(c.Me) : -1;
				if (side < 0 || g.Declined) return ServerResult.MATCH_NOT_FOUND;
				g.Accepted[side] = true;
				if (g.Accepted[0] && g.Accepted[1] && g.Confirm == null)
					g.Confirm = new Timer(_ => { lock (Server.Gate) Made(g); }, null, TimeSpan.FromSeconds(Math.Max(0, Server.MatchConfirmSeconds - (DateTime.UtcNow - g.Found).TotalSeconds)), Timeout.InfiniteTimeSpan);
				return ServerResult.SUCCESS;
			});
			On<DeclineMatchRequest, DeclineMatchResponse>(ClientRequestCode.DeclineMatchRequest, (c, q, r) =>
			{
				Game g;
				if (!_games.TryGetValue(q.MatchId, out g) || g.Side(c.Me) < 0 || g.Match != null) return ServerResult.MATCH_NOT_FOUND;
				g.Declined = true;
				_games.Remove(g.Id);
				foreach (Account a in g.Players) if (a != null) c.Event(a, ClientEventCode.PvpRejected, new PvpRejectEvent());
				return ServerResult.SUCCESS;
			});

			On<ClientGameRegisterRequest, ClientGameRegisterResponse>(ClientRequestCode.ClientGameRegisterRequest, (c, q, r) =>
			{
				Game g;
				if (!_games.TryGetValue(q.MatchId, out g) || g.Match == null) return ServerResult.MATCH_NOT_FOUND;
				int side = g.Side(c.Me);
				c.Peer.UId = c.Me.UId;
				if (side >= 0) g.Peers[side] = c.Peer;
				else g.Spectators.Add(c.Peer);
				r.PlayerIndex = Math.Max(0, side);
				r.PlayerDecks = g.Decks.ToList();
				return ServerResult.SUCCESS;
			});
			On<BattleReadyRequestMsg, BattleReadyResponseMsg>(ClientRequestCode.BattleReadyRequest, (c, q, r) =>
			{
				Game g = GameOf(c.Peer);
				if (g == null) return ServerResult.MATCH_NOT_FOUND;
				int side = Array.IndexOf(g.Peers, c.Peer);
				if (side < 0)
				{
					if (g.Match.Status == MatchStatus.Started)
					{
						c.Peer.Send(Json(ClientEventCode.BattleReadyEvent, new BattleReadyEventMsg { Args = new BattleReadyEventArgs { Players = g.Match.Players } }));
						c.Peer.Send(Json(ClientEventCode.BattleStartEvent, new BattleStartEventMsg { Args = new BattleStartedEventArgs() }));
					}
					return ServerResult.SUCCESS;
				}
				if (g.Ready[side]) return ServerResult.SUCCESS;
				g.Ready[side] = true;
				g.Match.Ready(side);
				if (g.Match.Status == MatchStatus.Started) new Thread(() => Run(g)) { IsBackground = true }.Start();
				return ServerResult.SUCCESS;
			});
			On<BattleSpawnRequestMsg, BattleSpawnResponseMsg>(ClientRequestCode.BattleSpawnRequest, (c, q, r) =>
			{
				Game g = GameOf(c.Peer);
				int side = g == null ? -1 : Array.IndexOf(g.Peers, c.Peer);
				if (side < 0 || g.Match.Status != MatchStatus.Started) return ServerResult.MATCH_NOT_FOUND;
				if (q.IsCombo) g.Match.SpawnCombo(side, q.SlotIndex, q.LaneIndex, q.WorldPos, false);
				else g.Match.Spawn(side, q.SlotIndex, q.LaneIndex, false, q.WorldPos);
				return ServerResult.SUCCESS;
			});
			On<BattleQuitRequestMsg, BattleQuitResponseMsg>(ClientRequestCode.BattleQuitRequest, (c, q, r) =>
			{
				Game g = GameOf(c.Peer);
				if (g == null) return ServerResult.MATCH_NOT_FOUND;
				int side = Array.IndexOf(g.Peers, c.Peer);
				if (side < 0) g.Spectators.Remove(c.Peer);
				else g.Match.Quit((byte)side, QuitReason.Quit);
				return ServerResult.SUCCESS;
			});
			On<BaseRequestMsg, BattleSyncRespondMsg>(ClientRequestCode.GetMatchSyncDataRequest, (c, q, r) =>
			{
				Game g = GameOf(c.Peer);
				if (g == null) return ServerResult.MATCH_NOT_FOUND;
				r.SyncData = g.Match.GetMatchSyncData();
				return ServerResult.SUCCESS;
			});
		}

		Game GameOf(Peer peer)
		{
			return _games.Values.FirstOrDefault(g => g.Match != null && (g.Peers.Contains(peer) || g.Spectators.Contains(peer)));
		}

		void Leave(long uid)
		{
			_queue.RemoveAll(x => x.Key.UId == uid);
			_targets.Remove(uid);
		}

		/// <summary>A connection closed: a lobby peer leaves matchmaking, a player's game peer quits a running match.</summary>
		internal void Gone(Peer peer)
		{
			lock (Server.Gate)
			{
				if (peer.App != "Game") { Leave(peer.UId); return; }
				_chests.Remove(peer);
				Game g = GameOf(peer);
				if (g == null) return;
				g.Spectators.Remove(peer);
				int side = Array.IndexOf(g.Peers, peer);
				if (side >= 0 && g.Match.Status == MatchStatus.Started) g.Match.Quit((byte)side, QuitReason.Disconnect);
			}
		}

		Game NewGame(RoomEntry room, Account a, Deck deckA, Account b, Deck deckB, JObject boss)
		{
			Game g = new Game { Id = _nextMatchId++, Room = room, Boss = boss };
			g.Players[0] = a; g.Players[1] = b;
			g.Decks[0] = deckA; g.Decks[1] = deckB;
			g.Accepted[1] = boss != null;
			_games[g.Id] = g;
			return g;
		}

		/// <summary>Tells each side (after this request's answer) who it meets: FindMatchEvent, with the boss for a boss fight.</summary>
		void Found(Call c, Game g)
		{
			for (int side = 0; side < 2; side++)
			{
				Account me = g.Players[side], them = g.Players[1 - side];
				if (me == null) continue;
				FindMatchEvent e = new FindMatchEvent { GameServerIP = Server.Host, MatchId = g.Id, OpponentDeck = g.Decks[1 - side] };
				if (them != null)
				{
					e.OpponentId = them.UId; e.OpponentNickname = them.Profile.Nickname; e.OpponentBattleTag = them.Profile.BattleTag; e.OpponentPortraitId = them.Profile.Portrait;
					e.AvatarId = them.Profile.AvatarId; e.OpponentLevel = Math.Max(them.History.HeavenLevel, them.History.HellLevel); e.OpponentWins = them.Wins.Sum(); e.OpponentLoses = them.Losses.Sum();
				}
				else e.BossInfo = Boss;
				c.Event(me, ClientEventCode.FindMatchEvent, e);
			}
		}

		/// <summary>Both accepted and nobody declined in time: the entrance fees are taken, the 001 Match is set up and both are told (PvpAccepted).</summary>
		void Made(Game g)
		{
			if (g.Declined || g.Match != null) return;
			Catalog data = Server.Catalog;
			Match m = g.Match = new Match(data.Heroes, data.Combos, data.Projectiles, data.Traps);
			m.Init(false, data.Map(g.Room.MapName));
			m.TimeLimit = g.Boss != null ? Math.Min(Boss.MatchDuration, Server.MatchSeconds) : Server.MatchSeconds;
			for (int side = 0; side < 2; side++)
			{
				Deck d = g.Decks[side];
				m.AddPlayer(side, g.Players[side] == null ? Boss.CurHealth : 1000, 100, d.SelectedHeroes.Select(id => data.Heroes[id]).ToList(), d.SelectedCombos.Where(data.Combos.ContainsKey).Select(id => data.Combos[id]).ToList());
			}
			WireEvents(g);
			Call c = new Call();
			foreach (Account a in g.Players.Where(a => a != null))
			{
				if (!g.Friend && g.Boss == null)
					Pay(a, g.Room.CurrencyType == PrileTia.Nornelia.CurrencyType.Gem ? 0 : g.Room.EntranceFee, g.Room.CurrencyType == PrileTia.Nornelia.CurrencyType.Gem ? g.Room.EntranceFee : 0);
				c.Event(a, ClientEventCode.PvpAccepted, new PvpAcceptEvent());
			}
			if (g.Boss != null) StartBossAi(g);
			Flush(c);
		}

		/// <summary>The boss side plays by the AI its boss row names (ai.xml, as the client's AIRepo reads it).</summary>
		void StartBossAi(Game g)
		{
			XElement ai = Server.Catalog.Ai.Elements("AI").FirstOrDefault(x => (string)x.Attribute("id") == (string)g.Boss["ai"]);
			foreach (XElement behavior in ai == null ? Enumerable.Empty<XElement>() : ai.Elements("Behavior"))
			{
				AINodeInfo root = new AINodeInfo { ClassName = typeof(AIParallel).Name, Enabled = (bool?)behavior.Attribute("enabled") ?? false, Children = behavior.Elements("Node").Select(Node).ToList() };
				g.Ai.Add(new AiController(g.Match, root));
			}
			g.Ready[1] = true;
			g.Match.Ready(1);
		}

		static AINodeInfo Node(XElement x)
		{
			AINodeInfo n = new AINodeInfo { ClassName = (string)x.Attribute("className"), Children = x.Elements("Node").Select(Node).ToList() };
			foreach (XAttribute a in x.Attributes().Where(a => a.Name != "className")) n.Data[a.Name.LocalName] = (string)a;
			return n;
		}

		/// <summary>The match's own timer: a fixed tick under the server's lock, with regen and the periodical update once a second, as the client does for local matches.</summary>
		void Run(Game g)
		{
			DateTime next = DateTime.UtcNow;
			float second = 0;
			while (true)
			{
				next = next.AddSeconds(Tick);
				TimeSpan wait = next - DateTime.UtcNow;
				if (wait > TimeSpan.Zero) Thread.Sleep(wait);
				lock (Server.Gate)
				{
					if (g.Match.Status == MatchStatus.Ended) { _games.Remove(g.Id); return; }
					g.Match.Simulate(Tick);
					foreach (AiController ai in g.Ai) ai.Simulate(Tick);
					if ((second += Tick) >= 1 && g.Match.Status != MatchStatus.Ended)
					{
						second -= 1;
						g.Match.PlayerRegen();
						g.Match.GetPeriodicalUpdate();
					}
				}
			}
		}

		internal static Frame Json(ClientEventCode code, BaseEventMsg msg)
		{
			return Wire.Event((byte)code, new Dictionary<byte, object> { { (byte)PhotonParams.PAYLOAD, JsonConvert.SerializeObject(msg) } });
		}

		static void Send(IEnumerable<Peer> peers, ClientEventCode code, object payload)
		{
			Frame f = payload as BaseEventMsg != null ? Json(code, (BaseEventMsg)payload) : Wire.Event((byte)code, new Dictionary<byte, object> { { (byte)PhotonParams.IS_STRING, 1 }, { (byte)PhotonParams.PAYLOAD, payload } });
			foreach (Peer p in peers.ToList()) p.Send(f);
		}

		/// <summary>Every match event goes to both players and the spectators, as RemoteMatch and SpectatorMatch read it: wrapper messages as JSON, the rest as the registered args flagged IS_STRING (passed on undeserialized).</summary>
		void WireEvents(Game g)
		{
			Match m = g.Match;
			m.BattleReady += (s, e) => Send(g.Viewers, ClientEventCode.BattleReadyEvent, new BattleReadyEventMsg { Args = e });
			m.BattleStarted += (s, e) => Send(g.Viewers, ClientEventCode.BattleStartEvent, new BattleStartEventMsg { Args = e });
			m.BattleHeroSpawnSucceed += (s, e) => Send(g.Viewers, ClientEventCode.BattleHeroSpawnEvent, e);
			m.BattleHeroSpawnFailed += (s, e) => Send(g.Peers.Skip(e.PlayerIndex).Take(1).Where(p => p != null), ClientEventCode.BattleHeroSpawnFailedEvent, new BattleHeroSpawnedFailedEventMsg { Args = e });
			m.BattleEnded += (s, e) => Ended(g, e);
			m.BattleUpdated += (s, e) => Send(g.Viewers, ClientEventCode.BattleMatchUpdateEvent, e);
			m.BattleHeroUpdated += (s, e) => Send(g.Viewers, ClientEventCode.BattleHeroUpdateEvent, e);
			m.BattleProjectileSpawned += (s, e) => Send(g.Viewers, ClientEventCode.BattleProjectileSpawnEvent, e);
			m.BattleProjectileUpdated += (s, e) => Send(g.Viewers, ClientEventCode.BattleProjectileUpdateEvent, e);
			m.BattleProjectileHit += (s, e) => Send(g.Viewers, ClientEventCode.BattleProjectileHitEvent, e);
			m.BattleObjectRemoved += (s, e) => Send(g.Viewers, ClientEventCode.BattleObjectRemovedEvent, e);
			m.BattleEffectApplied += (s, e) => Send(g.Viewers, ClientEventCode.BattleEffectAppliedEvent, e);
			m.BattleEffectRemoved += (s, e) => Send(g.Viewers, ClientEventCode.BattleEffectRemovedEvent, e);
			m.BattleArtifactHit += (s, e) => Send(g.Viewers, ClientEventCode.BattleArtifactHitEvent, e);
			m.BattleHeroStateChanged += (s, e) => Send(g.Viewers, ClientEventCode.BattleHeroStateChangeEvent, e);
			m.BattleTrapUpdated += (s, e) => Send(g.Viewers, ClientEventCode.BattleTrapUpdated, e);
			m.BattleTrapSpawned += (s, e) => Send(g.Viewers, ClientEventCode.BattleTrapSpawned, e);
			m.BattleHeroHit += (s, e) => Send(g.Viewers, ClientEventCode.BattleHeroHitEvent, e);
			m.BattlePaused += (s, e) => Send(g.Viewers, ClientEventCode.BattleMatchPauseEvent, new BattlePauseEventMsg { Args = e });
			m.BattleHeroPlayerIndexChanged += (s, e) => Send(g.Viewers, ClientEventCode.BattleHeroPlayerIndexChanged, new BattleHeroPlayerIndexChangedMsg { Args = e });
		}

		/// <summary>
		/// One end event per side: its rewards (room exp and gold, wins and losses by the faction played; exp for the boss damage) go to the
		/// account, the room's chest waits for the side's spin, and the event goes to that side's peer only, since RemoteMatch stops listening
		/// at the first end it reads; the spectators get side 0's.
		/// </summary>
		void Ended(Game g, BattleEndedEventArgs e)
		{
			Account a = g.Players[e.PlayerIndex];
			Peer peer = g.Peers[e.PlayerIndex];
			Call c = new Call();
			e.RewardType = BattleRewardType.None;
			e.RewardAmount = e.Exp = 0;
			if (a != null && g.Boss != null)
				e.Exp = BossEnd(c, a, g.Match.GetPlayer(1).InitialHealth - g.Match.GetPlayer(1).CurrentHealth, (int)e.Duration, g.Decks[0].Faction);
			else if (a != null && !g.Friend)
			{
				bool win = e.Result == BattleResult.Win;
				int faction = g.Decks[e.PlayerIndex].Faction == PrileTia.Nornelia.UserType.Faction.HELL ? 1 : 0;
				e.Exp = win ? g.Room.WinnerExp : g.Room.LoserExp;
				if (win) { e.RewardType = BattleRewardType.Gold; e.RewardAmount = g.Room.WinnerReward; a.Player.Gold += e.RewardAmount; a.Wins[faction]++; }
				else if (e.Result == BattleResult.Lose) a.Losses[faction]++;
				AddExp(c, a, g.Decks[e.PlayerIndex].Faction, e.Exp);
			}
			if (a != null && peer != null && g.Room.HasChest) _chests[peer] = null;
			Server.Write(string.Format("match {0} side {1}: {2}", g.Id, e.PlayerIndex, e.Result));
			Send(g.Peers.Skip(e.PlayerIndex).Take(1).Where(p => p != null).Concat(e.PlayerIndex == 0 ? g.Spectators : Enumerable.Empty<Peer>()), ClientEventCode.BattleEndEvent, new BattleEndEventMsg { Args = e });
			Flush(c);
		}
	}
}
