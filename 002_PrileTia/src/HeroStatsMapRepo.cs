/*
 * Maps a hero stat value to a localized description for each stat type. Each HeroStatsMap carries
 * an id and an ordered list of StatsRangeInfo. A lookup returns the description of the first range
 * that contains the value, or an empty string. HeroStatsMapRepo loads every map from one JSON list
 * and looks them up by id.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

#region Stats Range Info
public class StatsRangeInfo
{
    public List<float> range = new List<float>();
    public List<string> desc = new List<string>();

    public StatsRangeInfo()
    {
    }

    /// <summary>
    /// Returns the first range entry, or 0 when the range is empty.
    /// </summary>
    public float Min
    {
        get
        {
            if (range.Count > 0)
            {
                return range[0];
            }
            
            return 0;
        }
    }

    /// <summary>
    /// Returns the second entry, or Min when there is none. A one-element range [5] therefore
    /// matches only 5.
    /// </summary>
    public float Max
    {
        get
        {
            if (range.Count > 1)
            {
                return range[1];
            }

            return Min;
        }
    }

    public string Description
    {
        get
        {
            // desc is indexed by the language number; a language with no entry gives an empty
            // string.
            if (desc.Count > ConfigManager.GAME_LANGUAGE)
            {
                return desc[ConfigManager.GAME_LANGUAGE];
            }
            return string.Empty;
        }
    }

    public bool InRange(float val)
    {
        // Both bounds are inclusive.
        return val >= Min && val <= Max;
    }
}
#endregion

#region HeroStatsMap
public class HeroStatsMap
{
    public int id;
    public List<StatsRangeInfo> Ranges = new List<StatsRangeInfo>();

    public HeroStatsMap()
    {
    }

    public string GetCategory(int value)
    {
        return GetCategory((float) value);
    }

    public string GetCategory(float value)
    {
        return _getCategory(value);
    }

    private string _getCategory(float val)
    {
        // The first match wins. With ranges [0,10] and [10,20], the value 10 gets the first
        // description.
        for (int i = 0; i < Ranges.Count; ++i)
        {
            if (Ranges[i].InRange(val))
            {
                return Ranges[i].Description;
            }
        }
        return string.Empty;
    }
}
#endregion

#region HeroStatsMap Repo
public static class HeroStatsMapRepo
{
    public static Dictionary<int, HeroStatsMap> Repo_HeroStatsMap = new Dictionary<int, HeroStatsMap>();

    public static void Init(int repoID, string path)
    {
        // Only Load is registered, so this repo has no update path.
        RepoManager.AddCallback (repoID, path, Load, null, null, null);
    }

	public static void Load(int repoID, object data)
    {
        if (data != null)
        {
            var list = JsonConvert.DeserializeObject<List<HeroStatsMap>>((string)data);
            // The dictionary is replaced as a whole. ToDictionary throws if two entries share an
            // id.
            Repo_HeroStatsMap = list.Distinct().ToDictionary(x => x.id, x => x);
        }
        // Signals DBLoaded even when the data is null.
        AppLoader.DBLoaded();
    }

    public static string GetCategory(int type, float val)
    {
        if (Repo_HeroStatsMap.ContainsKey(type))
        {
            return Repo_HeroStatsMap[type].GetCategory(val);
        }
        return string.Empty;
    }
}
#endregion
