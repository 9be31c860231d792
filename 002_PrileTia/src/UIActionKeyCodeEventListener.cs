/*
 * Adds a key-press channel to UIActionEventListener: besides the base ID events, it runs the
 * delegates when UIRaiseEventByKeyPress reports a key equal to KeyCode with a matching ID and
 * owner. It attaches and detaches through the start and stop hooks.
 */
using UnityEngine;

/// <summary>
/// UI按键事件监听器
/// </summary>
public class UIActionKeyCodeEventListener : UIActionEventListener
{
    /// <summary>
    /// 按键触发事件
    /// </summary>
    public KeyCode KeyCode;

    protected override void _onStartListen()
    {
        UIRaiseEventByKeyPress.ActionKeyPressEvent += _onKeyPress;
    }

    protected override void _onStopListen()
    {
        UIRaiseEventByKeyPress.ActionKeyPressEvent -= _onKeyPress;
    }

    private void _onKeyPress(int id, KeyCode key, GameObject owner)
    {
        if (KeyCode == key && id == ID)
        {
            if (owner == null || owner == Owner)
            {
                UIEventDelegate.Execute(OnEventDelegateList);
            }
        }
    }
}
