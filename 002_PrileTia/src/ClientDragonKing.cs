using UnityEngine;
using PrileTia.Nornelia.BattleLogic;
using PrileTia.Nornelia.Domain.Battle;

public class ClientDragonKing : ClientHero {
	
	public override void ChangeState(BattleHeroStateChangeEventArgs args) {
		base.ChangeState(args);
		
		//idle animation need set to there player path's lane top
		if(args.CurrentState == PrileTia.Nornelia.Domain.Enum.HeroStatus.Init) {
			PathInfo plrPathToBeDealt = null;
			//get the top path in player paths
			PathInfo[] paths = ClientBattleManager.Instance.Paths;
			foreach(PathInfo plrPath in paths) {
				//choose the player's path that's being spawned
				if(plrPath.PlayerIndex == this.PlayerNo) {
					//choose the highest lane
					if(plrPathToBeDealt == null) {
						plrPathToBeDealt = plrPath;
					} else if (plrPathToBeDealt.LaneIndex < plrPath.LaneIndex) {
						plrPathToBeDealt = plrPath;
					}
				}
			}
			
			if(plrPathToBeDealt != null) {
				CachedTransform.position = plrPathToBeDealt.GetPositionByPercentage(0f).FromVector3D();
			}
		}
	}
}
