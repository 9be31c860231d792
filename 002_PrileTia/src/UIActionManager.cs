using System;
using System.Collections.Generic;
using System.IO;

using UnityEngine;

using PrileTia;
using PrileTia.Nornelia;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.BattleLogic;
using PrileTia.Nornelia.Net;

public static class UIActionManager
{
	public static DATASET GetMatchResultData(Action<DATASET> defferedCallback)
	{
		return ClientBattleManager.Instance.GetMatchResultData();
	}

	public static List<DATASET> GetHeroLineupByIndex(int index, Action<DATASET> defferedCallback)
	{
		return ClientBattleManager.Instance.GetHeroLineup(index);
	}

	public static List<DATASET> GetComboLineup(int index, Action<DATASET> defferedCallback)
	{
		return ClientBattleManager.Instance.GetComboLineup(index);
	}

	public static DATASET GetPlayerInMatchByIndex(int index, Action<DATASET> defferedCallback)
    {
		return ClientBattleManager.Instance.GetPlayerDataset(index);
    }

    public static void SetPlayerInfo(int index, object data, Action<DATASET> defferedCallback)
    {
		GameManager.SetPlayerInfo(index, (DATASET) data);
    }

    public static DATASET GetPlayerInfo(int index, Action<DATASET> defferedCallback)
	{
		return GameManager.GetPlayerInfo(index);
    }


	#region Replay Files
	public static void SetReplayFile(object data, Action<DATASET> defferedCallback)
	{
		if (data is DATASET)
		{
			ClientBattleManager.ReplayFileName = (data as DATASET)["filename"] as string;
		}
	}

	public static void ReplayMatch(object data, Action<DATASET> defferedCallback)
	{
		Replay replay = Replay.ReadTextReplay(ClientBattleManager.ReplayFolder + Path.DirectorySeparatorChar + (data as DATASET)["filename"]);

		GameManager.SetSelectedDeck(replay.ReplayPlayers[0].Deck);
		GameManager.SetOpponentDeck(replay.ReplayPlayers[1].Deck);

		DATASET playerInfo = new DATASET();
		playerInfo.Add("nickname", replay.ReplayPlayers[0].NickName);
		playerInfo.Add("avatarid", replay.ReplayPlayers[0].AvatarId);
		playerInfo.Add("sprite", replay.ReplayPlayers[0].AvatarSprite);
		GameManager.SetPlayerInfo(0, playerInfo);
		GameManager.ResetOpponentInfo();

		// Set Opponent Info
		DATASET opponentInfo = new DATASET();
		opponentInfo.Add("UID", replay.ReplayPlayers[1].UID);
		opponentInfo.Add("nickname", replay.ReplayPlayers[1].NickName);
		opponentInfo.Add("battletag", replay.ReplayPlayers[1].BattleTag);
		opponentInfo.Add("avatarid", replay.ReplayPlayers[1].AvatarId);
		opponentInfo.Add("sprite", replay.ReplayPlayers[1].AvatarSprite);
		if (replay.IsSinglePlayer)
		{
			opponentInfo.Add("path", replay.ReplayPlayers[1].Extra["path"]);
			opponentInfo.Add("bundle", replay.ReplayPlayers[1].Extra["bundle"]);
		}
		
		// Default to Heaven
		GAMEFACTION opponentFaction = GAMEFACTION.HEAVEN;
		List<DATASET> opponentAvatars = RepoManager.GetRepoData(RepoManager.Instance.AvatarRepoID, replay.ReplayPlayers[1].AvatarId);
		if (opponentAvatars != null && opponentAvatars.Count > 0)
		{
			if (opponentAvatars[0].ContainsKey("faction"))
			{
				opponentFaction = (GAMEFACTION) Convert.ToInt32(opponentAvatars[0]["faction"]);
			}
		}
		UISetFlag.SetFlag(GameManager.Instance.BattleOpponentFactionFlagID, (opponentFaction == GAMEFACTION.HEAVEN), "Opponent Faction");

		GAMEFACTION playerFaction = opponentFaction;
		List<DATASET> playerAvatars = RepoManager.GetRepoData(RepoManager.Instance.AvatarRepoID, replay.ReplayPlayers[0].AvatarId);
		if (playerAvatars != null && playerAvatars.Count > 0)
		{
			if (playerAvatars[0].ContainsKey("faction"))
			{
				playerFaction = (GAMEFACTION)Convert.ToInt32(playerAvatars[0]["faction"]);
			}
		}
		UISetFlag.SetFlag(GameManager.PlayerFactionFlagID, (playerFaction == GAMEFACTION.HEAVEN), "Opponent Index");

		GameManager.SetOpponentInfo(opponentInfo);
		GameManager.SetPlayerInfo(1, opponentInfo);

		GameManager.InitHeroSpawnInfo(replay.ReplayPlayers[0].PlayerIndex);

		if (replay.IsSinglePlayer)
		{
			GameManager.SetGameType((GAMETYPE) replay.SinglePlayerGameType);
		}
		else
		{
			GameManager.SetGameType(GAMETYPE.PVP);
		}
		GameManager.SetSelectedStage(replay.MapId);

		ClientBattleManager.IsRecordingReplay = false;
		ClientBattleManager.IsReplayingMatch = true;
		ClientBattleManager.ReplayData = replay;

		UIActionManager.LoadSceneAsync(GameManager.Instance.DefaultInGameSceneName, GameManager.Instance.SpectatorInGamePageID);
	}

	public static void GetReplayFiles(Action<DATASET> defferedCallback)
	{
		if (Directory.Exists(ClientBattleManager.ReplayFolder))
		{
			string[] replayList = Directory.GetFiles(ClientBattleManager.ReplayFolder);

			List<DATASET> replayListTable = new List<DATASET>();
			foreach (string path in replayList)
			{
				DATASET replayRow = new DATASET();
				replayRow.Add("filename", Path.GetFileName(path));

				replayListTable.Add(replayRow);
			}

			DATASET returnVal = new DATASET();
			returnVal.Add("replaydata", replayListTable);
			defferedCallback(returnVal);
		}
	}

	public static void SetReplayRecording()
	{
		ClientBattleManager.IsRecordingReplay = true;
	}

	#endregion

	public static void UnloadUnusedAssets()
	{
		Resources.UnloadUnusedAssets();
	}

    public static void OpenRateUsLink()
    {
        if (!string.IsNullOrEmpty(ConfigManager.ANDROID_RATE_US_URL[ConfigManager.GetServerID(ConfigManager.ANDROID_RATE_US_URL.Length - 1)]))
        {
            Application.OpenURL(ConfigManager.ANDROID_RATE_US_URL[ConfigManager.GetServerID(ConfigManager.ANDROID_RATE_US_URL.Length - 1)]);
        }
    }

    public static void OpenUpdateLink()
    {
		if (!string.IsNullOrEmpty(ConfigManager.UPDATE_URL[ConfigManager.GetServerID(ConfigManager.UPDATE_URL.Length - 1)]))
		{
			Application.OpenURL(ConfigManager.UPDATE_URL[ConfigManager.GetServerID(ConfigManager.UPDATE_URL.Length - 1)]);
		}
    }


    public static void OpenSurveylink()
    {
        if (!string.IsNullOrEmpty(ConfigManager.SURVEY_URL))
        {
			Application.OpenURL(ConfigManager.SURVEY_URL);
        }
        Debug.Log("OpenSurveylink");


    }

    public static void OpenSupportWebsite()
    {
        if (!string.IsNullOrEmpty(ConfigManager.SUPPORT_URL))
        {
            Application.OpenURL(ConfigManager.SUPPORT_URL);
        }
        Debug.Log("OpenSupportWebsite");
    }

    public static string GetVersionLabel()
    {
        return ConfigManager.GetVersionLabel();
    }

	public static bool IsEditor()
	{
#if UNITY_EDITOR
		return true;
#else
		return false;
#endif
	}

	public static bool IsRelease()
	{
		return ConfigManager.IS_RELEASE;
	}

	public static bool LoggerEnabled()
	{
#if ENABLE_LOGGER
        return true;
#else
		return false;
#endif
	}

	public static bool IsMobilePlatform()
    {
#if UNITY_EDITOR
		return false;
#endif
		return Helper.IsMobile;
	}

	public static bool IsAndroid()
	{
#if UNITY_EDITOR
		return false;
#endif
		return Helper.IsAndroid;
	}

	public static bool IsIOS()
	{
#if UNITY_EDITOR
		return false;
#endif
		return Helper.IsIOS;
	}

	public static void PauseToggle()
	{
		GameManager.Pause(!GameManager.IsPaused);
	}

	public static void Pause()
	{
		GameManager.Pause(true);
	}

	public static void UnPause()
	{
		GameManager.Pause(false);
	}

    public static void SaveGame()
    {

    }

    public static void LoadGame()
    {

    }

    public static void CloseApp()
    {
		Application.Quit();
    }

    public static DATASET IsConnectedToLobby()
    {
		return new DATASET()
        {
            { "comparebool" , ServerManager.Instance.IsInLobby }
		};
    }

