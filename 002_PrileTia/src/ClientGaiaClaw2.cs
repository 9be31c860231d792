/*
 * Moves the hero's skill effects onto the opponent's throne after spawning and after each change
 * of owner. Each effect is detached from the hero, so it stays at the throne marker instead of
 * following the hero.
 */
using UnityEngine;
using System.Linq;
using PrileTia.Nornelia.BattleLogic;

public class ClientGaiaClaw2 : ClientHero {

	public override void Spawn(BattleHeroSpawnSucceedEventArgs arg) {
		base.Spawn(arg);
		ThroneMarker[] throneMarkers = ClientBattleManager.Instance.GetThornesMarker();
		// First throws InvalidOperationException if no marker belongs to a different player.
		var opponentMarker = throneMarkers.First(t => t.PlayerIndex != arg.PlayerIndex);
		foreach (var vfx in this.SkillParticleEffect) {
			vfx.transform.SetParent(null);
			vfx.transform.position = opponentMarker.transform.position;
		}
	}
	
	public override void PlayerIndexChanged(BattleHeroPlayerIndexChangedArgs args) {
		base.PlayerIndexChanged(args);
		ThroneMarker[] throneMarkers = ClientBattleManager.Instance.GetThornesMarker();
		// The new owner index is used, so the effects jump to the throne that is now the
		// opponent's.
		var opponentMarker = throneMarkers.First(t => t.PlayerIndex != args.NewPlayerIndex);
		foreach (var vfx in this.SkillParticleEffect) {
			vfx.transform.SetParent(null);
			vfx.transform.position = opponentMarker.transform.position;
		}
	}
}
