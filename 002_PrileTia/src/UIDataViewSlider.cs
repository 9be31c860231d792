/*
 * Shows a number from the data on a UISlider, or on a filled UISprite when there is no slider,
 * keeping the value present at awake as the default. The number comes from the row at index of the
 * table list under Key when AttributeName is set, or straight from Key otherwise, and changes are
 * measured against the value read back from the control.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIDataViewSlider : UIDataView
{
	public UISlider Slider = null;
	public UISprite FilledSprite = null;
	
	public string Key = "id";
	public string AttributeName = "name";
	
	protected float _defaultValue = 0f;
	protected float _lastValue = 0f;

	override protected void _onAwake()
	{
		float _val = 0f;
		
		if(Slider != null)
		{
			_val = Slider.value;
		}
		
		else if(FilledSprite != null)
		{
			_val = FilledSprite.fillAmount;
		}
		
		_lastValue = _defaultValue = _val;
	}
	
	override protected void _setEmpty()
	{
		// Raises the value-change event itself, because SetEmpty does not pass through _setValue's
		// return value.
		bool hasChange = _lastValue != _defaultValue;

		if(hasChange)
		{
			_onValueChanged();
		}
		
		_lastValue = _defaultValue;
		
		if(Slider != null) Slider.value = _lastValue; 
		if(FilledSprite != null) FilledSprite.fillAmount = _lastValue;
	}
	
	override protected bool _setValue(DATASET dict, int index = 0)
	{
		if(Slider == null && FilledSprite == null) return false;
		
		// A missing key writes the default value rather than clearing the view.
		float val = _defaultValue;
		
		if(dict.ContainsKey(Key))
		{
			if(!string.IsNullOrEmpty(AttributeName))
			{
				List<DATATABLE> table = dict.GetTableList(Key);

				if(table != null)
				{
					if(index >= 0 && index < table.Count)
					{
						DATATABLE d = table[index];

						if(d.ContainsKey(AttributeName))
						{
							val = System.Convert.ToSingle(d[AttributeName]);
						}
					}
				}
			}
			else
			{
				val = System.Convert.ToSingle(dict[Key]);
			}
		}
		
		if(Slider != null) Slider.value = val;
		
		if(FilledSprite != null) FilledSprite.fillAmount = val;
		
		bool hasChange = false;
		
		if(Slider != null)
		{
			hasChange = _lastValue != Slider.value;
			
			// Filled fires only when leaving the default: with default 0, going from 0 to 0.5
			// fires it, then from 0.5 to 0.7 does not.
			if(hasChange && Slider.value != _defaultValue && _lastValue == _defaultValue)
			{
				_onFilled();
			}
			
			_lastValue = Slider.value;
		}
		else if(FilledSprite != null)
		{
			hasChange = _lastValue != FilledSprite.fillAmount;
			
			if(hasChange && FilledSprite.fillAmount != _defaultValue && _lastValue == _defaultValue)
			{
				_onFilled();
			}
			
			_lastValue = FilledSprite.fillAmount;
		}

		return hasChange;
	}
}
