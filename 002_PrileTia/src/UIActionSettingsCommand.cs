/*
 * Bridges the settings UI to PlayerPrefs, ConfigManager and GraphicManager. At awake, the
 * PreferenceKey entries set in the inspector become an index-aligned key list plus reflected
 * ConfigManager field and property maps. SaveAllSetting and _getPreference later use that shared
 * index to write each stored string into PlayerPrefs and convert it into the matching static
 * ConfigManager member. Query handlers put their answer in OutputParameter and then run the
 * CmdDelegateList delegates. Action handlers such as ChangeResolution or SaveSetting only write
 * and set no output. _onAwake must have run before the save and load handlers, because the lists
 * it fills start empty.
 */
using UnityEngine;
using System;
using System.Reflection;
using System.Collections.Generic;
using PrileTia.Nornelia;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Util;

public class UIActionSettingsCommand : UICommands
{
    /// <summary>
    /// SavePrefKey has two roles. SaveSetting treats it as the name of a DATASET entry whose value
    /// is the PlayerPrefs key. SaveToPlayerPref, GetPlayerPref, HasPlayerPref and ClearPlayerPref
    /// use its value directly as the PlayerPrefs key.
    /// </summary>
    public string SavePrefKey = "saveprefkey";
    /// <summary>
    /// In SaveSetting this is also the name of a DATASET entry. SaveToPlayerPref writes it as the
    /// literal value, and the Int and Float variants parse it.
    /// </summary>
    public string SavePrefVal = "saveprefvalue";
    /// <summary>
    /// Name of the DATASET entry that holds a ConfigManager member name for SaveSetting;
    /// SaveSetting only looks up fields with it, not properties.
    /// </summary>
    public string SavePrefConfigKey = "saveprefconfig";
    public List<UIDataSetSerialize> PreferenceKey = new List<UIDataSetSerialize>();
    /// <summary>
    /// In GetPlayerPref, GetAsInt takes precedence over GetAsFloat; with neither set, the
    /// preference is read as a string.
    /// </summary>
    public bool GetAsInt = false;
    public bool GetAsFloat = false;
    /// <summary>
    /// These two flags shape the type of "result" in GetPlayerPref and have no effect while
    /// GetAsFloat is the active mode.
    /// </summary>
    public bool ValIsInt = false;
    public bool ValIsBool = false;
    
    private Type _configClassType;
    /// <summary>
    /// _prefKeyList, _configFieldDict and _configPropertyDict run in parallel: position i in the
    /// list and key i in both dictionaries all describe PreferenceKey[i].
    /// </summary>
    private List<string> _prefKeyList = new List<string>();
    private Dictionary<int, FieldInfo> _configFieldDict = new Dictionary<int, FieldInfo>();
    private Dictionary<int, PropertyInfo> _configPropertyDict = new Dictionary<int, PropertyInfo>();
    
    /// <summary>
    /// Every index gets an entry in both dictionaries, null when the entry has no member name,
    /// names the other member kind, or reflection finds nothing; so for each i at most one
    /// dictionary holds a non-null member. Duplicate Key values are kept in the list, but
    /// SaveAllSetting resolves a key with IndexOf, so only the first duplicate's member is used
    /// there.
    /// </summary>
    protected override void _onAwake()
    {
        FieldInfo _fi = null;
        PropertyInfo _pi = null;

        _configClassType = typeof(ConfigManager);
        for (int i = 0; i < PreferenceKey.Count; i++)
        {
            _prefKeyList.Add(PreferenceKey[i].Key);
            _pi = null;
            _fi = null;
            if (!string.IsNullOrEmpty(PreferenceKey[i].Value))
            {
                if (PreferenceKey[i].IsProperty)
                {
                    _pi = _configClassType.GetProperty(PreferenceKey[i].Value);
                }
                else
                {
                    _fi = _configClassType.GetField(PreferenceKey[i].Value);
                }
            }
            _configPropertyDict.Add(i, _pi);
            _configFieldDict.Add(i, _fi);
        }

        base._onAwake();
    }

    public void GetLanguageList()
    {
        OutputParameter = LanguageManager.GetLanguageList();

        UIEventDelegate.Execute(CmdDelegateList);
    }

    public void ChangeLanguage(object parm)
    {
        if (parm != null && parm is DATASET)
        {
            DATASET _data = (DATASET)parm;
            // The language id is read from "id", as CheckIsSelected_Language reads it.
            if (_data.ContainsKey("id"))
            {
                ConfigManager.SetLanguage(int.Parse(_data["id"].ToString()));
            }
        }
    }

