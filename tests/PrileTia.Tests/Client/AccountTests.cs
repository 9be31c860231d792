using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using GameServer;
using Xunit;

namespace PrileTia.Tests.Client
{
	public sealed class AccountServer : IDisposable
	{
		public readonly GameServerStandIn Server = new GameServerStandIn();
		public AccountServer() { Server.Start(0, 0, 0); }
		public void Dispose() { Server.Stop(); }
	}

	/// <summary>The account jobs, each from the Player start against the server stand-in, read from what the client shows.</summary>
	public class AccountTests : IClassFixture<AccountServer>
	{
		const string Done = "-> \\{\"comparebool\":true,\"message\":\"Done\\.\"\\}$", Yes = "= \\{\"comparebool\":true\\}$", No = "= \\{\"comparebool\":false\\}$";
		readonly GameServerStandIn _server;

		public AccountTests(AccountServer fixture) { _server = fixture.Server; }

		PlayerProcess Start(string data = null, string fb = null, string gpgs = null)
		{
			Dictionary<string, string> settings = new Dictionary<string, string>();
			if (fb != null) settings["PRILETIA_FB_USER"] = fb;
			if (gpgs != null) settings["PRILETIA_GPGS_USER"] = gpgs;
			return new PlayerProcess(_server, settings, data);
		}

		/// <summary>Types a UI event and waits for its answer ("Class.Method = ..." at once or "Class.Method -> ..." deferred).</summary>
		static string Ask(PlayerProcess p, string line, string answer)
		{
			return p.Ask(line, "^" + Regex.Escape(line.Split(' ')[0]) + " " + answer);
		}

		static void Register(PlayerProcess p, string name)
		{
			Ask(p, "UIActionManager.Register input=[" + name.ToLowerInvariant() + ",secret1," + name + "," + name + "@mail.test]", Done);
		}

		static void Profile(PlayerProcess p, string shows)
		{
			Ask(p, "UIActionManager.GetPlayerProfileInfo UID=-1", "-> .*" + shows);
		}

		[Fact]
		public void RegistersAsGuestWithANickname()
		{
			using (PlayerProcess p = Start())
			{
				Ask(p, "UIActionManager.RegisterAsGuest input=[Al]", "-> \\{\"comparebool\":false,\"message\":\"The name needs at least 3 characters\\.\"\\}$");
				p.Send("UIActionManager.RegisterAsGuest input=[Alice]");
				p.WaitFor("^event 20$");
				p.WaitFor("^event 18$");
				p.WaitFor("^UIActionManager.RegisterAsGuest " + Done);
				Ask(p, "UIActionManager.CheckLoginState true", Yes);
				Profile(p, "\"nickname\":\"Alice\",\"battletag\":\"Alice#\\d+\"");
				Ask(p, "UIActionManager.GetPlayerHistoryRec false UID=-1", "-> .*\"heavenlevel\":1,\"helllevel\":1\\}$");
				// A guest already logged in is logged out and a new guest is registered.
				Ask(p, "UIActionManager.RegisterAsGuest input=[Alma]", Done);
				Profile(p, "\"nickname\":\"Alma\"");
			}
		}

		[Fact]
		public void RegistersAnAccountAndUpgradesAGuest()
		{
			using (PlayerProcess p = Start())
			{
				Register(p, "Nora");
				Ask(p, "UIActionManager.CheckLoginState false", Yes);
				Ask(p, "UIActionManager.RegisterAsGuest input=[Gustav]", Done);
				Ask(p, "UIActionManager.Register input=[gustav,secret2,Gus,gus@mail.test]", Done);
				Ask(p, "UIActionManager.Logout", Done);
				Ask(p, "UIActionManager.Login input=[gustav,secret2]", Done);
				Profile(p, "\"nickname\":\"Gustav\"");
			}
		}

