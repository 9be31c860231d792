/*
 * Implements a capture skill. Enter takes the first active hero that passes CanAttack, hits it,
 * and holds it when it already carries Stun or TrollStun among its applied effects. While the
 * captive is held, hits on the owner are passed on to it, and Simulate adds periodic minion
 * attacks driven by the extra data. The hold ends when the captive dies, when the captive or owner
 * changes player, when the owner dies, on Exit, or for a Spire with Flags 1. ReleaseCaptive then
 * restores both heroes' effect immunity. Setup must run first, and Destroy detaches the captive's
 * handlers.
 */
using PrileTia.Nornelia.BattleLogic.Heroes;
using System;
using System.Collections.Generic;
using System.Linq;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Domain.HeroInfo;
using Newtonsoft.Json;

namespace PrileTia.Nornelia.BattleLogic.Skills
{
    public class Troll2Capture : ISkill
    {
        protected byte _index;
        protected HeroSkillStats _stats = null;
        protected IHero _owner;
        /// <summary>
        /// Set only in Enter; while it is non-null CanExecute refuses a new cast.
        /// </summary>
        protected IHero _captive;
        
        private float _currentCycleTime;
        private int _minionHitIndex;
        /// <summary>
        /// Cached from Range at Setup, so it feeds only the circular range test.
        /// </summary>
        protected float _rangeSquared;
        
        protected Troll2CaptureExtraInfo _extra;
        
        public void Setup(byte index, HeroSkillStats stats, IHero owner)
        {
            _index = index;
            _stats = stats;
            _owner = owner;

            // Hooked for the skill's whole lifetime, so a capture held across states still
            // receives forwarded hits.
            _owner.OnHitEvent += OwnerOnHitEvent;
            _owner.OnStateChange += OwnerOnStateChange;
            _rangeSquared = _stats.Range * _stats.Range;
            
            if (stats.Extra != null)
            _extra = JsonConvert.DeserializeObject<Troll2CaptureExtraInfo>(
                    JsonConvert.SerializeObject(stats.Extra));
        }

        private void OwnerOnStateChange(HeroStatus heroStatus)
        {
            if (heroStatus == HeroStatus.Dead)
            {
                // The owner's death unhooks this handler and frees a living captive.
                _owner.OnStateChange -= OwnerOnStateChange;
                ReleaseCaptive();
            }
        }

        private void OwnerOnPlayerIndexChanged()
        {
            // Fires when the owner's player changes back to the captive's player, which ends the
            // capture and moves the owner on.
            if (_captive != null && _owner.PlayerIndex == _captive.PlayerIndex) //Is already captured by enemy from another troll and back
            {
                ReleaseCaptive();
                _owner.GotoNextState();
            }
        }

        public bool CanExecute()
        {
            return _captive == null;
        }

        /// <summary>
        /// Sorts by TargetPriority, then squared distance, and returns true as soon as any hero
        /// passes CanAttack.
        /// </summary>
        public bool WantsExecute()
        {
            var activeHeroList = new List<IHero>(_owner.Match.ActiveHeroes);

            activeHeroList = activeHeroList
                .OrderBy(x => x.Stats.TargetPriority)
                .ThenBy(x => (x.WorldPosition - _owner.WorldPosition).LengthSquare)
                .ToList();

            for (int i = 0; i < activeHeroList.Count; i++)
            {
                IHero ihero = activeHeroList[i];
                if (CanAttack(ihero))
                    return true;
            }
            return false;
        }

        protected virtual void ReleaseCaptive()
        {
            // A captive with no health is left as is; its own death handler already cleared it.
            if (_captive != null && _captive.Health > 0)
            {
                IHero captive = _captive;
                // The field is cleared and the handlers are detached before GotoNextState, so a
                // state change it raises doesn't reach CaptiveOnStateChange.
                _captive = null;
                captive.OnStateChange -= CaptiveOnStateChange;
                captive.OnPlayerIndexChanged -= CaptiveOnPlayerIndexChanged;
                captive.GotoNextState();
                captive.CurrentEffectInvisibility = captive.Stats.EffectImmunity;
                _owner.CurrentEffectInvisibility = _owner.Stats.EffectImmunity;
            }
        }