    public void CheckIsSelected_Language(object parm)
    {
        if (parm != null && parm is DATASET)
        {
            DATASET _data = (DATASET)parm;
            int _langID = 0;
            bool _isSelected = false;
            if (_data.ContainsKey("id"))
            {
                _langID = int.Parse(_data["id"].ToString());
                _isSelected = _langID == ConfigManager.GAME_LANGUAGE;
            }
            
            // The incoming DATASET itself is modified and echoed back as output. comparebool is
            // false when "id" is absent or differs from ConfigManager.GAME_LANGUAGE.
            if (_data.ContainsKey("comparebool"))
            {
                _data["comparebool"] = _isSelected;
            }
            else
            {
                _data.Add("comparebool", _isSelected);
            }
            OutputParameter = _data;

            UIEventDelegate.Execute(CmdDelegateList);
        }
    }

    public void GetResolutionList()
    {
        OutputParameter = GraphicManager.GetResolutionList();

        UIEventDelegate.Execute(CmdDelegateList);
    }
    
    public void ChangeResolution(object parm)
    {
        if (parm != null && parm is DATASET)
        {
            DATASET _data = (DATASET)parm;
            GraphicManager.ChangeResolution(_data);
        }
    }

    public void SetFullscreen(object parm)
    {
        if (parm != null && parm is DATASET)
        {
            DATASET _data = (DATASET)parm;
            if (_data.ContainsKey("fullscreen"))
            {
                // object.Equals compares against the string "True", so only a stored string equal
                // to "True" enables fullscreen; any other value gives false.
                bool _isFull = _data["fullscreen"].Equals("True");
                GraphicManager.SetFullScreen(_isFull);
            }
        }
    }

    public void SaveSetting(object parm)
    {
        if (parm != null && parm is DATASET)
        {
            DATASET _data = (DATASET)parm;
            string _prefKey = null;
            string _prefVal = null;
            string _prefConfigKey = null;
            FieldInfo _fi;

            if (_data.ContainsKey(SavePrefKey))
            {
                _prefKey = (string)_data[SavePrefKey];
            }

            if (_data.ContainsKey(SavePrefVal))
            {
                _prefVal = (string)_data[SavePrefVal];
            }

            if (_data.ContainsKey(SavePrefConfigKey))
            {
                _prefConfigKey = (string)_data[SavePrefConfigKey];
            }

            // Nothing is saved unless both the key and the value are non-empty. The ConfigManager
            // update is optional and happens only after the PlayerPrefs write. Convert.ChangeType
            // turns the string into the field's type, so "60" written to an int field becomes 60.
            if (!string.IsNullOrEmpty(_prefKey) && !string.IsNullOrEmpty(_prefVal))
            {
                PlayerPrefs.SetString(_prefKey, _prefVal);
                if (!string.IsNullOrEmpty(_prefConfigKey))
                {
                    // GetField finds public fields only, and the null target passed to SetValue
                    // means the field must be static.
                    _fi = _configClassType.GetField(_prefConfigKey);
                    if (_fi != null)
                    {
                        _fi.SetValue(null, Convert.ChangeType(_prefVal, _fi.FieldType));
                    }
                }
            }
        }
    }

    public void SaveAllSetting(object parm)
    {
        if (parm != null && parm is DATASET)
        {
            DATASET _data = (DATASET)parm;
            string _prefKey = null;
            string _prefVal = null;
            int _index = 0;
            // Entries whose key is not listed in PreferenceKey are ignored, and so are listed
            // entries with an empty value.
            foreach (var pair in _data)
            {
                if (_prefKeyList.Contains(pair.Key))
                {
                    _index = _prefKeyList.IndexOf(pair.Key);
                    _prefKey = pair.Key;
                    _prefVal = (string)pair.Value;
                    if (!string.IsNullOrEmpty(_prefKey) && !string.IsNullOrEmpty(_prefVal))
                    {
                        PlayerPrefs.SetString(_prefKey, _prefVal);
                        if (_configFieldDict.ContainsKey(_index) && _configFieldDict[_index] != null)
                        {
                            _configFieldDict[_index].SetValue(null, Convert.ChangeType(_prefVal, _configFieldDict[_index].FieldType));
                        }
                        if (_configPropertyDict.ContainsKey(_index) && _configPropertyDict[_index] != null)
                        {
                            _configPropertyDict[_index].SetValue(null, Convert.ChangeType(_prefVal, _configPropertyDict[_index].PropertyType), null);
                        }
                    }
                }
            }
        }

        // This call sits outside the parm check, so graphics settings are applied even when parm
        // is null or not a DATASET.
        GraphicManager.ApplySettings();
    }

    public void GetSettings()
    {
        OutputParameter = _getPreference();

        UIEventDelegate.Execute(CmdDelegateList);
    }

