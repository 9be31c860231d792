/*
 * Rotates the owner's facing at a constant rate for one cycle, and on every tick hits each
 * eligible hero whose body lies within the beam along that facing. CanAttack filters by target
 * kind, lane, invisibility, range and arc. IsIntersecting tests the distance from the beam line.
 * Simulate applies both tests to each active hero. Enter starts the cooldown and makes sure a
 * facing exists before rotation begins.
 */
namespace PrileTia.Nornelia.BattleLogic.Skills
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;
    using Heroes;
    using Domain;
    using Domain.HeroInfo;
    using PrileTia.Nornelia.Domain.Enum;
    using PrileTia.Nornelia.Util;
    using Vector3D = Domain.Vector3D;

    public class SpinBeam : ISkill
    {
        private byte _index;

        private HeroSkillStats _stats;
        private IHero _owner;

        private float _cooldownStartTime;

        private float _currentCycleTime;

        /// <inheritdoc />
        public void Setup(byte index, HeroSkillStats stats, IHero owner)
        {
            this._index = index;
            this._stats = stats;
            this._owner = owner;

            // Single.MinValue lets the first cooldown check pass at any battle time.
            _cooldownStartTime = Single.MinValue;
        }

        /// <inheritdoc />
        public bool CanExecute()
        {
            // A dead or zero-health owner cannot start the beam, even when the cooldown has
            // passed.
            return this._owner.CurrentState != HeroStatus.Dead && this._owner.Health > 0
                   && this._owner.Match.GetTimeSinceBattleStart() - this._cooldownStartTime > this._stats.Cooldown;
        }

        /// <inheritdoc />
        public bool WantsExecute()
        {
            return true;
        }

        /// <inheritdoc />
        public List<IHero> FindTargets()
        {
            return default;
        }
        
        private bool CanAttack(IHero other)
        {
            var rangeSquared = this._stats.Range * this._stats.Range;
            
            // Self matches only the owner. Ally matches any hero of the same player, including the
            // owner. Team excludes the owner by UniqueId. Enemy needs a different team.
            var matchesTarget = this._stats.TargetType != BattleTargetFilter.None
                                && (other == this._owner && this._stats.TargetType == BattleTargetFilter.Self ||
                                   other.PlayerIndex == this._owner.PlayerIndex && this._stats.TargetType == BattleTargetFilter.Ally
                                   || other.TeamIndex == this._owner.TeamIndex && other.UniqueId != this._owner.UniqueId && this._stats.TargetType == BattleTargetFilter.Team
                                   || other.TeamIndex != this._owner.TeamIndex && this._stats.TargetType == BattleTargetFilter.Enemy);

            // NoLaneCheck on the target bypasses the lane filter. Otherwise a None filter rejects
            // everyone, Same needs the owner's lane, and Different needs another lane.
            var matchesLane = other.Stats.NoLaneCheck || this._stats.LaneFilterType != BattleTargetLaneFilter.None
                              && (other.LaneIndex            == this._owner.LaneIndex &&
                                  this._stats.LaneFilterType == BattleTargetLaneFilter.Same ||
                                  other.LaneIndex != this._owner.LaneIndex &&
                                  this._stats.LaneFilterType == BattleTargetLaneFilter.Different);
            
            // The invisibility mask blocks the beam only when it holds every bit of the attack
            // type: with type 010, a mask of 110 blocks and a mask of 100 does not.
            var matchesObstacle = other.CurrentInvisibility == 0 || other.CurrentInvisibility != 0 && (other.CurrentInvisibility & this._stats.Type) != this._stats.Type;

            var inRange = false;

            // Rectangular targets are tested along their own facing, less CollisionRadius, and
            // across it, less HalfWidth. Both results must be within Range.
            if (other.Stats.ShapeType == HeroShapeType.Rectangle)
            {
                //Find the distance vector
                Vector3D posDiff = this._owner.WorldPosition - other.WorldPosition;

                //The first axis is the direction of the rectangle
                var w = Math.Abs(posDiff.ScalarProject(other.Direction)) - other.Stats.CollisionRadius;

                var inFirstRange  = w <= this._stats.Range;
                
                var perpVec = Vector3D.CrossProduct(other.Direction, new Vector3D(0, 1, 0)).Unit();

                var h = Math.Abs(posDiff.ScalarProject(perpVec)) - other.Stats.HalfWidth;

                var inSecondRange = h < this._stats.Range;

                inRange = inFirstRange && inSecondRange;
            }
            else
            {
                // The squared distance minus each squared radius is compared with Range squared: a
                // distance of 5, radii 1 and 1 and Range 3 give 23 against 9, so the target is out
                // of range.
                var dist = (other.WorldPosition - this._owner.WorldPosition).LengthSquare -
                           this._owner.Stats.CollisionRadius * this._owner.Stats.CollisionRadius -
                           other.Stats.CollisionRadius * other.Stats.CollisionRadius;

                inRange = dist <= rangeSquared;
            }
            
            // A CosArc of -1 means all directions; the dot product uses the unit offset, so
            // the arc test does not scale with distance.
            var inArc = this._stats.CosArc == -1 || Vector3D.Dot(this._owner.Direction, (other.WorldPosition - this._owner.WorldPosition).Unit()) >= this._stats.CosArc;

            return matchesTarget && matchesLane && matchesObstacle && inRange && inArc && !(other.CurrentState == HeroStatus.Dead);
        }
        

        /// <inheritdoc />
        public void Enter()
        {
            this._currentCycleTime = 0;
            this._cooldownStartTime = this._owner.Match.GetTimeSinceBattleStart();

            // A zero facing would leave nothing to rotate, so it defaults to +X.
            if (this._owner.Direction == Vector3D.Zero)
                this._owner.Direction = new Vector3D(1, 0, 0);
        }
        
        public static Vector3 FromVector3D(Vector3D vec)
        {
            return new Vector3(vec.X, vec.Y, vec.Z);
        }
        
        
        protected bool IsIntersecting(IHero other)
        {
            Vector3D posDiff = other.WorldPosition - this._owner.WorldPosition;

            Vector3D projected = posDiff.Project(this._owner.Direction);

            var       threshold    = other.Stats.CollisionRadius + 2.0f; // 2 is the beam width
            // The offset minus its projection onto the facing is the perpendicular distance to the
            // beam line. Y is zeroed so that height is ignored.
            Vector3D differential = projected - posDiff;
            differential.Y = 0;

            var sqrMag = differential.LengthSquare;
                
            return sqrMag < threshold * threshold;
        }

        /// <inheritdoc />
        public void Simulate(float deltaTime)
        {
            this._currentCycleTime += deltaTime;
            // The cycle ends before any rotation, so the final tick deals no hits.
            if (this._currentCycleTime >= this._stats.CycleLength)
            {
                this._owner.GotoNextState();
                return;
            }

            // ChargeSpeed is used here as a turn rate, scaled by the tick length.
            this._owner.Direction = Utilities.RotateVectorXZ(this._owner.Direction, this._stats.ChargeSpeed * deltaTime);
            this._owner.IsDirty = true;

            var heroes = this._owner.Match.ActiveHeroes;
            
            // No ignore list is kept, so a hero that stays in the beam is hit on every tick.
            for (var i = 0; i < heroes.Count; i++)
            {
                if (this.CanAttack(heroes[i]))
                {
                    if (IsIntersecting(heroes[i]))
                    {
                        heroes[i].PreHit(this._owner, this._index, this._stats);
                        heroes[i].OnHit(this._owner, this._index, this._stats);
                    }
                }
            }
        }

        /// <inheritdoc />
        public void Exit()
        {
            
        }

        /// <inheritdoc />
        public void Destroy()
        {
        }
    }
}
