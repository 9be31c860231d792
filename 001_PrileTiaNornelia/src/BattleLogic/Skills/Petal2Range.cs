/*
 * A Range skill variant whose FindTargets picks heroes that pass the team, lane, invisibility,
 * shape-range and facing-arc filters and are below full health, then sorts them. Shoot spawns the
 * configured object from the owner with that list. Here Ally leaves out the owner, and a hero with
 * NoLaneCheck passes any lane filter.
 */
using System.Collections.Generic;

using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.BattleLogic.Projectiles;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Battle;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Domain.HeroInfo;

using UnityEngine;

namespace PrileTia.Nornelia.BattleLogic.Skills
{
  public class Petal2Range : Range
  {
    protected override void Shoot()
    {
      // Spawns at the owner's lane and position, passing the targets that FindTargets found.
      this.Match.SpawnById(this.Owner, this.Index, this.Stats.SpawnType, this.Stats.SpawnId, this.Owner.LaneIndex, this.Targets, this.Owner.WorldPosition);
    }

    public override List<IHero> FindTargets()
    {
      this.Targets.Clear();

      for (int j = 0; j < this.Match.ActiveHeroes.Count; ++j)
      {
        IHero hero = this.Match.ActiveHeroes[j];
        bool isTargetType = this.Stats.TargetType == BattleTargetFilter.All ||
          (hero == this.Owner && this.Stats.TargetType == BattleTargetFilter.Self) ||
          (hero.PlayerIndex == this.Owner.PlayerIndex && hero.UniqueId != this.Owner.UniqueId && this.Stats.TargetType == BattleTargetFilter.Ally) ||
          (hero.TeamIndex == this.Owner.TeamIndex && hero.UniqueId != this.Owner.UniqueId && this.Stats.TargetType == BattleTargetFilter.Team) ||
          (hero.TeamIndex != this.Owner.TeamIndex && this.Stats.TargetType == BattleTargetFilter.Enemy);
        bool isLaneType = hero.Stats.NoLaneCheck || this.Stats.LaneFilterType == BattleTargetLaneFilter.All ||
          (hero.LaneIndex == this.Owner.LaneIndex && this.Stats.LaneFilterType == BattleTargetLaneFilter.Same) ||
          (hero.LaneIndex != this.Owner.LaneIndex && this.Stats.LaneFilterType == BattleTargetLaneFilter.Different);
        // Unblockable attacks ignore invisibility; heroes without any invisibility are never
        // matched by Artifact attacks.
        bool matchesInvisibilityFilter = this.Stats.Type == BattleAttackType.Unblockable ||
          (hero.CurrentInvisibility == BattleAttackType.None && this.Stats.Type != BattleAttackType.Artifact) ||
          (hero.CurrentInvisibility != BattleAttackType.None && (hero.CurrentInvisibility & this.Stats.Type) != this.Stats.Type);

        // Check to see if the target happens to be in some shape.
        bool inShapeOfTarget = false;
        // Measures the owner's distance from the hero's rectangle along its facing and sideways
        // axes, subtracting CollisionRadius and HalfWidth as half-extents; both must be within
        // Range.
        if (hero.Stats.ShapeType == HeroShapeType.Rectangle)
        {
          Vector3D deltaPos = this.Owner.WorldPosition - hero.WorldPosition;
          float distInFacingDir = System.Math.Abs(deltaPos.ScalarProject(hero.Direction)) - hero.Stats.CollisionRadius;
          Vector3D RHS = Vector3D.CrossProduct(hero.Direction, new Vector3D(0,1,0)).Unit();
          float distInRightDir = System.Math.Abs(deltaPos.ScalarProject(RHS)) - hero.Stats.HalfWidth;
          inShapeOfTarget = distInFacingDir <= this.Stats.Range && distInRightDir < this.Stats.Range;
        }

        // If it is not assume it is a circle.
        else
        {
          // Circle case: squared distance minus both squared radii, e.g. 25 minus 1 minus 4 gives
          // 20, compared against RangeSquared.
          float deltaDist = (hero.WorldPosition - this.Owner.WorldPosition).LengthSquare - this.Owner.Stats.CollisionRadius * this.Owner.Stats.CollisionRadius - hero.Stats.CollisionRadius * hero.Stats.CollisionRadius;
          inShapeOfTarget = deltaDist <= this.RangeSquared;
        }

        // Only heroes below their full health qualify.
        bool isNotMaxHp = hero.Health != hero.Stats.Health;
        // caster's facing direction is on the angle to target
        bool isInCosArc = this.Stats.CosArc == -1f || Vector3D.Dot(this.Owner.Direction, (hero.WorldPosition - this.Owner.WorldPosition).Unit()) >= this.Stats.CosArc;

        // All conditions met add to targets.
        if (isTargetType && isLaneType && matchesInvisibilityFilter && inShapeOfTarget && isInCosArc && isNotMaxHp)
          this.Targets.Add(hero);
      }

      // Sorted in place with the inherited _sorter; the same list instance is returned.
      this.Targets.Sort(this._sorter);

      return this.Targets;
    }
  }

}
