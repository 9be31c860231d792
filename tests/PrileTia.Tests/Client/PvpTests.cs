using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using GameServer;
using Xunit;

namespace PrileTia.Tests.Client
{
	/// <summary>PVP through the server stand-in: two (or three) Player starts matched in the lobby and playing one 001 Match on its game server.</summary>
	public class PvpTests
	{
		/// <summary>
		/// Decks of three ids each, sent as one value; Spawn picks heroes from them, 1 and 2 for
		/// the Heaven side and 4 for the Hell side.
		/// </summary>
		const string Heaven = "id=1 ; id=2 ; id=3", Hell = "id=4 ; id=5 ; id=6";
		readonly List<string> _log = new List<string>();

		GameServerStandIn Server(double confirm = 1.5)
		{
			// The Log callback runs on the server side, so it appends under the lock and wakes any
			// Logged waiting for a match.
			GameServerStandIn server = new GameServerStandIn { MatchSeconds = 20, MatchConfirmSeconds = confirm, Log = l => { lock (_log) { _log.Add(l); Monitor.PulseAll(_log); } } };
			server.Start();
			return server;
		}

		/// <summary>Waits until the server has written count lines matching the pattern.</summary>
		void Logged(string pattern, int count = 1)
		{
			// count is checked against the whole log since the server started, not against new
			// lines; the wait is clamped to zero, where Monitor.Wait returns false and the timeout
			// is thrown with the full log.
			DateTime end = DateTime.UtcNow.AddSeconds(30);
			lock (_log)
				while (_log.Count(l => Regex.IsMatch(l, pattern)) < count)
					if (!Monitor.Wait(_log, end - DateTime.UtcNow > TimeSpan.Zero ? end - DateTime.UtcNow : TimeSpan.Zero)) throw new TimeoutException("server log has no " + pattern + ":\n" + string.Join("\n", _log));
		}

		/// <summary>Boots the Players together, then registers them one by one as guests (UIds 100001, 100002, ...) and logs them in to chat.</summary>
		static PlayerProcess[] Players(GameServerStandIn server, params string[] names)
		{
			// The middle ToArray starts every Task.Run before Result blocks on the first, so the
			// clients boot in parallel; registration then runs in order, which fixes the UIDs by
			// position.
			PlayerProcess[] players = names.Select(n => Task.Run(() => new PlayerProcess(server))).ToArray().Select(t => t.Result).ToArray();
			for (int i = 0; i < names.Length; i++)
				players[i].RegisterGuest(names[i], true);
			return players;
		}

		/// <summary>
		/// Sends the four lines without waiting; JoinGame's deferred answer is awaited by the
		/// caller.
		/// </summary>
		static void Find(PlayerProcess p, int room, string deck, string type = "PVP")
		{
			p.Send("UIActionManager.SetGameAs" + type);
			p.Send("UIActionManager.SetSelectedStage id=" + room);
			p.Send("UIActionManager.SetSelectedDeck " + deck);
			p.Send("UIActionManager.JoinGame");
		}

		/// <summary>A finds first (side 0), B second; both accept, connect, enter the battle and spawn: A two heroes, B one, so A wins at the time limit.</summary>
		void Match(PlayerProcess a, PlayerProcess b, int room)
		{
			// a's lobby line with UID 100001 must be logged before b searches, which puts a on
			// side 0; then two "Lobby 35" lines must exist before accepting.
			Find(a, room, Heaven);
			Logged("^photon Lobby 3 -> 0 .* 100001$");
			Find(b, room, Hell);
			Logged("^photon Lobby 35 -> 0", 2);
			// Both accepts are sent before either side waits for its JoinGame answer.
			foreach (PlayerProcess p in new[] { a, b }) p.Send("UIActionManager.AcceptMatch");
			foreach (PlayerProcess p in new[] { a, b })
			{
				p.WaitFor("^UIActionManager.JoinGame -> \\{\"comparebool\":true\\}$");
				p.Send("UIActionManager.LoadSceneAsync InGame 3");
			}
			// Each side must get event 26 before it reports ready.
			foreach (PlayerProcess p in new[] { a, b }) { p.WaitFor("^event 26$"); p.Send("InGameManager.LocalPlayerReady"); }
			Spawn(a, 1, 0);
			Spawn(a, 2, 2);
			Spawn(b, 4, 1);
		}

		static void Spawn(PlayerProcess p, int hero, int lane)
		{
			p.Send("UIActionManager.InGameSelectHero id=" + hero);
			p.Send("UIActionManager.InGameSelectLane id=" + lane);
			// Event 30 with the hero id confirms the spawn before the next hero is chosen.
			p.WaitFor("^event 30 uid " + hero + "$");
		}

		/// <summary>The battle result flag counts the BattleResult: 0 win, 1 lose.</summary>
		static void Result(PlayerProcess p, int result, string info)
		{
			// Waits up to 60 seconds, longer than the default 30 of WaitFor, for event 27 at the
			// end of the battle.
			p.WaitFor("^event 27$", 60);
			p.Expect("UISetFlag.CheckFlagCount 2", "= \\{\"root\":" + result + "\\}$");
			p.Expect("GameManager.GetResultInfo", "= \\{" + info);
		}

