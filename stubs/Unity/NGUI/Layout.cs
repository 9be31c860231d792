// Stand-in for NGUI's UIGrid, UIScrollView and SpringPosition, written from the game's calls: the grid lays out its
// active children by cell size, the scroll view moves its transform, the spring eases an object to a target.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : UIWidgetContainer
{
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public int maxPerLine;
	public bool repositionNow;
	public Action onReposition;

	public void Reposition()
	{
		repositionNow = false;
		var list = new List<Transform>();
		for (int i = 0; i < transform.childCount; i++)
		{
			var child = transform.GetChild(i);
			if (child.gameObject._activeSelf) list.Add(child);
		}
		ResetPosition(list);
		if (onReposition != null) onReposition();
	}

	// Left to right, then top to bottom once maxPerLine (when set) is reached.
	protected virtual void ResetPosition(List<Transform> list)
	{
		for (int i = 0; i < list.Count; i++)
		{
			int x = maxPerLine > 0 ? i % maxPerLine : i, y = maxPerLine > 0 ? i / maxPerLine : 0;
			list[i].localPosition = new Vector3(cellWidth * x, -cellHeight * y, list[i].localPosition.z);
		}
	}

	public bool RemoveChild(Transform t)
	{
		if (t.parent != transform) return false;
		t.parent = null;
		return true;
	}
}

public class UIScrollView : MonoBehaviour
{
	public Vector3 currentMomentum;
	public float momentumAmount = 35f;
	bool _moved;
	Vector3 _start;

	public UIPanel panel { get { return GetComponent<UIPanel>(); } }

	public Bounds bounds { get { return NGUIMath.CalculateAbsoluteWidgetBounds(transform); } }

	public bool canMoveHorizontally { get { return panel != null && bounds.size.x > panel.GetViewSize().x; } }

	public bool canMoveVertically { get { return panel != null && bounds.size.y > panel.GetViewSize().y; } }

	public void MoveRelative(Vector3 relative)
	{
		if (!_moved) { _moved = true; _start = transform.localPosition; }
		transform.localPosition += relative;
	}

	/// <summary>
	/// This stub only puts back the local position saved by the first MoveRelative and zeroes the
	/// momentum, and it never clears that saved start; NGUI's UIScrollView instead works out the
	/// position again from the content bounds.
	/// </summary>
	public void ResetPosition()
	{
		if (_moved) transform.localPosition = _start;
		currentMomentum = Vector3.zero;
	}
}

public class SpringPosition : MonoBehaviour
{
	public Vector3 target;
	public float strength = 10f;
	public bool worldSpace;
	public bool ignoreTimeScale;

	public static SpringPosition Begin(GameObject go, Vector3 pos, float strength)
	{
		var sp = go.GetComponent<SpringPosition>();
		if (sp == null) sp = go.AddComponent<SpringPosition>();
		sp.target = pos;
		sp.strength = strength;
		sp.enabled = true;
		return sp;
	}

	void Update()
	{
		Vector3 p = worldSpace ? transform.position : transform.localPosition;
		float k = 1f - (float)Math.Exp(-strength * RealTime.deltaTime);
		p += (target - p) * k;
		if ((target - p).sqrMagnitude < 1e-6f)
		{
			p = target;
			enabled = false;
		}
		if (worldSpace) transform.position = p; else transform.localPosition = p;
	}
}
