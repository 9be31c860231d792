/*
 * Implements a timed trap that lands at a random point on one of its owner player's lane paths and
 * strikes each qualifying hero at most once. Init must run before Simulate, because it caches the
 * owner's skill stats for the chosen attack and picks the lane, path and position. Simulate is
 * then called every tick with the elapsed time. It waits out Info.Delay, runs Detect on every tick
 * of the active window, and afterwards raises WantsRemove for the caller to act on. Detect walks
 * the match's active heroes and keeps _ignoreList across ticks, so no hero is hit twice.
 */
using System.Collections.Generic;
using System.Linq;
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Battle;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Domain.HeroInfo;
using PrileTia.Nornelia.Log;
using PrileTia.Nornelia.Util;

namespace PrileTia.Nornelia.BattleLogic.Traps
{
    public class IceShardTrap : ITrap
    {
        /// <summary>
        /// Total simulated time since Init, compared against Info.Delay and Info.Delay +
        /// Info.Duration.
        /// </summary>
        private float _timePassed;
        private float _timeSinceLastDetect;

        private IHero _owner;
        private byte _attackIndex;
        private HeroSkillStats _skillStats;
        private float _rangeSquared;
        private PathInfo _path;

        protected readonly ILogger Logger = LoggerManager.GetCurrentLogger();
        /// <summary>
        /// Heroes already struck by this trap. It is never cleared, so the once-per-hero rule holds
        /// for the trap's whole life.
        /// </summary>
        private readonly List<IHero> _ignoreList = new List<IHero>();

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

        public IceShardTrap(TrapInfo info)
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
            // The laneIndex argument is not used here. A new Random picks a lane from 0 to
            // LaneCount - 1 and a point in [0, 1) along that lane's path.
            var rand = new System.Random();
            LaneIndex = rand.Next(0, owner.Match.Map.LaneCount);
            // First throws if the map has no path for this player and lane.
            _path = _owner.Match.Map.Paths.First(p => p.PlayerIndex == PlayerIndex && p.LaneIndex == LaneIndex);
            LanePosition = (float)rand.NextDouble();
            WorldPosition = _path.GetPositionByPercentage(LanePosition);

            IsDirty = true;
            return true;
        }

        public void Simulate(float deltaTime)
        {
            _timePassed += deltaTime;

            if (_timePassed < Info.Delay) return;
            // Hits can happen only after Delay and until Delay + Duration. For example, Delay 1
            // and Duration 3 gives hits from 1 s to 4 s of total time, and removal is flagged
            // after that.
            if (_timePassed > Info.Duration + Info.Delay)
            {
                WantsRemove = true;
            }
            else
                Detect();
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
                // A hero whose LaneIndex equals LaneCount passes whatever the lane filter is.
                var isInLaneCondition = _skillStats.LaneFilterType == BattleTargetLaneFilter.None
                    || ((c.LaneIndex == LaneIndex && _skillStats.LaneFilterType == BattleTargetLaneFilter.Same)
                    || (c.LaneIndex != LaneIndex && _skillStats.LaneFilterType == BattleTargetLaneFilter.Different))
                    || c.LaneIndex == _owner.Match.Map.LaneCount;
                // A hero stays visible unless its invisibility flags cover every flag of the
                // attack type. For example, invisibility to one flag still leaves it exposed to an
                // attack that carries two flags.
                var isVisible = (c.CurrentInvisibility == BattleAttackType.None
                    || (c.CurrentInvisibility != BattleAttackType.None && (c.CurrentInvisibility & attackType) != attackType));
                // The hero is in contact when the squared distance is at most the sum of both
                // squared radii plus 0.00001. With radii 1 and 1, the reach is about 1.414 units.
                var inCollision = (c.WorldPosition - WorldPosition).LengthSquare
                    - Info.CollisionRadius * Info.CollisionRadius
                    - c.Stats.CollisionRadius * c.Stats.CollisionRadius <= 0.00001f;

                if (inCollision && isInLaneCondition && isInTargetCondition && isVisible && !_ignoreList.Contains(c))
                {
                    if (!_ignoreList.Contains(c))
                    {
                        c.PreHit(_owner, _attackIndex, _skillStats, 0);
                        c.OnHit(_owner, _attackIndex, _skillStats);

                        _ignoreList.Add(c);
                    }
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
