/*
 * Instantiates Prefab once per initialisation, optionally renames it, and copies position,
 * rotation, scale or layer from a marker Transform taken from the inspector or the input DATASET.
 * The spawned object, if any, goes into a list under "result" in a new DATASET set as
 * OutputParameter; with no Prefab the list is empty.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIActionSpawn : UIAction {
	public GameObject Prefab;
	public Transform SpawnMarker;
	public string SpawnMarkerKey = "marker";
	public bool GetMarkerFromData;
	
	public bool SetToMarkerPosition = true;
	public bool SetToMarkerRotation = false;
	public bool SetToMarkerScale = false;
	public bool SetToMarkerLayer = false;
	
	public bool RenameObj = false;
	public string SpawnObjName = "Obj";
	public int SpawnObjIndex = 0;
	
	protected override bool _onInit (object parm)
	{
		List<GameObject> spawnedObjects = new List<GameObject>();
		if (Prefab != null)
		{
			GameObject newObj = GameObject.Instantiate(Prefab) as GameObject;
			// With the defaults this gives "Obj0"; SpawnObjIndex is not advanced here, so repeated
			// spawns share a name.
			if (RenameObj) { newObj.name = SpawnObjName + SpawnObjIndex; }
			spawnedObjects.Add(newObj);
			if (GetMarkerFromData) {
				if (parm != null && parm is DATASET) {
					DATASET data = (DATASET)(parm);
					// A marker found in the data overwrites SpawnMarker and stays for later calls;
					// a non-Transform entry is ignored.
					if (data.ContainsKey(SpawnMarkerKey) &&  data[SpawnMarkerKey] is Transform) { SpawnMarker = (Transform)(data[SpawnMarkerKey]); }
				}
			}
			
			if (SpawnMarker != null)
			{
				Transform newObjParent = newObj.transform;
				
				if (SetToMarkerPosition) { newObjParent.position = SpawnMarker.position; }
				if (SetToMarkerRotation) { newObjParent.rotation = SpawnMarker.rotation; }
				if (SetToMarkerScale) { newObjParent.localScale = SpawnMarker.localScale; }
				if (SetToMarkerLayer)
				{
					// The result includes the root's own Transform, so the root takes the marker's
					// layer too.
					Transform[] children = newObjParent.GetComponentsInChildren<Transform>();
					
					for (int j=0; j<children.Length; j++) { children[j].gameObject.layer = SpawnMarker.gameObject.layer; }
				}
			}
		}
		
		DATASET output = new DATASET();
		output["result"] = spawnedObjects;
		
		OutputParameter = output;
		
		return true;
	}
}
