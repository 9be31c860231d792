/*
 * Hero that charges along its path at skill speed once it starts dying.
 */
using UnityEngine;
using PrileTia.Nornelia.BattleLogic;
using PrileTia.Nornelia.Domain.Enum;

public class ClientHellHound : ClientHero {
	public int DeathChargeSkillIndex;
	
	public override void ChangeState(BattleHeroStateChangeEventArgs args) {
		if(args.CurrentState == HeroStatus.Dying) {
			base.ChangeState(args);
			// Converts the skill's charge speed into path fractions per second; ChargeSpeed 10 on
			// a path of length 50 gives 0.2, so the whole path takes five seconds.
			_currentSpeed = Stats.Skills[DeathChargeSkillIndex].ChargeSpeed / CurrentPath.Length;
		} else {
			base.ChangeState(args);
		}
	}
	
	private void Update() {
		if (ClientBattleManager.Instance.IsPaused) return;
		
		if (CurrentPath == null || _state == HeroStatus.Dead) {
			return;
		}

		// While fighting, the look-ahead stays on only when moving forward; a stopped or reversing
		// fighter keeps its facing.
		var interpolateTime =
			_state != HeroStatus.Fighting ||
			_currentSpeed * _speedMultiplier > 0f
				? 0.1f
				: 0f;
		SetPosition(CurrentPosition + _currentSpeed * _speedMultiplier * Time.deltaTime, interpolateTime);
	}
}
