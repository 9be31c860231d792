/*
 * Stationary hero that raises kill and respawn events when the server's update flags change.
 */
using UnityEngine;
using PrileTia.Nornelia.BattleLogic;

public class ClientSpire : ClientHero {
	public int KillEventId;
	public int RespawnEventId;
	
	/// <summary>
	/// 99 differs from any flag value the code expects, so the first server update always counts as
	/// a change.
	/// </summary>
	private uint _previousStateFlag = 99;

	
	public override void ServerUpdate(BattleHeroUpdateEventArgs arg) {
		base.ServerUpdate(arg);
		if (_previousStateFlag != arg.Flags) {
			_previousStateFlag = arg.Flags;
			// Flag 1 means killed: the kill event is raised and the HUD is hidden. Any other value
			// raises the respawn event and shows the HUD again.
			if (_previousStateFlag == 1) {
				UIRaiseEvent.RaiseEventByID(KillEventId, this.gameObject);
				
				if(Hud != null) {
					Hud.gameObject.SetActive(false);
				}
				//anim controlled by animator
			} else {
				UIRaiseEvent.RaiseEventByID(RespawnEventId, this.gameObject);
				if(Hud != null) {
					Hud.gameObject.SetActive(true);
				}
				//anim controlled by animator
			}
		}
	}

	/// <summary>
	/// Left empty so path movement never moves this hero.
	/// </summary>
	public override void SetPosition(float dist, float lookAhead = 0.1f) {
	}
}
