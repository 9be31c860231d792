/*
 * Drives player client processes against the account server held by the class fixture, typing UI
 * events and matching the printed lines with regular expressions. In each lifecycle test, two
 * guests act in order, and every step depends on the server state left by the steps before it. IDs
 * are scraped from earlier answers and reused in later commands. Notices sent to the other player
 * are waited for before that player acts. The leaderboard and donation tests use one guest each.
 */
using System.Text.RegularExpressions;
using GameServer;
using Xunit;

namespace PrileTia.Tests.Client
{
	/// <summary>Clans, teams, leaderboards and donations, each from the Player start against the server stand-in, read from what the client shows.</summary>
	public class ClanTeamTests : IClassFixture<AccountServer>
	{
		/// <summary>
		/// Ok matches any answer with comparebool true, and Done matches one whose message is
		/// exactly "Done.". Both are anchored at the end of the line.
		/// </summary>
		const string Ok = "\\{.*\"comparebool\":true.*\\}$", Done = "\\{.*\"message\":\"Done\\.\".*\\}$";
		readonly GameServerStandIn _server;

		public ClanTeamTests(AccountServer fixture) { _server = fixture.Server; }

		/// <summary>Types a UI event and waits for its answer, "Class.Method -> ...".</summary>
		static string Ask(PlayerProcess p, string line, string answer)
		{
			// The answer regex is matched after the literal "-> ". The matching line is returned
			// so callers can scrape IDs from it.
			return p.Expect(line, "-> " + answer);
		}

		/// <summary>
		/// Two lookaheads require comparebool false and a message starting with the given text, in
		/// either order. The message is inserted unescaped, so callers pass a regex, as with "\d"
		/// in the team test.
		/// </summary>
		static string No(string message) { return "\\{(?=.*\"comparebool\":false)(?=.*\"message\":\"" + message + ").*\\}$"; }

		/// <summary>A notice from the other player: its event, then the popup that shows its message, closed.</summary>
		static void Notice(PlayerProcess p, int eventId, string message)
		{
			// The event line is awaited first, and then Deactivate's return line must carry the
			// message.
			p.WaitFor("^event " + eventId + "$");
			p.Ask("popup.Deactivate", "^popup.Deactivate = .*\"message\":\"" + message);
		}

		PlayerProcess Guest(string name)
		{
			PlayerProcess p = new PlayerProcess(_server);
			p.RegisterGuest(name, true);
			return p;
		}

		static string Uid(PlayerProcess p, string name)
		{
			// The search runs from p's process and takes the UID from the entry whose nickname is
			// name, so one player can look up the other.
			return Regex.Match(Ask(p, "UIActionManager.SearchForUser input=" + name, Ok), "\"UID\":\"(\\d+)\",\"nickname\":\"" + name + "\"").Groups[1].Value;
		}