		[Fact]
		public void LogsInAndOut()
		{
			using (PlayerProcess p = Start())
			{
				Register(p, "Olga");
				Ask(p, "UIActionManager.Logout", Done);
				Ask(p, "UIActionManager.CheckLoginState true", No);
				Ask(p, "UIActionManager.HasLoginInfo", No);
				Ask(p, "UIActionManager.Login input=[olga,wrong]", "-> \\{\"comparebool\":false,\"message\":\"Wrong username or password\\.\"\\}$");
				Ask(p, "UIActionManager.Login input=[olga,secret1]", Done);
				Ask(p, "UIActionManager.LogoutWithoutClearing", Done);
				Ask(p, "UIActionManager.CheckLoginState true", No);
				Ask(p, "UIActionManager.HasLoginInfo", Yes);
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
			using (PlayerProcess p = Start(data))
			{
				Ask(p, "UIActionManager.HasLoginInfo", Yes);
				Ask(p, "UIActionManager.AutoLogin", Done);
				Profile(p, "\"nickname\":\"Paul\"");
			}
		}

		[Fact]
		public void ChangesTheProfileAndTheLogin()
		{
			using (PlayerProcess p = Start())
			{
				Register(p, "Quinn");
				Ask(p, "APIManager.ChangeNickName newname=Quincy", Done);
				Ask(p, "APIManager.ChangePortrait id=1", Done);
				Profile(p, "\"sprite\":\"portrait_demon\",\"nickname\":\"Quincy\",.*\"portraitid\":1\\}$");
				Ask(p, "UIActionManager.SetAvatar 1", "= null$");
				Ask(p, "UIActionManager.ConfirmAvatar", "= null$");
				Ask(p, "APIManager.ChangeNickName newname=Quinny", Done);
				Ask(p, "UIActionManager.SearchForUser input=Quinny", "-> .*\"nickname\":\"Quinny\".*\"avatarid\":1\\}");
				Ask(p, "UIActionManager.ChangeEmail input=[secret1,quinny@mail.test]", Done);
				Ask(p, "UIActionManager.ChangePassword input=[wrong,secret2,secret2]", "-> \\{\"comparebool\":false,\"message\":\"The password is not correct\\.\"\\}$");
				Ask(p, "UIActionManager.ChangePassword input=[secret1,secret2,secret2]", Done);
				Ask(p, "UIActionManager.Logout", Done);
				Ask(p, "UIActionManager.Login input=[quinn,secret2]", Done);
			}
		}

		[Fact]
		public void LogsInWithFacebookAndBindsIt()
		{
			string data;
			using (PlayerProcess p = Start(fb: "fb-rita"))
			{
				Register(p, "Rita");
				Ask(p, "UIActionFBCommand.Bind", Done);
				Ask(p, "UIActionFBCommand.CheckIsAccBinded", "-> \\{\"comparebool\":true\\}$");
				Ask(p, "UIActionFBCommand.UnBind", Done);
				Ask(p, "UIActionFBCommand.CheckIsAccBinded", "-> \\{\"comparebool\":false\\}$");
				Ask(p, "UIActionManager.Logout", Done);
				Ask(p, "UIActionFBCommand.Login", Done);
				Ask(p, "UIActionManager.CheckLoginState false", Yes);
				data = p.DataPath;
			}
			using (PlayerProcess p = Start(data, fb: "fb-rita"))
				Ask(p, "UIActionManager.AutoLogin", Done);
			using (PlayerProcess p = Start())
				Ask(p, "UIActionFBCommand.Login", "-> \\{\"comparebool\":false,");
		}

		[Fact]
		public void LogsInWithGooglePlayAndUnbindsIt()
		{
			using (PlayerProcess p = Start(gpgs: "g-sam:Sam"))
			{
				Ask(p, "UIActionGPGSCommand.Login", Done);
				Ask(p, "UIActionGPGSCommand.CheckIsBindedToGPGS", "-> \\{\"comparebool\":true\\}$");
				Profile(p, "\"nickname\":\"Sam\"");
				Ask(p, "UIActionGPGSCommand.UnBind_NotCompletedAcc input=[sammy,secret1,other]", "-> \\{\"comparebool\":false,\"message\":\"[^\"]+\"\\}$");
				Ask(p, "UIActionGPGSCommand.UnBind_NotCompletedAcc input=[sammy,secret1,secret1]", Done);
				Ask(p, "UIActionGPGSCommand.CheckIsBindedToGPGS", "-> \\{\"comparebool\":false\\}$");
				Ask(p, "UIActionManager.Logout", Done);
				Ask(p, "UIActionManager.Login input=[sammy,secret1]", Done);
			}
		}
	}
}
