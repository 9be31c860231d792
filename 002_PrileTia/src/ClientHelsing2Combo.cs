/*
 * Aims and animates the hero's weapons toward combo projectile targets. Spawn records each
 * weapon's transform, animator and rotation in a WeaponInfo and subscribes to the projectile's
 * static direction event; ServerRemove unsubscribes. Each event meant for this hero claims the
 * first free weapon, turns it toward the target and triggers its attack. After 0.9 seconds a
 * coroutine frees that weapon and turns it back to the hero's rotation.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using PrileTia.Nornelia.BattleLogic;

public class WeaponInfo
{
    public Transform CacheTransform;
    public Animator Animator;
    public Quaternion DefaultRotation;
    /// <summary>
    /// True while the weapon is busy with an attack; such a weapon is skipped when a new target
    /// arrives.
    /// </summary>
    public bool IsSelected;

    public WeaponInfo(Transform _weapon, Animator _animator, Quaternion _defaultRotation, bool _isSelected)
    {
        this.CacheTransform = _weapon;
        this.Animator = _animator;
        this.DefaultRotation = _defaultRotation;
        this.IsSelected = _isSelected;
    }
}

public class ClientHelsing2Combo : ClientHero {
	public List<GameObject> Weapons = new List<GameObject>();
	
	private List<WeaponInfo> _weaponsInfo = new List<WeaponInfo>();

    public override void Spawn(BattleHeroSpawnSucceedEventArgs arg)
    {
        base.Spawn(arg);

        for (int i = 0; i < this.Weapons.Count; ++i)
        {
			Transform weapon = this.Weapons[i].transform;
			Animator weaponAnimator = this.Weapons[i].GetComponentInChildren<Animator>();
			
            Quaternion defaultRotation = this.Weapons[i].transform.rotation;

            WeaponInfo info = new WeaponInfo(weapon, weaponAnimator, defaultRotation, false);
            this._weaponsInfo.Add(info);
		}

        // The event is static, so the matching unsubscribe in ServerRemove is what stops a removed
        // hero from still receiving it.
        Helsing2ComboProjectile.ChangeWeaponDirection += this._onChangeWeaponDirection;
	}
	
	public override void ServerUpdate(BattleHeroUpdateEventArgs arg) {
		base.ServerUpdate(arg);
	}

    private void _onChangeWeaponDirection(ushort _uniqueID, Vector3 _targetPos)
    {
		// Every subscribed hero receives every event, so the ID filters out targets meant for
		// other heroes.
		if (_uniqueID == UniqueID) {
			if (this.Weapons != null && CurrentState != PrileTia.Nornelia.Domain.Enum.HeroStatus.Dying) {
                Vector3 direction = _targetPos - this.CachedTransform.position;
                // Forcing y to -10 tilts every aim sharply downward, whatever the target's height.
                direction.y = -10f;

                for (int i = 0; i < this._weaponsInfo.Count; ++i)
                {
                    // Only the first free weapon fires; if all weapons are busy, the target is
                    // ignored.
                    if (!this._weaponsInfo[i].IsSelected)
                    {
                        this._weaponsInfo[i].IsSelected = true;
                        this._weaponsInfo[i].CacheTransform.rotation = Quaternion.LookRotation(direction.normalized);

                        PlayWeaponAnim(this._weaponsInfo[i], "Attack");
                        break;
                    }
                }
			}
		}
	}

	private void PlayWeaponAnim(WeaponInfo _weapon, string _animName)
    {
        // Clearing the trigger first drops any pending Attack trigger, so repeated calls do not
        // queue extra attacks.
        _weapon.Animator.ResetTrigger(_animName);
        _weapon.Animator.SetTrigger(_animName);

        StartCoroutine("ResetWeapon", _weapon);
    }

    private IEnumerator ResetWeapon(WeaponInfo weapon)
    {
        yield return new WaitForSeconds(0.9f);
        weapon.IsSelected = false;
        RotateToDefault(weapon);
    }

    private void RotateToDefault(WeaponInfo weapon)
    {
        // Time.time is well above 1 after the first second, and Lerp clamps t to 1, so in practice
        // the weapon takes the hero's rotation at once.
        weapon.CacheTransform.rotation = Quaternion.Lerp(weapon.CacheTransform.rotation, this.CachedTransform.rotation, Time.time * 1f);
    }

    public override void ServerRemove()
    {
        base.ServerRemove();

        Helsing2ComboProjectile.ChangeWeaponDirection -= this._onChangeWeaponDirection;
    }
}
