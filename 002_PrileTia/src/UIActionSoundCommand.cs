/*
 * Drives game audio from UI actions through AudioController. It plays and stops sounds or music by
 * a configured AudioID, copies fade times onto one category, and sets global, effects and music
 * volume. _onInit must run before SetSFXFadeInFadeOut, because _onInit is the only place
 * _audioCtrl is found. It takes the first GameObject in the incoming dataset's "result" list that
 * has an AudioController. The public volume setters apply a value through AudioController, either
 * to a category or globally, and then store it through ConfigManager. The Load…Pref methods
 * reapply the stored values without writing them back.
 */
using UnityEngine;
using System.Collections.Generic;


public class UIActionSoundCommand : UICommands
{
    /// <summary>
    /// SetSFXFadeInFadeOut copies these onto every sub-item of every item in the category named
    /// SFXCategoryName.
    /// </summary>
    public float FadeIn = 0;
    public float FadeOut = 0;
    public string AudioID;

    /// <summary>
    /// Stays null when no listed GameObject has an AudioController, and then SetSFXFadeInFadeOut
    /// does nothing. The play, stop and volume methods use AudioController's static calls and never
    /// read this field.
    /// </summary>
    protected AudioController _audioCtrl;

    /// <summary>
    /// Keys that the Set…VolumeByData methods read from an incoming DATASET.
    /// </summary>
    public string GlobalDataKey = "Global";
    public string SFXDataKey = "SFX";
    public string MusicDataKey = "Music";

    /// <summary>
    /// Category names passed to AudioController. The voice category is always set together with the
    /// effects category and shares its volume.
    /// </summary>
    public string SFXCategoryName = "SFX";
    public string VoiceCategoryName = "Voices";
    public string MusicCategoryName = "Music";


    /// <summary>
    /// Values applied by the parameterless Set…Volume methods.
    /// </summary>
    public float GlobalVolume = 1f;
    public float SFXVolume = 1f;
    public float MusicVolume = 1f;

    /// <summary>
    /// Marks init done and returns true whether or not a controller was found. The scan stops at
    /// the first GameObject in d["result"] with an AudioController, so any later ones are ignored.
    /// </summary>
    protected override bool _onInit(object parm)
    {
        if (parm != null && parm is DATASET)
        {
            DATASET d = parm as DATASET;
            if (d != null)
            {
                List<GameObject> list = (List<GameObject>)d["result"];
                for (int i = 0; i < list.Count; i++)
                {
                    _audioCtrl = list[i].GetComponent<AudioController>();
                    if (_audioCtrl != null)
                    {
                        break;
                    }
                }
            }
        }
        _doneInit = true;
        return true;
    }

    public void SetSFXFadeInFadeOut()
    {
        if(_audioCtrl == null) return;

        // Only the first category whose Name equals SFXCategoryName is changed. The break after it
        // skips any later category with the same name.
        for (int i = 0; i < _audioCtrl.AudioCategories.Length; i++)
        {
            if (_audioCtrl.AudioCategories[i].Name == SFXCategoryName)
            {
                AudioCategory cat = _audioCtrl.AudioCategories[i];
                for (int m = 0; m < cat.AudioItems.Length; m++)
                {
                    Debug.Log(cat.AudioItems[m].Name);
                    for (int n = 0; n < cat.AudioItems[m].subItems.Length; n++)
                    {
                        cat.AudioItems[m].subItems[n].FadeIn = FadeIn;
                        cat.AudioItems[m].subItems[n].FadeOut = FadeOut;
                    }
                }

                break;
            }
        }
    }

    public void PlayMusic()
    {

        if (string.IsNullOrEmpty(AudioID)) return;

        // Skipping the call while the ID is already playing keeps repeated UI triggers from
        // restarting the track.
        if (!AudioController.IsPlaying(AudioID))
        {
            AudioController.PlayMusic(AudioID);
        }
    }

    public void PlaySound()
    {

        if (string.IsNullOrEmpty(AudioID)) return;

        AudioController.Play(AudioID);
    }
    public void StopSound()
    {
        if (string.IsNullOrEmpty(AudioID)) return;

        AudioController.Stop(AudioID);

    }

    public static void PlayButtonClick()
    {
        AudioController.Play(ConfigManager.DEFAULT_BUTTON_CLICK_SOUND);
    }

    public static void PlaySoundByAudioID(string audioID)
    {
        PlaySoundByAudioIDWithTrans(audioID);
    }

