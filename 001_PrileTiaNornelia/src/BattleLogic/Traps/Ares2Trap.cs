/*
 * Runs a trap that stays attached to its owner hero and applies the owner's skill to heroes within
 * collision range. Init records the owner, skill stats and lane path, and sets a starting
 * position. Each Simulate step then moves the trap to the owner. Once Info.Delay has passed,
 * DetectHeroInsideTrap hits newly qualifying heroes and DetectHeroOutSideTrap strips the skill's
 * effects from heroes that left. _ignoreList is the shared state: a hero in it has been hit and
 * keeps the effects until it leaves or the owner dies, which is the only point where the trap asks
 * to be removed.
 */
using System.Linq;
using System.Collections.Generic;
using PrileTia.Nornelia.Util;
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Battle;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Domain.HeroInfo;

namespace PrileTia.Nornelia.BattleLogic.Traps
{
    public class Ares2Trap : ITrap
    {
        public TrapInfo Info { get; private set; }
        private float _timePassed;
        private float _timeSinceLastDetect;
        private IHero _owner;
        private byte _attackIndex;
        private HeroSkillStats _skillStats;
        private float _rangeSquared;
        private PathInfo _path;
        /// <summary>
        /// Heroes that were hit and are still inside; membership blocks a second hit and marks
        /// whose effects must be removed later.
        /// </summary>
        private List<IHero> _ignoreList = new List<IHero>();

        public int TeamIndex { get; set; }
        public uint UniqueId { get; private set; }
        public int PlayerIndex { get; set; }
        public bool WantsRemove { get; private set; }
        public int LaneIndex { get; set; }
        public float LanePosition { get; set; }
        public Vector3D WorldPosition { get; set; }
        public bool IsDirty { get; set; }
        
        public Ares2Trap(TrapInfo info)
        {
            Info = info;
        }

        /// <summary>
        /// Always returns true. A laneIndex of -1 takes the owner's lane and current path. Any
        /// other value takes the first map path with the owner's player index and that lane, and
        /// First throws if there is none.
        /// </summary>
        public bool Init(uint uniqueId, IHero owner, byte attackIndex, int laneIndex)
        {
            UniqueId = uniqueId;
            _owner = owner;
            _attackIndex = attackIndex;
            _skillStats = _owner.Stats.Skills[attackIndex];
            _rangeSquared = _skillStats.Range * _skillStats.Range;
            PlayerIndex = owner.PlayerIndex;
            
            if (laneIndex == -1)
            {
                LaneIndex = _owner.LaneIndex;
                _path = _owner.CurrentPath;
            }
            else
            {
                LaneIndex = laneIndex;
                _path = _owner.Match.Map.Paths.First(p => p.PlayerIndex == PlayerIndex && p.LaneIndex == laneIndex);
            }

            // A world offset is rotated by the owner's heading, measured from +Z, before it is
            // added, so it keeps the same placement relative to the way the owner faces. Otherwise
            // the start point lies on the path at the owner's lane position plus
            // SpawnOffsetFromOwner.
            if (Info.UseWorldOffset)
            {
                var angle = Utilities.AngleBetween(new Vector3D(0, 0, 1), _owner.Direction);
                var newOffset = Utilities.RotateVectorXZ(Info.WorldOffset, angle);
                WorldPosition = _owner.WorldPosition + newOffset;
            }
            else
            {
                WorldPosition = _path.GetPositionByPercentage(_owner.LanePosition + Info.SpawnOffsetFromOwner);
            }

            IsDirty = true;
            // Clearing here lets a reused instance start with no heroes marked as hit.
            _ignoreList.Clear();

            return true;
        }

        /// <summary>
        /// After the owner dies, each step sets WantsRemove and removes the effects from all
        /// tracked heroes. While the owner lives, its position is copied every step, so the spawn
        /// position from Init holds only until the first step.
        /// </summary>
        public void Simulate(float deltaTime)
        {
            if (_owner.CurrentState == HeroStatus.Dead)
            {
                WantsRemove = true;
                _removeSkillEffect();
            }
            else
            {
                WorldPosition = _owner.WorldPosition;

                // The timer only gates the first detection and keeps growing afterwards. With
                // Delay 0.5 and steps of 0.2, detection begins on the third step, at 0.6.
                _timePassed += deltaTime;
                if (_timePassed < Info.Delay)
                    return;
                
                DetectHeroInsideTrap();
                DetectHeroOutSideTrap();
            }
        }

