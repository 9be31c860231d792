/*
 * Loads a Texture2D through ResourceManager from a path in the data, either in the row at index of
 * the table list under Key when AttributeName is set or straight under Key, and assigns it in the
 * load callback. DoneLoadTextureDelegateList runs after every callback, even when nothing usable
 * was loaded.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIDataViewTexture : UIDataView
{
	[HideInInspector]
	public List<UIEventDelegate> DoneLoadTextureDelegateList = new List<UIEventDelegate>();

	public UITexture Texture = null;
	public string Key = "sprite";
	public string AttributeName = string.Empty;
	public string Bundle = string.Empty;
	
	override protected void _setEmpty()
	{
		if(Texture != null) Texture.gameObject.SetActive(false);
	}
	
	override protected bool _setValue(DATASET dict, int index = 0)
	{
		if(Texture == null) return false;
		
		if(dict.ContainsKey(Key))
		{
			string path = string.Empty;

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
							path = d[AttributeName];
						}
					}
				}
			}
			else if(dict[Key] is string)
			{
				path = (string)dict[Key];
			}

			if(!string.IsNullOrEmpty(path))
			{
				// Shown before loading ends, which undoes a hide done by _setEmpty.
				Texture.gameObject.SetActive(true);
				ResourceManager.Load(path, Bundle, false, _doneLoadTexture, null, false);
			}
		}
		else
		{
			SetEmpty();
		}
		
		return false;
	}
	
	void _doneLoadTexture(List<AssetBundleItemInfo> obj, object parm)
	{
		if(obj != null && obj.Count > 0)
		{
			Texture2D texture = obj[0].Obj as Texture2D;
			
			if(texture != null) 
			{
				Texture.mainTexture = texture;
			}
		}
		
		UIEventDelegate.Execute(DoneLoadTextureDelegateList);
	}
}
