/*
 * Holds on to a captive taken through the inherited capture logic only while the owner still has a
 * reason to keep it. Otherwise it moves the owner to its next state and releases the captive. Each
 * Simulate tick checks these things in turn: whether a captive exists, whether the attack state
 * would rather run a listed higher-priority skill, whether the captive has left range, and, when
 * the extra setting is on, whether a nearer valid target exists. The base simulation runs only
 * when every check passes. CanAttack replaces the inherited target filter, and the empty overrides
 * turn off the owner-stuck reaction on being hit and the effect-invisibility change on capture.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.BattleLogic.Skills;
using PrileTia.Nornelia.BattleLogic.States;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Domain.HeroInfo;

namespace PrileTia.Nornelia.BattleLogic.Skills
{
    public class RangeTroll2 : Troll2Capture
    {
        protected override void OwnerOnHitEvent(IHero hero, IHero attacker, int i, HeroSkillStats arg3)
        {
            // do not make the owner stuck
        }

        protected override bool CanAttack(IHero other)
        {
            // Target-type test. Any passes every hero, Self only the owner, Ally any hero of the
            // owner's player including the owner, Team teammates other than the owner, and Enemy
            // any hero of another team.
            var sameTeam = (_stats.TargetType == BattleTargetFilter.Any ||
                                other == _owner && _stats.TargetType == BattleTargetFilter.Self ||
                                other.PlayerIndex == _owner.PlayerIndex && _stats.TargetType == BattleTargetFilter.Ally ||
                                other.TeamIndex == _owner.TeamIndex && other.UniqueId != _owner.UniqueId &&
                                _stats.TargetType == BattleTargetFilter.Team ||
                                other.TeamIndex != _owner.TeamIndex && _stats.TargetType == BattleTargetFilter.Enemy);

            // Lane test. A hero passes if it has NoLaneCheck, if the lane filter accepts its lane,
            // or if its LaneIndex equals the map's LaneCount.
            var sameLane = (other.Stats.NoLaneCheck ||
                            (_stats.LaneFilterType == BattleTargetLaneFilter.Any ||
                             (other.LaneIndex == _owner.LaneIndex &&
                              _stats.LaneFilterType == BattleTargetLaneFilter.Same) ||
                             (other.LaneIndex != _owner.LaneIndex &&
                              _stats.LaneFilterType == BattleTargetLaneFilter.Different)) ||
                            other.LaneIndex == _owner.Match.Map.LaneCount);

            // The hero is attackable when its invisibility is Default, or when its invisibility
            // flags do not cover every flag of the skill's attack type. For example, invisibility
            // A|B against type A|C masks to A, which is not A|C, so the hero is attackable.
            var invisible = (other.CurrentInvisibility == BattleAttackType.Default ||
                             (other.CurrentInvisibility != BattleAttackType.Default &&
                              ((other.CurrentInvisibility & _stats.Type) != _stats.Type)));

            bool inRange;
            // A rectangular hero is measured as a box. The offset is split along the hero's facing
            // and across it, using the facing crossed with world up. The lengthwise part is
            // reduced by CollisionRadius and the sideways part by HalfWidth, and each part is then
            // compared with Range.
            if (other.Stats.ShapeType == HeroShapeType.Rectangle)
            {
                var deltaPos = _owner.WorldPosition - other.WorldPosition;
                var lengthDelta = System.Math.Abs(deltaPos.ScalarProject(other.Direction)) -
                                  other.Stats.CollisionRadius;
                var widthDir = Vector3D.CrossProduct(other.Direction, new Vector3D(0, 1, 0)).Unit();
                var widthDelta = System.Math.Abs(deltaPos.ScalarProject(widthDir)) - other.Stats.HalfWidth;
                inRange = lengthDelta <= _stats.Range && widthDelta < _stats.Range;
            }
            else
            {
                // A round hero's squared centre distance has both squared radii subtracted and is
                // compared with Range squared. For example, centres 5 apart with radii 1 and 1
                // give 25 - 1 - 1 = 23, which is within Range 5 (25) but not within Range 4 (16).
                var lengthSqr = (other.WorldPosition - _owner.WorldPosition).LengthSquare -
                                       _owner.Stats.CollisionRadius*_owner.Stats.CollisionRadius - other.Stats.CollisionRadius*other.Stats.CollisionRadius;
                inRange = lengthSqr <= _rangeSquared;
            }

            // A CosArc of -1 means there is no arc limit. The offset is normalised here, so the
            // comparison does not depend on the distance.
            var arc = (_stats.CosArc == -1.0f || Vector3D.Dot(_owner.Direction, (other.WorldPosition - _owner.WorldPosition).Unit()) >= _stats.CosArc);

            // Dead heroes are rejected as well, after all the other tests.
            return sameTeam && sameLane && invisible && inRange && arc && other.CurrentState != HeroStatus.Dead;
        }


        protected override void ReleaseCaptive()
        {
            // Only a captive with health left is detached and unsubscribed, and only in that case
            // is the owner's effect invisibility reset to its stat value. A dead captive stays in
            // _captive.
            if (_captive != null && _captive.Health > 0)
            {
                var temp = _captive;
                _captive = null;
                temp.OnStateChange -= CaptiveOnStateChange;
                temp.OnPlayerIndexChanged -= CaptiveOnPlayerIndexChanged;
                _owner.CurrentEffectInvisibility = _owner.Stats.EffectImmunity;
            }
        }

        /// <summary>
        /// Left empty, so capturing leaves the owner's effect invisibility as it was;
        /// ReleaseCaptive still resets it to the stat value.
        /// </summary>
        protected override void CaptureApplyEffectInvisibility()
        {
        }

        public override void Simulate(float deltaTime)
        {
            // With no captive there is nothing to hold, so the skill ends on the first tick.
            if (_captive == null)
            {
                _owner.GotoNextState();
            }
            else
            {
                var attackState = _owner.ActiveState as Attack;
                // If the attack state's scan picks one of the skill indexes listed as higher
                // priority, this skill ends and releases the captive before range or nearer
                // targets are considered.
                if (attackState != null && _extra.HigherPrioritySkillsIndex.Contains(attackState.ScanWithoutPlay()))
                {
                    _owner.GotoNextState();
                    ReleaseCaptive();
                }
                else
                {
                    // Range is rechecked each tick with the same box and circle tests as CanAttack
                    // but without its other filters. A captive that becomes invisible or changes
                    // side is therefore still held while it stays close enough.
                    var inRange = true;
                    if (_captive != null && _captive.Stats.ShapeType == HeroShapeType.Rectangle)
                    {
                        var deltaPos = _owner.WorldPosition - _captive.WorldPosition;
                        var lengthDelta = System.Math.Abs(deltaPos.ScalarProject(_captive.Direction)) -
                                          _captive.Stats.CollisionRadius;
                        var widthDir = Vector3D.CrossProduct(_captive.Direction, new Vector3D(0, 1, 0)).Unit();
                        var widthDelta = System.Math.Abs(deltaPos.ScalarProject(widthDir)) - _captive.Stats.HalfWidth;
                        inRange = lengthDelta <= _stats.Range && widthDelta < _stats.Range;
                    }
                    else if (_captive != null)
                    {
                        var lengthSqr = (_captive.WorldPosition - _owner.WorldPosition).LengthSquare -
                                        _owner.Stats.CollisionRadius*_owner.Stats.CollisionRadius - _captive.Stats.CollisionRadius*_captive.Stats.CollisionRadius;
                        inRange = lengthSqr <= _rangeSquared;
                    }

                    if (!inRange)
                    {
                        _owner.GotoNextState();
                        ReleaseCaptive();
                    }
                    else
                    {
                        if (_extra.FindNearerTargetOnAttacking)
                        {
                            // Heroes are ordered by TargetPriority and then by squared distance,
                            // and the first one CanAttack accepts is chosen. The captive is
                            // dropped only if that hero is a different one and strictly closer.
                            // For example, a higher-priority hero 3 away is chosen over a captive
                            // 2 away, but because it is farther the captive is kept.
                            IHero nearest = null;

                            var activeHeroes = new List<IHero>(_owner.Match.ActiveHeroes);
                            activeHeroes =
                                activeHeroes.OrderBy(x => x.Stats.TargetPriority)
                                    .ThenBy(x => (x.WorldPosition - _owner.WorldPosition).LengthSquare)
                                    .ToList();
                            for (var i = 0; i < activeHeroes.Count; i++)
                            {
                                var item = activeHeroes[i];
                                if (CanAttack(item))
                                {
                                    nearest = item;
                                    break;
                                }
                            }

                            if (nearest != null && nearest != _captive &&
                                (nearest.WorldPosition - _owner.WorldPosition).LengthSquare <
                                (_captive.WorldPosition - _owner.WorldPosition).LengthSquare)
                            {
                                _owner.GotoNextState();
                                ReleaseCaptive();
                                return;
                            }
                        }
                        // The inherited per-tick logic runs only when the captive is present, in
                        // range and not outranked by a nearer target.
                        base.Simulate(deltaTime);
                    }
                }
            }
        }

        protected override bool CheckTargetApplySkillEffect()
        {
            return true;
        }
    }
}