	public static void JoinChatRoom(string roomName, Action<DATASET> defferedCallback)
	{
		APIManager.JoinChatRoom(roomName, defferedCallback);
	}

    public static DATASET CheckFlag(int flagID)
    {
        bool temp = UISetFlag.CheckFlag(flagID);

        return new DATASET()
        {
            { "comparebool", temp }
        };
    }

    public static List<DATASET> GetRepoData(int repoID, int id)
    {
        return RepoManager.GetRepoData(repoID, id);
    }

    public static List<DATASET> GetRepoDataAll(int repoID)
    {
        return RepoManager.GetRepoData(repoID);
    }

    public static void ClearPageHistory()
    {
        UIManager.ClearPageHistory();
    }

	public static DATASET IsLoading()
    {
        DATASET returnVal = new DATASET();
        returnVal["comparebool"] = UIManager.IsLoading;
		returnVal["message"] = UIManager.LoadingMessage;
		returnVal["miniloading"] = UIManager.IsMiniLoadingScreen;

		return returnVal;
    }

    public static void LoadSceneAsync(string sceneName, int defaultPageId)
    {
        UIManager.LoadSceneAsync(sceneName, defaultPageId);
    }
	
	public static void PopupIsVisible(int id, object parm, Action<DATASET> defferedCallback)
	{
		bool isvisible = UIPopup.PopupIsVisible(id);

		DATASET temp = new DATASET();
		temp.Add("comparebool", isvisible);
		if (defferedCallback != null)
			defferedCallback(temp);
	}

	public static void ShowPopup(int id, object parm, Action<DATASET> defferedCallback = null)
    {
		UIManager.ShowPopup(id, parm, defferedCallback);
    }

    public static void ShowPopupWithMessage(int id, int messageid, bool skipReplaceChar, object parm, Action<DATASET> defferedCallback)
    {
        if (messageid > 0)
        {
            DATASET temp = null;
            if (parm != null && parm is DATASET && !skipReplaceChar)
            {
                // Message might contain replaceable character so we inject it with data
                temp = (DATASET)parm;
            }
            else
            {
                temp = new DATASET();
            }

            if (temp != null)
            {
                temp["message"] = LanguageManager.GetString(messageid, temp);

                // Override the parameter and pass it to popup
                parm = temp;
            }
        }

        UIManager.ShowPopup(id, parm, defferedCallback);
    }

    public static void ShowConfirmationPopup(int id, int messageid, object parm, Action<DATASET> confirmCallback)
    {
        if (messageid > 0)
        {
            DATASET temp = null;
            if (parm != null && parm is DATASET)
            {
                temp = (DATASET)parm;
            }
            else
            {
                temp = new DATASET();
            }

            if (temp != null)
            {
                temp["message"] = LanguageManager.GetString(messageid);

                // Override the parameter and pass it to popup
                parm = temp;
            }
        }

        UIManager.ShowPopup(id, parm, null, confirmCallback);
    }

	public static void ShowPage(int id, object parm, Action<DATASET> defferedCallback)
    {
        UIManager.ShowPage(id, 0, parm, true, defferedCallback);
    }

    public static void ShowPageWithIndex(int id, int index, object parm, Action<DATASET> defferedCallback)
    {
        UIManager.ShowPage(id, index, parm, true, defferedCallback);
    }

    public static void ShowPreviousPage(Action<DATASET> defferedCallback)
    {
        if (UIPage.CurrentPage != null)
            UIPage.CurrentPage.GoBack(defferedCallback);
        else
            UIManager.ShowPreviousPage(defferedCallback);
    }

	public static void ActivateAI()
	{
		AIManager.Instance.Activate();
	}

	public static void DeactivateAI()
	{
		AIManager.Instance.Deactivate();
	}

	public static void ResetAI()
	{
		AIManager.Instance.Reset();
	}

	public static bool HasWifi()
	{
		return Helper.HasWiFi;
	}

	public static bool HasInternet()
	{
		return Helper.HasInternet;
	}

    public static void SendCustomMessage(object parm, Action<DATASET> defferedCallback)
    {
        // parm should be a different Dataset input in case we need to extract specific values from it
        DATASET temp = new DATASET();
        if (parm != null && parm is DATASET)
        {
            temp = (DATASET)parm;
        }

        APIManager.SendCustomMessage(temp, defferedCallback);
    }

	#region Social Function

	public static void LoginToChatServer(Action<DATASET> defferedCallback)
	{
        APIManager.ConnectToChatServer(
            new DATASET()
            {
                { "callback", defferedCallback }
            }
        );
	}

    public static DATASET GetPVPRoomInfo(object parm)
	{
		if (parm != null && parm is DATASET)
		{
            DATASET temp = (DATASET)parm;

			Debug.Log("Get PVP Room INFO: " + temp.Key);
			List<DATASET> stages = RepoManager.GetRepoData(RepoManager.Instance.PVPRoomRepoID, temp.Key);
			if (stages != null && stages.Count > 0)
			{
				return stages[0];
			}
		}

		return new DATASET();
	}

	public static void GetPVPRoomOpenInfo(object parm, Action<DATASET> defferedCallback)
	{
        bool forcedRefresh = false;

		if (parm != null && parm is DATASET)
		{
            DATASET temp = (DATASET)parm;

            forcedRefresh = temp.ContainsKey("forceRefresh") ? true : false;

			if (!forcedRefresh && GameManager.HavePVPRoomEntry(temp.Key))
			{
                DATASET input = new DATASET();
				foreach (KeyValuePair<string, object> obj in temp)
				{
                    input.Add(obj.Key, obj.Value);
				}
                input["callback"] = defferedCallback;

                APIManager.ProcessPVPRoomInfo(input);
				return;
			}
			
		}

        ForceGetPVPRoomOpenInfo(parm, defferedCallback);
	}

    public static void ForceGetPVPRoomOpenInfo(object parm, Action<DATASET> defferedCallback)
    {
		if (parm != null && parm is DATASET)
		{
            DATASET temp = (DATASET)parm;

            DATASET input = new DATASET();
            foreach (KeyValuePair<string, object> obj in temp)
            {
                input.Add(obj.Key, obj.Value);
            }
            input["callback"] = defferedCallback;

			APIManager.GetPvpRoomsData(input);
		}
    }

	public static void GetAllServerPVPRoomsInfo(Action<DATASET> defferedCallback)
	{
        if (GameManager.HavePVPRoomEntryCache())
		{
            DATASET temp = new DATASET();
            temp["callback"] = defferedCallback;
			APIManager.ProcessPVPRoomInfoList(temp);
            return;
		}

        ForceGetAllServerPVPRoomsInfo(defferedCallback);
	}

    public static void ForceGetAllServerPVPRoomsInfo(Action<DATASET> defferedCallback)
    {
		DATASET temp = new DATASET();
		temp["callback"] = defferedCallback;

		APIManager.GetAllServerPvpRoomsData(temp);
    }

	public static void GetDonationInfo(object parm, Action<DATASET> defferedCallback)
	{
        APIManager.GetDonationRewardList(new DATASET()
        {
            { "callback", defferedCallback }
        });
	}

    public static void CheckCanDonate(object parm, Action<DATASET> defferedCallback)
	{
		DATASET returnVal = new DATASET();
		returnVal.Add("comparebool", APIManager.CanDonate);

		defferedCallback(returnVal);
	}

	public static void CheckHasActiveDonation(object parm, Action<DATASET> defferedCallback)
	{
        DATASET returnVal = new DATASET();
		returnVal.Add("comparebool", (APIManager.StoredActiveDonation != null));

		defferedCallback(returnVal);
	}

	public static void GetDonationLeaderboard(object parm, Action<DATASET> defferedCallback)
	{
		DATASET input = new DATASET();
		input["callback"] = defferedCallback;

        APIManager.GetDonationSummary((int) APIManager.LastActiveDonationId, input);
	}

	public static void SendDonation(object parm, Action<DATASET> defferedCallback)
	{
		if (parm != null && parm is DATASET)
		{
			DATASET temp = (DATASET)parm;

			List<string> input = new List<string>();
          	if (temp.ContainsKey("input") && temp["input"] is List<string>)
          	{
                input = (List<string>) temp["input"];
			}

			DATASET returnVal = new DATASET();
			returnVal.Add("comparebool", false);

			if (input.Count < 1)
			{
				returnVal.Add("message", LanguageManager.GetString(124));
				defferedCallback(returnVal);
				return;
			}

			if (string.IsNullOrEmpty(input[0]))
			{
				returnVal.Add("message", LanguageManager.GetString(125));
				defferedCallback(returnVal);
				return;
			}

			int donateAmount;
			if (!int.TryParse(input[0], out donateAmount))
			{
				returnVal.Add("message", LanguageManager.GetString(125));
				defferedCallback(returnVal);
				return;
			}
            DonationReward donation = APIManager.StoredActiveDonation;

			if (donateAmount < 1)
			{
				string minDonation = (donation.Currency == CurrencyType.GEMS) ?
					LanguageManager.GetString(111) : LanguageManager.GetString(110);
				List<string> replaceParam = new List<string>();
				replaceParam.Add(minDonation);

				returnVal.Add("message", LanguageManager.GetString(127, '#', replaceParam));
				defferedCallback(returnVal);
				return;
			}

			if ((donation.Currency == CurrencyType.GEMS && donateAmount > ServerManager.Instance.PlayerInfo.Gem)
			    || (donation.Currency == CurrencyType.GOLD && donateAmount > ServerManager.Instance.PlayerInfo.Gold))
			{
                returnVal.Add("message", LanguageManager.GetString(126));
                defferedCallback(returnVal);
                return;
			}
            
            APIManager.SendDonation(donateAmount, (int)APIManager.StoredActiveDonation.Id, defferedCallback);
		}
	}

