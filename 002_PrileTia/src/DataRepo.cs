/*
 * Keeps one REPO (dataset id to DATASET) per repo ID in RepoDict, filled from JSON arrays of
 * datasets. Init registers a repo ID once and hooks Load, Get, GetAll and Update into RepoManager.
 * Load adds datasets and signals AppLoader.DBLoaded, and Update replaces a repo's content. Get and
 * GetAll return an empty list rather than null when nothing matches.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;


public static class DataRepo
{
    public static Dictionary<int, REPO> RepoDict = new Dictionary<int, REPO>();

    public static void Init(int repoID, string path)
    {
        // A second Init with the same repoID neither resets the repo nor registers the callbacks
        // again.
        if (!RepoDict.ContainsKey(repoID))
        {
            RepoDict.Add(repoID, new REPO());
            RepoManager.AddCallback(repoID, path, Load, Get, GetAll, Update);
        }
    }

    public static void Load(int repoID, object data)
    {
        if (RepoDict.ContainsKey(repoID) && data != null)
        {
            List<DATASET> dsList = LoadToDatasetList(data);
            for (int i = 0; i < dsList.Count; i++)
            {
                // The key is DATASET.Key, which is the "id" entry or -1. Add throws on duplicates,
                // so two datasets without an id (both -1) cannot load together.
                RepoDict[repoID].Add(dsList[i].Key, dsList[i]);
            }
            // DBLoaded is skipped when the repo is unknown or the data is null.
            AppLoader.DBLoaded();
        }
    }

    public static List<DATASET> LoadToDatasetList(object data)
    {
        List<DATASET> dsList = new List<DATASET>();

        if(data != null)
		{
            dsList = JsonConvert.DeserializeObject<List<DATASET>>((string)data);
        }

        return dsList;
    }

    public static List<DATASET> Get(int repoID, object parm)
    {
        List<DATASET> outData = new List<DATASET>();
        if (RepoDict.ContainsKey(repoID))
        {
            // Convert.ToInt32 accepts, for example, 7 or "7" and gives 7. Text that is not a
            // number throws here.
            int key = System.Convert.ToInt32(parm);
            if (RepoDict[repoID].ContainsKey(key))
            {
                outData.Add(RepoDict[repoID][key]);
                return outData;
            }
        }
        return outData;
    }

    public static List<DATASET> GetAll(int repoID)
    {
        List<DATASET> outData = new List<DATASET>();
        if (RepoDict.ContainsKey(repoID))
        {
            foreach (var item in RepoDict[repoID])
            {
                outData.Add(item.Value);
            }
            return outData;
        }
        return outData;
    }

    public static void Update(int repoID, object data)
    {
        if (RepoDict.ContainsKey(repoID) && data != null)
        {
            // Cleared before deserializing, so a JSON error leaves the repo empty.
            RepoDict[repoID].Clear();
            List<DATASET> dsList = JsonConvert.DeserializeObject<List<DATASET>>((string)data);
            for (int i = 0; i < dsList.Count; i++)
            {
                RepoDict[repoID].Add(dsList[i].Key, dsList[i]);
            }
        }
    }
}
