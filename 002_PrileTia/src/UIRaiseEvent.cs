/*
 * Raises UI action events through static events, so every subscribed listener hears every raise,
 * whichever instance sends it. Instance methods send eventID with this node's Owner, and
 * RaiseEventWithParm also sends InputParameter. Static methods let other code raise any ID, and
 * their default null owner matches listeners of every owner. Each method checks for subscribers
 * first, so raising with none does nothing.
 */
using UnityEngine;

/// <summary>
/// 事件触发器
/// </summary>
public class UIRaiseEvent : UINode
{
    /// <summary>
    /// 待触发事件的ID(UIVar)
    /// </summary>
    public int eventID;

    public delegate void UIActionEventHandler(int id, GameObject owner);

    public static event UIActionEventHandler ActionEvent;

    public delegate void UIActionEventWithParmHandler(int id, object parm, GameObject owner);

    public static event UIActionEventWithParmHandler ActionEventWithParm;

    /// <summary>
    /// 触发事件
    /// </summary>
    public virtual void RaiseEvent()
    {
        if (ActionEvent != null)
        {
            ActionEvent(eventID, Owner);
        }
    }

    /// <summary>
    /// 静态触发事件（外部调用）
    /// </summary>
    /// <param name="id"></param>
    /// <param name="owner"></param>
    public static void RaiseEventByID(int id, GameObject owner = null)
    {
        if (ActionEvent != null)
        {
            ActionEvent(id, owner);
        }
    }

    public virtual void RaiseEventWithParm()
    {
        if (ActionEventWithParm != null)
        {
            ActionEventWithParm(eventID, InputParameter, Owner);
        }
    }

    /// <summary>
    /// 静态触发事件（外部调用）
    /// </summary>
    /// <param name="id"></param>
    /// <param name="owner"></param>
    public static void RaiseEventByIDParm(int id, object parm, GameObject owner = null)
    {
        if (ActionEventWithParm != null)
        {
            ActionEventWithParm(id, parm, owner);
        }
    }
}