	#endregion

	/**
	 * Stage / PVPRoom
	 * 
	 */

	public static DATASET CompletedStage(object parm)
	{
		bool result = true;
		string errMsg = string.Empty;
		int stageId = GameManager.GetSelectedStageID();

		result = PlayerManager.CompletedStage(stageId);

		return new DATASET()
		{
			{ "comparebool", result },
			{ "message", errMsg }
		};
	}

	public static DATASET GetSelectedStageID(object parm)
	{
		return new DATASET()
		{
			{ "stageid", GameManager.GetSelectedStageID() }
		};
	}

	public static DATASET CanChallengeStage(object parm)
	{
		bool result = false;
		string errMsg = string.Empty;

		if (parm != null && parm is DATASET)
		{
            DATASET temp = (DATASET)parm;

            int stageId = temp.Key;
			result = _canChallengeStage(stageId, GameManager.GameType, ref errMsg);
		}

		return new DATASET()
		{
			{ "comparebool", result },
			{ "message", errMsg }
		};
	}
	
	public static DATASET CanChallengePVP(object parm)
	{
		bool result = false;
		string errMsg = string.Empty;

		if (parm != null && parm is DATASET)
		{
            DATASET temp = (DATASET)parm;

            int stageId = temp.Key;
			result = _canChallengeStage(stageId, GAMETYPE.PVP, ref errMsg);
		}

		return new DATASET()
		{
			{ "comparebool", result },
			{ "message", errMsg }
		};
	}

    private static bool _canChallengeStage(int stageId, GAMETYPE gameType, ref string msg)
	{
		Debug.Log("_canChallengeStage: " + stageId);

		DATATABLE table = null;

		switch (gameType)
		{
			case GAMETYPE.LOCAL:
				break;
			case GAMETYPE.PVP:
            case GAMETYPE.BOSS:
				Debug.Log("PVP");

                int goldCost = 0;
                int gemCost = 0;
				int minLevelLimit = 0;
				int maxLevelLimit = int.MaxValue;
				table = RepoManager.GetRepoDataTable(RepoManager.Instance.PVPRoomRepoID, stageId);
				if (table != null)
				{
					if (table.ContainsKey("cost_gold")) goldCost = Convert.ToInt32(table["cost_gold"]);
					if (table.ContainsKey("cost_gems")) gemCost = Convert.ToInt32(table["cost_gems"]);
					if (table.ContainsKey("min_level")) minLevelLimit = Convert.ToInt32(table["min_level"]);
					if (table.ContainsKey("max_level")) maxLevelLimit = Convert.ToInt32(table["max_level"]);
				}

				HistoryRecord rec = GameClientMgr.GetMyHistoryRecord();
				int myLevel = 0;
				switch (PlayerManager.Faction)
				{
					case GAMEFACTION.HEAVEN: myLevel = rec.HeavenLevel; break;
					case GAMEFACTION.HELL: myLevel = rec.HellLevel; break;
				}

				if (myLevel < minLevelLimit)
				{
					List<string> replaceParam = new List<string>();
					replaceParam.Add(minLevelLimit.ToString());

					msg = LanguageManager.GetString(409, '#', replaceParam);
					return false;
				}

				if (myLevel > maxLevelLimit)
				{
					List<string> replaceParam = new List<string>();
					replaceParam.Add(maxLevelLimit.ToString());

					msg = LanguageManager.GetString(410, '#', replaceParam);
					return false;
				}

                PlayerInfo myPInfo = GameClientMgr.GetMyPlayerInfo();
				if (myPInfo.Gold < goldCost)
				{
					List<string> replaceParam = new List<string>();
					replaceParam.Add(goldCost.ToString());

					msg = LanguageManager.GetString(411, '#', replaceParam);
					return false;
				}

				if (myPInfo.Gem < gemCost)
				{
					List<string> replaceParam = new List<string>();
					replaceParam.Add(gemCost.ToString());

					msg = LanguageManager.GetString(412, '#', replaceParam);
					return false;
				}

				break;
			case GAMETYPE.FPVP:
				break;
		}

		return true;
	}

	public static DATASET CanJoinGame(object parm)
	{
        bool result = true;
		string errMsg = string.Empty;

		int stageId = GameManager.GetSelectedStageID();
		Deck selectedDeck = GameManager.GetSelectedDeck();
		if (selectedDeck == null || selectedDeck.SelectedHeroes.Count <= 0)
		{
			errMsg = LanguageManager.GetString(406);
			result = false;
		}
		else
		{
            // Check to make sure this deck is valid to use on void
			bool invalidDeck = true;
			for (int i = 0; i < selectedDeck.SelectedHeroes.Count; i++)
			{
				List<DATASET> data = RepoManager.GetRepoData(RepoManager.Instance.HeroRepoID, selectedDeck.SelectedHeroes[i]);
				if (data != null && data.Count > 0)
				{
					if (!data[0].ContainsKey("nothronedamage"))
					{
						// Hero can destroy thrones, deck is valid
						invalidDeck = false;
						break;
					}
				}
			}

			if (invalidDeck)
			{
				errMsg = LanguageManager.GetString(442);
				result = false;
			}
		}

		// Check gold and gems requirements
		if (result)
		{
			result = _canChallengeStage(stageId, GameManager.GameType, ref errMsg);
		}

        return new DATASET()
        {
            { "comparebool", result },
            { "message", errMsg }
        };
	}

    public static void JoinGame(Action<DATASET> defferedCallback)
    {
        Deck selectedDeck = GameManager.GetSelectedDeck();

        selectedDeck.SelectedCombos = GameDataRepo.FindCombos(selectedDeck.SelectedHeroes);
        selectedDeck.SelectedSkins = PlayerManager.GetHeroSkinListById(selectedDeck.SelectedHeroes);

        GameManager.SetSelectedDeck(selectedDeck);

		switch (GameManager.GameType)
		{
			case GAMETYPE.LOCAL:
				SetupForLocalMatch(selectedDeck, RepoManager.Instance.LevelRepoID, defferedCallback);
				break;
			case GAMETYPE.PVP:
            case GAMETYPE.BOSS:
				GameManager.FindMatch(defferedCallback);
				break;
			case GAMETYPE.FPVP:
				GameManager.FindFriendMatch(defferedCallback);
				break;
		}
    }

	public static void SetupForLocalMatch(Deck deck, int repoId, Action<DATASET> deferredCallback)
	{
		ClientBattleManager.SetPveDeck(deck);

		List<DATASET> deckData = RepoManager.GetRepoData(repoId, GameManager.GetSelectedStageID());
		string path = string.Empty;
		string bundle = string.Empty;
		string bossName = string.Empty;
		if (deckData.Count > 0)
		{
			if (deckData[0].ContainsKey("bossname"))
			{
                bossName = LanguageManager.ExtractFromLanguage(deckData[0].GetTableList("bossname"));
			}

			if (deckData[0].ContainsKey("enemies"))
            {
                Deck aiDeck = new Deck();
                List<DATATABLE> enemies = deckData[0].GetTableList("enemies");
				if (enemies != null)
				{
					for (int i = 0; i < enemies.Count; i++)
                    {
						aiDeck.SelectedHeroes.Add(Convert.ToInt32(enemies[i].Key));
						aiDeck.SelectedSkins.Add(0);
                    }
				}
                aiDeck.SelectedCombos = GameDataRepo.FindCombos(aiDeck.SelectedHeroes);

                GameManager.SetOpponentDeck(aiDeck);
            }
			if (deckData[0].ContainsKey("avatar"))
			{
				List<DATATABLE> resource = deckData[0].GetTableList("avatar");
				if (resource != null && resource.Count > 0)
				{
					if (resource[0].ContainsKey("path"))
					{
						path = resource[0]["path"];
					}
					if (resource[0].ContainsKey("bundle"))
					{
						bundle = resource[0]["bundle"];
					}
				}
			}
		}
		GameManager.AcceptLocalMatch(GameManager.GetSelectedStageID(), path, bundle, bossName);

		DATASET returnVal = new DATASET();
		returnVal.Add("comparebool", true);
		if (deferredCallback != null)
			deferredCallback(returnVal);
	}

