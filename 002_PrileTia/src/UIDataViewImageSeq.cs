/*
 * Plays a list of textures as a flipbook on a UITexture, advancing one frame whenever at least
 * _timePerFrame seconds of Time.time have passed since the last step.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIDataViewImageSeq : UIDataView 
{
	public UITexture Texture = null;
	public Texture2D FirstImage = null;
	
	public List<Texture2D> ImageSeq = new List<Texture2D>();
	
	public float FPS = 30f;
	
	public bool AutoPlay = true;
	public bool Loop = true;
	public bool FrameSkip = false;
	public bool LoadAllFrames = true;
	
	private bool _play = false;
	
	private float _timePerFrame = 0;
	private float _lastFrameUpdate = 0f;
	private float _curTime = 0;
	
	private int _curFrame = 0;
	
	override protected void _onAwake()
	{
		// At 30 FPS each frame lasts about 0.033 s; FrameSkip doubles it to about 0.067 s, halving
		// the playback rate. ImageSeq needs at least one frame here.
		_timePerFrame = 1/FPS;
		
		if(FrameSkip) _timePerFrame *= 2f;
		
		Texture.mainTexture = ImageSeq[0];
	}
	
	override protected void _onStart()
	{
		if(AutoPlay) Play();
	}
	
	override protected void _onUpdate()
	{
		if(!_play) return;
		
		_curTime = Time.time;
		
		if(_curTime-_lastFrameUpdate >= _timePerFrame)
		{
			_lastFrameUpdate = _curTime;
			
			_updateFrame();
		}
	}
	
	public void Play()
	{
		_play = true;
	}
	
	public void Stop()
	{
		_play = false;
	}
	
	/// <summary>
	/// Only rewinds the counter; the next step increments before drawing, so it shows frame 1.
	/// </summary>
	public void Reset()
	{
		_curFrame = 0;
	}
	
	private void _updateFrame()
	{
		++_curFrame;
		
		// Without Loop playback stops and the last frame stays on screen.
		if(_curFrame >= ImageSeq.Count)
		{
			if(Loop)
			{
				_curFrame = 0;
			}
			else
			{
				Stop();
				return;
			}
		}

		Texture.mainTexture = ImageSeq[_curFrame];
	}
}
