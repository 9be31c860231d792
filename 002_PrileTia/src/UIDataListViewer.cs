/*
 * Steps through a list of DATASET entries and reports results through delegates instead of return
 * values: each query writes a DATASET, or the current entry, to OutputParameter and then runs its
 * own delegate list. _curIndex is the only shared state; GetNextItem, GetPrevItem, SetIndex and
 * GetIndexOfItem move it, and GetCurrentItem reads it.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIDataListViewer : UINode
{
	[HideInInspector]
	public List<UIEventDelegate> GetItemDelegateList = new List<UIEventDelegate>();
	
	[HideInInspector]
	public List<UIEventDelegate> GetItemCountDelegateList = new List<UIEventDelegate>();
	
	[HideInInspector]
	public List<UIEventDelegate> GetIndexOfItemDelegateList = new List<UIEventDelegate>();
	
	public string ItemIndexKey = "itemindex";
	public string NumberCountKey = "numberofitems";
	public string ListKey = "list";
	
	public string SourceIndexOfItemPropertyKey = "sourceindexofitemproperty";
	public string DataIndexOfItemPropertyKey = "dataindexofitemproperty";
	public string IndexOfItemKey = "indexofitem";
	
	public bool WrapNextItemLoop = true;
	
	private int _curIndex = 0;
	
	private List<DATASET> _list = new List<DATASET>();
	
	/// <summary>
	/// Accepts the list itself or a DATASET holding it under ListKey; any other parameter keeps the
	/// previous list, and _curIndex is not reset here.
	/// </summary>
	override protected bool _onInit(object parm)
	{
		if(parm is List<DATASET>)
		{
			_list = (List<DATASET>)parm;
		}
		else if(parm is DATASET)
		{
			DATASET data = (DATASET)parm;
			
			if(data.ContainsKey(ListKey) && data[ListKey] is List<DATASET>)
			{
				_list = (List<DATASET>)data[ListKey];
			}
		}
		
		return true;
	}
	
	public void GetNumberOfItems()
	{
		DATASET dict = new DATASET();
		dict.Add(NumberCountKey, _list.Count);
		this.OutputParameter = dict;
		UIEventDelegate.Execute(GetItemCountDelegateList);
	}
	
	public void GetCurrentItem()
	{
		this.OutputParameter = _getItemByIndex(_curIndex);
		UIEventDelegate.Execute(GetItemDelegateList);
	}
	
	/// <summary>
	/// With 3 items and _curIndex 2, wrapping moves to 0 and reports item 0; without wrapping the
	/// index stays 2 and no delegates run.
	/// </summary>
	public void GetNextItem()
	{
		if(_list.Count <= 0) return;
	
		bool fire = true;
		
		if(_curIndex+1 >= _list.Count)
		{
			if(this.WrapNextItemLoop)
			{
				_curIndex = 0;
			}
			else
			{
				fire = false;
			}
		}
		else
		{
			++_curIndex;
		}
		
		if(fire)
		{
			GetCurrentItem();
		}
	}
	
	/// <summary>
	/// Also governed by WrapNextItemLoop: from index 0 of 3 items it wraps to 2, otherwise nothing
	/// is reported.
	/// </summary>
	public void GetPrevItem()
	{
		if(_list.Count <= 0) return;
		
		bool fire = true;
		
		if(_curIndex-1 < 0)
		{
			if(this.WrapNextItemLoop)
			{
				_curIndex = _list.Count-1;
			}
			else
			{
				fire = false;
			}
		}
		else
		{
			--_curIndex;
		}
		
		if(fire)
		{
			GetCurrentItem();
		}
	}
	
	public void SetIndex(object parm)
	{
		if(parm != null && parm is DATASET)
		{
			DATASET dict = (DATASET)parm;
			
			if(dict.ContainsKey(ItemIndexKey))
			{
				_setIndex(System.Convert.ToInt32(dict[ItemIndexKey]));
			}
		}
	}
	
	private void _setIndex(int index)
	{
		// The upper bound is _list.Count, so an index of Count or more lands on Count, for which
		// _getItemByIndex returns null.
		_curIndex = Mathf.Clamp(index, 0, _list.Count);
	}
	
	private DATASET _getItemByIndex(int index)
	{
		if(index >= 0 && index < _list.Count)
		{
			return _list[index];
		}
		
		return null;
	}
	
	/// <summary>
	/// The search starts at ItemIndexKey when given, otherwise at the current index, and leaves
	/// _curIndex at that start. Only the first match fires, and values are compared with
	/// object.Equals, so a boxed int 3 does not match a boxed long 3.
	/// </summary>
	public void GetIndexOfItem(object parm)
	{
		if(parm != null && parm is DATASET)
		{
			DATASET dict = (DATASET)parm;
			
			if(dict.ContainsKey(SourceIndexOfItemPropertyKey))
			{
				SetIndex(dict);
				
				object val = dict[SourceIndexOfItemPropertyKey];
				
				for(int i = _curIndex; i < _list.Count; i++)
				{
					DATASET data = _list[i];
					
					if(data.ContainsKey(DataIndexOfItemPropertyKey))
					{
						object targetVal = data[DataIndexOfItemPropertyKey];
						
						if(val.Equals(targetVal))
						{
							DATASET retDict = new DATASET();
							retDict.Add (IndexOfItemKey, i);
							this.OutputParameter = retDict;
							UIEventDelegate.Execute(GetIndexOfItemDelegateList);
							break;
						}
					}
				}
			}
		}
	}
}