		[Fact]
		public void ClanLifecycleWithTwoPlayers()
		{
			using (PlayerProcess a = Guest("Arda"), b = Guest("Bela"))
			{
				string ua = Uid(a, "Arda"), ub = Uid(a, "Bela"), c = "UIActionClanCommands.";
				Ask(a, c + "CreateClan input=[Dr,Fly] faction=1 currency=1", No("The clan could not be created"));
				Ask(a, c + "CreateClan input=[Ravens,Fly] faction=1 currency=1", Done);
				Ask(b, c + "CreateClan input=[Ravens,Fly] faction=1 currency=1", No("That clan name is taken"));
				// The creator shows role 0 and status 5. The clan ID is scraped here for the later
				// join, reject, accept and pending calls.
				string id = Regex.Match(Ask(a, c + "GetMyClanMemberInfo", "\\{.*\"memberrole\":0,\"memberstatus\":5,.*\"name\":\"Ravens\".*"), "\"clanid\":(\\d+)").Groups[1].Value;
				Ask(a, c + "isInClan", "\\{\"inclan\":true\\}");
				// Gems for member points: the exchange reaches the server and the points shown change once the update is fetched.
				Ask(a, "APIManager.ClanExchange amount=10 currency=0", Done);
				a.WaitFor("^event 146$");
				Ask(a, c + "GetMyClanMemberInfo", ".*\"memberstatus\":5,\"memberpoint\":10,.*");
				// One value is refused. Three values plus logo IDs succeed, and the info then
				// shows mode 1, minimum level 1 and the logo names for IDs 1 and 2.
				Ask(a, c + "ChangeJoinMethod input=[1]", No("fail"));
				Ask(a, c + "ChangeJoinMethod input=[1,Fly,1] logobgid=1 logofgid=2", Done);
				Ask(a, c + "GetMyClanMemberInfo", ".*\"mode\":1,.*\"minjoinlevel\":1,.*\"logobg\":\"logo_dragon\",\"logofg\":\"logo_star\"\\}");
				Ask(b, c + "ClanSearch input=[Ra]", No("Search for at least 3"));
				Ask(b, c + "ClanSearch input=[Rav]", ".*\"name\":\"Ravens\",.*\"leadername\":\"Arda#.*");
				Ask(b, c + "GetRecommendedCLanList", ".*\"name\":\"Ravens\".*");
				// By request: the clan asks for approval (join method 1), refused once, then accepted.
				Ask(b, c + "JoinClan clanid=" + id, Done);
				Ask(b, c + "IsActiveInClan", "\\{\"comparebool\":false\\}");
				// A join request is pending with role 2 and status 3; Arda's invite further down
				// shows status 1.
				Ask(a, c + "GetClanPendingList", ".*\"battletag\":\"Bela#\\d+\",\"clanid\":" + id + ",\"UID\":" + ub + ",\"memberrole\":2,\"memberstatus\":3,.*");
				Ask(a, c + "RejectJoinRequest UID=" + ub + " clanid=" + id, Done);
				Ask(a, c + "GetClanPendingList", "\\{\"comparebool\":true,\"list\":\\[\\],.*");
				// After the refusal, Bela may ask again.
				Ask(b, c + "JoinClan clanid=" + id, Done);
				Ask(a, c + "AcceptJoinRequest UID=" + ub + " clanid=" + id, Done);
				Notice(b, 147, "Your request to join the clan was accepted");
				Ask(b, c + "IsActiveInClan", "\\{\"comparebool\":true\\}");
				Ask(a, c + "ClanPromote UID=" + ub, Done);
				Notice(b, 151, "You were promoted in your clan");
				Ask(a, c + "ClanDemote UID=" + ub, Done);
				Notice(b, 154, "You were demoted in your clan");
				// Bela, now demoted, is refused the slogan change.
				Ask(b, c + "ChangeClanSlogan input=[Mine]", No("Only the clan leader or an officer can do this"));
				// Slogan and logo reach the member info shown when the server's update has been fetched (event 146).
				Ask(a, c + "ChangeClanSlogan input=[Burn]", Done);
				a.WaitFor("^event 146$");
				Ask(a, c + "ChangeClanLogo id=2", Done);
				a.WaitFor("^event 146$");
				Ask(a, c + "GetMyClanMemberInfo", ".*\"slogan\":\"Burn\",.*\"logobg\":\"logo_star\",\"logofg\":\"logo_shield\"\\}");
				// Clan chat: both in the room, one writes, the other reads the log. Arda is no friend of Bela's,
				// so her line shows portrait 0, not the portrait of Bela's line before it.
				Ask(b, "UIActionManager.BuyItem id=1 type=3", Done);
				Ask(b, "APIManager.ChangePortrait id=1", Done);
				b.WaitFor("^event 17$");
				// JoinClanChat is matched on its return line rather than on an answer. Both
				// players must be in the room before either one writes.
				a.Ask(c + "JoinClanChat", "^" + c + "JoinClanChat = ");
				b.Ask(c + "JoinClanChat", "^" + c + "JoinClanChat = ");
				Ask(b, c + "SendClanChatMessage input=[hi]", "\\{\"comparebool\":true\\}");
				// Each send is followed by the same event on Bela's process, so Bela holds both
				// lines before she reads the log.
				b.WaitFor("^event 79$");
				Ask(a, c + "SendClanChatMessage input=[hello]", "\\{\"comparebool\":true\\}");
				b.WaitFor("^event 79$");
				Ask(b, c + "GetClanChatRoomLog", ".*\"sprite\":\"portrait_demon\",.*\"chatmsg\":\"hi\",.*\\{\"sprite\":\"portrait_angel\",\"nickname\":\"Arda#\\d+\",\"chatmsg\":\"hello\",.*\"ismyself\":false\\}\\]\\}");
				Ask(b, c + "ClanKick UID=" + ua, No("Only the clan leader or an officer can do this"));
				Ask(a, c + "ClanPromoteLeader UID=" + ub, Done);
				Notice(b, 153, "You are now the clan leader");
				// Once Bela leads, the kick that failed before succeeds.
				Ask(b, c + "ClanKick UID=" + ua, Done);
				Notice(a, 149, "You were removed from the clan");
				Ask(a, c + "isInClan", "\\{\"inclan\":false\\}");
				// By invite: the invited player accepts it from the pending list.
				Ask(b, c + "ClanInvite UID=" + ua, Done);
				a.WaitFor("^event 152$");
				// The invite appears in Arda's own pending list, and she accepts it with her own
				// UID.
				Ask(a, c + "GetClanPendingList", ".*\"UID\":" + ua + ",\"memberrole\":2,\"memberstatus\":1,.*");
				Ask(a, c + "AcceptJoinRequest UID=" + ua + " clanid=" + id, Done);
				Ask(a, c + "IsActiveInClan", "\\{\"comparebool\":true\\}");
				Ask(a, "UIActionClanCommands.GetClanRank 0", "\\{\"rank\":\\d+,\"comparebool\":true,.*");
				Ask(a, c + "LeaveClan", Done);
				Ask(a, c + "IsActiveInClan", "\\{\"comparebool\":false\\}");
				Ask(b, c + "DisbandClan", Done);
				Ask(b, c + "isInClan", "\\{\"inclan\":false\\}");
				// After Bela disbands the clan, a search for "Rav" returns an empty list.
				Ask(b, c + "ClanSearch input=[Rav]", "\\{\"comparebool\":true,\"list\":\\[\\],.*");
			}
		}

