using System.Text.RegularExpressions;
using GameServer;
using Xunit;

namespace PrileTia.Tests.Client
{
	/// <summary>Friends, chat and announcements, each from the Player start against the server stand-in, two players where a job needs two.</summary>
	public class FriendChatTests : IClassFixture<AccountServer>
	{
		/// <summary>
		/// Unlike in AccountTests, Yes and No carry no "= " or "-&gt; " prefix, so each use adds
		/// the kind of answer it expects.
		/// </summary>
		const string Done = "-> \\{\"comparebool\":true,\"message\":\"Done\\.\"\\}$", Yes = "\\{\"comparebool\":true\\}$", No = "\\{\"comparebool\":false\\}$";
		readonly GameServerStandIn _server;

		public FriendChatTests(AccountServer fixture) { _server = fixture.Server; }

		/// <summary>A new guest, online in chat; gives back its UID, found by the user search.</summary>
		PlayerProcess Guest(string name, out string uid)
		{
			PlayerProcess p = new PlayerProcess(_server);
			p.RegisterGuest(name, true);
			// Takes the digits of the first quoted "UID" in the search answer; if there is none,
			// Groups[1].Value is the empty string.
			uid = Regex.Match(p.Expect("UIActionManager.SearchForUser input=" + name, "-> .*\"nickname\":\"" + name + "\""), "\"UID\":\"(\\d+)\"").Groups[1].Value;
			return p;
		}

		/// <summary>a asks b to be friends; b sees the request and accepts it; a is told.</summary>
		static void Befriend(PlayerProcess a, string aUid, PlayerProcess b, string bUid)
		{
			// The request, popup, refresh, accept and the two events are awaited in this order; b
			// must see the request popup before it can accept.
			a.Expect("UIActionManager.AddFriend UID=" + bUid, Done);
			b.WaitFor("^popup shown .*Popup_FriendRequest");
			// The popup's data must name the requester's UID before b accepts.
			b.Expect("popup.Refresh", "= .*\"UID\":" + aUid + ",\"message\":\"Accepted\\.\"");
			b.Send("UIActionFriendCommands.FriendReqAccept UID=" + aUid);
			b.WaitFor("^event 21$");
			a.WaitFor("^event 16 uid " + bUid + "$");
		}

		[Fact]
		public void SearchesAddsListsAndDeletesAFriend()
		{
			string aUid, bUid;
			using (PlayerProcess a = Guest("Arwen", out aUid))
			using (PlayerProcess b = Guest("Boromir", out bUid))
			{
				// An empty search and a two-letter search are both refused before any lookup
				// result is shown.
				a.Expect("UIActionManager.SearchForUser input=", "-> \\{\"comparebool\":false,\"message\":\"Please enter a name to search for\\.\"\\}$");
				a.Expect("UIActionManager.SearchForUser input=Bo", "-> \\{\"comparebool\":false,\"message\":\"Search for at least 3 characters\\.\"\\}$");
				Befriend(a, aUid, b, bUid);
				// After the handshake a's popup reports that Boromir accepted.
				a.Expect("popup.Refresh", "= .*\"message\":\"Boromir accepted your friend request\\.\"");
				a.Expect("UIActionManager.GetFriends", "= \\[\\{\"UID\":" + bUid + ",\"newmessage\":false,.*\"nickname\":\"Boromir\",.*\"online\":true");
				b.Expect("UIActionManager.GetFriends", "= \\[\\{\"UID\":" + aUid + ",.*\"nickname\":\"Arwen\",.*\"online\":true");
				a.Expect("UIActionManager.CheckFriendOnline UID=" + bUid, "= " + Yes);
				a.Expect("UIActionManager.DeleteFriend UID=" + bUid, Done);
				// Deleting reaches b as event 21, clears b's list too, and a second delete is
				// refused because the friend is gone.
				b.WaitFor("^event 21$");
				b.Expect("UIActionManager.GetFriends", "= \\[\\]$");
				a.Expect("UIActionManager.UserIsFriend UID=" + bUid, "= " + No);
				a.Expect("UIActionManager.DeleteFriend UID=" + bUid, "-> \\{\"comparebool\":false,\"message\":\"That player is not on your list\\.\"\\}$");
			}
		}

