// Stand-in for the Unity player: runs the game's start methods, loads the first scene, runs frames, and turns typed
// lines into UI events fired through the game's own UIActionExec and UIEventDelegate, as a prefab's button would.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Newtonsoft.Json;
using UnityEngine;

namespace PrileTia.Player
{
	/// <summary>Runs work that other threads post (the chat client's events) on the frame thread, as Unity does.</summary>
	public sealed class FrameSynchronizationContext : SynchronizationContext
	{
		readonly Queue<KeyValuePair<SendOrPostCallback, object>> _posted = new Queue<KeyValuePair<SendOrPostCallback, object>>();

		public override void Post(SendOrPostCallback d, object state)
		{
			lock (_posted) _posted.Enqueue(new KeyValuePair<SendOrPostCallback, object>(d, state));
		}

		public void RunPosted()
		{
			while (true)
			{
				KeyValuePair<SendOrPostCallback, object> work;
				lock (_posted)
				{
					if (_posted.Count == 0) return;
					work = _posted.Dequeue();
				}
				work.Key(work.Value);
			}
		}
	}

	/// <summary>Prints what a typed UI event gives back: a deferred callback's DATASET.</summary>
	public class OutputPrinter : MonoBehaviour
	{
		public string Label;

		public void Print(object parm) { PlayerHost.Current.Write(Label + " -> " + PlayerHost.Describe(parm)); }
	}

	public class PlayerHost
	{
		public const float FrameTime = 1f / 30f;
		public static PlayerHost Current { get; private set; }

		readonly FrameSynchronizationContext _context = new FrameSynchronizationContext();
		readonly GameObject _commands = new GameObject("PlayerCommands");
		readonly Dictionary<Type, UINode> _components = new Dictionary<Type, UINode>();
		public readonly List<string> Output = new List<string>();
		public TextWriter Out;
		public bool AppLoaded { get; private set; }

		/// <summary>Sets the folders, runs the start methods and loads the first scene.</summary>
		public static PlayerHost Boot(string resourcesPath, string dataPath, TextWriter output = null)
		{
			Engine.Reset();
			Resources.RootPath = resourcesPath;
			Application.persistentDataPath = dataPath;
			string platform = Environment.GetEnvironmentVariable("PRILETIA_PLATFORM");
			if (!string.IsNullOrEmpty(platform)) Application.platform = (RuntimePlatform)Enum.Parse(typeof(RuntimePlatform), platform);
			PlayerHost host = new PlayerHost { Out = output };
			Current = host;
			SynchronizationContext.SetSynchronizationContext(host._context);
			UnityEngine.Object.DontDestroyOnLoad(host._commands);
			AppLoader.AppLoadedEvent += () => { host.AppLoaded = true; host.Write("app loaded"); };
			UIRaiseEvent.ActionEvent += (id, owner) => host.Write("event " + id);
			UIRaiseEvent.ActionEventWithParm += (id, parm, owner) => host.Write("event " + id + " " + Describe(parm));
			UIRaiseEventByUID.ActionEventByUID += (id, uid, owner) => host.Write("event " + id + " uid " + uid);
			UIRaiseEventByUID.ActionEventByUIDParm += (id, uid, parm, owner) => host.Write("event " + id + " uid " + uid + " " + Describe(parm));
			UIPopup.NewPopupEvent += parm => host.Write("popup shown " + Describe(parm));
			UIPopup.PopupClosedEvent += parm => host.Write("popup closed " + Describe(parm));
			UnityEngine.SceneManagement.SceneManager.sceneLoaded += (scene, mode) => host.Write("scene " + scene.name);
			Assembly game = typeof(GameStart).Assembly;
			Engine.RunInitializers(RuntimeInitializeLoadType.BeforeSceneLoad, game);
			Engine.LoadFirstScene("Main");
			Engine.RunInitializers(RuntimeInitializeLoadType.AfterSceneLoad, game);
			return host;
		}

		public void Write(string line)
		{
			lock (Output) Output.Add(line);
			if (Out != null) Out.WriteLine(line);
		}

		public void Frame()
		{
			_context.RunPosted();
			Engine.RunFrame(FrameTime);
			int page = UIPage.GetCurrentPageId();
			if (page != _page)
				Write("page " + (_page = page) + " shown");
		}

