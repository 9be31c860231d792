/*
 * End-to-end tests start the Player client as a separate process, type UI events into it and wait
 * for output lines that match regular expressions, while two smaller tests drive Timer and
 * ReplayMatch directly in this process. The helpers JoinStage1, Start and Spawn must run in that
 * order, because each one waits for the answers that the previous one's state makes possible.
 * Since every Ask consumes output in order, a later pattern can only match lines that come after
 * the one matched before it.
 */
using System.Text.RegularExpressions;
using PrileTia.Nornelia.BattleLogic;
using PrileTia.Nornelia.Domain.Battle;
using Xunit;

namespace PrileTia.Tests.Client
{
	/// <summary>Local battles from the Player start, with no server: campaign stage 1 against the AI, its replay, refusals.</summary>
	public class LocalBattleTests
	{
		/// <summary>
		/// Each step waits for its answer before the next is typed. The stage answer must name AI
		/// "1", and CanJoinGame must report true before JoinGame is sent. The deck string is passed
		/// through unchanged, for example "id=1 ; id=2 ; id=3".
		/// </summary>
		static void JoinStage1(PlayerProcess player, string deck)
		{
			player.Ask("UIActionManager.SetFactionAsHeaven", "^UIActionManager.SetFactionAsHeaven = ");
			player.Ask("UIActionManager.SetGameAsLocal", "^UIActionManager.SetGameAsLocal = ");
			player.Ask("UIActionManager.SetSelectedStage id=1", "^UIActionManager.SetSelectedStage = .*\"ai\":\"1\"");
			player.Ask("UIActionManager.SetSelectedDeck " + deck, "^UIActionManager.SetSelectedDeck = ");
			player.Ask("UIActionManager.CanJoinGame", "^UIActionManager.CanJoinGame = {\"comparebool\":true");
			player.Ask("UIActionManager.JoinGame", "^UIActionManager.JoinGame -> {\"comparebool\":true}");
		}

		static void Start(PlayerProcess player)
		{
			// Loading the scene is confirmed by event 109, not by an echo of the command. The AI
			// is activated only after the local player reports ready.
			player.Ask("UIActionManager.LoadSceneAsync InGame 4", "^event 109$");
			player.Ask("InGameManager.LocalPlayerReady", "^InGameManager.LocalPlayerReady = ");
			player.Ask("UIActionManager.ActivateAI", "^UIActionManager.ActivateAI = ");
		}

		/// <summary>
		/// When spawns is true, the lane step waits for the spawn event of that hero, so hero 3
		/// waits for "event 30 uid 3". When it is false, only the echo is awaited, so a refused
		/// spawn does not time out.
		/// </summary>
		static void Spawn(PlayerProcess player, int hero, int lane, bool spawns = true)
		{
			player.Ask("UIActionManager.InGameSelectHero id=" + hero, "^UIActionManager.InGameSelectHero = ");
			player.Ask("UIActionManager.InGameSelectLane id=" + lane, spawns ? "^event 30 uid " + hero + "$" : "^UIActionManager.InGameSelectLane = ");
		}

		[Fact]
		public void CampaignStagePlaysToItsResultAndItsRecordingPlaysBack()
		{
			using (PlayerProcess player = new PlayerProcess())
			{
				JoinStage1(player, "id=1 ; id=2 ; id=3");
				player.Ask("UIActionManager.SetReplayRecording", "^UIActionManager.SetReplayRecording = ");
				player.Ask("UIActionManager.SetPlayerInfo 0 nickname=Alice sprite=avatar_heaven", "^UIActionManager.SetPlayerInfo = ");
				player.Ask("UIActionManager.SetPlayerInfo 1 \"nickname=Imp Captain\" sprite=avatar_hell", "^UIActionManager.SetPlayerInfo = ");
				Start(player);
				Spawn(player, 3, 0);
				Spawn(player, 2, 1);
				Spawn(player, 1, 2);
				// Event 27 marks the end of the match, and the battle gets 45 seconds instead of
				// the default 30.
				player.WaitFor("^event 27$", 45);

				string result = player.Ask("UIActionManager.GetMatchResultData", "^UIActionManager.GetMatchResultData = ");
				Assert.Contains("\"winnerindex\":0,\"playerstats\":[{\"nickname\":\"Alice\"", result);
				Assert.Contains("\"nickname\":\"Imp Captain\"", result);
				Assert.Contains("\"heroid\":3,\"index\":2,\"spawncount\":1", result);
				// Damage taken must be a positive number with no leading zero, while damage given
				// must be exactly 0.
				Assert.Matches("\"herodmgtaken\":[1-9][0-9]*,\"herodmggiven\":0,", result);
				player.Ask("UIActionPVPCommands.GetResultInfo", "^UIActionPVPCommands.GetResultInfo -> {\"exp\":\"50\",\"gold\":\"100\",\"crystal\":\"0\",\"stage\":1,");
				player.Ask("UIActionManager.GetHeroLineupByIndex 1", "^UIActionManager.GetHeroLineupByIndex = \\[{\"sprite\":\"hero_hell_imp\",\"recharge\":3.0,\"heroid\":4,");
				player.Ask("UIActionManager.GetComboLineup 0", "^UIActionManager.GetComboLineup = \\[{\"sprite\":\"combo_heaven\",\"intro\":0.0,\"recharge\":30.0,\"comboid\":1,");

				string files = player.Ask("UIActionManager.GetReplayFiles", "^UIActionManager.GetReplayFiles -> ");
				string file = Regex.Match(files, "\"filename\":\"([^\"]+)\"").Groups[1].Value;
				player.Ask("UIActionManager.ReplayMatch \"filename=" + file + "\"", "^UIActionManager.ReplayMatch = ");
				// Because WaitFor moves forward through the output, the spawn of hero 1 must
				// appear after the spawn of hero 3 in the replay.
				player.WaitFor("^event 30 uid 3$");
				player.WaitFor("^event 30 uid 1$");
				player.WaitFor("^event 27$", 45);
				result = player.Ask("UIActionManager.GetMatchResultData", "^UIActionManager.GetMatchResultData = ");
				Assert.Contains("\"winnerindex\":0,", result);
				Assert.Contains("\"heroid\":3,\"index\":2,\"spawncount\":1", result);
			}
		}

