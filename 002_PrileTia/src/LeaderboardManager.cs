/*
 * Caches four kinds of leaderboard lists in memory: friends, per boss, per type and room, and per
 * year, month and room. Each entry is stamped with Time.time, and the IsCached checks compare its
 * age against the cache_time fields (180 seconds as declared). A Cache method refuses to overwrite
 * an entry that is still fresh, so callers should fetch only when the check fails. The Get methods
 * return the stored list or a new empty list. ClearAllLeaderboard drops everything.
 */
using System;
using System.Collections.Generic;
using PrileTia.Nornelia.Domain;
using UnityEngine;

public static class LeaderboardManager {
    /// <summary>
    /// data is stored as object, so each getter casts it back to its list type. BeginTime and
    /// EndTime are set only by the five-argument CacheLeaderboard and otherwise stay
    /// default(DateTime).
    /// </summary>
    public struct LeaderboardData
    {
        public System.Object data;
        public float updateTime;
        public DateTime BeginTime;
        public DateTime EndTime;
    }

    public static float friend_cache_time = 180.0f;
    /// <summary>
    /// 0 means never cached, because IsFriendCached treats a non-positive stamp as not cached.
    /// </summary>
    public static float friend_update_time = 0.0f;

    private static List<LeaderboardEntry> friend = new List<LeaderboardEntry>();

    public static float boss_cache_time = 180.0f;
    private static Dictionary<int, LeaderboardData> boss = new Dictionary<int, LeaderboardData>();

    public static float cache_time = 180.0f;
	/// <summary>
	/// Keyed first by type, then by room id.
	/// </summary>
	private static Dictionary<int, Dictionary<int, LeaderboardData>> leaderboard = new Dictionary<int, Dictionary<int, LeaderboardData>>();
    public static float monthly_cache_time = 180.0f;
    /// <summary>
    /// Keyed year, then month, then room, even though the methods take month before year.
    /// </summary>
    private static Dictionary<int, Dictionary<int, Dictionary<int, LeaderboardData>>> monthly_leaderboard = new Dictionary<int, Dictionary<int, Dictionary<int, LeaderboardData>>>();


    public static void ClearAllLeaderboard()
    {
        friend.Clear ();
        boss.Clear ();
        leaderboard.Clear ();
        monthly_leaderboard.Clear ();
    }

    public static bool IsFriendCached()
    {
        // Example: stored at 100 s and checked at 250 s gives 150 < 180, so it is cached. Checked
        // at 290 s gives 190, so it is stale.
        if (friend_update_time > 0) {
            return (Time.time - friend_update_time) < friend_cache_time;
        }
        return false;
    }

    public static bool IsCached( int month, int year, int room  )
    {
        if (monthly_leaderboard.ContainsKey (year) && monthly_leaderboard [year].ContainsKey (month) && monthly_leaderboard [year] [month].ContainsKey (room)) {
            if (monthly_leaderboard [year] [month] [room].updateTime > 0) {
                // The monthly entries are measured against cache_time.
                return (Time.time - monthly_leaderboard [year] [month] [room].updateTime) < cache_time;
            }
        }
        return false;
    }

    public static bool IsCached( int type, int roomid )
    {
        if (leaderboard.ContainsKey (type) && leaderboard [type].ContainsKey (roomid)) {
            if (leaderboard [type] [roomid].updateTime > 0) {
                return (Time.time - leaderboard [type] [roomid].updateTime) < cache_time;
            }
        }
        return false;
    }

    public static bool IsBossCached( int bossID )
    {
        if (boss.ContainsKey (bossID)) {
            if (boss [bossID].updateTime > 0) {
                return (Time.time - boss [bossID].updateTime) < boss_cache_time;
            }
        }
        return false;
    }

