/*
 * Wraps PlayerPrefs string storage: Set replaces any existing value and saves at once, Get returns
 * null for a missing key, and GetSet returns the stored value or stores and returns the given
 * default.
 */
namespace PrileTia.Nornelia.Preference
{
using UnityEngine;

public static class Preferences
{
    public static bool HasKey(string key)
    {
        // Any exception from PlayerPrefs is logged and treated as a missing key, so Get then
        // returns null.
        try
        {
            return PlayerPrefs.HasKey(key);
        }
        catch (System.Exception e)
        {
            global::Logger.Debug(e);
            return false;
        }
    }
    public static void Set(string key, string value)
    {
            if (HasKey(key))
            {
                Delete(key);
                global::Logger.Debug("Preferences >> Key was replaced " + key);
            }
        PlayerPrefs.SetString(key, value);
        PlayerPrefs.Save();
    }

    public static string Get(string key)
    {
            if (HasKey(key))
            {
                return PlayerPrefs.GetString(key);
            }
            return null;
    }

    public static void Delete(string key)
    {
        PlayerPrefs.DeleteKey(key);
    }

    public static string GetSet(string key, string value)
    {
        if (HasKey(key))
        {
            return Get(key);
        }
        Set(key, value);
        return value;
    }

    public static void Log(string message)
    {
    }
}
}
