/*
 * Runs a hunt that toggles the owner's IsInWolfForm flag. WantsExecute picks the best target and
 * switches to wolf form, Enter arms the transform delay and warns a new target of the first hit,
 * and Simulate waits out that delay before repeating attack cycles that hit at the fractions in
 * Hits. It subscribes to no events; instead it rechecks the target before and after every hit.
 * TransformToHuman ends the hunt by clearing wolf form, restoring the cooldown and starting the
 * reverse delay, after which the owner moves to its next state.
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
    public class Werewolf2Skill2 : ISkill
    {
        private HeroSkillStats _stats;
        /// <summary>
        /// Setup casts the owner to Werewolf2, so any other hero type throws there.
        /// </summary>
        private Werewolf2 _owner;
        private Match _match;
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
            _owner = (Werewolf2)owner;
            _match = owner.Match;
            _rangeSquared = _stats.Range * _stats.Range;
            _cooldownStartTime = float.MinValue;

            _sorter.Owner = owner;
            _sorter.Cond = BattleSortCondition.PriorityDistance;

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
            // While the owner is in wolf form, the cooldown is ignored, so a hunt can resume at
            // once. In human form, the cooldown since the end of the reverse transform applies.
            return _owner.CurrentState != HeroStatus.Dead && _owner.Health > 0 && (_owner.IsInWolfForm || _match.GetTimeSinceBattleStart() - _cooldownStartTime > _coolDown);
        }

        public virtual bool WantsExecute()
        {
            var target = FindTarget();

            if (target != null)
            {
                _currentTarget = target;
                // Wolf form is set as soon as a target is found, before Enter runs.
                _owner.IsInWolfForm = true;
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
            validTargets.Sort(_sorter);
            return validTargets.Count > 0 ? validTargets[0] : null;
        }

        private bool IsValidTarget(IHero other)
        {
            // A hero whose CurrentImmunity equals Undetectable is never a valid target, whatever
            // the other filters say.
            var isForceTarget = other.CurrentImmunity == BattleAttackType.Undetectable;
            var isCorrectTargetType = _stats.TargetType == BattleTargetFilter.SelfTeam || other == _owner && _stats.TargetType == BattleTargetFilter.Self || other.PlayerIndex == _owner.PlayerIndex && other.UniqueId != _owner.UniqueId && _stats.TargetType == BattleTargetFilter.Ally || other.TeamIndex == _owner.TeamIndex && other.UniqueId != _owner.UniqueId && _stats.TargetType == BattleTargetFilter.Team || other.TeamIndex != _owner.TeamIndex && _stats.TargetType == BattleTargetFilter.Enemy;
            // Beyond the usual filters, a hero whose LaneIndex equals the map's LaneCount passes
            // the lane test under any filter.
            var isCorrectLane = other.Stats.NoLaneCheck || _stats.LaneFilterType == BattleTargetLaneFilter.All || other.LaneIndex == _owner.LaneIndex && _stats.LaneFilterType == BattleTargetLaneFilter.Same || other.LaneIndex != _owner.LaneIndex && _stats.LaneFilterType == BattleTargetLaneFilter.Different || other.LaneIndex == _owner.Match.Map.LaneCount;
            var isCorrectInvisibilityType = other.CurrentInvisibility == 0 && _stats.Type != BattleAttackType.Artifact || other.CurrentInvisibility != 0 && (other.CurrentInvisibility & _stats.Type) != _stats.Type;
            if (!(!isForceTarget && isCorrectTargetType && isCorrectLane && isCorrectInvisibilityType) || other.WantsRemove)
                return false;

            // A CosArc of -1 skips the facing test. Otherwise the direction to the target must lie
            // within the arc around the owner's facing.
            var isInArc = _stats.CosArc == -1 || Vector3D.Dot(_owner.Direction, (other.WorldPosition - _owner.WorldPosition).Unit()) >= _stats.CosArc;
            var isInRange = false;
            if (other.Stats.ShapeType == HeroShapeType.Rectangle)
            {
                var ownerPos = _owner.WorldPosition;
                var rectCenter = other.WorldPosition;
                var rectVector = ownerPos - rectCenter;
                var rectDirection = other.Direction;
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
                // The squared radii of both heroes are taken off the squared centre distance
                // before it is compared with the squared Range.
                var distanceSquared = distanceVector.LengthSquare - (_owner.Stats.CollisionRadius * _owner.Stats.CollisionRadius) - (other.Stats.CollisionRadius * other.Stats.CollisionRadius);
                isInRange = distanceSquared <= _rangeSquared;
            }

            return isInArc && isInRange;
        }
    
        public void Enter()
        {
            // _extra is used without a null check, so Enter needs Extra data in the stats.
            _currentTransformDelay = _extra.TranformDelay;
            _currentCycleTime = 0;
            _nextHitIndex = 0;
            // TransformToHuman puts the stats cooldown back when the hunt ends.
            _coolDown = 0;
            var firstHitTime = _stats.CycleLength;
            _cycleLength = _stats.CycleLength / _owner.AttackSpeedMuliplier;
            if (_stats.Hits.Count > 0) firstHitTime *= _stats.Hits[0];
            firstHitTime += _currentTransformDelay;
            // _newTarget is never cleared in this class, so re-entering against the last warned
            // hero sends no second PreHit.
            if (_currentTarget != null && !_currentTarget.Equals(_newTarget))
            {
                _currentTarget.PreHit(_owner, _index, _stats, firstHitTime);
                _newTarget = _currentTarget;
            }
        }

        public void Simulate(float deltaTime)
        {
            // The tick that uses up the delay still returns, and any overshoot is not carried into
            // the cycle.
            if (_currentTransformDelay > 0)
            {
                _currentTransformDelay -= deltaTime;
                return;
            } 
            
            if (_currentReverseTransformDelay > 0)
            {
                _currentReverseTransformDelay -= deltaTime;
                if (_currentReverseTransformDelay <= 0)
                {
                    // The cooldown clock starts only once the turn back to human form is complete.
                    _cooldownStartTime = _owner.Match.GetTimeSinceBattleStart();
                    _owner.GotoNextState();
                }
                return;
            }
            _currentCycleTime += deltaTime;
            
            if (_currentCycleTime >= _cycleLength)
            {
                // At each cycle end, a lost target is replaced by the best remaining one; if there
                // is none, the hunt ends.
                if (_currentTarget == null || !IsValidTarget(_currentTarget))
                {
                    var newTarget = FindTarget();
                    if (newTarget == null)
                    {
                        TransformToHuman();
                        return;
                    }
                    _currentTarget = newTarget;
                }
                _nextHitIndex = 0;
                _currentCycleTime = 0;
            }
            
            if (_currentTarget != null && _nextHitIndex < _stats.Hits.Count && _currentCycleTime > _stats.Hits[_nextHitIndex] * _cycleLength)
            {
                // The target is checked again before every hit, since it may have left range,
                // become hidden or been flagged for removal mid-cycle.
                if (!IsValidTarget(_currentTarget))
                {
                    TransformToHuman();
                    return;
                }
                _nextHitIndex++;
                // The hit hero is kept here because TransformToHuman below clears _currentTarget,
                // yet mana steal still needs that hero's player.
                var target = _currentTarget;
                _currentTarget.OnHit(_owner, _index, _stats);
                // A killing blow ends the hunt at once, but the steal effects for that hit still
                // apply.
                if (_currentTarget.Health <= 0)
                    TransformToHuman();
            
                if (_lifeSteal)
                {
                    // Heals by the absolute Damage, capped at the owner's Stats.Health. For
                    // example, 80 health with Damage 30 and a cap of 100 gives 100.
                    _owner.Health = Utilities.Clamp(_owner.Health + Math.Abs(_stats.Damage), 0, _owner.Stats.Health);
                }
            
                if (_manaSteal)
                {
                    var player = _owner.Match.Players[_owner.PlayerIndex];
                    // The player's mana is clamped between its current value and InitialMana. The
                    // hit hero's player loses ManaStealAmount, floored at zero.
                    player.CurrentMana = Utilities.Clamp(player.CurrentMana + _manaStealAmount, player.CurrentMana, player.InitialMana);

                    var enemy = _owner.Match.Players[target.PlayerIndex];
                    enemy.CurrentMana = Utilities.Clamp(enemy.CurrentMana - _extra.ManaStealAmount, 0, enemy.InitialMana);
                }
            }
        }
        
        private void TransformToHuman()
        {
            // This is the shared end of the hunt. The reverse delay set here makes Simulate finish
            // the turn back and then move the owner on.
            _owner.IsInWolfForm = false;
            _coolDown = _stats.Cooldown;
            _currentReverseTransformDelay = _extra.ReverseTranformDelay;
            _currentTarget = null;
        }
    
        public void Exit()
        {
        }

        public void Destroy()
        {
            // No events are subscribed, so only references need clearing.
            _owner = null;
            _stats = null;
            _match = null;
        }
    }
}
