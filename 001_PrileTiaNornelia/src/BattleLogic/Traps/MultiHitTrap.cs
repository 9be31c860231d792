/*
 * Implements a trap placed on its owner's lane or on a given lane that strikes every qualifying
 * hero in contact, either on every tick or only at scheduled moments. Init must run first: it
 * fixes the lane and path, places the trap relative to the owner, and converts Info.Extra into a
 * MultiHitTrapExtraInfo schedule when one is present. Simulate then advances the clock each tick
 * and waits out Info.Delay. After that it either calls Detect every tick or only when the
 * schedule's next hit time has passed. Once Delay + Duration is exceeded it raises WantsRemove.
 * Detect keeps no memory of earlier hits, so one hero can be struck on each Detect call.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Battle;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Domain.HeroInfo;
using PrileTia.Nornelia.Util;

namespace PrileTia.Nornelia.BattleLogic.Traps
{
    /// <summary>
    /// Hit schedule where each Hits entry is a fraction of CycleLength, measured from the end of
    /// Info.Delay. For example, CycleLength 2 with Hits 0.25 and 0.75 strikes after 0.5 s and 1.5
    /// s.
    /// </summary>
    public class MultiHitTrapExtraInfo
    {
        public float CycleLength;
        public List<float> Hits;
    }

    public class MultiHitTrap : ITrap
    {
        private float _timePassed;
        private float _timeSinceLastDetect;

        private IHero _owner;
        private byte _attackIndex;
        private HeroSkillStats _skillStats;
        private float _rangeSquared;
        private PathInfo _path;
        private MultiHitTrapExtraInfo _extra;
        /// <summary>
        /// Accumulates only after Delay has passed and is never reset, so each Hits entry fires at
        /// most once over the trap's life.
        /// </summary>
        private float _currentCycleTime;
        private int _nextHitIndex;

        public TrapInfo Info { get; private set; }

        public int TeamIndex { get; set; }

        public uint UniqueId { get; private set; }

        public int PlayerIndex { get; set; }

        public bool WantsRemove { get; private set; }

        public int LaneIndex { get; set; }

        public float LanePosition { get; set; }

        // Location in terms of XYZ coordinates
        public Vector3D WorldPosition { get; set; }

        public bool IsDirty { get; set; }

        public MultiHitTrap(TrapInfo info)
        {
            Info = info;
        }

        public bool Init(uint uniqueId, IHero owner, byte attackIndex, int laneIndex)
        {
            UniqueId = uniqueId;
            _owner = owner;
            _attackIndex = attackIndex;
            _skillStats = _owner.Stats.Skills[attackIndex];
            _rangeSquared = _skillStats.Range * _skillStats.Range;
            PlayerIndex = owner.PlayerIndex;

            // A laneIndex of -1 means the owner's own lane and current path.
            if (laneIndex == -1)
            {
                LaneIndex = _owner.LaneIndex;
                _path = _owner.CurrentPath;
            }
            else
            {
                LaneIndex = laneIndex;
                // First throws if no path matches this player and lane.
                _path = _owner.Match.Map.Paths.First(p => p.PlayerIndex == PlayerIndex && p.LaneIndex == LaneIndex);
            }

            if (Info.UseWorldOffset)
            {
                // WorldOffset is rotated by the angle between the +Z axis and the owner's
                // Direction, so the offset turns with the owner's facing.
                float angle = Utilities.AngleBetween(new Vector3D(0, 0, 1), _owner.Direction);

                var newOffset = Utilities.RotateVectorXZ(Info.WorldOffset, angle);
                WorldPosition = _owner.WorldPosition + newOffset;
            }
            else
            {
                // Otherwise the trap sits on the path at the owner's lane position shifted by
                // SpawnOffsetFromOwner.
                WorldPosition = _path.GetPositionByPercentage(_owner.LanePosition + Info.SpawnOffsetFromOwner);
            }

            IsDirty = true;
            if (Info.Extra != null)
                _extra = JsonConvert.DeserializeObject<MultiHitTrapExtraInfo>(JsonConvert.SerializeObject(Info.Extra));
            return true;
        }

        public void Simulate(float deltaTime)
        {
            _timePassed += deltaTime;

            if (_timePassed < Info.Delay) return;
            if (_timePassed > Info.Duration + Info.Delay)
            {
                WantsRemove = true;
            }
            else if (_extra != null)
            {
                _currentCycleTime += deltaTime;
                // Entries are taken in list order, at most one per tick. Two entries that come due
                // within the same tick therefore fire on consecutive ticks, and an empty list
                // produces no hits.
                if (_nextHitIndex < _extra.Hits.Count && _currentCycleTime > _extra.Hits[_nextHitIndex] * _extra.CycleLength)
                {
                    _nextHitIndex++;
                    Detect();
                }
            }
            else
            {
                Detect();
            }
        }

        private void Detect()
        {
            var targetFilter = _skillStats.TargetType;
            var attackType = _skillStats.Type;
            for (int i = 0; i < _owner.Match.ActiveHeroes.Count; i++)
            {
                var c = _owner.Match.ActiveHeroes[i];

                var isInTargetCondition = targetFilter == BattleTargetFilter.None
                    || (c == _owner && targetFilter == BattleTargetFilter.Self)
                    || (c != _owner && targetFilter == BattleTargetFilter.AllExceptSelf)
                    || (c.PlayerIndex == _owner.PlayerIndex && c.UniqueId != _owner.UniqueId && targetFilter == BattleTargetFilter.Ally)
                    || (c.TeamIndex == _owner.TeamIndex && c.UniqueId != _owner.UniqueId && targetFilter == BattleTargetFilter.Team)
                    || (c.TeamIndex != _owner.TeamIndex && targetFilter == BattleTargetFilter.Enemy);
                var isInLaneCondition = _skillStats.LaneFilterType == BattleTargetLaneFilter.None
                    || ((c.LaneIndex == LaneIndex && _skillStats.LaneFilterType == BattleTargetLaneFilter.Same)
                    || (c.LaneIndex != LaneIndex && _skillStats.LaneFilterType == BattleTargetLaneFilter.Different))
                    || c.LaneIndex == _owner.Match.Map.LaneCount;
                var isVisible = (c.CurrentInvisibility == BattleAttackType.None
                    || (c.CurrentInvisibility != BattleAttackType.None && (c.CurrentInvisibility & attackType) != attackType));
                // Squared distance must not exceed the sum of both squared radii plus 0.00001.
                var inCollision = (c.WorldPosition - WorldPosition).LengthSquare
                    - Info.CollisionRadius * Info.CollisionRadius
                    - c.Stats.CollisionRadius * c.Stats.CollisionRadius <= 0.00001f;

                // There is no ignore list here, so in the per-tick mode a hero standing inside the
                // area is hit on every tick.
                if (inCollision && isInLaneCondition && isInTargetCondition && isVisible)
                {
                    c.PreHit(_owner, _attackIndex, _skillStats, 0);
                    c.OnHit(_owner, _attackIndex, _skillStats);
                }
            }
        }

        /// <summary>
        /// Detect reads _owner, so Simulate must not run after Remove while the trap is still in
        /// its active window.
        /// </summary>
        public void Remove()
        {
            _owner = null;
        }
    }
}
