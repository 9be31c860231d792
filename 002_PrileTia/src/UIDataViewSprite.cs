/*
 * Shows a sprite name from the data on a UISprite, switching to an alternative atlas when the
 * default atlas lacks that name. The name and atlas at awake form the default state that _setEmpty
 * restores, and _lastSpriteName tracks the previous name so _setValue can report changes and the
 * first move away from the default.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIDataViewSprite : UIDataView
{
	public UISprite Sprite = null;

	public string Key = "id";
	public string AttributeName = "sprite";
	public string FillAmoutKey = string.Empty;
	public List<UIAtlas> AlternativeAtlas = new List<UIAtlas>();
	
	private UIAtlas _defaultAtlas;
	
	private string _defaultSpriteName;
	private string _lastSpriteName;
	
	/// <summary>
	/// Captures the sprite's atlas on first read, so later atlas switches do not replace the
	/// default.
	/// </summary>
	private UIAtlas DefaultAtlas
	{
		get
		{
			if(_defaultAtlas == null)
			{
				_defaultAtlas = Sprite != null ? Sprite.atlas : null;
			}
			
			return _defaultAtlas;
		}
		
		set
		{
			_defaultAtlas = value;
		}
	}
	
	override protected void _onAwake()
	{
		_lastSpriteName = _defaultSpriteName = Sprite != null ? Sprite.spriteName : string.Empty;
	}
	
	/// <summary>
	/// Assumes Sprite is assigned.
	/// </summary>
	override protected void _setEmpty()
	{
		bool hasChange = _lastSpriteName != _defaultSpriteName;

		if(hasChange)
		{
			_onValueChanged();
		}
		
		Sprite.atlas = DefaultAtlas;
		Sprite.spriteName=  _defaultSpriteName;
		
		_lastSpriteName = _defaultSpriteName;
	}
	
	public void SetFillAmount(object input)
	{
		// Input must be a DATASET or null; the cast throws on any other type.
		DATASET data = (DATASET)input;
		
		if(data == null) return;
		
		if(!string.IsNullOrEmpty(FillAmoutKey) && data.ContainsKey(FillAmoutKey))
		{
			Sprite.fillAmount = System.Convert.ToSingle(data[FillAmoutKey]);
		}
	}
	
	override protected bool _setValue(DATASET dict, int index = 0)
	{
		if(Sprite == null) return false;
		
		if(dict.ContainsKey(Key))
		{
			string val = string.Empty;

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
							val = d[AttributeName];
						}
					}
				}
			}
			else if(dict[Key] is string)
			{
				val = (string)dict[Key];
			}

			if(!string.IsNullOrEmpty(val))
			{
				// The first alternative atlas containing the name wins; if none does, the atlas
				// stays as it was and the name is still set.
				if(DefaultAtlas != null && !DefaultAtlas.GetListOfSprites().Contains(val))
				{
					for(int i = 0; i < AlternativeAtlas.Count; i++)
					{
						if(AlternativeAtlas[i].GetListOfSprites().Contains(val))
						{
							Sprite.atlas = AlternativeAtlas[i];

							break;
						}
					}
				}
				else if(DefaultAtlas != null)
				{
					Sprite.atlas = DefaultAtlas;
				}

				Sprite.spriteName = val;
			}
		}
		else
		{
			// SetEmpty restores the default name, so the check below then finds no change.
			SetEmpty();
		}
		
		bool hasChange = _lastSpriteName != Sprite.spriteName;

		if(hasChange && Sprite.spriteName != _defaultSpriteName && _lastSpriteName == _defaultSpriteName)
		{
			_onFilled();
		}
		
		_lastSpriteName = Sprite.spriteName;

		return hasChange;
	}
}