        /// <summary>
        /// A hero is hit only when every check passes: in range, allowed by the target filter and
        /// the lane filter, not hidden from this skill type, not already tracked, and not already
        /// carrying Ares2Buff.
        /// </summary>
        private void DetectHeroInsideTrap()
        {
            var targetType = _skillStats.TargetType;
            var skillType = _skillStats.Type;
            
            for (var i = 0; i < _owner.Match.ActiveHeroes.Count; ++i)
            {
                var hero = _owner.Match.ActiveHeroes[i];
                
                var acceptedByTargetType =
                    targetType == BattleTargetFilter.All ||
                    (hero == _owner     && targetType == BattleTargetFilter.Self) ||
                    (hero != _owner     && targetType == BattleTargetFilter.AllExceptSelf) ||
                    (hero.PlayerIndex == _owner.PlayerIndex && hero.UniqueId != _owner.UniqueId && targetType == BattleTargetFilter.Ally) ||
                    (hero.TeamIndex == _owner.TeamIndex     && hero.UniqueId != _owner.UniqueId && targetType == BattleTargetFilter.Team) ||
                    (hero.TeamIndex != _owner.TeamIndex && targetType == BattleTargetFilter.Enemy);
                
                // A hero whose LaneIndex equals the map's LaneCount passes whatever the lane
                // filter is.
                var acceptedByLaneFilterType =
                    _skillStats.LaneFilterType == BattleTargetLaneFilter.All ||
                    (hero.LaneIndex == LaneIndex && _skillStats.LaneFilterType == BattleTargetLaneFilter.Same) ||
                    (hero.LaneIndex != LaneIndex && _skillStats.LaneFilterType == BattleTargetLaneFilter.Different)
                    || hero.LaneIndex == _owner.Match.Map.LaneCount;
                
                // Invisibility hides a hero only when it covers every bit of the skill type.
                // Invisibility 0b0110 masks skill type 0b0010 to itself, so the hero is skipped,
                // while skill type 0b1010 masks to 0b0010 and still hits.
                var acceptedBySkillType =
                    hero.CurrentInvisibility == 0x0 ||
                    (hero.CurrentInvisibility != 0x0 && (hero.CurrentInvisibility & skillType) != skillType);
                
                var delta = hero.WorldPosition - WorldPosition;
                // The limit is the sum of the squared radii. Trap radius 2 and hero radius 1 give
                // 4 + 1 = 5, so a hero counts as inside up to about 2.24 units away, and the 1e-5
                // margin lets a distance right at the limit pass.
                var heroAccepted = delta.LengthSquare - Info.CollisionRadius * Info.CollisionRadius - hero.Stats.CollisionRadius * hero.Stats.CollisionRadius <=  (float) 1e-5;
                // True when the hero already has Ares2Buff among its applied effects; such heroes
                // are skipped.
                var notHasAres2Effect = ((hero.AppliedSkillEffectTypes & BattleSkillEffectType.Ares2Buff) == BattleSkillEffectType.Ares2Buff);
                
                if (heroAccepted && acceptedByTargetType && acceptedByLaneFilterType && acceptedBySkillType && !_ignoreList.Contains(hero) && !notHasAres2Effect)
                {
                    // PreHit runs before OnHit, and the hero is tracked only after both, so the
                    // next step finds it in _ignoreList.
                    hero.PreHit(_owner, _attackIndex, _skillStats);
                    hero.OnHit(_owner, _attackIndex, _skillStats);
                    _ignoreList.Add(hero);
                }
            }
        }
        
        /// <summary>
        /// Uses the same range test as detection. A tracked hero now out of range loses every
        /// effect type the skill lists and leaves the list, and decrementing i after RemoveAt keeps
        /// the hero that shifted into slot i from being skipped.
        /// </summary>
        public void DetectHeroOutSideTrap()
        {
            if (_ignoreList.Count > 0)
            {
                for (var i = 0; i < _ignoreList.Count; ++i)
                {
                    var hero = _ignoreList[i];
                    var delta = hero.WorldPosition - WorldPosition;
                    var heroAccepted = delta.LengthSquare - Info.CollisionRadius * Info.CollisionRadius - hero.Stats.CollisionRadius * hero.Stats.CollisionRadius <=  (float) 1e-5;
                    if (!heroAccepted)
                    {
                        for (var j = 0; j < _skillStats.Effects.Count; j++)
                        {
                            hero.RemoveSkillEffects(_skillStats.Effects[j].Type);
                        }
                        _ignoreList.RemoveAt(i);
                        --i;
                    }
                }
            }
        }

        /// <summary>
        /// Only clears the owner reference; Simulate reads _owner every step, so calls to it belong
        /// before this point.
        /// </summary>
        public void Remove()
        {
            _owner = null;
        }

        /// <summary>
        /// Each pass removes slot 0 and resets i to 0, so the loop strips the effects from every
        /// tracked hero and ends with _ignoreList empty.
        /// </summary>
        private void _removeSkillEffect()
        {
            for (var i = 0; i < _ignoreList.Count; ++i)
            {
                var hero = _ignoreList[i];
                
                for (var j = 0; j < _skillStats.Effects.Count; j++)
                {
                    hero.RemoveSkillEffects(_skillStats.Effects[j].Type);
                }
                
                _ignoreList.RemoveAt(i);
                --i;
            }
        }
    }
}
