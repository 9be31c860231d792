/*
 * Writes text from the data to a UILabel between Prefix and Postfix, choosing the row for the
 * current language from a table or decoding an inline JSON list of language entries. The last
 * DATASET is kept so that a language change, received through ConfigManager.LanguageChange while
 * enabled or noticed on re-enable, reapplies it. _lastValue and the awake-time label text drive
 * the value-change and filled events.
 */
using UnityEngine;
using System.Collections.Generic;

using Newtonsoft.Json;

public class UIDataViewString : UIDataView
{
	[HideInInspector]
	public List<UIEventDelegate> GetSizeDelegateList = new List<UIEventDelegate>();

	public UILabel Label = null;
	public string Prefix = string.Empty;
	public string Postfix = string.Empty;
	public string Key = "id";
	public string AttributeName = "name";
	public string LabelWidthName = "width";
	public string LabelHeightName = "height";
	public bool CheckJsonString = true;
	
	protected string _defaultValue = string.Empty;
	protected string _lastValue = string.Empty;
	
	protected DATASET valueDict = null;
	protected int _lastKnownLanguageIndex = ConfigManager.GAME_LANGUAGE;
	
	override protected void _onAwake()
	{
		_lastValue = _defaultValue = Label != null ? Label.text : string.Empty;
	}
	
	override protected void _onEnable()
	{
		// Catches a language change made while disabled, since the handler is subscribed only
		// while enabled.
		if(_lastKnownLanguageIndex != ConfigManager.GAME_LANGUAGE)
		{
			_onLanguageChange();
		}
		
		ConfigManager.LanguageChange += _onLanguageChange;
	}
	
	override protected void _onDisable()
	{
		ConfigManager.LanguageChange -= _onLanguageChange;
	}
	
	/// <summary>
	/// Reapplies through _setValue directly, so SetValueDelegateList does not run and the change
	/// result is discarded.
	/// </summary>
	protected void _onLanguageChange()
	{
		_lastKnownLanguageIndex = ConfigManager.GAME_LANGUAGE;
		
		_setValue(valueDict);
	}
	
	override protected void _setEmpty()
	{
		bool hasChange = _lastValue != _defaultValue;

		if(hasChange)
		{
			_onValueChanged();
		}
		
		Label.text = Prefix + _defaultValue + Postfix;
		
		_lastValue = _defaultValue;
	}
	
	override protected bool _setValue(DATASET dict, int index = 0)
	{
		if(Label == null || dict == null)
		{
			return false;
		}

		valueDict = dict;

		string val = _defaultValue;
		
		if(dict.ContainsKey(Key))
		{
			if(!string.IsNullOrEmpty(AttributeName))
			{
				List<DATATABLE> table = dict.GetTableList(Key);

				if(table != null)
				{
					// The index argument is replaced by the language: language 2 with a 2-row
					// table picks row 1. For an empty table Mathf.Clamp yields -1, which the check
					// below skips.
					index = Mathf.Clamp(ConfigManager.GAME_LANGUAGE, 0, table.Count-1);
				    
				    if(index >= 0)
				    {
				        DATATABLE d = table[index];

				        if(d.ContainsKey(AttributeName))
				        {
				            val = d[AttributeName];
				        }
				    }
				}
			}
			else if(dict[Key] != null)
			{
				val = dict[Key].ToString().Trim();
                
                // Only a trimmed string starting with [{ and ending with }] is treated as a JSON
                // list of language tables.
                if(CheckJsonString && val.StartsWith("[{") && val.EndsWith("}]"))
                {
                    List<DATATABLE> table = JsonConvert.DeserializeObject<List<DATATABLE>>(val);
                    
                    val = LanguageManager.ExtractFromLanguage(table);
                }
			}
		}

		Label.text = Prefix + val + Postfix;

		bool hasChange = _lastValue != val;
		
		if(hasChange && val != _defaultValue && _lastValue == _defaultValue)
		{
			_onFilled();
		}
		
		_lastValue = val;

		return hasChange;
	}

	/// <summary>
	/// Reports the label's printed size under the configured width and height keys.
	/// </summary>
	public void GetLabelLength()
	{
		DATASET dict = new DATASET();
		dict.Add(LabelWidthName, Label.printedSize.x);
		dict.Add(LabelHeightName, Label.printedSize.y);
		this.OutputParameter = dict;
		UIEventDelegate.Execute(GetSizeDelegateList);
	}
}
