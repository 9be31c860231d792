using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Frame animation on a plane: shows the Frames one after another as the renderer's main texture.
/// </summary>
public class FX_PlaneSpriteAnim : MonoBehaviour
{
	public List<Texture2D> Frames = new List<Texture2D>();
	public float FPS = 30f;
	public bool Loop = true;
	public bool AutoPlay = true;

	private Renderer _renderer;
	private bool _play;
	private int _curFrame;
	private float _lastFrameUpdate;

	void Awake()
	{
		_renderer = GetComponent<Renderer>();
	}

	void Start()
	{
		if (AutoPlay) Play();
	}

	public void Play()
	{
		_curFrame = 0;
		_lastFrameUpdate = Time.time;
		_play = true;
		_showFrame();
	}

	public void Stop()
	{
		_play = false;
	}

	void Update()
	{
		if (!_play || FPS <= 0 || Time.time - _lastFrameUpdate < 1f / FPS) return;
		_lastFrameUpdate = Time.time;
		if (++_curFrame >= Frames.Count)
		{
			if (!Loop) { _curFrame = Frames.Count - 1; _play = false; return; }
			_curFrame = 0;
		}
		_showFrame();
	}

	private void _showFrame()
	{
		if (_renderer != null && _curFrame < Frames.Count) _renderer.material.mainTexture = Frames[_curFrame];
	}
}
