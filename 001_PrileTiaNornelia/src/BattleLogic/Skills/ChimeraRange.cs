/*
 * A ranged skill that locks onto a single hero and spawns a projectile toward that hero's last
 * known position. WantsExecute calls FindTargets, which stores the first hero passing every check
 * as _targetHero along with its position, and turns the owner toward it. Simulate refreshes that
 * position each tick, advances the cycle clock inherited from Range, and calls Shoot at each
 * scheduled hit. Shoot re-aims the owner and asks the match to spawn the projectile with the
 * target list and position. Exit clears the locked target.
 */
using System;
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Domain.HeroInfo;
using System.Collections.Generic;

namespace PrileTia.Nornelia.BattleLogic.Skills
{
    public class ChimeraRange : Range
    {
        /// <summary>
        /// Aim point for Shoot, refreshed from _targetHero at the start of each Simulate.
        /// </summary>
        private Vector3D _lastTargetPosition;

        private IHero _targetHero;

        public override List<IHero> FindTargets()
        {
            Targets.Clear();
            // The loop stops at the first qualifying hero in ActiveHeroes order, so Targets holds
            // at most one hero.
            for (int index = 0; index < Match.ActiveHeroes.Count; index++)
            {
                IHero t = Match.ActiveHeroes[index];
                bool checkTargetType = Stats.TargetType == BattleTargetFilter.Both
                        || t == Owner && Stats.TargetType == BattleTargetFilter.Self
                        || t.PlayerIndex == Owner.PlayerIndex && t.UniqueId != Owner.UniqueId && Stats.TargetType == BattleTargetFilter.Ally
                        || t.TeamIndex == Owner.TeamIndex && t.UniqueId != Owner.UniqueId && Stats.TargetType == BattleTargetFilter.Team
                        || t.TeamIndex != Owner.TeamIndex && Stats.TargetType == BattleTargetFilter.Enemy;

                // Heroes whose LaneIndex equals the map's LaneCount also pass, whatever the lane
                // filter.
                bool checkLaneType = t.Stats.NoLaneCheck
                        //any targeting these lanes
                     || Stats.LaneFilterType == BattleTargetLaneFilter.Any
                        //only same lane as owner
                     || (t.LaneIndex == Owner.LaneIndex && Stats.LaneFilterType == BattleTargetLaneFilter.Same)
                        //only different lane then owner
                     || (t.LaneIndex != Owner.LaneIndex && Stats.LaneFilterType == BattleTargetLaneFilter.Different)
                     || t.LaneIndex == Owner.Match.Map.LaneCount;

                // Unblockable skills ignore invisibility. AttackAll heroes are visible to every
                // type except Artifact. Any other hero is hidden when its flags contain all of the
                // skill's Type bits.
                bool checkInvisibility = (Stats.Type == BattleAttackType.Unblockable) ||
                        ((t.CurrentInvisibility == BattleAttackType.AttackAll) && Stats.Type != BattleAttackType.Artifact) ||
                         ((t.CurrentInvisibility != BattleAttackType.AttackAll) && ((t.CurrentInvisibility & Stats.Type) != Stats.Type));

                bool checkRange = false;
                if (t.Stats.ShapeType == HeroShapeType.Rectangle)
                {
                    var heroVector = Owner.WorldPosition - t.WorldPosition;
                    //distance to east-west vector (rotated hero unit vector by 90 deg)
                    var eastWestDistance = Math.Abs(heroVector.ScalarProject(t.Direction)) - t.Stats.CollisionRadius;
                    var northSouthUnit = Vector3D.CrossProduct(t.Direction, new Vector3D(0, 1, 0)).Unit();
                    //distance to north-south line
                    var northSouthDistance = Math.Abs(heroVector.ScalarProject(northSouthUnit)) - t.Stats.HalfWidth;
                    checkRange = eastWestDistance <= Stats.Range && northSouthDistance < Stats.Range;
                }
                else
                {
                    float distanceToSurface = (t.WorldPosition - Owner.WorldPosition).LengthSquare - Owner.Stats.CollisionRadius * Owner.Stats.CollisionRadius - t.Stats.CollisionRadius * t.Stats.CollisionRadius;
                    checkRange = distanceToSurface <= RangeSquared;
                }

                // Facing dotted with the unit offset is the cosine of the angle off the facing:
                // with CosArc 0.5, a hero up to 60 degrees off passes. A value of -1 turns the
                // test off.
                bool checkArc = Stats.CosArc == -1.0f || Vector3D.Dot(Owner.Direction, (t.WorldPosition - Owner.WorldPosition).Unit()) >= Stats.CosArc;

                if (checkRange && checkTargetType && checkLaneType && checkInvisibility && checkArc)
                {
                    Targets.Add(t);
                    _targetHero = t;
                    _lastTargetPosition = _targetHero.WorldPosition;
                    // The lock is recorded in _targetHero and Targets; the returned value is null
                    // either way.
                    return null;
                }
            }
            return null;
        }

        public override bool WantsExecute()
        {
            FindTargets();
            if (_targetHero != null && !Stats.WontAffectOwnerRotation)
            {
                Owner.Direction = (_lastTargetPosition - Owner.WorldPosition).Unit();
            }
            return _targetHero != null;
        }

        public override void Simulate(float deltaTime)
        {
            if(_targetHero != null)
            _lastTargetPosition = _targetHero.WorldPosition;

            CurrentCycleTime += deltaTime;
            // This is not an else branch, so a hit due in the same tick still fires after
            // GotoNextState.
            if (CurrentCycleTime >= Stats.CycleLength)
            {
                Owner.GotoNextState();
            }
            // Hits are fractions of CycleLength, and at most one fires per tick.
            if (NextHitIndex < Stats.Hits.Count && CurrentCycleTime > Stats.Hits[NextHitIndex] * Stats.CycleLength)
            {
                NextHitIndex++;
                Shoot();
            }
        }

        protected override void Shoot()
        {
            if (!Stats.WontAffectOwnerRotation)
            {
                // The owner is flagged dirty only on the path where its direction is rewritten.
                Owner.IsDirty = true;
                Owner.Direction = (_lastTargetPosition - Owner.WorldPosition).Unit();
            }

            // The spawn receives the owner's lane, Targets and the stored position rather than the
            // hero's live position.
            Match.SpawnById(Owner, Index, Stats.SpawnType, Stats.SpawnId, Owner.LaneIndex, Targets, _lastTargetPosition);
        }

        public override void Exit()
        {
            _targetHero = null;
        }
    }
}
