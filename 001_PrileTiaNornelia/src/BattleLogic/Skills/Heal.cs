/*
 * Picks heal targets: it replaces GenericAttack's target search with one that keeps only heroes
 * that pass the team, lane, visibility, facing and range filters, are below their maximum Health
 * and are not Dead. The Targets list it fills, and the Stats, Owner, Match and RangeSquared it
 * reads, come from GenericAttack. Results are left in ActiveHeroes order and are not sorted.
 */
using Newtonsoft.Json;
using PrileTia.Nornelia.BattleLogic.Heroes;
using System.Collections.Generic;


namespace PrileTia.Nornelia.BattleLogic.Skills
{
    public class Heal
        : GenericAttack
    {
        public override List<IHero> FindTargets()
        {
            // The same Targets instance is cleared and refilled on each call and then returned.
            Targets.Clear();

            int ownerTeamIndex = Owner.TeamIndex;
            int ownerLaneIndex = Owner.LaneIndex;
            int ownerPlayerIndex = Owner.PlayerIndex;

            float ownerCollisionRadius = Owner.Stats.CollisionRadius;

            for (int index = 0; index < Match.ActiveHeroes.Count; index++)
            {
                var target = Match.ActiveHeroes[index];

                // Self means only the owner. Ally and Team mean the same player or same team
                // without the owner. Enemy means any other team, and All means everyone.
                bool filterSelf = Stats.TargetType == Domain.Enum.BattleTargetFilter.All ||
                                     Stats.TargetType == Domain.Enum.BattleTargetFilter.Self && target == Owner ||
                                     Stats.TargetType == Domain.Enum.BattleTargetFilter.Ally && target.PlayerIndex == ownerPlayerIndex && target.UniqueId != Owner.UniqueId ||
                                     Stats.TargetType == Domain.Enum.BattleTargetFilter.Team && target.TeamIndex == ownerTeamIndex && target.UniqueId != Owner.UniqueId ||
                                      Stats.TargetType == Domain.Enum.BattleTargetFilter.Enemy && target.TeamIndex != ownerTeamIndex;

                bool laneFilter = target.Stats.NoLaneCheck ||
                                    (Stats.LaneFilterType == Domain.Enum.BattleTargetLaneFilter.All ||
                                     Stats.LaneFilterType == Domain.Enum.BattleTargetLaneFilter.Same && target.LaneIndex == ownerLaneIndex ||
                                     Stats.LaneFilterType == Domain.Enum.BattleTargetLaneFilter.Different && target.LaneIndex != ownerLaneIndex);

                // Unlike a plain attack filter, this one has no Unblockable bypass. A fully
                // Invisible target passes unless the attack type is Artifact. Other targets pass
                // only when their invisibility flags do not cover every bit of Stats.Type.
                bool invisibleFilter = target.CurrentInvisibility == Domain.Enum.BattleInvisibilityType.Invisible && Stats.Type != Domain.Enum.BattleAttackType.Artifact ||
                                        target.CurrentInvisibility != Domain.Enum.BattleInvisibilityType.Invisible &&
                                        (target.CurrentInvisibility & Stats.Type) != Stats.Type;

                // Compares the facing against the unit offset to the target. CosArc 0.5 accepts
                // heroes within 60 degrees of the owner's facing, and -1 accepts any direction.
                var arcFilter = Stats.CosArc == -1 || Domain.Vector3D.Dot(Owner.Direction, (target.WorldPosition - Owner.WorldPosition).Unit()) >= Stats.CosArc;

                var rangeFilter = false;
                // Rectangles use the gaps from the target's center along its facing, minus
                // CollisionRadius, and along its right-hand axis, minus HalfWidth. Both must be
                // within Range.
                if (target.Stats.ShapeType == Domain.HeroInfo.HeroShapeType.Rectangle)
                {
                    var deltaCenterToCenter = Owner.WorldPosition - target.WorldPosition;

                    var projOnDir = System.Math.Abs(deltaCenterToCenter.ScalarProject(target.Direction)) - target.Stats.CollisionRadius;
                    var right = Domain.Vector3D.CrossProduct(target.Direction, new Domain.Vector3D(0, 1, 0)).Unit();
                    var projRight = System.Math.Abs(deltaCenterToCenter.ScalarProject(right)) - target.Stats.HalfWidth;

                    rangeFilter = projOnDir <= Stats.Range && projRight < Stats.Range;
                }
                else
                {
                    // Example: centers 4 apart with radii 1 and 1 give 16 - 1 - 1 = 14, which is
                    // accepted when Range is 4 (RangeSquared 16).
                    float lenSq = (target.WorldPosition - Owner.WorldPosition).LengthSquare - ownerCollisionRadius * ownerCollisionRadius - target.Stats.CollisionRadius * target.Stats.CollisionRadius;
                    rangeFilter = lenSq <= RangeSquared;
                }


                // The Health check skips heroes at full health, so a side with nobody wounded
                // yields an empty list.
                if (filterSelf && laneFilter && rangeFilter && invisibleFilter && arcFilter && target.Health < target.Stats.Health && target.CurrentState != Domain.Enum.HeroStatus.Dead)
                    Targets.Add(target);
            }
            return Targets;
        }
    }
}
