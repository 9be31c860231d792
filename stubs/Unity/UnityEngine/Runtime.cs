// Stand-in for Unity's player loop: frame loop, script messages, coroutines, Invoke, Destroy, Time, scenes (UnityEngine.SceneManagement), Application, Debug.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	// The engine API for the player program and the plug-ins: it runs frames on the calling thread.
	public static class Engine
	{
		internal static readonly List<GameObject> _objects = new List<GameObject>();
		static readonly List<Coroutine> _routines = new List<Coroutine>();
		static readonly List<(MonoBehaviour mb, string method, float at)> _invokes = new List<(MonoBehaviour, string, float)>();
		static readonly List<(Object obj, float at)> _destroys = new List<(Object, float)>();
		static readonly Dictionary<(Type, string, int), MethodInfo> _methods = new Dictionary<(Type, string, int), MethodInfo>();
		static string _pendingScene;
		static AsyncOperation _pendingLoad;
		static bool _quitRequested;

		// Called once per frame after the scripts' Update and coroutines, before LateUpdate, with Time.deltaTime.
		public static event Action<float> FrameUpdate;
		// Called at the end of Reset, for plug-ins to drop their own state.
		public static event Action Resetting;
		// Scene names in build order; Scene.buildIndex is the index here (unknown names are appended).
		public static readonly List<string> Scenes = new List<string>();
		public static int FrameCount { get; private set; }
		// True once Application.Quit or Quit has run: the player stops running frames.
		public static bool HasQuit { get; private set; }

		public static void RunFrame(float deltaTime)
		{
			FrameCount++;
			Time.Advance(deltaTime);
			for (bool started = true; started;)
			{
				started = false;
				foreach (MonoBehaviour mb in Behaviours())
					if (!mb._started && mb._awoken && mb.isActiveAndEnabled && !mb._destroyed) { mb._started = true; Send(mb, "Start"); started = true; }
			}
			foreach (MonoBehaviour mb in Behaviours()) if (mb._started && !mb._destroyed && mb.isActiveAndEnabled) Send(mb, "Update");
			foreach (var inv in _invokes.ToArray())
				if (Time.time >= inv.at && _invokes.Remove(inv) && !inv.mb._destroyed) Send(inv.mb, inv.method);
			StepRoutines(false);
			if (FrameUpdate != null)
				foreach (Action<float> hook in FrameUpdate.GetInvocationList())
					try { hook(Time.deltaTime); } catch (Exception e) { LogException(e); }
			foreach (MonoBehaviour mb in Behaviours()) if (mb._started && !mb._destroyed && mb.isActiveAndEnabled) Send(mb, "LateUpdate");
			StepRoutines(true);
			foreach (var d in _destroys.ToArray())
				if (Time.time >= d.at && _destroys.Remove(d)) DestroyNow(d.obj);
			if (_pendingScene != null) LoadScene(true);
			if (_quitRequested) Quit();
		}

		// Loads the first scene at once: no objects are destroyed and sceneLoaded fires.
		public static void LoadFirstScene(string sceneName)
		{
			_pendingScene = sceneName;
			LoadScene(false);
		}

		// Calls the static [RuntimeInitializeOnLoadMethod] methods of the given load type found in the assemblies.
		public static void RunInitializers(RuntimeInitializeLoadType loadType, params Assembly[] assemblies)
		{
			foreach (Assembly asm in assemblies)
				foreach (Type t in asm.GetTypes())
					foreach (MethodInfo m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>() is RuntimeInitializeOnLoadMethodAttribute a && a.loadType == loadType)
							try { m.Invoke(null, null); } catch (TargetInvocationException e) { LogException(e.InnerException); }
		}

		// Sends a message (e.g. "OnApplicationPause", true) to every script of every active object.
		public static void SendToAll(string methodName, object value = null)
		{
			foreach (MonoBehaviour mb in Behaviours()) if (!mb._destroyed) Send(mb, methodName, value, true);
		}

		// Sends OnApplicationQuit to every script once and marks the application as quit.
		public static void Quit()
		{
			_quitRequested = false;
			if (HasQuit) return;
			HasQuit = true;
			SendToAll("OnApplicationQuit");
		}

		internal static void RequestQuit() { _quitRequested = true; }

		// Drops every object, coroutine, pending call, scene handler and the time, for tests.
		public static void Reset()
		{
			foreach (GameObject go in _objects)
			{
				go._destroyed = true;
				foreach (Component c in go._components) c._destroyed = true;
			}
			_objects.Clear();
			_routines.Clear();
			_invokes.Clear();
			_destroys.Clear();
			_pendingScene = null;
			_pendingLoad = null;
			_quitRequested = false;
			HasQuit = false;
			FrameCount = 0;
			Time.Reset();
			SceneManager.Reset();
			PlayerPrefs.Reload();
			Resetting?.Invoke();
		}

		static List<MonoBehaviour> Behaviours()
		{
			List<MonoBehaviour> list = new List<MonoBehaviour>();
			foreach (GameObject go in _objects.ToArray())
				if (go.activeInHierarchy)
					foreach (Component c in go._components) if (c is MonoBehaviour mb) list.Add(mb);
			return list;
		}

		internal static AsyncOperation RequestScene(string sceneName)
		{
			_pendingScene = sceneName;
			return _pendingLoad = new AsyncOperation();
		}

		static void LoadScene(bool unload)
		{
			string sceneName = _pendingScene;
			AsyncOperation op = _pendingLoad;
			_pendingScene = null;
			_pendingLoad = null;
			if (unload)
				foreach (GameObject go in _objects.ToArray())
					if (go.transform._parent == null && !go._keep) DestroyNow(go);
			int index = Scenes.IndexOf(sceneName);
			// Unity refuses a scene name that is not in the build settings and logs an error. This
			// stub appends the name to Scenes and loads it anyway.
			if (index < 0) { Scenes.Add(sceneName); index = Scenes.Count - 1; }
			if (op != null) op.isDone = true;
			SceneManager.Loaded(new Scene(sceneName, index));
		}

		// ---- script messages ----

		// The script's instance method (private ones and those of base classes too) with the name and number of parameters.
		internal static MethodInfo FindMethod(Type type, string name, int parameters)
		{
			if (_methods.TryGetValue((type, name, parameters), out MethodInfo found)) return found;
			for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == name && m.GetParameters().Length == parameters && !m.IsGenericMethodDefinition) { found = m; break; }
			return _methods[(type, name, parameters)] = found;
		}

		// Calls a message by name: without a value only a method without parameters; with one, preferably a method taking it.
		internal static void Send(MonoBehaviour mb, string name, object value = null, bool withValue = false)
		{
			MethodInfo m = (withValue ? FindMethod(mb.GetType(), name, 1) : null) ?? FindMethod(mb.GetType(), name, 0);
			if (m == null) return;
			object result;
			try { result = m.Invoke(mb, m.GetParameters().Length == 1 ? new object[] { value } : null); }
			catch (TargetInvocationException e) { LogException(e.InnerException); return; }
			if (result is IEnumerator routine) StartCoroutine(mb, routine, name);
		}

		internal static void Awaken(MonoBehaviour mb)
		{
			mb._awoken = true;
			Send(mb, "Awake");
			if (mb._enabled && !mb._destroyed && mb._gameObject.activeInHierarchy) Send(mb, "OnEnable");
		}

		internal static void ActivationChanged(GameObject go, bool active)
		{
			foreach (Component c in go._components.ToArray())
			{
				if (active != go.activeInHierarchy) return;
				if (!(c is MonoBehaviour mb) || mb._destroyed) continue;
				if (active) { if (!mb._awoken) Awaken(mb); else if (mb._enabled) Send(mb, "OnEnable"); }
				else if (mb._awoken)
				{
					if (mb._enabled) Send(mb, "OnDisable");
					StopCoroutines(mb, null);
				}
			}
			foreach (Transform child in go.transform._children.ToArray())
				if (child._gameObject._activeSelf) ActivationChanged(child._gameObject, active);
		}

		internal static void Invoke(MonoBehaviour mb, string methodName, float time) { _invokes.Add((mb, methodName, Time.time + time)); }

		// ---- destruction ----

		internal static void Destroy(Object obj, float t)
		{
			if (obj != null) _destroys.Add((obj, Time.time + t));
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj == null) return;
			if (obj is GameObject go)
			{
				if (go.activeInHierarchy) { go._activeSelf = false; ActivationChanged(go, false); }
				List<GameObject> tree = new List<GameObject>();
				Gather(go, tree);
				foreach (GameObject g in tree)
					foreach (Component c in g._components.ToArray()) if (c is MonoBehaviour mb) Drop(mb);
				foreach (GameObject g in tree)
				{
					g._destroyed = true;
					foreach (Component c in g._components) c._destroyed = true;
					_objects.Remove(g);
				}
				go.transform._parent?._children.Remove(go.transform);
			}
			else if (obj is Component c)
			{
				// Destroying a Transform is silently ignored here. Unity logs an error that says
				// to destroy the game object instead.
				if (c is Transform) return;
				if (c is MonoBehaviour mb)
				{
					if (mb._awoken && mb._enabled && c._gameObject.activeInHierarchy) Send(mb, "OnDisable");
					Drop(mb);
				}
				c._gameObject._components.Remove(c);
				c._destroyed = true;
			}
			else obj._destroyed = true;
		}

		static void Gather(GameObject go, List<GameObject> tree)
		{
			tree.Add(go);
			foreach (Transform child in go.transform._children) Gather(child._gameObject, tree);
		}

		static void Drop(MonoBehaviour mb)
		{
			StopCoroutines(mb, null);
			_invokes.RemoveAll(i => i.mb == (object)mb);
			if (mb._awoken && !mb._destroyed) Send(mb, "OnDestroy");
		}

		// ---- Instantiate ----

		internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject src = original as GameObject ?? (original as Component)?.gameObject;
			if (src == null)
			{
				Object copy = original.ShallowCopy();
				copy.name = original.name + "(Clone)";
				return copy;
			}
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			GameObject root = CopyTree(src, map);
			foreach (KeyValuePair<Object, Object> pair in map)
				if (pair.Key is Component from && !(from is Transform)) CopyFields(from, (Component)pair.Value, map);
			root.name = src.name + "(Clone)";
			root.transform._localPosition = position ?? src.transform.position;
			root.transform._localRotation = rotation ?? src.transform.rotation;
			if (root.activeInHierarchy) ActivationChanged(root, true);
			return original is Component ? map[original] : root;
		}

		static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map)
		{
			GameObject go = new GameObject(src.name) { layer = src.layer, tag = src.tag, _activeSelf = src._activeSelf };
			Transform t = go.transform, s = src.transform;
			map[src] = go;
			map[s] = t;
			t._localPosition = s._localPosition;
			t._localRotation = s._localRotation;
			t._localScale = s._localScale;
			for (int i = 1; i < src._components.Count; i++)
			{
				Component c = (Component)Activator.CreateInstance(src._components[i].GetType(), true);
				c._gameObject = go;
				go._components.Add(c);
				map[src._components[i]] = c;
			}
			foreach (Transform child in s._children)
			{
				Transform ct = CopyTree(child._gameObject, map).transform;
				ct._parent = t;
				t._children.Add(ct);
			}
			return go;
		}

		// Copies every field of the script, lists and arrays as new ones; in the fields the engine would serialize, references
		// to objects of the copied hierarchy are remapped to their copies.
		static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
		{
			if (from is Behaviour b) ((Behaviour)to)._enabled = b._enabled;
			for (Type t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					bool serialized = (f.IsPublic && !f.IsNotSerialized) || f.IsDefined(typeof(SerializeField), false);
					f.SetValue(to, Copy(f.GetValue(from), serialized ? map : null));
				}
		}

		static object Copy(object v, Dictionary<Object, Object> map)
		{
			if (v is Object o) return map != null && map.TryGetValue(o, out Object n) ? n : v;
			if (v is Array a)
			{
				Array copy = (Array)a.Clone();
				if (map != null && a.Rank == 1) for (int i = 0; i < copy.Length; i++) copy.SetValue(Copy(copy.GetValue(i), map), i);
				return copy;
			}
			if (v is IList list && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>))
			{
				IList copy = (IList)Activator.CreateInstance(v.GetType());
				foreach (object e in list) copy.Add(map != null ? Copy(e, map) : e);
				return copy;
			}
			return v;
		}

		// ---- coroutines ----

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string method)
		{
			if (routine == null || owner._destroyed) return null;
			if (!owner._gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine { _owner = owner, _routine = routine, _method = method };
			_routines.Add(c);
			Step(c);
			return c;
		}

		internal static void StopCoroutines(MonoBehaviour owner, string method)
		{
			foreach (Coroutine c in _routines.ToArray())
				if (c._owner == (object)owner && (method == null || c._method == method)) { c._done = true; _routines.Remove(c); }
		}

		static void Step(Coroutine c)
		{
			if (c._done) return;
			bool more;
			try { more = c._routine.MoveNext(); }
			catch (Exception e) { LogException(e); more = false; }
			if (c._done) return;
			if (!more)
			{
				c._done = true;
				_routines.Remove(c);
				Coroutine waiter = c._waiter;
				if (waiter != null && waiter._wait == c) Step(waiter);
				return;
			}
			object y = c._routine.Current;
			c._frame = FrameCount;
			if (y is WaitForSeconds w) c._until = Time.time + w._seconds;
			else if (y is IEnumerator nested) y = StartCoroutine(c._owner, nested, null);
			if (y is Coroutine child && !child._done) child._waiter = c;
			c._wait = y;
		}

		static void StepRoutines(bool endOfFrame)
		{
			foreach (Coroutine c in _routines.ToArray())
			{
				if (c._done) continue;
				object w = c._wait;
				bool ready;
				if (w is WaitForEndOfFrame) ready = endOfFrame;
				else if (endOfFrame) ready = false;
				else if (w is WaitForSeconds) ready = Time.time >= c._until;
				else if (w is Coroutine r) ready = r._done;
				else if (w is AsyncOperation op) ready = op.isDone;
				else if (w is WWW www) ready = www.isDone;
				else ready = FrameCount > c._frame;
				if (ready) Step(c);
			}
		}

		internal static void LogException(Exception e) { Debug.LogError(e?.ToString()); }
	}

	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour _owner;
		internal IEnumerator _routine;
		internal string _method;
		internal object _wait;
		internal Coroutine _waiter;
		internal int _frame;
		internal float _until;
		internal bool _done;
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float _seconds;
		public WaitForSeconds(float seconds) { _seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }
		/// <summary>
		/// Progress is only ever 0 or 1 here, unlike Unity, which reports intermediate values while
		/// a scene loads.
		/// </summary>
		public float progress { get { return isDone ? 1f : 0f; } }
	}

	public static class Time
	{
		public static float deltaTime { get; private set; }
		public static float time { get; private set; }
		public static float unscaledTime { get; private set; }
		public static float timeScale { get; set; } = 1f;

		internal static void Advance(float dt)
		{
			deltaTime = dt * timeScale;
			time += deltaTime;
			unscaledTime += dt;
		}

		internal static void Reset() { deltaTime = time = unscaledTime = 0f; timeScale = 1f; }
	}

	public enum RuntimePlatform { WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11 }
	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
	public enum SystemLanguage { English = 10 }

	public static class Application
	{
		static string _persistentDataPath;

		// Settable by the player; by default a folder beside the program, created on first use.
		public static string persistentDataPath
		{
			get
			{
				if (_persistentDataPath == null) _persistentDataPath = Path.Combine(AppContext.BaseDirectory, "PersistentData");
				Directory.CreateDirectory(_persistentDataPath);
				return _persistentDataPath;
			}
			set { _persistentDataPath = value; }
		}

		/// <summary>
		/// These three properties are settable here and start with fixed defaults. In Unity,
		/// platform, internetReachability and systemLanguage are read-only and describe the device
		/// the game runs on.
		/// </summary>
		public static RuntimePlatform platform { get; set; } = RuntimePlatform.WindowsPlayer;
		public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
		public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;

		/// <summary>
		/// Does nothing here, while Unity opens the URL with the system's default handler.
		/// </summary>
		public static void OpenURL(string url) { }
		public static void Quit() { Engine.RequestQuit(); }
		public static AsyncOperation LoadLevelAsync(string name) { return SceneManager.LoadSceneAsync(name); }
	}

	// The engine's log: written to standard error.
	public static class Debug
	{
		public static void Log(object message) { Console.Error.WriteLine(message); }
		public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
		public static void LogErrorFormat(string format, params object[] args) { LogError(string.Format(format, args)); }
	}
}

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	public struct Scene
	{
		internal Scene(string name, int buildIndex) { this.name = name; this.buildIndex = buildIndex; }
		public string name { get; }
		public int buildIndex { get; }
	}

	// Scene changes happen at the end of the frame (Engine.RunFrame): objects not kept by DontDestroyOnLoad are destroyed,
	// then sceneLoaded fires and the returned operation is done.
	public static class SceneManager
	{
		public static event Action<Scene, LoadSceneMode> sceneLoaded;

		public static AsyncOperation LoadSceneAsync(string sceneName) { return Engine.RequestScene(sceneName); }

		internal static void Loaded(Scene scene)
		{
			// Always reports LoadSceneMode.Single, and LoadSceneAsync takes no mode. In Unity, an
			// Additive load keeps the current scene's objects and reports Additive.
			try { sceneLoaded?.Invoke(scene, LoadSceneMode.Single); } catch (Exception e) { Engine.LogException(e); }
		}

		internal static void Reset() { sceneLoaded = null; }
	}
}
