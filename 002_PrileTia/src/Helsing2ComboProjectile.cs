/*
 * Tells listeners of the static ChangeWeaponDirection callback where the projectile's first target
 * stands, passing the owner's id and that hero's position. Nothing is sent when there is no
 * subscriber or the target hero is not among the active heroes.
 */
using PrileTia.Nornelia.BattleLogic;
using System;
using System.Collections.Generic;
using UnityEngine;

public class Helsing2ComboProjectile : ClientProjectile
{
    public static Action<ushort, Vector3> ChangeWeaponDirection;

    public override void Spawn(BattleProjectileSpawnedEventArgs arg, List<ClientHero> activeHeroes)
    {
        base.Spawn(arg, activeHeroes);

        var hero = activeHeroes.Find(x => x.UniqueID == arg.TargetIds[0]);

        if(ChangeWeaponDirection != null && hero != null)
        {
            ChangeWeaponDirection(arg.OwnerId, hero.CachedTransform.position);
		}
    }
}
