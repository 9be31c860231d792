/*
 * Shows or hides two opposing groups of GameObjects: Obj follows the requested state and
 * ToggledObj gets the opposite, after which the show or hide delegate list runs. IsShown holds the
 * last state applied and is what ToggleObject flips.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIActionShowObj : UIAction {
	public bool IsShown;
	
	public List<GameObject> Obj = new List<GameObject>();
	public List<GameObject> ToggledObj = new List<GameObject>();
	
	[HideInInspector]
	public List<UIEventDelegate> OnShowDelegateList = new List<UIEventDelegate>();
	
	[HideInInspector]
	public List<UIEventDelegate> OnHideDelegateList = new List<UIEventDelegate>();
	
	public void ShowObject() { 
		_showObj(true); 
		UIEventDelegate.Execute(OnShowDelegateList);
	}
	
	public void HideObject() { 
		_showObj(false);
		UIEventDelegate.Execute(OnHideDelegateList);
	}
	
	public void ToggleObject() { 
		_showObj(!IsShown); 
		
		if (IsShown) {
			UIEventDelegate.Execute(OnShowDelegateList);
		}
		else {
			UIEventDelegate.Execute(OnHideDelegateList);
		}
	}
	
	private void _showObj(bool show) { 
		IsShown = show;
		
		// Null slots, including destroyed objects, are skipped.
		for (int i=0; i<Obj.Count; i++) { if (Obj[i] != null) {Obj[i].SetActive(show); } }
		for (int i=0; i<ToggledObj.Count; i++) { if (ToggledObj[i] != null) { ToggledObj[i].SetActive(!show); } }
	}
}