	#region Match
	public static void SetOpponentInfo(object parm)
	{
		if (parm != null && parm is DATASET)
		{
            DATASET tempData = (DATASET)parm;

			DATASET temp = new DATASET();
			if (tempData.ContainsKey("UID"))
				temp.Add("UID", tempData["UID"].ToString());
			if (tempData.ContainsKey("sprite"))
				temp.Add("sprite", tempData["sprite"].ToString());
			if (tempData.ContainsKey("nickname"))
				temp.Add("nickname", tempData["nickname"].ToString());
			if (tempData.ContainsKey("battletag"))
				temp.Add("battletag", tempData["battletag"].ToString());
			if (tempData.ContainsKey("avatarid"))
				temp.Add("avatarid", tempData["avatarid"].ToString());

			GameManager.SetOpponentInfo(temp);
		}
	}

	public static bool HaveOpponentInfo()
	{
		DATASET opponent = GameManager.GetOpponentInfo();
		if (opponent != null && opponent.ContainsKey("UID"))
		{
			if (Convert.ToInt64(opponent["UID"]) != 0)
				return true;
		}
		return false;
	}

	public static void AcceptMatch()
	{
		GameManager.AcceptMatch();
	}

	public static void RejectMatch()
	{
		GameManager.RejectMatch();
	}
	#endregion

    #region Avatar
    public static void SetFactionAsHeaven()
    {
        PlayerManager.SetFaction(GAMEFACTION.HEAVEN);
    }

    public static void SetFactionAsHell()
    {
        PlayerManager.SetFaction(GAMEFACTION.HELL);
    }

    public static void SetAvatar(int id)
    {
        PlayerManager.SetAvatar(id);
    }

    public static void ConfirmAvatar()
    {
        PlayerManager.ConfirmAvatar();
    }

    public static void SwitchFaction()
    {
        switch (PlayerManager.Faction)
        {
            case GAMEFACTION.HEAVEN: SetFactionAsHell(); break;
            case GAMEFACTION.HELL: SetFactionAsHeaven(); break;
        }
    }
    #endregion

    #region Deck function
	public static List<DATASET> GetSavedDeck()
    {
        return APIManager.GetSavedDeck();
    }

	public static List<DATASET> LoadDeck(object parm)
	{
		if (parm != null && parm is DATASET)
		{
            DATASET temp = (DATASET)parm;
            if (temp.ContainsKey("name"))
            {
                string deckName = (string)temp["name"];
                return APIManager.GetSavedDeckByName(deckName);
            }
		}
        return null;
	}

    public static void SaveDeck(object parm, Action<DATASET> defferedCallback)
    {
		if (parm != null && parm is DATASET)
		{
			DATASET temp = (DATASET)parm;

			List<string> input = new List<string>();
			if (temp.ContainsKey("input") && temp["input"] is List<string>)
			{
				input = (List<string>)temp["input"];
			}

            DATASET returnVal = new DATASET();
            returnVal.Add("comparebool", false);

			if (input.Count < 1)
			{
				returnVal["message"] = LanguageManager.GetString(124);
				defferedCallback(returnVal);
				return;
			}

			if (string.IsNullOrEmpty(input[0]))
			{
				returnVal["message"] = LanguageManager.GetString(128);
				defferedCallback(returnVal);
				return;
			}

			if (input[0].Length < ConfigManager.MinUsernameLength)
			{
				List<string> replaceParam = new List<string>();
				replaceParam.Add(ConfigManager.MinUsernameLength.ToString());

				returnVal["message"] = LanguageManager.GetString(129, '#', replaceParam);
                defferedCallback(returnVal);
                return;
			}

			Deck deck = GameManager.GetSelectedDeck();
			if (deck.SelectedHeroes.Count <= 0)
			{
				returnVal["message"] = LanguageManager.GetString(130);
				defferedCallback(returnVal);
				return;
			}

			APIManager.SaveDeck(input[0], deck, defferedCallback);
		}
    }

	public static void OverwriteDeck(object parm, Action<DATASET> defferedCallback)
	{
		if (parm != null && parm is DATASET)
		{
            DATASET temp = (DATASET)parm;
			if (temp.ContainsKey("name"))
			{
				string deckName = (string)temp["name"];
				Deck deck = GameManager.GetSelectedDeck();
				APIManager.SaveDeck(deckName, deck, defferedCallback);
				return;
			}
		}

		DATASET returnVal = new DATASET();
		returnVal.Add("comparebool", false);
        defferedCallback(returnVal);
	}

	public static void RemoveDeck(object parm, Action<DATASET> defferedCallback)
    {
		if (parm != null && parm is DATASET)
		{
            DATASET temp = (DATASET)parm;
			if (temp.ContainsKey("name"))
			{
                string deckName = (string)temp["name"];
                APIManager.RemoveDeck(deckName, defferedCallback);
                return;
			}
		}

		DATASET returnVal = new DATASET();
		returnVal.Add("comparebool", false);
        defferedCallback(returnVal);
	}

    #endregion

    #region Currencies and Items functions

	public static DATASET SetHeroSkin(object parm)
	{
		DATASET returnVal = new DATASET();
		returnVal.Add("comparebool", false);

		if (parm != null && parm is DATASET)
		{
            DATASET temp = (DATASET)parm;
			if (temp.ContainsKey("type"))
			{
				ITEM_TYPE type = (ITEM_TYPE)Convert.ToInt32(temp["type"]);
				switch (type)
				{
					case ITEM_TYPE.SKIN:
						if (temp.ContainsKey("heroid"))
						{
							int heroId = Convert.ToInt32(temp["heroid"]);
                            PlayerManager.SetHeroSkin(heroId, temp.Key);
							returnVal["comparebool"] = true;
						}
						break;
					case ITEM_TYPE.HERO:
                        PlayerManager.SetHeroSkin(temp.Key, 0);
                        returnVal["comparebool"] = true;
                        break;
				}
			}
		}

		return returnVal;
	}

	public static DATASET GetHeroSelectedSkin(object parm)
	{
		if (parm != null && parm is DATASET)
		{
            DATASET temp = (DATASET)parm;
			int skinId = PlayerManager.GetHeroSkinId(temp.Key);
			if (skinId <= 0)
				return temp;

			List<DATASET> temp2 = RepoManager.GetRepoData(RepoManager.Instance.SkinRepoID, skinId);
			if (temp2.Count > 0)
				return temp2[0];

			return temp;
		}
		return null;
	}

	public static void SetAIDeck(object parm)
	{
        if (parm != null && parm is DATASET)
        {
			DATASET temp = (DATASET)parm;
			Deck opponentDeck = new Deck();
			string[] fields = new string[] { "hero1", "hero2", "hero3", "hero4", "hero5", "hero6", "hero7", "hero8" };
			for (int i = 0; i < fields.Length; i++)
            {
				if (temp.ContainsKey(fields[i]))
				{
					opponentDeck.SelectedHeroes.Add(Convert.ToInt32(temp[fields[i]]));
				}
            }
			opponentDeck.SelectedCombos = GameDataRepo.FindCombos(opponentDeck.SelectedHeroes);

			GameManager.SetOpponentDeck(opponentDeck);
		}
    }

	public static void SetSelectedDeck(object parm)
	{
		if (parm != null && parm is List<DATASET>)
        {
			Deck deck = new Deck();
			List<DATASET> heroes = (List<DATASET>)parm;
			for (int i = 0; i < heroes.Count; i++)
			{
				deck.SelectedHeroes.Add(heroes[i].Key);
			}

            GameManager.SetSelectedDeck(deck);
		}
	}

	public static void ClearSelectedDeck()
	{
		GameManager.SetSelectedDeck(null);
	}

	public static void SetSelectedMapIndex(object parm)
    {
        if (parm != null && parm is DATASET)
        {
            DATASET temp = (DATASET)parm;
            GameManager.SetLastSelectedMapIndex(temp.Key);
		}
    }

	public static DATASET SetSelectedStage(object parm)
	{
		DATASET returnVal = new DATASET();
		if (parm != null && parm is DATASET)
		{
			DATASET temp = (DATASET)parm;
            GameManager.SetSelectedStage(temp.Key);
			Debug.Log("Stage Selected " + temp.Key);

			int repoId = RepoManager.Instance.LevelRepoID;
			switch (GameManager.GameType)
			{
				case GAMETYPE.PVP:
                case GAMETYPE.BOSS:
					repoId = RepoManager.Instance.PVPRoomRepoID;
					break;
			}

            List<DATASET> stages = RepoManager.GetRepoData(repoId, GameManager.GetSelectedStageID());
            if (stages != null && stages.Count > 0)
            {
                returnVal = stages[0];
            }
		}

		return returnVal;
	}

    public static void FireNewStageEvent(int eventId)
    {
        int completedStage = PlayerManager.GetNumCompletedStage(PlayerManager.Faction);
		int nextStageId = GameManager.GetStageIDByIndex(completedStage, PlayerManager.Faction);
        if (nextStageId >= 0)
        {
			UIRaiseEventByUID.RaiseEventByUID(eventId, nextStageId);
        }
    }

	public static void SetGameAsLocal()
	{
		GameManager.SetGameType(GAMETYPE.LOCAL);
	}

	public static void SetGameAsPVP()
	{
		GameManager.SetGameType(GAMETYPE.PVP);
	}

	public static void SetGameAsFPVP()
	{
		GameManager.SetGameType(GAMETYPE.FPVP);
	}

