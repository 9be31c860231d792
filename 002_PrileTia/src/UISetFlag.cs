/*
 * Keeps process-wide boolean flags and counters in static dictionaries keyed by ID, shared by
 * every UISetFlag and by static callers. Instance methods act on this node's FlagID and record
 * FlagName, while static methods take the ID directly. Reading a missing ID returns false or zero
 * rather than throwing, and ClearAll empties the flags and counters.
 */
using System.Collections.Generic;
using UnityEngine;

public class UISetFlag : UINode {

    /// <summary>
    /// Flag没有重复的意思，Flag只是某一个点上进行的操作记录，灵活的配置Flag会有不同的效果
    /// 例如，配上IsTrue动作：按兵不动，Flag就起到了检测并停留的作用
    /// 例如，配上IsFalse动作：继续执行，Flag就会顺序执行，起到了管道的作用
    /// </summary>
	public int FlagID;
    public string FlagName;

    //Flag，字典
    public static Dictionary<int, bool> FlagDict = new Dictionary<int, bool>();

    /// <summary>
    /// 记录次数，主要用来限制使用次数，例如NPC对话中，只记录选择次数
    /// </summary>
    public static Dictionary<int, int> FlagCountDict = new Dictionary<int, int>();

    private static Dictionary<int, string> flagNameDict = new Dictionary<int, string>();

    public void AddFlagCount()
    {
        // Clamped at zero: a count set to -5 becomes 0 rather than -4, and a missing entry goes
        // from 0 to 1.
        FlagCountDict[FlagID] = Mathf.Max(0, CheckFlagCount(FlagID) + 1);
    }

    public void SubtractFlagCount()
    {
        // Never goes below zero: subtracting from 0 or from a missing ID stores 0.
        FlagCountDict[FlagID] = Mathf.Max(0, CheckFlagCount(FlagID) - 1);
    }

    public static void SetFlagCount(int id, int count)
    {
        // Stores the count as given with no clamp, so negative counts can be set here.
        FlagCountDict[id] = count;
    }

    public static void RemoveFlagCount(int id)
    {
        if (FlagCountDict.ContainsKey(id))
        {
            FlagCountDict.Remove(id);
        }
    }

    public static int CheckFlagCount(int flagID)
    {
        if (FlagCountDict.ContainsKey(flagID))
        {
            return FlagCountDict[flagID];
        }
        else
        {
            return 0;
        }
    }

    public void SetFlagTrue()
    {
        FlagDict[FlagID] = true;
        flagNameDict[FlagID] = FlagName;
    }

    public void SetFlagFalse()
    {
        FlagDict[FlagID] = false;
        flagNameDict[FlagID] = FlagName;
    }

    public void ToggleFlag()
    {
        // A missing ID reads as false, so the first toggle stores true.
        FlagDict[FlagID] = !CheckFlag(FlagID);
        flagNameDict[FlagID] = FlagName;
    }

    public static void SetFlag(int id, bool val, string name = "")
    {
        FlagDict[id] = val;
        flagNameDict[id] = name;
    }

    public static void RemoveFlag(int id)
    {
        if (FlagDict.ContainsKey(id))
        {
            FlagDict.Remove(id);
        }
    }

    public static bool CheckFlag(int flagID)
    {
        if (FlagDict.ContainsKey(flagID))
        {
            return FlagDict[flagID];
        }
        else
        {
            return false;
        }
    }

    public static void ClearAll()
    {
        FlagDict.Clear();
        FlagCountDict.Clear();
    }

    public static void PrintAllFlags()
    {
    }
}
