/*
 * Loads game assets either from Resources or from downloaded asset bundles, depending on
 * ConfigManager.LOAD_FROM_BUNDLE. ReadBundleInfo parses the server's bundle list into static
 * tables of version, size, CRC and load-on-start flags, and reloads the local manifest recording
 * which bundle version sits on disk. WWWLoadBundle downloads, decompresses and caches a bundle,
 * retrying on error. Load runs the _loadResource coroutine, which opens a cached bundle on demand,
 * extracts the named assets and passes them to a callback. A per-bundle request count lets
 * overlapping loads share one open bundle, and the coroutines run on the singleton, so Instance
 * must exist first.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.IO;

public class ResourceManager : MonoBehaviour {

	private static ResourceManager _instance;
	/// <summary>
	/// Set from Application.persistentDataPath in Awake; cached bundle files and the cache clear
	/// both use this directory.
	/// </summary>
	private static string _localBundleDir;
	
	public int MaxRetryCount = 3;
	public float RetryInterval = 3f;
	/// <summary>
	/// Open bundles keyed by name without extension; an entry can hold a null bundle if Unity
	/// failed to open the file.
	/// </summary>
	protected static Dictionary<string, AssetBundleInfo> _loadedBundle = new Dictionary<string, AssetBundleInfo>();
	/// <summary>
	/// Filled by ReadBundleInfo; in bundle mode Load accepts only bundle names found here.
	/// </summary>
	protected static Dictionary<string, int> _bundleVersionList = new Dictionary<string, int>();
	protected static Dictionary<string, int> _bundleSizeList = new Dictionary<string, int>();
	protected static Dictionary<string, uint> _bundleCRCList = new Dictionary<string, uint>();
	protected static List<string> _bundleLoadOnStart = new List<string>();
	/// <summary>
	/// Number of _loadResource runs in progress per bundle; a bundle is unloaded only while its
	/// count is zero.
	/// </summary>
	protected static Dictionary<string, int> _bundleRequestCount = new Dictionary<string, int>();
	/// <summary>
	/// Versions of bundle files written to disk, persisted in PlayerPrefs. A bundle counts as
	/// cached only when this version equals the requested one and the file exists.
	/// </summary>
	protected static Dictionary<string, int> _localBundleManifest = new Dictionary<string, int>();

	protected static Dictionary<string, int> _vidVersionList = new Dictionary<string, int>();


	/// <summary>
	/// Set when the server's build version is lower than ConfigManager.BUILD_VERSION.
	/// </summary>
	public static bool IsUnreleasedClient = false;

	public static ResourceManager Instance { get { return _instance; } }
	
	private static int _bundleVersion = 0;
	private static int _totalBundleSize = 0;
	
	/// <summary>
	/// Version of the bundle named GameConfig in the server list, or 0 before the list is read.
	/// </summary>
	public static int ConfigVersion { get { return _bundleVersionList.ContainsKey("GameConfig") ? _bundleVersionList["GameConfig"] : 0; } }
	public static Dictionary<string, int> BundleVersionList { get { return _bundleVersionList; } }
	public static int BundleVersion { get { return _bundleVersion; } }
	public static int TotalBundleSize { get { return _totalBundleSize; } }
	
	private void Awake() {
		if (Instance != null)	return;//[Note] comment DontDestroyOnLoad for managers for debugging purpose.
		
		_localBundleDir = Application.persistentDataPath;
		
		DontDestroyOnLoad(this);
		_instance = this;
	}


	/// <summary>
	/// True only when parm is a DATASET whose bundleversion is newer than the version last read.
	/// Example: bundleversion 12 against _bundleVersion 10 returns true; any other input returns
	/// false.
	/// </summary>
	public static bool BundleIsOutdated(object parm) {
		if(parm != null && parm is DATASET) {
			DATASET set = (DATASET)parm;
			if(set.ContainsKey("bundleversion")) {
				int version = System.Convert.ToInt32(set["bundleversion"]);
				return _bundleVersion < version;
			}
		}
		return false;
	}

	public static Dictionary<string, int> GetVidInfo() { return _vidVersionList; }
	
	public static int GetVidVersion(string vid) {
		if(_vidVersionList.ContainsKey(vid))	return _vidVersionList[vid];
		return -1;
	}

	/// <summary>
	/// Replaces the video table with 'name,version' pairs separated by ';'. An empty string gives
	/// an empty table and returns true, and a repeated name makes Add throw after the earlier pairs
	/// are stored.
	/// </summary>
	public static bool ReadVidInfo(string infoString) {
		_vidVersionList.Clear();
		string[] splitMember = infoString.Split(';');
		if(splitMember.Length <= 0)	return false;
		
		for (int j=0; j<splitMember.Length; j++) {
			string member = splitMember[j].Trim();
			string[] splitLine = member.Split(',');
			if (splitLine.Length >= 2)	_vidVersionList.Add(splitLine[0], System.Convert.ToInt32(splitLine[1]));
		}
		return true;
	}

	/// <summary>
	/// Returns 0 on success, 2 when the server build is newer than this client, and 3 when it is
	/// older unless stopAfterBundleVersion is set. Up to three bracketed headers are read in order:
	/// build version, bundle version and total size, each as [name=value]. Example:
	/// '[b=5];[v=12];[s=900];ui,3,true,1024,77' sets bundle version 12 and total size 900, then
	/// records bundle ui at version 3 with size 1024 and CRC 77, loaded on start.
	/// </summary>
	public static int ReadBundleInfo(string infoString, bool stopAfterBundleVersion = false) {
		string configText = infoString;
		
		string[] splitMember = configText.Split(';');
		if(splitMember.Length <= 0)	return 1;
		
		// Reset first so a list without a bundle-version header leaves the version at 0.
		_bundleVersion = 0;

		int index = 0;
		// A bracketed first entry is always taken as the build version; with READ_LOCAL_BUNDLE it
		// is skipped without being compared.
		if(splitMember[0].Trim().StartsWith("[")) {
			if(!ConfigManager.READ_LOCAL_BUNDLE) {
				#region check server by build version
				string member1 = splitMember[0].Trim();
				// Strips the brackets; '[b=5]' becomes 'b=5', and the part after '=' gives 5.
				string build_ver = member1.Substring(1, member1.Length - 2);
				string[] buildString = build_ver.Split('=');
				int buildVer = System.Convert.ToInt32(buildString[1].Trim());
				if(buildVer > ConfigManager.BUILD_VERSION) return 2;
				else if(buildVer < ConfigManager.BUILD_VERSION) {
					Debug.Log("Unreleased client");
					IsUnreleasedClient = true;
					// Switches ASSET_BUNDLE_LIST to the unreleased-client list under the S3URL
					// entry picked by GetServerID.
					ConfigManager.ASSET_BUNDLE_LIST = ConfigManager.S3URL[ConfigManager.GetServerID(ConfigManager.S3URL.Length - 1)] + "nornelia_bundle_unreleased.txt";
					// With stopAfterBundleVersion the parse goes on to the bundle-version header
					// instead of returning 3.
					if(!stopAfterBundleVersion)	return 3;
				}
				#endregion
			}
			index++;
		}
		
		if(splitMember[index].Trim().StartsWith("[")) {
			string member2 = splitMember[index].Trim();
			string bundle_ver = member2.Substring(1, member2.Length - 2);
			string[] bundleString = bundle_ver.Split('=');
			_bundleVersion = System.Convert.ToInt32(bundleString[1].Trim());

			AnalyticsManager.Instance.SetClientVersion();
			
			index++;
		}
		
		if(splitMember[index].Trim().StartsWith("[")) {
			string member3 = splitMember[index].Trim();
			string total_size = member3.Substring(1, member3.Length - 2);
			string[] totalSize = total_size.Split('=');
			_totalBundleSize = System.Convert.ToInt32(totalSize[1].Trim());
			
			index++;
		}

		// Header-only mode leaves the bundle tables and the local manifest untouched.
		if(stopAfterBundleVersion) return 0;

		
		// Cleared before refilling, so a bundle dropped from the list can no longer be loaded by
		// name.
		_bundleVersionList.Clear();
		_bundleSizeList.Clear();
		_bundleCRCList.Clear();
		_bundleLoadOnStart.Clear();
		
		for (int i=index; i<splitMember.Length; i++) {
			string member = splitMember[i].Trim();
			string[] splitLine = member.Split(',');
			// Each entry is name and version, then an optional load-on-start flag, size and CRC,
			// which default to false, 0 and 0. Entries with fewer than two fields, such as an
			// empty trailing one, are skipped.
			if (splitLine.Length >= 2) {
				string bundleName = splitLine[0].Trim();

				int version = Int32.Parse(splitLine[1].Trim());

				bool shouldLoadOnStart	= false;
				uint crcValue = 0;
				int size = 0;
				
				if (splitLine.Length > 2)	shouldLoadOnStart = System.Convert.ToBoolean(splitLine[2].Trim());
				if (splitLine.Length > 3)	size = System.Convert.ToInt32(splitLine[3].Trim());
				if (splitLine.Length > 4)	crcValue = System.Convert.ToUInt32(splitLine[4].Trim());
				
				// Add throws on a repeated bundle name, while the CRC table uses the indexer and
				// keeps the last value.
				_bundleVersionList.Add(bundleName, version);
				_bundleSizeList.Add(bundleName, size);
				_bundleCRCList[bundleName] = crcValue;
				
				if (shouldLoadOnStart)	_bundleLoadOnStart.Add(bundleName);
			}
		}
		// Reloaded after each full parse so IsBundleCached compares against files written in
		// earlier sessions.
		LoadLocalManifest("Nornelia_Bundle_Manifest", ref _localBundleManifest);
		return 0;
	}
	
	public static bool ShouldLoadBundleOnStart(string bundleName) {
		return _bundleLoadOnStart.Contains(bundleName);
	}
	
	public static uint GetBundleCRC(string bundleName) {
		// A CRC of 0 tells Unity to skip the CRC comparison when the bundle is opened; unknown
		// bundles get 0 too.
		if (ConfigManager.IGNORE_BUNDLE_CRC) return 0;
		return _bundleCRCList.ContainsKey(bundleName) ? _bundleCRCList[bundleName] : 0;
	}
	public static void ClearBundleCRC() {
		_bundleCRCList.Clear();
	}
	
	public static int GetBundleSize(string bundleName) {
		return _bundleSizeList.ContainsKey(bundleName) ? _bundleSizeList[bundleName] : 0;
	}
	public static void ClearBundleSize() {
		_bundleSizeList.Clear();
	}
	
	public static void PrintLoadedBundle() {
	}
	
	/// <summary>
	/// Records a bundle as open, replacing any earlier entry for the same name.
	/// </summary>
	public static void LoadBundle(AssetBundle bundle, string bundleName, int version) {
		AssetBundleInfo item;
		item	= new AssetBundleInfo();
		item.Bundle = bundle;
		item.Version = version;
		
		_loadedBundle[bundleName] = item;
		
		Debug.Log("Loaded Bundle : " + bundleName + " [is null: " + (bundle == null) + "] version: " + version + " [" +_loadedBundle.Keys.Count + "]");
		
		
	}
	
	public static AssetBundle GetLoadedBundle(string bundleName) {
		if (IsBundleLoaded(bundleName))	return _loadedBundle[bundleName].Bundle;
		return null;
	}
	
	public static bool IsBundleLoaded(string bundleName) {
		// An entry that holds a null bundle does not count as loaded.
		return _loadedBundle.ContainsKey(bundleName) && (_loadedBundle[bundleName].Bundle != null);
	}
	
	
	/// <summary>
	/// Wraps a single name; a null or empty name does nothing and the callback is not called.
	/// </summary>
	public static void Load(string name, string bundleName = "", bool isAsync = false, Action<List<AssetBundleItemInfo>, object> callback = null, object callbackParm = null, bool noPopup = false) {
		if (string.IsNullOrEmpty(name))	return;
		Load(new List<string>() { name }, bundleName, isAsync, callback, callbackParm, noPopup);
	}
	
	/// <summary>
	/// In bundle mode an empty bundleName does nothing, and an unknown bundle logs an error and
	/// calls back with a null list. In Resources mode bundleName is ignored and version 0 is
	/// passed. Arguments travel as one object array because StartCoroutine by name takes a single
	/// argument.
	/// </summary>
	public static void Load(List<string> name, string bundleName = "", bool isAsync = false, Action<List<AssetBundleItemInfo>, object> callback = null, object callbackParm = null, bool noPopup = false) {
		if (name.Count <= 0) return;
		
		if(ConfigManager.LOAD_FROM_BUNDLE) {
			if(!string.IsNullOrEmpty(bundleName)) {
				int version = 0;
				if(_bundleVersionList.ContainsKey(bundleName))	{
					version = _bundleVersionList[bundleName];
					// The array order must match the unpacking in _loadResource.
					Instance.StartCoroutine("_loadResource", new object[] {name, bundleName, version, callback, callbackParm, isAsync, noPopup});
				}
				else {
					Debug.LogError("Attempt to load an unknown bundle " + bundleName + ". Ignore");
					if(callback != null)	callback.Invoke(null, callbackParm);
				}
			}
		}
		else {
			Instance.StartCoroutine("_loadResource", new object[] {name, bundleName, 0, callback, callbackParm, isAsync, noPopup});
		}
	}
	
	/// <summary>
	/// Unpacks the array built by Load; noPopup is read only when a seventh element is present.
	/// </summary>
	IEnumerator _loadResource(object[] parm) {
		if (parm.Length >= 6) {
			List<string> bundleItemName = (List<string>)parm[0];
			string bundleName = parm[1] as string;
			int bundleVersion = Convert.ToInt32(parm[2]);
			Action<List<AssetBundleItemInfo>, object> callback = (Action<List<AssetBundleItemInfo>, object>)parm[3];
			object callbackParm = parm[4];
			bool isAsync = Convert.ToBoolean(parm[5]);
			bool noPopup = false;
			if(parm.Length == 7)	noPopup = Convert.ToBoolean(parm[6]);
			List<AssetBundleItemInfo> result = new List<AssetBundleItemInfo>();
			UnityEngine.Object obj = null;
			
			if (!ConfigManager.LOAD_FROM_BUNDLE) {
				
				bool loadingShown = false;
				
				for(int i = 0; i < bundleItemName.Count; i++){
					if(string.IsNullOrEmpty(bundleItemName[i]))	continue;
					
					// Keeps the folder and drops the extension, since Resources paths have none.
					// Example: 'UI/Panel.prefab' becomes 'UI/Panel'.
					string assetName = Path.GetDirectoryName(bundleItemName[i]) +Path.AltDirectorySeparatorChar + Path.GetFileNameWithoutExtension(bundleItemName[i]);
					
					if (isAsync) {
						ResourceRequest req = null;

						req = Resources.LoadAsync(assetName);

						// Waits one frame and shows the loading popup only if the request is still
						// under half done, so loads that finish quickly never show it.
						yield return null;
						if (req.progress < 0.5f && !noPopup) {
							loadingShown = true;
							UIManager.ShowLoading(true, false, LanguageManager.GetString(149));
							yield return new WaitForEndOfFrame();
							
						}
						yield return req;
						obj = req.asset;
					}
					else {
						obj = Resources.Load(assetName);
					}
					
					// Resources mode adds an entry even when nothing was found, with Obj null and
					// the name as requested.
					result.Add(new AssetBundleItemInfo() { Index = i, Name = bundleItemName[i], BundleName = bundleName, Obj = obj });
				}
				
				if (loadingShown) UIManager.ShowLoading(false);
				
			}
			else if (!string.IsNullOrEmpty(bundleName)) {
				
				// The count is raised before any waiting so an overlapping request can see this
				// one in progress.
				if (!_bundleRequestCount.ContainsKey(bundleName))	_bundleRequestCount[bundleName] = 0;
				_bundleRequestCount[bundleName]++;
				
				//wait for previously initiated bundle to be finished loading before trying to access it again.
				if (_bundleRequestCount[bundleName] > 1) {
					// A later overlapping request waits frame by frame until an entry for the
					// bundle exists in _loadedBundle.
					while (!_loadedBundle.ContainsKey(bundleName)) {
						yield return null;
					}
				}
				
				if (!IsBundleLoaded(bundleName)) {
					Debug.Log("Bundle [" + bundleName + "] not loaded, loading now...");
					// Opens the bundle from the disk cache; if that fails the items are skipped
					// and the callback gets an empty list.
					if (!LoadCachedBundle(bundleName)) {
						Debug.LogError("Fail to load cached bundle: " + bundleName);
					}
				}
				
				if (_loadedBundle.ContainsKey(bundleName) && _loadedBundle[bundleName].Bundle != null) {
					string finalName = string.Empty;
					
					for(int i = 0; i < bundleItemName.Count; i++){
						obj = null;
						
						// The name stored in the result is the value after Helper.StripPath, not
						// the requested string.
						finalName = Helper.StripPath(bundleItemName[i]);

						if (_loadedBundle[bundleName].Bundle.Contains(finalName)) {
							if (isAsync) {
								
								// Async loads ask for a GameObject, while the synchronous path
								// loads by name with no type.
								AssetBundleRequest request = _loadedBundle[bundleName].Bundle.LoadAssetAsync(finalName, typeof(GameObject));
								yield return request;
								obj = request.asset;
								
							}
							else {
								
								obj = _loadedBundle[bundleName].Bundle.LoadAsset(finalName);
							}
						}
						else {
							Debug.LogErrorFormat("Bundle {0} does not contain prefab {1}", bundleName, finalName);
						}
						// Missing assets are left out here, so Index keeps each result's position
						// in the request list.
						if(obj != null) {
							result.Add(new AssetBundleItemInfo() { Index = i, Name = finalName, BundleName = bundleName, Obj = obj });
						}
					}
				}
				
				// Decrements and clamps at 0; the bundle is unloaded only when no request remains
				// and it is not load-on-start.
				if (_bundleRequestCount.ContainsKey(bundleName)) {
					_bundleRequestCount[bundleName]--;
					if (_bundleRequestCount[bundleName] <= 0)	_bundleRequestCount[bundleName] = 0;
					
				}
				
				if (!_bundleRequestCount.ContainsKey(bundleName) || _bundleRequestCount[bundleName] <= 0) {
					if (!_bundleLoadOnStart.Contains(bundleName)) {
						// Unload(false) keeps objects already loaded, so the results stay usable
						// after the bundle is closed.
						UnloadBundleByName(bundleName);
						
					}
				}
			} 
			
			
			// Called with the list even when it is empty.
			if (callback != null) {
				if (callback.Target == null) {
					callback(result, callbackParm);
				}
				else {
					callback(result, callbackParm);
				}
			}
			
		}
	}
	
	
	
	/// <summary>
	/// Parses 'name@version,' pairs into dic, clearing it only when the key exists; malformed pairs
	/// and the empty trailing token are skipped. Example: 'ui@3,fx@7,' gives ui=3 and fx=7.
	/// </summary>
	public static void LoadLocalManifest(string key, ref Dictionary<string, int> dic) {
		if (PlayerPrefs.HasKey(key)) {
			dic.Clear();
			
			string value = PlayerPrefs.GetString(key);
			
			string[] tokens = value.Split(',');
			for (int i=0; i<tokens.Length; i++) {
				string[] pairs = tokens[i].Split('@');
				if (pairs.Length >= 2 && !string.IsNullOrEmpty(pairs[1])) {
					dic[pairs[0]] = Convert.ToInt32(pairs[1]);
				}
			}
		}
	}
	
	/// <summary>
	/// Writes the format LoadLocalManifest reads; ui=3 and fx=7 may become 'ui@3,fx@7,' with a
	/// trailing comma.
	/// </summary>
	public static void SaveLocalManifest(string key, Dictionary<string, int> dic) {
		string value = string.Empty;
		
		foreach (KeyValuePair<string, int> pair in dic) {
			value += pair.Key + "@" + pair.Value + ",";
		}
		
		PlayerPrefs.SetString(key, value);
	}
	
	/// <summary>
	/// Also called with a bare bundle name, which works because only the name without extension is
	/// used; the file on disk must end in .unity3d.
	/// </summary>
	public static bool IsBundleCached(string url, int version) {
		string bundleNameNoExtension = Path.GetFileNameWithoutExtension(url);
		if (_localBundleManifest.ContainsKey(bundleNameNoExtension) && _localBundleManifest[bundleNameNoExtension] == version) {
			return File.Exists(_localBundleDir + "/" + bundleNameNoExtension + ".unity3d");
		}
		return false;
	}
	
	/// <summary>
	/// Deletes every file in persistentDataPath, not only bundles, and leaves the manifest entries
	/// in place.
	/// </summary>
	public static void ClearBundleCache() {
		DirectoryInfo directory = new DirectoryInfo(_localBundleDir);
		FileInfo[] files = directory.GetFiles();
		for (int i=0; i<files.Length; i++)	files[i].Delete();
	}
	
	/// <summary>
	/// Removes the file named as in the URL together with its manifest entry; nothing changes if
	/// the file is absent.
	/// </summary>
	public static void DeleteBundle(string url) {
		string bundleName = Path.GetFileName(url);
		string bundleNameNoExtension = Path.GetFileNameWithoutExtension(url);
		
		if (File.Exists(_localBundleDir + "/" + bundleName)) {
			File.Delete(_localBundleDir + "/" + bundleName);
			_localBundleManifest.Remove(bundleNameNoExtension);
			
			Debug.Log("Delete bundle: " + bundleName);
		}
	}
	
	/// <summary>
	/// The trailing 0 is the starting retry count; crc is cast to uint when the bundle is opened.
	/// </summary>
	public static void WWWLoadBundle(string url, int version, int size, int crc = 0, Action<object[]> callback = null, Action<int> progressCallback = null) {
		Instance.StartCoroutine("_WWWDownloadBundle", new object[] { url, version, size, crc, callback, progressCallback, 0 });
	}
	
	/// <summary>
	/// Names are collected first because removing from a Dictionary during foreach throws.
	/// </summary>
	public static void UnloadBundle() {
		List<string> unloadedBundle = new List<string>();
		foreach (KeyValuePair<string, AssetBundleInfo> item in _loadedBundle) {
			string 				bundleName	= item.Key;
			AssetBundleInfo		info		= item.Value;
			
			if (!_bundleLoadOnStart.Contains(bundleName))	{
				if (!_bundleRequestCount.ContainsKey(bundleName) || _bundleRequestCount[bundleName] <= 0) {
					Debug.Log("unload bundle " + bundleName);
					if(info.Bundle != null)	info.Bundle.Unload(false);
					unloadedBundle.Add(bundleName);
					
					if (_bundleRequestCount.ContainsKey(bundleName))	_bundleRequestCount[bundleName] = 0;
				}
			}
		}
		
		for (int i=0; i<unloadedBundle.Count; i++)	_loadedBundle.Remove(unloadedBundle[i]);
		
	}
	
	/// <summary>
	/// Uses the same rule as UnloadBundle: nothing is unloaded while a request for this bundle is
	/// pending.
	/// </summary>
	public static void UnloadBundleByName(string bundleName) {
		if (IsBundleLoaded(bundleName)) {
			//the bundle is unloaded once all the queued requests are done
			if (!_bundleRequestCount.ContainsKey(bundleName) || _bundleRequestCount[bundleName] <= 0) {
				if(_loadedBundle[bundleName].Bundle != null)	_loadedBundle[bundleName].Bundle.Unload(false);
				_loadedBundle.Remove(bundleName);
			}
		}
	}
	
	/// <summary>
	/// A bundle that is already open counts as success. The cached file is opened with the server
	/// CRC and recorded in _loadedBundle.
	/// </summary>
	public static bool LoadCachedBundle(string bundleName) {
		if (IsBundleLoaded(bundleName))	return true;
		
		if (_localBundleManifest.ContainsKey(bundleName)) {
			int version = _localBundleManifest[bundleName];
			if (IsBundleCached(bundleName, version)) {
				
				AssetBundle bundle = loadUncompressedBundle(_localBundleDir + "/" + bundleName + ".unity3d", GetBundleCRC(bundleName));
				LoadBundle(bundle, bundleName, version);
				return true;
			}
		}
		return false;
	}
	
	
	
	
	
	/// <summary>
	/// Downloads one bundle, or uses the disk copy when the manifest version matches.
	/// progressCallback receives byte deltas so a caller can sum progress over many bundles. The
	/// callback receives {url, error, bundle}. After a download the bundle is set only for
	/// load-on-start bundles, while the cached path always opens the file and passes it on.
	/// </summary>
	IEnumerator _WWWDownloadBundle(object[] parm) {
		if (parm != null && parm.Length >= 7) {
			string url = parm[0] as string;
			int version = Convert.ToInt32(parm[1]);
			int size = Convert.ToInt32(parm[2]);
			int crc = Convert.ToInt32(parm[3]);
			Action<object[]> callback = (Action<object[]>)parm[4];
			Action<int> progressCallback = (Action<int>)parm[5];
			int retryCount = Convert.ToInt32(parm[6]);
			string bundleName = Path.GetFileName(url);
			string bundleNameNoExtension = Path.GetFileNameWithoutExtension(url);
			int lastDone = 0;
			int curSize = 0;
			
			#region already cached
			if (IsBundleCached(url, version)) {
				Debug.Log("Bundle is cached: " + bundleName);
				// Opens the cached file even when it will not be recorded in _loadedBundle; the
				// callback receives it either way.
				AssetBundle assetBundle = loadUncompressedBundle(_localBundleDir + "/" + bundleName, (uint)crc);
				
				if (ShouldLoadBundleOnStart(bundleNameNoExtension)) {
					if (!IsBundleLoaded(bundleNameNoExtension)) {
						LoadBundle(assetBundle, bundleNameNoExtension, version);
					}
					
				}
				
				if (progressCallback != null)	progressCallback(size);//[Note] cached bundle size needs to be counted as loaded, so progress bar does not stall
				
				if (callback != null)	callback(new object[] { url, null, assetBundle});
			}
			else {
				#region not cached
				Debug.Log("Bundle NOT cached: Download from " + url);
				using (WWW www = new WWW(url)) {
					#region While the asset bundle is being downloaded
					while (!www.isDone) {
						// Example: size 1000 and progress 0.4 give curSize 400; with lastDone 250
						// the callback gets 150.
						curSize = Mathf.RoundToInt(www.progress * size);
						if (progressCallback != null)	progressCallback(curSize - lastDone);
						lastDone = curSize;
						
						yield return null;
					}
					#endregion
					
					if (www.error == null) {
						//write data to file
						
						
						byte[] decompressed = lzma.decompressBuffer(www.bytes, true, 0);
    		         	Debug.Log("Decompressed size: " + decompressed.Length);
						
						WriteToFile(_localBundleDir  + "/" + bundleName, decompressed);
						// The manifest is updated and saved right after the write, so
						// IsBundleCached finds this version next time.
						_localBundleManifest[bundleNameNoExtension] = version;
						SaveLocalManifest("Nornelia_Bundle_Manifest", _localBundleManifest);
						
						AssetBundle assetBundle = null;
						
						if (ShouldLoadBundleOnStart(bundleNameNoExtension)) {
							
							if (!IsBundleLoaded(bundleNameNoExtension)) {
								assetBundle = createUncompressBundle(decompressed, (uint)crc);
								
								LoadBundle(assetBundle, bundleNameNoExtension, version);
							}
							else {
								assetBundle = GetLoadedBundle(bundleNameNoExtension);
							}
						}
						// Drops the reference and forces a collection to release the decompressed
						// buffer.
						decompressed = null;
						GC.Collect();
						// Reports the remaining bytes so the deltas for this bundle add up to
						// size.
						if (progressCallback != null)																		progressCallback(size - lastDone);
						
						if (callback != null)																				callback(new object[] { www.url, www.error, assetBundle });
						
					}
					else {
						// On error the progress already reported is subtracted, and a new
						// coroutine starts with retryCount+1. After MaxRetryCount the callback
						// gets an error message and no bundle. Example: with MaxRetryCount 3 there
						// is the first attempt plus three retries.
						yield return new WaitForSeconds(Instance.RetryInterval);
						
						if (progressCallback != null)	progressCallback(-lastDone);
						
						if (retryCount < Instance.MaxRetryCount) {
							retryCount++;

							Debug.Log("Retry in [" + retryCount + "] : " + RetryInterval + " : " + url);
							
							yield return new WaitForSeconds(Instance.RetryInterval);
							
							Instance.StartCoroutine("_WWWDownloadBundle", new object[] { url, version, size, crc, callback, progressCallback, retryCount });
						}
						else {
							Debug.LogError("Fail to load bundle from: " + url + "[" + retryCount +"]");
							if (callback != null) callback(new object[] { url, "Fail to load bundle " + bundleNameNoExtension, null});
						}
					}
				} 
				#endregion 
			} 
			#endregion
		}
	}
	
	/// <summary>
	/// Subtracts the reported progress and starts another attempt with the retry count raised by
	/// one, without waiting.
	/// </summary>
	private static void _retyDownload(Action<int> progressCallback, int retryCount, int lastDone, string url, int version, int size, int crc, Action<object[]> callback) {
		if (progressCallback != null)	progressCallback(-lastDone);
		
		retryCount++;
		Debug.Log("Retry in [" + retryCount + "] : " + Instance.RetryInterval + " : " + url);
		
		Instance.StartCoroutine("_WWWDownloadBundle", new object[] { url, version, size, crc, callback, progressCallback, retryCount });
	}
	
	private static AssetBundle loadUncompressedBundle(string path) {
		return AssetBundle.LoadFromFile(path);
	}
	
	/// <summary>
	/// A non-zero crc makes Unity refuse a file whose CRC differs.
	/// </summary>
	private static AssetBundle loadUncompressedBundle(string path, uint crc) {
		return AssetBundle.LoadFromFile(path, crc);
	}
	
	private static AssetBundle createUncompressBundle(byte[] data, uint crc) {
		return AssetBundle.LoadFromMemory(data, crc);
	}
	
	private static AssetBundle createUncompressBundle(byte[] data) {
		//uncompressed decompressed data containing asset bundle into assetbundle object
		return AssetBundle.LoadFromMemory(data);
		
	}
	
	/// <summary>
	/// Write errors are logged and not rethrown.
	/// </summary>
	public static void WriteToFile(string fullpath, byte[] data) {

		try {
			File.WriteAllBytes(fullpath, data);
		}
		
		catch(Exception e) {
			Debug.LogError(e.Message);
		}

	}
}