    public static void SetGameAsBossFight()
    {
        GameManager.SetGameType(GAMETYPE.BOSS);
    }

	public static int GetGameType()
	{
		return (int)GameManager.GameType;
	}

	public static void ResetGameType()
	{
		GameManager.SetGameType(GAMETYPE.NONE);
		GameManager.SetSelectedStage(0);
	}

	public static void ExitBattle()
	{
		GameManager.SetSelectedDeck(null);
		GameManager.SetSelectedStage(0);
	}

    public static DATASET GameTypeIsLocal()
    {
		return new DATASET()
		{
            { "comparebool" , GameManager.IsGameTypeLocal()}
		};
    }

	public static DATASET GameTypeIsBoss()
	{
		return new DATASET()
		{
			{ "comparebool" , (GameManager.GameType == GAMETYPE.BOSS)}
		};
	}
    #endregion

    #region Game function
    public static void ResetGame(Action<DATASET> defferedCallback)
    {
        Debug.Log("Reset game");
        GameManager.Restart(true);
    }

    public static void RestartGame(Action<DATASET> defferedCallback)
	{
		Debug.Log("Replay game");
		GameManager.Restart(false);
	}

	public static DATASET QuitGame()
	{
		Debug.Log("Quit game");
		GameManager.End();

		return new DATASET()
        {
            { "comparebool", true }
        };
	}

	public static DATASET GetGameInfo()
	{
		DATASET returnVal = new DATASET();

        int repoId = GameManager.GameType == GAMETYPE.LOCAL ? RepoManager.Instance.LevelRepoID : RepoManager.Instance.PVPRoomRepoID;
        List<DATASET> stages = RepoManager.GetRepoData(repoId, GameManager.GetSelectedStageID());
		if (stages.Count > 0)
			return stages[0];

		return returnVal;
	}

	public static DATASET GetBattleDialog(string key, object parm)
	{
		DATASET returnVal = new DATASET();

		if (parm != null && parm is DATASET)
		{
            DATASET tempData = (DATASET)parm;
			if (tempData.ContainsKey("dialogs"))
			{
				List<DATATABLE> dialogs = tempData.GetTableList("dialogs");
				if (dialogs != null && dialogs.Count > 0)
				{
					for (int i = 0; i < dialogs.Count; i++)
					{
						if (dialogs[i].ContainsKey(key))
						{
							int id = Convert.ToInt32(dialogs[i].GetValue(key));
							List<DATASET> scripts = RepoManager.GetRepoData(RepoManager.Instance.DialogRepoID, id);
							if (scripts.Count > 0)
							{
								return scripts[0];
							}
						}
					}
				}
			}
		}

		return returnVal;
	}

	public static List<DATASET> GetSelectedHeroList()
	{
		return _getSelectedHeroList(true);
	}

	public static List<DATASET> GetOpponentSelectedHeroList()
	{
		return _getSelectedHeroList(false);
	}

	public static List<DATASET> GetSelectedComboList()
    {
        return _getSelectedComboList(true);
    }

	public static int GetSelectedComboListCount()
    {
        return _getSelectedComboList(true).Count;
    }

	public static List<DATASET> GetOpponentSelectedComboList()
	{
		return _getSelectedComboList(false);
	}

	private static List<DATASET> _getSelectedHeroList(bool fromLocalPlayer)
	{
		List<DATASET> returnVal = new List<DATASET>();

		List<int> selectedItemList = new List<int>();
        Deck deck = fromLocalPlayer ? GameManager.SelectedDeck : GameManager.GetOpponentDeck();
        if (deck != null)
        {
            selectedItemList = deck.SelectedHeroes;
        }

        List<DATASET> items = null;
        for (int i = 0; i < selectedItemList.Count; i++)
        {
            items = RepoManager.GetRepoData(RepoManager.Instance.HeroRepoID, selectedItemList[i]);
            if (items != null && items.Count > 0)
            {
                returnVal.Add(items[0]);
            }
        }

		return returnVal;
	}

    private static List<DATASET> _getSelectedComboList(bool fromLocalPlayer)
    {
        List<DATASET> returnVal = new List<DATASET>();

        List<int> selectedItemList = new List<int>();
        Deck deck = fromLocalPlayer ? GameManager.SelectedDeck : GameManager.GetOpponentDeck();
        if (deck != null)
        {
            selectedItemList = deck.SelectedCombos;
        }

        List<DATASET> items = null;
        for (int i = 0; i < selectedItemList.Count; i++)
        {
            items = RepoManager.GetRepoData(RepoManager.Instance.ComboRepoID, selectedItemList[i]);
            if (items != null && items.Count > 0)
            {
                returnVal.Add(items[0]);
            }
        }

        return returnVal;
    }

	public static void GetPVPLeaderboard(int roomtype, int roomid, object parm, Action<DATASET> defferedCallback)
	{
		DATASET input = new DATASET();
		input.Add("roomtype", roomtype);
		if (roomid > 0)
		{
			input.Add("roomid", roomid);
		}
		input.Add("callback", defferedCallback);

		APIManager.GetLeaderboard(input);
	}

	public static void GetPVPLeaderboard_Month(int roomtype, object parm, Action<DATASET> defferedCallback)
	{
		DATASET input = new DATASET();
        if (parm != null && parm is DATASET)
        {
            DATASET data = (DATASET)parm;
			if (data.ContainsKey("month"))
			{
				input.Add("month", data["month"]);
			}
            if (data.ContainsKey("year"))
            {
                input.Add("year", data["year"]);
            }
        }
		input.Add("roomtype", roomtype);
		input.Add("callback", defferedCallback);

		APIManager.GetLeaderboard_Month(input);
	}

	public static void GetPVPLeaderboard_Friend(Action<DATASET> defferedCallback)
	{
        APIManager.GetLeaderboard_Friend(new DATASET()
        {
            { "callback", defferedCallback }
        });
	}

	public static void LoadGameAI(int id, Action<DATASET> defferedCallback)
    {
        
    }

	public static void LoadGameLevel(object parm, Action<DATASET> defferedCallback)
    {
		if (parm != null && parm is DATASET)
		{
            DATASET temp = (DATASET)parm;

            int stageId = 0;
            if (temp.ContainsKey("id"))
                stageId = Convert.ToInt32(temp["id"]);

            if (GameManager.GameType == GAMETYPE.LOCAL)
				LoadGameLevelByID(RepoManager.Instance.LevelRepoID, stageId, temp, defferedCallback);
			else
				LoadGameLevelByID(RepoManager.Instance.PVPRoomRepoID, stageId, temp, defferedCallback);
		}
    }

	public static void LoadGameLevelByID(int repoID, int id, object parm, Action<DATASET> defferedCallback)
	{
        DATATABLE item = RepoManager.GetRepoDataTable(repoID, id);
		if (item != null && item.ContainsKey("path") && item.ContainsKey("bundle"))
		{
			SpawnObject(item["path"], item["bundle"], parm, defferedCallback);
		}
	}

	public static void InGameSelectHero(object parm)
	{
		if (parm != null && parm is DATASET)
		{
			DATASET temp = (DATASET)parm;
			InGameManager.SetSelectedHeroId(temp.Key);
		}
	}

	public static void InGameSelectCombo(object parm)
	{
        if (parm != null && parm is DATASET)
        {
            DATASET temp = (DATASET)parm;
			InGameManager.SetSelectedComboId(temp.Key);
		}
	}

	public static void InGameSelectLane(object parm)
    {
        if (parm != null && parm is DATASET)
        {
            DATASET temp = (DATASET)parm;

			bool autoUnpause = false;
			Vector3 clickedWorldPos = Vector3.zero;

			if (temp.ContainsKey("onclickworldpos"))
			{
				clickedWorldPos = (Vector3) temp["onclickworldpos"];
			}
			
			if (temp.ContainsKey("autounpause"))
            {
                autoUnpause = Convert.ToBoolean(temp["autounpause"]);
            }

			InGameManager.SetSelectedLaneIndex(temp.Key, clickedWorldPos, autoUnpause);
        }
    }


	public static void CalculateBattleStats()
	{
		if (ClientBattleManager.Instance.ActiveHeroes != null)
		{
			GameManager.ActiveUnits_Counter++;
			GameManager.ActiveUnits_Cumulative += ClientBattleManager.Instance.ActiveHeroes.Count;
			if (GameManager.ActiveUnits_Max < ClientBattleManager.Instance.ActiveHeroes.Count)
			{
				GameManager.ActiveUnits_Max = ClientBattleManager.Instance.ActiveHeroes.Count;
			}
		}
	}

	public static void SpawnObject(string name, string bundle, object callbackParm, Action<DATASET> defferedCallback)
    {
        ResourceManager.Load(name, bundle, true, _postSpawnObject, new object[] { callbackParm, defferedCallback });
    }