		[Fact]
		public void RefusesLockedStageEmptyDeckAndSpawnWithoutManaThenPausesAndQuits()
		{
			using (PlayerProcess player = new PlayerProcess())
			{
				// Stage 2 is checked for unlock, the click reports it as locked, and joining is
				// then refused.
				player.Ask("UIListItem_Stage.Init CheckUnlock=true id=2", "^UIListItem_Stage.Init = ");
				player.Ask("UIListItem_Stage.DoClick", "^UIListItem_Stage.DoClick = {\"completed\":true,\"id\":\"2\",\"unlocked\":false}");
				player.Ask("UIActionManager.CanJoinGame", "^UIActionManager.CanJoinGame = {\"comparebool\":false");

				JoinStage1(player, "id=3 ; id=6 ; id=2");
				Start(player);
				Spawn(player, 3, 0);
				Spawn(player, 6, 1);
				// The third spawn is expected to fail for lack of mana, so only the echo of the
				// lane selection is awaited.
				Spawn(player, 2, 2, false);
				string state = player.Ask("UIActionManager.GetPlayerInMatchByIndex 0", "^UIActionManager.GetPlayerInMatchByIndex = ");
				// Mana must be between 20 and 24. The first two heroes' cooldowns must be 5 or 6,
				// and the third must be 0 because that hero never spawned.
				Assert.Matches("\"curmana\":2[0-4],.*\"cooldownlist\":\\[{\"value\":[56],.*},{\"value\":[56],.*},{\"value\":0,", state);
				Assert.DoesNotContain("event 30 uid 2", player.Output);
				// The AI's cooldown table of player 0, the player's own, is there to read.
				player.Ask("AIManager.GetPlayerHeroCooldown 0", "^AIManager.GetPlayerHeroCooldown = \\{\"root\":\\{");

				player.Ask("UIActionManager.Pause", "^UIActionManager.Pause = ");
				string paused = player.Ask("UIActionManager.GetPlayerInMatchByIndex 1", "^UIActionManager.GetPlayerInMatchByIndex = ");
				// While paused, a one-second wait must leave player 1's state string exactly the
				// same.
				player.Send("wait 1");
				Assert.Equal(paused, player.Ask("UIActionManager.GetPlayerInMatchByIndex 1", "^UIActionManager.GetPlayerInMatchByIndex = "));
				player.Ask("UIActionManager.UnPause", "^UIActionManager.UnPause = ");
				// Quitting also ends the match with event 27, and the rewards then come back as
				// the number 0 instead of quoted strings.
				player.Ask("UIActionManager.QuitGame", "^event 27$");
				player.Ask("UIActionPVPCommands.GetResultInfo", "^UIActionPVPCommands.GetResultInfo -> {\"exp\":0,\"gold\":0,\"crystal\":0,");
			}
		}

		[Fact]
		public void CooldownTimerStoppedEarlyReportsNothing()
		{
			bool done = false;
			// The callback sets done, so stopping the timer right after starting it must leave
			// done false.
			Timer timer = new Timer(5, false, 0, false, t => done = true);
			timer.Start();
			timer.Stop();
			Assert.False(done);
			Assert.False(timer.IsActive);
		}

		[Fact]
		public void ReplayPlaysOnPastAnEventNoOneHears()
		{
			// The two steps, 0.15 and 0.1, add up to 0.25, which is past both entry times of 0.1
			// and 0.2. The hit event has no handler, yet the removal after it must still be raised
			// exactly once.
			Replay replay = new Replay();
			replay.ReplayEntries.Add(new Replay.Entry { Time = 0.1f });
			replay.ReplayEntries.Add(new Replay.Entry { Time = 0.2f });
			replay.Events.Add(new BattleHeroHitEventArgs());
			replay.Events.Add(new BattleObjectRemovedEventArgs());
			ReplayMatch match = new ReplayMatch(replay);
			MapInfo map = new MapInfo { Paths = new PathInfo[0] };
			match.Init(false, map);
			int removed = 0;
			match.BattleObjectRemoved += (sender, e) => removed++;
			match.Simulate(0.15f);
			match.Simulate(0.1f);
			Assert.Equal(1, removed);
			Assert.Same(map, match.Map);
		}
	}
}
