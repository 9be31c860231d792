using System;
using System.Collections.Generic;
using GameServer;
using Xunit;

namespace PrileTia.Tests.Client
{
	/// <summary>
	/// xUnit builds one instance per test class that asks for it and disposes it after that class's
	/// tests, which stops the server.
	/// </summary>
	public sealed class AccountServer : IDisposable
	{
		public readonly GameServerStandIn Server = new GameServerStandIn();
		public AccountServer() { Server.Start(0, 0, 0); }
		public void Dispose() { Server.Stop(); }
	}

	/// <summary>The account jobs, each from the Player start against the server stand-in, read from what the client shows.</summary>
	public class AccountTests : IClassFixture<AccountServer>
	{
		/// <summary>
		/// Done matches a deferred answer ("-&gt;") at the end of the line, Yes and No an immediate
		/// one ("="). Expect puts "^Class.Method " in front of each.
		/// </summary>
		const string Done = "-> \\{\"comparebool\":true,\"message\":\"Done\\.\"\\}$", Yes = "= \\{\"comparebool\":true\\}$", No = "= \\{\"comparebool\":false\\}$";
		readonly GameServerStandIn _server;

		public AccountTests(AccountServer fixture) { _server = fixture.Server; }

		/// <summary>
		/// settings become environment variables of the client process; fb and gpgs set the users
		/// its Facebook and Google Play logins use.
		/// </summary>
		PlayerProcess Start(string data = null, string fb = null, string gpgs = null)
		{
			Dictionary<string, string> settings = new Dictionary<string, string>();
			if (fb != null) settings["PRILETIA_FB_USER"] = fb;
			if (gpgs != null) settings["PRILETIA_GPGS_USER"] = gpgs;
			return new PlayerProcess(_server, settings, data);
		}

		static void Register(PlayerProcess p, string name)
		{
			p.Expect("UIActionManager.Register input=[" + name.ToLowerInvariant() + ",secret1," + name + "," + name + "@mail.test]", Done);
		}

		static void Profile(PlayerProcess p, string shows)
		{
			p.Expect("UIActionManager.GetPlayerProfileInfo UID=-1", "-> .*" + shows);
		}

		[Fact]
		public void RegistersAsGuestWithANickname()
		{
			using (PlayerProcess p = Start())
			{
				p.Expect("UIActionManager.RegisterAsGuest input=[Al]", "-> \\{\"comparebool\":false,\"message\":\"The name needs at least 3 characters\\.\"\\}$");
				// Sent without Expect, because events 20 and 18 appear before the answer. WaitFor
				// only scans lines after its last match, so they must come in this order.
				p.Send("UIActionManager.RegisterAsGuest input=[Alice]");
				p.WaitFor("^event 20$");
				p.WaitFor("^event 18$");
				p.WaitFor("^UIActionManager.RegisterAsGuest " + Done);
				p.Expect("UIActionManager.CheckLoginState true", Yes);
				// The battletag is the nickname, a # and digits.
				Profile(p, "\"nickname\":\"Alice\",\"battletag\":\"Alice#\\d+\"");
				p.Expect("UIActionManager.GetPlayerHistoryRec false UID=-1", "-> .*\"heavenlevel\":1,\"helllevel\":1\\}$");
				// A guest already logged in is logged out and a new guest is registered.
				p.Expect("UIActionManager.RegisterAsGuest input=[Alma]", Done);
				Profile(p, "\"nickname\":\"Alma\"");
			}
		}

		[Fact]
		public void RegistersAnAccountAndUpgradesAGuest()
		{
			using (PlayerProcess p = Start())
			{
				Register(p, "Nora");
				p.Expect("UIActionManager.CheckLoginState false", Yes);
				p.Expect("UIActionManager.RegisterAsGuest input=[Gustav]", Done);
				// Registering while logged in as guest Gustav keeps Gustav as the nickname after
				// the later login, not the Gus passed here.
				p.Expect("UIActionManager.Register input=[gustav,secret2,Gus,gus@mail.test]", Done);
				p.Expect("UIActionManager.Logout", Done);
				p.Expect("UIActionManager.Login input=[gustav,secret2]", Done);
				Profile(p, "\"nickname\":\"Gustav\"");
			}
		}

		[Fact]
		public void LogsInAndOut()
		{
			using (PlayerProcess p = Start())
			{
				Register(p, "Olga");
				p.Expect("UIActionManager.Logout", Done);
				// After Logout the stored login is cleared. After LogoutWithoutClearing (194) it
				// is kept, so HasLoginInfo turns from No to Yes while the login state stays No.
				p.Expect("UIActionManager.CheckLoginState true", No);
				p.Expect("UIActionManager.HasLoginInfo", No);
				p.Expect("UIActionManager.Login input=[olga,wrong]", "-> \\{\"comparebool\":false,\"message\":\"Wrong username or password\\.\"\\}$");
				p.Expect("UIActionManager.Login input=[olga,secret1]", Done);
				p.Expect("UIActionManager.LogoutWithoutClearing", Done);
				p.Expect("UIActionManager.CheckLoginState true", No);
				p.Expect("UIActionManager.HasLoginInfo", Yes);
			}
		}

