/*
 * Moves its owner to the lane with the fewest matching heroes, keeping its position along the
 * lane, once the cycle time passes the first hit point. WantsExecute lets it run only right after
 * the owner's attack whose index matches the value read from the skill's Extra data. Enter resets
 * the cycle timer and saves the owner's immunity and effect invisibility. Simulate then applies
 * the skill's owner values, optionally spawns a hero where the owner stood, and changes lane
 * through FindNewLane. It then restores the saved values and calls GotoNextState. FindNewLane
 * counts the heroes that pass IsValidTarget, which combines target, lane, invisibility, arc and
 * distance checks.
 */
using Newtonsoft.Json;
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Domain.HeroInfo;
using PrileTia.Nornelia.Log;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrileTia.Nornelia.BattleLogic.Skills
{
    /// <summary>
    /// Typed view of the skill's Extra data, holding the attack index that must come just before
    /// the teleport.
    /// </summary>
    public class LokiTelePortExtraInfo {
        public int ActivedSkillIndexRequiment;
    }

    public class LokiTeleport : ISkill
    {
        private byte _index;
        private IHero _owner;
        private HeroSkillStats _stats;
        private Match _match;
        private float _currentCycleTime;
        private float _rangeSquared = 0;
        private float _cooldownStartTime = float.MinValue;
        private int _useCount = 0;
        private readonly ILogger Logger = LoggerManager.GetCurrentLogger();

        private bool _wantsExecute = false;
        private int _nextHitIndex = 0;
        private IHero _attacker;

        private float _oldLanePos;
        private float _targetLanePos;
        private Vector3D _oldWorldPos;
        private BattleAttackType _oldCurrentImunity;
        private BattleSkillEffectType _oldEffectInvisibility;

        private readonly List<IHero> _targets = new List<IHero>();

        private bool _isTeleporting = false;

        private LokiTelePortExtraInfo _extra;
        /// <summary>
        /// Attack index compared in WantsExecute; it stays 0 when the stats carry no Extra data.
        /// </summary>
        private int _lastActiveSkillIndex;

        public void Setup(byte index, HeroSkillStats stats, IHero owner)
        {
            _index = index;
            _owner = owner;
            _stats = stats;
            _match = owner.Match;
            _rangeSquared = _stats.Range * _stats.Range;
            _cooldownStartTime = float.MinValue;

            if (stats.Extra != null) {
                // Round-trips through JSON to turn whatever object Extra holds into the typed
                // class.
                _extra = JsonConvert.DeserializeObject<LokiTelePortExtraInfo>(JsonConvert.SerializeObject(stats.Extra));
                _lastActiveSkillIndex = _extra.ActivedSkillIndexRequiment;
            }
        }
        public bool CanExecute()
        {
            // A MaxUses of 0 allows unlimited uses.
            return _stats.MaxUses == 0 || _useCount < _stats.MaxUses;
        }

        public bool WantsExecute()
        {
            // Owners that are not of the concrete Hero class never trigger the teleport.
            if (_owner is Hero) {
                Hero _heroOwner = (_owner as Hero);


                if ( _heroOwner.LastAttackIndex == _lastActiveSkillIndex) {
                    return true;
                }
            }
            return  false;
        }

        /// <summary>
        /// Virtual so a derived skill can choose the lane differently.
        /// </summary>
        public virtual int FindNewLane()
        {
            _targets.Clear();

            for (int i = 0; i < _owner.Match.ActiveHeroes.Count; i++)
            {
                if (IsValidTarget(_owner.Match.ActiveHeroes[i]))
                    _targets.Add(_owner.Match.ActiveHeroes[i]);
            }

            var allLanes = Enumerable.Range(0, _owner.Match.Map.LaneCount).ToList();
            // Targets on the off-map lane index LaneCount are not counted, so only real lanes
            // can be chosen.
            allLanes.AddRange(_targets.Where(t => t.LaneIndex < _owner.Match.Map.LaneCount).Select(t => t.LaneIndex));
            // Each real lane appears once in allLanes plus once per target on it, so ties in count
            // go to the lowest lane index. Example: LaneCount 3 with targets on lanes 0, 0 and 2
            // gives counts 3, 1 and 2, so lane 1 is returned.
            var laneWithFewestHeroes =
                allLanes.GroupBy(l => l)
                    .Select(g => new { Lane = g.Key, Count = g.Count() })
                    .OrderBy(m => m.Count)
                    .ThenBy(m => m.Lane)
                    .Select(m => m.Lane)
                    .FirstOrDefault();
            return laneWithFewestHeroes;
        }

        protected bool IsValidTarget(IHero other)
        {
            bool isValidTarget =  _stats.TargetType == BattleTargetFilter.All
                || (_stats.TargetType == BattleTargetFilter.Self && other == _owner)
                || (other.PlayerIndex == _owner.PlayerIndex && other.UniqueId != _owner.UniqueId && _stats.TargetType == BattleTargetFilter.Ally)
                || (other.TeamIndex == _owner.TeamIndex && other.UniqueId != _owner.UniqueId && _stats.TargetType == BattleTargetFilter.Team)
                || (other.TeamIndex != _owner.TeamIndex && _stats.TargetType == BattleTargetFilter.Enemy);

            bool isValidLane = other.Stats.NoLaneCheck
                || _stats.LaneFilterType == BattleTargetLaneFilter.AllEnemies
                || (other.LaneIndex == _owner.LaneIndex && _stats.LaneFilterType == BattleTargetLaneFilter.Same)
                || (other.LaneIndex != _owner.LaneIndex && _stats.LaneFilterType == BattleTargetLaneFilter.Different)
                || other.LaneIndex == _owner.Match.Map.LaneCount;

            // Because && binds tighter than ||, a visible hero passes only when the skill type is
            // not Artifact. An invisible hero passes only when its flags do not cover every flag
            // of the skill type.
            bool isValidInvis = other.CurrentInvisibility == BattleAttackType.None && _stats.Type != BattleAttackType.Artifact
                || other.CurrentInvisibility != BattleAttackType.None && (other.CurrentInvisibility & _stats.Type) != _stats.Type;

            // CosArc of -1 disables the arc. The dot product uses the unit offset, so the limit
            // depends only on the angle.
            bool isInArc = _stats.CosArc == -1 || Vector3D.Dot(_owner.Direction, (other.WorldPosition - _owner.WorldPosition).Unit()) >= _stats.CosArc;

            // Distance is checked only after the cheaper filters and the removal flag pass.
            if (isValidTarget && isValidLane && isValidInvis && !other.WantsRemove && isInArc)
            {
                bool isInArea = false;
                if (other.Stats.ShapeType == HeroShapeType.Rectangle)
                {
                    // Rectangular heroes: the owner's offset is projected on the hero's facing and
                    // side axes, reduced by collision radius and half width, and each result is
                    // compared with Range.
                    Vector3D differenceVector = _owner.WorldPosition - other.WorldPosition;
                    float distanceInFront = Math.Abs(differenceVector.ScalarProject(other.Direction)) - other.Stats.CollisionRadius;
                    Vector3D sideDirection = Vector3D.CrossProduct(other.Direction, new Vector3D(0, 1, 0)).Unit();
                    float distanceInFront2 = Math.Abs(differenceVector.ScalarProject(sideDirection)) - other.Stats.HalfWidth;
                    isInArea = distanceInFront <= _stats.Range && distanceInFront2 < _stats.Range;
                }
                else
                {
                    // Round heroes compare the squared centre distance minus both squared
                    // collision radii with the squared range.
                    float rangeSquared = (other.WorldPosition - _owner.WorldPosition).LengthSquare - _owner.Stats.CollisionRadius * _owner.Stats.CollisionRadius - other.Stats.CollisionRadius * other.Stats.CollisionRadius;
                    isInArea = rangeSquared <= _rangeSquared;
                }

                return isInArea;
            }

            return false;
        }

        public void Enter()
        {
            _useCount++;
            _wantsExecute = false;
            _currentCycleTime = 0;
            _nextHitIndex = 0;
            // Saved here so Simulate can put them back after the lane change.
            _oldEffectInvisibility = _owner.CurrentEffectInvisibility;
            _oldCurrentImunity = _owner.CurrentImmunity;
        }

        public void Simulate(float deltaTime)
        {
            _currentCycleTime += deltaTime;
            // Fires once the cycle time passes Hits[_nextHitIndex] as a fraction of CycleLength.
            // Example: 0.5 with CycleLength 2 triggers after 1 second.
            if (_nextHitIndex < _stats.Hits.Count && _currentCycleTime > _stats.Hits[_nextHitIndex] * _stats.CycleLength)
            {
                // The skill's owner immunity and effect invisibility hold only within this block;
                // the saved values replace them before it ends.
                _owner.CurrentImmunity = _stats.OwnerImmunity;
                _owner.CurrentEffectInvisibility = _stats.OwnerEffectImmunity;
                _nextHitIndex++;
                _oldWorldPos = _owner.WorldPosition;
                // A SpawnId above 0 spawns a hero on the old lane at the world position the owner
                // is leaving.
                if (_stats.SpawnId > 0)
                {
                    _match.SpawnHeroById(_owner.PlayerIndex, _stats.SpawnId, _owner.LaneIndex, false, 0, _oldWorldPos);
                }

                int newLane = FindNewLane();
                // Lane position is kept; only the lane index changes.
                _owner.SetPosition(_owner.LanePosition, newLane);

                _owner.CurrentImmunity = _oldCurrentImunity;
                _owner.CurrentEffectInvisibility = _oldEffectInvisibility;
                _owner.GotoNextState();

                Logger.Info("Teleport done teleportation ");
            }
        }

        public void Exit()
        {

        }

        public void Destroy()
        {
            _stats = null;
            _owner = null;
            _match = null;
        }
    }
}
