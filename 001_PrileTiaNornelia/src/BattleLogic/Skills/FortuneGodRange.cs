/*
 * Single-target skill. It picks the qualifying hero furthest from the owner, turns the owner to
 * face it, and hits it through Apply at timed points in each cycle. WantsExecute does the choosing
 * and stores the result in _curTarget, which Simulate's cycle restart, Apply and Shoot all read.
 * Apply is virtual so a subclass can replace the direct hit. Shoot spawns a hero, or hands the
 * stored target to Match.SpawnById. Destroy clears the owner and stats, after which the other
 * methods would dereference null.
 */
using System.Collections.Generic;
using System;
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Domain.HeroInfo;

namespace PrileTia.Nornelia.BattleLogic.Skills
{
    public class FortuneGodRange : ISkill
    {
        private byte _index;
        private HeroSkillStats _stats;
        private IHero _owner;

        private float _rangeSquared;
        /// <summary>
        /// Best squared distance in the current WantsExecute scan. Starting at float.MinValue lets
        /// the first qualifying hero win.
        /// </summary>
        private float _longestRangeSq;

        private float _currentCycleTime;
        private IHero _curTarget;
        private int _nextHitIndex;
        private int _useCount;

        public void Setup(byte index, HeroSkillStats stats, IHero owner)
        {
            _index = index;
            _stats = stats;
            _owner = owner;
            _rangeSquared = stats.Range * stats.Range;
        }

        public bool CanExecute()
        {
            // Here a MaxUses of 0 means unlimited uses.
            return _stats.MaxUses == 0 || _stats.MaxUses > _useCount;
        }
        
        public bool WantsExecute()
        {
            var activeHeroes = _owner.Match.ActiveHeroes;
            // Each scan starts fresh, so a scan that finds nothing leaves _curTarget null.
            _longestRangeSq = float.MinValue;
            var foundTarget = false;
            _curTarget = null;
            for (var i = 0; i < activeHeroes.Count; i++)
            {
                var other = activeHeroes[i];
                // Self is the only filter that admits the owner; Ally and Team both exclude it by
                // UniqueId.
                var teamCheck = _stats.TargetType == BattleTargetFilter.All ||
                               (other == _owner && _stats.TargetType == BattleTargetFilter.Self ||
                               other.PlayerIndex == _owner.PlayerIndex && other.UniqueId != _owner.UniqueId && _stats.TargetType == BattleTargetFilter.Ally ||
                               other.TeamIndex == _owner.TeamIndex && other.UniqueId != _owner.UniqueId && _stats.TargetType == BattleTargetFilter.Team ||
                               other.TeamIndex != _owner.TeamIndex && _stats.TargetType == BattleTargetFilter.Enemy);

                var laneCheck = other.Stats.NoLaneCheck || _stats.LaneFilterType == BattleTargetLaneFilter.All ||
                           (other.LaneIndex == _owner.LaneIndex && _stats.LaneFilterType == BattleTargetLaneFilter.Same ||
                           other.LaneIndex != _owner.LaneIndex && _stats.LaneFilterType == BattleTargetLaneFilter.Different)  || other.LaneIndex == _owner.Match.Map.LaneCount;

                // An Unblockable skill sees every hero. Otherwise a hero is hidden only when its
                // invisibility covers every bit of the skill's type.
                var isVisible = _stats.Type == BattleAttackType.Unblockable || other.CurrentInvisibility == BattleAttackType.None || (other.CurrentInvisibility & _stats.Type) != _stats.Type;
                // A CosArc of -1 disables the cone test. Both vectors are normalised, so the dot
                // product is the cosine of the angle to the target.
                var coneCheck = _stats.CosArc == -1 || Vector3D.Dot(_owner.Direction.Unit(), (other.WorldPosition - _owner.WorldPosition).Unit()) >= _stats.CosArc;
                var inRange = false;
                float collSq = 0;
                if (other.Stats.ShapeType == HeroShapeType.Rectangle)
                {
                    var localEnemyPos = _owner.WorldPosition - other.WorldPosition;
                    var ahead = Math.Abs(localEnemyPos.ScalarProject(other.Direction)) - other.Stats.CollisionRadius;
                    var side = Vector3D.CrossProduct(other.Direction, new Vector3D(0, 1, 0)).Unit();
                    var lateral = Math.Abs(localEnemyPos.ScalarProject(side)) - other.Stats.HalfWidth;

                    // Rectangles are checked against the unsquared Range. The ranking key is the
                    // square of the smaller edge gap, so an ahead gap of 5 and a lateral gap of 2
                    // rank as 4.
                    inRange = ahead <= _stats.Range && lateral < _stats.Range;
                    collSq = Math.Min(ahead, lateral);
                    collSq *= collSq;
                }
                else
                {
                    collSq = (other.WorldPosition - _owner.WorldPosition).LengthSquare - _owner.Stats.CollisionRadius * _owner.Stats.CollisionRadius - other.Stats.CollisionRadius * other.Stats.CollisionRadius;
                    inRange = collSq <= _rangeSquared;
                }
                // The strict comparison keeps the earlier hero in ActiveHeroes order when two
                // distances tie.
                var longestDistCheck = collSq > _longestRangeSq;

                if (teamCheck && laneCheck && isVisible && inRange && coneCheck && longestDistCheck)
                {
                    foundTarget = true;
                    _curTarget = other;

                    _longestRangeSq = collSq;
                }

            }

            if (foundTarget)
            {
                // Direction is set to the raw offset, not a unit vector, and IsDirty flags the
                // change.
                _owner.Direction = _curTarget.WorldPosition - _owner.WorldPosition;
                _owner.IsDirty = true;
            }

            return foundTarget;
        }


