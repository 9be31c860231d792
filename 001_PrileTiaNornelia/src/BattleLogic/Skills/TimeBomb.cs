/*
 * Detonates once. After CycleLength in this state it hits every eligible hero within range and
 * arc, then moves the owner to its next state. WantsExecute is true only until the first Exit,
 * which marks the bomb as used. CanExecute never blocks it.
 */
using PrileTia.Nornelia.Domain.Enum;

namespace PrileTia.Nornelia.BattleLogic.Skills
{
    using PrileTia.Nornelia.BattleLogic.Heroes;
    using PrileTia.Nornelia.Domain;
    using PrileTia.Nornelia.Domain.HeroInfo;

    internal class TimeBomb : ISkill
    {
        private HeroSkillStats _stats;
        /// <summary>
        /// Set in Exit. Once true, WantsExecute returns false for the rest of the skill's life.
        /// </summary>
        private bool           _used;
        private float          _timePassed;
        private IHero          _owner;
        /// <summary>
        /// Range squared, computed once in Setup so it can be compared with squared distances.
        /// </summary>
        private float          _rangeSquared;
        private byte           _index;

        public bool CanExecute()
        {
            return true;
        }

        public void Destroy()
        {
        }

        public void Enter()
        {
            this._timePassed = 0;
        }

        public void Exit()
        {
            this._used = true;
        }

        public void Setup(byte index, HeroSkillStats stats, IHero owner)
        {
            this._stats    = stats;
            this._owner    = owner;
            this._index    = index;
            this._rangeSquared    = stats.Range * stats.Range;
        }

        public void Simulate(float deltaTime)
        {
            this._timePassed += deltaTime;

            // The test uses >=, so with a CycleLength of 0 the bomb goes off on the first tick.
            if (this._timePassed >= this._stats.CycleLength)
            {
                var heroes = this._owner.Match.ActiveHeroes;

                // Each valid hero receives PreHit, then OnHit. The owner itself is hit only with
                // the Self target type.
                foreach (var other in heroes)
                {
                    if (IsValidTarget(other))
                    {
                        other.PreHit(this._owner, this._index, _stats);
                        other.OnHit(this._owner, this._index, _stats);
                    }
                }

                this._owner.GotoNextState();
            }
        }

        private  bool IsValidTarget(IHero other)
        {
            // Ally and Team exclude the owner by UniqueId, Enemy needs a different team, and None
            // matches nothing.
            var matchesTarget = this._stats.TargetType != BattleTargetFilter.None
                                && (other == this._owner && this._stats.TargetType == BattleTargetFilter.Self ||
                                    other.PlayerIndex == this._owner.PlayerIndex &&
                                    other.UniqueId != this._owner.UniqueId && this._stats.TargetType == BattleTargetFilter.Ally ||
                                    other.TeamIndex == this._owner.TeamIndex && other.UniqueId != this._owner.UniqueId &&
                                    this._stats.TargetType == BattleTargetFilter.Team
                                    || other.TeamIndex != this._owner.TeamIndex &&
                                    this._stats.TargetType == BattleTargetFilter.Enemy);

            // The target's NoLaneCheck skips lane filtering. Otherwise a None lane filter rejects
            // every target.
            var matchesLane = other.Stats.NoLaneCheck || this._stats.LaneFilterType != BattleTargetLaneFilter.None
                              && (other.LaneIndex            == this._owner.LaneIndex &&
                                  this._stats.LaneFilterType == BattleTargetLaneFilter.Same ||
                                  other.LaneIndex != this._owner.LaneIndex &&
                                  this._stats.LaneFilterType == BattleTargetLaneFilter.Different);
            
            // An invisible target blocks when its mask holds every bit of the attack type: type
            // 010 is blocked by 110 but not by 100.
            var matchesObstacle = other.CurrentInvisibility == 0 && this._stats.Type != BattleAttackType.Artifact || other.CurrentInvisibility != 0 &&
                (other.CurrentInvisibility & this._stats.Type) != this._stats.Type;

            if (!matchesLane || !matchesObstacle || !matchesTarget || other.WantsRemove)
                return false;
            
            // The dot product is compared with CosArc times the offset's length, which avoids
            // normalizing. A CosArc of -1 accepts any direction.
            var inArc = this._stats.CosArc == -1 || Vector3D.Dot(this._owner.Direction, other.WorldPosition - this._owner.WorldPosition) >= this._stats.CosArc * System.Math.Sqrt((other.WorldPosition - this._owner.WorldPosition).LengthSquare);
            var inRange = false;
            
            // Each radius is subtracted squared: a distance of 4 with radii 1 and 1 leaves 14,
            // which is inside a range of 4 (16).
            var dist = (other.WorldPosition - _owner.WorldPosition).LengthSquare - _owner.Stats.CollisionRadius * _owner.Stats.CollisionRadius - other.Stats.CollisionRadius * other.Stats.CollisionRadius;
            
            inRange = dist <= this._rangeSquared;

            return inArc && inRange;
        }

        public bool WantsExecute()
        {
            return !this._used;
        }
    }
}
