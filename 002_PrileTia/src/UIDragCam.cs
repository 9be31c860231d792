/*
 * Forwards NGUI press, drag and scroll messages to the assigned UIDraggableCam, but only while
 * this component is enabled, its GameObject is active and a camera is set.
 */
using UnityEngine;

public class UIDragCam : MonoBehaviour
{
	public UIDraggableCam draggableCamera;

	void OnPress (bool isPressed)
	{
		if (enabled && NGUITools.GetActive(gameObject) && draggableCamera != null)
			draggableCamera.Press(isPressed);
	}

	void OnDrag (Vector2 delta)
	{
		if (enabled && NGUITools.GetActive(gameObject) && draggableCamera != null)
			draggableCamera.Drag(delta);
	}

	void OnScroll (float delta)
	{
		if (enabled && NGUITools.GetActive(gameObject) && draggableCamera != null)
			draggableCamera.Scroll(delta);
	}
}
