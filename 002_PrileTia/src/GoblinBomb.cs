/*
 * Moves a bomb toward its target position along the ground while a HOTween sequence drives
 * BounceHeight, which Update adds to the y of the ground track. Spawn sizes the flight from the
 * distance and MaxHeight. Targets farther than the collision radius get a chain of bounces timed
 * by BounceRelativePositions, and nearer ones a single faster lob. On hit, the bomb drops onto its
 * ground track and plays its hit sound.
 */
using PrileTia.Nornelia.BattleLogic;
using System.Collections.Generic;
using UnityEngine;
using Holoville.HOTween;

public class GoblinBomb : ClientProjectile
{
    public float MaxHeight;
    /// <summary>
    /// Fractions of the full flight time at which successive bounces end, read in rising order.
    /// </summary>
    public float[] BounceRelativePositions;
    public AnimationCurve Curve;

    [HideInInspector]
    public float BounceHeight;

    private Vector3 _curPos;

    private Sequence heightTweenSeq;

    private float _delay;

    private bool BounceRange;

    private float _speed;

    private void Update()
    {
        Vector3 dirNorm = (_targetPosition - _curPos).normalized;
        Vector3 distChange = dirNorm * _speed * Time.deltaTime;
        _curPos += distChange;
        Vector3 curPos = _curPos;
        curPos.y += BounceHeight;
        CachedTransform.position = curPos;
    }

    public override void OnHit(BattleProjectileHitEventArgs args)
    {
        // Drops BounceHeight from the shown position; base.OnHit is not called.
        CachedTransform.position = _curPos;
        UIActionSoundCommand.PlaySoundByAudioIDWithTrans(_stats.OnHitSound, CachedTransform);
    }

    private void OnDestroy()
    {
        if (heightTweenSeq != null)
            heightTweenSeq.Kill();
    }

    public override void Spawn(BattleProjectileSpawnedEventArgs arg, List<ClientHero> activeHeroes)
    {
        base.Spawn(arg, activeHeroes);

        _speed = _stats.Speed;

        Vector3 curPos = this.transform.position;
        float y = 0;
        // Path length estimate: a target 8 units away with MaxHeight 6 gives sqrt(64+36)=10, so at
        // Speed 5 the flight lasts 2 seconds.
        float distance = Mathf.Sqrt((_targetPosition - curPos).magnitude * (_targetPosition - curPos).magnitude + this.MaxHeight * this.MaxHeight);
        float fullDuration = distance / _speed;

        this.heightTweenSeq = new Sequence();
        // The sequence kills itself when finished; OnDestroy covers destruction before that.
        this.heightTweenSeq.autoKillOnComplete = true;
        bool inBounceRange = (_targetPosition - curPos).magnitude > _stats.CollisionRadius;
        if (inBounceRange)
        {
            // With {0.5, 0.8, 1.0} and 2 seconds, bounce 0 runs 0 to 1 s toward height 6, bounce 1
            // runs from 1 s for 0.6 s toward 3, and bounce 2 from 1.6 s for 0.4 s toward 1.5.
            // Heights are MaxHeight divided by 1, 2, 4, 6 and so on.
            for (int i = 0; i < BounceRelativePositions.Length; i++)
            {
                if (i == 0)
                {
                    y = fullDuration * BounceRelativePositions[i];
                }
                else
                {
                    y = BounceRelativePositions[i] * fullDuration - BounceRelativePositions[i - 1] * fullDuration;
                }

                _delay = i == 0 ? 0 : BounceRelativePositions[i - 1] * fullDuration;
                float height = this.MaxHeight / (i == 0 ? 1 : (i * 2));
                this.heightTweenSeq.Insert(_delay, HOTween.To(this, y, new TweenParms()
                    .Prop("BounceHeight", height)
                    .Ease(this.Curve)));
            }
        }
        else
        {
            // Close targets get 1.5 times the speed (Speed 4 becomes 6) and one tween toward
            // MaxHeight over the shorter time.
            _speed = _stats.Speed + _stats.Speed / 2;
            fullDuration = distance / _speed;
            this.heightTweenSeq.Append(HOTween.To(this, fullDuration, new TweenParms()
                .Prop("BounceHeight", this.MaxHeight)
                .Ease(this.Curve)));
        }


        this.heightTweenSeq.Play();
        // Set last, from the transform position read before the tweens were built.
        this._curPos = curPos;
    }
}