        /// <summary>
        /// All seven tests must pass: target relation, lane, visibility to this skill's Type,
        /// range, facing arc, not dead, and no TrollStun bit in the target's effect invisibility.
        /// </summary>
        protected virtual bool CanAttack(IHero other)
        {
            bool passUniverseFilter = _stats.TargetType == BattleTargetFilter.All
                                      || (other == _owner && _stats.TargetType == BattleTargetFilter.Self)
                                      || (other.PlayerIndex == _owner.PlayerIndex && _stats.TargetType == BattleTargetFilter.Ally)
                                      || (other.TeamIndex == _owner.TeamIndex && other.UniqueId != _owner.UniqueId && _stats.TargetType == BattleTargetFilter.Team)
                                      || (other.TeamIndex != _owner.TeamIndex && _stats.TargetType == BattleTargetFilter.Enemy);

            bool passLaneFilter = other.Stats.NoLaneCheck
                || (_stats.LaneFilterType == BattleTargetLaneFilter.All)
                || (other.LaneIndex == _owner.LaneIndex && _stats.LaneFilterType == BattleTargetLaneFilter.Same)
                || (other.LaneIndex != _owner.LaneIndex && _stats.LaneFilterType == BattleTargetLaneFilter.Different);

            // The target is hidden only when every bit of _stats.Type is set in its invisibility
            // mask.
            bool canViewTarget = other.CurrentInvisibility == 0 || (other.CurrentInvisibility != 0 && !((other.CurrentInvisibility & _stats.Type) == _stats.Type));

            bool passRangeTest;
            if (other.Stats.ShapeType == HeroShapeType.Rectangle)
            {
                // For rectangular targets, the offset is projected on the target's facing and on
                // its horizontal perpendicular, and the half-length (CollisionRadius) and
                // HalfWidth are subtracted before each is compared with Range.
                Vector3D vector = _owner.WorldPosition - other.WorldPosition;
                float lengthScaledVector = Math.Abs(vector.ScalarProject(other.Direction)) - other.Stats.CollisionRadius;
                Vector3D rotated = Vector3D.CrossProduct(other.Direction, new Vector3D(0, 1, 0)).Unit();
                float widthScaledVector = Math.Abs(vector.ScalarProject(rotated)) - other.Stats.HalfWidth;
                passRangeTest = lengthScaledVector <= _stats.Range && widthScaledVector < _stats.Range;
            }
            else // HeroShapeType.Circular
            {
                // Squared radii are subtracted from the squared distance: distance 5 with radii 1
                // and 2 gives 25 - 1 - 4 = 20, which fails a Range of 4 (16).
                float distanceSquared = (other.WorldPosition - _owner.WorldPosition).LengthSquare -
                                        _owner.Stats.CollisionRadius * _owner.Stats.CollisionRadius -
                                        other.Stats.CollisionRadius * other.Stats.CollisionRadius;
                passRangeTest = distanceSquared <= _rangeSquared;
            }

            // A CosArc of -1 disables the arc check; the dot product uses the offset as a unit
            // vector.
            bool isInAttackArc = _stats.CosArc == -1 || Vector3D.Dot(_owner.Direction, (other.WorldPosition - _owner.WorldPosition).Unit()) >= _stats.CosArc;
            // True when the target already holds TrollStun in its effect invisibility, which
            // excludes it.
            bool notCaptured = (other.CurrentEffectInvisibility & BattleSkillEffectType.TrollStun) != 0;
            return passUniverseFilter && passLaneFilter && canViewTarget && passRangeTest && isInAttackArc && other.CurrentState != HeroStatus.Dead && !notCaptured;
        }

        public List<IHero> FindTargets() { return null; }

        public virtual void Enter()
        {
            if (_owner == null)
                return;

            _currentCycleTime = 0;
            _minionHitIndex = 0;
            // Added on every Enter; it lets a change of the owner's player end the capture.
            _owner.OnPlayerIndexChanged += OwnerOnPlayerIndexChanged;

            List<IHero> activeHeroList = _owner.Match.ActiveHeroes;
            for (int i = 0; i < activeHeroList.Count; i++)
            {
                IHero ihero = activeHeroList[i];
                if (ihero != null && CanAttack(ihero))
                {
                    _captive = ihero;
                    break;
                }
            }

            if (_captive != null)
            {
                // PreHit runs before OnHit so the target is prepared for the hit this skill lands.
                _captive.PreHit(_owner, _index, _stats, 0);
                _captive.OnHit(_owner, _index, _stats);
                // Only a target that already carries Stun or TrollStun is held with effects and
                // handlers; otherwise Simulate drops it on the next tick.
                if (CheckTargetApplySkillEffect())
                {
                    CaptureApplyEffectInvisibility();
                    _captive.OnStateChange += CaptiveOnStateChange;
                    _captive.OnPlayerIndexChanged += CaptiveOnPlayerIndexChanged;
                    // The owner's effect invisibility is overwritten for the hold; release or the
                    // captive's death restores it to Stats.EffectImmunity.
                    _owner.CurrentEffectInvisibility = (BattleSkillEffectType)2139086841;
                }
            }
            else
            {
                _owner.GotoNextState();
            }
        }
        