    private static void _postSpawnObject(List<AssetBundleItemInfo> itemInfoList, object parm)
    {
        List<GameObject> retVal = new List<GameObject>();
        for (int i = 0; i < itemInfoList.Count; i++)
        {
            if (itemInfoList[i].Obj == null)
            {
                Debug.LogError("cannot instantiate " + itemInfoList[i].BundleName + ", " + itemInfoList[i].Name);
            }
            GameObject obj = UnityEngine.Object.Instantiate(itemInfoList[i].Obj) as GameObject;
            retVal.Add(obj);
        }

		if (parm != null && parm is object[])
        {
            object[] parmList = (object[])parm;
            DATASET parm1 = new DATASET();
            Action<DATASET> parm2 = null;
			
            if (parmList.Length > 0 && parmList[0] is DATASET)
            {
                parm1 = (DATASET)parmList[0];
            }
			parm1["result"] = retVal;

			if (parmList.Length > 1 && parmList[1] is Action<DATASET>)
            {
                parm2 = (Action<DATASET>)parmList[1];
            }
            if (parm2 != null)
            {
                parm2(parm1);
            }
        }
        else
        {
            Debug.LogError("null parm");
        }
    }

    public static string GetString(int id, string replaceStr)
    {
        List<string> curParam = new List<string>();

        if (!string.IsNullOrEmpty(replaceStr))
        {
            string[] tempParm = replaceStr.Trim().Split(new char[] { ',' });
            for (int j = 0; j < tempParm.Length; j++)
            {
                curParam.Add(tempParm[j].Trim());
            }
        }

        return LanguageManager.GetString(id, '#', curParam);
    }

	public static void SearchForUser(object parm, Action<DATASET> defferedCallback)
    {
        if (parm != null && parm is DATASET)
        {
            DATASET temp = (DATASET)parm;
            
            string keyword = string.Empty;

            if (temp.ContainsKey("input"))
                keyword = (string)temp["input"];

			DATASET returnVal = new DATASET();
			returnVal.Add("comparebool", false);
			returnVal.Add("message", LanguageManager.GetString(131));

			if (string.IsNullOrEmpty(keyword))
			{
                defferedCallback(returnVal);

				return;
			}

			if (keyword.Length < ConfigManager.MinUsernameLength)
			{
				List<string> replaceParam = new List<string>();
				replaceParam.Add(ConfigManager.MinUsernameLength.ToString());

				returnVal["message"] = LanguageManager.GetString(132, '#', replaceParam);
                defferedCallback(returnVal);

				return;
			}

            APIManager.SearchForUser(
                new DATASET()
                {
                    { "keyword", keyword},
                    { "callback", defferedCallback }
                }
            );
        }
    }

	public static void SendChatMessage(object parm, Action<DATASET> defferedCallback)
	{
		if (parm != null && parm is DATASET)
        {
            DATASET temp = (DATASET)parm;
            List<string> input = new List<string>();
            if (temp.ContainsKey("input") && temp["input"] is List<string>)
            {
                input = (List<string>)temp["input"];
            }

			DATASET returnVal = new DATASET();
			returnVal.Add("comparebool", false);
			returnVal.Add("message", LanguageManager.GetString(APIManager.Instance.MSGID_Fail));

			if (input.Count < 1)
			{
                defferedCallback(returnVal);

				return;
			}
  
			DATASET prm = new DATASET();
			prm.Add("callback", defferedCallback);
			if (temp.ContainsKey("UID"))
				prm.Add("UID", temp["UID"]);
			prm.Add("chatmsg", input[0]);
             
            APIManager.SendChatMessage(prm);
        }
	}
	#endregion

	#region Acc/Auth function
	public static DATASET CheckLoginState(bool includeGuest)
    {
        return new DATASET()
        {
            { "comparebool", APIManager.IsLoggedIn(includeGuest) }
		};
    }

	public static DATASET HasLoginInfo()
    {
        return new DATASET()
        {
            { "comparebool", APIManager.HasLoginInfo() }
        };
    }

	public static void AutoLogin(Action<DATASET> defferedCallback)
	{
		Debug.Log("Auto Login");

		APIManager.AutoLogin(defferedCallback);
	}

	public static void Login(object parm, Action<DATASET> defferedCallback)
    {
        _loginOrRegister(true, parm, defferedCallback);
    }

	public static void Register(object parm, Action<DATASET> defferedCallback)
	{
		_loginOrRegister(false, parm, defferedCallback);
	}

	public static void Logout(Action<DATASET> defferedCallback)
	{
        APIManager.Logout(
            new DATASET()
            {
                { "callback", defferedCallback }
            }
        );
	}

    public static void LogoutWithoutClearing(Action<DATASET> defferedCallback)
    {
        APIManager.LogoutWithoutClearing(
            new DATASET()
            {
                { "callback", defferedCallback }
            }
        );
    }

	public static void RegisterAsGuest(object parm, Action<DATASET> defferedCallback)
	{
        if (parm != null && parm is DATASET)
        {
            DATASET temp = (DATASET)parm;
            List<string> input = new List<string>();
            if (temp.ContainsKey("input") && temp["input"] is List<string>)
            {
                input = (List<string>)temp["input"];
            }
            
			DATASET returnVal = new DATASET();
			returnVal.Add("comparebool", false);
			returnVal.Add("message", LanguageManager.GetString(APIManager.Instance.MSGID_Fail));

			if (input.Count < 1)
			{
                defferedCallback(returnVal);

				return;
			}

			if (input[0].Length < ConfigManager.MinUsernameLength)
			{
				List<string> replaceParam = new List<string>();
				replaceParam.Add(ConfigManager.MinUsernameLength.ToString());

				returnVal["message"] = LanguageManager.GetString(133, '#', replaceParam);
                defferedCallback(returnVal);

				return;
			}

            APIManager.RegisterAsGuest(
                new DATASET()
				{
                    { "callback", defferedCallback },
                    { "nickname", input[0] }
				}
            );
		}
	}

	public static void ChangeEmail(object parm, Action<DATASET> defferedCallback)
    {
        if (parm != null && parm is DATASET)
		{
            DATASET temp = (DATASET)parm;
            List<string> input = new List<string>();
            if (temp.ContainsKey("input") && temp["input"] is List<string>)
            {
                input = (List<string>)temp["input"];
			}

			DATASET returnVal = new DATASET();
			returnVal.Add("comparebool", false);
			returnVal.Add("message", LanguageManager.GetString(124));

			if (input.Count < 2)
			{
                defferedCallback(returnVal);

				return;
			}

			APIManager.ChangeEmail(
				new DATASET()
				{
					{ "callback", defferedCallback },
					{ "password", input[0] },
					{ "newemail", input[1] }
				}
			);
		}
    }

	public static void VerifyEmail(object parm, Action<DATASET> defferedCallback)
	{
		DATASET returnVal = new DATASET();
		returnVal.Add("comparebool", false);
		returnVal.Add("message", LanguageManager.GetString(124));

        UserInfo pInfo = GameClientMgr.GetMyUserInfo();

        if (pInfo == null)
        {
            defferedCallback(returnVal);

            return;
        }

        if (!Helper.IsValidEmail(pInfo.Email))
        {
			defferedCallback(returnVal);

            return;
        }

        if (pInfo.EmailVerified)
        {
            defferedCallback(returnVal);

            return;
        }

        DATASET input = new DATASET();
		input.Add("callback", defferedCallback);

        Debug.Log("REQUESTING to verify EMAIL");

		APIManager.VerifyEmail(input);
	}

	public static void ChangePassword(object parm, Action<DATASET> defferedCallback)
	{
		if (parm != null && parm is DATASET)
		{
            DATASET temp = (DATASET)parm;
            List<string> input = new List<string>();
            if (temp.ContainsKey("input") && temp["input"] is List<string>)
            {
                input = (List<string>)temp["input"];
			}

			DATASET returnVal = new DATASET();
			returnVal.Add("comparebool", false);
			returnVal.Add("message", LanguageManager.GetString(124));

			if (input.Count < 3)
			{
                defferedCallback(returnVal);

				return;
			}

			APIManager.ChangePassword(
				new DATASET()
				{
					{ "callback", defferedCallback },
					{ "oldpass", input[0] },
					{ "newpass", input[1] },
					{ "newpass1", input[2] }
				}
			);
		}
    }

    private static void _loginOrRegister(bool doLogin, object parm, Action<DATASET> defferedCallback)
    {
		if (parm != null && parm is DATASET)
        {
            DATASET temp = (DATASET)parm;
			List<string> input = new List<string>();
			if (temp.ContainsKey("input") && temp["input"] is List<string>)
			{
				input = (List<string>)temp["input"];
			}

			DATASET returnVal = new DATASET();
			returnVal.Add("comparebool", false);
			returnVal.Add("message", LanguageManager.GetString(124));

			if (input.Count < 2)
			{
                defferedCallback(returnVal);
				return;
			}

			if (input[0].Length < ConfigManager.MinUsernameLength)
			{
				List<string> replaceParam = new List<string>();
				replaceParam.Add(ConfigManager.MinUsernameLength.ToString());

				returnVal["message"] = LanguageManager.GetString(134, '#', replaceParam);
                defferedCallback(returnVal);
				return;
			}

            if (input[1].Length <= 0)
            {
				returnVal["message"] = LanguageManager.GetString(135);
                defferedCallback(returnVal);
                return;
            }

            DATASET prm = new DATASET();
			prm.Add("username", input[0]);
			prm.Add("password", input[1]);
            prm.Add("callback", defferedCallback);

			if (doLogin)
            {
                APIManager.Login(prm);
            }
            else
            {
				if (input.Count > 2)
				{
					prm.Add("nickname", input[2]);

					if (input[2].Length < ConfigManager.MinUsernameLength)
					{
						List<string> replaceParam = new List<string>();
						replaceParam.Add(ConfigManager.MinUsernameLength.ToString());

						returnVal["message"] = LanguageManager.GetString(133, '#', replaceParam);
						defferedCallback(returnVal);
						return;
					}
				}

				if (input.Count > 3)
				{
					prm.Add("email", input[3]);
				}

                if (input.Count > 4)
                {
                    prm.Add("refererID", input[4]);
                }

                APIManager.Register(prm);
            }
		}
    }

