using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Sets every object in Obj active or inactive from the current platform's flag when the action initialises.
/// </summary>
public class UIActionShowByPlatform : UIAction {
	public List<GameObject> Obj = new List<GameObject>();
	
	public bool ShowAndroid;
	public bool ShowIOS;
	public bool ShowPC = true;
	
	protected override bool _onInit (object parm)
	{
		if (!base._onInit(parm)) { return false; }
		
		bool show = Helper.IsAndroid ? ShowAndroid : (Helper.IsIOS ? ShowIOS : ShowPC);
		for (int i=0; i<Obj.Count; i++) { Obj[i].SetActive(show); }
		
		_doneInit = true;
		
		return true;
	}
}