		[Fact]
		public void RejectsAFriendRequest()
		{
			string aUid, bUid;
			using (PlayerProcess a = Guest("Celeborn", out aUid))
			using (PlayerProcess b = Guest("Denethor", out bUid))
			{
				a.Expect("UIActionManager.AddFriend UID=" + bUid, Done);
				b.WaitFor("^popup shown .*Popup_FriendRequest");
				b.Send("UIActionFriendCommands.FriendReqReject UID=" + aUid);
				a.WaitFor("^popup shown .*Popup_FriendResponse");
				a.Expect("popup.Refresh", "= .*\"message\":\"Denethor declined your friend request\\.\"");
				a.Expect("UIActionManager.GetFriends", "= \\[\\]$");
				b.Expect("UIActionManager.GetFriends", "= \\[\\]$");
			}
		}

		[Fact]
		public void ChatsWithAFriend()
		{
			string aUid, bUid;
			using (PlayerProcess a = Guest("Eowyn", out aUid))
			using (PlayerProcess b = Guest("Faramir", out bUid))
			{
				Befriend(a, aUid, b, bUid);
				// An empty message fails with the generic message and leaves b with no new-message
				// flag.
				a.Expect("UIActionManager.SendChatMessage input=[] UID=" + bUid, "-> \\{\"comparebool\":false,\"message\":\"Something went wrong\\.\"\\}$");
				b.Expect("UIActionManager.CheckNewMsg", "= " + No);
				a.Expect("UIActionManager.SendChatMessage input=[Hello] UID=" + bUid, Done);
				b.WaitFor("^event 15 uid " + aUid + "$");
				b.Expect("UIActionManager.CheckNewMsg", "= " + Yes);
				// In the receiver's log the sender appears by nickname with ismyself false. In the
				// sender's own log (367) the nickname is "Me" and ismyself is true.
				b.Expect("UIActionManager.GetChatLog UID=" + aUid, "= \\[\\{.*\"senderid\":\"" + aUid + "\",\"nickname\":\"Eowyn\",\"chatmsg\":\"Hello\",.*\"ismyself\":false\\}\\]$");
				a.Expect("UIActionManager.GetChatLog UID=" + bUid, "= \\[\\{.*\"nickname\":\"Me\",\"chatmsg\":\"Hello\",.*\"ismyself\":true\\}\\]$");
			}
		}

		[Fact]
		public void KeepsTheFriendChatHistoryAfterQuitting()
		{
			string aUid, bUid, data;
			using (PlayerProcess a = Guest("Galadriel", out aUid))
			{
				using (PlayerProcess b = Guest("Haldir", out bUid))
				{
					// b's data directory is kept so b can start again with its stored login after
					// its process quits.
					data = b.DataPath;
					Befriend(a, aUid, b, bUid);
					a.Expect("UIActionFriendChatCommands.AddChatMessage input=[Welcome] UID=" + bUid, "-> .*\"chatmsg\":\"Welcome\",.*\"ismyself\":true\\}$");
					b.WaitFor("^event 15 uid " + aUid + "$");
					b.Expect("UIActionFriendChatCommands.CheckNewMsg", "-> " + Yes);
					b.Expect("UIActionFriendChatCommands.GetLastIncomingMessage", "-> .*\"senderid\":\"" + aUid + "\",\"nickname\":\"Galadriel\",\"chatmsg\":\"Welcome\"");
				}
				// Once b's process is disposed, a gets event 16 for b again, b shows offline, and
				// a message to b is still accepted.
				a.WaitFor("^event 16 uid " + bUid + "$");
				a.Expect("UIActionManager.CheckFriendOnline UID=" + bUid, "= " + No);
				a.Expect("UIActionFriendChatCommands.AddChatMessage input=[Later] UID=" + bUid, "-> .*\"chatmsg\":\"Later\"");
				// AutoLogin does not join chat, so AddFriend and SendChatMessage are refused with
				// "Chat is offline" until LoginToChatServer.
				using (PlayerProcess b = new PlayerProcess(_server, null, data))
				{
					b.Expect("UIActionManager.AutoLogin", Done);
					b.Expect("UIActionManager.AddFriend UID=" + aUid, "-> \\{\"comparebool\":false,\"message\":\"Chat is offline\\.\"\\}$");
					b.Expect("UIActionManager.SendChatMessage input=[Hi] UID=" + aUid, "-> \\{\"comparebool\":false,\"message\":\"Chat is offline\\.\"\\}$");
					b.Send("UIActionManager.LoginToChatServer");
					// The message event for a arrives before the chat login's answer; waiting for
					// the answer first would skip past the event line.
					b.WaitFor("^event 15 uid " + aUid + "$");
					b.WaitFor("^UIActionManager.LoginToChatServer -> " + Yes);
					// The history holds Welcome and then Later, the message sent while b was away.
					b.Expect("UIActionFriendChatCommands.GetChatLog UID=" + aUid + "L", "-> \\{\"list\":\\[\\{.*\"UID\":\"" + aUid + "\",\"senderid\":\"" + aUid + "\",\"nickname\":\"Galadriel\",\"chatmsg\":\"Welcome\",[^}]*\\},\\{.*\"chatmsg\":\"Later\",[^}]*\\}\\]\\}$");
				}
			}
		}