    private static void _loginOrRegisterAsGuest(bool doLogin, object parm, Action<DATASET> defferedCallback)
    {
        if (parm != null && parm is DATASET)
        {
            DATASET temp = (DATASET)parm;
            List<string> input = new List<string>();
            if (temp.ContainsKey("input") && temp["input"] is List<string>)
            {
                input = (List<string>)temp["input"];
            }

            DATASET returnVal = new DATASET();
            returnVal.Add("comparebool", false);
            returnVal.Add("message", LanguageManager.GetString(APIManager.Instance.MSGID_Fail));

            if (input.Count < 2)
            {
                defferedCallback(returnVal);
                return;
            }

            DATASET prm = new DATASET();
            prm.Add("callback", defferedCallback);

            if (doLogin)
            {
                prm.Add("userid", input[0]);
                prm.Add("password", input[1]);
                APIManager.Login(prm);
            }
            else
            {
                prm.Add("nickname", input[0]);
                APIManager.Register(prm);
            }
        }
    }

	#endregion

    #region API related
    public static void GetPlayerProfileInfo(object parm, Action<DATASET> defferedCallback)
    {
        if (parm != null && parm is DATASET)
        {
            DATASET temp = (DATASET)parm;

            APIManager.GetPlayerProfileInfo(
                new DATASET()
                {
                    { "UID", temp["UID"] },
                    { "callback", defferedCallback }
                }
            );
        }
    }

    public static void GetPlayerHistoryRec(bool stackDataset, object parm, Action<DATASET> defferedCallback)
    {
        if (parm != null && parm is DATASET)
        {
            DATASET temp = (DATASET)parm;

            DATASET toPass;
            if (!stackDataset)
            {
                toPass = new DATASET();
                toPass.Add("UID", temp["UID"]);
            }
            else
            {
                toPass = temp;
            }
            toPass["callback"] = defferedCallback;

            APIManager.GetPlayerHistoryRec(toPass);
        }
    }

    public static List<DATASET> GetFriends()
    {
        return APIManager.GetMyFriends();
    }
    
    public static List<DATASET> GetChatLog(object parm)
    {
        return APIManager.GetChatLog((DATASET)parm);
    }

	public static List<DATASET> GetRoomLog(object parm)
    {
        return APIManager.GetRoomLog((DATASET)parm);
    }

    public static DATASET GetAnnouncementMsg(object parm)
    {
        return APIManager.GetAnnouncementMsg((DATASET)parm);
	}

    public static DATASET TranslateAnnouncementMessageToString(object parm)
    {
        DATASET result = null;

        if (parm is DATASET)
		{
			var data = (DATASET)parm;
			if (data.ContainsKey("message"))
			{
				string msg = (string)data["message"];
				result = new DATASET();
                APIManager.TranslateAnnouncementCodeToString(ref result, msg);
                result.Add("message", result["chatmsg"]);

				return result;
			}
		}

		return null;
    }

	public static DATASET GetDonationInfo()
	{
        return APIManager.GetDonationInfo();
	}

	public static DATASET UserIsMyself(object parm)
	{
        return APIManager.UserIsMyself((DATASET)parm);
	}

	public static DATASET UserIsFriend(object parm)
	{
		return APIManager.UserIsFriend((DATASET)parm);
	}

    public static DATASET CheckFriendOnline(object parm)
    {
        return APIManager.CheckFriendOnline((DATASET)parm);
    }

	public static DATASET CheckNewMsgFromUser(object parm)
	{
        return APIManager.CheckNewMsgFromUser((DATASET)parm);
	}

	public static DATASET CheckNewMsg()
	{
		return APIManager.CheckNewMsg();
	}

    public static void AddFriend(object parm, Action<DATASET> defferedCallback)
    {
        if (parm != null && parm is DATASET)
        {
            DATASET temp = (DATASET)parm;

             APIManager.AddFriend(temp, defferedCallback);
        }
    }

    public static void DeleteFriend(object parm, Action<DATASET> defferedCallback)
    {
        if (parm != null && parm is DATASET)
        {
            DATASET temp = (DATASET)parm;

            APIManager.DeleteFriend(temp, defferedCallback);
        }
    }

    public static DATASET CanBuyItem(object parm)
    {
		DATASET inputParms = null;
		if (parm != null && parm is DATASET)
		{
            inputParms = (DATASET)parm;
		}

        bool result = false;
		string msg = string.Empty;

        List<DATATABLE> itemList = inputParms?.RootTableList;
        if (itemList != null && itemList.Count > 0)
        {
            result = _canBuyItem(itemList[0], ref msg);
        }
        else
        {
            DATATABLE item = inputParms?.RootTable;
            result = _canBuyItem(item, ref msg);
        }

		return new DATASET()
		{
			{ "comparebool" , result},
			{ "message", msg }
		};
	}

    public static void UpdateUnlockProgress()
    {
        APIManager.UpdateUnlockProgress();
    }

    public static void ViewedUnlockedItem(object parm)
    {
		Debug.Log("ViewedUnlockedItem");

        if (parm != null)
            Debug.Log("parm type: " + parm.GetType());

        DATASET temp = null;
        if (parm != null && parm is DATASET)
        {
            temp = (DATASET)parm;
            int type = Convert.ToInt32(temp["type"]);

			Debug.Log("type: " + type);

			switch(type)
            {
                case (int) ITEM_TYPE.HERO:
                    APIManager.ViewedUnlockedHero(temp.Key);
				break;
            }
        }
    }

	public static DATASET IsItemCollected(object parm)
	{
		DATASET inputParms = null;
		if (parm != null && parm is DATASET)
		{
            inputParms = (DATASET)parm;
		}

		bool result = false;
		string msg = string.Empty;

		List<DATATABLE> itemList = inputParms?.RootTableList;
		if (itemList != null && itemList.Count > 0)
		{
			result = _IsItemCollected(itemList[0], ref msg);
		}
		else
		{
			DATATABLE item = inputParms?.RootTable;
			result = _IsItemCollected(item, ref msg);
		}

		return new DATASET()
		{
			{ "comparebool" , result},
			{ "message", msg }
		};
	}

	private static bool _IsItemCollected(DATATABLE table, ref string msg)
	{
		if (table != null)
		{
			int itemID = 0;
			ITEM_TYPE itemType = ITEM_TYPE.NONE;

			if (table.ContainsKey("id"))
			{
				itemID = Convert.ToInt32(table["id"]);
			}
			if (table.ContainsKey("type"))
			{
				itemType = (ITEM_TYPE) Convert.ToInt32(table["type"]);
			}
			return ShopManager.IsItemCollected(itemID, itemType, ref msg);
		}

		return false;
	}


	public static DATASET IsItemUnlocked(object parm)
    {
		DATASET inputParms = null;
		if (parm != null && parm is DATASET)
		{
            inputParms = (DATASET)parm;
		}

		bool result = false;
		string msg = string.Empty;

		List<DATATABLE> itemList = inputParms?.RootTableList;
		if (itemList != null && itemList.Count > 0)
		{
			result = _IsItemUnlocked(itemList[0], ref msg);
		}
		else
		{
			DATATABLE item = inputParms?.RootTable;
			result = _IsItemUnlocked(item, ref msg);
		}

		return new DATASET()
		{
			{ "comparebool" , result},
			{ "message", msg }
		};
    }

	public static DATASET IsItemLimitedEdition(object parm)
	{
		DATASET inputParms = null;
		if (parm != null && parm is DATASET)
		{
            inputParms = (DATASET)parm;
		}

		bool result = false;
		string msg = string.Empty;

		List<DATATABLE> itemList = inputParms?.RootTableList;
		if (itemList != null && itemList.Count > 0)
		{
			result = _IsItemLimitedEdition(itemList[0], ref msg);
		}
		else
		{
			DATATABLE item = inputParms?.RootTable;
			result = _IsItemLimitedEdition(item, ref msg);
		}

		return new DATASET()
		{
			{ "comparebool" , result},
			{ "message", msg }
		};
	}