		[Fact]
		public void AutoLogsInWithTheStoredLogin()
		{
			string data;
			using (PlayerProcess p = Start())
			{
				Register(p, "Paul");
				data = p.DataPath;
			}
			// The first process's data directory is reused, so this process starts with the login
			// that Register stored.
			using (PlayerProcess p = Start(data))
			{
				p.Expect("UIActionManager.HasLoginInfo", Yes);
				p.Expect("UIActionManager.AutoLogin", Done);
				Profile(p, "\"nickname\":\"Paul\"");
			}
		}

		[Fact]
		public void ChangesTheProfileAndTheLogin()
		{
			using (PlayerProcess p = Start())
			{
				Register(p, "Quinn");
				p.Expect("APIManager.ChangeNickName newname=Quincy", Done);
				// The portrait is refused until it is bought as item 1 of type 3 below.
				p.Expect("APIManager.ChangePortrait id=1", "-> \\{\"comparebool\":false,\"message\":\"You do not own that portrait\\.\"\\}$");
				p.Expect("UIActionManager.BuyItem id=1 type=3", Done);
				p.Expect("APIManager.ChangePortrait id=1", Done);
				Profile(p, "\"sprite\":\"portrait_demon\",\"nickname\":\"Quincy\",.*\"portraitid\":1\\}$");
				// SetAvatar and ConfirmAvatar answer at once with null; the change shows up as
				// avatarid 1 in the search further on.
				p.Expect("UIActionManager.SetAvatar 1", "= null$");
				p.Expect("UIActionManager.ConfirmAvatar", "= null$");
				p.Expect("APIManager.ChangeNickName newname=Quinny", Done);
				p.Expect("UIActionManager.SearchForUser input=Quinny", "-> .*\"nickname\":\"Quinny\".*\"avatarid\":1\\}");
				p.Expect("UIActionManager.ChangeEmail input=[secret1,quinny@mail.test]", Done);
				p.Expect("UIActionManager.ChangePassword input=[wrong,secret2,secret2]", "-> \\{\"comparebool\":false,\"message\":\"The password is not correct\\.\"\\}$");
				p.Expect("UIActionManager.ChangePassword input=[secret1,secret2,secret2]", Done);
				p.Expect("UIActionManager.Logout", Done);
				// The login username stays quinn after both nickname changes, and only the new
				// password works.
				p.Expect("UIActionManager.Login input=[quinn,secret2]", Done);
			}
		}

		[Fact]
		public void LogsInWithFacebookAndBindsIt()
		{
			string data;
			using (PlayerProcess p = Start(fb: "fb-rita"))
			{
				Register(p, "Rita");
				p.Expect("UIActionFBCommand.Bind", Done);
				p.Expect("UIActionFBCommand.CheckIsAccBinded", "-> \\{\"comparebool\":true\\}$");
				p.Expect("UIActionFBCommand.UnBind", Done);
				p.Expect("UIActionFBCommand.CheckIsAccBinded", "-> \\{\"comparebool\":false\\}$");
				p.Expect("UIActionManager.Logout", Done);
				p.Expect("UIActionFBCommand.Login", Done);
				p.Expect("UIActionManager.CheckLoginState false", Yes);
				data = p.DataPath;
			}
			// The same data directory and Facebook user allow auto-login; a fresh client without a
			// Facebook user (258) fails the Facebook login.
			using (PlayerProcess p = Start(data, fb: "fb-rita"))
				p.Expect("UIActionManager.AutoLogin", Done);
			using (PlayerProcess p = Start())
				p.Expect("UIActionFBCommand.Login", "-> \\{\"comparebool\":false,");
		}

		[Fact]
		public void LogsInWithGooglePlayAndUnbindsIt()
		{
			// The Google Play login alone yields an account whose profile nickname is Sam, the
			// part after the colon.
			using (PlayerProcess p = Start(gpgs: "g-sam:Sam"))
			{
				p.Expect("UIActionGPGSCommand.Login", Done);
				p.Expect("UIActionGPGSCommand.CheckIsBindedToGPGS", "-> \\{\"comparebool\":true\\}$");
				Profile(p, "\"nickname\":\"Sam\"");
				// A mismatched password pair is refused with any non-empty message; the matching
				// pair sets username sammy, which then logs in with secret1.
				p.Expect("UIActionGPGSCommand.UnBind_NotCompletedAcc input=[sammy,secret1,other]", "-> \\{\"comparebool\":false,\"message\":\"[^\"]+\"\\}$");
				p.Expect("UIActionGPGSCommand.UnBind_NotCompletedAcc input=[sammy,secret1,secret1]", Done);
				p.Expect("UIActionGPGSCommand.CheckIsBindedToGPGS", "-> \\{\"comparebool\":false\\}$");
				p.Expect("UIActionManager.Logout", Done);
				p.Expect("UIActionManager.Login input=[sammy,secret1]", Done);
			}
		}
	}
}
