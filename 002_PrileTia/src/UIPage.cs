using UnityEngine;
using System.Collections.Generic;

public class PageInfo
{
	public int ID;
	public bool CanDestroy;
	
	public string PrefabPath;
	public string Bundle;
	
	public List<int> SceneObjID = new List<int>();
}

/// <summary>
/// Full-screen page; only one is current at a time, and pages with a positive ID are cached by ID.
/// </summary>
public class UIPage : UIBase
{
	[HideInInspector]
	public List<UIEventDelegate> OnActivateDelegateList = new List<UIEventDelegate>();
	[HideInInspector]
	public List<UIEventDelegate> OnDeactivateDelegateList = new List<UIEventDelegate>();
	[HideInInspector]
	public List<UIEventDelegate> OnBackKeyDelegateList = new List<UIEventDelegate>();
	
	public bool KeepInHistory = true;
	public bool CanGoBack = true;
	public int DefaultBackPageID = 0;
	public bool DontRemoveFadeOverlay = false;
	
	protected UIPanel _mainPanel;
	protected System.Action<DATASET> _onCloseDelegate;
	
	protected float _timeActivated = 0.0f;
	
	private PageInfo _pageInfo = new PageInfo();
	private static UIPage _curPage = null;
	private static Dictionary<int,UIPage> _pageCache = new Dictionary<int, UIPage>();

	public static UIPage CurrentPage { get { return _curPage; } }

	public virtual int ID { get { return _pageInfo != null ? _pageInfo.ID : 0; } }
	public bool CanDestroy { get { return _pageInfo != null ? _pageInfo.CanDestroy : true; } }

	public static UIPage GetCached(int id)
	{
		if(_pageCache.ContainsKey(id)) return _pageCache[id];
		return null;
	}
	
	public static int GetCurrentPageId()
	{
		if(_curPage != null) return _curPage.ID;
		return 0;
	}

	protected override void _onAwake ()
	{
		_mainPanel = GetComponent<UIPanel>();
		
		BoxCollider coll = _mainPanel.GetComponent<BoxCollider>();
		// Stretches the panel collider to the screen so input cannot reach what lies behind the
		// page.
		if(coll != null) coll.size = new Vector3(UIManager.ScreenSize[0], UIManager.ScreenSize[1], 0);
	}
	
	protected override void _onUpdate()
	{
		base._onUpdate();
		
		if(UnityEngine.Input.GetKeyUp(KeyCode.Escape)) _handleBackKey();
	}
	
	protected virtual void _handleBackKey()
	{
		if(!CanGoBack) return;
		
		// Back is ignored while a popup is open or a load is running.
		if(!UIPopup.PopupVisible && !UIManager.IsLoading)
		{
			UIEventDelegate.Execute(OnBackKeyDelegateList);
			GoBack(null);
		}
	}
	
	protected override bool _onInit (object parm)
	{
		_loadParameter(parm);
		Activate();
		return true;
	}
	
	protected override void _onHover (bool isOver)
	{
	}
	
	public override void Refresh ()
	{
		Activate();
		UIEventDelegate.Execute(InitDelegateList);
	}
	
	public void Activate()
	{
		gameObject.SetActive(true);

		_onActivate();
		
		UIEventDelegate.Execute(OnActivateDelegateList);
	}
	
	public void Deactivate()
	{
		UIEventDelegate.Execute(OnDeactivateDelegateList);

		_onDeactivate();
	}
	
//#################################################################
	public virtual void GotoView(int index)
	{
		// nothing
	}
	
	public virtual void GoBack(System.Action<DATASET> onCloseCallback)
	{
		UIManager.ShowPreviousPage(onCloseCallback);
	}
//#################################################################
	protected override void _onDestroy ()
	{
		// Removes the cache entry only if it still points at this page, since another instance may
		// own the ID.
		if( _pageCache.ContainsKey(ID) && _pageCache[ID] == this)
			_pageCache.Remove(ID);
		
		NullifyIfThisCurrentPage ();
	}
	
	protected virtual void _onActivate()
	{
		// Keeps the first page registered for an ID; later ones are not cached.
		if(ID > 0 && !_pageCache.ContainsKey(ID)) _pageCache.Add(ID,this);
		
		//deactivate any current page, current page has to be remembered right away because it fails the check next time around needs current page as previous page 
		if(CurrentPage != null  && CurrentPage != this) CurrentPage.Deactivate();
		
		// Set after deactivating the old page so that page's close logic does not clear the new
		// current page.
		_curPage = this;

		if (!DontRemoveFadeOverlay) {
			if(!FX_CameraFade.instance.IsFading) {
				// hide fading overlay
				if(FX_CameraFade.instance.m_CurrentScreenOverlayColor.a > 0) FX_CameraFade.RemoveOverlay();
			}
			else {
				// While fading out, the overlay is removed at once; an ongoing fade-in is left to
				// finish.
				if(!FX_CameraFade.instance.m_isFadeIn) FX_CameraFade.RemoveOverlay();
			}
		}
		_startTrackingPageOpen();
	}
	
