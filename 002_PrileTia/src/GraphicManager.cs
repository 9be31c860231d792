/*
 * Keeps a pending screen resolution in static fields and the fullscreen choice in the UISetFlag
 * flag FlagID_IsFullscreen, loads both from PlayerPrefs, lets the UI change them, and writes them
 * back only in ApplySettings. The expected order is Init, then GetResolutionList to offer options
 * as "WIDTHxHEIGHT" text, then ChangeResolution or SetFullScreen to record a choice, then
 * ApplySettings to save and apply it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public static class GraphicManager
{
    private const string PrefResWidth = "Screenmanager Resolution Width";
    private const string PrefResHeight = "Screenmanager Resolution Height";
    private const string PrefResFullscreen = "Screenmanager Is Fullscreen mode";
    private const string PrefResQuality = "UnityGraphicsQuality";
    /// <summary>
    /// Pending resolution. PlayerPrefs.GetInt returns 0 for a missing key, so both start at 0 when
    /// nothing is saved.
    /// </summary>
    private static int width;
    private static int height;

    public static int FlagID_IsFullscreen = 12;
    /// <summary>
    /// Set by either setter. ApplySettings does nothing while it is false.
    /// </summary>
    private static bool _settingsChanged;

    public static void Init()
    {
        GetSavedSettings();
    }

    public static void GetFactorySettings()
    {
        width = PlayerPrefs.GetInt("Screenmanager Resolution Width");
        height = PlayerPrefs.GetInt("Screenmanager Resolution Height");
        UISetFlag.SetFlag(FlagID_IsFullscreen, PlayerPrefs.GetInt("Screenmanager Is Fullscreen mode") == 1, "IsFullscreen");
    }

    public static void GetSavedSettings()
    {
        width = PlayerPrefs.GetInt("Screenmanager Resolution Width");
        height = PlayerPrefs.GetInt("Screenmanager Resolution Height");
        UISetFlag.SetFlag(FlagID_IsFullscreen, PlayerPrefs.GetInt("Screenmanager Is Fullscreen mode") == 1, "IsFullscreen");
    }

    public static void ApplySettings()
    {
        if (_settingsChanged)
        {
            PlayerPrefs.SetInt("Screenmanager Resolution Width", width);
            PlayerPrefs.SetInt("Screenmanager Resolution Height", height);
            PlayerPrefs.SetInt("Screenmanager Is Fullscreen mode", UISetFlag.CheckFlag(FlagID_IsFullscreen) ? 1 : 0);
            // Saves to PlayerPrefs before applying. The fullscreen value comes from the flag, not
            // from a field.
            Screen.SetResolution(width, height, UISetFlag.CheckFlag(FlagID_IsFullscreen));
        }
    }

    public static List<DATASET> GetResolutionList()
    {
        List<DATASET> datasetList = new List<DATASET>();
        Resolution[] resolutions = Screen.resolutions;
        foreach (Resolution resolution in resolutions)
        {
            DATASET dataset = new DATASET();
            dataset.Add("resolution", resolution.width + "x" + resolution.height);
            datasetList.Add(dataset);
        }
        return datasetList;
    }

    public static void ChangeResolution( DATASET input )
    {
        if(input.ContainsKey("resolution"))
        {
            // Convert the string to a width and height
            string[] resolution = input["resolution"].ToString().Split('x');
            // Example: "1920x1080" splits into "1920" and "1080". Text without an 'x', or with
            // non-digits, makes these parses throw.
            width = int.Parse(resolution[0]);
            height = int.Parse(resolution[1]);
            _settingsChanged = true;
        }
    }

    public static void SetFullScreen(bool isFullscreen)
    {
        UISetFlag.SetFlag(FlagID_IsFullscreen, isFullscreen, String.Empty);
        _settingsChanged = true;
    }
}
