/*
 * Generic repo lookups for the UI. RepoID and ItemId persist between calls and are overwritten by
 * "repoid" and "id" in the parameter, so a call without those keys reuses the last values.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;

public class UIActionRepoCommands : UICommands {
	// Source Repo
	public int RepoID = 0;
	// Source Repo's key.
	public int ItemId = 0;
	
	public string ItemKey = string.Empty;
	
	public string RepoIDKey = "repoid";
	
	public string ItemIdKey = "id";
	
	public void GetDataSetList(object parm) {
		if (parm != null && parm is DATASET) {
			DATASET data = (DATASET)parm;
			
			if (data.ContainsKey(RepoIDKey)) {
				RepoID = System.Convert.ToInt32(data[RepoIDKey]);	
			}
			
			if (data.ContainsKey(ItemIdKey)) {
				ItemId = System.Convert.ToInt32(data[ItemIdKey]);
			}
		}
		
		List<DATASET> list = new List<DATASET>();
		
		// Converts each DATATABLE under the item's ItemKey field to a DATASET. A null result gives
		// an empty list.
		List<DATATABLE> datList = RepoManager.GetRepoDataTableList(RepoID, ItemId, ItemKey);
		
		if (datList != null) {
			for (int i=0; i<datList.Count; ++i) {
				list.Add(datList[i].ConvertToDataset());
			}
		}
		
		OutputParameter = list;
		UIEventDelegate.Execute( CmdDelegateList );
	}
	
	public void GetDataSet(object parm) {
		if (parm != null && parm is DATASET) {
			DATASET data = (DATASET)parm;
			
			if (data.ContainsKey(RepoIDKey)) {
				RepoID = System.Convert.ToInt32(data[RepoIDKey]);	
			}
			
			if (data.ContainsKey(ItemIdKey)) {
				ItemId = System.Convert.ToInt32(data[ItemIdKey]);
			}
		}
		
		List<DATASET> list = RepoManager.GetRepoData(RepoID, ItemId);
		
		// Only the first matching record is used. No match gives an empty DATASET.
		DATASET ds = list.Count > 0 ? list[0] : new DATASET();
		
		OutputParameter = ds;
		UIEventDelegate.Execute( CmdDelegateList );
	}
}
