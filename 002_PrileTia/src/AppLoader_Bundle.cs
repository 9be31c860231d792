/*
 * Drives startup for a bundle-based build as a chain of coroutines: a server status check, a video
 * version check, an asset bundle list check, a config bundle download followed by the remaining
 * asset bundles, and finally loading the database repos out of the DB bundle. Each stage either
 * starts the next one or stops by filling OutputParameter and running one of the inherited
 * delegate lists (error, server state unknown, client outdated, bundle update, video update,
 * done). Download stages share static counters for active downloads, finished items and bytes, and
 * throttle against maxThreadCount by polling once a second. Videos take a separate path that
 * writes files under persistentDataPath and records their versions in a local manifest.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;

public class AppLoader_Bundle : AppLoader
{
    /// <summary>
    /// Upper bound on concurrent downloads, copied into maxThreadCount by _load; zero or below
    /// leaves downloads unthrottled, because every wait loop checks maxThreadCount &gt; 0 first.
    /// </summary>
    public int MaxDownloadThread;
    /// <summary>
    /// Retries allowed per video file after its first failure, so the default 3 gives up to four
    /// attempts in total.
    /// </summary>
    public int MaxRetryCount = 3;
    /// <summary>
    /// Seconds a failed video download waits before its retry coroutine is started.
    /// </summary>
    public float RetryInterval = 3f;
    /// <summary>
    /// Every this-many video errors, counted across all files, the live thread limit drops by one;
    /// it is used as a modulo divisor whenever the thread limit is positive.
    /// </summary>
    public int ReduceThreadByError = 3;
    public string CheckServerText;
    public string ContactServerText;
    /// <summary>
    /// Progress captions picked by _getLoadingText; each list is indexed by the fraction done, so
    /// more entries give finer steps.
    /// </summary>
    public List<string> LoadingDBText = new List<string>();
    public List<string> LoadingAssetText = new List<string>();
    public List<string> VideoLoadingText = new List<string>();

    /// <summary>
    /// Message ids resolved through LanguageManager.GetString when the matching condition is
    /// reported.
    /// </summary>
    public int MSGID_UpdateGameWithLauncher = 465;
    public int MSGID_ServerInactive = 466;
    public int MSGID_ServerStatusUnknown = 467;
    public int MSGID_ErrorReadingBundleInfo = 468;
    public int MSGID_ClientOutdated = 469;

    /// <summary>
    /// Selects which caption list _getLoadingText reads.
    /// </summary>
    enum LOADING_TEXT_TYPE
    {
        db,
        asset,
        video
    }

    static float downloadProgress = 1f;
    /// <summary>
    /// Static state shared by every instance and kept between calls: the live thread limit (lowered
    /// on repeated video errors), the in-flight download count, finished counts and byte totals
    /// used for progress.
    /// </summary>
    static int maxThreadCount;
    static int downloadThread;
    static int bundleDownloadedCount;
    static float downloadPercent;
    static int videoDownloadedCount;
    static float videoPercent;
    /// <summary>
    /// Bytes reported so far through _onProgressWWWLoadBundle; reset after the config bundle so its
    /// bytes do not count toward the asset total.
    /// </summary>
    static int downloadedSize;
    /// <summary>
    /// Counts video download failures across all files and retries; nothing here resets it.
    /// </summary>
    static int numBundleError;
    /// <summary>
    /// Set once videos finish; later _getVideo runs go straight to _doneDownloadVideo.
    /// </summary>
    static bool doneVidDownload;

    /// <summary>
    /// Video file name to locally installed version, loaded from and saved to the local video
    /// manifest.
    /// </summary>
    Dictionary<string, int> localVidVer = new Dictionary<string, int>();
    /// <summary>
    /// Fixes the thread limit from the inspector value, then starts the chain at ServerCheck.
    /// AssetCheck also calls this to restart the whole chain when only a new bundle version is
    /// detected.
    /// </summary>
    protected override void _load()
    {
        maxThreadCount = MaxDownloadThread;
        StartCoroutine(ServerCheck());
    }

    /// <summary>
    /// Non-bundle builds skip every download and go straight to loading the database; bundle builds
    /// check videos first.
    /// </summary>
    public void CheckVideo()
    {
        Debug.LogFormat("CheckVideo LOAD_FROM_BUNDLE={0}", ConfigManager.LOAD_FROM_BUNDLE);
        if (!ConfigManager.LOAD_FROM_BUNDLE)
        {
            _startPreTransition();
        }
        else
        {
            StartCoroutine(VideoCheck());
        }
    }

    /// <summary>
    /// Compares the second line of the remote version file with the second line of the local
    /// current_ver.txt as System.Version values, so 1.2.10 counts as newer than 1.2.9. An older
    /// local version raises the launcher update message on the error list; equal or newer continues
    /// to _startPreTransition. A request error ends the coroutine with no event.
    /// </summary>
    IEnumerator PcVersionCheck()
    {
        var www = new WWW(ConfigManager.S3VersionFileUrl[ConfigManager.GetServerID(ConfigManager.S3VersionFileUrl.Length - 1)]);
        yield return www;
        if (www.error == null)
        {
            var versionText = www.text.Split('\n');

            var latestGameVer = new System.Version(versionText[1]);
            var currentGamever = new System.Version(File.ReadAllLines("current_ver.txt")[1]);
            if (currentGamever < latestGameVer)
            {
                DATASET data = new DATASET();
                data.Add("message", LanguageManager.GetString(MSGID_UpdateGameWithLauncher));
                OutputParameter = data;
                UIEventDelegate.Execute(OnErrorDelegateList);
            }
            else
            {
                _startPreTransition();
            }
        }
    }
    /// <summary>
    /// Runs AssetCheck with downloading enabled, so a passing check leads on to StartDownload.
    /// </summary>
    public void CheckAssetBundle()
    {
        StartCoroutine("AssetCheck", true);
    }

    /// <summary>
    /// Runs the same check without downloading, so only errors, the client-outdated event or the
    /// bundle-update event can result.
    /// </summary>
    public void CheckBundleVersion()
    {
        StartCoroutine("AssetCheck", false);
    }

    /// <summary>
    /// Restarts the byte count before the config bundle is fetched; asset bundles follow only after
    /// _doneWWWLoadConfig succeeds.
    /// </summary>
    public void StartDownload()
    {
        downloadedSize = 0;
        StartCoroutine("DownloadConfig");
    }

    protected void _doStartDownload()
    {
        StartCoroutine("DownloadAndCacheBundles");
    }

    public void StartVideoDownload()
    {
        // Reloads the manifest so _getVideo compares against what is on disk now.
        ResourceManager.LoadLocalManifest("Nornelia_Vid_Manifest", ref localVidVer);

        string url = ConfigManager.VID_VERSION_LIST;
        if (!ConfigManager.READ_LOCAL_BUNDLE)
        {
            url += "?p=" + Helper.TimeStamp.ToString();
        }
        StartCoroutine("_getVideo", url);
    }

    /// <summary>
    /// Case-insensitive check that replaces a host-resolution failure with a readable message; any
    /// other error text passes through unchanged.
    /// </summary>
    string _translateErrorMessage(string e)
    {
        if (e.ToLower().Contains("unable to resolve host"))
        {
            return "Unable to reach server. Please ensure you have a stable internet connection.";
        }
        return e;
    }

    IEnumerator ServerCheck()
    {
        _setProgress(0, CheckServerText);
        // The changing timestamp in the query makes each request URL different so a cached
        // response is not reused.
        string url = ConfigManager.SERVER_STATE_URL + "?p=" + Helper.TimeStamp.ToString();
        WWW www = new WWW(url);
        // Polls each frame so the progress bar follows the request.
        while (!www.isDone)
        {
            _setProgress(www.progress, CheckServerText);
            yield return null;
        }
        if (www.error == null)
        {
            Dictionary<string, string> serverStatusDict = new Dictionary<string, string>();
            string serverState = www.text;
            // Parses text like "server_active:false; message:Down" into key/value pairs; entries
            // without a colon are skipped and only the part after the first colon is kept, so
            // "message:Back at 10:00" stores "Back at 10".
            string[] split = serverState.Split(';');
            for (int i = 0; i < split.Length; ++i)
            {
                string[] split2 = split[i].Trim().Split(':');
                if (split2.Length >= 2)
                {
                    serverStatusDict[split2[0]] = split2[1];
                }
            }
            //checking server status
            if (serverStatusDict.ContainsKey("server_active"))
            {
                // Convert.ToBoolean accepts true/false in any letter case and throws
                // FormatException for other text.
                bool serverActive = Convert.ToBoolean(serverStatusDict["server_active"]);
                if (!serverActive)
                {
                    string message = LanguageManager.GetString(MSGID_ServerInactive);
                    // A message sent by the server replaces the localized default.
                    if (serverStatusDict.ContainsKey("message"))
                    {
                        message = serverStatusDict["message"];
                    }
                    DATASET data = new DATASET();
                    data.Add("message", message);
                    OutputParameter = data;
                    UIEventDelegate.Execute(OnErrorDelegateList);
                    yield break;
                }
            }
            else
            {
                // A reply without server_active goes to the separate server-state-unknown list
                // rather than the generic error list.
                Debug.Log("Fail to get server status");
                DATASET data = new DATASET();
                data.Add("message", LanguageManager.GetString(MSGID_ServerStatusUnknown));
                OutputParameter = data;
                UIEventDelegate.Execute(OnServerStateUnknownDelegateList);
                yield break;
            }
        }
        else
        {
            Debug.Log("Fail to get server status: " + www.error);
            DATASET data = new DATASET();
            data.Add("message", _translateErrorMessage(www.error));
            OutputParameter = data;
            UIEventDelegate.Execute(OnErrorDelegateList);
            yield break;
        }

        // Only a reply that marks the server active, or one without problems, reaches this point.
        CheckVideo();
    }

    /// <summary>
    /// Fetches the video version list and fires the video update event if any listed file is
    /// missing from the manifest, has a different version there, or is absent from
    /// persistentDataPath; otherwise continues to the asset bundle check. If ReadVidInfo rejects
    /// the text, the comparison is skipped and the asset check still runs.
    /// </summary>
    IEnumerator VideoCheck()
    {
        _setProgress(0, ContactServerText);
        string url = ConfigManager.VID_VERSION_LIST;
        if (!ConfigManager.READ_LOCAL_BUNDLE)
        {
            url += "?p=" + Helper.TimeStamp;
        }
        WWW vidWWW = new WWW(url);
        while (!vidWWW.isDone)
        {
            _setProgress(vidWWW.progress, ContactServerText);
            yield return null;
        }
        //checking video
        if (vidWWW.error == null)
        {
            if (ResourceManager.ReadVidInfo(vidWWW.text))
            {
                ResourceManager.LoadLocalManifest("Nornelia_Vid_Manifest", ref localVidVer);
                Dictionary<string, int> vidVersionList = ResourceManager.GetVidInfo();
                foreach (KeyValuePair<string, int> pair in vidVersionList)
                {
                    var filename = pair.Key;
                    var version = Convert.ToInt32(pair.Value);

                    string fullFileName = filename + ConfigManager.VID_FILE_EXTENSION;

                    // Any version difference, older or newer, counts here, whereas _getVideo
                    // downloads only when the local version is lower.
                    if (!localVidVer.ContainsKey(filename) ||
                        (localVidVer.ContainsKey(filename) && localVidVer[filename] != version)
                        || !File.Exists(Application.persistentDataPath + "/" + fullFileName))
                    {
                        DATASET data = new DATASET() { { "message", string.Empty } };
                        OutputParameter = data;
                        UIEventDelegate.Execute(OnVideoUpdateDelegateList);
                        yield break;
                    }
                }
            }
        }
        else
        {
            Debug.Log("Fail to load vid info: " + vidWWW.error);
            DATASET data = new DATASET() { { "message", _translateErrorMessage(vidWWW.error) } };
            OutputParameter = data;
            UIEventDelegate.Execute(OnErrorDelegateList);
            yield break;
        }

        CheckAssetBundle();
    }

    /// <summary>
    /// doDownload is true when reached from CheckAssetBundle and false from CheckBundleVersion.
    /// </summary>
    IEnumerator AssetCheck(bool doDownload)
    {
        string url = ConfigManager.ASSET_BUNDLE_LIST;
        if (!ConfigManager.READ_LOCAL_BUNDLE)
        {
            url += "?p=" + Helper.TimeStamp;
        }
        Debug.LogFormat("getting list from {0}", url);
        WWW bundleWWW = new WWW(url);
        while (!bundleWWW.isDone)
        {
            _setProgress(bundleWWW.progress, ContactServerText);
            yield return null;
        }
        //checking asset bundles
        if (bundleWWW.error == null)
        {
            // The int result is compared against ReadBundleInfoError values; any other value falls
            // through to the stored version check.
            int result = ResourceManager.ReadBundleInfo(bundleWWW.text, false);
            if (result == (int)ReadBundleInfoError.UnableToReadBundleInfo)
            {
                Debug.Log("error reading bundle info");
                DATASET data = new DATASET() { { "message", LanguageManager.GetString(MSGID_ErrorReadingBundleInfo) } };
                OutputParameter = data;
                UIEventDelegate.Execute(OnErrorDelegateList);
                yield break;
            }
            //incompatible build
            else if (result == (int)ReadBundleInfoError.ClientOutdated)
            {
                DATASET data = new DATASET() { { "message", LanguageManager.GetString(MSGID_ClientOutdated) } };
                OutputParameter = data;
                UIEventDelegate.Execute(OnClientOutdatedDelegateList);
                yield break;
            }
            //new bundle version
            else if (result == (int)ReadBundleInfoError.NewBundleOnly)
            {
                // With downloading enabled, a new bundle version restarts from _load, so the
                // server and video checks run again; without it the code falls through to the
                // stored version check.
                if (doDownload)
                {
                    _load();
                    yield break;
                }
            }
        }
        else
        {
            Debug.Log("Error reading bundle info: " + bundleWWW.error);
            DATASET data = new DATASET() { { "message", _translateErrorMessage(bundleWWW.error) } };
            OutputParameter = data;
            UIEventDelegate.Execute(OnErrorDelegateList);
            yield break;
        }

        // The stored version is written by _doneBundleDownload; when it is older than the list's
        // version the UI is asked about a bundle update instead of downloading. With no stored
        // version yet this check is skipped.
        if (PlayerPrefs.HasKey(ConfigManager.GAME_BUNDLE_VERSION))
        {
            var localBundleVersion = PlayerPrefs.GetInt(ConfigManager.GAME_BUNDLE_VERSION);
            if (localBundleVersion < ResourceManager.BundleVersion)
            {
                DATASET data = new DATASET() { { "message", string.Empty } };
                OutputParameter = data;
                UIEventDelegate.Execute(OnBundleUpdateDelegateList);
                yield break;
            }
        }

        if (doDownload)
        {
            StartDownload();
        }
    }

    IEnumerator DownloadConfig()
    {
        var configVersion = ResourceManager.ConfigVersion;
        // Local mode reads from an Output folder beside the selected config URL; remote mode
        // appends a folder named from ConfigVersion, for example version_7/.
        var configURL = ConfigManager.READ_LOCAL_BUNDLE ? Path.Combine(ConfigManager.CONFIG_URL[ConfigManager.GetServerID(ConfigManager.CONFIG_URL.Length - 1)], "Output" + Path.DirectorySeparatorChar) : ConfigManager.CONFIG_URL[ConfigManager.GetServerID(ConfigManager.CONFIG_URL.Length - 1)] + "version_" + configVersion + "/";
        Debug.Log("config url: " + configURL);
        // Byte progress arrives through _onProgressWWWLoadBundle and completion through
        // _doneWWWLoadConfig, which starts the asset downloads.
        ResourceManager.WWWLoadBundle(configURL + "GameConfig.unity3d", configVersion, 100, 0, _doneWWWLoadConfig, _onProgressWWWLoadBundle);
        yield break;
    }

    IEnumerator DownloadAndCacheBundles()
    {
        //if first time install, clear cache and check for required storage space
        if (!PlayerPrefs.HasKey("Nornelia_Installed"))
        {
            // First install only: clears both the engine cache and ResourceManager's bundle cache
            // before checking free space.
            Caching.CleanCache();
            ResourceManager.ClearBundleCache();
            long distSpaceAvailable = Helper.GetDiskSpace();
            if (distSpaceAvailable < ConfigManager.MIN_SPACE_REQUIRED)
            {
                // Shortfall in megabytes of 10^6 bytes, switched to whole gigabytes at 1000 or
                // more; for example 3,500,000,000 required and 1,000,000,000 free gives 2500 MB,
                // shown as 2GB because integer division drops the fraction.
                long val = (ConfigManager.MIN_SPACE_REQUIRED - distSpaceAvailable) / 1000000;
                string sizeStr = "MB";
                if (val >= 1000)
                {
                    val /= 1000;
                    sizeStr = "GB";
                }
                DATASET data = new DATASET();
                data.Add("message", "Nornelia require additional " + val + sizeStr + " of storage space to complete installation");
                OutputParameter = data;
                UIEventDelegate.Execute(OnErrorDelegateList);
                yield break;
            }
        }
        // Marked installed only after the space check passes, so a failed check repeats the
        // cleanup on the next attempt.
        PlayerPrefs.SetInt("Nornelia_Installed", ConfigManager.BUILD_VERSION);
        downloadThread = 0;
        bundleDownloadedCount = 0;

        // Each bundle is either downloaded (always when flagged to load on start, otherwise only
        // when not cached at that version) or counted as already finished.
        foreach (KeyValuePair<string, int> pair in ResourceManager.BundleVersionList)
        {
            var bundleName = pair.Key;
            var version = Convert.ToInt32(pair.Value);

            var bundleLoadName = bundleName;
            var size = ResourceManager.GetBundleSize(bundleName);
            var crc = ResourceManager.GetBundleCRC(bundleName);

            // Local mode points every bundle at the same Output folder used for the config; remote
            // mode uses a per-version folder under ASSET_BUNDLE_URL.
            var bundleurl = ConfigManager.READ_LOCAL_BUNDLE ? Path.Combine(ConfigManager.CONFIG_URL[ConfigManager.GetServerID(ConfigManager.CONFIG_URL.Length - 1)], "Output" + Path.DirectorySeparatorChar) : ConfigManager.ASSET_BUNDLE_URL + "version_" + version + "/";
            bundleurl += bundleLoadName + ".unity3d";
            if (ResourceManager.ShouldLoadBundleOnStart(bundleName) || !ResourceManager.IsBundleCached(bundleurl, version))
            {
                Debug.Log("threads: " + downloadThread);
                // Waits in one-second steps while active downloads are at the limit; a slot is
                // freed in _doneWWWLoadBundle.
                while (maxThreadCount > 0 && downloadThread >= maxThreadCount)
                {
                    yield return new WaitForSeconds(1);
                }
                downloadThread++;
                // StartCoroutine by name takes one argument, so the bundle's details are packed
                // into an object array: name, URL, version, CRC, size, retry count.
                StartCoroutine("_downloadBundle", new object[] { bundleName, bundleurl, version, crc, size, 0 });
            }
            else
            {
                // A cached bundle counts as finished at once and its full size is added to the
                // progress.
                bundleDownloadedCount++;
                downloadedSize += size;
                _setProgress((float)downloadedSize / ResourceManager.TotalBundleSize, _getLoadingText(downloadPercent, LOADING_TEXT_TYPE.asset, true));
                // If the last bundle is a cached one, completion is triggered here; otherwise
                // _doneWWWLoadBundle triggers it when the last download reports.
                if (bundleDownloadedCount >= ResourceManager.BundleVersionList.Count)
                {
                    _setProgress(1f, _getLoadingText(1f, LOADING_TEXT_TYPE.asset, true));
                    StartCoroutine("_doneBundleDownload");
                    break;
                }
            }
        }

        yield break;
    }

    /// <summary>
    /// Unpacks the URL, version and size and hands the download to ResourceManager.WWWLoadBundle,
    /// which reports back through _doneWWWLoadBundle and _onProgressWWWLoadBundle.
    /// </summary>
    IEnumerator _downloadBundle(object[] parm)
    {
        if (parm == null)
        {
            yield break;
        }

        var bundleurl = (string)parm[1];
        var version = Convert.ToInt32(parm[2]);
        var size = Convert.ToInt32(parm[4]);
        ResourceManager.WWWLoadBundle(bundleurl, version, size, 0, _doneWWWLoadBundle, _onProgressWWWLoadBundle);
    }

    /// <summary>
    /// Callback for the config bundle, where parm[1] is an error string and parm[2] the loaded
    /// bundle. On success it applies the text asset as game config, unloads the bundle, optionally
    /// drops stored CRCs, then starts the asset bundle loop.
    /// </summary>
    protected void _doneWWWLoadConfig(object[] parm)
    {
        var errorStr = parm[1] as string;
        var bundle = parm[2] as AssetBundle;
        if (bundle != null && string.IsNullOrEmpty(errorStr))
        {
            var config_text = bundle.LoadAsset("game.config.txt", typeof(TextAsset)) as TextAsset;
            ConfigManager.InitConfig(config_text.text, false);

            ResourceManager.UnloadBundleByName("GameConfig");

            if (ConfigManager.IGNORE_BUNDLE_CRC)
            {
                ResourceManager.ClearBundleCRC();
            }

            // The config bundle's bytes were added by the shared progress callback, so the count
            // is reset before asset progress begins.
            downloadedSize = 0;
            downloadPercent = (float)downloadedSize / ResourceManager.TotalBundleSize;
            _setProgress(1, ContactServerText);
            _doStartDownload();
        }
        else
        {
            Debug.Log("Fail to load bundle: " + (string.IsNullOrEmpty(errorStr) ? "bundle is null" : errorStr));
            DATASET data = new DATASET();
            data.Add("message", "Fail to load bundle: " + (string.IsNullOrEmpty(errorStr) ? "bundle is null" : errorStr));
            OutputParameter = data;
            UIEventDelegate.Execute(OnErrorDelegateList);
        }

    }

    /// <summary>
    /// Callback per asset bundle, where parm[0] is the bundle name and parm[1] an error string. Any
    /// error is reported and every coroutine on this component stops, including the loop waiting
    /// for a free download slot.
    /// </summary>
    protected void _doneWWWLoadBundle(object[] parm)
    {
        var bundleName = parm[0] as string;
        var errorStr = parm[1] as string;
        if (!string.IsNullOrEmpty(errorStr))
        {
            Debug.LogErrorFormat("Error downloading bundle: {0}, {1}", bundleName, errorStr);
            DATASET data = new DATASET();
            data.Add("message", "Fail to download bundle: " + errorStr);
            OutputParameter = data;
            UIEventDelegate.Execute(OnErrorDelegateList);
            StopAllCoroutines();
        }
        else
        {
            // Freeing the slot lets the throttling loop in DownloadAndCacheBundles start the next
            // bundle.
            downloadThread--;
            bundleDownloadedCount++;

            if (bundleDownloadedCount >= ResourceManager.BundleVersionList.Count)
            {
                _setProgress(1f, _getLoadingText(1f, LOADING_TEXT_TYPE.asset, true));
                StartCoroutine("_doneBundleDownload");
            }
        }

    }
    /// <summary>
    /// Treats each report as bytes added since the last one; for example two reports of 50 against
    /// a 200-byte total give 0.5.
    /// </summary>
    protected void _onProgressWWWLoadBundle(int cur_downloadedSize)
    {
        downloadedSize += cur_downloadedSize;
        downloadPercent = (float)downloadedSize / ResourceManager.TotalBundleSize;
        _setProgress(downloadPercent, _getLoadingText(downloadPercent, LOADING_TEXT_TYPE.asset, true));
    }

    /// <summary>
    /// Records the list's bundle version so AssetCheck stops asking for an update, then loads every
    /// repo from the DB bundle and waits for the inherited _dbLoadedCount to reach the repo count
    /// before unloading that bundle and running the done list.
    /// </summary>
    IEnumerator _doneBundleDownload()
    {
        Debug.Log("done load bundle");
        PlayerPrefs.SetInt(ConfigManager.GAME_BUNDLE_VERSION, ResourceManager.BundleVersion);
        var repoList = RepoManager.GetRepoInfo();
        _dbLoadedCount = 0;
        int totalCount = repoList.Count;
        for (int i = 0; i < repoList.Count; i++)
        {
            ResourceManager.Load(repoList[i].Path, "DB", false, _doneLoadDB, repoList[i], false);
        }

        while (_dbLoadedCount < totalCount)
        {
            yield return null;
        }
        ResourceManager.UnloadBundleByName("DB");
        Debug.Log("done load DB");
        UIEventDelegate.Execute(OnDoneBundleDownloadDelegateList);
    }

    /// <summary>
    /// Downloads each video whose manifest entry is missing or older than the listed version, or
    /// whose file is missing, under the same slot limit as bundles. Files already current count as
    /// done at once; an empty list needs the explicit call after the loop because the loop body
    /// never runs.
    /// </summary>
    IEnumerator _getVideo(string url)
    {

        // doneVidDownload is static, so a repeat call in the same session goes straight to the
        // completion step.
        if (doneVidDownload)
        {
            StartCoroutine("_doneDownloadVideo");
            yield break;
        }

        downloadThread = 0;
        videoDownloadedCount = 0;
        Dictionary<string, int> vidVersionList = ResourceManager.GetVidInfo();
        foreach (KeyValuePair<string, int> pair in vidVersionList)
        {
            var filename = pair.Key;
            var version = System.Convert.ToInt32(pair.Value);

            string fullFileName = filename + ConfigManager.VID_FILE_EXTENSION;

            if (!localVidVer.ContainsKey(filename) ||
                (localVidVer.ContainsKey(filename) && localVidVer[filename] < version) ||
                !File.Exists(Application.persistentDataPath + "/" + fullFileName))
            {
                while (maxThreadCount > 0 && downloadThread >= maxThreadCount)
                {
                    yield return new WaitForSeconds(1);
                }
                downloadThread++;
                StartCoroutine("_downloadVideo", new object[] { filename, fullFileName, version, 0 });
            }
            else
            {
                videoDownloadedCount++;
                if (videoDownloadedCount >= ResourceManager.GetVidInfo().Count)
                {
                    StartCoroutine("_doneDownloadVideo");
                }
            }
        }

        if (vidVersionList.Count == 0)
        {
            StartCoroutine("_doneDownloadVideo");
        }

        yield break;
    }

    /// <summary>
    /// parm holds the file name, the name with extension, the version and the retry count.
    /// </summary>
    IEnumerator _downloadVideo(object[] parm)
    {
        if (parm == null)
        {
            yield break;
        }

        var filename = (string)parm[0];
        var fullFileName = (string)parm[1];
        var version = Convert.ToInt32(parm[2]);
        var retryCount = Convert.ToInt32(parm[3]);

        string versionPath = string.Empty;
        versionPath = "version_" + version + "/";
        Debug.LogFormat("{0} not available, need to download. URL: {1}", fullFileName, ConfigManager.VID_URL + versionPath + fullFileName);
        WWW vidAssetWWW = new WWW(ConfigManager.VID_URL + versionPath + fullFileName);
        float totalCount = ResourceManager.GetVidInfo().Count;
        while (!vidAssetWWW.isDone)
        {
            // Progress counts whole files, not bytes: with 3 of 8 files done the bar shows 0.375
            // until another file completes.
            videoPercent = videoDownloadedCount / totalCount;
            _setProgress(videoPercent, _getLoadingText(videoPercent, LOADING_TEXT_TYPE.video, true));
            yield return null;
        }
        if (vidAssetWWW.error == null)
        {
            // The manifest is saved after each file so finished downloads stay recorded even if a
            // later one fails.
            ResourceManager.WriteToFile(Application.persistentDataPath + "/" + fullFileName, vidAssetWWW.bytes);
            localVidVer[filename] = version;
            ResourceManager.SaveLocalManifest("Nornelia_Vid_Manifest", localVidVer);
        }
        else
        {
            numBundleError++;
            if (retryCount < MaxRetryCount)
            {
                // Every ReduceThreadByError-th error overall lowers the limit by one, never below
                // one: with a limit of 4 and ReduceThreadByError 3, errors 3 and 6 bring it to 3
                // and then 2.
                if (maxThreadCount > 0 && numBundleError % ReduceThreadByError <= 0)
                {
                    maxThreadCount = Mathf.Clamp(maxThreadCount - 1, 1, maxThreadCount);
                }
                // The retry runs as a new coroutine after RetryInterval seconds and keeps holding
                // its download slot, since downloadThread is decremented only on success.
                retryCount++;
                yield return new WaitForSeconds(RetryInterval);
                Debug.Log("Retry: " + retryCount + " : " + filename);
                StartCoroutine("_downloadVideo", new object[] { filename, fullFileName, version, retryCount });
                yield break;
            }
            // Retries used up: the error is reported and every coroutine on this component stops.
            Debug.Log(vidAssetWWW.error);
            DATASET data = new DATASET();
            data.Add("message", "Fail to download video: " + _translateErrorMessage(vidAssetWWW.error));
            OutputParameter = data;
            UIEventDelegate.Execute(OnErrorDelegateList);
            StopAllCoroutines();
            yield break;
        }

        // Releases the slot and triggers completion once the count reaches the list size.
        downloadThread--;
        videoDownloadedCount++;
        if (videoDownloadedCount >= ResourceManager.GetVidInfo().Count)
        {
            StartCoroutine("_doneDownloadVideo");
        }
    }

    /// <summary>
    /// Saves the manifest once more, clears the thread count and marks videos done for the session
    /// before running the done list.
    /// </summary>
    IEnumerator _doneDownloadVideo()
    {
        Debug.Log("Done download video");
        GC.Collect();
        ResourceManager.SaveLocalManifest("Nornelia_Vid_Manifest", localVidVer);
        downloadThread = 0;
        _setProgress(1, "Please wait...");

        doneVidDownload = true;
        UIEventDelegate.Execute(OnDoneVideoDownloadDelegateList);
        yield break;
    }

    /// <summary>
    /// Picks a caption by how far along the step is: with four captions, 0.6 gives index floor(2.4)
    /// = 2 and 1.0 gives 4, clamped to 3. The chosen list needs at least one entry. The optional
    /// suffix shows the percent capped at 100 with three decimals, such as " (60.000%)".
    /// </summary>
    string _getLoadingText(float percent, LOADING_TEXT_TYPE type, bool includePercent = false)
    {
        List<string> arr = new List<string>();
        switch (type)
        {
            case LOADING_TEXT_TYPE.db:
                arr = LoadingDBText;
                break;
            case LOADING_TEXT_TYPE.asset:
                arr = LoadingAssetText;
                break;
            case LOADING_TEXT_TYPE.video:
                arr = VideoLoadingText;
                break;
        }
        int index = Mathf.Clamp(Mathf.FloorToInt(percent * arr.Count), 0, arr.Count - 1);
        return arr[index] + (includePercent ? " (" + (Mathf.Min(1, percent) * 100).ToString("0.000") + "%)" : string.Empty);
    }

    /// <summary>
    /// Passes the first loaded asset's text to the repo's own callback, or null when nothing was
    /// loaded.
    /// </summary>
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
            info.LoadCallback(info.ID, null);
        }
    }

    /// <summary>
    /// Loads the database straight from the DB bundle without downloading. PreTransition is started
    /// before the loads are issued so it is already waiting when they complete.
    /// </summary>
    void _startPreTransition()
    {
        _setProgress(0, "loading...");
        ResourceManager.LoadLocalManifest("Nornelia_Vid_Manifest", ref localVidVer);
        _dbLoadedCount = 0;
        StartCoroutine("PreTransition");
        var repoList = RepoManager.GetRepoInfo();
        int count = 0;
        int totalCount = repoList.Count;
        for (int i = 0; i < repoList.Count; i++)
        {
            var percent = (float)count / totalCount;
            _setProgress(percent, _getLoadingText(percent, LOADING_TEXT_TYPE.db, true));
            ResourceManager.Load(repoList[i].Path, "DB", false, _doneLoadDB, repoList[i], false);
        }
    }

    /// <summary>
    /// Waits at least one frame, and until _dbLoadedCount covers every repo, then fetches the video
    /// list and, if it parses, runs _getVideo and waits for it.
    /// </summary>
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

        string url = ConfigManager.VID_VERSION_LIST;
        if (!ConfigManager.READ_LOCAL_BUNDLE)
        {
            url += "?p=" + Helper.TimeStamp.ToString();
        }

        _setProgress(1, "checking additional data...");
        WWW vidWWW = new WWW(url);
        yield return vidWWW;
        if (vidWWW.error == null && ResourceManager.ReadVidInfo(vidWWW.text))
        {
            //do video check first
            yield return StartCoroutine("_getVideo", url);
        }
    }
}
