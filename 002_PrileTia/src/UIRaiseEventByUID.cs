/*
 * Extends UIRaiseEvent so each raise carries a long UID as well as an ID, which lets
 * UIActionEventListenerByUID instances that share an ID tell events apart. The UID comes from the
 * inspector value at awake, and init data under UIDKey can replace it. The overridden instance
 * methods send only on the UID events, so plain ID listeners don't hear them.
 */
using UnityEngine;

/// <summary>
/// 事件触发器（通过UID区别同一ID）
/// </summary>
public class UIRaiseEventByUID : UIRaiseEvent
{
    /// <summary>
    /// 待触发事件的UID
    /// </summary>
    //如果存在相同ID的监听器，可以通过UID相互区分
    //监听该事件时，只有当ID/UID同时满足条件时，才触发监听器相应
    public int UID;

    //依赖项（输入）
    private long _UID;

    public string UIDKey = "UID";

    public delegate void UIActionEventHandlerByUID(int id, long UID, GameObject owner);

    public static event UIActionEventHandlerByUID ActionEventByUID;

    public delegate void UIActionEventHandlerByUIDParm(int id, long UID, object parm, GameObject owner);

    public static event UIActionEventHandlerByUIDParm ActionEventByUIDParm;

    protected override void _onAwake()
    {
        _UID = UID;
    }

    protected override bool _onInit(object parm)
    {
        //输入的参数会覆盖UID
        if (parm is DATASET)
        {
            DATASET ds = (DATASET)parm;

            if (ds.ContainsKey(UIDKey))
            {
                // long.Parse reads the value's text, so 42 or "42" gives 42; text that is not a
                // whole number throws.
                _UID = long.Parse(ds[UIDKey].ToString());
            }
        }

        return true;
    }

    public override void RaiseEvent()
    {
        if (ActionEventByUID != null)
        {
            ActionEventByUID(eventID, _UID, Owner);
        }
    }

    public override void RaiseEventWithParm()
    {
        if (ActionEventByUIDParm != null)
        {
            ActionEventByUIDParm(eventID, _UID, InputParameter, Owner);
        }
    }

    /// <summary>
    /// A call such as RaiseEventByUID(1, 2, null) picks this overload, because GameObject is more
    /// specific than object; to send a parm with no owner, pass all four arguments.
    /// </summary>
    public static void RaiseEventByUID(int id, long uid, GameObject owner = null)
    {
        if (ActionEventByUID != null)
        {
            ActionEventByUID(id, uid, owner);
        }
    }

    public static void RaiseEventByUID(int id, long uid, object parm, GameObject owner = null)
    {
        if (ActionEventByUIDParm != null)
        {
            ActionEventByUIDParm(id, uid, parm, owner);
        }
    }
}
