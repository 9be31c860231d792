/*
 * Relays NGUI press, drag and scroll events from this object to a UIInteractiveRotate, so a
 * separate collider can drive the rotation. Events are dropped while this component is disabled or
 * inactive, or when no responder is set.
 */
using UnityEngine;

public class UIInteractiveListener : MonoBehaviour
{
    public UIInteractiveRotate responder;

    void OnPress(bool isPressed)
    {
        if (enabled && NGUITools.GetActive(gameObject) && responder != null)
        {
            responder.Press(isPressed);
        }
    }

    void OnDragStart()
    {
        if (enabled && NGUITools.GetActive(gameObject) && responder != null)
        {
            responder.DragStart();
        }
    }

    void OnDrag(Vector2 delta)
    {
        if (enabled && NGUITools.GetActive(gameObject) && responder != null)
        {
            responder.Drag(delta);
        }
    }

    void OnDragEnd()
    {
        if (enabled && NGUITools.GetActive(gameObject) && responder != null)
        {
            responder.DragEnd();
        }
    }

    void OnScroll(float delta)
    {
        if (enabled && NGUITools.GetActive(gameObject) && responder != null)
        {
            responder.Scroll(delta);
        }
    }
}
