/*
 * Area-damage skill. It waits until some hero on the owner's lane passes its target filter within
 * trigger range. Then, at timed points in each cycle, it hits every qualifying hero inside the
 * blast radius. Setup fixes both squared distances. CanExecute and WantsExecute gate each new
 * cycle, and Enter starts one. Simulate advances the clock, restarts the cycle or leaves the state
 * at each cycle end, and fires the scheduled hits. The trigger and the hits both use
 * IsValidTarget, each with its own squared range and lane filter.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Domain.HeroInfo;

namespace PrileTia.Nornelia.BattleLogic.Skills
{
    public class ExplodeOnTouch : ISkill
    {
        private byte _index;
        private HeroSkillStats _stats;
        private IHero _owner;

        /// <summary>
        /// Squared trigger range, read only by WantsExecute. _radiusSq is the squared blast radius
        /// used when hits land.
        /// </summary>
        private float _rangeSquared;
        private float _radiusSq;

        private float _currentCycleTime;
        private int _nextHitIndex;        
        private byte _useCount;

        private ExplodeOnTouchExtraInfo _extra;

        public void Setup(byte index, HeroSkillStats stats, IHero owner)
        {
            _index = index;
            _stats = stats;
            _owner = owner;

            // Squared once so checks can compare squared distances without a square root. A Range
            // of 3 gives 9.
            _rangeSquared = _stats.Range * _stats.Range;

            _radiusSq = _rangeSquared;
            if (stats.Extra != null)
            {
                // Extra is serialised and read back to turn it into ExplodeOnTouchExtraInfo.
                // Without Extra, the blast radius equals the trigger range.
                _extra = JsonConvert.DeserializeObject<ExplodeOnTouchExtraInfo>(JsonConvert.SerializeObject(stats.Extra));
                // RadiusSq already holds the squared radius; a value of 9 gives a radius of 3.
                _radiusSq = _extra.RadiusSq;
            }
        }


        public bool CanExecute()
        {
            // A MaxUses of 0 makes this false from the start, so Simulate can never restart a
            // cycle.
            return !_owner.WantsRemove && _useCount < _stats.MaxUses;
        }


        public bool WantsExecute()
        {
            var activeHeroes = _owner.Match.ActiveHeroes;
            for (var i = 0; i < activeHeroes.Count; i++)
            {
                // The trigger looks only at the owner's lane, whatever LaneFilterType says, and
                // stops at the first qualifying hero.
                if (IsValidTarget(activeHeroes[i],  _rangeSquared, BattleTargetLaneFilter.Same)) return true;
            }

            return false;
        }


        /// <summary>
        /// Range is a squared distance; the rectangle branch compares against its square root.
        /// </summary>
        private bool IsValidTarget(IHero other, float range, BattleTargetLaneFilter laneFilter)
        {
            var teamCheck = _stats.TargetType == BattleTargetFilter.All ||
                           (other == _owner && _stats.TargetType == BattleTargetFilter.Self ||
                           other.PlayerIndex == _owner.PlayerIndex && _stats.TargetType == BattleTargetFilter.Ally ||
                           other.TeamIndex == _owner.TeamIndex && other.UniqueId != _owner.UniqueId && _stats.TargetType == BattleTargetFilter.Team ||
                           other.TeamIndex != _owner.TeamIndex && _stats.TargetType == BattleTargetFilter.Enemy);

            // A hero with NoLaneCheck passes every lane filter. So does a hero whose LaneIndex
            // equals the map's LaneCount, one past the last zero-based lane index.
            var laneCheck = other.Stats.NoLaneCheck || laneFilter == BattleTargetLaneFilter.All ||
                           (other.LaneIndex == _owner.LaneIndex && laneFilter == BattleTargetLaneFilter.Same ||
                           other.LaneIndex != _owner.LaneIndex && laneFilter == BattleTargetLaneFilter.Different) || other.LaneIndex == _owner.Match.Map.LaneCount;

            // A non-artifact skill reaches a hero with no invisibility, or one whose invisibility
            // lacks some bit of the skill's type. An artifact skill reaches only heroes whose
            // invisibility is Unblockable.
            var artifactCheck = other.CurrentInvisibility == BattleAttackType.None && _stats.Type != BattleAttackType.Artifact ||
                                _stats.Type != BattleAttackType.Artifact && other.CurrentInvisibility != BattleAttackType.None && (other.CurrentInvisibility & _stats.Type) != _stats.Type
                                || _stats.Type == BattleAttackType.Artifact && other.CurrentInvisibility == BattleAttackType.Unblockable;

            var inRange = false;
            if (other.Stats.ShapeType == HeroShapeType.Rectangle)
            {
                // For rectangular heroes, the owner's offset is split into distance along the
                // target's facing, less its CollisionRadius, and sideways distance, less its
                // HalfWidth.
                var localEnemyPos = _owner.WorldPosition - other.WorldPosition;
                var ahead = Math.Abs(localEnemyPos.ScalarProject(other.Direction)) - other.Stats.CollisionRadius;
                var side = Vector3D.CrossProduct(other.Direction, new Vector3D(0, 1, 0)).Unit();
                var lateral = Math.Abs(localEnemyPos.ScalarProject(side)) - other.Stats.HalfWidth;

                inRange = ahead <= Math.Sqrt(range) && lateral < Math.Sqrt(range);
            }
            else
            {
                // For round heroes, both squared collision radii come off the squared centre
                // distance. Centres 5 apart with radii 1 and 2 give 25 - 1 - 4 = 20, inside a
                // squared range of 25.
                var collSq = (other.WorldPosition - _owner.WorldPosition).LengthSquare - _owner.Stats.CollisionRadius * _owner.Stats.CollisionRadius - other.Stats.CollisionRadius * other.Stats.CollisionRadius;
                inRange = collSq <= range;
            }

            return teamCheck && laneCheck && artifactCheck && inRange;
        }


        public List<IHero> FindTargets()
        {
            return null;
        }


        public void Enter()
        {
            _useCount++;
            _currentCycleTime = 0;
            _nextHitIndex = 0;
        }


        public void Simulate(float deltaTime)
        {
            _currentCycleTime += deltaTime;

            // At each cycle end the gates are checked again. Passing restarts the cycle through
            // Enter; failing hands control to the owner's state machine without resetting the
            // clock, so the hit check below still runs this tick.
            if (_currentCycleTime >= _stats.CycleLength)
            {
                if (CanExecute())
                {
                    if (WantsExecute())
                        Enter();
                    else _owner.GotoNextState();
                }
                else _owner.GotoNextState();
            }

            // Hits holds fractions of CycleLength. With Hits [0.25, 0.75] and CycleLength 2, hits
            // land once the clock passes 0.5 and 1.5. At most one hit fires per tick.
            if (_nextHitIndex < _stats.Hits.Count && _currentCycleTime > _stats.Hits[_nextHitIndex] * _stats.CycleLength)
            {
                _nextHitIndex++;

                var activeHeroes = _owner.Match.ActiveHeroes;
                for (var i = 0; i < activeHeroes.Count; i++)
                {
                    if (IsValidTarget(activeHeroes[i], _radiusSq, _stats.LaneFilterType))
                    {
                        activeHeroes[i].PreHit(_owner, _index, _stats);
                        activeHeroes[i].OnHit(_owner, _index, _stats);

                        // Effects marked ApplyToOwner go to the owner once per hero hit, so three
                        // targets apply them three times.
                        for (ushort j = 0; j < _stats.Effects.Count; j++)
                        {
                            var effect = _stats.Effects[j];
                            if (effect.ApplyToOwner) _owner.ApplySkillEffect(_owner, _index, j, effect);
                        }
                    }
                }
            }
        }

        public void Exit() { }
        public void Destroy() { }

    }
}
