/*
 * Tracks an energy meter for the hero and shows it in a charge bar. Spawn reads the energy cost
 * and the charge per use from the stats of two skills. ChangeState then resets or adds energy
 * according to which skill starts fighting. The charge bar is scaled, shown and hidden together
 * with the hero bar and mesh.
 */
using UnityEngine;
using PrileTia.Nornelia.BattleLogic;
using PrileTia.Nornelia.BattleLogic.Skills;
using PrileTia.Nornelia.Domain.HeroInfo;
using Newtonsoft.Json;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Domain.Battle;

public class ClientGuanyu2 : ClientHero {
	
	public int OmniSlashSkillIndex = 0;
	public int SpinSlashSkillIndex = 1;
	
	public string OmniSlashClassName = "OmniSlash";
	public string SpinSlashClassName = "SpinSlash";
	
	public string OmniNextSlashName = "OmniNextSlash";
	
	public Vector2 ChargeBarScaleMultiplier = new Vector2(1f, 2f);
	
	/// <summary>
	/// -1 means the value was not found in the skill stats; ChangeState skips energy tracking while
	/// either value is -1.
	/// </summary>
	[HideInInspector]
	public int SpinSlashChargeAmount = -1;
	[HideInInspector]
	public int OmniSlashActivateCost = -1;
	
	public int Energy {
		get;
		set;
	}
	
	public Guanyu2Charge Charge {
		get;
		set;
	}
	
	public override void Spawn(BattleHeroSpawnSucceedEventArgs arg) {
		HeroStats stats = ClientBattleManager.HeroesDict[arg.HeroId];
		if (stats != null) {
			if (stats.Skills[this.OmniSlashSkillIndex].Extra != null) {
				// Extra has no fixed type here, so it is serialized back to JSON and read again as
				// the skill's typed extra data.
				var extra = JsonConvert.DeserializeObject<OmniSlashExtra>(JsonConvert.SerializeObject(stats.Skills[this.OmniSlashSkillIndex].Extra));
				this.OmniSlashActivateCost = extra.EnergyCost;
			}
			if (stats.Skills[this.SpinSlashSkillIndex].Extra != null) {
				var extra = JsonConvert.DeserializeObject<SpinSlashExtraInfo>(JsonConvert.SerializeObject(stats.Skills[this.SpinSlashSkillIndex].Extra));
				this.SpinSlashChargeAmount = extra.ChargeAmount;
			}
		}
		// The values are read before base.Spawn, so they are already set when the base spawn logic
		// runs.
		base.Spawn(arg);
	}

	protected override void SetupHeroBar() {
		base.SetupHeroBar();
		if (Charge == null) {
			Charge = Guanyu2Charge.GetCharge(this);
		}
		
		if (this.Charge != null) {
			// Multiplies the bar's current scale, so each call to SetupHeroBar scales it again.
			this.Charge.transform.localScale = new Vector3(this.Charge.transform.localScale.x * this.ChargeBarScaleMultiplier.x, this.Charge.transform.localScale.y * this.ChargeBarScaleMultiplier.y, this.Charge.transform.localScale.z);
		}
	}
	
	protected override void _doShowMesh(bool show) {
		base._doShowMesh(show);

		if (this.Charge != null) {
			this.Charge.gameObject.SetActive(show);
		}
	}

	protected override void HideHeroBar() {
		base.HideHeroBar();

		if (this.Charge != null) {
			this.Charge.gameObject.SetActive(false);
		}
	}
	
	public override void ChangeState (BattleHeroStateChangeEventArgs args) {
		if (args.CurrentState == HeroStatus.Fighting && this.SpinSlashChargeAmount != -1 && this.OmniSlashActivateCost != -1) {
			// AttackIndex selects the skill whose class name decides the energy change.
			HeroSkillStats skillStat = this._stats.Skills[args.AttackIndex];
			if (skillStat.ClassName == this.OmniSlashClassName) {
				this.Energy = 0;
			} else if (skillStat.ClassName == this.SpinSlashClassName) {
				// Each spin slash adds its charge, capped at the omni slash cost; with charge 30
				// and cost 100 the energy goes 30, 60, 90, 100.
				this.Energy += this.SpinSlashChargeAmount;
				this.Energy = Mathf.Min(this.OmniSlashActivateCost, this.Energy);
			}
		}

		base.ChangeState(args);
	}
	
	public override void ServerResetAnim (BattleHeroResetAnimEventArgs arg) {
		// Plays the next omni slash animation instead of calling the base reset.
		PlayAnim(OmniNextSlashName);
	}
}
