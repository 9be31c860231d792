/*
 * Scans every hero in the stats repository and skips heroes the player has bought or unlocked. For
 * each remaining hero with unlock conditions, it records per-faction progress in
 * HeavenHeroesUnlockedInfo or HellHeroesUnlockedInfo and collects heroes whose level and hero
 * requirements are met. When any are found, OnIncomingUnlockHeroesCallback receives them as a
 * success. The clan and chat calls build an operation with this manager, subscribe a private
 * result handler and call Request; the handler unsubscribes and forwards the result and PayLoad to
 * the matching public callback when one is set.
 */
using System;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using PrileTia.Nornelia;
using PrileTia.Nornelia.Net;
using PrileTia.Nornelia.Net.Result;
using PrileTia.Nornelia.Net.Operation;
using PrileTia.Nornelia.Net.Util;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.HeroInfo;
using PrileTia.Nornelia.UserType;

namespace PrileTia.Nornelia.Net
{
//Server Cached Operations
public partial class ServerManager : MonoBehaviour
{
	/// <summary>
	/// All work happens before the only yield, the final yield break, so the scan finishes in the
	/// step that starts the coroutine.
	/// </summary>
	private IEnumerator StartUnlockNewHeroesCheckRoutine()
	{
        Logger.Debug("TestPopulateUnlockProgress START");

        List<int> heroesToUnlock = new List<int>();

        //for each heroes
        //check if available and if requirement had beemt

        Logger.Debug("- Populating UnlockProgress...");

        string id = string.Empty;
        // Clears stored progress before refilling it, so the Add calls below start from this
        // scan's results rather than a previous one's.
        ClearUnlockProgress();

        foreach (var _heroStatsKeyValuePair in GameDataRepo.Repo_HeroStats)
        {
            // Purchased maps are keyed by the id as a string, while the unlocked collections hold
            // the integer key, so both forms are needed.
            id = _heroStatsKeyValuePair.Key.ToString();

            if (
            (GameInfo.HeavenHeroesPurchased.ContainsKey(id) ||
            GameInfo.HellHeroesPurchased.ContainsKey(id) ||
            GameInfo.HeavenHeroesUnlocked.Contains(_heroStatsKeyValuePair.Key) ||
            GameInfo.HellHeroesUnlocked.Contains(_heroStatsKeyValuePair.Key))
            )
            //if already owned, unlocked or premium, ignore this hero
            {
                continue;
            }

            if (GameDataRepo.Repo_HeroUnlockConditions.ContainsKey(_heroStatsKeyValuePair.Key))
            {
                HeroUnlockConditions unlockProgress = new HeroUnlockConditions();
                HeroUnlockConditions unlockConditions =
                    GameDataRepo.Repo_HeroUnlockConditions[_heroStatsKeyValuePair.Key];

                // Because of &&, the hero requirement check is skipped when the player level check
                // fails, so only the level check has filled unlockProgress for that hero.
                bool heroIsReleased = HeroUnlockConditions.HasFulfill_ReqPlayerLevelInfo
                    (unlockConditions, ref unlockProgress, HistoryRecord, GameInfo) &&

                                    HeroUnlockConditions.HasFulfill_ReqHeroInfo
                    (unlockConditions, ref unlockProgress, GameInfo);

                if (heroIsReleased)
                {
                    Logger.Debug("- Unlock heroId " + _heroStatsKeyValuePair.Key);
                    heroesToUnlock.Add(_heroStatsKeyValuePair.Key);
                }

                //track unlock progress based on hero faction
                if (_heroStatsKeyValuePair.Value.Faction == Faction.Heaven)
                {
                    // Progress is stored whether or not the hero was released; a hero whose
                    // faction is neither Heaven nor Hell gets no entry in either map.
                    HeavenHeroesUnlockedInfo.Add(_heroStatsKeyValuePair.Key, unlockProgress);
                }
                else if (_heroStatsKeyValuePair.Value.Faction == Faction.Hell)
                {
                    HellHeroesUnlockedInfo.Add(_heroStatsKeyValuePair.Key, unlockProgress);
                }
            } //populate all hero has unlock conditions. this step is essential when the UI is loaded
        }

        //send the event out if there are new unlocked heroes
        if (heroesToUnlock.Count > 0 && OnIncomingUnlockHeroesCallback != null)
        {
            OnIncomingUnlockHeroesCallback(
                PrileTia.Nornelia.Net.Result.ServerResult.Success, heroesToUnlock);
        }

	    yield break;
    }

	//CLAN Start
	private void ClanInviteResult(ServerResult result, object obj)
	{
		BaseOperation operation = obj as BaseOperation;
		// Detaches this handler from the finished operation before forwarding its PayLoad.
		operation.Callback -= ClanInviteResult;
		
		if(OnClanInviteCallback != null)
            OnClanInviteCallback(result, operation.PayLoad);
		
		//notification
		ClanMemberModOperation inviteOp = _getAndRemoveFirstCachedClanOperationOfType(typeof(ClanMemberModOperation), ClanAction.Clan_Invite) as ClanMemberModOperation;
		// The cached invite lookup runs whatever the result; the invited member is informed only
		// when the call succeeded and a cached invite was found.
		if(result == ServerResult.Success && inviteOp != null)
		{
			_informCLanMemberAboutClanOperations(inviteOp.ClanMemberID, "Clan_Invite");
		}
	}
	
    public void GetClanRank(int roomtype, int? roomid, int? month, int? year, int? seasonid)
    {        
        Logger.Debug("Server::GetClanRank: ");
        GetClanRankOperation op = new GetClanRankOperation(this);
        op.Callback += GetClanRankResult;
        // Without clan membership info the request goes out with clan id 0; the nullable room,
        // date and season filters pass through unchanged.
        op.ClanId =  ClanMemberInfo!=null ? ClanMemberInfo.ClanID : 0;
	    op.RoomType = roomtype;
        op.RoomId = roomid;
        op.Month = month;
        op.Year = year;
        op.SeasonId = seasonid;

        op.Request();
    }

    private void GetClanRankResult(ServerResult result, object obj)
    {
        BaseOperation operation = obj as BaseOperation;
        operation.Callback -= GetClanRankResult;
        if (OnGetClanRankCallback != null)
            OnGetClanRankCallback(result, operation.PayLoad);
    }

    public void GetGlobalChatStatus()
    {
        Logger.Debug("Server::GetGlobalChatStatus");

        GetGlobalChatStatusOperation op = new GetGlobalChatStatusOperation(this);
        op.Callback += GetGlobalChatStatusResult;
        op.Request();
    }

    private void GetGlobalChatStatusResult(ServerResult result, object obj)
    {
        BaseOperation operation = obj as BaseOperation;
        operation.Callback -= GetGlobalChatStatusResult;
        if (OnGetGlobalChatStatusCallback != null)
            OnGetGlobalChatStatusCallback(result, operation.PayLoad);
    }

	//CLAN End
}
}
