/*
 * Runs a timed trap that follows its owner hero and applies the owner's skill to heroes inside its
 * collision range. Init sets the owner, skill stats, lane path and start position. Simulate
 * advances a timer, copies the owner's position, and from Info.Delay through Info.Delay +
 * Info.Duration calls DetectHeroInsideTrap and then DetectHeroOutSideTrap. _ignoreList holds
 * heroes that were hit and are still inside. They keep the skill's effects until they leave or the
 * duration ends, when all effects are removed and the trap asks to be removed.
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
    public class HellHound2Trap : ITrap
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
        /// Heroes that were hit and are still inside; membership blocks repeat hits and lists whose
        /// effects must be removed on exit or expiry.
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
        
        public HellHound2Trap(TrapInfo info)
        {
            Info = info;
        }

        /// <summary>
        /// Always returns true. A laneIndex of -1 takes the owner's lane and current path.
        /// Otherwise First picks the first map path for this player and lane, and throws if none
        /// matches.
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

            // A world offset is rotated by the owner's heading from +Z before it is added, which
            // keeps it fixed relative to the owner's facing. Otherwise the start point is taken on
            // the path at the owner's lane position plus SpawnOffsetFromOwner.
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
            _ignoreList.Clear();

            return true;
        }

        /// <summary>
        /// The timer and position update before the delay check, so the trap follows the owner
        /// during the delay too. With Delay 1 and Duration 3, steps before 1 do nothing, detection
        /// runs while the timer is from 1 to 4 inclusive, and the first step past 4 ends the trap.
        /// </summary>
        public void Simulate(float deltaTime)
        {
            _timePassed += deltaTime;
            WorldPosition = _owner.WorldPosition;
            
            if (_timePassed < Info.Delay)
                return;
            
            // On expiry every tracked hero loses each effect type the skill lists, the list is
            // emptied and WantsRemove is set. _timePassed keeps rising, so any later step takes
            // this branch again with an empty list.
            if (_timePassed > (Info.Duration + Info.Delay))
            {
                for (var i = 0; i < _ignoreList.Count; ++i)
                {
                    var hero = _ignoreList[i];

                    for (var j = 0; j < _skillStats.Effects.Count; j++)
                    {
                        hero.RemoveSkillEffects(_skillStats.Effects[j].Type);
                    }

                    // RemoveAt(i) followed by --i removes slot 0 on every pass, so the loop runs
                    // until the list is empty.
                    _ignoreList.RemoveAt(i);
                    --i;
                }

                WantsRemove = true;
            }
            else
            {
                DetectHeroInsideTrap();
                DetectHeroOutSideTrap();
            }
        }

        /// <summary>
        /// A hero is hit only if it is in range, allowed by the target and lane filters, not hidden
        /// from this skill type, not yet tracked, and not carrying the Whimsy effect.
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
                
                // A LaneIndex equal to the map's LaneCount passes every lane filter.
                var acceptedByLaneFilterType =
                    _skillStats.LaneFilterType == BattleTargetLaneFilter.All ||
                    (hero.LaneIndex == LaneIndex && _skillStats.LaneFilterType == BattleTargetLaneFilter.Same) ||
                    (hero.LaneIndex != LaneIndex && _skillStats.LaneFilterType == BattleTargetLaneFilter.Different)
                    || hero.LaneIndex == _owner.Match.Map.LaneCount;
                
                // A hero is hidden only if its invisibility includes all bits of the skill type;
                // invisibility 0b0110 blocks skill type 0b0010 but not 0b1010.
                var acceptedBySkillType =
                    hero.CurrentInvisibility == 0x0 ||
                    (hero.CurrentInvisibility != 0x0 && (hero.CurrentInvisibility & skillType) != skillType);
                
                var delta = hero.WorldPosition - WorldPosition;
                // The limit is the sum of the squared radii. Radii 1.5 and 0.5 give 2.25 + 0.25 =
                // 2.5, so a hero up to about 1.58 units away counts as inside, with a 1e-5
                // tolerance.
                var heroAccepted = delta.LengthSquare - Info.CollisionRadius * Info.CollisionRadius - hero.Stats.CollisionRadius * hero.Stats.CollisionRadius <=  (float) 1e-5;
                
                // True when the hero already carries Whimsy; such heroes are not hit.
                var notHasHellHound2Effect = (hero.AppliedSkillEffectTypes & BattleSkillEffectType.Whimsy) == BattleSkillEffectType.Whimsy;
                
                if (heroAccepted && acceptedByTargetType && acceptedByLaneFilterType && acceptedBySkillType && !_ignoreList.Contains(hero) && !notHasHellHound2Effect)
                {
                    // PreHit precedes OnHit, and the hero is added only afterwards, so later steps
                    // skip it.
                    if (!_ignoreList.Contains(hero))
                    {
                        hero.PreHit(_owner, _attackIndex, _skillStats);
                        hero.OnHit(_owner, _attackIndex, _skillStats);
                        _ignoreList.Add(hero);
                    }
                }
            }
        }
        
        /// <summary>
        /// Runs after detection each step with the same range test. A tracked hero now outside
        /// loses every effect type the skill lists and is untracked, and --i rechecks the element
        /// that moved into slot i.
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
        /// Only clears the owner reference; Simulate reads _owner every step, so it is expected to
        /// stop being called after this.
        /// </summary>
        public void Remove()
        {
            _owner = null;
        }
    }
}
