/*
 * Keeps one UI manager alive across scene loads, tracks the current scene's UI camera and root,
 * opens pages and popups from repository rows, and keeps a back-history of pages. ShowPage and
 * ShowPopup go through _loadResource, which packs the row, the caller's parameter, three callbacks
 * and the view index into an object array for ResourceManager; _postLoadPopup unpacks the
 * load-done callback and view index from it, instantiates each loaded item and parents UIPage ones
 * under the UI root. Loading state is a static flag plus a counter of nested full-screen loads.
 * App pause, popup and skin-mesh events are turned into UI events by ID.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using System;
using Holoville.HOTween;

// the top class of all UI related stuffs
// the only persist Object across all scene
public class UIManager : MonoBehaviour
{
	public static event AppEventHandler AppPauseEvent;
	public delegate void AppEventHandler( bool pause );
	
	
	
	// all static members
	public static float[] ScreenSize = new float[]{ 1280 , 720 };
	/// <summary>
	/// Stays 0 while the screen's dpi is unknown.
	/// </summary>
	private static float _deviceScreenSize = 0;
	private static bool _foundDeviceSize = false;
	
	private static bool _isLoading = false;
	
	// expose static variables as properties
	public static UIManager Instance { get { return _instance; } }
	public static bool DeviceIsTablet 
	{
		get
		{
			if(!_foundDeviceSize)
				FindDeviceScreenSize();
			// An unknown size (0) counts as a tablet; otherwise a 7-inch diagonal or more does.
			// For example, 1920x1080 at 320 dpi gives 6 by 3.375 inches, a diagonal of about 6.88,
			// so not a tablet.
			return _deviceScreenSize <= 0 || _deviceScreenSize >= 7;
		}
	}
	public static bool IsLoading { get { return _isLoading; } }
	
	
	// all non-static members
	
	public UIRoot UIRoot;
	
	private static UIManager _instance;
	
	private static Camera _uiCam; // hack
	private static UIRoot _uiRoot; // hack
	
	private static int currentSceneIndex = 0;
	
	private float _globalVol;
	private bool _globalVolInitialized;
	
	
	// all serialized members
	public int DefaultLoadingTextID = 148;
	
	public int AppPauseEventID = 92;
	public int AppUnpauseEventID = 93;
	
	public int PopupClosedEventID = 128;
	public int PopupAppearEventID = 129;
	public int PopupAllClosedEventID = 132;
	
	public static bool IsMiniLoadingScreen = false;
	public static string LoadingMessage = string.Empty;
	
	public string AllowMultiplePopupKey = "allowmulti";
	
	public int LoadingStateChangeEventID = 24;
	public int SkinMeshCombineDoneEventID = 51;
	
	private static int _fullscreenLoadingCount = 0;
	
	void Awake()
	{
		// if there is already an instance, keep it and remove this copy
		if( Instance != null )
		{
			// Only this component is destroyed; its GameObject remains.
			Destroy(this);
			return;
		}
		
		// Keeps this manager across scene loads.
		DontDestroyOnLoad(this);
		
		_instance = this;
		
		// Each loaded scene refreshes the cached UI camera and root.
		SceneManager.sceneLoaded += OnLevelWasLoaded_Delegate;
		
		// find out the screen size on this device
		FindDeviceScreenSize();
		
		// The inspector-assigned root is used until the first scene-load callback replaces it.
		if(UIRoot != null)
			_uiRoot = UIRoot;
		
		Cursor.visible = false;
	}
	
	void Start()
	{
	}
	
	void OnEnable()
	{
		CombineSkinMesh.DoneCombine += _onSkinMeshDoneCombine;
		
		UIPopup.PopupClosedEvent += _onPopupClosed;
		UIPopup.PopupAppearEvent += _onPopupAppear;
	}
	void OnDisable()
	{
		CombineSkinMesh.DoneCombine -= _onSkinMeshDoneCombine;
		
		UIPopup.PopupClosedEvent -= _onPopupClosed;
		UIPopup.PopupAppearEvent -= _onPopupAppear;
	}
	
	void OnApplicationPause(bool paused)
	{
		if(AppPauseEvent != null) AppPauseEvent(paused);
		
		if(!paused)
			UIRaiseEvent.RaiseEventByID(AppUnpauseEventID);
		else
			UIRaiseEvent.RaiseEventByID(AppPauseEventID);
	}
	void OnApplicationFocus(bool focus)
	{
	}

	// all public static methods
	public static Camera GetCam() { return _uiCam; }
	public static UIRoot GetUIRoot() { return _uiRoot; }
	
	public static float FindDeviceScreenSize()
	{
		// Rescales the reference height to a 1280 width; a 1920x1080 screen gives 0.5625, so 720.
		float r = (float)Screen.height / Screen.width;
		
		ScreenSize[1] = 1280 * r;
		
		// Returns without setting the found flag, so DeviceIsTablet recalculates on every read.
		if(Screen.dpi <= 0)
			return 0;
		
		float width = Screen.width / Screen.dpi;
		float height = Screen.height / Screen.dpi;
		float val = width * width + height * height;
		
		_deviceScreenSize = Mathf.Sqrt(val);
		_foundDeviceSize = true;
		
		return _deviceScreenSize;
	}
	
	public static int GetCurrentSceneIndex() { return currentSceneIndex; }
	
	
	
	public static void ShowLoading( bool show , bool fullScreen = false , string message = "" )
	{
		_isLoading = show;
		// An empty message falls back to the localized default text, even when hiding.
		LoadingMessage = string.IsNullOrEmpty(message) ? 
						 LanguageManager.GetString(Instance.DefaultLoadingTextID) : message;
		
		if(show)
		{
			// Each full-screen show adds one, and every hide removes one, clamped at 0. Two
			// full-screen shows then one hide leave 1, so a mini load started then is not flagged
			// as mini-loading.
			if(fullScreen)
				_fullscreenLoadingCount++;
		}
		else _fullscreenLoadingCount = Mathf.Max(0 , _fullscreenLoadingCount - 1);
		IsMiniLoadingScreen = show && !fullScreen && _fullscreenLoadingCount <= 0; // when loading non-fullscreen page/popup (mini-loading), disallow buttons
		
		UIRaiseEvent.RaiseEventByID(Instance.LoadingStateChangeEventID);
	}
	
	public static void ShowLoading( bool show , bool? isModal , string preferredMessage )
	{
		// Null or false isModal both count as not full-screen.
		ShowLoading(show , isModal == true , preferredMessage);
	}
	
	public static void LoadSceneAsync( string sceneName , int defaultPageId )
	{
		if(string.IsNullOrEmpty(sceneName)) return;
		// A coroutine started by name takes one argument, so the scene name and page ID travel in
		// an array.
		Instance.StartCoroutine("_loadScene" , new object[]{ sceneName , defaultPageId });
	}
	
	
	/// <summary>
	/// Used as a stack: the last entry is the most recent page.
	/// </summary>
	private static List<PrevPageInfo> _previousPage = new List<PrevPageInfo>();
	
	public static void ClearPageHistory()
	{
		_previousPage.Clear();
	}
	
	public static void ShowPreviousPage( Action<DATASET> onCloseCallback )
	{
		if(_previousPage.Count > 0)
		{
			PrevPageInfo prev = _previousPage[ _previousPage.Count - 1 ] ;
			// Popped before ShowPage, which is called with keepPrevInHistory false, so going back
			// does not push again.
			_previousPage.RemoveAt( _previousPage.Count - 1 );
			
			ShowPage( prev.ID , 0 , prev.Parm , false , onCloseCallback );
		}
		else if(UIPage.CurrentPage != null && UIPage.CurrentPage.DefaultBackPageID > 0)
			ShowPage( UIPage.CurrentPage.DefaultBackPageID , 0 , null , false , onCloseCallback );
	}
	
	public static void ShowPage( int id , int pageIndex , object parm, bool keepPrevInHistory, Action<DATASET> onCloseCallback )
	{
		// Skips the push when the top entry already holds the current page's ID, so reopening from
		// the same page does not stack duplicates.
		if( keepPrevInHistory && UIPage.CurrentPage != null && UIPage.CurrentPage.KeepInHistory )
		{
			if(_previousPage.Count > 0)
			{
				if(_previousPage[ _previousPage.Count - 1 ].ID != UIPage.CurrentPage.ID)
					_previousPage.Add( new PrevPageInfo(){ ID = UIPage.CurrentPage.ID , Parm = parm } );
			}
			else
				_previousPage.Add( new PrevPageInfo(){ ID = UIPage.CurrentPage.ID , Parm = parm } );
		}
		
		// only cached page could be show multiple times
		UIPage cached = UIPage.GetCached(id);
		// A cached page is reused instead of loaded; Refresh runs only when switching to it from
		// another page.
		if(cached != null)
		{
			if(UIPage.CurrentPage != cached)
			{
				cached.Refresh();
			}
			
			cached.GotoView(pageIndex);
			return;
		}
		
		_loadResource(RepoManager.Instance.PageRepoID , id , pageIndex , _postLoadPopup , parm , onCloseCallback);
	}
	
	public static void ShowPopup( int id , object parm , Action<DATASET> onCloseCallback , Action<DATASET> onConfirmCallback = null , Action<DATASET> onLoadDoneCallback = null )
	{
		if(!string.IsNullOrEmpty(Instance.AllowMultiplePopupKey))
		{
			DATATABLE data = RepoManager.GetRepoDataTable( RepoManager.Instance.PopuprepoID , id );
			if(data != null)
			{
				// A missing key means several instances of this popup may be open at once.
				bool multi = data.ContainsKey(Instance.AllowMultiplePopupKey) ? System.Convert.ToBoolean(data[Instance.AllowMultiplePopupKey]) : true;
				if(!multi && UIPopup.PopupIsVisible(id))
				{
					return;
				}
			}
		}
		
		_loadResource( RepoManager.Instance.PopuprepoID , id , 0 , _postLoadPopup , parm , onCloseCallback , onConfirmCallback , onLoadDoneCallback );
	}
	
	// callback for load popup
	private static void _postLoadPopup( List<AssetBundleItemInfo> itemInfoList , object parm )
	{
		Action<DATASET> callback = null;
		List<GameObject> objList = new List<GameObject>();
		int pageIndex = 0;
		
		// The array built in _loadResource holds the row, caller parm, close, confirm and
		// load-done callbacks, then the view index; index 4 is the load-done callback.
		if(parm is object[])
		{
			object[] p = (object[])parm;
			if(p.Length > 4) callback = (Action<DATASET>)p[4];
			if(p.Length > 5) pageIndex = Convert.ToInt32(p[5]);
		}
		
		for(int i=0;i<itemInfoList.Count;i++)
		{
			GameObject go = Instantiate(itemInfoList[i].Obj) as GameObject;
			
			UIPage component = go.GetComponent<UIPage>();
			
			objList.Add(go);
			
			if(component != null)
			{
				if(_uiRoot != null)
				{
					go.transform.parent = _uiRoot.transform;
					go.transform.localScale = Vector3.one;
					go.transform.localPosition = Vector3.zero;
				}
				
				// Init receives the whole packed array, not just the caller's parameter.
				component.Init(parm);
				
				component.GotoView(pageIndex);
			}
			else Destroy( go );
		}
		
		if(callback != null)
		{
			DATASET postLoadResultSet = new DATASET();
			postLoadResultSet["result"] = objList;
			callback(postLoadResultSet);
		}
	}
	
	
	// mini callback for loading generic prefab (non isUI bundle)
	private static void _loadResource( int repoID , int id , int index , 
	                                   Action<List<AssetBundleItemInfo> , object> callback , object callbackParm,
									   Action<DATASET> onCloseCallback = null , Action<DATASET> onConfirmCallback = null , Action<DATASET> onLoadDoneCallback = null )
	{
		DATATABLE row = RepoManager.GetRepoDataTable( repoID , id );
		
		// Rows without both "path" and "bundle" load nothing, so no post-load callback runs.
		if(row != null && row.ContainsKey("path") && row.ContainsKey("bundle"))
			ResourceManager.Load( row["path"] , row["bundle"] , false , callback , new object[]{ row , callbackParm , onCloseCallback , onConfirmCallback , onLoadDoneCallback , index } , false);
	}
	
	
	private IEnumerator _loadScene( object[] parm )
	{
		string sceneName = (string)parm[0];
		int pageId = Convert.ToInt32(parm[1]);
		
		// Stops all running tweens before the scene changes.
		HOTween.Kill();
		
		AsyncOperation async = Application.LoadLevelAsync(sceneName);
		yield return async;
		
		// Once loading finishes, the requested page opens without a history entry.
		ShowPage( pageId , 0 , null , false , null );
	}
	
	
	private void OnLevelWasLoaded_Delegate( Scene scene, LoadSceneMode mode )
	{
		currentSceneIndex = scene.buildIndex;
		
		// Cleared first so a scene without tagged objects leaves them null rather than pointing
		// into the old scene.
		_uiCam = null;
		_uiRoot = null;
		
		// find validated UICamera and put it into UIManager
		GameObject uiCam = GameObject.FindGameObjectWithTag("UICamera");
		if(uiCam != null)
			_uiCam = uiCam.GetComponent<Camera>();

		// find validated UIRoot and put it into UIManager
		GameObject uiRoot = GameObject.FindGameObjectWithTag("UIRoot");
		if(uiRoot != null)
			_uiRoot = uiRoot.GetComponent<UIRoot>();
	}
	
	
	// ============ EVENT Management =============
	
	private void _onSkinMeshDoneCombine(CombineSkinMesh csm)
	{
		UIRaiseEvent.RaiseEventByID(SkinMeshCombineDoneEventID);
		// Raises both the general event and one keyed by the combiner's ID.
		UIRaiseEventByUID.RaiseEventByUID(SkinMeshCombineDoneEventID , csm.ID);
	}
	
	// Multiple popup (popup1 + popup2): maintained by using popupclosedevent --> check if popup visible still true ? (STILL, when onClose on popup do another page .gotoview)
	private void _onPopupClosed(params object[] parm)
	{
		UIRaiseEvent.RaiseEventByID(PopupClosedEventID);
		
		// The all-closed event fires only when no popup is still visible after this one closes.
		if(!UIPopup.PopupVisible)
		{
			UIRaiseEvent.RaiseEventByID(PopupAllClosedEventID);
		}
	}
	private void _onPopupAppear(params object[] parm)
	{
		UIRaiseEvent.RaiseEventByID(PopupAppearEventID);
	}
}
