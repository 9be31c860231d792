/*
 * Picks the farthest valid hero within range and facing arc, turns the owner toward it, and at
 * each hit time spawns an object aimed at that hero. WantsExecute does the scan and leaves the
 * pick in _curTarget, which Simulate reuses. Enter restarts the cycle and the cooldown clock. At
 * each cycle end Simulate re-checks the cooldown and scans again, either starting a new cycle or
 * passing control to the owner's next state.
 */
using System;
using System.Collections.Generic;
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Domain.HeroInfo;
using PrileTia.Nornelia.Util;

namespace PrileTia.Nornelia.BattleLogic.Skills {
    public class Hook : ISkill {
        private byte _index;
        private HeroSkillStats _stats;
        private IHero _owner;
        private float _rangeSquared;
        private float _longestRangeSq;
        private float _currentCycleTime;
        private IHero _curTarget;
        private int _nextHitIndex;
        private int _useCount;
        private float _cooldownStartTime;

        public void Setup(byte index, HeroSkillStats stats, IHero owner) {
            _index = index;
            _stats = stats;
            _owner = owner;
            _rangeSquared = stats.Range * stats.Range;
            _cooldownStartTime = float.MinValue;
        }

        public bool CanExecute() {
            return _owner.CurrentState != HeroStatus.Dead && _owner.Health > 0 && _owner.Match.GetTimeSinceBattleStart() - _cooldownStartTime > _stats.Cooldown;
        }

        public bool WantsExecute() {
            List<IHero> activeHeroes = _owner.Match.ActiveHeroes;
            // Reset before the scan so any candidate beats it; clearing _curTarget means a failed
            // scan leaves no old target.
            _longestRangeSq = float.MinValue;
            bool foundTarget = false;
            _curTarget = null;
            for (int index = 0; index < activeHeroes.Count; ++index) {
                IHero other = activeHeroes[index];
                bool isValidTargetType = _stats.TargetType == BattleTargetFilter.All || (other == _owner && _stats.TargetType == BattleTargetFilter.Self) || (other.PlayerIndex == _owner.PlayerIndex && other.UniqueId != _owner.UniqueId && _stats.TargetType == BattleTargetFilter.Ally) || (other.TeamIndex == _owner.TeamIndex && other.UniqueId != _owner.UniqueId && _stats.TargetType == BattleTargetFilter.Team) || (other.TeamIndex != _owner.TeamIndex && _stats.TargetType == BattleTargetFilter.Enemy);
                // Besides the usual filter, a hero whose LaneIndex equals the map's LaneCount
                // always passes the lane test.
                bool isValidLane = (other.Stats.NoLaneCheck || _stats.LaneFilterType == BattleTargetLaneFilter.All || (other.LaneIndex == _owner.LaneIndex && _stats.LaneFilterType == BattleTargetLaneFilter.Same) || (other.LaneIndex != _owner.LaneIndex && _stats.LaneFilterType == BattleTargetLaneFilter.Different)) || other.LaneIndex == _owner.Match.Map.LaneCount;
                // Unblockable skills ignore invisibility; other skills see an invisible hero only
                // when its flags do not cover all of the skill's Type bits.
                bool isValidInvisibility = _stats.Type == BattleAttackType.Unblockable || other.CurrentInvisibility == BattleAttackType.None || (other.CurrentInvisibility & _stats.Type) != _stats.Type;
                bool isImmune = other.CurrentImmunity != BattleAttackType.None && (other.CurrentImmunity & _stats.Type) == _stats.Type;
                // A CosArc of -1 turns off the facing test; otherwise the cosine between the
                // owner's facing and the direction to the hero must reach CosArc.
                bool inMyArc = _stats.CosArc == -1.0 || Vector3D.Dot(_owner.Direction.Unit(), (other.WorldPosition - _owner.WorldPosition).Unit()) >= (double)_stats.CosArc;
                bool inRange = false;
                float rangeSq;
                if (other.Stats.ShapeType == HeroShapeType.Rectangle) {
                    Vector3D localEnemyPos = _owner.WorldPosition - other.WorldPosition;
                    float ahead = Math.Abs((float)localEnemyPos.ScalarProject(other.Direction)) - other.Stats.CollisionRadius;
                    float lateral = Math.Abs((float)localEnemyPos.ScalarProject(Vector3D.CrossProduct(other.Direction, new Vector3D(0.0f, 1f, 0.0f)).Unit())) - other.Stats.HalfWidth;
                    inRange = (double)ahead <= _stats.Range && (double)lateral < _stats.Range;
                    // For rectangles the ranking value is the smaller of the two edge gaps,
                    // squared, so a negative gap also ranks as positive.
                    rangeSq = Math.Min(ahead, lateral);
                    rangeSq *= rangeSq;
                } else {
                    // Radii are subtracted as squares: centres 5 apart with radii 1 and 1 give 23,
                    // which passes a Range of 5.
                    rangeSq = (other.WorldPosition - _owner.WorldPosition).LengthSquare - _owner.Stats.CollisionRadius * _owner.Stats.CollisionRadius - other.Stats.CollisionRadius * other.Stats.CollisionRadius;
                    inRange = (double)rangeSq <= _rangeSquared;
                }
                bool isFarther = (double)rangeSq > _longestRangeSq;
                // Strict greater-than keeps the earlier of two equally far heroes in list order.
                if (isValidTargetType && isValidLane && isValidInvisibility && !isImmune && (inRange && inMyArc) && isFarther) {
                    foundTarget = true;
                    _curTarget = other;
                    _longestRangeSq = rangeSq;
                }
            }
            if (foundTarget) {
                _owner.Direction = _curTarget.WorldPosition - _owner.WorldPosition;
                _owner.IsDirty = true;
            }
            return foundTarget;
        }

        public List<IHero> FindTargets() {
            return null;
        }

        public void Enter() {
            _currentCycleTime = 0.0f;
            _nextHitIndex = 0;
            _cooldownStartTime = _owner.Match.GetTimeSinceBattleStart();
        }

        public void Simulate(float deltaTime) {
            _currentCycleTime += deltaTime;
            // Enter resets the cooldown clock, so this re-check passes only when Cooldown is
            // shorter than the cycle; a found target restarts the cycle, otherwise the owner moves
            // on.
            if (_currentCycleTime >= _stats.CycleLength) {
                if (CanExecute()) {
                    WantsExecute();
                    if (_curTarget != null)
                        Enter();
                    else
                        _owner.GotoNextState();
                } else
                    _owner.GotoNextState();
            }
            // Hits are fractions of CycleLength: with CycleLength 2 and Hits[0] 0.5 the spawn
            // comes once cycle time exceeds 1.0.
            if (_nextHitIndex >= _stats.Hits.Count || (double)_currentCycleTime <= _stats.Hits[_nextHitIndex] * _stats.CycleLength)
                return;
            ++_nextHitIndex;
            // The hit index advances even without a target, so that hit is skipped rather than
            // retried.
            if (_curTarget == null)
                return;
            // Spawns the configured object from the owner in the owner's lane, with the target as
            // its only target.
            _owner.Match.SpawnById(_owner, _index, _stats.SpawnType, _stats.SpawnId, _owner.LaneIndex, new List<IHero> {
                _curTarget
            }, new Vector3D());
        }

        public void Exit() {
        }

        public void Destroy() {
            _owner = null;
            _stats = null;
        }
    }
}