        private bool _isTargetSkipTrollStun = false;

        protected virtual bool CheckTargetApplySkillEffect()
        {
            // True when neither Stun nor TrollStun is among the captive's applied effects, which
            // means the capture does not take.
            _isTargetSkipTrollStun =
                (_captive.AppliedSkillEffectTypes & (BattleSkillEffectType.Stun | BattleSkillEffectType.TrollStun)) ==
                0;

            return !_isTargetSkipTrollStun;
        }

        protected virtual void CaptureApplyEffectInvisibility()
        {
            _captive.CurrentEffectInvisibility = (BattleSkillEffectType)2139095039;
        }

        protected void CaptiveOnPlayerIndexChanged()
        {
            // The captive moving to the owner's player ends the hold.
            if (_captive != null && _captive.PlayerIndex == _owner.PlayerIndex)
            {
                _owner.GotoNextState();
                ReleaseCaptive();
            }
        }

        protected void CaptiveOnStateChange(HeroStatus heroStatus)
        {
            if (heroStatus == HeroStatus.Dead)
            {
                // A dead captive is only unhooked and dropped; its immunity is not restored. The
                // owner moves on only if it is still alive.
                _captive.OnStateChange -= CaptiveOnStateChange;
                _captive.OnPlayerIndexChanged -= CaptiveOnPlayerIndexChanged;
                _captive = null;

                if (_owner.Health > 0)
                {
                    _owner.CurrentEffectInvisibility = _owner.Stats.EffectImmunity;
                    _owner.GotoNextState();
                }
            }
        }
        
        protected virtual void OwnerOnHitEvent(IHero hero, IHero attacker, int i, HeroSkillStats arg3)
        {
            // Forwards the damage of the hit taken by the owner to the captive, with the same
            // attacker.
            if (_captive != null)
            {
                _captive.OnHit(attacker, arg3.Damage);
            }
        }

        public virtual void Simulate(float deltaTime)
        {
            // A capture that didn't take is cleared here; the next call sees no captive and
            // advances the owner.
            if (_isTargetSkipTrollStun && _captive != null)
            {
                _captive = null;
                return;
            }

            if (_captive == null)
            {
                _owner.GotoNextState();
                return;
            }
            
            _currentCycleTime += deltaTime;
            // The threshold grows with every minion hit: with CycleLength 1, MinionCycleLength 2
            // and MinionHits [0.25, 0.75], hits fire past 1.5, 2.5, 3.5, 4.5 and so on. The
            // integer division counts whole MinionHits rounds, and at most one hit fires per call.
            if (_currentCycleTime >= _stats.CycleLength + _extra.MinionCycleLength * 
                (_minionHitIndex / _extra.MinionHits.Count + _extra.MinionHits[_minionHitIndex % _extra.MinionHits.Count]))
            {
               
                _minionHitIndex++;
                MinionAttack();
            }

            Spire spire = _captive as Spire;
            // A Spire captive with Flags equal to 1 ends the capture.
            if (spire != null && spire.Flags == 1u)
            {
                ReleaseCaptive();
                _owner.GotoNextState();
            }
        }

        public void Exit()
        {
            ReleaseCaptive();
        }

        public void Destroy()
        {
            // A captive that outlives its captor keeps no handler that reads the captor.
            if (_captive != null)
            {
                _captive.OnStateChange -= CaptiveOnStateChange;
                _captive.OnPlayerIndexChanged -= CaptiveOnPlayerIndexChanged;
            }

            _stats = null;
            _owner = null;
        }
        
        /// <summary>
        /// Bound from the skill's Extra in Setup. MinionHits holds fractions of MinionCycleLength,
        /// and MinionAttackSkillIndex picks one of the owner's skills.
        /// </summary>
        protected class Troll2CaptureExtraInfo
        {
            public List<float> MinionHits;
            public float MinionCycleLength;
            public int MinionAttackSkillIndex;
            public List<int> HigherPrioritySkillsIndex;
            public bool FindNearerTargetOnAttacking;
        }

        protected virtual void MinionAttack()
        {
            // The minion hit uses the owner's skill stats at MinionAttackSkillIndex, not this
            // skill's stats.
            _captive.OnHit(_owner, (byte)_extra.MinionAttackSkillIndex, _owner.Stats.Skills[_extra.MinionAttackSkillIndex]);
        }
    }
}
