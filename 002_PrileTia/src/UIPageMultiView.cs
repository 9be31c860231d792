/*
 * Holds several views on one page, each shown by initialising its UIAction in ViewActions, with
 * _curViewIndex reset to 0 on init. Back steps through the views first, one at a time or straight
 * to view 0 when AlwaysBackToFirstView is set, and only leaves the page from view 0.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIPageMultiView : UIPage
{
	public bool AlwaysBackToFirstView = false;
	
	public List<UIAction> ViewActions = new List<UIAction>();
	
	private int _curViewIndex = 0;
	
	protected override bool _onInit (object parm)
	{
		_curViewIndex = 0;
		return base._onInit (parm);
	}
	
	protected override void _handleBackKey ()
	{
		// revert to previous view before going back to previous page
		
		if(_curViewIndex > 0)
		{
			// From a later view, the base CanGoBack check and OnBackKeyDelegateList are skipped;
			// only the view changes.
			if(!UIPopup.PopupVisible && !UIManager.IsLoading)
			{
				GoBack(null);
			}
		}
		else
		{
			base._handleBackKey();
		}
	}
	
	public void NextView()
	{
		if(ViewActions.Count > 0)
		{
			// Clamps at the last view: with 3 views at index 2, nextIndex stays 2 and nothing
			// runs.
			int nextIndex = Mathf.Min(_curViewIndex+1, ViewActions.Count-1);
			if(nextIndex != _curViewIndex) _activateView(nextIndex);
		}
	}
	
	public void PreviousView()
	{
		if(ViewActions.Count > 0)
		{
			int prevIndex = Mathf.Max(_curViewIndex-1, 0);
			if(prevIndex != _curViewIndex) _activateView(prevIndex);
		}
	}
	
	public void GotoViewByData(object parm)
	{
		if(parm != null && parm is DATASET)
		{
			DATASET data = (DATASET)parm;
			
			if(data.ContainsKey("index"))
			{
				GotoView(System.Convert.ToInt32(data["index"]));
			}
		}
	}
	
	public override void GotoView(int index)
	{
		// Out-of-range indexes and the current index are ignored.
		if(ViewActions.Count > 0 && index != _curViewIndex && index >= 0 && index < ViewActions.Count)
		{
			_activateView(index);
		}
	}
	
	void _activateView(int index)
	{
		_curViewIndex = index;
		
		if(ViewActions[_curViewIndex] != null)
		{
			// Re-runs the view's action with its own stored input parameter.
			ViewActions[_curViewIndex].Init(ViewActions[_curViewIndex].InputParameter);
		}
	}
	
	public override void GoBack(System.Action<DATASET> onCloseCallback)
	{
		if(_curViewIndex <= 0) base.GoBack(onCloseCallback);
		else
		{	
			if(AlwaysBackToFirstView) GotoView(0);
			else PreviousView();
		}
	}
}