    public static void CacheFriendLeaderboard( List<LeaderboardEntry> leaderboard )
    {
        // While the cache is fresh, a newer list is discarded.
        if (IsFriendCached ()) {
            return;
        }
        friend_update_time = Time.time;
        // Stores the caller's list reference, so later changes to that list show up in the cache.
        friend = leaderboard;
    }
    public static void CacheBossLeaderboard( int bossId, List<BossLeaderboardEntry> leaderboard )
    {
        if (IsBossCached (bossId)) {
            return;
        }
        // Replaces the whole struct, leaving BeginTime and EndTime at their defaults.
        boss [bossId] = new LeaderboardData () {
            data = leaderboard,
            updateTime = Time.time,
        };
    }
    public static void CacheLeaderboard( int month, int year, int room, List<LeaderboardEntry> _leaderboard  )
    {
        if (IsCached (month, year, room))
        {
            return;
        }
        // Creates any missing inner dictionaries before the room entry is written.
        if (!monthly_leaderboard.ContainsKey (year)) {
            monthly_leaderboard [year] = new Dictionary<int, Dictionary<int, LeaderboardData>>();
        }
        if (!monthly_leaderboard [year].ContainsKey (month)) {
            monthly_leaderboard [year][month] = new Dictionary<int, LeaderboardData>();
        }
        monthly_leaderboard [year] [month] [room] = new LeaderboardData () { 
            data = _leaderboard, 
            updateTime = Time.time,
        };
    }

    public static void CacheLeaderboard( int type, int roomid, List<LeaderboardEntry> _leaderboard  )
    {
        if (IsCached( type, roomid ))
        {
            return;
        }
        if (!leaderboard.ContainsKey (type)) {
            leaderboard [type] = new Dictionary<int, LeaderboardData>();
        }
        leaderboard [type] [roomid] = new LeaderboardData () {
            data = _leaderboard,
            updateTime = Time.time,
        };
    }

	/// <summary>
	/// Shares its key and freshness check with the three-argument overload, so within the window
	/// whichever call writes first is kept.
	/// </summary>
	public static void CacheLeaderboard( int type, int roomid, List<LeaderboardEntry> _leaderboard, DateTime start, DateTime end )
	{
		if (IsCached( type, roomid ))
		{
			return;
		}
		if (!leaderboard.ContainsKey (type)) {
			leaderboard [type] = new Dictionary<int, LeaderboardData>();
		}
		leaderboard [type] [roomid] = new LeaderboardData () {
			data = _leaderboard,
			updateTime = Time.time,
			BeginTime = start,
			EndTime = end
		};
	}

    public static List<LeaderboardEntry> GetFriendLeaderboard()
    {
        return friend;
    }

    public static List<LeaderboardEntry> GetLeaderboard( int month, int year, int room )
    {
        List<LeaderboardEntry> val = new List<LeaderboardEntry>();
        // Freshness is not checked here, so a stale entry is still returned until it is recached
        // or cleared.
        if (monthly_leaderboard.ContainsKey (year)) {
            if (monthly_leaderboard [year].ContainsKey (month)) {
                if (monthly_leaderboard [year] [month].ContainsKey (room)) {
                    return (List<LeaderboardEntry>)monthly_leaderboard [year] [month] [room].data;
                }
            }
        }
        return val;
    }

    public static List<LeaderboardEntry> GetLeaderboard( int type, int roomId )
	{
		List<LeaderboardEntry> val = new List<LeaderboardEntry>();
		if (leaderboard.ContainsKey (type)) {
			if (leaderboard [type].ContainsKey (roomId)) {
				return (List<LeaderboardEntry>)leaderboard [type][roomId].data;
			}
		}
		return val;
	}

	/// <summary>
	/// Returns an empty DATASET when nothing is stored. Otherwise it fills the keys "leaderboard",
	/// "begintime" and "endtime".
	/// </summary>
	public static DATASET GetLeaderboardData( int type, int roomId )
	{
		DATASET val = new DATASET();
		if (leaderboard.ContainsKey (type)) {
			if (leaderboard [type].ContainsKey (roomId)) {
				LeaderboardManager.LeaderboardData data = leaderboard[type][roomId];
				val.Add("leaderboard", data.data);
				val.Add("begintime",data.BeginTime);
				val.Add("endtime",data.EndTime);
				return val;
			}
		}
		return val;
	}

    public static List<BossLeaderboardEntry> GetBossLeaderboard( int bossID )
    {
        List<BossLeaderboardEntry> val = new List<BossLeaderboardEntry>();
        if (boss.ContainsKey (bossID)) {
            // Returns the cached list itself, not a copy.
            val = (List<BossLeaderboardEntry>)boss [bossID].data;
        }
        return val;
    }
}
