/*
 * Flies a projectile from its owner toward a live target hero in an arc. The horizontal track
 * chases the target's current position each frame. Height rises and falls under a vertical
 * velocity that a two-step HOTween sequence drives. Spawn sets the start point, the time of flight
 * and the tween; Update reads the tweened UpVelocity to advance CurHeight, and server updates only
 * re-seat the horizontal track. If the target is gone or dead, the object is deactivated.
 */
using PrileTia.Nornelia.BattleLogic;
using System;
using System.Collections.Generic;
using UnityEngine;
using HOTween = Holoville.HOTween.HOTween;
using Holoville.HOTween;

namespace Assets.Scripts.ClientBattleTest.Projectile
{
    public class HomingProjectile : ClientProjectile
    {
        [SerializeField]
        public float UpVelocity;

        /// <summary>
        /// Height is kept apart from _curPos, so neither the horizontal chase nor server
        /// corrections disturb the tweened vertical motion.
        /// </summary>
        [HideInInspector]
        public float CurHeight;

        private Vector3 _curPos;

        private Sequence _heightTweenSeq;

        /// <summary>
        /// Time of flight in seconds; each half of the height tween lasts half of it.
        /// </summary>
        private float _eta;

        Vector3 _prevPos;

        private void Update()
        {
            if (_pendingRemove)
                return;

            if (qm != null && qm.CurrentState != PrileTia.Nornelia.Domain.Enum.HeroStatus.Death)
            {

                Vector3 mTargetPosition = qm.CachedTransform.position;

                // calculate _curPos ( horizontal position )
                Vector3 disThingToQm = mTargetPosition - _curPos;
                // The step direction includes the y offset to the target, but only x and z are
                // shown, because y is replaced by CurHeight below.
                var origialVec = disThingToQm.normalized * _stats.Speed * Time.deltaTime;
                _curPos += origialVec;

                // calculate height
                CurHeight += UpVelocity * Time.deltaTime;
                Vector3 Cur3dPos = _curPos;
                Cur3dPos.y = CurHeight;

                CachedTransform.position = Cur3dPos;

                // Faces along this frame's displacement, so the model tilts up while climbing and
                // down while falling.
                CachedTransform.rotation = Quaternion.LookRotation(Cur3dPos - _prevPos);

                _prevPos = Cur3dPos;
            }
            else
            {
                this.gameObject.SetActive(false);
            }
        }

        protected override void HandleServerUpdate(BattleProjectileUpdateEventArgs arg)
        {
            // Only the horizontal track is reset; the shown height keeps following CurHeight.
            _curPos = VectorUtil.FromVector3D(arg.Position3D);
        }

        private void OnDestroy()
        {
            if (_heightTweenSeq != null)
                _heightTweenSeq.Kill();
        }

        public override void Spawn(BattleProjectileSpawnedEventArgs arg, List<ClientHero> activeHeroes)
         {
            base.Spawn(arg, activeHeroes);

            if (qm != null)
            {
                Vector3 curPos = _owner.CachedTransform.position;
                // calculate local time of flight
                _eta = (qm.CachedTransform.position - curPos).magnitude / _stats.Speed;

                _curPos = curPos;
                if (this._owner.LaunchPoint != null)
                {
                    _prevPos = this._owner.LaunchPoint.position;
                    _curPos = this._owner.LaunchPoint.position;
                }
                else
                {
                    _prevPos = _curPos;
                }
                CurHeight = _prevPos.y;
            }

            // Captured before the tween starts changing UpVelocity, so the second step can target
            // its negative. With UpVelocity 4 and _eta 2, velocity goes from 4 to 0 over the first
            // second (climb), then from 0 to -4 over the next (descent). If qm was null, _eta
            // keeps its earlier value.
            float upVelocity = UpVelocity;
            _heightTweenSeq = new Sequence();

            _heightTweenSeq.Append(HOTween.To(this, _eta / 2, new TweenParms()
                .Prop("UpVelocity", 0)
                ));

            _heightTweenSeq.Append(HOTween.To(this, _eta / 2, new TweenParms()
                .Prop("UpVelocity", -upVelocity)
                ));

            _heightTweenSeq.Play();
          }

    }
}
