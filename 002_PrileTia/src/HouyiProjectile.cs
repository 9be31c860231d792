/*
 * Places an effect directly on its target at spawn instead of flying there. Spawn skips
 * base.Spawn: it sets the id, loads stats by projectile type and puts the object on the first
 * target hero or, failing that, at the server's target position. The empty Update gives it no
 * per-frame movement of its own.
 */
using PrileTia.Nornelia.BattleLogic;
using System.Collections.Generic;
using UnityEngine;

public class HouyiProjectile : ClientProjectile
{
    private void Update() { }

    public override void Spawn(BattleProjectileSpawnedEventArgs arg, List<ClientHero> activeHeroes)
    {
        this.UniqueId = arg.UniqueId;
        // Load Data
        this._stats = GameDataRepo.Repo_ProjectileStats[arg.ProjectileTypeId];
        this.qm = activeHeroes.Find(h => h.UniqueID == arg.TargetIds[0]);
        if (qm != null)
        {
            this._targetPosition = qm.CachedTransform.position;
        }
        else
        {
            this._targetPosition = VectorUtil.FromVector3D(arg.TargetPosition);
        }

        this.CachedTransform.position = this._targetPosition;
    }
}