		int _page;

		/// <summary>Runs frames until the condition holds or the time (in seconds of real time) is up.</summary>
		public bool RunUntil(Func<bool> condition, float seconds = 10f)
		{
			DateTime end = DateTime.UtcNow.AddSeconds(seconds);
			while (!condition())
			{
				if (DateTime.UtcNow > end) return false;
				Frame();
				Thread.Sleep(2);
			}
			return true;
		}

		/// <summary>
		/// Fires one typed UI event: "Class.Method [value ...] [key=value ...] [key=[a,b]]". A static method runs through a
		/// UIActionExec; an instance method of a UINode (a commands component) or of a script of the scene (InGameManager) runs
		/// through a UIEventDelegate; key=value pairs that name a public field of that component set the field, as the inspector
		/// did; words " ; " split the input into a list of DATASETs (a list's output, as a hero list gives).
		/// Returns what the event gives back at once; deferred answers are written as they come.
		/// </summary>
		public object Fire(string line)
		{
			string[] words = Split(line);
			int dot = words[0].LastIndexOf('.');
			string className = words[0].Substring(0, dot), methodName = words[0].Substring(dot + 1);
			DATASET input = new DATASET();
			List<DATASET> rows = new List<DATASET> { input };
			List<string> values = new List<string>();
			long number;
			int integer;
			foreach (string word in words.Skip(1))
			{
				int eq = word.IndexOf('=');
				if (word == ";") { rows.Add(input = new DATASET()); continue; }
				if (eq < 0) { values.Add(word); continue; }
				string value = word.Substring(eq + 1);
				if (value.StartsWith("[") && value.EndsWith("]"))
					input[word.Substring(0, eq)] = value.Substring(1, value.Length - 2).Split(',').Where(v => v.Length > 0).ToList();
				else if (value.EndsWith("I") && int.TryParse(value.TrimEnd('I'), out integer))
					input[word.Substring(0, eq)] = integer;
				else
					input[word.Substring(0, eq)] = value.EndsWith("L") && long.TryParse(value.TrimEnd('L'), out number) ? number : value;
			}
			UIPopup popup = className == "popup" ? UnityEngine.Object.FindObjectsOfType<UIPopup>().OrderByDescending(p => p.Depth).FirstOrDefault() : null;
			if (className == "popup" && popup == null) throw new ArgumentException("no popup is shown");
			Type type = popup != null ? popup.GetType() : typeof(GameStart).Assembly.GetType(className);
			if (type == null) throw new ArgumentException("no class " + className);
			MethodInfo method = type.GetMethods().FirstOrDefault(m => m.Name == methodName);
			if (method == null) throw new ArgumentException("no method " + line);
			object parm = rows.Count > 1 ? rows : input;
			OutputPrinter printer = _commands.AddComponent<OutputPrinter>();
			printer.Label = words[0];
			UIEventDelegate print = new UIEventDelegate { target = printer, methodName = "Print" };
			object result;
			if (method.IsStatic && method.GetParameters().Any(p => p.ParameterType == typeof(DATASET) || p.ParameterType == typeof(GameClientMgrCallback)))
			{
				// No prefab can call an API method that takes a DATASET (UIActionExec fills none) or a GameClientMgrCallback: it is called as the game's code calls it.
				Queue<string> typed = new Queue<string>(values);
				Action<DATASET> callback = printer.Print;
				input["callback"] = callback;
				GameClientMgrCallback answer = (code, obj, parm) => printer.Print(code + " " + Describe(obj));
				result = method.Invoke(null, method.GetParameters().Select(p => p.ParameterType == typeof(DATASET) ? input : p.ParameterType == typeof(Action<DATASET>) ? callback
					: p.ParameterType == typeof(GameClientMgrCallback) ? answer : typed.Count == 0 && p.HasDefaultValue ? p.DefaultValue
					: p.ParameterType.IsEnum ? Enum.Parse(p.ParameterType, typed.Dequeue()) : Convert.ChangeType(typed.Dequeue(), p.ParameterType)).ToArray());
			}
			else if (method.IsStatic)
			{
				GameObject button = new GameObject(words[0]);
				button.SetActive(false);
				UnityEngine.Object.DontDestroyOnLoad(button);
				UIActionExec exec = button.AddComponent<UIActionExec>();
				exec.ClassName = className;
				exec.MethodName = methodName;
				Queue<string> typed = new Queue<string>(values);
				foreach (ParameterInfo parameter in method.GetParameters())
					exec.Parameters.Add(parameter.ParameterType == typeof(object) || parameter.ParameterType == typeof(Action<DATASET>) || typed.Count == 0 ? "" : typed.Dequeue());
				exec.DefferedDelegateList.Add(print);
				print.Sender = exec;
				button.SetActive(true);
				exec.Init(parm);
				result = exec.OutputParameter;
			}
			else
			{
				UINode commands = popup;
				MonoBehaviour target = commands;
				if (target == null && !typeof(UINode).IsAssignableFrom(type))
					target = UnityEngine.Object.FindObjectsOfType<MonoBehaviour>().FirstOrDefault(m => m.GetType() == type) ?? throw new ArgumentException("no " + className + " in the scene");
				if (target == null && !_components.TryGetValue(type, out commands))
					_components[type] = commands = (UINode)_commands.AddComponent(type);
				target = target ?? commands;
				foreach (string key in input.Keys.ToList())
				{
					FieldInfo field = type.GetField(key);
					if (field == null) continue;
					field.SetValue(target, ToFieldValue(input[key], field.FieldType));
					input.Remove(key);
				}
				UICommands list = commands as UICommands;
				print.Sender = commands;
				if (list != null && !list.CmdDelegateList.Any(d => d.target is OutputPrinter))
					list.CmdDelegateList.Add(print);
				else if (list != null)
					((OutputPrinter)list.CmdDelegateList.First(d => d.target is OutputPrinter).target).Label = words[0];
				UINode sender = _commands.GetComponent<UINode>() ?? _commands.AddComponent<UINode>();
				sender.OutputParameter = values.Count > 0 && input.Count == 0 ? values[0] : parm;
				UIEventDelegate call = new UIEventDelegate { target = target, methodName = methodName, Sender = sender };
				UIEventDelegate.Execute(new List<UIEventDelegate> { call });
				result = (target as UINode)?.OutputParameter;
			}
			Write(words[0] + " = " + Describe(result));
			return result;
		}

