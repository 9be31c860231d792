/*
 * Keeps a static registry of data repositories keyed by integer ID and sends lookups to callbacks
 * registered for each repository. Init reads a text resource whose entries each give an ID, a type
 * name, a public static method name and a file path. It calls that method through reflection with
 * the ID and path, and the method can register the repository's delegates through AddCallback. The
 * GetRepoData overloads and the table helpers then forward queries to those delegates.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

public class RepoManager : MonoBehaviour {

	private static RepoManager _instance;
	public static RepoManager Instance { get { return _instance; } }
	
	/// <summary>
	/// Static, so registrations made by the reflected loaders outlive scenes and do not depend on
	/// the singleton existing.
	/// </summary>
	private static Dictionary<int, RepoInfo> _repoDict = new Dictionary<int, RepoInfo>();
	
	/// <summary>
	/// Instance fields, so callers read them through Instance; the values jump from 21 to 29.
	/// </summary>
	public int PageRepoID = 1;
	public int PopuprepoID = 2;
	public int MessageRepoID = 3;
	public int DialogRepoID = 4;
	public int SpeechRepoID = 5;
	public int SpeakerRepoID = 6;
	public int LevelRepoID = 7;
	public int HeroRepoID = 8;
	public int PrefabsRepoID = 9;
	public int PVPRoomRepoID = 10;
	public int PortraitRepoID = 11;
	public int IAPRepoID = 12;
	public int AIRepoID = 13;
	public int ComboRepoID = 14;
	public int PartsRepoID = 15;
	public int ColorRepoID = 16;
	public int AvatarRepoID = 17;
	public int SkinRepoID = 18;
	public int CampaignRepoID = 19;
	public int LanguageRepoID = 20;
	public int HeroUpgradeRepoID = 21;
	public int HeroSkillRepoID = 29;
	public int ResultCodeRepoID = 30;
	public int ResultStringRepoID = 31;
	public int AnnouncementCodeRepoID = 32;
	public int AnnouncementStringRepoID = 33;
	public int BossRepoID = 34;
	public int LogoRepoID = 35;
	public int ProjectileRepoID = 36;
	public int TrapRepoID = 37;
	public int ItemsRepoID = 38;

    public int MsgID_UnlockHeavLvl = 300;
    public int MsgID_UnlockHellLvl = 301;

	private void Awake() {
		// A second copy returns early without becoming the singleton, so the first instance stays
		// in place.
		if (Instance != null)	return;//[Note] comment DontDestroyOnLoad for managers for debugging purpose.
		DontDestroyOnLoad(this);
		_instance = this;
	}
	
	
	public static void Init() {
		// Resources.Load takes the path without an extension; if the resource is missing nothing
		// is registered and no error is raised.
		TextAsset asset = Resources.Load("repo.config") as TextAsset;
		if(asset != null)	_init(asset.text);
		
	}
	
	private static void _init(string fileContents) {
		int repoID = 0;
		// Entries are split on ';' and fields on ','; an entry with a single field, such as
		// whitespace after the last ';', is skipped. Example: '7, SomeType, Load, levels' calls
		// SomeType.Load(7, "levels").
		string[] splitRepo = fileContents.Split(';');
		for (int i=0; i<splitRepo.Length; i++) {
			string[] splitMember= splitRepo[i].Trim().Split(',');
			
			if (splitMember.Length >  1) {
				repoID = System.Convert.ToInt32(splitMember[0].Trim());
				
				// A type name without an assembly is looked up in the calling assembly and
				// mscorlib; the method must be public static and accept (int, string).
				Type classType = System.Type.GetType(splitMember[1].Trim());
				MethodInfo methodInfo = classType.GetMethod(splitMember[2].Trim(), BindingFlags.Public | BindingFlags.Static);
				string filePath = splitMember[3].Trim();
				
				methodInfo.Invoke(null, new object[]{repoID, filePath });
			}
		}

	}
	
	/// <summary>
	/// Registers a repository once; a later call with the same id is ignored and the first
	/// registration is kept. The getter and update delegates default to null.
	/// </summary>
	public static void AddCallback(int id, string path, Action<int, object> loadCallback, Func<int, object, List<DATASET>> getCallback = null, Func<int, List<DATASET>> getAllCallback = null, Action<int, object> updateCallback = null) {
		if (!_repoDict.ContainsKey(id)) {
			RepoInfo repoInfo = new RepoInfo() { ID = id, Path = path, LoadCallback = loadCallback, GetCallback = getCallback, GetAllCallback = getAllCallback, UpdateCallback = updateCallback};
			_repoDict.Add(id, repoInfo);

		}
	}
	
	/// <summary>
	/// Returns a new list in dictionary enumeration order, so callers can change it without
	/// touching the registry.
	/// </summary>
	public static List<RepoInfo> GetRepoInfo() {
		List<RepoInfo> list = new List<RepoInfo>();
		foreach(KeyValuePair<int, RepoInfo> pair in _repoDict) {
			list.Add(pair.Value);
		}
		return list;
	}
	
	public static RepoInfo GetRepoInfoByID(int id) {
		if (_repoDict.ContainsKey(id)) return _repoDict[id];
		return null;
	}
	
	/// <summary>
	/// Forwards to the repository's GetCallback; an unknown repoID gives null.
	/// </summary>
	public static List<DATASET> GetRepoData(int repoID, int id) {
		if (_repoDict.ContainsKey(repoID)) return _repoDict[repoID].GetCallback(repoID, id);
		return null;
	}
	public static List<DATASET> GetRepoData(int repoID) {
		if (_repoDict.ContainsKey(repoID)) return _repoDict[repoID].GetAllCallback(repoID);
		return null;
	}
	/// <summary>
	/// Takes the first dataset from the lookup and the first table its GetTableList returns for
	/// key; a null or empty result at any step gives null.
	/// </summary>
	public static DATATABLE GetRepoDataTable(int repoID, int id, string key = "") {
		DATATABLE infoTable = null;
		List<DATASET> list = GetRepoData(repoID, id);
		if (list != null && list.Count > 0) {
			List<DATATABLE> tableList = list[0].GetTableList(key);
			if (tableList != null && tableList.Count > 0) {
				infoTable = tableList[0];
			}
		}
		return infoTable;
		
	}
	/// <summary>
	/// Same lookup as GetRepoDataTable but returns every table of the first dataset.
	/// </summary>
	public static List<DATATABLE> GetRepoDataTableList(int repoID, int id, string key = "") {
		List<DATASET> list = GetRepoData(repoID, id);
		if (list != null && list.Count > 0) {
			return list[0].GetTableList(key);
		}
		return null;
		
	}

}
