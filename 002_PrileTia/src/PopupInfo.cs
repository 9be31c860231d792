/*
 * Plain record of a popup's ID, prefab path, bundle and resize factor.
 */
using UnityEngine;

public class PopupInfo
{
	public int ID;
	public string PrefabPath;
	public string Bundle;
	
	public float ResizeFactor = 1.0f;
}
