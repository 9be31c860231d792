/*
 * Hides the hero from other players while its owner sees a transparent version. On the owner's
 * client the transparent mesh, ring, HUD and effects stay visible. On other clients the hero is
 * fully hidden at spawn and after a change of owner. After that it is shown on each state change,
 * except while fighting with the charge skill. HideMesh, ShowMesh and _totallyHideMesh switch
 * between the two mesh objects and the attached ring, HUD and effects.
 */
using UnityEngine;
using PrileTia.Nornelia.BattleLogic;
using PrileTia.Nornelia.Domain.Enum;

public class ClientLoki : ClientHero {
	public float Transparent;
	public int ChargeSkillIndex;
	public SkinnedMeshRenderer NormalMesh;
	public SkinnedMeshRenderer TransparentMesh;
	
	public override void Spawn(BattleHeroSpawnSucceedEventArgs arg) {
		// If the skin is not set up yet, Start is run by hand so the base spawn logic finds it
		// ready.
		if (_skin == null)
			Start();
		
		base.Spawn(arg);
		if (ClientBattleManager.Instance.MyIndex == PlayerNo) {
			HideMesh();
		} else {
			_totallyHideMesh();
		}
	}
	
	public override void ChangeState(BattleHeroStateChangeEventArgs args) {
		base.ChangeState(args);
		
		// State changes affect only other clients; the owner keeps the transparent view set at
		// spawn.
		if (ClientBattleManager.Instance.MyIndex != PlayerNo) {
			if (args.AttackIndex == ChargeSkillIndex &&
				(args.CurrentState == HeroStatus.Fighting))
			{
				_totallyHideMesh();
			} else {
				ShowMesh();
			}
		}
	}
	
	public override void PlayerIndexChanged(BattleHeroPlayerIndexChangedArgs args) {
		base.PlayerIndexChanged(args);
		
		if (ClientBattleManager.Instance.MyIndex == PlayerNo) {
			HideMesh();
		} else {
			_totallyHideMesh();
		}
	}
	
	protected override void HideMesh() {
		_doShowOnHitFX (false);
		// HideMesh depends on the viewer: the owner gets the transparent mesh, and everyone else
		// sees nothing.
		if (ClientBattleManager.Instance.MyIndex == PlayerNo) {
			this.NormalMesh.gameObject.SetActive(false);
			this.TransparentMesh.gameObject.SetActive(true);

			_doShowMesh(true);
		} else {
			this.NormalMesh.gameObject.SetActive(false);
			this.TransparentMesh.gameObject.SetActive(false);
			
			_doShowMesh(false);
		}
	}
	
	protected override void ShowMesh() {
		_doShowOnHitFX (true);
		
		_doShowMesh(true);
		this.NormalMesh.gameObject.SetActive(true);
		this.TransparentMesh.gameObject.SetActive(false);
	}
	
	protected void _doShowOnHitFX(bool show) {
		// Passing true also finds effects on inactive children, so effects that were hidden before
		// can be shown again.
		OnHitFx[] onhitFxs = this.gameObject.GetComponentsInChildren<OnHitFx> (true);
		if (onhitFxs != null) {
			foreach (OnHitFx fx in onhitFxs) {
				fx.gameObject.SetActive(show);
			}
		}
	}
	
	/// <summary>
	/// Toggles only the ring, HUD and effect holder; the two meshes are switched by the callers.
	/// </summary>
	protected override void _doShowMesh(bool show) {
		if (this.Ring != null) {
			this.Ring.gameObject.SetActive(show);
		}
		if (this.Hud != null) {
			this.Hud.gameObject.SetActive(show);
		}
		if (this.FxHolder != null) {
			this.FxHolder.gameObject.SetActive(show);
		}
	}
	
	private void _totallyHideMesh() {
		this.NormalMesh.gameObject.SetActive(false);
		this.TransparentMesh.gameObject.SetActive(false);

		_doShowMesh(false);
	}
}
