/*
 * Resolves localized text from RepoManager data. A message's "language" rows form a list that is
 * indexed by ConfigManager.GAME_LANGUAGE, clamped to the list's bounds. GetString then fills
 * placeholders according to the shape of its parameter. SetLanguage passes a chosen dataset value
 * to ConfigManager.SetLanguage, which raises LanguageChange.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class LanguageManager
{
    public static void SetLanguage( string prefKey, object parm )
    {
        // A parm that is not a DATASET, or that lacks prefKey, is ignored. Convert.ToInt32 accepts
        // both numeric strings and boxed numbers.
        if (parm is DATASET)
        {
            DATASET dataset = (DATASET)parm;
            if (dataset.ContainsKey(prefKey))
            {
                int languageID = Convert.ToInt32(dataset[prefKey]);
                ConfigManager.SetLanguage( languageID );
            }
        }
    }

    public static List<DATASET> GetLanguageList()
    {
        return RepoManager.GetRepoData( RepoManager.Instance.LanguageRepoID );
    }

    /// <summary>
    /// id = message repo
    /// </summary>
    public static string GetString( Int32 id, object parm = null)
    {
        string temp = string.Empty;
        temp = ExtractFromLanguage(RepoManager.GetRepoDataTableList(RepoManager.Instance.MessageRepoID, id, "language"));
        if (parm != null)
        {
            // The object[] form needs at least two entries: [0] a boxed char and [1] a
            // List<string>. The overload below builds exactly this. A shorter array leaves the
            // text unchanged.
            if (parm is object[])
            {
                object[] objs = (object[])parm;
                if (objs != null && objs.Length > 1)
                {
                    char replaceChar = (char)objs[0];
                    List<string> strList = (List<string>)objs[1];
                    temp = ReplaceCharWithString(temp, strList, replaceChar);
                }
            }
            if (parm is List<object>)
            {
                // With a List<object>, the message text is expected to use {0}, {1} style
                // placeholders.
                temp = String.Format(temp, ((List<object>)parm).ToArray());
            }
            if (parm is Dictionary<string, object>)
            {
                temp = Helper.FormatFromDictionary(temp, (Dictionary<string, object>)parm);
            }
        }
        return temp;
    }

    public static string GetString( Int32 id, char replaceChar, List<string> values )
    {
        return GetString(id, new object[] { replaceChar, values });
    }

    public static string ExtractFromLanguage(List<DATATABLE> dataTable)
    {
        string temp = String.Empty;
        if (dataTable != null && dataTable.Count > 0)
        {
            // Example: GAME_LANGUAGE 3 with only 2 rows clamps to index 1, the last row.
            int activeIndex = Mathf.Clamp(ConfigManager.GAME_LANGUAGE, 0, dataTable.Count - 1);
            temp = dataTable[activeIndex].GetValue("value");
        }
        return temp;
    }
    public static string ExtractFromEnglishLanguage(List<DATATABLE> dataTable)
    {
        string temp = String.Empty;
        if (dataTable != null && dataTable.Count > 0)
        {
            // Always takes row 0, whatever GAME_LANGUAGE is set to.
            temp = dataTable[0].GetValue("value");
        }
        return temp;
    }

    public static string ReplaceCharWithString(string input, List<string> values, char charToReplace = '#')
    {
        string finalText = String.Empty;
        // Example: "Hi # has # gems" with ["Ann","5"] splits into three pieces and becomes "Hi Ann
        // has 5 gems". When values has as many entries as there are pieces, the last value is
        // appended after the final piece.
        string[] words = input.Split(charToReplace);
        for (int i = 0; i < words.Length; i++)
        {
            finalText += words[i];
            if (values != null && i < values.Count)
                finalText += values[i];
        }
        return finalText;
    }

}
