/*
 * Turns a level repo key into a one-based stage number for the UI, stored under ResultKey.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIActionPVECommands : UICommands {
	public string ResultKey = string.Empty;
	
	public void GetStageNumber(object parm) {
		if (parm != null && parm is DATASET) {
			DATASET data = (DATASET)parm;
			
			// Nothing is output unless the level record has "faction" and GetStageIndexByID
			// returns 0 or more. Example: index 0 is reported as 1.
			List<DATASET> list = RepoManager.GetRepoData(RepoManager.Instance.LevelRepoID, data.Key);
			if (list != null && list.Count > 0 && list[0].ContainsKey("faction")) {
				GAMEFACTION faction = (GAMEFACTION)System.Convert.ToInt32(list[0]["faction"]);
				int stageNumber = GameManager.GetStageIndexByID(data.Key, faction);
				if (stageNumber >= 0) {
					DATASET stageData = new DATASET();
					stageData.Add(ResultKey, stageNumber + 1);
					OutputParameter = stageData;
					UIEventDelegate.Execute( CmdDelegateList );
				}
			}
		}
	}
}