		[Fact]
		public void TeamLifecycleWithTwoPlayers()
		{
			using (PlayerProcess a = Guest("Cato"), b = Guest("Dora"))
			{
				string ua = Uid(a, "Cato"), ub = Uid(a, "Dora"), t = "UIActionTeamCommand.";
				// "Ti" is refused with the minimum-length message, and the five-value input
				// creates the team.
				Ask(a, t + "CreateTeam input=[Ti,2]", No("The team name needs at least \\d characters"));
				Ask(a, t + "CreateTeam input=[Lynxes,2,1,2,0]", Done);
				// Unlike the clan's creator, the team's creator shows status 1. The team ID is
				// scraped here for the later calls.
				string id = Regex.Match(Ask(a, t + "GetMyTeamMemberInfo", "\\{\"teamid\":\\d+,\"UID\":" + ua + ",\"memberrole\":0,\"memberstatus\":1\\}"), "\"teamid\":(\\d+)").Groups[1].Value;
				Ask(a, t + "isInTeam", "\\{\"inteam\":true\\}");
				Ask(b, t + "TeamSearch input=[Ly]", No("Search for at least 3"));
				Ask(b, t + "TeamSearch input=[Lyn]", ".*\"name\":\"Lynxes\",.*\"mode\":2,.*");
				Ask(b, t + "GetRecommendedTeamList", ".*\"name\":\"Lynxes\".*");
				Ask(b, t + "JoinTeam teamid=" + id, Done);
				Ask(b, t + "IsActiveInTeam", "\\{\"comparebool\":false\\}");
				// A team join request shows status 4 and a team invite shows status 5. A refusal
				// here notifies Dora, which the clan test never checks.
				Ask(a, t + "GetTeamPendingList", ".*\"battletag\":\"Dora#\\d+\",\"teamid\":" + id + ",.*\"memberstatus\":4,.*");
				Ask(a, t + "RejectJoinRequest UID=" + ub + " teamid=" + id, Done);
				Notice(b, 136, "Your request to join the team was declined");
				Ask(b, t + "JoinTeam teamid=" + id, Done);
				Ask(a, t + "AcceptJoinRequest UID=" + ub + " teamid=" + id, Done);
				Notice(b, 135, "Your request to join the team was accepted");
				Ask(a, t + "GetTeamInfo teamid=" + id, ".*\"membercount\":2,.*\"UID\":" + ub + ",.*");
				// Team chat: Dora is no friend of Cato's, so her line shows portrait 0, not that of Cato's line before it.
				Ask(a, "UIActionManager.BuyItem id=1 type=3", Done);
				Ask(a, "APIManager.ChangePortrait id=1", Done);
				a.WaitFor("^event 17$");
				a.Ask(t + "JoinTeamChat", "^" + t + "JoinTeamChat = ");
				b.Ask(t + "JoinTeamChat", "^" + t + "JoinTeamChat = ");
				Ask(a, t + "SendTeamChatMessage input=[yo]", "\\{\"comparebool\":true\\}");
				a.WaitFor("^event 79$");
				Ask(b, t + "SendTeamChatMessage input=[hi]", "\\{\"comparebool\":true\\}");
				a.WaitFor("^event 79$");
				Ask(a, t + "GetTeamChatRoomLog", ".*\"sprite\":\"portrait_demon\",.*\"chatmsg\":\"yo\",.*\\{\"sprite\":\"portrait_angel\",\"nickname\":\"Dora#\\d+\",\"chatmsg\":\"hi\",.*");
				Ask(a, t + "GetTeamRank teamid=" + id, "\\{\"rank\":\\d+,\"comparebool\":true,.*");
				// Dora may not kick until Cato hands her the lead.
				Ask(b, t + "TeamKick UID=" + ua, No("Only the team leader can do this"));
				Ask(a, t + "TeamPromoteLeader UID=" + ub, Done);
				Notice(b, 139, "You were promoted in your team");
				Ask(b, t + "TeamKick UID=" + ua, Done);
				Notice(a, 137, "You were removed from the team");
				Ask(b, t + "InviteToTeam UID=" + ua, Done);
				a.WaitFor("^event 140$");
				Ask(a, t + "GetTeamPendingList", ".*\"UID\":" + ua + ",.*\"memberstatus\":5,.*");
				Ask(a, t + "AcceptJoinRequest UID=" + ua + " teamid=" + id, Done);
				Ask(a, t + "IsActiveInTeam", "\\{\"comparebool\":true\\}");
				// ChangeTeamLogo is accepted both with bare values and with named foreground,
				// background and frame.
				Ask(b, t + "ChangeTeamLogo input=[3,2,1]", Done);
				Ask(b, t + "ChangeTeamLogo input=[2,1,0] foreground=2 background=1 frame=0", Done);
				Ask(b, t + "ChangeJoinMethod input=[0]", Done);
				Ask(a, t + "LeaveTeam teamid=" + id, Done);
				Ask(a, t + "IsActiveInTeam", "\\{\"comparebool\":false\\}");
				// Cato has left, so Dora disbands as leader, and afterwards neither player is
				// active in a team.
				Ask(b, t + "DisbandTeam", Done);
				Ask(b, t + "IsActiveInTeam", "\\{\"comparebool\":false\\}");
			}
		}

