// Stand-in for Unity's data access: PlayerPrefs (kept in a file), Resources and TextAsset (files under a folder), WWW (HTTP), AssetBundle and Caching (none).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		sealed class Store
		{
			public Dictionary<string, int> Ints { get; set; } = new Dictionary<string, int>();
			public Dictionary<string, float> Floats { get; set; } = new Dictionary<string, float>();
			public Dictionary<string, string> Strings { get; set; } = new Dictionary<string, string>();
		}

		static Store _store;
		static string _filePath;

		// The JSON file that keeps the preferences; by default PlayerPrefs.json under Application.persistentDataPath.
		public static string FilePath
		{
			get { return _filePath ?? Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); }
			set { _filePath = value; _store = null; }
		}

		static Store Data
		{
			get
			{
				if (_store == null)
					_store = File.Exists(FilePath) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(FilePath)) : new Store();
				return _store;
			}
		}

		internal static void Reload() { _store = null; }

		public static bool HasKey(string key) { return Data.Ints.ContainsKey(key) || Data.Floats.ContainsKey(key) || Data.Strings.ContainsKey(key); }
		public static int GetInt(string key, int defaultValue = 0) { return Data.Ints.TryGetValue(key, out int v) ? v : defaultValue; }
		public static float GetFloat(string key, float defaultValue = 0f) { return Data.Floats.TryGetValue(key, out float v) ? v : defaultValue; }
		public static string GetString(string key, string defaultValue = "") { return Data.Strings.TryGetValue(key, out string v) ? v : defaultValue; }
		public static void SetInt(string key, int value) { Remove(key); Data.Ints[key] = value; Save(); }
		public static void SetFloat(string key, float value) { Remove(key); Data.Floats[key] = value; Save(); }
		public static void SetString(string key, string value) { Remove(key); Data.Strings[key] = value; Save(); }
		public static void DeleteKey(string key) { Remove(key); Save(); }
		public static void DeleteAll() { _store = new Store(); Save(); }

		public static void Save()
		{
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FilePath)));
			File.WriteAllText(FilePath, JsonSerializer.Serialize(Data));
		}

		static void Remove(string key) { Data.Ints.Remove(key); Data.Floats.Remove(key); Data.Strings.Remove(key); }
	}

	public class TextAsset : Object
	{
		readonly byte[] _bytes;

		internal TextAsset(string name, byte[] bytes) { this.name = name; _bytes = bytes; }

		public string text { get { return Decode(_bytes); } }

		internal static string Decode(byte[] bytes)
		{
			if (bytes == null) return "";
			using (StreamReader reader = new StreamReader(new MemoryStream(bytes), Encoding.UTF8, true)) return reader.ReadToEnd();
		}
	}

	public sealed class ResourceRequest : AsyncOperation
	{
		public Object asset { get; internal set; }
	}

	public static class Resources
	{
		static readonly string[] _extensions = { "", ".txt", ".json", ".xml", ".bytes", ".config" };

		// The folder that Load reads from; set by the player.
		public static string RootPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");

		// Loads "a/b" from the file a/b, a/b.txt, .json, .xml, .bytes or .config under RootPath as a TextAsset; null when there is none.
		// A blank placeholder prefab a/b.prefab lists the names of its components, one a line; a line "Field=Type" adds a child
		// object with that component and sets the root script's field to it, as the prefab's inspector did. A public array field
		// left unset comes out empty, as Unity's serializer leaves it.
		public static Object Load(string path)
		{
			string prefab = Path.Combine(RootPath, path.TrimStart('/') + ".prefab");
			if (File.Exists(prefab)) return LoadPrefab(Path.GetFileName(path), File.ReadAllLines(prefab));
			foreach (string ext in _extensions)
			{
				string file = Path.Combine(RootPath, path.TrimStart('/') + ext);
				if (File.Exists(file)) return new TextAsset(Path.GetFileNameWithoutExtension(path), File.ReadAllBytes(file));
			}
			return null;
		}

		// The prefab stays out of the scene: its scripts wake only in the copies that Instantiate makes.
		static GameObject LoadPrefab(string name, string[] components)
		{
			GameObject go = new GameObject(name) { _activeSelf = false };
			Engine._objects.Remove(go);
			foreach (string line in components)
			{
				string[] parts = line.Split('=');
				string typeName = parts[parts.Length - 1].Trim();
				if (typeName.Length == 0) continue;
				Type type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName)).FirstOrDefault(t => t != null);
				if (type == null) throw new TypeLoadException("prefab " + name + ": no component " + typeName);
				if (parts.Length == 1) { go.AddComponent(type); continue; }
				GameObject child = new GameObject(parts[0].Trim());
				Engine._objects.Remove(child);
				child.transform.SetParent(go.transform);
				Component part = child.AddComponent(type);
				foreach (Component c in go._components)
					c.GetType().GetField(child.name)?.SetValue(c, part);
			}
			foreach (Component c in go._components)
				foreach (var field in c.GetType().GetFields().Where(f => f.FieldType.IsArray && f.GetValue(c) == null))
					field.SetValue(c, Array.CreateInstance(field.FieldType.GetElementType(), 0));
			go._activeSelf = true;
			return go;
		}

		public static ResourceRequest LoadAsync(string path) { return new ResourceRequest { asset = Load(path), isDone = true }; }
		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { isDone = true }; }
	}

	// An HTTP request (GET, or POST when there is a body) that runs on a task; isDone turns true when it has finished.
	public class WWW : IDisposable
	{
		static readonly HttpClient _client = new HttpClient();
		volatile bool _done;

		public WWW(string url) : this(url, null, null) { }

		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			this.url = url;
			Task.Run(() => Fetch(postData, headers));
		}

		public string url { get; }
		public bool isDone { get { return _done; } }
		public float progress { get { return _done ? 1f : 0f; } }
		public string error { get; private set; }
		public byte[] bytes { get; private set; } = new byte[0];
		public string text { get { return TextAsset.Decode(bytes); } }
		// Header names upper-cased, several values joined by ", ".
		public Dictionary<string, string> responseHeaders { get; private set; } = new Dictionary<string, string>();
		public Texture2D texture { get { return new Texture2D(2, 2); } }
		public AudioClip audioClip { get { return null; } }

		async Task Fetch(byte[] postData, Dictionary<string, string> headers)
		{
			try
			{
				HttpRequestMessage request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
				if (postData != null) request.Content = new ByteArrayContent(postData);
				if (headers != null)
					foreach (KeyValuePair<string, string> h in headers)
						if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value))
						{
							if (request.Content == null) continue;
							request.Content.Headers.Remove(h.Key);
							request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
						}
				using (HttpResponseMessage response = await _client.SendAsync(request))
				{
					bytes = await response.Content.ReadAsByteArrayAsync();
					Dictionary<string, string> received = new Dictionary<string, string>();
					foreach (var h in response.Headers.Concat(response.Content.Headers)) received[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
					responseHeaders = received;
					if (!response.IsSuccessStatusCode) error = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
			}
			catch (Exception e)
			{
				error = e.InnerException?.Message ?? e.Message;
			}
			_done = true;
		}

		public void Dispose() { }
	}

	// Asset bundles are not available here: loading one gives null.
	public class AssetBundle : Object
	{
		public static AssetBundle LoadFromFile(string path, uint crc = 0) { return null; }
		public static AssetBundle LoadFromMemory(byte[] binary, uint crc = 0) { return null; }
		public Object LoadAsset(string name, Type type = null) { return null; }
		public AssetBundleRequest LoadAssetAsync(string name, Type type) { return new AssetBundleRequest { isDone = true }; }
		public void Unload(bool unloadAllLoadedObjects) { }
		public bool Contains(string name) { return false; }
	}

	public sealed class AssetBundleRequest : AsyncOperation
	{
		public Object asset { get; internal set; }
	}

	public static class Caching
	{
		public static bool CleanCache() { return true; }
	}
}
