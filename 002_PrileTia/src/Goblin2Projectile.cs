/*
 * Homes on a target hero while it lives. After the target dies, or if none is found, it keeps
 * flying to the last known or server-given position. Spawn picks the target from the first id in
 * TargetIds; Update steps _currentlyPos toward _targetPosition at the projectile speed and can
 * face it.
 */
using PrileTia.Nornelia.BattleLogic;
using PrileTia.Nornelia.Domain.Enum;
using System;
using System.Collections.Generic;
using UnityEngine;

public class Goblin2Projectile : ClientProjectile
{
    private ClientHero _target;
    private void Update()
    {
        if (_pendingRemove)
            return;

        // Once the target dies, _targetPosition stops updating, so the projectile finishes at the
        // spot where the hero last stood.
        if (_target != null && (_target.CurrentState != HeroStatus.Death))
            _targetPosition = _target.CachedTransform.position;

        // When the target is reached the difference is near zero, and Unity's normalized returns a
        // zero vector, so the step is zero.
        Vector3 dirNorm = (_targetPosition - _currentlyPos).normalized;
        Vector3 distChange = dirNorm * _stats.Speed * Time.deltaTime;
        _currentlyPos = _currentlyPos + distChange;
        CachedTransform.position = _currentlyPos;

        if (LookAtTarget)
            CachedTransform.LookAt(_targetPosition);
    }
    public override void Spawn(BattleProjectileSpawnedEventArgs arg, List<ClientHero> activeHeroes)
    {
        base.Spawn(arg, activeHeroes);
        List<ushort> targetIds = arg.TargetIds;
        // Without heroes or target ids, the server's target position is used.
        if (activeHeroes == null || activeHeroes.Count < 1 || targetIds == null || targetIds.Count < 1)
        {
            _targetPosition = VectorUtil.FromVector3D(arg.TargetPosition);
            return;
        }

        _target = activeHeroes.Find(h => h.UniqueID == arg.TargetIds[0]);
        if (_target != null)
            _targetPosition = _target.CachedTransform.position;
        else
            _targetPosition = VectorUtil.FromVector3D(arg.TargetPosition);

    }
}
