/*
 * Flies a projectile from its spawn point to the target position along a curved DOTween path, not
 * by moving it each frame or by server updates.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.BattleLogic;

public class ChimeraProjectile : ClientProjectile
{
    public float DefaultDistance = 43;

    public float MaxHeight = 10;

    public float DefaultCurvePos = 2;

    public float MinDistance = 3;

    Sequence heightTweenSeq;

    private void Update()
    {

    }

    public override void OnHit(PrileTia.Nornelia.BattleLogic.BattleProjectileHitEventArgs args)
    {
        UIActionSoundCommand.PlaySoundByAudioIDWithTrans(_stats.OnHitSound, CachedTransform);
    }

    void OnDestroy()
    {
        // Kills the sequence without completing it when the object is destroyed.
        if(heightTweenSeq != null)
        {
            heightTweenSeq.Kill(false);
        }
    }

    public override void Spawn(BattleProjectileSpawnedEventArgs arg, List<ClientHero> activeHeroes)
    {
        base.Spawn(arg, activeHeroes);

        var distance = (_targetPosition - _owner.CachedTransform.position).magnitude;

        var tweenTime = (distance / _stats.Speed);

        if(distance < MinDistance)
        {
            CachedTransform.position = _targetPosition;
            return;
        }

        // Lowers the arc for throws shorter than DefaultDistance. With MaxHeight 10,
        // DefaultDistance 43 and distance 40, the height becomes 7, while longer throws keep 10.
        MaxHeight = Mathf.Min(MaxHeight, MaxHeight + distance - DefaultDistance);

        //lets make a path that we want our object to follow.
        Vector3 startPathPoint = CachedTransform.position;
        // With DefaultCurvePos 2 this is the midpoint of the start and the target.
        Vector3 middlePathPoint = ((CachedTransform.position + _targetPosition)/DefaultCurvePos);
        middlePathPoint.y = Mathf.Max(startPathPoint.y + MaxHeight, _targetPosition.y);
        Vector3 finalPathPoint = _targetPosition;

        //this sequence will tween the height of our object.
        heightTweenSeq = DOTween.Sequence();
        heightTweenSeq.Append(transform.DOPath(new Vector3[] { startPathPoint, middlePathPoint, finalPathPoint }, tweenTime, PathType.CatmullRom, PathMode.Full3D).SetEase(Ease.Linear));

        heightTweenSeq.Play();
    }

    /// <summary>
    /// Server updates are dropped here, which leaves the tween as the only thing moving the
    /// projectile.
    /// </summary>
    protected override void HandleServerUpdate(BattleProjectileUpdateEventArgs arg)
    {
        return;
    }
}
