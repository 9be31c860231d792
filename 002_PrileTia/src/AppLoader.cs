/*
 * Initializes the config, graphic and repo managers in that order, then runs the virtual _load
 * step, which by default finishes at once. Subclasses override _load, report progress through
 * _setProgress, and finish by reaching _doneLoading. That call fires the static AppLoadedEvent
 * when RaiseAppLoadedEvent allows, then runs the OnAppLoaded delegate list.
 */
using System.Collections.Generic;
using PrileTia.Nornelia;
using UnityEngine;

/// <summary>
///     Main app loader
/// </summary>
public class AppLoader : UINode
{
    public delegate void AppLoadedEventHandler();

    public UISlider ProgressBar;
    public UILabel MessageLabel;

    #region UI delegates

    [HideInInspector] public List<UIEventDelegate> OnServerStateUnknownDelegateList = new List<UIEventDelegate>();
    [HideInInspector] public List<UIEventDelegate> OnErrorDelegateList = new List<UIEventDelegate>();
    [HideInInspector] public List<UIEventDelegate> OnVideoUpdateDelegateList = new List<UIEventDelegate>();
    [HideInInspector] public List<UIEventDelegate> OnBundleUpdateDelegateList = new List<UIEventDelegate>();
    [HideInInspector] public List<UIEventDelegate> OnClientOutdatedDelegateList = new List<UIEventDelegate>();
    [HideInInspector] public List<UIEventDelegate> OnDoneBundleDownloadDelegateList = new List<UIEventDelegate>();
    [HideInInspector] public List<UIEventDelegate> OnDoneVideoDownloadDelegateList = new List<UIEventDelegate>();
    [HideInInspector] public List<UIEventDelegate> OnAppLoadedDelegateList = new List<UIEventDelegate>();

    #endregion

    /// <summary>
    /// Static, so every loader instance shares the one count that DBLoaded increments.
    /// </summary>
    protected static int _dbLoadedCount;

    /// <summary>
    ///     raise this event when the app is loaded
    /// </summary>
    public bool RaiseAppLoadedEvent = true;

    /// <summary>
    /// Static, so handlers stay attached across loader instances. It is raised only when it has
    /// subscribers.
    /// </summary>
    public static event AppLoadedEventHandler AppLoadedEvent;

    public void StartLoad()
    {
        ConfigManager.Init();
        GraphicManager.Init();
        RepoManager.Init();

        _load();
    }

    public void DoneLoad()
    {
        _doneLoading();
    }

    protected void _setProgress(float progress, string msg)
    {
        if (ProgressBar != null)
        {
            // Clamped to the slider's range, so 1.4 shows as 1. The bar is hidden while progress
            // is zero or negative.
            ProgressBar.value = Mathf.Clamp(progress, 0f, 1f);
            ProgressBar.gameObject.SetActive(progress > 0f);
        }

        if (MessageLabel != null)
        {
            MessageLabel.text = msg;
        }
    }

    /// <summary>
    /// An override must end by calling _doneLoading or DoneLoad, or no loaded notification is sent.
    /// </summary>
    protected virtual void _load()
    {
        _doneLoading();
    }

    protected void _doneLoading()
    {
        if (RaiseAppLoadedEvent && AppLoadedEvent != null)
        {
            AppLoadedEvent();
        }

        // Runs even when the static event is suppressed.
        UIEventDelegate.Execute(OnAppLoadedDelegateList);
    }

    public static void DBLoaded()
    {
        _dbLoadedCount++;
    }
}