		/// <summary>The answer of a leaderboard read from the cache comes before the event returns.</summary>
		static void Cached(PlayerProcess p, string line)
		{
			// The name is escaped because it contains a dot. The first line naming it must be the
			// "->" answer and not the "=" return.
			string name = Regex.Escape(line.Split(' ')[0]);
			p.Send(line);
			Assert.Matches("^" + name + " -> ", p.WaitFor("^" + name + " (->|=) "));
		}

		[Fact]
		public void ShowsTheLeaderboards()
		{
			using (PlayerProcess p = Guest("Emil"))
			{
				Ask(p, "UIActionTeamCommand.CreateTeam input=[Emus,0]", Done);
				Ask(p, "UIActionClanCommands.CreateClan input=[Eagles,Up] faction=0 currency=1", Done);
				// The first call fetches from the server, and the Cached call right after it
				// expects the answer from the cache.
				Ask(p, "UIActionManager.GetPVPLeaderboard 0 0", ".*\"UID\":\"\\d+\",\"nickname\":\"Emil\",\"win\":0,\"loss\":0,\"netwin\":0,.*");
				Cached(p, "UIActionManager.GetPVPLeaderboard 0 0");
				Ask(p, "UIActionManager.GetPVPLeaderboard_Month 0 month=1 year=2030", ".*\"nickname\":\"Emil\".*");
				// The friend board's first entry is the player herself, at index 1.
				Ask(p, "UIActionManager.GetPVPLeaderboard_Friend", "\\{\"comparebool\":true,\"list\":\\[\\{\"index\":1,\"rank\":\\d+,\"UID\":\"\\d+\",\"nickname\":\"Emil#\\d+\".*");
				// The team and clan boards show the team and clan made at the start of this test.
				Ask(p, "UIActionManager.GetTeamLeaderboard 0 0 0 0", ".*\"name\":\"Emus\",.*");
				Ask(p, "UIActionManager.GetClanLeaderBoard 0", ".*\"name\":\"Eagles\",.*\"logobg\":\"logo_shield\".*");
				Ask(p, "UIActionWorldPvpLeaderboardCommands.GetLeaderboard roomtype=0", "\\{\"leaderboard\":\\[.*\"nickname\":\"Emil\".*\\],\"heavennetwin\":0,\"hellnetwin\":0,\"begintime\":.*");
				Cached(p, "UIActionWorldPvpLeaderboardCommands.GetLeaderboard roomtype=0");
				Ask(p, "UIActionWorldPvpLeaderboardCommands.GetNetwin", "\\{\"heavennetwin\":0,\"hellnetwin\":0\\}");
			}
		}

