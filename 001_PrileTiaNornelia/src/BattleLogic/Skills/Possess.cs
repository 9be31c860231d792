/*
 * Implements a possession skill. At each hit time the owner picks the nearest eligible enemy and
 * tries to hit it; on success the owner stuns itself and waits for that target to die.
 * WantsExecute and Simulate both rely on CanAttack to decide eligibility. Simulate calls
 * ActivatePossess, which subscribes TargetOnStateChange to the target, so the owner is restored
 * and moved back onto its path when the target dies. Enter must run before Simulate so that cycle
 * time, hit index and cooldown start are reset. Setup, Enter, Simulate, ActivatePossess and
 * TargetOnStateChange are virtual, so subclasses can replace the possession flow.
 */
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.BattleLogic.SkillEffects;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Domain.HeroInfo;
using System;
using System.Collections.Generic;

namespace PrileTia.Nornelia.BattleLogic.Skills
{
    public class Possess : ISkill
    {
        protected byte _index;
        protected IHero Owner;
        private HeroSkillStats _stats;
        private Match _match;
        private float _rangeSquared;
        private int _nextHitIndex;
        protected float _currentCycleTime;
        protected float _cooldownStartTime;
        /// <summary>
        /// Counted against MaxUses in CanExecute.
        /// </summary>
        protected int _useCount;

        /// <summary>
        /// The hero currently being possessed; TargetOnStateChange reads it when that hero dies.
        /// </summary>
        protected IHero Target;
        /// <summary>
        /// The WraithHideMesh effect applied to the owner; it is flagged for removal when the
        /// target dies.
        /// </summary>
        protected ISkillEffect _hideMeshEffect;

        public virtual void Setup(byte index, HeroSkillStats stats, IHero owner)
        {
            _index = index;
            Owner = owner;
            _stats = stats;
            _match = owner.Match;
            _rangeSquared = stats.Range * stats.Range;
            _cooldownStartTime = float.MinValue;
        }

        public bool CanExecute()
        {
            // A MaxUses of 0 means there is no use limit. The cooldown passes on first use because
            // the start time begins at float.MinValue.
            return _match.GetTimeSinceBattleStart() - _cooldownStartTime > _stats.Cooldown && (_stats.MaxUses == 0 || _useCount < _stats.MaxUses);
        }

        public bool WantsExecute()
        {
            for (int i = 0; i < _match.ActiveHeroes.Count; i++)
            {
                IHero other = _match.ActiveHeroes[i];
                if (CanAttack(other))
                {
                    // The first eligible hero is warned through PreHit, with the delay until the
                    // first hit (CycleLength times Hits[0]). Hits must therefore contain at least
                    // one entry.
                    other.PreHit(Owner, _index, _stats, _stats.CycleLength * _stats.Hits[0]);
                    return true;
                }
            }

            return false;
        }

        private bool CanAttack(IHero other)
        {
            bool targetMatch = other.PlayerIndex != Owner.PlayerIndex && _stats.TargetType == BattleTargetFilter.Enemy;
            // Without NoLaneCheck, the target must share the owner's lane and the lane filter must
            // be Same; any other filter rejects it.
            bool laneMatch = other.Stats.NoLaneCheck || other.LaneIndex == Owner.LaneIndex && _stats.LaneFilterType == BattleTargetLaneFilter.Same;

            // A hero is hidden from this skill only when its invisibility contains every bit of
            // the skill's Type.
            bool avaiAllInvisibility = other.CurrentInvisibility == 0 ||
                                      other.CurrentInvisibility != 0 && (other.CurrentInvisibility & _stats.Type) != _stats.Type;

            bool inRange = false;
            // Rectangle targets are measured along their facing and across it. Each distance is
            // compared linearly with Range, not squared.
            if (other.Stats.ShapeType == HeroShapeType.Rectangle)
            {
                Vector3D distHeroDir = Owner.WorldPosition - other.WorldPosition;
                float relativeLength = Math.Abs(distHeroDir.ScalarProject(other.Direction)) - other.Stats.CollisionRadius;

                // Crossing the facing with the up axis gives the rectangle's horizontal side axis.
                Vector3D directionVec = Vector3D.CrossProduct(other.Direction, new Vector3D(0, 1, 0)).Unit();
                float relativeWidth = Math.Abs(distHeroDir.ScalarProject(directionVec)) - other.Stats.HalfWidth;

                inRange = relativeLength <= _stats.Range && relativeWidth < _stats.Range;
            }
            else
            {
                // Round targets use squared centre distance minus both squared radii, compared
                // against the squared range.
                float distance = (other.WorldPosition - Owner.WorldPosition).LengthSquare -
                                  Owner.Stats.CollisionRadius * Owner.Stats.CollisionRadius -
                                  other.Stats.CollisionRadius * other.Stats.CollisionRadius;

                inRange = distance <= _rangeSquared;
            }
            // CosArc -1 means any direction.
            bool hitArc = _stats.CosArc == -1 /*full hit */|| Vector3D.Dot(Owner.Direction, (other.WorldPosition - Owner.WorldPosition).Unit()) >= _stats.CosArc;

            // Heroes immune to the Possess effect, or already carrying it, are excluded, so a hero
            // cannot be possessed twice at once.
            bool immunityMatch = (other.CurrentEffectInvisibility & BattleSkillEffectType.Possess) != BattleSkillEffectType.Possess &&
                                 (other.AppliedSkillEffectTypes & BattleSkillEffectType.Possess) != BattleSkillEffectType.Possess;

            return immunityMatch && targetMatch && laneMatch && avaiAllInvisibility && hitArc && inRange &&
                    other.CurrentState != HeroStatus.Dead;
        }