        public List<IHero> FindTargets()
        {
            return null;
        }

        public void Enter()
        {
            _currentCycleTime = 0;
            _nextHitIndex = 0;
            _useCount++;
        }


        public void Simulate(float deltaTime)
        {
            _currentCycleTime += deltaTime;
            if (_currentCycleTime >= _stats.CycleLength)
            {
                if (CanExecute())
                {
                    // Called for its side effect: it replaces _curTarget, which then decides
                    // between restarting and leaving the state.
                    WantsExecute();
                    if (_curTarget != null)
                        Enter();
                    else _owner.GotoNextState();
                }
                else _owner.GotoNextState();
            }

            // Same schedule as a fraction of CycleLength, with at most one hit per tick.
            if (_nextHitIndex < _stats.Hits.Count && _currentCycleTime > _stats.Hits[_nextHitIndex] * _stats.CycleLength)
            {
                _nextHitIndex++;
                Apply();
            }
        }

        /// <summary>
        /// Hits whatever WantsExecute last chose; range and removal are not checked again at hit
        /// time.
        /// </summary>
        public virtual void Apply()
        {
            if (_curTarget != null)
            {
                _curTarget.PreHit(_owner, _index, _stats);
                _curTarget.OnHit(_owner, _index, _stats);
            }
        }

        public void Shoot(List<IHero> targets)
        {
            // The caller's list is cleared and reused, holding the current target if there is one.
            targets.Clear();
            if (_curTarget != null) targets.Add(_curTarget);
            switch (_stats.SpawnType)
            {
                case BattleSpawnType.Hero:
                    // A spawned hero appears at the owner's world position and is then moved to
                    // the owner's lane position. Other spawn types receive the target list
                    // instead.
                    var h = _owner.Match.SpawnHeroById(_owner.PlayerIndex, _stats.SpawnId, _owner.LaneIndex, false, 0, _owner.WorldPosition, _owner, false);
                    h.SetPosition(_owner.LanePosition);
                    break;
                default:
                    _owner.Match.SpawnById(_owner, _index, _stats.SpawnType, _stats.SpawnId, _owner.LaneIndex, targets);
                    break;
            }
        }

        public void Exit() { }

        public void Destroy()
        {
            _owner = null;
            _stats = null;
        }
    }
}