		[Fact]
		public void DonatesGems()
		{
			using (PlayerProcess p = Guest("Fenna"))
			{
				Ask(p, "UIActionManager.GetDonationInfo", "\\{.*\"id\":1,\"expectedAmount\":1000,\"currentAmount\":0,.*\"status\":1,.*\"hasactivedonation\":true\\}");
				Ask(p, "UIActionManager.CheckCanDonate", "\\{\"comparebool\":true\\}");
				Ask(p, "UIActionManager.CheckHasActiveDonation", "\\{\"comparebool\":true\\}");
				// 0 is below the minimum of 1, and 500 is more than the guest holds. 30 succeeds
				// with a reward of 300, tops the donation board and becomes the donation's current
				// amount.
				Ask(p, "UIActionManager.SendDonation input=[0]", No("The smallest donation is 1 Gems"));
				Ask(p, "UIActionManager.SendDonation input=[500]", No("You do not have enough"));
				Ask(p, "UIActionManager.SendDonation input=[30]", "\\{\"comparebool\":true,\"message\":\"Done\\.\",\"reward\":300\\}");
				Ask(p, "UIActionManager.GetDonationLeaderboard", "\\{\"list\":\\[\\{\"index\":1,\"amount\":30,\"UID\":\"\\d+\",\"battletag\":\"Fenna#\\d+\",\"rank\":1,.*");
				Ask(p, "UIActionManager.GetDonationInfo", ".*\"currentAmount\":30,.*");
			}
		}
	}
}
