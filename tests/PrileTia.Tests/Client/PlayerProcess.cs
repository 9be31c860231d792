using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using GameServer;

namespace PrileTia.Tests.Client
{
	/// <summary>One Player start (the client, as a user runs it), driven by typed UI events over its standard input.</summary>
	public sealed class PlayerProcess : IDisposable
	{
		public static readonly string RepoRoot = FindRoot();
		readonly Process _process;
		readonly List<string> _lines = new List<string>();
		int _read;

		public PlayerProcess(GameServerStandIn server = null, IDictionary<string, string> settings = null, string dataPath = null)
		{
			string config = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar)).Parent.Name;
			ProcessStartInfo start = new ProcessStartInfo("dotnet", Path.Combine(RepoRoot, "stubs", "Player", "bin", config, "net10.0", "Player.dll"))
			{
				WorkingDirectory = RepoRoot,
				RedirectStandardInput = true,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
				UseShellExecute = false,
			};
			DataPath = dataPath ?? Directory.CreateTempSubdirectory("priletia-test").FullName;
			start.Environment["PRILETIA_DATA"] = DataPath;
			if (server != null)
			{
				start.Environment["GAMESERVER_PHOTON_PORT"] = server.PhotonPort.ToString();
				start.Environment["GAMESERVER_WEB_PORT"] = server.WebPort.ToString();
				start.Environment["GAMESERVER_CHAT_PORT"] = server.ChatPort.ToString();
			}
			if (settings != null)
				foreach (KeyValuePair<string, string> setting in settings)
					start.Environment[setting.Key] = setting.Value;
			_process = Process.Start(start);
			_process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (_lines) { _lines.Add(e.Data); Monitor.PulseAll(_lines); } };
			_process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (_lines) _lines.Add("stderr: " + e.Data); };
			_process.BeginOutputReadLine();
			_process.BeginErrorReadLine();
			WaitFor("^app loaded$");
		}

		public string DataPath { get; }

		public string Output { get { lock (_lines) return string.Join("\n", _lines); } }

		/// <summary>Types one line: a UI event "Class.Method [value ...] [key=value ...]".</summary>
		public void Send(string line) { _process.StandardInput.WriteLine(line); }

		/// <summary>Waits for the next output line (after the ones already matched) that matches the pattern.</summary>
		public string WaitFor(string pattern, int seconds = 30)
		{
			Regex regex = new Regex(pattern);
			DateTime end = DateTime.UtcNow.AddSeconds(seconds);
			lock (_lines)
			{
				while (true)
				{
					for (; _read < _lines.Count; _read++)
						if (regex.IsMatch(_lines[_read]))
							return _lines[_read++];
					TimeSpan left = end - DateTime.UtcNow;
					if (left <= TimeSpan.Zero || _process.HasExited && !Monitor.Wait(_lines, 100))
						throw new TimeoutException("no line matching " + pattern + " in:\n" + string.Join("\n", _lines));
					Monitor.Wait(_lines, left);
				}
			}
		}

		/// <summary>Types a line and waits for the answer that matches the pattern.</summary>
		public string Ask(string line, string pattern, int seconds = 30)
		{
			Send(line);
			return WaitFor(pattern, seconds);
		}

		/// <summary>Types a UI event and waits for its own answer: "Class.Method" then the pattern ("= ..." at once, "-> ..." deferred).</summary>
		public string Expect(string line, string answer, int seconds = 30)
		{
			return Ask(line, "^" + Regex.Escape(line.Split(' ')[0]) + " " + answer, seconds);
		}

		/// <summary>Registers a new guest under the name and, if asked, logs it in to the chat server.</summary>
		public void RegisterGuest(string name, bool chat)
		{
			Expect("UIActionManager.RegisterAsGuest input=[" + name + "]", "-> \\{\"comparebool\":true,\"message\":\"Done\\.\"\\}$");
			if (chat) Expect("UIActionManager.LoginToChatServer", "-> \\{\"comparebool\":true\\}$");
		}

		public void Dispose()
		{
			try
			{
				if (!_process.HasExited)
				{
					Send("quit");
					if (!_process.WaitForExit(5000))
						_process.Kill(true);
				}
			}
			catch (InvalidOperationException) { }
			_process.Dispose();
		}

		static string FindRoot()
		{
			string dir = AppContext.BaseDirectory;
			while (!File.Exists(Path.Combine(dir, "PrileTia.sln")))
				dir = Path.GetDirectoryName(dir);
			return dir;
		}
	}
}