	public static void BuyItem(object parm, Action<DATASET> defferedCallback)
	{
		if (parm != null && parm is DATASET)
        {
            DATASET temp = (DATASET)parm;
			List<DATATABLE> itemList = temp?.RootTableList;
            DATATABLE item = null;
			if(itemList != null && itemList.Count > 0)
			{
                item = itemList[0];
			}
            else
            {
                // Activated when doing purchase from unlock button which do not have table list
                item = temp?.RootTable;
            }

            if (item != null)
			{
				int itemID = 0;
				ITEM_TYPE itemType = ITEM_TYPE.NONE;

				if (item.ContainsKey("id"))
				{
					itemID = Convert.ToInt32(item["id"]);
				}
				if (item.ContainsKey("type"))
				{
					itemType = (ITEM_TYPE) Convert.ToInt32(item["type"]);
				}
				ShopManager.BuyItem(itemID, itemType, defferedCallback);
			}
		}
	}
	#endregion

	public static DATASET GetServerID()
    {
		return new DATASET()
        {
			{ "serverid", ConfigManager.GetServerID(int.MaxValue) }
        };
    }

	/**
	 * Purchase verification via server
	 */

	public static void VerifyIAPPaypalResult()
    {
        GameClientMgr.VerifyIAPPaypalResult();
    }
    

	private static bool _canBuyItem(DATATABLE table, ref string msg)
	{
		if (table != null)
		{
			int itemID = 0;
			ITEM_TYPE itemType = ITEM_TYPE.NONE;

			if (table.ContainsKey("id"))
			{
				itemID = Convert.ToInt32(table["id"]);
			}
			if (table.ContainsKey("type"))
			{
				itemType = (ITEM_TYPE)Convert.ToInt32(table["type"]);
			}
            return ShopManager.CanBuyItem(itemID, itemType, ref msg);
		}

		return false;
	}

	private static bool _IsItemUnlocked(DATATABLE table, ref string msg)
	{
		if (table != null)
		{
			int itemID = 0;
			ITEM_TYPE itemType = ITEM_TYPE.NONE;

			if (table.ContainsKey("id"))
			{
				itemID = Convert.ToInt32(table["id"]);
			}
			if (table.ContainsKey("type"))
			{
				itemType = (ITEM_TYPE)Convert.ToInt32(table["type"]);
			}

			return ShopManager.IsItemUnlocked(itemID, itemType, ref msg);
		}

		return false;
	}

	private static bool _IsItemLimitedEdition(DATATABLE table, ref string msg)
	{
		if (table != null)
		{
			int itemID = 0;
			ITEM_TYPE itemType = ITEM_TYPE.NONE;

			if (table.ContainsKey("id"))
			{
				itemID = Convert.ToInt32(table["id"]);
			}
			if (table.ContainsKey("type"))
			{
				itemType = (ITEM_TYPE)Convert.ToInt32(table["type"]);
			}

			return ShopManager.IsItemLimitedEdition(itemID, itemType, ref msg);
		}

		return false;
	}

    public static DATASET ExpBar_InitialLoop(object parm)
    {
        DATASET temp = new DATASET();

        if (parm != null && parm is DATASET)
        {
            DATASET temp2 = (DATASET)parm;
            if (temp2.ContainsKey("level"))
            {
                temp.Add("level", temp2["level"]);
                temp.Add("nextlevel", int.Parse(temp2["level"].ToString()) + 1);
            }
            //EXPTONEXTLEVEL
            if (temp2.ContainsKey("exptonextlevel"))
            {
                temp.Add("exptonextlevel", temp2["exptonextlevel"]);
            }
            if (temp2.ContainsKey("expbefore"))
            {
                temp.Add("startint", temp2["expbefore"]);
            }
            if (temp2.ContainsKey("startval"))
            {
                temp.Add("startval", temp2["startval"]);
            }
            if (temp2.ContainsKey("loop"))
            {
                Debug.Log("INITIAL LOOP");
                int _temp = int.Parse(temp2["loop"].ToString());
                if(_temp > 1)
                {
                    _temp--;
                    temp.Add("loop", _temp);
                }
                temp.Add("endval", 1);

                if (temp2.ContainsKey("exptonextlevel"))
                {
                    temp.Add("endint", temp2["exptonextlevel"]);
                }
                if (temp2.ContainsKey("finalval"))
                {
                    temp.Add("finalval", temp2["finalval"]);
                }
                if (temp2.ContainsKey("expafter"))
                {
                    temp.Add("expafter", temp2["expafter"]);
                }
                temp.Add("comparebool", true);
            } else
            {
                Debug.Log("NO LOOP");
                if (temp2.ContainsKey("finalval"))
                {
                    temp.Add("endval", temp2["finalval"]);
                }
                if (temp2.ContainsKey("expafter"))
                {
                    temp.Add("endint", temp2["expafter"]);
                }
                temp.Add("comparebool", false);
            }
        }

        return temp;
    }

    public static DATASET ExpBar_IsContLoop(object parm)
    {
        DATASET temp = new DATASET();

        if (parm != null && parm is DATASET)
        {
            DATASET temp2 = (DATASET)parm;
            int curLevel = 0;
            if (temp2.ContainsKey("level"))
            {
                curLevel = int.Parse(temp2["level"].ToString());
                curLevel++;
                temp.Add("level", curLevel);
                temp.Add("nextlevel", curLevel + 1);
            }
            //EXPTONEXTLEVEL
            if (temp2.ContainsKey("exptonextlevel"))
            {
                temp.Add("exptonextlevel", GameManager.levelformula(curLevel));
            }
            temp.Add("expbefore", 0);
            temp.Add("startint", 0);
            temp.Add("startval", 0);
            if (temp2.ContainsKey("loop"))
            {
                Debug.Log("LOOPING");
                int _temp = int.Parse(temp2["loop"].ToString());
                if (_temp > 1)
                {
                    _temp--;
                    temp.Add("loop", _temp);
                }
                temp.Add("endval", 1);

                if (temp2.ContainsKey("exptonextlevel"))
                {
                    temp.Add("endint", temp2["exptonextlevel"]);
                }
                temp.Add("comparebool", true);
                if (temp2.ContainsKey("finalval"))
                {
                    temp.Add("finalval", temp2["finalval"]);
                }
                if (temp2.ContainsKey("expafter"))
                {
                    temp.Add("expafter", temp2["expafter"]);
                }
            }
            else
            {
                Debug.Log("STOP LOOP");
                if (temp2.ContainsKey("finalval"))
                {
                    temp.Add("endval", temp2["finalval"]);
                }
                if (temp2.ContainsKey("expafter"))
                {
                    temp.Add("endint", temp2["expafter"]);
                }
                temp.Add("comparebool", false);
            }
        }

        return temp;
    }
	#region UI functions
	public static DATASET GetScreenRatio()
	{
		DATASET returnVal = new DATASET();
		returnVal["ratio"] = (float) Screen.width / Screen.height;
		return returnVal;
	}
	#endregion

	public static DATASET GetLiveMatches(object parm, Action<DATASET> defferedCallback)
	{
		if (parm != null && parm is DATASET)
		{
			DATASET temp = (DATASET) parm;
			temp["callback"] = defferedCallback;

			APIManager.GetLiveMatches(temp.Key, temp);
		}

		return new DATASET();
	}

    public static void JoinMatchAsSpectator(object parm, Action<DATASET> defferedCallback)
    {
		DATASET input = (DATASET) parm;

		foreach (KeyValuePair<string, object> pair in input)
		{
			Debug.Log(pair.Key + ":" + pair.Value);
		}

		GameManager.ConnectToMatchAsSpectator(input["server"] as string, Convert.ToInt64(input["matchid"]));
	}

	public static void GetBossList(Action<DATASET> deferredCallback)
    {
		APIManager.GetBossList(deferredCallback);
    }

    public static void SetSelectedBoss(object parm)
    {
        GameManager.SetSelectedBoss((DATASET)parm);
    }

    public static void ResetSelectedBoss()
    {
        GameManager.SetSelectedBoss(null);
    }

	public static void GetBossLeaderboard(object parm, Action<DATASET> deferredCallback)
    {
        if (parm != null && parm is DATASET)
		{
			DATASET tempData = (DATASET)parm;

			int bossID = tempData.ContainsKey("bossid") ? Convert.ToInt32(tempData["bossid"].ToString()) : 0;

            APIManager.GetBossLeaderboard(bossID, deferredCallback);

            return;
		}
    }

    public static void GetTeamLeaderboard(int roomid, int month, int year, int seasonid, object parm, Action<DATASET> deferredCallback)
	{
        DATASET data = new DATASET();
        data.Add("roomid", roomid);
        if(month > 0)
        {
            data.Add("month", month);
        }
        if(year > 0)
        {
            data.Add("year", year);
        }
        if (seasonid > 0)
        {
            data.Add("seasonid", seasonid);
        }
		data.Add("callback", deferredCallback);

        APIManager.GetTeamLeaderboard(data);
	}

    public static void GetClanLeaderBoard(int LeaderboardType, object parm, Action<DATASET> deferredCallback)
    {
        APIManager.GetClanLeaderboard(new DATASET{{"clanleaderboardtype",LeaderboardType},{"callback",deferredCallback}});
    }
}
