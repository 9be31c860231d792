/*
 * Loads a prefab through ResourceManager from the path and optional bundle in the data and
 * instantiates it, optionally parenting it under ObjHolder and resetting its local transform and
 * layer. _setValue only starts the load; the callback _doneLoadPrefab destroys any previous
 * instance before creating the new one and runs DoneLoadDelegateList whether or not loading
 * succeeded.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIDataViewPrefab : UIDataView 
{
	[HideInInspector]
	public List<UIEventDelegate> DoneLoadDelegateList = new List<UIEventDelegate>();
	
	public string PathKey = "path";
	public string BundleKey = "bundle";

	public Transform ObjHolder = null;
	public bool SetPositionToHolder = false;
	public bool SetRotationToHolder = false;
	public bool SetScaleToHolder = false;
	public bool SetLayerToHolder = false;
	
	public int ChangeCount = 0;
	
	public bool ShowLoading = true;
	
	private GameObject _obj = null;
	
	private bool _haveObjHolder = false;
	
	private int _changeCount = 0;
	
	override protected void _onAwake()
	{
		_haveObjHolder = ObjHolder != null;
	}
	
	/// <summary>
	/// Unused assets are unloaded only when _changeCount exceeds ChangeCount. This method resets
	/// the count and the load callback calls it before each instantiation, so the count is at most
	/// 1 here: with ChangeCount 0, replacing a loaded object unloads assets, and with 1 or more it
	/// never does.
	/// </summary>
	override protected void _setEmpty()
	{
		if(_obj != null)
		{
			Destroy(_obj);
			
			if(_changeCount > ChangeCount)
				Resources.UnloadUnusedAssets();
		}
		
		_changeCount = 0;
	}
	
	/// <summary>
	/// Both keys are cast directly to string when present; an empty path clears the current object
	/// instead of loading.
	/// </summary>
	override protected bool _setValue(DATASET dict, int index = 0)
	{
		string path = string.Empty;
		string bundle = string.Empty;
		
		if(dict is DATASET)
		{	
			DATASET d = dict;
			
			if(d.ContainsKey(PathKey))
			{
				path = (string)d[PathKey];
			}
			
			if(d.ContainsKey(BundleKey))
			{
				bundle = (string)d[BundleKey];
			}
		}

		if(!string.IsNullOrEmpty(path))
		{
			ResourceManager.Load(
				path, 
				bundle,
				true,
				_doneLoadPrefab,
				null,
				!ShowLoading);
		}
		else
		{
			SetEmpty();
		}
		return false;
	}
	
	protected void _doneLoadPrefab(List<AssetBundleItemInfo> itemInfoList, object parm)
	{
		if(itemInfoList != null && itemInfoList.Count > 0)
		{
			_setEmpty();
			
			//Create new GO		
			_obj = Instantiate(itemInfoList[0].Obj) as GameObject;
			
			if(_obj != null)
			{
				_changeCount++;
				
				//Check to see if there is an Obj Holder
				if(ObjHolder != null)
				{
					//Get a reference to the new object transforms
					Transform[] allTransforms = _obj.transform.GetComponentsInChildren<Transform>();
					
					//Set the new object as a child to our object holder
					_obj.transform.parent=ObjHolder;                                    
					
					//Set the prefab to the position of the holder..
					if(SetPositionToHolder)
						_obj.transform.localPosition = Vector3.zero;
					
					if(SetRotationToHolder)
					_obj.transform.localRotation = Quaternion.identity;
					
					if(SetScaleToHolder)
					_obj.transform.localScale = Vector3.one;
					
					// Applies the holder's layer to the root and every descendant, since
					// GetComponentsInChildren includes the root transform itself.
					if(SetLayerToHolder)
					for(int i=0; i<allTransforms.Length; i++)
					allTransforms[i].gameObject.layer = ObjHolder.gameObject.layer;
				}
				
				// If a holder was assigned at awake but has been destroyed since, the new object
				// is discarded at once.
				if(_haveObjHolder && ObjHolder == null)
				{
					_setEmpty();
				}
			}
		}
		
		UIEventDelegate.Execute(DoneLoadDelegateList);
	}
	
	override protected void _onDestroy()
	{
		_setEmpty();
	}
}