    /// <summary>
    /// Reads back every configured key present in PlayerPrefs. As a side effect it pushes each
    /// non-empty value into its ConfigManager field or property, so GetSettings also reloads
    /// config. A key stored with an empty string is still returned but not applied. A key absent
    /// from PlayerPrefs is left out of the result.
    /// </summary>
    private DATASET _getPreference()
    {
        DATASET _dataSet = new DATASET();

        string _outString = null;
        for (int i = 0; i < _prefKeyList.Count; i++)
        {
            if (PlayerPrefs.HasKey(_prefKeyList[i]))
            {
                _outString = PlayerPrefs.GetString(_prefKeyList[i]);
                if (!string.IsNullOrEmpty(_outString))
                {
                    if (_configFieldDict.ContainsKey(i) && _configFieldDict[i] != null)
                    {
                        _configFieldDict[i].SetValue(null, Convert.ChangeType(_outString, _configFieldDict[i].FieldType));
                    }
                    if (_configPropertyDict.ContainsKey(i) && _configPropertyDict[i] != null)
                    {
                        _configPropertyDict[i].SetValue(null, Convert.ChangeType(_outString, _configPropertyDict[i].PropertyType), null);
                    }
                }
                _dataSet.Add(_prefKeyList[i], _outString);
            }
        }

        return _dataSet;
    }

    public void ApplySettings()
    {
        GraphicManager.ApplySettings();
    }

    public void RevertToFactorySettings()
    {
        GraphicManager.GetFactorySettings();
    }

    public void RevertToSavedSettings()
    {
        GraphicManager.GetSavedSettings();
    }

    public void HasPlayerPref()
    {
        DATASET _data = new DATASET();
        // Only tests that the key exists, not what it holds.
        _data.Add("comparebool", PlayerPrefs.HasKey(SavePrefKey));

        OutputParameter = _data;

        UIEventDelegate.Execute(CmdDelegateList);
    }

    public void ClearPlayerPref()
    {
        PlayerPrefs.DeleteKey(SavePrefKey);
    }

    public void ClearAllPlayerPref()
    {
        // Removes every stored preference, including those written by SaveSetting and
        // SaveAllSetting.
        PlayerPrefs.DeleteAll();
    }

    public void SaveToPlayerPref()
    {
        PlayerPrefs.SetString(SavePrefKey, SavePrefVal);
    }

    public void SaveToPlayerPrefInt()
    {
        int _outVal = 0;
        // A value that fails to parse leaves _outVal at 0, so "abc" is saved as 0.
        int.TryParse(SavePrefVal, out _outVal);
        PlayerPrefs.SetInt(SavePrefKey, _outVal);
    }

    public void SaveToPlayerPrefFloat()
    {
        float _outVal = 0;
        // Same fallback as the int variant: an unparsable value is stored as 0.
        float.TryParse(SavePrefVal, out _outVal);
        PlayerPrefs.SetFloat(SavePrefKey, _outVal);
    }

    public void GetPlayerPref()
    {
        DATASET _data = new DATASET();
        string _outString = string.Empty;
        int _outInt = 0;
        float _outFloat = 0;
        bool _outBool = false;

        // Wraps the preference stored at SavePrefKey under "result". In int mode ValIsBool wins
        // over ValIsInt, and any nonzero int becomes true: 1 gives true, 0 gives false. With
        // neither flag the int is returned as its string.
        if (GetAsInt)
        {
            _outInt = GetPlayerPrefInt();
            if (ValIsBool) // to be used for the 'full screen' settings, because the unity shit doesn't have the 'fullscreen' property
            {
                _outBool = Convert.ToBoolean(_outInt);
                _data.Add("result", _outBool);
            }
            else if (ValIsInt)
            {
                _data.Add("result", _outInt);
            }
            else
            {
                _data.Add("result", _outInt.ToString());
            }
        }
        else if (GetAsFloat)
        {
            _outFloat = GetPlayerPrefFloat();
            _data.Add("result", _outFloat);
        }
        else
        {
            _outString = GetPlayerPrefString();
            // In string mode ValIsInt wins over ValIsBool. An empty or missing value becomes 0 or
            // false, and Convert.ToBoolean accepts "True" or "False" in any letter case.
            if (ValIsInt || ValIsBool)
            {
                if (ValIsInt)
                {
                    _outInt = string.IsNullOrEmpty(_outString) ? 0 : Convert.ToInt32(_outString);
                    _data.Add("result", _outInt);
                }
                else if (ValIsBool)
                {
                    _outBool = string.IsNullOrEmpty(_outString) ? false : Convert.ToBoolean(_outString);
                    _data.Add("result", _outBool);
                }
            }
            else
            {
                _data.Add("result", _outString);
            }
        }

        OutputParameter = _data;
        
        UIEventDelegate.Execute(CmdDelegateList);
    }



    /// <summary>
    /// Each getter returns its type's default when the key is absent: an empty string, 0 or 0f.
    /// </summary>
    public string GetPlayerPrefString()
    {
        return PlayerPrefs.HasKey(SavePrefKey) ? PlayerPrefs.GetString(SavePrefKey) : string.Empty;
    }

    public int GetPlayerPrefInt()
    {
        return PlayerPrefs.HasKey(SavePrefKey) ? PlayerPrefs.GetInt(SavePrefKey) : 0;
    }

    public float GetPlayerPrefFloat()
    {
        return PlayerPrefs.HasKey(SavePrefKey) ? PlayerPrefs.GetFloat(SavePrefKey) : 0;
    }

}
