/*
 * World PvP leaderboard for the UI. Data comes from LeaderboardManager's cache under the
 * CacheWorldPvpRoomType/CacheWorldPvpRoomId pair when present, and otherwise from
 * GameClientMgr.GetLeaderboard_World. Both paths end in _getLeaderboardCallback, which writes the
 * cache and pairs the heaven and hell rankings row by row. GetNetwin reads only the cache, so it
 * produces no callback until a leaderboard has been fetched once.
 */
using UnityEngine;
using System.Collections.Generic;

using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Net.Result;
using PrileTia.Nornelia.UserType;

public class UIActionWorldPvpLeaderboardCommands : UICommands {
	/// <summary>
	/// Fixed cache keys used by every cache read and write in this class.
	/// </summary>
	public int CacheWorldPvpRoomType = 100;
	public int CacheWorldPvpRoomId = 100;
	
	public void GetNetwin () {
		if (!LeaderboardManager.IsCached(CacheWorldPvpRoomType, CacheWorldPvpRoomId)) {
			return;
		}
		
		DATASET ret = new DATASET();
		
		DATASET cached = LeaderboardManager.GetLeaderboardData(CacheWorldPvpRoomType, CacheWorldPvpRoomId);
		if (!cached.ContainsKey("leaderboard")) {
			return;
		}
		
		List<LeaderboardEntry> cachedList = cached["leaderboard"] as List<LeaderboardEntry>;
		ret.Add("heavennetwin", cachedList.GetFactionOverall(Faction.HEAVEN));
		ret.Add("hellnetwin", cachedList.GetFactionOverall(Faction.HELL));
		
		_onDeferredCallback(ret);
	}
	
	public void GetLeaderboard(object param) {
		if (!(param is DATASET)) {
			// Not a dataset? lolwut
			return;
		}
		
		DATASET parm = param as DATASET;
		// "roomtype" is required and parsed from its string form. It is used only when the cache
		// misses.
		int roomType = int.Parse(parm["roomtype"].ToString());
		
		if (LeaderboardManager.IsCached(CacheWorldPvpRoomType, CacheWorldPvpRoomId)) {
			// We have cache data, so reuse it.
			_getLeaderboardCallback(ServerResult.SUCCESS, LeaderboardManager.GetLeaderboardData(CacheWorldPvpRoomType, CacheWorldPvpRoomId));
		} else {
			GameClientMgr.GetLeaderboard_World (
				roomType,
				Faction.NONE,
				_getLeaderboardCallback
			);
		}
	}
	
	private void _getLeaderboardCallback (ServerResult result, object obj, object _callbackParam = null) {
		DATASET newDataset = obj as DATASET;
		
		// A result without "leaderboard" ends silently, with no event and no callback.
		if (!newDataset.ContainsKey("leaderboard")) {
			return;
		}
		
		List<LeaderboardEntry> leaderboard = newDataset["leaderboard"] as List<LeaderboardEntry>;
			
		System.DateTime beginTime = System.Convert.ToDateTime(newDataset["begintime"]);
		System.DateTime endTime = System.Convert.ToDateTime(newDataset["endtime"]);
			
		// Save this to cache.
		LeaderboardManager.CacheLeaderboard(CacheWorldPvpRoomType, CacheWorldPvpRoomId, leaderboard, beginTime, endTime);
			
		// Convert all of the lists.
		List<DATASET> heavenLeaderboard = _getLeaderboardEntryDataset(leaderboard.GetFactionLeaderboard(Faction.HEAVEN));
		List<DATASET> hellLeaderboard = _getLeaderboardEntryDataset(leaderboard.GetFactionLeaderboard(Faction.HELL));
			
		// The row count follows the longer faction list. Example: 3 heaven entries and 1 hell
		// entry give 3 rows; row 0 has both keys, and rows 1 and 2 have only "heaven".
		int count = Mathf.Max(heavenLeaderboard.Count, hellLeaderboard.Count);
		List<DATASET> combinedLeaderboard = new List<DATASET>();
		for (int i=0; i<count; ++i) {
			DATASET data = new DATASET();
			if (i < heavenLeaderboard.Count) {
				data.Add("heaven", heavenLeaderboard[i]);
			}
				
			if (i < hellLeaderboard.Count) {
				data.Add("hell", hellLeaderboard[i]);
			}
				
			combinedLeaderboard.Add(data);
		}
			
			
		DATASET ret = new DATASET();
		ret.Add("leaderboard", combinedLeaderboard);
		ret.Add("heavennetwin", leaderboard.GetFactionOverall(Faction.HEAVEN));
		ret.Add("hellnetwin", leaderboard.GetFactionOverall(Faction.HELL));
		ret.Add("begintime", beginTime);
		ret.Add("endtime", endTime);
		
		// The loaded event is raised before the result reaches _onDeferredCallback.
		UIRaiseEvent.RaiseEventByID(APIManager.Instance.EventID_WorldLeaderboardLoaded);
		
		_onDeferredCallback(ret);
	}
	
	/// <summary>
	/// "index" is the one-based position within the faction list, separate from Rank.
	/// </summary>
	private List<DATASET> _getLeaderboardEntryDataset(List<LeaderboardEntry> list) {
		List<DATASET> ret = new List<DATASET>();
		for (int i=0; i<list.Count; ++i) {
			DATASET data = new DATASET();
			
			data.Add("index", i+1);
			// A Rank at int.MaxValue is shown as the text ">1000" instead of a number.
			if (list[i].Rank >= int.MaxValue) {
				data.Add("rank", ">1000");
			} else {
				data.Add("rank", list[i].Rank);
			}
			
			data.Add("UID", list[i].UId.ToString());
			data.Add("nickname", list[i].Name);
			data.Add("win", list[i].Win);
			data.Add("loss", list[i].Loss);
			data.Add("netwin", list[i].NetWin);
			int rankChange = list[i].RankChange;
			// Example: 3 becomes "+3", -2 stays "-2", and 0 gives "0".
			string rankChangeValue = rankChange > 0 ? "+" + rankChange.ToString() : rankChange.ToString();
			data.Add("rankchange", rankChangeValue);
			
			List<DATASET> portraitList = RepoManager.GetRepoData(RepoManager.Instance.PortraitRepoID, list[i].PortraitId);
			// "sprite" is added only when the portrait record has one, while "portraitid" is
			// always added as a string.
			if (portraitList.Count > 0 && portraitList[0].ContainsKey("sprite")) {
				data.Add("sprite", portraitList[0]["sprite"]);
			}
			data.Add("portraitid", list[i].PortraitId.ToString());
			
			ret.Add(data);
		}
			
		return ret;
	}
}
