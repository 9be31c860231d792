/*
 * Sweeps a beam back and forth across an arc centred on the owner's facing for one cycle, and hits
 * each eligible hero the beam crosses. WantsExecute checks for any eligible hero in the facing's
 * arc. Simulate advances the beam angle, reverses it at the arc's edges and hits intersecting
 * heroes. IgnoreList keeps each hero to at most one hit per pass.
 */
namespace PrileTia.Nornelia.BattleLogic.Skills
{
    using System;
    using System.Collections.Generic;
    using PrileTia.Nornelia.BattleLogic.Heroes;
    using PrileTia.Nornelia.Domain;
    using PrileTia.Nornelia.Domain.Enum;
    using PrileTia.Nornelia.Domain.HeroInfo;
    using Utilities = PrileTia.Nornelia.Util.Utilities;

    public sealed class SweepAoe : ISkill
    {
        /// <summary>
        /// Holds the heroes already hit in the current pass. It is cleared at each reversal and at
        /// the end of the cycle.
        /// </summary>
        protected readonly List<IHero> IgnoreList = new List<IHero>();
        
        private HeroSkillStats _stats;
        private IHero _owner;
        private Match _match;

        private float _cooldownStartTime;
        private float _currentCycleTime;

        private byte _index;

        private float _sweepArc;

        private float _currentAngle;
        private float _sweepSpeed;

        private Vector3D _currentBeamDirection;

        /// <inheritdoc />
        public void Setup(byte index, HeroSkillStats stats, IHero owner)
        {
            this._index = index;
            this._stats = stats;
            this._owner = owner;
            this._match = owner.Match;

            this._cooldownStartTime = Single.MinValue;

            // ChargeSpeed is read as the total width of the sweep's arc.
            this._sweepArc = this._stats.ChargeSpeed;
            // Covers the arc twice per cycle: an arc of 90 and a CycleLength of 2 give 90 per
            // second.
            this._sweepSpeed = this._sweepArc / this._stats.CycleLength * 2;
        }

        /// <inheritdoc />
        public bool CanExecute()
        {
            return this._owner.CurrentState != HeroStatus.Dead && this._owner.Health > 0 && this._match.GetTimeSinceBattleStart() - _cooldownStartTime > this._stats.Cooldown;
        }

        /// <inheritdoc />
        public bool WantsExecute()
        {
            // Targets are sought along the owner's facing, not along the last beam position.
            _currentBeamDirection = _owner.Direction;
            return this.FindTargets();
        }

        private bool FindTargets()
        {
            // Only target kind, invisibility and arc are checked here. Range and beam width are
            // not.
            for (var i = 0; i < this._match.ActiveHeroes.Count; i++)
            {
                if (this.IsValidTarget(this._match.ActiveHeroes[i]))
                {
                    return true;
                }
            }

            return false;
        }

        private bool IsValidTarget(IHero other)
        {
            var matchesTarget = this._stats.TargetType != BattleTargetFilter.None
                                && (
                                    other == this._owner && this._stats.TargetType == BattleTargetFilter.Self ||
                                    other.PlayerIndex == this._owner.PlayerIndex &&
                                    this._stats.TargetType == BattleTargetFilter.Ally
                                    || other.TeamIndex == this._owner.TeamIndex &&
                                    other.UniqueId != this._owner.UniqueId &&
                                    this._stats.TargetType == BattleTargetFilter.Team
                                    || other.TeamIndex != this._owner.TeamIndex &&
                                    this._stats.TargetType == BattleTargetFilter.Enemy);

            // Unblockable attacks always pass. A visible target refuses only Artifact attacks. An
            // invisible target blocks when its mask holds every bit of the attack type.
            var matchesObstacle = this._stats.Type == BattleAttackType.Unblockable ||
                                  other.CurrentInvisibility == 0 &&
                                  this._stats.Type != BattleAttackType.Artifact ||
                                  other.CurrentInvisibility != 0 &&
                                  (other.CurrentInvisibility & this._stats.Type) != this._stats.Type;

            Vector3D offset = other.WorldPosition - this._owner.WorldPosition;
            // Comparing the dot product with CosArc times the offset length avoids normalizing the
            // offset.
            var inArc = this._stats.CosArc == -1 || Vector3D.Dot(this._currentBeamDirection, offset) >= this._stats.CosArc * Math.Sqrt(offset.LengthSquare);
            
            // No lane filter is applied in this skill.
            return matchesTarget && matchesObstacle && inArc && !this.IgnoreList.Contains(other);
        }
        
        /// <inheritdoc />
        public void Enter()
        {
            
            this._cooldownStartTime = this._match.GetTimeSinceBattleStart();
            this._currentCycleTime = 0;
            // The sweep starts at one edge of the arc. The sign of the sweep speed carries over
            // from the previous cast.
            this._currentAngle = this._sweepArc / 2;
            this._currentBeamDirection = this._owner.WorldPosition;
        }

        /// <inheritdoc />
        public void Simulate(float deltaTime)
        {
            this._currentCycleTime += deltaTime;
            // No return follows, so the final tick still moves the beam and can still hit.
            if (this._currentCycleTime >= this._stats.CycleLength)
            {
                this.IgnoreList.Clear();
                this._owner.GotoNextState();
            }

            this._currentAngle += this._sweepSpeed * deltaTime;
            // The angle is an offset from the owner's current facing, so the sweep follows the
            // owner if it turns.
            this._currentBeamDirection = Utilities.RotateVectorXZ(this._owner.Direction, this._currentAngle);
            
            // With an arc of 90, starting at +45 with a positive speed, the first tick passes +45
            // and reverses. The beam then reaches -45 after about one second and comes back.
            if (this._currentAngle > this._sweepArc / 2 || this._currentAngle < -this._sweepArc / 2)
            {
                this.IgnoreList.Clear();
                this._sweepSpeed = -this._sweepSpeed;
            }
            for (var i = 0; i < this._match.ActiveHeroes.Count; i++)
            {
                if (IsValidTarget(this._match.ActiveHeroes[i]) && IsIntersecting(this._match.ActiveHeroes[i]))
                {
                    this._match.ActiveHeroes[i].OnHit(this._owner, this._index, this._stats);
                    // Adding the hero stops it from being hit again until the next reversal.
                    this.IgnoreList.Add(this._match.ActiveHeroes[i]);
                }
            }
        }

        private bool IsIntersecting(IHero other)
        {
            Vector3D posDiff = other.WorldPosition - this._owner.WorldPosition;

            // Measures the perpendicular distance from the beam's current direction, with height
            // ignored.
            Vector3D projected = posDiff.Project(this._currentBeamDirection);

            var       threshold    = other.Stats.CollisionRadius + 2.0f; // 2 is the beam width
            Vector3D differential = projected - posDiff;
            differential.Y = 0;

            var sqrMag = differential.LengthSquare;

            return sqrMag < threshold * threshold;
        }
        
        /// <inheritdoc />
        public void Exit()
        {
            
        }

        /// <inheritdoc />
        public void Destroy()
        {
            this._owner = null;
            this._stats = null;
            this._match = null;
            
        }
    }
}
