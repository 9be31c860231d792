/*
 * Listens for the static UIRaiseEvent events and runs OnEventDelegateList when an event's ID
 * equals ID. An event with a null owner reaches every listener with that ID; otherwise the owner
 * must equal this node's Owner. The _isListening guard makes repeated StartListen or StopListen
 * calls subscribe or unsubscribe only once. Both methods also call the _onStartListen and
 * _onStopListen hooks, which subclasses use to attach extra events.
 */
using System.Collections.Generic;
using UnityEngine;
using Holoville.HOTween;

/// <summary>
/// 事件监听器
/// </summary>
public class UIActionEventListener : UINode
{
    /// <summary>
    /// 事件ID（UIVar）
    /// </summary>
    public int ID;

    /// <summary>
    /// 接收到事件后停止监听（接收一次后停止）
    /// </summary>
    public bool StopListenOnEvent;

    /// <summary>
    /// 监听到响应事件的回调函数
    /// </summary>
    [HideInInspector]
    public List<UIEventDelegate> OnEventDelegateList = new List<UIEventDelegate>();

    protected bool _isListening;

    public bool StartListenOnEnable = true;

    protected override void _onEnable()
    {
        if (StartListenOnEnable)
        {
            StartListen();
        }

    }

    protected override void _onDisable()
    {
        StopListen();
    }

    protected override void _onDestroy()
    {
        StopListen();
    }

    protected void _onActionEvent(int id, GameObject owner)
    {
        if (id == ID)
        {
            if (owner == null || owner == Owner)
            {
                UIEventDelegate.Execute(OnEventDelegateList);

                // With StopListenOnEvent set, the listener unsubscribes after the delegates run,
                // so it answers one event until StartListen is called again.
                if (StopListenOnEvent)
                {
                    StopListen();
                }
            }
        }
    }

    protected void _onActionEventWithParm(int id, object parm, GameObject owner)
    {
        if (id == ID)
        {
            if (owner == null || owner == Owner)
            {
                // Stored before the delegates run so they can read the event's payload through
                // OutputParameter.
                OutputParameter = parm;
                UIEventDelegate.Execute(OnEventDelegateList);

                if (StopListenOnEvent)
                {
                    StopListen();
                }
            }
        }
    }

    public virtual void StartListen()
    {
        if (!_isListening)
        {
            _onStartListen();

            UIRaiseEvent.ActionEvent += _onActionEvent;
            UIRaiseEvent.ActionEventWithParm += _onActionEventWithParm;

            _isListening = true;
        }
    }

    public virtual void StopListen()
    {
        if (_isListening)
        {
            _onStopListen();

            UIRaiseEvent.ActionEvent -= _onActionEvent;
            UIRaiseEvent.ActionEventWithParm -= _onActionEventWithParm;

            _isListening = false;
        }
    }

    protected virtual void _onStartListen()
    {
    }

    protected virtual void _onStopListen()
    {
    }
}