		[Fact]
		public void PvpMatchEndsWithTheResultAndTheSpinRewardOnBothSides()
		{
			GameServerStandIn server = Server();
			PlayerProcess[] ps = Players(server, "Alice", "Bob");
			try
			{
				PlayerProcess a = ps[0], b = ps[1];
				a.Send("UIActionManager.SetGameAsPVP");
				a.Expect("UIActionManager.GetAllServerPVPRoomsInfo", "-> .*\"roomtypeid\":2,");
				a.Expect("UIActionManager.GetPVPRoomOpenInfo id=2", "-> .*\"comparebool\":true,.*\"entrancefee\":50,\"haschest\":true");
				a.Expect("UIActionManager.CanChallengePVP id=2", "= \\{\"comparebool\":true");
				Match(a, b, 2);
				// The winner gets 50 exp and 100 gold, the loser 10 exp and no gold.
				Result(a, 0, "\"exp\":50,\"gold\":100,");
				Result(b, 1, "\"exp\":10,\"gold\":0,");
				// Two "Game 31" server lines must be logged before the spin reward is polled.
				Logged("^photon Game 31 -> 0", 2);
				// Polls up to 21 times with 20 sleeps of 250 ms, about five seconds, accepting any
				// immediate answer until one has isspinreward true.
				foreach (PlayerProcess p in ps)
					for (int i = 0; !Regex.IsMatch(p.Expect("GameManager.GetSpinRewardResult", "="), "\"isspinreward\":true"); i++)
						if (i < 20) Thread.Sleep(250); else throw new TimeoutException("no spin reward");
			}
			finally { foreach (PlayerProcess p in ps) p.Dispose(); server.Stop(); }
		}

		[Fact]
		public void DeclinedMatchEndsTheSearchForBoth()
		{
			// A ten-second confirmation window, instead of 1.5 seconds, leaves time for the
			// explicit rejection.
			GameServerStandIn server = Server(10);
			PlayerProcess[] ps = Players(server, "Alice", "Bob");
			try
			{
				Find(ps[0], 1, Heaven);
				Find(ps[1], 1, Hell);
				Logged("^photon Lobby 35 -> 0", 2);
				ps[1].Send("UIActionManager.RejectMatch");
				ps[1].WaitFor("^UIActionManager.JoinGame -> \\{\"comparebool\":false,\"message\":\"You declined the battle\\.\"\\}$");
				ps[0].WaitFor("^UIActionManager.JoinGame -> \\{\"comparebool\":false,\"message\":\"Your opponent declined the battle\\.\"\\}$");
				// The search end for the second player must be logged as "Lobby 20" with UID
				// 100002.
				Logged("^photon Lobby 20 -> 0 .* 100002$");
			}
			finally { foreach (PlayerProcess p in ps) p.Dispose(); server.Stop(); }
		}

		[Fact]
		public void FriendPvpInviteIsRejected()
		{
			GameServerStandIn server = Server();
			PlayerProcess[] ps = Players(server, "Alice", "Bob");
			try
			{
				PlayerProcess a = ps[0], b = ps[1];
				a.Send("UIActionManager.AddFriend UID=100002");
				b.WaitFor("^popup shown \\[\"Popup_FriendRequest");
				b.Send("UIActionFriendCommands.FriendReqAccept UID=100001");
				a.WaitFor("^event 16 uid 100002$");
				// The opponent is set before the FPVP search, and the search sends b the friend
				// PVP popup; rejecting it fails a's JoinGame.
				a.Send("UIActionManager.SetOpponentInfo UID=100002 nickname=Bob");
				Find(a, 1, Heaven, "FPVP");
				b.WaitFor("^popup shown \\[\"Popup_FriendPvpRequest");
				b.Send("UIActionPVPCommands.FriendPvpReqReject UID=100001");
				a.WaitFor("^UIActionManager.JoinGame -> \\{\"comparebool\":false,\"message\":\"Your opponent declined\\.\"\\}$");
			}
			finally { foreach (PlayerProcess p in ps) p.Dispose(); server.Stop(); }
		}

		[Fact]
		public void SpectatorSeesTheSameResult()
		{
			GameServerStandIn server = Server();
			PlayerProcess[] ps = Players(server, "Alice", "Bob", "Carol");
			try
			{
				PlayerProcess a = ps[0], b = ps[1], c = ps[2];
				Match(a, b, 1);
				c.Send("UIActionManager.SetGameAsPVP");
				c.Send("UIActionManager.SetSelectedStage id=1");
				// The live match list must show match 1 with both players' UIDs before the
				// spectator joins it.
				c.Expect("UIActionManager.GetLiveMatches id=1", "-> .*\"matchlist\":\\[\\{\"matchid\":1,\"matchmode\":0,\"server\":\"127\\.0\\.0\\.1\",\"players\":\\[\\{.*\"UID\":100001,.*\"UID\":100002,");
				c.Send("UIActionManager.SetPlayerInfo 0 nickname=Alice avatarid=0");
				c.Send("UIActionManager.SetPlayerInfo 1 nickname=Bob avatarid=0");
				c.Send("UIActionManager.JoinMatchAsSpectator server=127.0.0.1 matchid=1");
				c.WaitFor("^event 105$");
				c.Send("UIActionManager.LoadSceneAsync InGame 3");
				c.WaitFor("^event 26$");
				// The spectator's join must be logged as "Game 42" with UID 100003 before the
				// results are checked.
				Logged("^photon Game 42 -> 0 .* 100003$");
				Result(a, 0, "\"exp\":50,");
				Result(b, 1, "\"exp\":10,");
				// The spectator gets the same result flag and exp as the winner.
				Result(c, 0, "\"exp\":50,");
			}
			finally { foreach (PlayerProcess p in ps) p.Dispose(); server.Stop(); }
		}
	}
}
