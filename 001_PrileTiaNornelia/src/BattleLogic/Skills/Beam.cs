/*
 * Fires a straight beam at heroes in front of the owner. WantsExecute picks the first active hero
 * inside range and the configured arc, remembers it and turns the owner toward it, while
 * CanExecute requires the owner to be alive and the cooldown to have passed. Enter starts the
 * cooldown and the cycle clock and re-aims at the remembered target. Simulate then advances that
 * clock each tick, fires each hit at its scheduled fraction of CycleLength, and moves the owner to
 * its next state when the cycle ends. Each hit strikes every hero that both CanAttack and
 * IsIntersecting accept.
 */
using System;
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Domain.HeroInfo;
using System.Collections.Generic;

namespace PrileTia.Nornelia.BattleLogic.Skills
{
    public class Beam : ISkill
    {
        private IHero _owner;

        /// <summary>
        /// Skill index passed along with the stats to PreHit and OnHit.
        /// </summary>
        private byte _index;

        private HeroSkillStats _stats;

        /// <summary>
        /// Time at which the last cast started, on the same clock as GetTimeSinceBattleStart.
        /// </summary>
        private float _cooldownStartTime;

        //in milisecond
        private float _currentCycleTime;

        /// <summary>
        /// Position in _stats.Hits of the next hit still to fire; Enter resets it to 0.
        /// </summary>
        private int _nextHitIndex;

        /// <summary>
        /// Set by WantsExecute and reused by Enter to re-aim, since the target can move between the
        /// two calls.
        /// </summary>
        private IHero _target;

        public void Setup(byte index, HeroSkillStats stats, IHero owner)
        {
            _owner = owner;
            _index = index;
            _stats = stats;
            // Starting at float.MinValue makes the first cooldown check pass, because the current
            // time minus MinValue is far above any Cooldown.
            _cooldownStartTime = float.MinValue;
        }

        public bool CanExecute()
        {
            return _owner.CurrentState != HeroStatus.Dead && _owner.Health > 0 && (_owner.Match.GetTimeSinceBattleStart() - _cooldownStartTime) > _stats.Cooldown;
        }

        public bool WantsExecute()
        {

            List<IHero> activeHeroes = this._owner.Match.ActiveHeroes;

            for (int i = 0; i < activeHeroes.Count; i++)
            {
                // The first hero in list order that passes wins, so the order of ActiveHeroes
                // decides the target when several qualify.
                if (CanAttack(activeHeroes[i], _stats.CosArc))
                {
                    _target = activeHeroes[i];
                    _owner.Direction = activeHeroes[i].WorldPosition - _owner.WorldPosition;
                    return true;
                }
            }

            return false;
        }

        public List<IHero> FindTargets()
        {
            return null;
        }

        public void Enter()
        {
            _currentCycleTime = 0.0f;
            _nextHitIndex = 0;
            // The cooldown counts from the start of the cast, not from the end of the cycle.
            _cooldownStartTime = _owner.Match.GetTimeSinceBattleStart();

            if (_target != null)
            {
                _owner.Direction = _target.WorldPosition - _owner.WorldPosition;
            }
        }

        public void Simulate(float deltaTime)
        {
            _currentCycleTime += deltaTime;

            // Reaching CycleLength ends the cast, and because the hit check is an else branch, no
            // hit is tested in that tick.
            if (_currentCycleTime >= _stats.CycleLength)
            {
                _owner.GotoNextState();
            }
            else if (_nextHitIndex < _stats.Hits.Count && _currentCycleTime > _stats.Hits[_nextHitIndex] * _stats.CycleLength)
            {
                // Hits holds fractions of the cycle. With CycleLength 1000 and Hits {0.25, 0.5},
                // hits fire on the first ticks where the clock passes 250 and then 500. At most
                // one hit fires per tick.
                _nextHitIndex++;
                List<IHero> activeHeroes = this._owner.Match.ActiveHeroes;
                for (int i = 0; i < activeHeroes.Count; i++)
                {
                    // A cosine of 0.9999 is an arc of about 0.8 degrees either side of the facing,
                    // so only heroes almost on the beam line reach the width test.
                    if (CanAttack(activeHeroes[i], 0.9999f))
                    {
                        if (IsIntersecting(activeHeroes[i]))
                        {
                            activeHeroes[i].PreHit(_owner, _index, _stats);
                            activeHeroes[i].OnHit(_owner, _index, _stats);
                        }
                    }
                }
            }
        }

        public void Exit()
        {

        }

        public void Destroy()
        {

        }

        /// <summary>
        /// Measures how far the other hero lies sideways from the owner's facing line. The offset
        /// minus its part along the facing leaves the perpendicular part, Y is zeroed so height is
        /// ignored, and that length must be under the collision radius plus 2. For radius 1 and a
        /// hero 2 units off the line, 4 &lt; 9, so it intersects.
        /// </summary>
        protected bool IsIntersecting(IHero other)
        {
            var direction = other.WorldPosition - _owner.WorldPosition;
            var projectedVector = direction.Project(_owner.Direction);
            float totalRadius = other.Stats.CollisionRadius + 2;
            var diff = projectedVector - direction;
            diff.Y = 0.0f;

            return diff.LengthSquare < totalRadius * totalRadius;
        }

        private bool CanAttack(IHero other, float cosArc)
        {
            // Range is compared squared to avoid a square root.
            float rangeSquare = _stats.Range * _stats.Range;
            var offset = other.WorldPosition - this._owner.WorldPosition;
            bool checkRange = offset.LengthSquare <= rangeSquare;

            // Team excludes the owner by UniqueId, while Ally matches only on PlayerIndex and so
            // can include the owner.
            bool checkTargetType = _stats.TargetType == BattleTargetFilter.Both 
                || other == _owner && _stats.TargetType == BattleTargetFilter.Self
                || other.PlayerIndex == _owner.PlayerIndex && _stats.TargetType == BattleTargetFilter.Ally
                || other.TeamIndex == _owner.TeamIndex && other.UniqueId != _owner.UniqueId && _stats.TargetType == BattleTargetFilter.Team
                || other.TeamIndex != _owner.TeamIndex && _stats.TargetType == BattleTargetFilter.Enemy;

            bool checkLaneType = other.Stats.NoLaneCheck || _stats.LaneFilterType == BattleTargetLaneFilter.Any 
                ||  (other.LaneIndex == _owner.LaneIndex && _stats.LaneFilterType == BattleTargetLaneFilter.Same)
                ||  (other.LaneIndex != _owner.LaneIndex && _stats.LaneFilterType == BattleTargetLaneFilter.Different);

            // Passes when the hero's invisibility is AttackAll, or when its flags lack at least
            // one bit of the skill's Type. For example, with Type 0b01 and invisibility 0b11, the
            // AND equals Type, so the hero is hidden from this skill.
            bool checkInvisibility = (other.CurrentInvisibility == BattleAttackType.AttackAll) || 
                                     ((other.CurrentInvisibility != BattleAttackType.AttackAll)
                                      && ((other.CurrentInvisibility & _stats.Type) != _stats.Type));

            // -1 disables the arc test. The dot product is compared against the cosine scaled by
            // both vector lengths, so only alignment counts.
            bool checkArc = cosArc == -1.0f || Vector3D.Dot(this._owner.Direction, offset) >= cosArc * (float)Math.Sqrt(offset.LengthSquare * this._owner.Direction.LengthSquare);

            // Dead heroes are rejected whatever the other checks give.
            return checkTargetType && checkLaneType && checkInvisibility && checkRange && checkArc && other.CurrentState != HeroStatus.Dead;
        }
    }
}
