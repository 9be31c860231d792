/*
 * Moves along a lane path like the path-follow projectile, but checks every active hero each tick
 * and at once hits each one that passes CanAttack. _ignore limits this to once per hero, and there
 * is no hit limit. Position is a fraction of the path: Speed is world speed divided by path
 * length, and MaxTravelDist is added to the start fraction and clamped to 1. Destroy always calls
 * SpawnById with the configured spawn settings, then clears its references.
 */
using System.Collections.Generic;
using System.Linq;
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Battle;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Domain.HeroInfo;
using PrileTia.Nornelia.Util;

namespace PrileTia.Nornelia.BattleLogic.Projectiles
{
    public class HadesLaneProjectile : IProjectile
    {
        public ProjectileStats Stats { get; private set; }
        public uint UniqueId { get; private set; }

        public int TeamIndex { get; set; }
        public int PlayerIndex { get; set; }
        public int LaneIndex { get; set; }
        public float Speed { get; set; }
        public bool WantsRemove { get; private set; }
        public Vector3D WorldPos { get; set; }
        public bool IsOnLane { get; private set; }

        public float LanePosition { get { return _lanePosition; } }

        private int _laneIndex;
        private IHero _owner;
        private byte _index;
        private HeroSkillStats _skillStats;
        private Match _match;
        private Vector3D _targetLastPost;
        private PathInfo _path;
        private float _lanePosition;
        private float _maxLanePos;
        private double _rangeSquared;
        private List<IHero> _ignore = new List<IHero>();

        public HadesLaneProjectile(ProjectileStats stats)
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
            _maxLanePos = Utilities.Clamp(_lanePosition + Stats.MaxTravelDist, 0f, 1f);

            // A lane index of -1 reuses the owner's lane and path; other values must match a map
            // path for this player, or First throws.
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

            Speed = Stats.Speed / _path.Length;

            // This squared radius is the acceptance limit of the collision test in CanAttack.
            _rangeSquared = Stats.CollisionRadius * Stats.CollisionRadius;
        }

        private bool CanAttack(IHero other)
        {
            bool targetFilter = (_skillStats.TargetType == BattleTargetFilter.All) ||
                    (other == _owner && _skillStats.TargetType == BattleTargetFilter.Self) ||
                    (other.PlayerIndex == _owner.PlayerIndex && _skillStats.TargetType == BattleTargetFilter.Ally) ||
                    ((other.TeamIndex == _owner.TeamIndex && other.UniqueId != _owner.UniqueId && _skillStats.TargetType == BattleTargetFilter.Team)) ||
                    (other.TeamIndex != _owner.TeamIndex && _skillStats.TargetType == BattleTargetFilter.Enemy);

            bool laneFilter = _skillStats.LaneFilterType == BattleTargetLaneFilter.All ||
                    (other.LaneIndex == _laneIndex && _skillStats.LaneFilterType == BattleTargetLaneFilter.Same) ||
                    (other.LaneIndex != _laneIndex && _skillStats.LaneFilterType == BattleTargetLaneFilter.Different);

            // Here a hero is skipped when its invisibility shares any bit with the skill Type:
            // with Type 0b0110 and invisibility 0b0010 it is not attackable, although the other
            // projectiles still allow it.
            bool res = other.CurrentInvisibility == 0 || ((other.CurrentInvisibility & _skillStats.Type) == 0);

            // Filters are checked first. The collision test then subtracts both squared radii and
            // compares the result with the squared projectile radius, so the reach is the square
            // root of 2R² + r²: with R 2 and r 1, d² − 4 − 1 ≤ 4 allows a distance of 3.
            if (!targetFilter || laneFilter == false || !res)
                return false;

            // Collision check and return
            bool colCheck = ((other.WorldPosition - WorldPos).LengthSquare - Stats.CollisionRadius * Stats.CollisionRadius - other.Stats.CollisionRadius * other.Stats.CollisionRadius) <= _rangeSquared;
            return targetFilter && laneFilter && res && colCheck;
        }

        public void Simulate(float deltaTime)
        {
            if (WantsRemove)
                return;

            _lanePosition += Speed * deltaTime;
            WorldPos = _path.GetPositionByPercentage(_lanePosition);

            // Removal is flagged without returning, so the last tick still hits; the guard at the
            // top stops the next tick.
            if (_lanePosition >= _maxLanePos)
                WantsRemove = true;

            for (int i = 0; i < _match.ActiveHeroes.Count; i++)
            {
                IHero hero = _match.ActiveHeroes[i];
                if (CanAttack(hero) && !_ignore.Contains(hero))
                {
                    // The hit happens at once, so PreHit gets zero delay.
                    hero.PreHit(_owner, _index, _skillStats, 0f);
                    hero.OnHit(_owner, _index, _skillStats);
                    _ignore.Add(hero);
                }
            }
        }

        public void Destroy()
        {
            _match.SpawnById(_owner, _index, Stats.SpawnType, Stats.SpawnId, _laneIndex, null, new Vector3D());

            Stats = null;
            _owner = null;
            _match = null;
        }
    }
}
