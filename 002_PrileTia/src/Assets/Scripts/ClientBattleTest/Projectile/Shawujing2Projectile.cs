/*
 * Throws a spear head at a target hero with a trail of detached chain parts following it, then
 * reels everything back to the launch point once the hit arrives. Spawn runs only for a
 * ClientShawujing2 owner with a target: it picks the launch transform, scales the arc to the
 * distance, starts the UpVelocity tween and releases the parts one by one through coroutines.
 * Update moves the head and parts toward the target until the projectile is pending removal. A
 * hit, through OnHit or the static BattleProjectileHit event, sets _moveBack, so the
 * pending-removal branch pulls the pieces home at _speedBack.
 */
using PrileTia.Nornelia.BattleLogic;
using System;
using System.Collections.Generic;
using UnityEngine;
using Holoville.HOTween;

namespace Assets.Scripts.ClientBattleTest.Projectile
{
    /// <summary>
    /// Pairs a chain part with the flag its delay coroutine sets once the part may start moving.
    /// </summary>
    public class Shawujing2Param
    {
        public Transform mTransform;
        public bool mStartUpdate;

        public Shawujing2Param(Transform tran)
        {
            this.mTransform = tran;
            this.mStartUpdate = false;
        }
    }

    public class Shawujing2Projectile : ClientProjectile
    {
        public float UpVelocity;

        /// <summary>
        /// Reference distance: arcs are scaled by DefaultDistance divided by the actual distance to
        /// the target.
        /// </summary>
        public float DefaultDistance;

        /// <summary>
        /// Seconds the reel-back is sized to take; used for both _speedBack and DestroyDelay.
        /// </summary>
        public float BackDuration;

        public float TimeDelayBetweenParts;

        public float MultiplyPartSpeed;

        public float BonusHeightPart;

        public Transform[] _spearParts;

        public Transform _spearHook;

        public Transform _spearStart;

        private Sequence _heightTweenSequeen;

        Vector3 _prevPos;

        private Transform _launchTransform;

        private Shawujing2Param[] _spearPartParams;

        /// <summary>
        /// The launch point's world y, added to the target's y, so the head aims that far above the
        /// target's position.
        /// </summary>
        private float _targetHeight;

        private bool _moveBack;

        private float _speedBack;

