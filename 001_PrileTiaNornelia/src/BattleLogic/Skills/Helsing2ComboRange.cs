/*
 * Runs a two-track combo skill. A timed hit cycle strikes the farthest qualifying target, and an
 * independent projectile cycle spawns bursts of objects at a separately searched list. Projectile
 * settings come from Stats.Extra, which Setup copies into Helsing2ComboRangeInfo through a JSON
 * round trip. WantsExecute runs both searches and turns the owner toward the chosen target. Enter
 * counts a use and restarts both clocks, and Simulate drives the hit cycle, the projectile cycle
 * and the frame-by-frame spawning of each burst. Uses are capped by MaxUses rather than by a
 * cooldown.
 */
using Newtonsoft.Json;
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Domain.HeroInfo;
using System;
using System.Collections.Generic;

namespace PrileTia.Nornelia.BattleLogic.Skills
{
    /// <summary>
    /// Projectile-track settings. Hits are fractions of ProjectileCycleLenght, Range applies to
    /// round targets in the projectile search, and ProjectileAmount is the number of spawns per
    /// burst.
    /// </summary>
    public class Helsing2ComboRangeInfo
    {
        public float ProjectileCycleLenght;
        public List<float> Hits;
        public float Range;
        public int ProjectileAmount;
    }

    public class Helsing2ComboRange
        : ISkill
    {
        private byte _index;
        private HeroSkillStats _stats;
        private IHero _owner;
        private float _rangeSquared;

        /// <summary>
        /// Running maximum of the adjusted squared distance during FindTargets. Each new candidate
        /// must beat it.
        /// </summary>
        private float _longestRangeSq;

        private float _currentCycleTime;
        /// <summary>
        /// The farthest target found by the last FindTargets, or null when none qualified. Hits
        /// land on this hero.
        /// </summary>
        private IHero _curTarget;

        private int _nextHitIndex;

        private List<IHero> _targets = new List<IHero>();
        private List<IHero> _ignoreList = new List<IHero>();
        /// <summary>
        /// Refreshed by FindTargetsForProjectile and consumed from the front by SpawnObject during
        /// a burst.
        /// </summary>
        private List<IHero> _TargetsForProjectle = new List<IHero>();

        private int _useCount;
        private int _maxUses;


        public Helsing2ComboRangeInfo _extra;
        private int _nextProjectileHitIndex;
        private float _extraCycleLenght;
        /// <summary>
        /// int.MaxValue means no burst is running. Each passed projectile hit time resets this to 0
        /// to start one.
        /// </summary>
        private int _nextSpawnIndex = int.MaxValue;
        /// <summary>
        /// Frame time gathered since the last spawn of the current burst.
        /// </summary>
        private float _timeToSpawn;        

        public void Setup(byte index, HeroSkillStats stats, IHero owner)
        {
            _index = index;
            _stats = stats;
            _owner = owner;
            // A MaxUses of 0 means unlimited uses.
            _maxUses = stats.MaxUses == 0 ? int.MaxValue : stats.MaxUses;

            _rangeSquared = stats.Range * stats.Range;
            // The round trip turns whatever object Extra holds into typed fields. Simulate and
            // FindTargetsForProjectile read _extra without a check, so this skill expects Extra to
            // be set.
            if (_stats.Extra != null)
                _extra = JsonConvert.DeserializeObject<Helsing2ComboRangeInfo>(JsonConvert.SerializeObject(_stats.Extra));
        }

        public bool CanExecute()
        {
            // Uses are counted by Enter. There is no time-based cooldown.
            return _maxUses > _useCount;
        }

        public bool WantsExecute()
        {
            FindTargets();
            FindTargetsForProjectile();
            // Only the main search decides; the projectile list may be empty when this returns
            // true.
            return _targets.Count > 0;
        }

        public List<IHero> FindTargetsForProjectile()
        {
            _TargetsForProjectle.Clear();

            List<IHero> heroes = _owner.Match.ActiveHeroes;
            _longestRangeSq = Single.MinValue;
            for (int index = 0; index < heroes.Count; index++)
            {
                IHero target = heroes[index];

                bool filterSelf = _stats.TargetType == BattleTargetFilter.All ||
                                     _stats.TargetType == BattleTargetFilter.Self && target == _owner ||
                                     _stats.TargetType == BattleTargetFilter.Ally && target.PlayerIndex == _owner.PlayerIndex && target.UniqueId != _owner.UniqueId ||
                                     _stats.TargetType == BattleTargetFilter.Team && target.TeamIndex == _owner.TeamIndex && target.UniqueId != _owner.UniqueId ||
                                      _stats.TargetType == BattleTargetFilter.Enemy && target.TeamIndex != _owner.TeamIndex;

                // Besides the usual lane rules, this also accepts any target whose LaneIndex
                // equals the map's LaneCount.
                bool laneFilter = target.Stats.NoLaneCheck ||
                                    (_stats.LaneFilterType == BattleTargetLaneFilter.All ||
                                     _stats.LaneFilterType == BattleTargetLaneFilter.Same && target.LaneIndex == _owner.LaneIndex ||
                                     _stats.LaneFilterType == BattleTargetLaneFilter.Different && target.LaneIndex != _owner.LaneIndex) ||
                                     target.LaneIndex == _owner.Match.Map.LaneCount;

                // Here a fully Invisible target is accepted for every attack type, Artifact
                // included.
                bool invisibleFilter = _stats.Type == BattleAttackType.Unblockable ||
                                        target.CurrentInvisibility == BattleInvisibilityType.Invisible ||
                                        (target.CurrentInvisibility != BattleInvisibilityType.Invisible &&
                                          (target.CurrentInvisibility & _stats.Type) != _stats.Type);

                bool arcFilter = _stats.CosArc == -1 || Vector3D.Dot(_owner.Direction, (target.WorldPosition - _owner.WorldPosition).Unit()) >= _stats.CosArc;

                var rangeFilter = false;

                float lenSq;
                if (target.Stats.ShapeType == HeroShapeType.Rectangle)
                {
                    var deltaCenterToCenter = _owner.WorldPosition - target.WorldPosition;

                    var projOnDir = Math.Abs(deltaCenterToCenter.ScalarProject(target.Direction)) - target.Stats.CollisionRadius;
                    var right = Vector3D.CrossProduct(target.Direction, new Vector3D(0, 1, 0)).Unit();
                    var projRight = Math.Abs(deltaCenterToCenter.ScalarProject(right)) - target.Stats.HalfWidth;

                    rangeFilter = projOnDir <= _stats.Range && projRight < _stats.Range;
                    lenSq = Math.Min(projOnDir, projRight);
                    lenSq *= lenSq;
                }
                else
                {
                    lenSq = (target.WorldPosition - _owner.WorldPosition).LengthSquare - _owner.Stats.CollisionRadius * _owner.Stats.CollisionRadius - target.Stats.CollisionRadius * target.Stats.CollisionRadius;
                    // Round targets are measured against the projectile range in _extra, while
                    // rectangles still use Stats.Range.
                    rangeFilter = lenSq <= _extra.Range * _extra.Range;
                }


                // The list keeps ActiveHeroes order, which decides which hero each spawn in a
                // burst aims at.
                if (filterSelf && laneFilter && invisibleFilter && rangeFilter && arcFilter)
                {
                    _TargetsForProjectle.Add(target);
                }
            }
            return _TargetsForProjectle;
        }

        public List<IHero> FindTargets()
        {
            _targets.Clear();

            var heroes = _owner.Match.ActiveHeroes;
            _longestRangeSq = Single.MinValue;

            var found = false;

            // Cleared first, so a search with no result leaves _curTarget null, which Simulate
            // treats as no target.
            _curTarget = null;

            for (int index = 0; index < heroes.Count; index++)
            {
                var target = heroes[index];

                bool filterSelf = _stats.TargetType == BattleTargetFilter.All ||
                                     _stats.TargetType == BattleTargetFilter.Self && target == _owner ||
                                     _stats.TargetType == BattleTargetFilter.Ally && target.PlayerIndex == _owner.PlayerIndex && target.UniqueId != _owner.UniqueId ||
                                     _stats.TargetType == BattleTargetFilter.Team && target.TeamIndex == _owner.TeamIndex && target.UniqueId != _owner.UniqueId ||
                                      _stats.TargetType == BattleTargetFilter.Enemy && target.TeamIndex != _owner.TeamIndex;

                bool laneFilter = target.Stats.NoLaneCheck ||
                                    (_stats.LaneFilterType == BattleTargetLaneFilter.All ||
                                     _stats.LaneFilterType == BattleTargetLaneFilter.Same && target.LaneIndex == _owner.LaneIndex ||
                                     _stats.LaneFilterType == BattleTargetLaneFilter.Different && target.LaneIndex != _owner.LaneIndex) ||
                                     target.LaneIndex == _owner.Match.Map.LaneCount;

                bool invisibleFilter = _stats.Type == BattleAttackType.Unblockable ||
                                        target.CurrentInvisibility == BattleInvisibilityType.Invisible ||
                                        (target.CurrentInvisibility != BattleInvisibilityType.Invisible &&
                                          (target.CurrentInvisibility & _stats.Type) != _stats.Type);

                bool arcFilter = _stats.CosArc == -1 || Vector3D.Dot(_owner.Direction, (target.WorldPosition - _owner.WorldPosition).Unit()) >= _stats.CosArc;

                var rangeFilter = false;

                float lenSq;
                if (target.Stats.ShapeType == HeroShapeType.Rectangle)
                {
                    var deltaCenterToCenter = _owner.WorldPosition - target.WorldPosition;

                    var projOnDir = Math.Abs(deltaCenterToCenter.ScalarProject(target.Direction)) - target.Stats.CollisionRadius;
                    var right = Vector3D.CrossProduct(target.Direction, new Vector3D(0, 1, 0)).Unit();
                    var projRight = Math.Abs(deltaCenterToCenter.ScalarProject(right)) - target.Stats.HalfWidth;

                    rangeFilter = projOnDir <= _stats.Range && projRight < _stats.Range;
                    // For rectangles the compared distance is the smaller of the two edge gaps,
                    // squared.
                    lenSq = Math.Min(projOnDir, projRight);
                    lenSq *= lenSq;
                }
                else
                {
                    lenSq = (target.WorldPosition - _owner.WorldPosition).LengthSquare - _owner.Stats.CollisionRadius * _owner.Stats.CollisionRadius - target.Stats.CollisionRadius * target.Stats.CollisionRadius;
                    rangeFilter = lenSq <= _rangeSquared;
                }

                // Only a target farther than every earlier one is kept, so _targets grows in
                // rising distance and _curTarget ends as the farthest. Example: adjusted distances
                // 4, 9, 6 in list order keep 4 and 9, reject 6, and aim at the 9.
                var lenFilter = lenSq > _longestRangeSq;
                if (filterSelf && laneFilter && invisibleFilter && rangeFilter && arcFilter && lenFilter)
                {
                    found = true;

                    _targets.Add(target);

                    _longestRangeSq = lenSq;
                    _curTarget = target;
                }
            }

            if (found)
            {
                // The owner is turned toward the chosen target by the raw offset, and IsDirty
                // marks it as changed.
                _owner.Direction = _curTarget.WorldPosition - _owner.WorldPosition;
                _owner.IsDirty = true;
            }

            return _targets;
        }

        public void Enter()
        {
            _currentCycleTime = 0;
            _nextHitIndex = 0;
            _nextProjectileHitIndex = 0;

            ++_useCount;

            // The projectile clock restarts with each new cycle as well, keeping both tracks
            // aligned to Enter.
            _extraCycleLenght = 0;
        }

        public void Simulate(float deltaTime)
        {
            _currentCycleTime += deltaTime;
            _extraCycleLenght += deltaTime;

            // At the end of a cycle the skill restarts while uses remain and the fresh search
            // finds a target. Otherwise it hands the owner to its next state.
            if (_currentCycleTime >= _stats.CycleLength)
            {
                if (CanExecute())
                {
                    WantsExecute();
                    // This is set by the FindTargets call inside WantsExecute, which also
                    // refreshes the projectile list.
                    if (_curTarget != null)
                    {
                        Enter();
                    }
                    else
                    {
                        _owner.GotoNextState();
                    }
                }
                else
                {
                    _owner.GotoNextState();
                }
            }

            // Hit entries are fractions of CycleLength. Example: 0.4 with CycleLength 1.5 fires
            // once the cycle passes 0.6s. One entry is consumed per frame.
            if (_nextHitIndex < _stats.Hits.Count && _currentCycleTime > _stats.Hits[_nextHitIndex] * _stats.CycleLength)
            {
                _nextHitIndex++;

                if (_curTarget != null)
                {
                    // PreHit runs before OnHit for the same hit, passing 0 as its last argument.
                    _curTarget.PreHit(_owner, _index, _stats, 0);
                    _curTarget.OnHit(_owner, _index, _stats);
                }
            }

            // At the end of a projectile cycle, the hit times start over and the projectile
            // targets are searched again.
            if(_extraCycleLenght >= _extra.ProjectileCycleLenght)
            {
                _extraCycleLenght = 0;
                _nextProjectileHitIndex = 0;

                FindTargetsForProjectile();
            }

            // Each passed projectile hit time starts a new burst, which restarts any burst still
            // in progress.
            if (_nextProjectileHitIndex < _extra.Hits.Count && _extraCycleLenght > _extra.Hits[_nextProjectileHitIndex] * _extra.ProjectileCycleLenght)
            {
                _nextProjectileHitIndex++;
                _nextSpawnIndex = 0;
                _timeToSpawn = 0;
            }

            if (_nextSpawnIndex < _extra.ProjectileAmount)
            {
                float hWait = 0;
                {
                    // Spawns after the first need more than 0.05s of time built up across frames.
                    _timeToSpawn += deltaTime;
                    if(_nextSpawnIndex >= 1)
                        hWait = 0.05f;
                    

                    // At most one object spawns per frame. The first of a burst appears on the
                    // first frame with any elapsed time. With 0.02s frames, later ones appear
                    // every third frame, since 0.06 exceeds 0.05 and 0.04 does not.
                    if (_timeToSpawn > hWait)
                    {
                        hWait = 0;
                        _timeToSpawn = 0;
                        SpawnObject(_nextSpawnIndex);
                        _nextSpawnIndex++;
                    }

                }
            }
        }

        public void SpawnObject(int i)
        {
            // After the first spawn, the front target is dropped while more than one remains.
            // Example: targets A, B, C and four spawns send lists starting at A, B, C, then C
            // again.
            if (i > 0 && _TargetsForProjectle.Count > 1)
                _TargetsForProjectle.RemoveAt(0);

            // When the projectile search found nothing, the main target list is passed instead.
            _owner.Match.SpawnById(
            _owner,
            _index,
            _stats.SpawnType,
            _stats.SpawnId,
            _owner.LaneIndex,
            _TargetsForProjectle.Count > 0 ? _TargetsForProjectle : _targets,
            new Vector3D());

        }

        public void Exit()
        {
        }

        public void Destroy()
        {
            // Drops the owner and stats references. Later calls that read them would find them
            // null.
            _owner = null;
            _stats = null;
        }
    }
}
