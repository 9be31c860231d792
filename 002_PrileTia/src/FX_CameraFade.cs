using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Full-screen colour overlay over the camera: fades its alpha in or out, or flashes between two
/// colours. The instance is created on first use.
/// </summary>
public class FX_CameraFade : MonoBehaviour
{
	private static FX_CameraFade _instance;

	public Color m_CurrentScreenOverlayColor = new Color(0, 0, 0, 0);
	public bool m_isFadeIn;
	public bool IsFading;

	private Color _fromColor, _toColor;
	private float _startTime, _duration;
	private Action _onFadeDone;

	public static FX_CameraFade instance
	{
		get
		{
			if (_instance == null)
			{
				GameObject go = new GameObject("FX_CameraFade");
				DontDestroyOnLoad(go);
				_instance = go.AddComponent<FX_CameraFade>();
			}
			return _instance;
		}
	}

	void Awake()
	{
		if (_instance == null) _instance = this;
	}

	/// <summary>
	/// Fade in: the overlay goes from the colour to clear; fade out: from clear to the colour.
	/// </summary>
	public static void StartAlphaFade(Color color, bool isFadeIn, float duration, float delay, Action onDone)
	{
		FX_CameraFade fade = instance;
		Color clear = new Color(color.r, color.g, color.b, 0);
		fade.m_isFadeIn = isFadeIn;
		fade._fromColor = isFadeIn ? color : clear;
		fade._toColor = isFadeIn ? clear : color;
		fade._onFadeDone = onDone;
		fade._startTime = Time.time + delay;
		fade._duration = duration;
		fade.m_CurrentScreenOverlayColor = fade._fromColor;
		fade.IsFading = true;
		if (duration <= 0 && delay <= 0) fade._updateFade();
	}

	/// <summary>
	/// Runs the coroutine "Flash": the overlay switches between the two colours every interval
	/// until duration has passed, then onDone is called.
	/// </summary>
	public static void Flash(Color first, Color second, float interval, float duration, Action onDone)
	{
		instance.IsFading = false;
		instance.StartCoroutine("Flash", new object[] { first, second, interval, duration, onDone });
	}

	public static void RemoveOverlay()
	{
		FX_CameraFade fade = instance;
		fade.IsFading = false;
		fade._onFadeDone = null;
		Color c = fade.m_CurrentScreenOverlayColor;
		fade.m_CurrentScreenOverlayColor = new Color(c.r, c.g, c.b, 0);
	}

	void Update()
	{
		if (IsFading && Time.time >= _startTime) _updateFade();
	}

	private void _updateFade()
	{
		float t = _duration > 0 ? Mathf.Clamp01((Time.time - _startTime) / _duration) : 1f;
		m_CurrentScreenOverlayColor = Color.Lerp(_fromColor, _toColor, t);
		if (t < 1f) return;
		IsFading = false;
		Action done = _onFadeDone;
		_onFadeDone = null;
		if (done != null) done();
	}

	private IEnumerator Flash(object[] parm)
	{
		Color first = (Color)parm[0], second = (Color)parm[1];
		float interval = (float)parm[2], duration = (float)parm[3];
		Action onDone = (Action)parm[4];
		float end = Time.time + duration;
		bool useFirst = true;
		while (Time.time < end)
		{
			m_CurrentScreenOverlayColor = useFirst ? first : second;
			useFirst = !useFirst;
			yield return new WaitForSeconds(interval);
		}
		if (onDone != null) onDone();
	}
}
