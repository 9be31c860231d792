/*
 * Projectile that runs along a map path for one player and lane, measured as a fraction from 0 to
 * 1, and hits heroes it passes. Each tick Simulate advances the fraction, rebuilds the list of
 * filtered candidates with PreHit warnings, and hits those it touches. It remembers each hit hero,
 * so no hero is hit twice. It stops at a travel limit or when its hit budget runs out, and Destroy
 * may spawn a follow-up through the match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Battle;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Domain.HeroInfo;
using PrileTia.Nornelia.Util;
using UnityEngine;

namespace PrileTia.Nornelia.BattleLogic.Projectiles
{
    public class PathFollowProjectile : IProjectile
    {
        private List<IHero> _targets = new List<IHero>();
        private int _laneIndex;
        private IHero _owner;
        private byte _index;
        private HeroSkillStats _skillStats;
        private Match _match;
        private Vector3D _targetLastPost;

        private PathInfo _path;
        private float _lanePosition;
        private float _maxLanePos;
        /// <summary>
        /// Heroes already hit; they are left out of later target searches.
        /// </summary>
        private List<IHero> _ignoreList = new List<IHero>();
        /// <summary>
        /// Hits left; a Stats.MaxHits of 0 becomes int.MaxValue, which means no limit.
        /// </summary>
        private int _remainingHits;

        public PathFollowProjectile(ProjectileStats stats)
        {
            Stats = stats;
        }

        public ProjectileStats Stats { get; private set; }
        public uint UniqueId { get; private set; }
        public int TeamIndex { get; set; }
        public int PlayerIndex { get; set; }
        public float Speed { get; set; }
        public bool WantsRemove { get; private set; }
        public Vector3D WorldPos { get; set; }
        public bool IsOnLane { get; private set; }
        public float LanePosition { get { return _lanePosition; } }
        /// <summary>
        /// Setting this looks up the path for the current PlayerIndex and new lane through _owner,
        /// so it needs Init first; if no path matches, the old path stays.
        /// </summary>
        public int LaneIndex
        {
            get { return _laneIndex; }
            set
            {
                _laneIndex = value;
                foreach (var p in _owner.Match.Map.Paths)
                {
                    if (p.PlayerIndex == PlayerIndex && p.LaneIndex == value)
                    {
                        _path = p;
                        break;
                    }
                }
            }
        }

        public void Init(uint uniqueId, IHero owner, byte attackIndex, List<IHero> targets, int laneIndex, Vector3D worldPos)
        {
            UniqueId = uniqueId;
            PlayerIndex = owner.PlayerIndex;
            _owner = owner;
            _index = attackIndex;
            _skillStats = owner.Stats.Skills[attackIndex];
            _match = owner.Match;
            _lanePosition = _owner.LanePosition;
            WorldPos = _owner.WorldPosition;
            IsOnLane = true;
            // MaxTravelDist is added to the path fraction and clamped, so it is itself a fraction
            // of the path; starting at 0.8 with 0.5 stops at 1.0.
            _maxLanePos = _lanePosition + Stats.MaxTravelDist;
            _maxLanePos = Utilities.Clamp(_maxLanePos, 0.0f, 1.0f);
            _remainingHits = Stats.MaxHits == 0 ? int.MaxValue : Stats.MaxHits;

            // A lane of -1 means follow the owner's own lane and path; otherwise First throws if
            // the map has no path for this player and lane.
            if (laneIndex == -1)
            {
                _laneIndex = _owner.LaneIndex;
                _path = _owner.CurrentPath;
            }
            else
            {
                _laneIndex = laneIndex;
                _path = _owner.Match.Map.Paths.First(p => p.PlayerIndex == PlayerIndex && p.LaneIndex == laneIndex);
            }

            // Converts world speed into path fraction per second: speed 10 on a path of length 50
            // gives 0.2, so the full path takes 5 seconds.
            Speed = Stats.Speed / _path.Length;
        }

        private void FindTargets()
        {
            _targets.Clear();
            for (int i = 0; i < _match.ActiveHeroes.Count; i++)
            {
                var hero = _match.ActiveHeroes[i];

                bool teamMatch = _skillStats.TargetType == BattleTargetFilter.All
                    || ((hero == _owner) && (_skillStats.TargetType == BattleTargetFilter.Self))
                    || ((hero.PlayerIndex == _owner.PlayerIndex) && (_skillStats.TargetType == BattleTargetFilter.Ally))
                    || ((hero.TeamIndex == _owner.TeamIndex) && hero.UniqueId != _owner.UniqueId && (_skillStats.TargetType == BattleTargetFilter.Team))
                    || (hero.TeamIndex != _owner.TeamIndex && _skillStats.TargetType == BattleTargetFilter.Enemy);

                // Lanes are compared with the projectile's lane rather than the owner's.
                bool laneMatch = _skillStats.LaneFilterType == BattleTargetLaneFilter.All
                    || (hero.LaneIndex == _laneIndex && _skillStats.LaneFilterType == BattleTargetLaneFilter.Same)
                    || (hero.LaneIndex != _laneIndex && _skillStats.LaneFilterType == BattleTargetLaneFilter.Different);

                bool visibilityMatch = hero.CurrentInvisibility == BattleAttackType.None
                    || (hero.CurrentInvisibility != BattleAttackType.None && (hero.CurrentInvisibility & _skillStats.Type) != _skillStats.Type);

                if (teamMatch && laneMatch && visibilityMatch && !_ignoreList.Contains(hero))
                {
                    // The eta divides a path fraction by the path fraction per second used for
                    // movement, giving the time until arrival.
                    var eta = Mathf.Abs(_path.GetPercentageWithPosition(hero.WorldPosition) - LanePosition) / Speed;
                    hero.PreHit(_owner, _index, _skillStats, eta);
                    _targets.Add(hero);
                }
            }
        }

        public void Simulate(float deltaTime)
        {
            _lanePosition += Speed * deltaTime;
            WorldPos = _path.GetPositionByPercentage(_lanePosition);

            // The end check comes after moving but before hitting, so nothing is hit on the tick
            // the limit is reached.
            if (_lanePosition >= _maxLanePos || _remainingHits == 0)
                WantsRemove = true;

            if(WantsRemove) return;
            // Candidates are rebuilt each tick, so every unhit candidate gets a fresh PreHit every
            // tick.
            FindTargets();

            for (int i = 0; i < _targets.Count; i++)
            {
                var target = _targets[i];
                // Subtracts the target's squared radius from the squared distance and compares the
                // result with this projectile's squared radius. Example: distance 3, target radius
                // 2 and projectile radius 3 give 9 - 4 = 5 < 9, a hit.
                bool areColliding = ((target.WorldPosition - WorldPos).LengthSquare - target.Stats.CollisionRadius * target.Stats.CollisionRadius) < Stats.CollisionRadius * Stats.CollisionRadius;

                // The remaining-hit guard caps hits within a single tick as well as across ticks.
                if (areColliding && _remainingHits > 0)
                {
                    target.OnHit(_owner, _index, _skillStats);
                    _remainingHits--;
                    _ignoreList.Add(target);
                }
            }
        }

        public void Destroy()
        {
            // The spawn uses the projectile's lane and has to run before _match and _owner are
            // cleared below.
            if (Stats.SpawnId != 0)
				_match.SpawnById(_owner, _index, Stats.SpawnType, Stats.SpawnId, _laneIndex, null, default(Vector3D));

            Stats = null;
            _owner = null;
            _match = null;
        }
    }
}
