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
		managers.AddComponent<GPGSManager>();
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

		ClientBattleManager.ReplayFolder = System.IO.Path.Combine(Application.persistentDataPath, "Replays");
		SceneManager.sceneLoaded += OnSceneLoaded;
		GameObject loader = new GameObject("Loader");
		UnityEngine.Object.DontDestroyOnLoad(loader);
		loader.AddComponent<AppLoader_Static>().StartLoad();
	}

	static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
	{
		if (scene.name != GameManager.Instance.DefaultInGameSceneName)
			return;

		GameObject battle = new GameObject("InGame");
		battle.AddComponent<ClientBattleManager>().EnableRecording = true;
		battle.AddComponent<AIManager>();
		InGameManager inGame = battle.AddComponent<InGameManager>();
		for (int i = 0; i < 2; i++)
		{
			new GameObject("Throne" + i).AddComponent<ThroneMarker>().PlayerIndex = i;
			for (int lane = 0; lane < 3; lane++)
			{
				ArtifactMarker artifact = new GameObject("Artifact" + i + lane).AddComponent<ArtifactMarker>();
				artifact.PlayerIndex = i;
				artifact.LaneIndex = lane;
			}
		}
		// The health and mana bars of the in-game page.
		inGame.P1Health = Bar(out inGame.P1HealthValue);
		inGame.P2Health = Bar(out inGame.P2HealthValue);
		inGame.P1Mana = Bar(out inGame.P1ManaValue);
		inGame.P2Mana = Bar(out inGame.P2ManaValue);
		// The floating damage text template, seen by the game camera.
		GameObject text = new GameObject("FloatingText");
		text.SetActive(false);
		text.AddComponent<MeshFilter>();
		text.AddComponent<MeshRenderer>();
		FloatingText floating = text.AddComponent<FloatingText>();
		floating.MainCam = floating.GuiCam = new GameObject("Camera").AddComponent<Camera>();
		text.SetActive(true);
		// The hero buttons of the in-game page, one per hero of the selected deck.
		foreach (DATASET hero in UIActionManager.GetSelectedHeroList())
		{
			UIBase item = new GameObject("Hero" + hero.Key).AddComponent<UIBase>();
			item.Init(hero);
			inGame.HeroItems.Add(item);
		}
		inGame.Init();
	}

	static UISlider Bar(out UILabel label)
	{
		GameObject bar = new GameObject("Bar");
		label = bar.AddComponent<UILabel>();
		return bar.AddComponent<UISlider>();
	}

	static string Setting(string name, string fallback)
	{
		string value = Environment.GetEnvironmentVariable(name);
		return string.IsNullOrEmpty(value) ? fallback : value;
	}
}
