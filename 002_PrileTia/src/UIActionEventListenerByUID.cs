/*
 * Narrows UIActionEventListener to events from UIRaiseEventByUID and runs the delegates only when
 * both ID and a long UID match. _onAwake sets the UID from the inspector value, and init data
 * under UIDKey may replace it. The overridden StartListen and StopListen subscribe to the UID
 * events alone, not the plain ID events.
 */
using UnityEngine;

/// <summary>
/// 事件监听器（通过UID区别同一ID）
/// </summary>
public class UIActionEventListenerByUID : UIActionEventListener
{
    /// <summary>
    /// 该监听器的UID
    /// </summary>
    //如果存在相同ID的监听器，可以通过UID相互区分
    //监听该事件时，只有当ID/UID同时满足条件时，才触发监听器相应
    public int UID;

    //依赖项（输入）
    private long _uid;

    public string UIDKey = "UID";

    protected override void _onAwake()
    {
        //_onInit会被调用多次，所以为了不被影响，这里处理了初始化参数
        _uid = UID;
    }

    protected override bool _onInit(object parm)
    {
        //输入的参数会覆盖UID
        if (parm is DATASET)
        {
            DATASET ds = (DATASET)parm;

            if (ds.ContainsKey(UIDKey))
            {
                // Convert.ToInt64 accepts numbers or numeric strings, so UID = "42" gives 42. When
                // the key is absent, _uid keeps its earlier value rather than going back to UID.
                _uid = System.Convert.ToInt64(ds[UIDKey]);
            }
        }

        return true;
    }

    private void _onActionEvent(int id, long uid, GameObject owner)
    {
        if (id == ID && uid == _uid)
        {
            if (owner == null || owner == Owner)
            {
                UIEventDelegate.Execute(OnEventDelegateList);
            }
        }
    }

    private void _onActionEventParm(int id, long uid, object parm, GameObject owner)
    {
        if (id == ID && uid == _uid)
        {
            if (owner == null || owner == Owner)
            {
                OutputParameter = parm;
                UIEventDelegate.Execute(OnEventDelegateList);
            }
        }
    }

    public override void StartListen()
    {
        if (!_isListening)
        {
            UIRaiseEventByUID.ActionEventByUID += _onActionEvent;
            UIRaiseEventByUID.ActionEventByUIDParm += _onActionEventParm;

            _isListening = true;
        }
    }

    public override void StopListen()
    {
        if (_isListening)
        {
            UIRaiseEventByUID.ActionEventByUID -= _onActionEvent;
            UIRaiseEventByUID.ActionEventByUIDParm -= _onActionEventParm;

            _isListening = false;
        }
    }
}
