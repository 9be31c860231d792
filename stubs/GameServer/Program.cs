// Stand-in for the game's servers: the console program; ports from args (--photon N --web N --chat N) or env GAMESERVER_PHOTON_PORT, GAMESERVER_WEB_PORT, GAMESERVER_CHAT_PORT; match length and accept window in seconds (--match-seconds, --confirm-seconds or GAMESERVER_MATCH_SECONDS, GAMESERVER_CONFIRM_SECONDS).
using System;
using System.Threading;

namespace GameServer
{
	public static class Program
	{
		static int Setting(string[] args, string name, string env, int fallback)
		{
			int i = Array.IndexOf(args, "--" + name);
			string value = i >= 0 && i + 1 < args.Length ? args[i + 1] : Environment.GetEnvironmentVariable(env);
			int port;
			return int.TryParse(value, out port) ? port : fallback;
		}

		public static void Main(string[] args)
		{
			GameServerStandIn server = new GameServerStandIn { Log = Console.WriteLine, MatchSeconds = Setting(args, "match-seconds", "GAMESERVER_MATCH_SECONDS", 180), MatchConfirmSeconds = Setting(args, "confirm-seconds", "GAMESERVER_CONFIRM_SECONDS", 5) };
			server.Start(Setting(args, "photon", "GAMESERVER_PHOTON_PORT", 5055), Setting(args, "web", "GAMESERVER_WEB_PORT", 8080), Setting(args, "chat", "GAMESERVER_CHAT_PORT", 5222));
			Console.WriteLine("Game servers stand-in on 127.0.0.1: photon {0}, web {1}, chat {2}", server.PhotonPort, server.WebPort, server.ChatPort);
			ManualResetEvent stop = new ManualResetEvent(false);
			Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
			stop.WaitOne();
			server.Stop();
		}
	}
}
