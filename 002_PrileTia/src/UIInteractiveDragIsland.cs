/*
 * Sums NGUI drag deltas from drag start to drag end, then fires the right-drag delegates when the
 * net horizontal movement is positive and the left-drag delegates otherwise.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIInteractiveDragIsland : UINode
{
    [HideInInspector]
    public List<UIEventDelegate> DoneLeftDragDelegateList = new List<UIEventDelegate>();
    [HideInInspector]
    public List<UIEventDelegate> DoneRightDragDelegateList = new List<UIEventDelegate>();

    float _dragTime;
    Vector2 _deltaVector;

    void OnPress(bool isPressed)
    {
        if (enabled && NGUITools.GetActive(gameObject))
        {
        }
    }

    void OnDragStart()
    {
        if (enabled && NGUITools.GetActive(gameObject))
        {
            // Reset at each drag start so movement from an earlier drag does not count.
            _dragTime = Time.time;
            _deltaVector = Vector2.zero;
        }
    }

    void OnDrag(Vector2 delta)
    {
        if (enabled && NGUITools.GetActive(gameObject))
        {
            // Deltas accumulate, so only the net direction matters.
            _deltaVector += delta;
        }
    }

    void OnDragEnd()
    {
        if (enabled && NGUITools.GetActive(gameObject))
        {
            // A drag with no net x movement, such as a purely vertical one, runs the left-drag
            // list.
            if (_deltaVector.x > 0f)
            {
                UIEventDelegate.Execute(DoneRightDragDelegateList);
            }
            else
            {
                UIEventDelegate.Execute(DoneLeftDragDelegateList);
            }
        }
    }

    void OnScroll(float delta)
    {
        if (enabled && NGUITools.GetActive(gameObject))
        {
        }
    }
}