	protected virtual void _onDeactivate()
	{
		// Both branches invoke the callback with the result data in the same way.
		if(_onCloseDelegate != null)
		{
			if(_onCloseDelegate.Target == null)
				_onCloseDelegate(_getResultDataSet());
			else 
				_onCloseDelegate(_getResultDataSet());
		}

		NullifyIfThisCurrentPage ();
		
		//close
		if(CanDestroy)
		{
			// Destroyed pages are not reused; pages that cannot be destroyed are only hidden and
			// stay cached.
			GameObject.Destroy(gameObject);
			
			//Do this here because something deactivate not in permanent package list use resoures still sticks around?
			Resources.UnloadUnusedAssets();   
		}
		else gameObject.SetActive(false);
	}

	protected void NullifyIfThisCurrentPage()
	{
		if(_curPage == this) 
		{
			_curPage = null;
			_stopTrackingPageOpen ();
		}
	}

	protected DATASET _getResultDataSet()
	{
		DATASET data = new DATASET();
		_fillResultDataSet(ref data);
		return data;
	}

	// PARAMETER PASSED ####################################################################################
	protected void _loadParameter(object parm)
	{
		// Expects an array of table, input parameter, close callback, then extra parameters from
		// index 3.
		if(parm != null && parm is object[])
		{
			object[] dataList = (object[])parm;
			
			// Indexes the first element without a length check, so an empty array throws here.
			if(dataList[0] is DATATABLE)
			{
				DATATABLE table = (DATATABLE)dataList[0];
				_loadDataTable(table);
			}
			
			if(dataList.Length > 1)
			{
				// Output starts equal to the input so a page that sets no result hands back what
				// it got.
				OutputParameter = InputParameter = dataList[1];
				_loadInitParameter(InputParameter);
				
				if(dataList.Length > 2)
				{
					if(dataList[2] is System.Action<DATASET>)
					{
						_onCloseDelegate = (System.Action<DATASET>)dataList[2];
					}
					
					if(dataList.Length > 3)
					{
						_loadAdditionalParameters(3,dataList);
					}
				}
			}
		}
	}

	protected virtual void _loadDataTable(DATATABLE table)
	{
		if(table != null)
		{
			_pageInfo.PrefabPath = table.GetValue ("path");
			_pageInfo.Bundle = table.GetValue ("bundle");

			// Missing id or candestroy keys leave the defaults, 0 and false.
			if(table.ContainsKey("id")) _pageInfo.ID = System.Convert.ToInt32(table["id"]);
			if(table.ContainsKey("candestroy")) _pageInfo.CanDestroy = System.Convert.ToBoolean(table["candestroy"]);
		}
	}
	
	// Optional. Built-in overridable function for passing parameter. 
	// Useful for passing parameter that are applicable to internal setup
	// Preloaded parameter are in this order of priority: output parameter, input parameter, data passed to setup (arg[0], and arg[1])
	protected virtual void _loadInitParameter(object parm)
	{
		//nothing
	}
	
	// Optional. Built-in overridable function for passing additional parameters. 
	// Useful for passing parameter that may or may not be available w/o worrying about deeply nested index
	protected virtual void _loadAdditionalParameters(int startIndex, object[] parm)
	{
		//nothing
	}
	
	// Optional. Called when page is about to be deactivated. To enable overridable function for passing parameter, return temporary data set
	protected virtual void _fillResultDataSet(ref DATASET data)
	{
		//nothing
	}

	protected void _startTrackingPageOpen()
	{
		// Unscaled time so pauses and slow motion do not change the reported open duration.
		_timeActivated = Time.unscaledTime;
		AnalyticsManager.Instance.UIViewStart(GetType().Name, _getPageName ());
	}

	protected void _stopTrackingPageOpen()
	{
		// Zero means not tracking, so a second stop reports nothing.
		if (_timeActivated > 0f) {
			// Rounded to whole seconds, for example 12.6 seconds reports 13.
			float timeOpened = Mathf.Round (Time.unscaledTime - _timeActivated);	
			AnalyticsManager.Instance.UIViewEnd (GetType().Name, _getPageName (), timeOpened);
			_timeActivated = 0f;
		}
	}
	
	protected string _getPageName()
	{
		string name = gameObject.name;
		// Strips the "(Clone" suffix Unity adds to instantiated objects so analytics names match
		// the prefab.
		int cloneParenthesis = name.LastIndexOf ("(Clone");
		if (cloneParenthesis >= 0) {
			name = name.Substring (0, cloneParenthesis);
		}
		return name;
	}
}
