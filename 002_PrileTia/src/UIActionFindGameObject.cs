/*
 * Looks up GameObjects at init, either every object with tag SearchKey when KeyIsTag is set or the
 * one GameObject.Find returns for that name, and passes the list to _handleFoundObj. By default
 * that method publishes the list under "result", and subclasses override it to publish something
 * else.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIActionFindGameObject : UIAction 
{
	public string		SearchKey;
	public bool			KeyIsTag;
	
	protected override bool _onInit (object parm)
	{
		// An empty SearchKey fails init before the base init runs.
		if(string.IsNullOrEmpty(SearchKey))
			return false;
		
		if(!base._onInit(parm))
			return false;
		
		List<GameObject> obj = new List<GameObject>();
		
		if(KeyIsTag)
			obj.AddRange(GameObject.FindGameObjectsWithTag(SearchKey));
		else
		{
			GameObject found = GameObject.Find(SearchKey);
			// A failed lookup by name still publishes an empty list.
			if(found != null)
				obj.Add(found);
		}
		
		_handleFoundObj(obj);
		
		_doneInit = true;
		return true;		
	}

	protected virtual void _handleFoundObj(List<GameObject> obj)
	{
		DATASET ret = new DATASET();
		ret.Add("result", obj);
		OutputParameter = ret;
	}
}
