/*
 * Static utilities shared across the client: platform and connectivity checks, server-to-local
 * time conversion, byte and string conversion, email validation, layer and path helpers, and
 * sorting and placeholder formatting for DATASET data. ConvertDatasetToDateTime parses server
 * times from DATASET rows, and ConvertToLocalTime shifts them by adding ServerTimeDifference,
 * which callers must set. The expiry checks build on both. Email validation passes state from its
 * regex callback back to IsValidEmail through a static flag.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Holoville.HOTween;
using PrileTia.Nornelia.Domain;
using Color = UnityEngine.Color;
using Object = UnityEngine.Object;

public static class Helper {
    /// <summary>
    /// This offset is added to server times to get local times. It stays zero, leaving server times
    /// unchanged, until it is set.
    /// </summary>
    private static TimeSpan _serverTimeDifference = TimeSpan.Zero;
    
    public static bool HasInternet
    {
        // Reports only the platform reachability flag, not whether any particular server can be
        // reached.
        get { return Application.internetReachability != NetworkReachability.NotReachable; }
    }

    public static bool HasWiFi
    {
        get {
            return Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork;
        }
    }

    public static bool IsAndroid { get { return Application.platform == RuntimePlatform.Android; } }
    public static bool IsIOS { get { return Application.platform == RuntimePlatform.IPhonePlayer; } }
    public static bool IsMobile { get { return IsAndroid || IsIOS; } }

    public static long TimeStamp
    {
        get
        {
            DateTime jan1st1970 = new DateTime(1970, 1, 1);
            // Gives whole seconds since the Unix epoch in UTC. The milliseconds are cast to long
            // and then divided with integer division, so 1500 ms becomes 1.
            return (long)(DateTime.UtcNow - jan1st1970).TotalMilliseconds / 1000;
        }
    }



    public static TimeSpan ServerTimeDifference { get { return _serverTimeDifference; } set { _serverTimeDifference = value; } }

    public static long GetDiskSpace()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            AndroidJavaObject stats = new AndroidJavaObject("android.os.StatFs", Application.persistentDataPath);
            // Free bytes equal block size times available blocks. The cast to long before
            // multiplying matters: 4096 times 1,000,000 is 4,096,000,000, which would overflow an
            // int. Other platforms return 0.
            long freeBytes = stats.Call<int>("getBlockSize") * (long)stats.Call<int>("getAvailableBlocks");

            return freeBytes;
        }else
        {
            return 0;
        }
    }

    public static byte[] ConvertStringToByteArray(string str)
    {
        if (string.IsNullOrEmpty(str))
            return null;

        // Copies the raw UTF-16 code units at two bytes per char, so "ab" gives 4 bytes. Null or
        // empty input returns null.
        byte[] bytes = new byte[str.Length * sizeof(char)];
        System.Buffer.BlockCopy(str.ToCharArray(), 0, bytes, 0, bytes.Length);
        return bytes;
    }

    public static string ConvertByteArrayToString(byte[] bin)
    {
        // Reverses the conversion above. A trailing odd byte is dropped, so 5 bytes give 2 chars.
        char[] chars = new char[bin.Length / sizeof(char)];
        Buffer.BlockCopy(bin, 0, chars, 0, chars.Length * sizeof(char));
        return new string(chars);
    }

    /*
     * StringToDateTime
     * Every serverTime is in the form of utc time and string of year,month,day,hour,min,sec,milli  
    */

    public static DateTime ConvertDatasetToDateTime(string key, DATASET data, out bool success)
    {
        // A string value is split on commas into up to seven ints in the order year, month, day,
        // hour, minute, second, millisecond. Missing or unparsable parts stay 0, and parts beyond
        // the seventh are ignored. A stored DateTime is returned as it is.
        if (data.ContainsKey(key) && data[key] != null)
        {
            if (data[key] is string)
            {
                string dateTimeStr = data[key].ToString();
                string[] dateTimeChunks = dateTimeStr.Split(',');
                int[] dateValues = new int[7];
                for (int i = 0; i < dateTimeChunks.Length && i < dateValues.Length; i++)
                {
                    int.TryParse(dateTimeChunks[i].Trim(), out dateValues[i]);
                }

                success = true;
                return new DateTime(dateValues[0], dateValues[1], dateValues[2], dateValues[3], dateValues[4], dateValues[5], dateValues[6], DateTimeKind.Utc);
            }
            else if(data[key] is DateTime){
            	success = true;
				return (DateTime)data[key];
            }
        }

        success = false;
        // This fallback is only a placeholder, so callers must check success.
        return DateTime.Now;
    }


    
    public static DateTime ConvertToLocalTime(DateTime servertime)
    {
        return servertime.Add(ServerTimeDifference);
    }

    /// <summary>
    /// Returns DateTime.Now when the key is missing or its value cannot be parsed.
    /// </summary>
    public static DateTime ConvertDatsetToLocalTime(string key, DATASET data)
    {
        if (data.ContainsKey(key) && data[key] != null)
        {
            bool success = false;
            DateTime serverTime = ConvertDatasetToDateTime(key, data, out success);
            if (success)
            {
                return ConvertToLocalTime(serverTime);
            }
        }

        return DateTime.Now;
    }

    public static bool ServerTimeExpired(DateTime servertime)
    {
        DateTime local = ConvertToLocalTime(servertime);
        // A server time counts as expired once local now reaches it after the offset is applied.
        return DateTime.Now >= local;
    }

    public static bool ServerTimeDatasetExpired(string key, DATASET data)
    {
        bool success = false;
        DateTime servertime = ConvertDatasetToDateTime(key, data, out success);
        if (success)
        {
            return ServerTimeExpired(servertime);
        }

        // A missing or unparsable value counts as not expired.
        return false;
    }

    public static bool LocalTimeExpired(DateTime localTime)
    {
        return DateTime.Now >= localTime;
    }

    public static bool LocalTimeDatasetExpired(string key, DATASET data)
    {
        bool success = false;
        // Here the stored value is treated as already local, and no server offset is applied.
        DateTime servertime = ConvertDatasetToDateTime(key, data, out success);
        if (success)
        {
            return LocalTimeExpired(servertime);
        }

        return false;
    }
    
    public static string TimeSpanToCustomString(TimeSpan ts, string dayStr = "d")
    {
        string hourStr = ts.Hours < 10 ? "0" + ts.Hours : ts.Hours.ToString();
        string minStr = ts.Minutes < 10 ? "0" + ts.Minutes : ts.Minutes.ToString();
        string secStr = ts.Seconds < 10 ? "0" + ts.Seconds : ts.Seconds.ToString();
        // Gives days, then dayStr, then zero-padded hours, minutes and seconds. For example, 1 day
        // 2 h 3 min 4 s gives "1d02:03:04".
        return ts.Days + dayStr + hourStr + ":" + minStr + ":" + secStr;
    }

    /// <summary>
    /// Returns full CLR type names such as "System.Int32". Any other DATA_TYPE returns an empty
    /// string.
    /// </summary>
    public static string GetDataTypeString(DATA_TYPE dataType)
    {
        switch (dataType)
        {
            case DATA_TYPE.STRING:
                return typeof(string).ToString();

            case DATA_TYPE.INT:
                return typeof(Int32).ToString();

            case DATA_TYPE.FLOAT:
                return typeof(Single).ToString();

        }

        return string.Empty;
    }

    public static bool IsDigitsOnly(string str)
    {
        foreach (char c in str)
        {
            // Only ASCII '0' to '9' pass, and an empty string returns true.
            if (c < '0' || c > '9')
                return false;
        }

        return true;
    }

    public static void HandleSequenceOnPause(Sequence seq, bool paused)
    {
        // Does nothing for a null or completed sequence. Unpausing calls Play only if the sequence
        // reports that it is paused.
        if (seq == null || seq.isComplete)
            return;

        if (paused)
        {
            seq.Pause();
        }
        else
        {
            if (seq.isPaused)
            {
                seq.Play();
            }
        }
    }

    /// <summary>
    /// DomainMapper sets this flag during Regex.Replace. IsValidEmail resets it at the start of
    /// each call and reads it afterwards.
    /// </summary>
    static bool _emailInvalid = false;

    public static bool IsValidEmail(string strIn)
    {
        _emailInvalid = false;

        if (string.IsNullOrEmpty(strIn))
            return false;

        // Use IdnMapping class to convert Unicode domain names. 
        strIn = strIn.Trim();
        // Everything from the first '@' to the end is passed to DomainMapper, which turns the
        // domain into its ASCII form.
        strIn = Regex.Replace(strIn, @"(@)(.+)$", DomainMapper);
        if (_emailInvalid)
            return false;

        // With no configured pattern, any address that passed the domain conversion is accepted.
        if (string.IsNullOrEmpty(ConfigManager.EMAIL_REGEX))
            return true;

        return Regex.IsMatch(strIn, ConfigManager.EMAIL_REGEX, RegexOptions.IgnoreCase);
    }

    private static string DomainMapper(Match match)
    {
        System.Globalization.IdnMapping idn = new System.Globalization.IdnMapping();

        // IdnMapping class with default property values. 
        string domainName = match.Groups[2].Value;
        try
        {
            domainName = idn.GetAscii(domainName);
        }
        catch (ArgumentException)
        {
            // IdnMapping.GetAscii throws ArgumentException for a domain it cannot convert. The
            // exception is turned into the invalid flag, and the domain text is kept unchanged.
            _emailInvalid = true;
        }
        return match.Groups[1].Value + domainName;
    }

    public static void SetTransformHierarchyLayer(Transform obj, int layerIndex)
    {
        obj.gameObject.layer = layerIndex;

        // GetComponentsInChildren includes obj itself but, by default, skips inactive children, so
        // their layer is left unchanged.
        Transform[] list = obj.GetComponentsInChildren<Transform>();
        for (int i = 0; i < list.Length; i++)
            list[i].gameObject.layer = layerIndex;
    }

    public static string StripPath(string path){
    	// For example "a/b/c" gives "c", a path ending in '/' gives "", and a path with no '/' is
    	// returned unchanged.
    	string[] pathSplit = path.Split('/');
    	if(pathSplit.Length > 1){
    		return pathSplit[pathSplit.Length-1];
    	}

    	return path;
    }

    public static Color FromColor3(this Color3 color)
	{
		// Scales 0–255 channels to 0–1 with full alpha, so 255,128,0 gives about 1, 0.502, 0.
		return new Color(color.r/255f, color.g/255f, color.b/255f, 1f);
	}

    /// <summary>
    /// Sorts the list in place, ascending by the integer value under key, and returns the same list
    /// instance. For example, keys 3, 1, 2 become the order 1, 2, 3. The list is left unchanged if
    /// a key value repeats, if only some entries have the key, or if none do.
    /// </summary>
    public static List<DATASET> SortListByKey(List<DATASET> input, string key){
        DATASET[] sortedList = input.ToArray();

        Dictionary<int, DATASET> dict = new Dictionary<int, DATASET>();
        List<int> idList = new List<int>();
        int id = -1;
        for (int i = 0; i < input.Count; i++)
        {
            if(input[i].ContainsKey(key))
            {
                id = Convert.ToInt32(input[i][key]);
                if(dict.ContainsKey(id))
                {
                    //Duplicate index key
                    return input;
                }

                idList.Add(id);
                dict[id] = input[i];
            }
        }

        if(idList.Count > 0)
        {
            if(idList.Count != input.Count)
            {
                //Sequence not complete
                return input;
            }

            idList.Sort(_order);
            for (int i = 0; i < idList.Count; i++)
            {
                sortedList[i] = dict[idList[i]];
            }

            input.Clear();
            input.AddRange(sortedList);
        }

        return input;
    }

    static int _order(int id1, int id2)
    {
        if(id1 > id2)
        {
            return 1;
        }
        else if(id1 < id2)
        {
            return -1;
        }
        return 0;
    }

    /// <summary>
    /// Replaces each "{key}" with the value's ToString(). For example, "{n} left" with n = 3 gives
    /// "3 left". Pairs with a null value are skipped, so their placeholders stay in the text.
    /// </summary>
    public static string FormatFromDictionary(this string formatString, Dictionary<string, object> valueDict)
    {
        int valueIndex = 0;
        System.Text.StringBuilder sb = new System.Text.StringBuilder(formatString);
        Dictionary<string, int> formatParameters = new Dictionary<string, int>();
        foreach (KeyValuePair<string, object> pair in valueDict)
        {
            if(pair.Key != null && pair.Value != null)
            {
                sb = sb.Replace("{" + pair.Key + "}", pair.Value.ToString());
                formatParameters.Add(pair.Key, valueIndex);
                valueIndex++;
            }
        }

        return sb.ToString();
    }

}