        private void Update()
        {
            if (_pendingRemove)
            {
                if (qm != null && _launchTransform != null)
                {

                    // With no hit yet, the pieces stay where they stopped while pending removal.
                    if (_moveBack)
                    {
                        // Each part and the head move straight toward the launch transform at the
                        // same speed, so they follow it if it moves.
                        for (int i = 0; i < _spearParts.Length; i++)
                        {
                            Transform spear = _spearParts[i];
                            if (spear != null)
                            {
                                Vector3 disThingToQm = _launchTransform.position - spear.position;
                                spear.position += disThingToQm.normalized * _speedBack * Time.deltaTime;
                            }

                        }

                        var disThingToQm1 = _launchTransform.position - this.transform.position;
                        this.transform.position += disThingToQm1.normalized * _speedBack * Time.deltaTime;
                    }
                }
                else
                {
                    this.gameObject.SetActive(false);
                }
            }
            else
            {
                if (qm != null && qm.CurrentState != PrileTia.Nornelia.Domain.Enum.HeroStatus.Death)
                {
                    Vector3 mTargetPosition = qm.CachedTransform.position;
                    mTargetPosition.y += _targetHeight;
                    // The head steers with the tweened UpVelocity and records its position in
                    // _prevPos for facing.
                    UpdateSpearPart(this.transform, mTargetPosition, this.UpVelocity, ref _prevPos);

                    for (int i = 0; i < _spearPartParams.Length; i++)
                    {
                        Shawujing2Param param = _spearPartParams[i];
                        if (param.mStartUpdate)
                        {
                            // The last part follows the head and gets the extra rise, and every
                            // other part follows the next one, so the chain runs head, last part,
                            // ..., part 0.
                            if (i == (_spearPartParams.Length - 1))
                            {
                                UpdateSpearPart(param.mTransform, this.transform.position, true);
                            }
                            else
                            {
                                UpdateSpearPart(param.mTransform, _spearPartParams[i + 1].mTransform.position);
                            }
                        }
                    }
                }
                else
                {
                    this.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Moves a chain part toward targetPos at Speed times MultiplyPartSpeed, with an optional
        /// constant rise of BonusHeightPart per second; it does not rotate the part.
        /// </summary>
        private void UpdateSpearPart(Transform spear, Vector3 targetPos, bool bonusHigh = false)
        {
            Vector3 curPos = spear.position;

            // calculate _curPos ( horizontal position )
            Vector3 disThingToQm = targetPos - curPos;
            curPos += disThingToQm.normalized * _stats.Speed * MultiplyPartSpeed * Time.deltaTime;
            if (bonusHigh)
            {
                curPos.y += BonusHeightPart * Time.deltaTime;
            }
            spear.position = curPos;
        }

        /// <summary>
        /// Moves the head toward targetPos at Speed, adds velocity to its y, faces it along the
        /// frame's movement and stores the new position in prepos for the next frame.
        /// </summary>
        private void UpdateSpearPart(Transform spear, Vector3 targetPos, float velocity, ref Vector3 prepos)
        {
            Vector3 curPos = spear.position;

            // calculate _curPos ( horizontal position )
            Vector3 disThingToQm = targetPos - curPos;
            var origialVec = disThingToQm.normalized * _stats.Speed * Time.deltaTime;
            curPos += origialVec;

            // calculate height
            curPos.y += velocity * Time.deltaTime;

            spear.position = curPos;

            spear.rotation = Quaternion.LookRotation(curPos - prepos);

            prepos = curPos;
        }

        /// <summary>
        /// Server positions are ignored; the spear's flight is driven only on the client.
        /// </summary>
        protected override void HandleServerUpdate(BattleProjectileUpdateEventArgs arg)
        {

        }

        /// <summary>
        /// Starts the same reel-back as BattleProjectileHit, but without re-aiming or re-enabling
        /// the animator; it returns if Spawn never set a launch transform.
        /// </summary>
        public override void OnHit(BattleProjectileHitEventArgs args)
        {
            base.OnHit(args);

            if (_launchTransform == null)
                return;

            _moveBack = true;

            // A hook 6 units from the launch point with BackDuration 0.5 gives 12 units per
            // second, so the hook returns in about BackDuration.
            _speedBack = (_launchTransform.position - _spearHook.position).magnitude / BackDuration;
        }

        public override void Spawn(BattleProjectileSpawnedEventArgs arg, List<ClientHero> activeHeroes)
        {
            base.Spawn(arg, activeHeroes);
            float time = 0f;

            if (qm != null && _owner != null && _owner is ClientShawujing2)
            {
                ClientShawujing2 sw2 = (_owner as ClientShawujing2);

                // Launches from the static spear's first child when it has one, else from the
                // owner's LaunchPoint.
                if (sw2.StaticSpear.childCount == 0)
                {
                    _launchTransform = sw2.LaunchPoint;
                }
                else
                {
                    _launchTransform = sw2.StaticSpear.GetChild(0);
                }

                // The animator is turned back on in BattleProjectileHit.
                sw2.DisableAnimator();

                // Parented to the launch transform so it rides with it; the parts start from its
                // position.
                this._spearStart.SetParent(_launchTransform);
                this._spearStart.localPosition = Vector3.zero;

                this.transform.position = sw2.StaticSpear.position;
                this.transform.rotation = sw2.StaticSpear.rotation;

                Vector3 target = qm.CachedTransform.position;
                _targetHeight = _launchTransform.position.y;
                _prevPos =  _launchTransform.position;

                float distance = (target - _owner.CachedTransform.position).magnitude;
                // DefaultDistance 10 and an owner 20 units from the target give 0.5, which halves
                // both the climb rate and the parts' rise.
                float mutiplier = DefaultDistance / distance;
                UpVelocity *= mutiplier;
                BonusHeightPart *= mutiplier;

                // Flight time from the owner's distance; UpVelocity goes to zero over the first
                // half, then to its negative over the second.
                time = distance / _stats.Speed;

                float upVelocity = this.UpVelocity;
                _heightTweenSequeen = new Sequence();

                _heightTweenSequeen.Append(HOTween.To(this, time /2, new TweenParms()
                    .Prop("UpVelocity", 0)
                    ));

                _heightTweenSequeen.Append(HOTween.To(this, time / 2, new TweenParms()
                    .Prop("UpVelocity", -upVelocity)
                    ));

                _heightTweenSequeen.Play();

                _spearPartParams = new Shawujing2Param[_spearParts.Length];
                // Delays count down, so part 0 waits longest. With three parts and 0.1 seconds,
                // parts 0, 1 and 2 wait 0.3, 0.2 and 0.1, and the last part, which trails the
                // head, starts first.
                float delayTime = TimeDelayBetweenParts * _spearParts.Length;
                for (int i = 0; i < this._spearParts.Length; i++)
                {
                    // Detached so the parts move in world space independently of the head.
                    _spearParts[i].parent = null;
                    _spearParts[i].position = _spearStart.position;
                    _spearPartParams[i] = new Shawujing2Param(_spearParts[i]);
                    StartCoroutine(WaitTime(_spearPartParams[i], delayTime));
                    delayTime -= TimeDelayBetweenParts;
                }
         

                _moveBack = false;
                // DestroyDelay takes BackDuration, the same span the reel-back speed is sized to.
                DestroyDelay = BackDuration;

                // Unsubscribed either in BattleProjectileHit or in OnDestroy.
                ClientBattleManager.BattleProjectileHit += BattleProjectileHit;
            }

           
        }

        /// <summary>
        /// Sets the part's flag once the delay has passed; until then the part stays where Spawn
        /// placed it.
        /// </summary>
        private System.Collections.IEnumerator WaitTime(Shawujing2Param param, float time)
        {
            yield return new WaitForSeconds(time);
            param.mStartUpdate = true;
        }

        private void BattleProjectileHit(object sender, BattleProjectileHitEventArgs e)
        {
          
            // Only this spear's own hit starts the reel-back.
            if (e.UniqueId != UniqueId || _launchTransform == null || _owner == null || _spearHook == null)
                return;

            _moveBack = true;

            _speedBack = (_launchTransform.position - _spearHook.position).magnitude / BackDuration;

            // Faces the head along the line from the owner to the head, pointing away from the
            // owner.
            this.transform.rotation = Quaternion.LookRotation(this.transform.position - _owner.CachedTransform.position);

            // Unsubscribing here keeps later hits from restarting the reel-back.
            ClientBattleManager.BattleProjectileHit -= BattleProjectileHit;

            _owner.EnableAnimator();
        }

        private void OnDestroy()
        {
            // Removing a handler that is not subscribed does nothing, so this is harmless after
            // BattleProjectileHit has already removed it.
            ClientBattleManager.BattleProjectileHit -= BattleProjectileHit;

            if (_heightTweenSequeen != null)
            {
                _heightTweenSequeen.Kill();
                _heightTweenSequeen = null;
            }

            // Re-applies the owner's CurrentPosition.
            _owner.SetPosition(_owner.CurrentPosition, 0.1f);

            // The parts and _spearStart were taken out of this object's hierarchy in Spawn, so
            // they must be destroyed here explicitly.
            for (int i = 0; i < _spearParts.Length; i++)
            {
                if (_spearParts[i] != null)
                {
                    Destroy(_spearParts[i].gameObject);
                }
            }

            if(_spearStart != null)
            {
                Destroy(_spearStart.gameObject);
            }

            _spearParts = null;
        }
    }
}
