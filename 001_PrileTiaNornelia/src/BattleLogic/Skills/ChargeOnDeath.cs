/*
 * Turns the owner's death into a one-time charge along its lane. Setup subscribes to the owner's
 * state and player-index events. A death before the charge has run sets _heroDied and makes the
 * owner Undetectable, which lets CanExecute pass, and Enter sets _hasExecuted so it passes only
 * once. Each Simulate tick advances the owner along its path and flags it for removal at the
 * path's end or after a player-index change. It also hits every hero FindTargets reports and
 * records each in _ignoreList, so each hero is struck at most once per charge.
 */
using System;
using System.Collections.Generic;
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Domain.HeroInfo;

namespace PrileTia.Nornelia.BattleLogic.Skills
{
    public class ChargeOnDeath : ISkill
    {
        /// <summary>
        /// Reused by every FindTargets call, so the returned list is overwritten by the next call.
        /// </summary>
        private readonly List<IHero> _targets = new List<IHero>();

        /// <summary>
        /// Heroes already struck during the charge; FindTargets skips them, and Simulate adds each
        /// hero it hits.
        /// </summary>
        private List<IHero> _ignoreList = new List<IHero>();

        private byte _index;
        private HeroSkillStats _stats;
        private IHero _owner;
        private float _rangeSquared;
        private bool _hasExecuted;
        private bool _heroDied;
        private float _currentCycleTime;
        /// <summary>
        /// Set by the player-index event; once the owner has died, it makes Simulate flag the owner
        /// for removal.
        /// </summary>
        private bool _isPlayerIndexChanged;

        public void Setup(byte index, HeroSkillStats stats, IHero owner)
        {
            _index = index;
            _stats = stats;
            _owner = owner;
            _rangeSquared = _stats.Range * _stats.Range;

            _owner.OnStateChange += _ownerOnOnStateChange;
            _owner.OnPlayerIndexChanged += _ownerOnPlayerIndexChange;
        }

        private void _ownerOnOnStateChange(HeroStatus heroStatus)
        {
            // A death after the charge has begun is ignored, because _hasExecuted is already true.
            if (heroStatus == HeroStatus.Dead && !_hasExecuted)
            {
                _heroDied = true;
                _owner.CurrentInvisibility = BattleAttackType.Undetectable;
            }
        }

        private void _ownerOnPlayerIndexChange()
        {
            _isPlayerIndexChanged = true;
        }

        public bool CanExecute()
        {
            return _heroDied && !_hasExecuted;
        }

        public bool WantsExecute()
        {
            // Always true, so CanExecute alone decides when the charge starts.
            return true;
        }

        public List<IHero> FindTargets()
        {
            _targets.Clear();

            for (int index = 0; index < _owner.Match.ActiveHeroes.Count; index++)
            {
                IHero t = _owner.Match.ActiveHeroes[index];

                bool checkTargetType = _stats.TargetType == BattleTargetFilter.Both
                                       || t == _owner && _stats.TargetType == BattleTargetFilter.Self
                                       || t != _owner && _stats.TargetType == BattleTargetFilter.AllExceptSelf
                                       || t.PlayerIndex == _owner.PlayerIndex && t.UniqueId != _owner.UniqueId
                                            && _stats.TargetType == BattleTargetFilter.Ally
                                       || t.TeamIndex == _owner.TeamIndex && t.UniqueId != _owner.UniqueId
                                            && _stats.TargetType == BattleTargetFilter.Team
                                       || t.TeamIndex != _owner.TeamIndex
                                            && _stats.TargetType == BattleTargetFilter.Enemy;

                // The lane test ignores LaneFilterType: only heroes in the owner's lane, or with
                // NoLaneCheck, pass.
                bool checkLaneType = t.Stats.NoLaneCheck || (t.LaneIndex == _owner.LaneIndex);

                bool checkInvisibility = (t.CurrentInvisibility == BattleAttackType.AttackAll)
                                         || (t.CurrentInvisibility != BattleAttackType.AttackAll
                                             && ((t.CurrentInvisibility & _stats.Type) != _stats.Type));

                bool checkRange = false;
                // A rectangular hero is tested per axis. The offset is split along the hero's
                // facing and along the horizontal perpendicular, found by crossing the facing with
                // up. Each part is reduced by the half-extent on that axis (CollisionRadius
                // lengthwise, HalfWidth sideways), and both must be within Range.
                if (t.Stats.ShapeType == HeroShapeType.Rectangle)
                {
                    var heroVector = _owner.WorldPosition - t.WorldPosition;
                    //distance to east-west vector (rotated hero unit vector by 90 deg)
                    var eastWestDistance = Math.Abs(heroVector.ScalarProject(t.Direction)) - t.Stats.CollisionRadius;
                    var northSouthUnit = Vector3D.CrossProduct(t.Direction, new Vector3D(0,1,0)).Unit();
                    //distance to north-south line
                    var northSouthDistance = Math.Abs(heroVector.ScalarProject(northSouthUnit)) - t.Stats.HalfWidth;
                    checkRange = eastWestDistance <= _stats.Range && northSouthDistance < _stats.Range;
                }
                else
                {
                    // Works entirely on squares: distance squared minus both radii squared,
                    // compared with Range squared. With distance 5, radii 1 and 1, and Range 3, 25
                    // - 1 - 1 = 23 > 9, so the hero is out of range.
                    float distanceToSurface = (t.WorldPosition - _owner.WorldPosition).LengthSquare - _owner.Stats.CollisionRadius * _owner.Stats.CollisionRadius - t.Stats.CollisionRadius * t.Stats.CollisionRadius;
                    checkRange = distanceToSurface <= _rangeSquared;
                }

                if (checkRange && checkTargetType && checkLaneType
                    && checkInvisibility
                    && !_ignoreList.Contains(t))
                    _targets.Add(t);

            }

            return _targets;
        }

        public void Enter()
        {
            _hasExecuted = true;
        }

        public void Simulate(float deltaTime)
        {
            // World speed is divided by path length to step LanePosition as a fraction of the
            // path. ChargeSpeed 10, multiplier 1, path length 100 and deltaTime 0.5 move it by
            // 0.05.
            _owner.SetPosition(_owner.LanePosition + _stats.ChargeSpeed * _owner.SpeedMultiplier / _owner.CurrentPath.Length * deltaTime);
            _currentCycleTime += deltaTime;

            // Removal is only requested here, so the rest of the tick still runs and can hit
            // targets.
            if (_owner.LanePosition >= 0.99999f || (_isPlayerIndexChanged && _heroDied))
            {
                _owner.WantsRemove = true;
            }

            // Targets are gathered after the move, so hits use the position reached in this tick.
            FindTargets();
            foreach (IHero target in _targets)
            {
                if (!_ignoreList.Contains(target))
                {
                    target.PreHit(_owner, _index, _stats);
                    target.OnHit(_owner, _index, _stats);
                    _ignoreList.Add(target);
                }
            }
        }

        public void Exit()
        {

        }

        public void Destroy()
        {
            // After Destroy, _owner and _stats are null, so calling other methods on this skill
            // throws NullReferenceException.
            _owner.OnPlayerIndexChanged -= _ownerOnPlayerIndexChange;
            _stats = null;
            _owner = null;
        }
    }
}
