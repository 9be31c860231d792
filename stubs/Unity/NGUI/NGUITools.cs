// Stand-in for NGUI's static helpers NGUITools, NGUIMath, NGUIText and RealTime, written from the game's calls.
// Text is measured and laid out with a plain fixed-width glyph (half the font size wide, one font size high).
using System;
using System.Text;
using UnityEngine;

public static class NGUITools
{
	public static bool GetActive(GameObject go) { return go != null && go.activeInHierarchy; }

	public static Color ApplyPMA(Color c) { return new Color(c.r * c.a, c.g * c.a, c.b * c.a, c.a); }

	public static T FindInParents<T>(GameObject go) where T : Component
	{
		for (var t = go.transform; t != null; t = t.parent)
		{
			var c = t.GetComponent<T>();
			if (c != null) return c;
		}
		return null;
	}

	public static string GetHierarchy(GameObject go)
	{
		var sb = new StringBuilder(go.name);
		for (var t = go.transform.parent; t != null; t = t.parent) sb.Insert(0, t.name + "/");
		return sb.ToString();
	}
}

public static class NGUIMath
{
	// Moves from towards to, framerate-independently: the remaining gap shrinks by e^(-strength * deltaTime).
	public static float SpringLerp(float from, float to, float strength, float deltaTime)
	{
		return from + (to - from) * (1f - (float)Math.Exp(-strength * deltaTime));
	}

	// Decays the velocity over deltaTime and returns the distance it covers meanwhile.
	public static Vector3 SpringDampen(ref Vector3 velocity, float strength, float deltaTime)
	{
		float f = (float)Math.Exp(-strength * deltaTime);
		Vector3 offset = velocity * ((1f - f) / strength);
		velocity = velocity * f;
		return offset;
	}

	public static Vector2 SpringDampen(ref Vector2 velocity, float strength, float deltaTime)
	{
		float f = (float)Math.Exp(-strength * deltaTime);
		Vector2 offset = velocity * ((1f - f) / strength);
		velocity = velocity * f;
		return offset;
	}

	// World bounds of every widget under t: a widget spans width x height (times its scale) around its position.
	public static Bounds CalculateAbsoluteWidgetBounds(Transform t)
	{
		var widgets = t.GetComponentsInChildren<UIWidget>();
		if (widgets.Length == 0) return new Bounds(t.position, Vector3.zero);
		Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), max = -min;
		foreach (var w in widgets)
		{
			Vector3 p = w.transform.position, s = w.transform.lossyScale;
			float hx = w.width * s.x / 2, hy = w.height * s.y / 2;
			min = new Vector3(Math.Min(min.x, p.x - hx), Math.Min(min.y, p.y - hy), Math.Min(min.z, p.z));
			max = new Vector3(Math.Max(max.x, p.x + hx), Math.Max(max.y, p.y + hy), Math.Max(max.z, p.z));
		}
		return new Bounds((min + max) * 0.5f, max - min);
	}

	// Offset that moves the rect [minRect, maxRect] inside the area [minArea, maxArea]; a rect larger than the
	// area is moved to cover it instead.
	public static Vector2 ConstrainRect(Vector2 minRect, Vector2 maxRect, Vector2 minArea, Vector2 maxArea)
	{
		return new Vector2(Fit(minRect.x, maxRect.x, minArea.x, maxArea.x), Fit(minRect.y, maxRect.y, minArea.y, maxArea.y));
	}

	static float Fit(float min, float max, float areaMin, float areaMax)
	{
		bool fits = max - min <= areaMax - areaMin;
		if (fits ? min < areaMin : min > areaMin) return areaMin - min;
		if (fits ? max > areaMax : max < areaMax) return areaMax - max;
		return 0f;
	}

	// Pixel rect (top-left origin) to texture coordinates (bottom-left origin, 0..1).
	public static Rect ConvertToTexCoords(Rect rect, int width, int height)
	{
		return new Rect(rect.xMin / width, 1f - rect.yMax / height, (rect.xMax - rect.xMin) / width, (rect.yMax - rect.yMin) / height);
	}
}

public static class NGUIText
{
	public enum Alignment { Center }

	public static UIFont bitmapFont;
	public static int fontSize = 16;
	public static int rectWidth;
	public static int rectHeight;
	public static int regionWidth;
	public static int regionHeight;
	public static Color tint = Color.white;
	public static Alignment alignment;
	internal static int spacingX, spacingY;
	static float _glyphWidth = 8f, _lineHeight = 16f;

	public static void Update()
	{
		_glyphWidth = fontSize * 0.5f + spacingX;
		_lineHeight = fontSize + spacingY;
	}

	public static Vector2 CalculatePrintedSize(string text)
	{
		if (string.IsNullOrEmpty(text)) return Vector2.zero;
		var lines = text.Split('\n');
		int longest = 0;
		foreach (var l in lines) longest = Math.Max(longest, l.Length);
		return new Vector2(longest * _glyphWidth, lines.Length * _lineHeight);
	}

	// One quad per character (bottom-left, top-left, top-right, bottom-right), lines centred on x = 0.
	public static void Print(string text, BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color> cols)
	{
		if (string.IsNullOrEmpty(text)) return;
		var lines = text.Split('\n');
		for (int li = 0; li < lines.Length; li++)
		{
			float x = -lines[li].Length * _glyphWidth / 2, top = -li * _lineHeight, bottom = top - _lineHeight;
			for (int c = 0; c < lines[li].Length; c++)
			{
				verts.Add(new Vector3(x, bottom, 0));
				verts.Add(new Vector3(x, top, 0));
				verts.Add(new Vector3(x + _glyphWidth, top, 0));
				verts.Add(new Vector3(x + _glyphWidth, bottom, 0));
				for (int i = 0; i < 4; i++)
				{
					uvs.Add(new Vector2(i == 2 || i == 3 ? 1 : 0, i == 1 || i == 2 ? 1 : 0));
					cols.Add(tint);
				}
				x += _glyphWidth;
			}
		}
	}
}

public static class RealTime
{
	public static float deltaTime { get { return Time.deltaTime; } }
}