    /// <summary>
    /// Returns null for a null or empty ID; otherwise it returns whatever Play returned, which may
    /// be null. The sound is moved to t's position only when both the AudioObject and t exist.
    /// </summary>
    public static AudioObject PlaySoundByAudioIDWithTrans(string audioID, Transform t = null)
    {
        if (!string.IsNullOrEmpty(audioID))
        {
            AudioObject ao = AudioController.Play(audioID);
            if (ao != null && t != null)
            {
                ao.transform.position = t.position;
            }


            return ao;
        }

        return null;

    }

    #region Settings related
    public void SetFXVolumeByData(object data)
    {
        if (data != null && data is DATASET)
        {
            DATASET d = (DATASET)data;

            if (d.ContainsKey(SFXDataKey))
            {
                // A value that is not a string becomes null through 'as' and, like an empty
                // string, keeps the default of 1. A non-numeric string makes Convert.ToSingle
                // throw FormatException. Parsing follows the current culture, so "0.5" reads as
                // 0.5 only where '.' is the decimal separator.
                string volStr = d[SFXDataKey] as string;
                Debug.Log("FX Vol: " + volStr);
                float vol = 1;
                if (!string.IsNullOrEmpty(volStr))
                {
                    vol = System.Convert.ToSingle(volStr);
                }
                // One effects value drives both the SFX and voice categories. It is then stored
                // through ConfigManager so that LoadSFXVolumePref can reapply it later.
                _setVolume(SFXCategoryName, vol);
                _setVolume(VoiceCategoryName, vol);

                ConfigManager.SetSFXVol(vol);

            }

        }
    }

    public void SetMusicVolumeByData(object data)
    {
        if (data != null && data is DATASET)
        {
            DATASET d = (DATASET)data;

            if (d.ContainsKey(MusicDataKey))
            {
                string volStr = d[MusicDataKey] as string;
                Debug.Log("Music Vol: " + volStr);
                float vol = 1;
                if (!string.IsNullOrEmpty(volStr))
                {
                    vol = System.Convert.ToSingle(volStr);
                }
                _setVolume(MusicCategoryName, vol);

                ConfigManager.SetMusicVol(vol);
            }

        }
    }

    public void SetGlobalVolumeByData(object data)
    {
        if (data != null && data is DATASET)
        {
            DATASET d = (DATASET)data;

            if (d.ContainsKey(GlobalDataKey))
            {
                string volStr = d[GlobalDataKey] as string;
                Debug.Log("Music Vol: " + volStr);
                float vol = 1;
                if (!string.IsNullOrEmpty(volStr))
                {
                    vol = System.Convert.ToSingle(volStr);
                }
                // Global volume goes to AudioController.SetGlobalVolume rather than to a category.
                AudioController.SetGlobalVolume(vol);

                ConfigManager.SetGlobalVol(vol);
            }

        }
    }


    /// <summary>
    /// Same effect as SetFXVolumeByData, but the value comes from the SFXVolume field instead of a
    /// dataset.
    /// </summary>
    public void SetFXVolume()
    {
        _setVolume(SFXCategoryName, SFXVolume);
        _setVolume(VoiceCategoryName, SFXVolume);
        ConfigManager.SetSFXVol(SFXVolume);

    }

    public void SetMusicVolume()
    {
        _setVolume(MusicCategoryName, MusicVolume);
        ConfigManager.SetMusicVol(MusicVolume);
    }

    public void SetGlobalVolume()
    {
        AudioController.SetGlobalVolume(GlobalVolume);
        ConfigManager.SetGlobalVol(GlobalVolume);
    }

    private void _setVolume(string category, float vol)
    {
        AudioController.SetCategoryVolume(category, vol);
    }


    /// <summary>
    /// Reapplies ConfigManager's stored effects volume to both the SFX and voice categories and
    /// writes nothing back.
    /// </summary>
    public void LoadSFXVolumePref()
    {
        _setVolume(SFXCategoryName, ConfigManager.SFX_VOL);
        _setVolume(VoiceCategoryName, ConfigManager.SFX_VOL);
    }


    public void LoadMusicVolumePref()
    {
        _setVolume(MusicCategoryName, ConfigManager.MUSIC_VOL);
    }


    public void LoadGlobalVolumePref()
    {
        AudioController.SetGlobalVolume(ConfigManager.GLOBAL_VOL);
    }
    #endregion

}
