/*
 * Implements a capture skill. Enter takes the first active hero that passes CanAttack, hits it,
 * and then always holds it: the captive gets BattleSkillEffectType.All as effect invisibility, and
 * the owner gets a fixed mask. While the captive is held, hits on the owner are passed on to it.
 * Simulate does nothing, so the hold ends only when the captive dies, when the captive or owner
 * changes player, when the owner dies, or on Exit. Setup must run before Enter, and Destroy
 * detaches the captive's handlers.
 */
using PrileTia.Nornelia.BattleLogic.Heroes;
using System;
using System.Collections.Generic;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Domain.HeroInfo;

namespace PrileTia.Nornelia.BattleLogic.Skills
{
    public class TrollCapture : ISkill
    {
        private byte _index;
        private HeroSkillStats _stats = null;
        private IHero _owner;
        private IHero _captive;
        
        public void Setup(byte index, HeroSkillStats stats, IHero owner)
        {
            _index = index;
            _stats = stats;
            _owner = owner;

            // Subscribed once at Setup and kept for the skill's lifetime, so hits reach any later
            // captive.
            _owner.OnHitEvent += OwnerOnHitEvent;
            _owner.OnStateChange += OwnerOnStateChange;
        }

        private void OwnerOnStateChange(HeroStatus heroStatus)
        {
            // Only the owner's death matters here; it unhooks this handler and frees a living
            // captive.
            if (heroStatus == HeroStatus.Dead)
            {
                _owner.OnStateChange -= OwnerOnStateChange;
                ReleaseCaptive();
            }
        }

        private void OwnerOnPlayerIndexChanged()
        {
            if (_captive != null && _owner.PlayerIndex == _captive.PlayerIndex) //Is already captured by enemy from another troll and back
            {
                ReleaseCaptive();
                _owner.GotoNextState();
            }
        }

        public bool CanExecute()
        {
            // A new capture is refused while one is held.
            return _captive == null;
        }

        public bool WantsExecute()
        {
            // Scans in list order and returns true at the first hero that passes CanAttack; an
            // empty list gives false.
            List<IHero> activeHeroList = _owner.Match.ActiveHeroes;
            for (int i = 0; i < activeHeroList.Count; i++)
            {
                IHero ihero = activeHeroList[i];
                if (CanAttack(ihero))
                    return true;
            }
            return false;
        }

        private void ReleaseCaptive()
        {
            // The field is cleared and the handlers are detached before the captive's
            // GotoNextState, so its state change doesn't reach CaptiveOnStateChange. A dead
            // captive is skipped.
            if (_captive != null && _captive.Health > 0)
            {
                IHero captive = _captive;
                _captive = null;
                captive.OnStateChange -= CaptiveOnStateChange;
                captive.OnPlayerIndexChanged -= CaptiveOnPlayerIndexChanged;
                captive.GotoNextState();
                captive.CurrentEffectInvisibility = captive.Stats.EffectImmunity;
                _owner.CurrentEffectInvisibility = _owner.Stats.EffectImmunity;
            }
        }

        private bool CanAttack(IHero other)
        {
            // Recomputed on every call, so Range changes take effect at once.
            float rangeSquared = _stats.Range * _stats.Range;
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
                // For rectangular targets, the distances along and across the target's facing,
                // minus half-length and HalfWidth, must each be within Range.
                Domain.Vector3D vector = _owner.WorldPosition - other.WorldPosition;
                float lengthScaledVector = Math.Abs(vector.ScalarProject(other.Direction)) - other.Stats.CollisionRadius;
                Domain.Vector3D rotated = Domain.Vector3D.CrossProduct(other.Direction, new Domain.Vector3D(0, 1, 0)).Unit();
                float widthScaledVector = Math.Abs(vector.ScalarProject(rotated)) - other.Stats.HalfWidth;
                passRangeTest = lengthScaledVector <= _stats.Range && widthScaledVector < _stats.Range;
            }
            else // HeroShapeType.Circular
            {
                // Squared radii are subtracted from the squared distance: distance 5 with radii 1
                // and 2 gives 20, which passes a Range of 5 (25).
                float distanceSquared = (other.WorldPosition - _owner.WorldPosition).LengthSquare -
                                        _owner.Stats.CollisionRadius * _owner.Stats.CollisionRadius -
                                        other.Stats.CollisionRadius * other.Stats.CollisionRadius;
                passRangeTest = distanceSquared <= rangeSquared;
            }

            // This compares the dot product with CosArc times the distance, which avoids
            // normalizing: offset (3,0,4) and facing (0,0,1) give 4 >= CosArc * 5, so the test
            // passes for CosArc up to 0.8.
            bool isInAttackArc = _stats.CosArc == -1 || Domain.Vector3D.Dot(_owner.Direction, other.WorldPosition - _owner.WorldPosition) >= _stats.CosArc * Math.Sqrt((other.WorldPosition - _owner.WorldPosition).LengthSquare);
            // Targets already holding TrollStun in their effect invisibility are excluded.
            bool notCaptured = (other.CurrentEffectInvisibility & BattleSkillEffectType.TrollStun) != 0;
            return passUniverseFilter && passLaneFilter && canViewTarget && passRangeTest && isInAttackArc && other.CurrentState != HeroStatus.Dead && !notCaptured;
        }

        public List<IHero> FindTargets() { return null; }

        public void Enter()
        {
            if (_owner == null)
                return;

            // Added on each Enter, so a change of the owner's player can end the capture.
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
                // PreHit runs before OnHit, in the same order as for other hits from this skill.
                _captive.PreHit(_owner, _index, _stats, 0);
                _captive.OnHit(_owner, _index, _stats);
                _captive.CurrentEffectInvisibility = BattleSkillEffectType.All;
                _captive.OnStateChange += CaptiveOnStateChange;
                _captive.OnPlayerIndexChanged += CaptiveOnPlayerIndexChanged;
                // The owner's mask is kept until ReleaseCaptive or the captive's death resets it
                // to Stats.EffectImmunity.
                _owner.CurrentEffectInvisibility = (BattleSkillEffectType)2147475449;
            }
            else
            {
                _owner.GotoNextState();
            }
        }

        private void CaptiveOnPlayerIndexChanged()
        {
            // The captive moving to the owner's player advances the owner, then frees the captive.
            if (_captive != null && _captive.PlayerIndex == _owner.PlayerIndex)
            {
                _owner.GotoNextState();
                ReleaseCaptive();
            }
        }

        private void CaptiveOnStateChange(HeroStatus heroStatus)
        {
            if (heroStatus == HeroStatus.Dead)
            {
                // A dead captive is unhooked and dropped without restoring its immunity; the owner
                // moves on only if it is still alive.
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
        private void OwnerOnHitEvent(IHero hero, IHero attacker, int i, HeroSkillStats arg3)
        {
            if (_captive != null)
            {
                // The damage of each hit on the owner is applied to the captive, with the same
                // attacker.
                _captive.OnHit(attacker, arg3.Damage);
            }
        }

        public void Simulate(float deltaTime)
        {
            
        }

        public void Exit()
        {
            // Leaving the state frees the captive, if it is alive.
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
    }
}
