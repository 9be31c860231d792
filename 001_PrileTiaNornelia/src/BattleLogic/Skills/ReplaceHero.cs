/*
 * Replaces heroes in range with a newly spawned hero at each hit time of a cycle. WantsExecute
 * searches for targets and, unless rotation is locked, turns the owner toward the first one found.
 * At each hit time Simulate searches again and flags every match for removal. For each match it
 * spawns SpawnId for the same player and lane at the same position, then delivers this skill as a
 * hit on the new hero. The cooldown is measured on the match clock from Enter.
 */
using System;
using System.Collections.Generic;
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Domain.HeroInfo;

namespace PrileTia.Nornelia.BattleLogic.Skills
{
    public class ReplaceHero : ISkill
    {
        private byte _index;
        private HeroSkillStats _stats;
        private IHero _owner;
        private Match _match;
        private readonly List<IHero> _targets = new List<IHero>();
        private float _rangeSquared;
        private float _cooldownStartTime;
        private float _currentCycleTime;
        private int _nextHitIndex;

        public void Setup(byte index, HeroSkillStats stats, IHero owner)
        {
            _index = index;
            _stats = stats;
            _owner = owner;
            _match = owner.Match;
            _rangeSquared = _stats.Range*_stats.Range;
            // Starting at Single.MinValue lets the first CanExecute pass before any Enter.
            _cooldownStartTime = Single.MinValue;
        }

        public bool CanExecute()
        {
            return _match.GetTimeSinceBattleStart() - _cooldownStartTime > _stats.Cooldown;
        }

        public bool WantsExecute()
        {
            FindTargets();
            // _targets is not sorted and keeps the order of ActiveHeroes, so the owner turns
            // toward the first match in that order.
            if (_targets.Count > 0 && !_stats.WontAffectOwnerRotation)
            {
                _owner.Direction = (_targets[0].WorldPosition - _owner.WorldPosition).Unit();
            }
            return _targets.Count > 0;
        }

        private void FindTargets()
        {
            _targets.Clear();
            for (var i = 0; i < _match.ActiveHeroes.Count; i++)
            {
                var item = _match.ActiveHeroes[i];
                // Target-type test. Ally and Team exclude the owner, and Enemy accepts any hero of
                // another team.
                var sameTeam = (_stats.TargetType == BattleTargetFilter.Any ||
                                item == _owner && _stats.TargetType == BattleTargetFilter.Self ||
                                item.PlayerIndex == _owner.PlayerIndex && item.UniqueId != _owner.UniqueId &&
                                _stats.TargetType == BattleTargetFilter.Ally ||
                                item.TeamIndex == _owner.TeamIndex && item.UniqueId != _owner.UniqueId &&
                                _stats.TargetType == BattleTargetFilter.Team ||
                                item.TeamIndex != _owner.TeamIndex && _stats.TargetType == BattleTargetFilter.Enemy);

                // Lane test. A hero passes if it has NoLaneCheck, if the lane filter accepts its
                // lane, or if its LaneIndex equals the map's LaneCount.
                var sameLane = ((item.Stats.NoLaneCheck) || (_stats.LaneFilterType == BattleTargetLaneFilter.Any ||
                                                             (item.LaneIndex == _owner.LaneIndex &&
                                                              _stats.LaneFilterType == BattleTargetLaneFilter.Same) ||
                                                             (item.LaneIndex != _owner.LaneIndex &&
                                                              _stats.LaneFilterType == BattleTargetLaneFilter.Different)) ||
                                item.LaneIndex == _owner.Match.Map.LaneCount);

                // Unblockable sees every hero. Default invisibility hides a hero only from
                // Artifact attacks. Any other hero is hidden when its flags include every flag of
                // the skill type.
                var invisible = (_stats.Type == BattleAttackType.Unblockable ||
                                 (item.CurrentInvisibility == BattleAttackType.Default &&
                                  _stats.Type != BattleAttackType.Artifact) ||
                                 (item.CurrentInvisibility != BattleAttackType.Default &&
                                  ((item.CurrentInvisibility & _stats.Type) != _stats.Type)));

                bool inRange = false;
                // A rectangular hero is compared as a box, along and across its facing less
                // CollisionRadius and HalfWidth. A round hero is compared on squared centre
                // distance less both squared radii.
                if (item.Stats.ShapeType == HeroShapeType.Rectangle)
                {
                    var deltaPos = _owner.WorldPosition - item.WorldPosition;
                    var lengthDelta = System.Math.Abs(deltaPos.ScalarProject(item.Direction)) -
                                      item.Stats.CollisionRadius;
                    var widthDir = Vector3D.CrossProduct(item.Direction, new Vector3D(0, 1, 0)).Unit();
                    var widthDelta = System.Math.Abs(deltaPos.ScalarProject(widthDir)) - item.Stats.HalfWidth;
                    inRange = lengthDelta <= _stats.Range && widthDelta < _stats.Range;
                }
                else
                {
                    var lengthSqr = (item.WorldPosition - _owner.WorldPosition).LengthSquare - _owner.Stats.CollisionRadius*_owner.Stats.CollisionRadius - item.Stats.CollisionRadius*item.Stats.CollisionRadius;
                    inRange = lengthSqr <= _rangeSquared;
                }

                // A CosArc of -1 turns off the arc test; otherwise the owner must face the hero
                // within the angle whose cosine is CosArc.
                bool arc = (_stats.CosArc == -1.0f || Vector3D.Dot(_owner.Direction, (item.WorldPosition - _owner.WorldPosition).Unit()) >= _stats.CosArc);

                if (sameTeam && sameLane && invisible && inRange && arc)
                    _targets.Add(item);
            }
        }

        public void Enter()
        {
            _cooldownStartTime = _match.GetTimeSinceBattleStart();
            _currentCycleTime = 0f;
            _nextHitIndex = 0;
        }

        public void Simulate(float deltaTime)
        {
            _currentCycleTime += deltaTime;

            // The cycle end is tested first, and the else means no replacement happens on the tick
            // the cycle ends, even if a hit time was also passed.
            if (_currentCycleTime >= _stats.CycleLength)
            {
                _owner.GotoNextState();
            }
            else if (_nextHitIndex < _stats.Hits.Count && _currentCycleTime > _stats.Hits[_nextHitIndex]*_stats.CycleLength)
            {
                // Targets are searched again at hit time so the list reflects the heroes present
                // now rather than those seen in WantsExecute. At most one hit time is handled per
                // tick.
                FindTargets();
                _nextHitIndex++;
                foreach (var item in _targets)
                {
                    // The old hero is only flagged for removal, and is passed to SpawnHeroById
                    // together with its player, lane and position. The new hero then receives this
                    // skill through OnHit, with the owner, index and stats.
                    item.WantsRemove = true;
                    item.IsDirty = true;
                    var newItem = _match.SpawnHeroById(item.PlayerIndex, _stats.SpawnId, item.LaneIndex, false, 0, item.WorldPosition, item, false, false);
                    newItem.OnHit(_owner, _index, _stats);
                }
            }
        }

        public void Exit()
        {
        }

        public void Destroy()
        {
            _owner = null;
            _stats = null;
            _match = null;
            _targets.Clear();
        }
    }
}
