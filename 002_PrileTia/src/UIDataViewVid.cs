/*
 * Plays a video file from Application.persistentDataPath on a MobileMovieTexture, named by the
 * data under Key or by VidFile. Play does nothing before Start has run or while the file is
 * absent; once the path is set, the movie's GameObject is shown and a coroutine waits for the
 * movie context before playing and raising OnPlayDelegateList.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MMT;

public class UIDataViewVid : UIDataView
{
	[HideInInspector]
	public List<UIEventDelegate> OnPlayDelegateList = new List<UIEventDelegate>();
	
	[HideInInspector]
	public List<UIEventDelegate> OnStopDelegateList = new List<UIEventDelegate>();
	
	public string VidFile = string.Empty;
	public string Key = "vid";
	
	public MobileMovieTexture MovieTexture = null;
	
	public bool AutoPlay = true;
	
	private GameObject _vidObj = null;
	
	private bool _doneInit = false;
	
	private bool _started = false;
	
	override protected void _onAwake()
	{
		if(MovieTexture != null)
			_vidObj = MovieTexture.gameObject;
	}
	
	override protected void _onStart()
	{
		_started = true;
		
		if(AutoPlay) Play();
	}
	
	override protected bool _setValue(DATASET dict, int index = 0)
	{
		// The current video is stopped and _doneInit cleared, so the next Play resolves the path
		// for the new file.
		Stop();
		
		if(dict.ContainsKey(Key) && dict[Key] is string)
		{
			VidFile = (string)dict[Key];
			_doneInit = false;
			
			if(AutoPlay) Play();
		}
		
		return false;
	}
	
	public void Play()
	{
		if(!_started) return;
		
		if(MovieTexture != null)
		{
			_initVid();

			if(_doneInit)
			{
				if(_vidObj != null) _vidObj.SetActive(true);
				
				StartCoroutine("_startPlay");
			}
		}
	}
	
	public void Stop()
	{
		if(_vidObj != null)
		{
			_vidObj.SetActive(false);
		}
		
		// The object is always hidden, but the movie is stopped and OnStopDelegateList raised only
		// once a path was set.
		if(!_doneInit) return;
		
		if(MovieTexture != null)
		{
			MovieTexture.Stop();
		}
		
		UIEventDelegate.Execute(OnStopDelegateList);
	}
	
	private void _initVid()
	{
		if(_doneInit) return;
		
		if(string.IsNullOrEmpty(VidFile)) return;
		
		// With VidFile clip the path is persistentDataPath/clip plus the configured extension; it
		// is kept only if the file exists, so a later Play can retry.
		string vidFileName = VidFile + ConfigManager.VID_FILE_EXTENSION;
		
		string path = Application.persistentDataPath + "/" + vidFileName;
		
		if(MovieTexture != null && System.IO.File.Exists(path))
		{
			MovieTexture.AbsolutePath = true;
			MovieTexture.Path = path;
			
			_doneInit = true;
		}
	}
	
	IEnumerator _startPlay()
	{
		// Polls once per frame until the movie texture reports a context.
		while(!MovieTexture.HaveContext)
		{
			yield return null;
		}
		
		MovieTexture.Play();
		
		UIEventDelegate.Execute(OnPlayDelegateList);
	}
}
