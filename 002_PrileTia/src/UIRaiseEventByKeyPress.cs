/*
 * Polls the keyboard each update. On the frame KeyCode goes down, it raises either the key-press
 * event or the plain ID event, depending on RaiseEventWithKeyCode.
 */
using UnityEngine;

/// <summary>
/// UI按键触发器
/// </summary>
public class UIRaiseEventByKeyPress : UIRaiseEvent
{
    public delegate void UIActionEventKeyPressHandler(int id, KeyCode key, GameObject owner);

    public static event UIActionEventKeyPressHandler ActionKeyPressEvent;

    /// <summary>
    /// 指定按键
    /// </summary>
    public KeyCode KeyCode;

    public bool RaiseEventWithKeyCode;

    protected override void _onUpdate()
    {
        if (Input.GetKeyDown(KeyCode))
        {
            if (RaiseEventWithKeyCode)
            {
                RaiseEventKeyPess();
            }
            else
            {
                RaiseEvent();
            }
        }
    }

    /// <summary>
    /// 触发键
    /// </summary>
    public void RaiseEventKeyPess()
    {
        if (ActionKeyPressEvent != null)
        {
            // Reaches UIActionKeyCodeEventListener instances, which also compare the key; a plain
            // UIActionEventListener does not subscribe to this event.
            ActionKeyPressEvent(eventID, KeyCode, Owner);
        }
    }
}
