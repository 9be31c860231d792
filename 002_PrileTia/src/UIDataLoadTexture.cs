/*
 * Downloads an image from the string URL under Key with Unity's WWW and assigns it to the
 * UITexture when the coroutine resumes; a missing key hides the texture's GameObject.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UIDataLoadTexture : UIDataView
{
	public UITexture Texture = null;
	public string Key = "url";
	
	override protected void _setEmpty()
	{
		if(Texture != null) Texture.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Always returns false, so no value-change event fires; an empty or non-string value leaves
	/// the texture unchanged.
	/// </summary>
	override protected bool _setValue(DATASET dict, int index = 0)
	{
		if(Texture == null) return false;
		
		if(dict.ContainsKey(Key))
		{
			string path = string.Empty;

			if(dict[Key] is string)
			{
				path = (string)dict[Key];
			}

			if(!string.IsNullOrEmpty(path))
			{
				StartCoroutine(DownloadTexture(path));
			}
		}
		else
		{
			this.SetEmpty();
		}
		
		return false;
	}

	IEnumerator DownloadTexture(string texturePath)
	{
		WWW pictureWWW = new WWW(texturePath);
		
		yield return pictureWWW;

		Texture.mainTexture = pictureWWW.texture;
	}
}
