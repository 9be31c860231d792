// Stand-in for NGUI's widgets, panel, atlas, font, input, root and camera classes, written from the game's calls:
// plain data holders; nothing is drawn and no input is delivered.
using System.Collections.Generic;
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
	public abstract float alpha { get; set; }
}

public class UIWidget : UIRect
{
	public Color color = Color.white;
	public int width = 100;
	public int height = 100;
	public int depth;

	public override float alpha
	{
		get { return color.a; }
		set { var c = color; c.a = value; color = c; }
	}
}

public class UIBasicSprite : UIWidget
{
	public float fillAmount = 1f;
}

public class UISprite : UIBasicSprite
{
	public string spriteName;
	public UIAtlas atlas;
}

public class UITexture : UIBasicSprite
{
	public Texture mainTexture;
}

public class UILabel : UIWidget
{
	public enum Effect { None }

	public string text = "";
	public Effect effectStyle;
	public int spacingX;
	public int spacingY;
	public Vector2 effectDistance = Vector2.one;
	public int fontSize = 16;
	public UIFont bitmapFont;

	public Vector2 printedSize
	{
		get { UpdateNGUIText(); return NGUIText.CalculatePrintedSize(text); }
	}

	// Loads this label's settings into the shared NGUIText state.
	public void UpdateNGUIText()
	{
		NGUIText.bitmapFont = bitmapFont;
		NGUIText.fontSize = fontSize;
		NGUIText.spacingX = spacingX;
		NGUIText.spacingY = spacingY;
		NGUIText.rectWidth = NGUIText.regionWidth = width;
		NGUIText.rectHeight = NGUIText.regionHeight = height;
		NGUIText.tint = color;
		NGUIText.Update();
	}
}

public class UIPanel : UIRect
{
	public int depth;
	float _alpha = 1f;
	Rect _clip;

	public override float alpha
	{
		get { return _alpha; }
		set { _alpha = value; }
	}

	public void SetRect(float x, float y, float width, float height) { _clip = new Rect(x, y, width, height); }

	// Without a clip rect set the panel sees the whole screen.
	public Vector2 GetViewSize()
	{
		return _clip.xMax > _clip.xMin ? new Vector2(_clip.xMax - _clip.xMin, _clip.yMax - _clip.yMin) : new Vector2(Screen.width, Screen.height);
	}

	// Bottom-left, top-left, top-right, bottom-right of the view, in world space.
	public Vector3[] worldCorners
	{
		get
		{
			Vector2 size = GetViewSize();
			float cx = _clip.xMax > _clip.xMin ? (_clip.xMin + _clip.xMax) / 2 : 0, cy = _clip.xMax > _clip.xMin ? (_clip.yMin + _clip.yMax) / 2 : 0;
			float x0 = cx - size.x / 2, x1 = cx + size.x / 2, y0 = cy - size.y / 2, y1 = cy + size.y / 2;
			return new[] { transform.TransformPoint(new Vector3(x0, y0, 0)), transform.TransformPoint(new Vector3(x0, y1, 0)),
				transform.TransformPoint(new Vector3(x1, y1, 0)), transform.TransformPoint(new Vector3(x1, y0, 0)) };
		}
	}
}

public class UIWidgetContainer : MonoBehaviour
{
}

public class UIProgressBar : UIWidgetContainer
{
	float _value = 1f;

	public float value
	{
		get { return _value; }
		// The value is clamped to 0..1 as in NGUI, but this stub calls no change handlers and
		// moves no foreground or thumb.
		set { _value = value < 0 ? 0 : value > 1 ? 1 : value; }
	}
}

public class UISlider : UIProgressBar
{
}

public class UISpriteData
{
	internal string name;
	public int x;
	public int y;
	public int width;
	public int height;
}

public class UIAtlas : MonoBehaviour
{
	public Material spriteMaterial;
	internal List<UISpriteData> spriteList = new List<UISpriteData>();

	public Texture texture { get { return spriteMaterial != null ? spriteMaterial.mainTexture : null; } }

	public UISpriteData GetSprite(string name) { return spriteList.Find(s => s.name == name); }

	public BetterList<string> GetListOfSprites()
	{
		var list = new BetterList<string>();
		foreach (var s in spriteList) list.Add(s.name);
		return list;
	}
}

public class UIFont : MonoBehaviour
{
	public int defaultSize = 16;
	public bool premultipliedAlphaShader;
}

public class UIRoot : MonoBehaviour
{
	/// <summary>
	/// This is fixed at 1 in this stub; NGUI's UIRoot works it out from the screen height and the
	/// root's scaling settings.
	/// </summary>
	public float pixelSizeAdjustment { get { return 1f; } }
}

public class UIInput : MonoBehaviour
{
	public UILabel label;
	public string value = "";
	public int characterLimit;
	public string defaultText;
}

public class UICamera : MonoBehaviour
{
	public enum ClickNotification { BasedOnDelta }

	public class MouseOrTouch
	{
		public ClickNotification clickNotification;
	}

	public static Camera currentCamera;
	public static MouseOrTouch currentTouch = new MouseOrTouch();
	public static RaycastHit lastHit;
}

public class UIDragObject : MonoBehaviour
{
	public enum DragEffect { None, MomentumAndSpring }
}

public class SpringPanel : MonoBehaviour
{
	public delegate void OnFinished();
}