        public List<IHero> FindTargets()
        {
            return null;
        }

        public virtual void Enter()
        {
            _nextHitIndex = 0;
            _currentCycleTime = 0;
            _cooldownStartTime = _match.GetTimeSinceBattleStart();
        }

        public virtual void Simulate(float deltaTime)
        {
            _currentCycleTime += deltaTime;
            // At most one hit time is handled per tick, and each hit time starts a fresh search
            // for the nearest target.
            if (_nextHitIndex < _stats.Hits.Count &&
               _currentCycleTime > _stats.Hits[_nextHitIndex] * _stats.CycleLength)
            {
                _nextHitIndex++;
                Target = null;
                float minDistSquared = float.MaxValue;

                for (int i = 0; i < _match.ActiveHeroes.Count; i++)
                {
                    IHero other = _match.ActiveHeroes[i];
                    if (CanAttack(other))
                    {
                        // Nearest is judged by squared centre distance only, ignoring collision
                        // radii, unlike the range test in CanAttack.
                        float distWeightSquared = (other.WorldPosition - Owner.WorldPosition).LengthSquare;
                        if (distWeightSquared < minDistSquared)
                        {
                            minDistSquared = distWeightSquared;
                            Target = other;
                        }
                    }
                }

                // Called even when no target was found; ActivatePossess then only advances the
                // owner's state.
                ActivatePossess(Target);
            }
        }

        protected virtual void ActivatePossess(IHero target)
        {
            if (target != null)
            {
                // OnHit decides whether the possession lands, and that result chooses between the
                // stun and the next state.
                var hit = target.OnHit(Owner, _index, _stats);
                if (hit)
                {
                    // This subscription is what later ends the possession, because
                    // TargetOnStateChange runs when this target changes state.
                    target.OnStateChange += TargetOnStateChange;

                    for (ushort i = 0; i < _stats.Effects.Count; i++)
                    {
                        var stats = _stats.Effects[i];
                        // Only effects marked ApplyToOwner are applied here, and they are applied
                        // to the owner itself.
                        if (!stats.ApplyToOwner) continue;
                        var activeEffect = Owner.ApplySkillEffect(Owner, _index, i, stats);
                        if (activeEffect != null)
                        {
                            if (activeEffect.Stats.Type == BattleSkillEffectType.WraithHideMesh)
                                _hideMeshEffect = activeEffect;
                        }
                    }
                }
                // The use is counted whether or not the hit landed, as long as a target existed.
                _useCount++;                
                if (hit)
                {
                    // While possessing, the owner is made Undetectable and stays in Stun until the
                    // target dies.
                    Owner.CurrentInvisibility = BattleAttackType.Undetectable;
                    Owner.ChangeState(HeroStatus.Stun);
                }
                else
                {
                    Owner.GotoNextState();
                }
            }
            else
            {
                Owner.GotoNextState();
            }
        }

        protected virtual void TargetOnStateChange(HeroStatus heroStatus)
        {
            if (heroStatus == HeroStatus.Dead)
            {
                if (_hideMeshEffect != null)
                    _hideMeshEffect.WantsRemove = true;

                // Unsubscribing stops any later state change of the dead target from running this
                // handler again.
                Target.OnStateChange -= TargetOnStateChange;

                Owner.CurrentInvisibility = Owner.InitialInvisibility;
                // The owner is placed on its own path at the point matching the target's last
                // position, then leaves the stun.
                Owner.SetPosition(Owner.CurrentPath.GetPercentageWithPosition(Target.WorldPosition, 0.01f));
                Owner.GotoNextState();
            }
        }

        public void Exit()
        {
        }

        public void Destroy()
        {
            // Drops the references to stats, owner and match; any later call would then work on
            // null.
            _stats = null;
            Owner = null;
            _match = null;
        }
    }
}
