using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using PrileTia.Nornelia.Net;
using PrileTia.Nornelia.Net.Chat;
using PrileTia.Nornelia.Net.Photon;
using PrileTia.Nornelia.Net.Util;
using PrileTia.Nornelia.Net.Web;

/// <summary>
/// The start: creates the objects that the start scene held, fills the fields the scene set and starts the loader.
/// On the InGame scene it creates the in-game objects and starts the battle, as that scene did.
/// Server addresses come from the settings GAMESERVER_HOST (default 127.0.0.1), GAMESERVER_PHOTON_PORT (5055),
/// GAMESERVER_WEB_PORT (8080) and GAMESERVER_CHAT_PORT (5222).
/// </summary>
public static class GameStart
{
	public static AppLoader_Static Loader { get; private set; }

	[RuntimeInitializeOnLoadMethod]
	static void Boot()
	{
		GameObject managers = new GameObject("Managers");
		managers.AddComponent<RepoManager>();
		managers.AddComponent<ResourceManager>();
		managers.AddComponent<UIManager>();
		managers.AddComponent<GameManager>();
		managers.AddComponent<APIManager>();
		managers.AddComponent<PlayerManager>();
		managers.AddComponent<AnalyticsManager>();
		new GameObject("FX").AddComponent<FX_CameraFade>();

		string host = Setting("GAMESERVER_HOST", "127.0.0.1");
		GameObject server = new GameObject("Server");
		server.SetActive(false);
		UnityEngine.Object.DontDestroyOnLoad(server);
		ServerTime time = server.AddComponent<ServerTime>();
		WebClientJson web = server.AddComponent<WebClientJson>();
		WebClientJson leaderboard = server.AddComponent<WebClientJson>();
		web.ServerAddress = leaderboard.ServerAddress = new string[] { host + ":" + Setting("GAMESERVER_WEB_PORT", "8080") };
		web.ServerTime = leaderboard.ServerTime = time;
		PhotonClient photon = server.AddComponent<PhotonClient>();
		photon.ServerAddress = new string[] { host };
		photon.ServerPort = int.Parse(Setting("GAMESERVER_PHOTON_PORT", "5055"));
		ChatClient chat = server.AddComponent<ChatClient>();
		chat.ServerAddress = new string[] { host + ":" + Setting("GAMESERVER_CHAT_PORT", "5222") };
		chat.ServerTime = time;
		ServerManager serverManager = server.AddComponent<ServerManager>();
		serverManager.WebClient = web;
		serverManager.LeaderboardClient = leaderboard;
		serverManager.PhotonClient = photon;
		serverManager.ChatClient = chat;
		serverManager.ServerTime = time;
		server.SetActive(true);

		SceneManager.sceneLoaded += OnSceneLoaded;
		GameObject loader = new GameObject("Loader");
		UnityEngine.Object.DontDestroyOnLoad(loader);
		Loader = loader.AddComponent<AppLoader_Static>();
		Loader.StartLoad();
	}

	static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
	{
		if (scene.name != GameManager.Instance.DefaultInGameSceneName)
			return;

		GameObject battle = new GameObject("InGame");
		battle.AddComponent<ClientBattleManager>();
		battle.AddComponent<AIManager>();
		InGameManager inGame = battle.AddComponent<InGameManager>();
		for (int i = 0; i < 2; i++)
			new GameObject("Throne" + i).AddComponent<ThroneMarker>().PlayerIndex = i;
		inGame.Init();
	}

	static string Setting(string name, string fallback)
	{
		string value = Environment.GetEnvironmentVariable(name);
		return string.IsNullOrEmpty(value) ? fallback : value;
	}
}
