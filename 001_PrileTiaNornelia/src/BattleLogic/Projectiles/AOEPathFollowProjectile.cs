/*
 * Moves a projectile along one lane path, tracking its progress as a fraction of the path length,
 * and applies the skill to each eligible hero at most once. Init fixes the path, the start and end
 * fractions and the hit budget. Each Simulate call advances the fraction and rebuilds _targets
 * through FindTargets. When any candidate is within 5 world units, Simulate calls Detect, which
 * hits every candidate inside the collision radius. _ignoreList keeps the heroes already hit until
 * the next Init, and Destroy spawns a follow-up when SpawnId is non-zero.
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
    public class AOEPathFollowProjectile : IProjectile
    {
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
        /// Setting the lane also picks the first map path that matches PlayerIndex and the new
        /// lane; if none matches, _path keeps its previous value. The setter reads _owner, so it
        /// can only be used after Init.
        /// </summary>
        public int LaneIndex
        {
            get { return _laneIndex; }
            set
            {
                _laneIndex = value;

                foreach (var path in _owner.Match.Map.Paths)
                {
                    if (path.PlayerIndex == PlayerIndex && path.LaneIndex == value)
                    {
                        _path = path;
                        break;
                    }
                }
            }
        }

        private int _laneIndex;
        private IHero _owner;
        private byte _index;
        private HeroSkillStats _skillStats;
        private Match _match;
        private Vector3D _targetLastPost;
        private PathInfo _path;
        private float _lanePosition;
        private float _maxLanePos;
        private List<IHero> _targets = new List<IHero>();
        private List<IHero> _ignoreList = new List<IHero>();
        private int _remainingHits;

        public AOEPathFollowProjectile(ProjectileStats stats)
        {
            Stats = stats;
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
            // MaxTravelDist is added to a path fraction, so it is read as a fraction here: a start
            // of 0.3 with MaxTravelDist 0.5 ends at 0.8, while a start of 0.7 is clamped to 1.
            _maxLanePos = Utilities.Clamp(_lanePosition + Stats.MaxTravelDist, 0f, 1f);
            // MaxHits of 0 means no limit; otherwise one hit is spent per Detect call, however
            // many heroes that call damages.
            _remainingHits = Stats.MaxHits == 0 ? int.MaxValue : Stats.MaxHits;
            _ignoreList.Clear();

            // A lane index of -1 reuses the owner's lane and current path; any other value must
            // match a map path for this player, or First throws InvalidOperationException.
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

            // Speed is stored as path fraction per unit of deltaTime: Stats.Speed 10 on a path of
            // length 200 gives 0.05, so crossing the whole path takes 20 time units.
            Speed = Stats.Speed / _path.Length;
        }

        /// <summary>
        /// Rebuilds the target list on every call; heroes already hit stay in the ignore list and
        /// are not chosen again on later ticks.
        /// </summary>
        private void FindTargets()
        {
            _targets.Clear();

            for (int i = 0; i < _match.ActiveHeroes.Count; i++)
            {
                IHero hero = _match.ActiveHeroes[i];

                // Ally matches every hero of the owner's player, the owner included, while Team
                // excludes the owner by UniqueId.
                bool targetFilter = (_skillStats.TargetType == BattleTargetFilter.All) ||
                    (hero == _owner && _skillStats.TargetType == BattleTargetFilter.Self) ||
                    (hero.PlayerIndex == _owner.PlayerIndex && _skillStats.TargetType == BattleTargetFilter.Ally) ||
                    ((hero.TeamIndex == _owner.TeamIndex && hero.UniqueId != _owner.UniqueId && _skillStats.TargetType == BattleTargetFilter.Team)) ||
                    (hero.TeamIndex != _owner.TeamIndex && _skillStats.TargetType == BattleTargetFilter.Enemy);
                bool laneFilter =
                    (_skillStats.LaneFilterType == BattleTargetLaneFilter.All) ||
                    (hero.LaneIndex == _laneIndex && _skillStats.LaneFilterType == BattleTargetLaneFilter.Same) ||
                    (hero.LaneIndex != _laneIndex && _skillStats.LaneFilterType == BattleTargetLaneFilter.Different);
                // A hero is skipped only when its invisibility flags contain every bit of the
                // skill Type; with Type 0b0110 and invisibility 0b0010 the hero stays targetable.
                var res = hero.CurrentInvisibility == 0 || (hero.CurrentInvisibility != 0 && !((hero.CurrentInvisibility & _skillStats.Type) == _skillStats.Type));

                if (targetFilter && laneFilter && res && !_ignoreList.Contains(hero))
                {
                    // Estimated time until impact is the gap in path fraction divided by the path
                    // fraction per second; it is only passed to PreHit as a delay.
                    float dist = Mathf.Abs(_path.GetPercentageWithPosition(hero.WorldPosition, 0.01f) - LanePosition) / Speed;
                    // Because the list is rebuilt each tick, PreHit is repeated on every tick for
                    // a candidate until it is hit and moved to the ignore list.
                    hero.PreHit(_owner, _index, _skillStats, dist);
                    _targets.Add(hero);
                }
            }
        }

        public void Simulate(float deltaTime)
        {
            // The removal check follows the move, so the tick that reaches the end fraction or
            // runs out of hits does no hit test.
            _lanePosition += Speed * deltaTime;

            WorldPos = _path.GetPositionByPercentage(_lanePosition);

            if (_lanePosition >= _maxLanePos || _remainingHits == 0)
                WantsRemove = true;

            if (WantsRemove)
                return;

            FindTargets();

            for (int i = 0; i < _targets.Count; i++)
            {
                var target = _targets[i];

                // The first target within 5 world units triggers one full Detect per tick, which
                // can hit every target inside the collision radius, and uses up one hit.
                if ((target.WorldPosition - WorldPos).Length < 5 && _remainingHits > 0)
                {
                    Detect();
                    _remainingHits--;
                    break;
                }
            }
        }

        /// <summary>
        /// Damages candidates from the latest FindTargets call, checking the filters again against
        /// the same lane and ignore list; collision uses only the distance between centres, not the
        /// hero's own radius.
        /// </summary>
        public void Detect()
        {
            float radiusSq = Stats.CollisionRadius * Stats.CollisionRadius;

            for (int i = 0; i < _targets.Count; i++)
            {
                IHero target = _targets[i];

                bool targetFilter = (_skillStats.TargetType == BattleTargetFilter.All) ||
                    (target == _owner && _skillStats.TargetType == BattleTargetFilter.Self) ||
                    (target.PlayerIndex == _owner.PlayerIndex && _skillStats.TargetType == BattleTargetFilter.Ally) ||
                    ((target.TeamIndex == _owner.TeamIndex && target.UniqueId != _owner.UniqueId && _skillStats.TargetType == BattleTargetFilter.Team)) ||
                    (target.TeamIndex != _owner.TeamIndex && _skillStats.TargetType == BattleTargetFilter.Enemy);

                // This lane check uses the projectile's lane, as FindTargets does.
                bool laneFilter =
                    (_skillStats.LaneFilterType == BattleTargetLaneFilter.All) ||
                    (target.LaneIndex == _laneIndex && _skillStats.LaneFilterType == BattleTargetLaneFilter.Same) ||
                    (target.LaneIndex != _laneIndex && _skillStats.LaneFilterType == BattleTargetLaneFilter.Different);
                var res = target.CurrentInvisibility == 0 || !((target.CurrentInvisibility & _skillStats.Type) == _skillStats.Type);
                // With CollisionRadius 3 the squared limit is 9, so a hero 2.5 units away (6.25)
                // is hit and one 3 units away (9) is not.
                var colCheck = (target.WorldPosition - WorldPos).LengthSquare < radiusSq;

                if (targetFilter && laneFilter && colCheck && res && !_ignoreList.Contains(target))
                {
                    target.OnHit(_owner, _index, _skillStats);
                    _ignoreList.Add(target);
                }
            }

            // The hit event is raised once per call, even if no hero was inside the radius.
            _owner.Match.RaiseProjectileHitEvent(UniqueId, Stats, _owner.PlayerIndex);
        }

        /// <summary>
        /// Spawning reads Stats and _match, so it must run before they are cleared; the follow-up
        /// uses the projectile's lane, a null argument and a default Vector3D.
        /// </summary>
        public void Destroy()
        {
            if (Stats.SpawnId != 0)
                _match.SpawnById(_owner, _index, Stats.SpawnType, Stats.SpawnId, _laneIndex, null, new Vector3D());

            Stats = null;
            _owner = null;
            _match = null;
        }
    }
}