		[Fact]
		public void ChatsInTheGlobalRoom()
		{
			string aUid, bUid;
			using (PlayerProcess a = Guest("Imrahil", out aUid))
			using (PlayerProcess b = Guest("Legolas", out bUid))
			{
				// The global room status is answered at once with status 0 and a null datetime.
				a.Expect("UIActionGlobalChatCommands.GetGlobalChatStatus", "-> \\{\"comparebool\":true,\"datetime\":null,\"status\":0\\}$");
				a.Expect("UIActionGlobalChatCommands.SendChatMessage input=[]", "-> \\{\"comparebool\":false,\"message\":\"Something went wrong\\.\"\\}$");
				a.Expect("UIActionGlobalChatCommands.SendChatMessage input=[Hi]", "-> " + Yes);
				// The global message reaches b as event 79 with uid 0.
				b.WaitFor("^event 79 uid 0$");
				b.Expect("UIActionGlobalChatCommands.CheckNewMessage", "-> " + Yes);
				// In the global log the nickname carries the sender's UID after a #, here
				// "Imrahil#" plus aUid.
				b.Expect("UIActionGlobalChatCommands.GetChatLog", "-> \\{\"list\":\\[.*\\{\"nickname\":\"Imrahil#" + aUid + "\",\"UID\":\"" + aUid + "\",\"chatmsg\":\"Hi\",[^}]*\"ismyself\":false\\}\\]\\}$");
				// Reading the log clears the new-message flag.
				b.Expect("UIActionGlobalChatCommands.CheckNewMessage", "-> " + No);
			}
		}

		[Fact]
		public void ShowsTheServersAnnouncements()
		{
			string uid;
			using (PlayerProcess p = Guest("Meriadoc", out uid))
			{
				// With nothing announced the answer is an empty object.
				p.Expect("UIActionManager.GetAnnouncementMsg", "= \\{\\}$");
				// The public room was entered before the global room: a message there shows both are joined.
				p.Expect("UIActionGlobalChatCommands.SendChatMessage input=[Hi]", "-> " + Yes);
				p.WaitFor("^event 79 uid 0$");
				// One structured and one plain announcement each raise event 79. They are read
				// back in the order sent, the structured one as HERO_UNLOCK text and the plain one
				// as GENERAL, and a third read gives No.
				_server.Announce("{\"id\":\"HERO_UNLOCK\",\"params\":{\"nickname\":\"Merry\",\"heroId\":3}}");
				_server.Announce("Welcome!");
				p.WaitFor("^event 79 uid 0$");
				p.WaitFor("^event 79 uid 0$");
				p.Expect("UIActionManager.GetAnnouncementMsg", "= \\{\"comparebool\":true,\"context\":\"HERO_UNLOCK\",\"timerlength\":\"10\",\"chatmsg\":\"Merry unlocked Heaven Golem!\"\\}$");
				p.Expect("UIActionManager.GetAnnouncementMsg", "= \\{\"comparebool\":true,\"context\":\"GENERAL\",\"chatmsg\":\"Welcome!\",\"timerlength\":10\\}$");
				p.Expect("UIActionManager.GetAnnouncementMsg", "= " + No);
			}
		}
	}
}
