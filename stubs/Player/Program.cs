// Stand-in for the Unity player's main loop: boots the game, runs 30 frames a second and reads one typed UI event a line.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using UnityEngine;

namespace PrileTia.Player
{
	/// <summary>
	/// Typed lines wait in the queue until the app has loaded, at most one is handled each frame,
	/// and once input ends and the queue is empty, frames run for two more seconds before the
	/// engine quits.
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			string root = Directory.GetCurrentDirectory();
			while (root != null && !Directory.Exists(Path.Combine(root, "002_PrileTia", "Resources")))
				root = Path.GetDirectoryName(root);
			if (root == null)
			{
				Console.Error.WriteLine("run from inside the repository");
				return 1;
			}
			string data = Environment.GetEnvironmentVariable("PRILETIA_DATA");
			if (string.IsNullOrEmpty(data))
				data = Path.Combine(Path.GetTempPath(), "priletia-player");
			Directory.CreateDirectory(data);

			ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
			bool inputEnded = false;
			new Thread(() =>
			{
				string line;
				while ((line = Console.In.ReadLine()) != null)
					lines.Enqueue(line);
				inputEnded = true;
			}) { IsBackground = true }.Start();

			PlayerHost host = PlayerHost.Boot(Path.Combine(root, "002_PrileTia", "Resources"), data, Console.Out);
			while (!Engine.HasQuit)
			{
				host.Frame();
				string line;
				if (host.AppLoaded && lines.TryDequeue(out line))
				{
					line = line.Trim();
					if (line == "quit")
						break;
					if (line.StartsWith("wait "))
						host.RunUntil(() => false, float.Parse(line.Substring(5)));
					else if (line.Length > 0 && !line.StartsWith("#"))
					{
						try { host.Fire(line); }
						catch (Exception e) { Console.WriteLine("error: " + (e.InnerException ?? e).Message); }
					}
				}
				else if (inputEnded && lines.IsEmpty)
				{
					host.RunUntil(() => false, 2f);
					break;
				}
				Thread.Sleep((int)(PlayerHost.FrameTime * 1000));
			}
			Engine.Quit();
			return 0;
		}
	}
}
