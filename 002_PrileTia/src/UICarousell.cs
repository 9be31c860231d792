/*
 * Passes NGUI press and drag events on this object to the linked UICarousellCenter, but only while
 * this component is enabled, its game object is active and a center is assigned.
 */
using DG.Tweening;
using Holoville.HOTween;
using UnityEngine;

public class UICarousell : MonoBehaviour {
    public UICarousellCenter carousell;

    void OnPress(bool isPressed) {
        if (enabled && NGUITools.GetActive(gameObject) && carousell != null) {
            carousell.Press(isPressed);
        }
    }

    void OnDrag(Vector2 delta) {
        if (enabled && NGUITools.GetActive(gameObject) && carousell != null) {
            carousell.Drag(delta);
        }
    }

    void OnScroll(float delta) {
        if (enabled && NGUITools.GetActive(gameObject) && carousell != null) {
        }
    }
}
