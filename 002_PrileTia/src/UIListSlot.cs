/*
 * Treats list items as fixed slots filled by position from _itemDataList. Each created item's data
 * is recorded, AddToSlot and the remove methods edit the list, and Refresh re-initialises each
 * slot item from the entry at its position, giving slots past the end null. Submit outputs only
 * the DATASET entries.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIListSlot : UIList
{
	protected List<object> _itemDataList = new List<object>();
	
	protected override bool _onSubmit ()
	{
		// output assembled list as dataset list if it's possible

		List<DATASET> datasetList = new List<DATASET> ();


		// Non-DATASET entries are dropped, so the output may be shorter than the filled slots.
		for(int i=0; i<_itemDataList.Count; ++i)
		{
			if(_itemDataList[i] is DATASET)
			{
				datasetList.Add((DATASET)_itemDataList[i]);
			}
		}
		
		OutputParameter = datasetList;
		return true;
	}
	
	protected override void _onCreateItem (GameObject go, object parm)
	{
		// always add data to slot
		_itemDataList.Add(parm);
	}
	
	protected override void _cleanUp ()
	{
		base._cleanUp ();
		_itemDataList.Clear();
	}

	public override void Refresh ()
	{
		for(int i=0; i < _itemUIBaseList.Count; ++i)
		{
			if(_itemUIBaseList[i] == null) continue;
			
			_itemUIBaseList[i].Index = i;
			
			// Slots past the end of the data are re-initialised with null, which empties them
			// after a removal.
			if(i >= _itemDataList.Count)
			{
				_itemUIBaseList[i].Init(null);
				continue;
			}
			
			_itemUIBaseList[i].Init(_itemDataList[i]);
		}
	}
	
	public void AddToSlot(object itemData)
	{
		// only insert if slot is available
		if(itemData is DATASET)
		{			
			// A single dataset goes into position Count, the first empty slot, and is refused once
			// every ItemList slot is filled.
			int index = _itemDataList.Count;
			
			if(index > 0)
			{
				if(index < ItemList.Count)
				{
					if(index < _itemDataList.Count) _itemDataList[index] = itemData;
					else
					{
						// The same object is never placed twice.
						if(_itemDataList.Contains(itemData)) return; 
						_itemDataList.Add(itemData);
					}
				}
				else return;
			}
			else _itemDataList.Add(itemData);
			
			if(index < _itemUIBaseList.Count && _itemUIBaseList[index] != null)
			{
				_itemUIBaseList[index].Init(itemData);
			}
		}
		else if(itemData is List<DATASET>)
		{
			List<DATASET> dataset = (List<DATASET>)itemData;
			
			// A non-empty list replaces all slot data and redraws; an empty list changes nothing.
			if(dataset.Count > 0)
			{
				_itemDataList.Clear();
				
				for(int i=0;i<dataset.Count;++i)
				{
					_itemDataList.Add(dataset[i]);
				}
				
				Refresh();
			}
		}
	}

	public void RemoveFromSlotByData(object itemData)
	{
		if(itemData is DATASET)
		{
			DATASET data = (DATASET)itemData;
			DATASET curData = null;
			
			for(int i=0; i<_itemDataList.Count; ++i)
			{
				curData = _itemDataList[i] as DATASET;
				// Matching is by Key; entries that are not a DATASET are skipped.
				if(curData != null && curData.Key == data.Key)
				{
					_itemDataList.RemoveAt(i);
					Refresh();
				}
			}
		}
	}
	
	public void RemoveFromSlot()
	{
		if(_curSelectedIndex >= 0 && _curSelectedIndex < _itemDataList.Count)
		{
			// Later entries move up one slot when Refresh redraws.
			_itemDataList.RemoveAt(_curSelectedIndex);
			Refresh();
		}
	}

	public void ClearSlots()
	{
		_itemDataList.Clear();
		Refresh();
		_curSelectedIndex = 0;
	}
}
