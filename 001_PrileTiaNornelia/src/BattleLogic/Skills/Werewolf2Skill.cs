/*
 * Drives a hunt with a transform phase. WantsExecute picks the best target, Enter arms a transform
 * delay and warns the target of the first hit, and Simulate waits out that delay before repeating
 * attack cycles that hit at the fractions in Hits, optionally stealing health and mana. When no
 * valid target remains or the tracked target dies, the cooldown is restored and a reverse
 * transform delay runs; after it, the owner is handed to its next state. The target is followed
 * through its OnStateChange event, and _newTarget records which target has already been warned and
 * subscribed.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Domain.HeroInfo;
using PrileTia.Nornelia.Util;

namespace PrileTia.Nornelia.BattleLogic.Skills
{
    public class Werewolf2Skill : ISkill
    {
        private HeroSkillStats _stats;
        private IHero _owner;
        private Match _match;
        /// <summary>
        /// Squared once so the circular range test can compare squared distances.
        /// </summary>
        private float _rangeSquared;
        private float _cooldownStartTime;
        private float _currentCycleTime;
        private byte _index;
        private readonly HeroSort _sorter = new HeroSort();
        private IHero _currentTarget;
        private IHero _newTarget;
        private int _nextHitIndex;
        private float _cycleLength;
        private  WerewolfSkillExtraInfo _extra;
        private bool _lifeSteal;
        private float _coolDown;
        private bool _manaSteal;
        private int _manaStealAmount;
        private float _currentTransformDelay;
        private float _currentReverseTransformDelay;

        public void Setup(byte index, HeroSkillStats stats, IHero owner)
        {
            _index = index;
            _stats = stats;
            _owner = owner;
            _match = owner.Match;
            _rangeSquared = _stats.Range * _stats.Range;
            _cooldownStartTime = float.MinValue;

            _sorter.Owner = owner;
            _sorter.Cond = BattleSortCondition.PriorityDistance;

            // Higher attack speed shortens the cycle: CycleLength 1.2 with a multiplier of 1.5
            // gives 0.8. Enter recomputes this on every use.
            _cycleLength = stats.CycleLength / owner.AttackSpeedMuliplier;
            _coolDown = _stats.Cooldown;

            if (stats.Extra != null)
            {
                _extra = JsonConvert.DeserializeObject<WerewolfSkillExtraInfo>(JsonConvert.SerializeObject(stats.Extra));
                _lifeSteal = _extra.LifeSteal;
                _manaSteal = _extra.ManaSteal;
                _manaStealAmount = _extra.ManaStealAmount;
            }
        }

        public bool CanExecute()
        {
            // _coolDown is zero while the hunt runs and goes back to the stats value when it ends.
            // _cooldownStartTime is stamped only when the reverse transform finishes.
            return _match.GetTimeSinceBattleStart() - _cooldownStartTime > _coolDown && _owner.CurrentState != HeroStatus.Dead && _owner.Health > 0;
        }

        public virtual bool WantsExecute()
        {
            var target = FindTarget();

            if (target != null)
            {
                // Switching targets drops the old subscription and clears _newTarget, so Enter
                // will warn and subscribe to the new target.
                if (_currentTarget != null && !_currentTarget.Equals(target))
                {
                    _currentTarget.OnStateChange -= OnTargetChangeState;
                    _newTarget = null;
                }
                _currentTarget = target;
                return true;
            }

            return false;
        }
    
        private IHero FindTarget()
        {
            var validTargets = new List<IHero>();
            foreach (var other in _match.ActiveHeroes)
            {
                if (IsValidTarget(other))
                {
                    validTargets.Add(other);
                }
            }
            // HeroSort with PriorityDistance orders the candidates, and the first entry is taken.
            validTargets.Sort(_sorter);
            return validTargets.Count > 0 ? validTargets[0] : null;
        }

        private bool IsValidTarget(IHero other)
        {
            // SelfTeam accepts every hero. Self accepts only the owner, Ally other heroes of the
            // same player, Team other heroes of the same team, and Enemy heroes of another team.
            var isCorrectTargetType = _stats.TargetType == BattleTargetFilter.SelfTeam || other == _owner && _stats.TargetType == BattleTargetFilter.Self || other.PlayerIndex == _owner.PlayerIndex && other.UniqueId != _owner.UniqueId && _stats.TargetType == BattleTargetFilter.Ally || other.TeamIndex == _owner.TeamIndex && other.UniqueId != _owner.UniqueId && _stats.TargetType == BattleTargetFilter.Team || other.TeamIndex != _owner.TeamIndex && _stats.TargetType == BattleTargetFilter.Enemy;
            var isCorrectLane = other.Stats.NoLaneCheck || _stats.LaneFilterType == BattleTargetLaneFilter.All || other.LaneIndex == _owner.LaneIndex && _stats.LaneFilterType == BattleTargetLaneFilter.Same || other.LaneIndex != _owner.LaneIndex && _stats.LaneFilterType == BattleTargetLaneFilter.Different;
            // A visible hero is valid unless the attack type is Artifact. An invisible hero is
            // valid only when its invisibility bits do not cover every bit of the attack type.
            var isCorrectInvisibilityType = other.CurrentInvisibility == 0 && _stats.Type != BattleAttackType.Artifact || other.CurrentInvisibility != 0 && (other.CurrentInvisibility & _stats.Type) != _stats.Type;
            if (!(isCorrectTargetType && isCorrectLane && isCorrectInvisibilityType) || other.WantsRemove)
                return false;

            // A CosArc of -1 skips the facing test. Otherwise the unit vector toward the target
            // must lie within the arc, around the owner's facing, whose cosine is CosArc.
            var isInArc = _stats.CosArc == -1 || Vector3D.Dot(_owner.Direction, (other.WorldPosition - _owner.WorldPosition).Unit()) >= _stats.CosArc;
            var isInRange = false;
            if (other.Stats.ShapeType == HeroShapeType.Rectangle)
            {
                var ownerPos = _owner.WorldPosition;
                var rectCenter = other.WorldPosition;
                var rectVector = ownerPos - rectCenter;
                var rectDirection = other.Direction;
                // For rectangular heroes, the owner's offset is measured along the rectangle's
                // facing axis and along the horizontal axis across it. CollisionRadius and
                // HalfWidth are taken off those lengths, and each remainder is compared with
                // Range.
                var rectVectorLength = Math.Abs(rectVector.ScalarProject(rectDirection));
                var rectLength = rectVectorLength - other.Stats.CollisionRadius;
                var rectWidthDirection = Vector3D.CrossProduct(other.Direction, new Vector3D(0f, 1f, 0f)).Unit();
                var rectWidthVectorLength = Math.Abs(rectVector.ScalarProject(rectWidthDirection));
                var rectWidth = rectWidthVectorLength - other.Stats.HalfWidth;
                isInRange = rectLength <= _stats.Range && rectWidth < _stats.Range;
            }
            else
            {
                var distanceVector = other.WorldPosition - _owner.WorldPosition;
                // Both squared radii are taken off the squared centre distance. A distance of 5
                // with radii 1 and 1 gives 25 - 1 - 1 = 23, which is outside a Range of 4 (16).
                var distanceSquared = distanceVector.LengthSquare - (_owner.Stats.CollisionRadius * _owner.Stats.CollisionRadius) - (other.Stats.CollisionRadius * other.Stats.CollisionRadius);
                isInRange = distanceSquared <= _rangeSquared;
            }

            return isInArc && isInRange;
        }
    
        public void Enter()
        {
            // _extra is read without a null check, so this skill needs Extra data in its stats.
            _currentTransformDelay = _extra.TranformDelay;
            _currentCycleTime = 0;
            _nextHitIndex = 0;
            // With a zero cooldown, CanExecute passes whenever the owner is alive until the hunt
            // ends and restores the value.
            _coolDown = 0;
            var firstHitTime = _stats.CycleLength;
            _cycleLength = _stats.CycleLength / _owner.AttackSpeedMuliplier;
            if (_stats.Hits.Count > 0) firstHitTime *= _stats.Hits[0];
            // The warning time uses the unscaled cycle. CycleLength 1.2, Hits[0] 0.5 and a
            // transform delay of 0.3 give 0.9.
            firstHitTime += _currentTransformDelay;
            if (_currentTarget != null && !_currentTarget.Equals(_newTarget))
            {
                _currentTarget.PreHit(_owner, _index, _stats, firstHitTime);
                // Subscribes once per new target; the handler is removed on death, when Simulate
                // changes the target, and in Destroy.
                _currentTarget.OnStateChange += OnTargetChangeState;
                _newTarget = _currentTarget;
            }
        }

        public void Simulate(float deltaTime)
        {
            // The tick that brings the delay to zero or below still returns. The first cycle
            // starts on the next tick, and the overshoot is dropped.
            if (_currentTransformDelay > 0)
            {
                _currentTransformDelay -= deltaTime;
                return;
            } 
            
            // The reverse delay is set when the hunt ends. Only after it runs out is the cooldown
            // clock stamped and the owner sent on.
            if (_currentReverseTransformDelay > 0)
            {
                _currentReverseTransformDelay -= deltaTime;
                if (_currentReverseTransformDelay <= 0)
                {
                    _cooldownStartTime = _owner.Match.GetTimeSinceBattleStart();
                    _owner.GotoNextState();
                }
                return;
            }
            _currentCycleTime += deltaTime;
            
            if (_currentCycleTime >= _cycleLength)
            {
                // The target is rechecked only at the end of a cycle, not before each hit.
                if (_currentTarget == null || !IsValidTarget(_currentTarget))
                {
                    var newTarget = FindTarget();
                    if (newTarget == null)
                    {
                        // No target is left, so the stats cooldown is restored and the turn back
                        // begins.
                        _coolDown = _stats.Cooldown;
                        _currentReverseTransformDelay = _extra.ReverseTranformDelay;
                        return;
                    }

                    if (_currentTarget != null)
                    {
                        _currentTarget.OnStateChange -= OnTargetChangeState;
                    }
                    _currentTarget = newTarget;
                    _currentTarget.OnStateChange += OnTargetChangeState;
                    _newTarget = newTarget;
                }
                _nextHitIndex = 0;
                _currentCycleTime = 0;
            }
            
            // Hit fractions use the scaled cycle. With _cycleLength 0.8 and Hits [0.25, 0.75],
            // hits fall after 0.2 s and 0.6 s.
            if (_currentTarget != null && _nextHitIndex < _stats.Hits.Count && _currentCycleTime > _stats.Hits[_nextHitIndex] * _cycleLength)
            {
                _nextHitIndex++;
                _currentTarget.OnHit(_owner, _index, _stats);

                if (_lifeSteal)
                {
                    // Healing equals the absolute value of the skill's Damage, capped at the
                    // owner's Stats.Health.
                    _owner.Health = Utilities.Clamp(_owner.Health + Math.Abs(_stats.Damage), 0, _owner.Stats.Health);
                }
            
                if (_manaSteal)
                {
                    var player = _owner.Match.Players[_owner.PlayerIndex];
                    // The player's mana is clamped between its current value and InitialMana. The
                    // hit hero's player loses ManaStealAmount, floored at zero.
                    player.CurrentMana = Utilities.Clamp(player.CurrentMana + _manaStealAmount, player.CurrentMana, player.InitialMana);

                    var enemy = _owner.Match.Players[_currentTarget.PlayerIndex];
                    enemy.CurrentMana = Utilities.Clamp(enemy.CurrentMana - _extra.ManaStealAmount, 0, enemy.InitialMana);
                }
            }
        }
        
        private void OnTargetChangeState(HeroStatus heroStatus)
        {
            // A hero this skill hunted before (WantsExecute moves on without unsubscribing) can
            // die after the skill has no target, or has been destroyed.
            if (heroStatus == HeroStatus.Dead && _currentTarget != null)
            {
                // Same ending as running out of targets in Simulate, plus dropping the dead hero
                // so the next cycle end searches again.
                _coolDown = _stats.Cooldown;
                _currentReverseTransformDelay = _extra.ReverseTranformDelay;
                _currentTarget.OnStateChange -= OnTargetChangeState;
                _currentTarget = null;
            }
        }
    
        public void Exit()
        {
        }

        public void Destroy()
        {
            if (_currentTarget != null)
            {
                // Unsubscribing before the references are cleared keeps the last target's state
                // events from reaching a destroyed skill.
                _currentTarget.OnStateChange -= OnTargetChangeState;
            }
            _currentTarget = null;
            _owner = null;
            _stats = null;
            _match = null;
        }
    }
}
