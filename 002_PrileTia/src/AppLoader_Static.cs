/*
 * Loads every database repo at startup without bundles or network checks, waiting until the
 * inherited load counter covers all repos before finishing through _doneLoading. Repos are loaded
 * with an empty bundle name, and a failed load stops the waiting coroutine so _doneLoading is not
 * reached.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AppLoader_Static : AppLoader
{
    protected override void _load()
    {
        _startPreTransition();
    }

    void _startPreTransition()
    {
        _setProgress(0, "loading...");
        _dbLoadedCount = 0;
        // Started before the loads are issued so it is already polling when they complete.
        StartCoroutine("PreTransition");
        var repoList = RepoManager.GetRepoInfo();
        int count = 0;
        int totalCount = repoList.Count;
        for (int i = 0; i < repoList.Count; i++)
        {
            _setProgress((float)count / totalCount, "loading db " + count + "/" + totalCount);
            ResourceManager.Load(repoList[i].Path, string.Empty, false, _doneLoadDB, repoList[i], false);
        }
    }

    void _doneLoadDB(List<AssetBundleItemInfo> obj, object parm)
    {
        RepoInfo info = (RepoInfo)parm;
        if (obj != null && obj.Count > 0)
        {
            TextAsset text = obj[0].Obj as TextAsset;
            info.LoadCallback(info.ID, text.text);
        }
        else
        {
            // A failed repo still reaches its callback with null before the wait is stopped.
            info.LoadCallback(info.ID, null);
            StopCoroutine("PreTransition");
        }
    }

    IEnumerator PreTransition()
    {
        bool transitToGame = false;
        var repoList = RepoManager.GetRepoInfo();

        do
        {
            transitToGame = _dbLoadedCount >= repoList.Count;
            yield return null;
        }
        while (!transitToGame);
        _setProgress(1, "starting...");
        _doneLoading();
    }
}
