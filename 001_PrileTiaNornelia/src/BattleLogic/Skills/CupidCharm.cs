/*
 * Collects every hero the skill can affect and returns them sorted by the comparer inherited from
 * Range. Each active hero must pass the target-type, lane, invisibility, range and arc checks. It
 * must also have the Possess flag in neither its effect invisibility nor its applied effect types.
 */
using System;
using System.Collections.Generic;
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Domain.HeroInfo;

namespace PrileTia.Nornelia.BattleLogic.Skills
{
    public class CupidCharm : Range
    {
        public override List<IHero> FindTargets()
        {
            // Targets is reused, so the list returned by one call is replaced by the next call.
            Targets.Clear();
            for (int index = 0; index < Match.ActiveHeroes.Count; index++)
            {
                IHero t = Match.ActiveHeroes[index];
                bool checkTargetType = Stats.TargetType == BattleTargetFilter.Both
                        || t == Owner && Stats.TargetType == BattleTargetFilter.Self
                        || t.PlayerIndex == Owner.PlayerIndex && t.UniqueId != Owner.UniqueId && Stats.TargetType == BattleTargetFilter.Ally
                        || t.TeamIndex == Owner.TeamIndex && t.UniqueId != Owner.UniqueId && Stats.TargetType == BattleTargetFilter.Team
                        || t.TeamIndex != Owner.TeamIndex && Stats.TargetType == BattleTargetFilter.Enemy;

                // Unlike ChimeraRange, there is no extra pass for a LaneIndex equal to the map's
                // LaneCount.
                bool checkLaneType = t.Stats.NoLaneCheck
                        //any targeting these lanes
                     || Stats.LaneFilterType == BattleTargetLaneFilter.Any
                        //only same lane as owner
                     || (t.LaneIndex == Owner.LaneIndex && Stats.LaneFilterType == BattleTargetLaneFilter.Same)
                        //only different lane then owner
                     || (t.LaneIndex != Owner.LaneIndex && Stats.LaneFilterType == BattleTargetLaneFilter.Different);

                // Unblockable skips the test. AttackAll heroes are visible to every type except
                // Artifact. Any other hero is hidden when its flags hold all of the skill's Type
                // bits.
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
                    // Works on squares: with distance 5, radii 1 and 1, and Range 5, 25 - 1 - 1 =
                    // 23 <= 25, so the hero is in range.
                    float distanceToSurface = (t.WorldPosition - Owner.WorldPosition).LengthSquare - Owner.Stats.CollisionRadius * Owner.Stats.CollisionRadius - t.Stats.CollisionRadius * t.Stats.CollisionRadius;
                    checkRange = distanceToSurface <= RangeSquared;
                }
                // With CosArc 0.5, a hero up to 60 degrees off the owner's facing passes; -1 turns
                // the test off.
                bool checkArc = Stats.CosArc == -1.0f || Vector3D.Dot(Owner.Direction, (t.WorldPosition - Owner.WorldPosition).Unit()) >= Stats.CosArc;

                // Each mask must lack the full Possess flag, so a hero showing it in either mask
                // is skipped.
                var checkIsBeingPossessed = (t.CurrentEffectInvisibility & BattleSkillEffectType.Possess) != BattleSkillEffectType.Possess && (t.AppliedSkillEffectTypes & BattleSkillEffectType.Possess) != BattleSkillEffectType.Possess;

                if (checkRange && checkTargetType && checkLaneType && checkInvisibility && checkArc && checkIsBeingPossessed)
                    Targets.Add(t);
            }

            // Sorting runs after filtering, so the returned order follows _sorter, not
            // ActiveHeroes.
            Targets.Sort(_sorter);

            return Targets;
        }
    }
}
