/*
 * Base for views that display a DATASET: SetValue takes a DATASET, or the first entry of a list,
 * and hands it to the subclass's _setValue, while null, an empty list or any other type goes to
 * SetEmpty. Subclasses override _setValue and _setEmpty and call _onValueChanged and _onFilled to
 * raise the matching delegate lists.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIDataView : UINode
{
	[HideInInspector]
	public List<UIEventDelegate> SetValueDelegateList = new List<UIEventDelegate>();
	
	[HideInInspector]
	public List<UIEventDelegate> ValueChangeDelegateList = new List<UIEventDelegate>();
	
	[HideInInspector]
	public List<UIEventDelegate> SetEmptyDelegateList = new List<UIEventDelegate>();
	
	[HideInInspector]
	public List<UIEventDelegate> NotEmptyDelegateList = new List<UIEventDelegate>();
	
	public void SetEmpty()
	{
		_setEmpty();
		UIEventDelegate.Execute(SetEmptyDelegateList);
	}
	
	public void SetValue(object input)
	{
		if(input == null)
		{
			SetEmpty();
			return;
		}
		
		DATASET data = null;
		
		if(input is List<DATASET>)
		{
			List<DATASET> dataList = (List<DATASET>)input;
			
			if(dataList != null && dataList.Count > 0)
			{
				data = dataList[0];
			}
		}
		else if(input is DATASET)
		{
			data = (DATASET)input;
		}
		
		if(data == null)
		{
			SetEmpty();
			return;
		}
		
		// Value-change delegates run only when the subclass reports a change, while
		// SetValueDelegateList runs after every accepted input.
		if(_setValue(data))
		{
			_onValueChanged();
		}
		
		UIEventDelegate.Execute(SetValueDelegateList);
	}
	
	protected void _onValueChanged()
	{
		UIEventDelegate.Execute(ValueChangeDelegateList);
	}
	
	protected void _onFilled()
	{
		UIEventDelegate.Execute(NotEmptyDelegateList);
	}
	
	virtual protected bool _setValue(DATASET input, int index = 0)
	{
		return false;
	}
	
	virtual protected void _setEmpty()
	{
		
	}
}