		/// <summary>A typed key=value for a public field of a commands component sets that field, as the inspector would.</summary>
		static object ToFieldValue(object value, Type type)
		{
			List<string> list = value as List<string>;
			if (list != null && type.IsGenericType)
			{
				System.Collections.IList result = (System.Collections.IList)Activator.CreateInstance(type);
				foreach (string item in list) result.Add(ToFieldValue(item, type.GetGenericArguments()[0]));
				return result;
			}
			return type.IsEnum ? Enum.Parse(type, (string)value) : Convert.ChangeType(value, type);
		}

		static string[] Split(string line)
		{
			List<string> words = new List<string>();
			string[] parts = line.Trim().Split('"');
			for (int i = 0; i < parts.Length; i++)
				words.AddRange(i % 2 == 0 ? parts[i].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries) : new[] { parts[i] });
			return words.ToArray();
		}

		public static string Describe(object value)
		{
			if (value == null) return "null";
			if (value is string) return (string)value;
			return JsonConvert.SerializeObject(value, new JsonSerializerSettings
			{
				ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
				Converters = { new UnityObjectName() },
				Error = (s, e) => e.ErrorContext.Handled = true
			});
		}

		/// <summary>Writes an engine object or a callback as its name: it is a view or code, not data.</summary>
		sealed class UnityObjectName : JsonConverter
		{
			public override bool CanConvert(Type objectType) { return typeof(UnityEngine.Object).IsAssignableFrom(objectType) || typeof(Delegate).IsAssignableFrom(objectType) || objectType.IsDefined(typeof(SerializableAttribute), false) && objectType.Namespace == "UnityEngine"; }
			public override bool CanRead { get { return false; } }
			public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) { throw new NotSupportedException(); }
			public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) { writer.WriteValue(value is UnityEngine.Object ? ((UnityEngine.Object)value).name : value is Delegate ? ((Delegate)value).Method.Name : value.ToString()); }
		}
	}
}
