/*
 * Flies in a straight line on the XZ plane from the owner, in a direction given as an angle in
 * degrees carried in worldPos.X. Each tick moves it Stats.Speed times deltaTime and adds that to
 * the flown distance. It then gathers eligible heroes not yet hit and hits every one that
 * overlaps, up to the MaxHits budget, raising one hit event per hero. Destroy spawns a follow-up
 * on the lane captured at Init when SpawnId is non-zero.
 */
using System;
using System.Collections.Generic;
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Battle;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Domain.HeroInfo;

namespace PrileTia.Nornelia.BattleLogic.Projectiles
{
    class DirectionFollowProjectile : IProjectile
    {

        public uint UniqueId { get; private set; }

        public bool WantsRemove { get; protected set; }

        public Vector3D WorldPos { get; set; }

        public ProjectileStats Stats { get; private set; }

        public int TeamIndex { get; set; }

        public int PlayerIndex { get; set; }

        public int LaneIndex { get; set; }

        public float Speed { get; set; }

        public bool IsOnLane { get; private set; }

        public float LanePosition { get; private set; }

        IHero Owner;
        HeroSkillStats skillStats;
        Match _match;
        List<IHero> _targets;
        List<IHero> _ignoreList;
        float _degree;
        int _maxHits;
        Vector3D _dir;
        Vector3D _endPos;
        byte _index;

        public DirectionFollowProjectile(ProjectileStats stats)
        {
            Stats = stats;
        }

        public void Init(uint uniqueId, IHero owner, byte attackIndex, List<IHero> targets, int laneIndex, Vector3D worldPos)
        {
            UniqueId = uniqueId;
            Owner = owner;
            _match = owner.Match;
            _index = attackIndex;

            // Start off at the hero
            LaneIndex = owner.LaneIndex;
            TeamIndex = owner.TeamIndex;
            PlayerIndex = owner.PlayerIndex;
            // Only the X component of worldPos is used, as an angle in degrees.
            _degree = worldPos.X;
            LanePosition = owner.LanePosition;
            WorldPos = owner.WorldPosition;
            skillStats = owner.Stats.Skills[attackIndex];

            _targets = new List<IHero>();
            _ignoreList = new List<IHero>();
            // MaxHits of 0 means no limit.
            _maxHits = Stats.MaxHits == 0 ? int.MaxValue : Stats.MaxHits;

            // An angle of 0 degrees gives direction (1, 0, 0).
            _dir = ConvertToXZ(_degree).Unit();
            _endPos = _dir * 100f;
        }

        private void FindTargets()
        {
            _targets.Clear();

            for (int i = 0; i < _match.ActiveHeroes.Count; i++)
            {
                var hero = _match.ActiveHeroes[i];

                // Team here includes the owner, and the lane filters compare with the owner's
                // current lane rather than the lane stored at Init.
                bool targetFilter = (skillStats.TargetType == BattleTargetFilter.All) ||
                    (hero == Owner && skillStats.TargetType == BattleTargetFilter.Self) ||
                    (hero.PlayerIndex == Owner.PlayerIndex && skillStats.TargetType == BattleTargetFilter.Ally) ||
                    ((hero.TeamIndex == Owner.TeamIndex && skillStats.TargetType == BattleTargetFilter.Team)) ||
                    (hero.TeamIndex != Owner.TeamIndex && skillStats.TargetType == BattleTargetFilter.Enemy);

                bool laneFilter =
                    (skillStats.LaneFilterType == BattleTargetLaneFilter.All) ||
                    (hero.LaneIndex == Owner.LaneIndex && skillStats.LaneFilterType == BattleTargetLaneFilter.Same) ||
                    (hero.LaneIndex != Owner.LaneIndex && skillStats.LaneFilterType == BattleTargetLaneFilter.Different);
                var res = hero.CurrentInvisibility == 0 || !((hero.CurrentInvisibility & skillStats.Type) == skillStats.Type);

                if (!_ignoreList.Contains(hero) && targetFilter && laneFilter && res)
                {
                    _targets.Add(hero);
                }

            }
        }

        /// <summary>
        /// Total distance flown, compared with MaxTravelDist in world units rather than as the path
        /// fraction used by the lane projectiles.
        /// </summary>
        private float _totalFlyDist;
        public void Simulate(float deltaTime)
        {

            WorldPos += _dir * Stats.Speed * deltaTime;
            _totalFlyDist += Stats.Speed * deltaTime;
            // Setting WantsRemove does not return, so hits are still tested on the final tick.
            if (_totalFlyDist > Stats.MaxTravelDist || _maxHits == 0)
            {
                WantsRemove = true;
            }

            FindTargets();

            for (int i = 0; i < _targets.Count; i++)
            {
                var target = _targets[i];
                // For a hit, squared distance minus the target's squared radius must be below the
                // projectile's squared radius: at distance 3 (9) with target radius 2 (4), the
                // value 5 is below 9 for a projectile radius of 3.
                if ((((target.WorldPosition - WorldPos).LengthSquare - target.Stats.CollisionRadius * target.Stats.CollisionRadius)) < (Stats.CollisionRadius) * (Stats.CollisionRadius))
                {
                    if (_maxHits == 0)
                        break;

                    // The hit happens at once, so PreHit gets zero delay just before OnHit.
                    target.PreHit(Owner, _index, skillStats, 0f);
                    // Ignoring the hero here keeps it out of every later FindTargets pass.
                    _ignoreList.Add(target);
                    target.OnHit(Owner, _index, skillStats);

                    _match.RaiseProjectileHitEvent(UniqueId, Stats, Owner.PlayerIndex);

                    _maxHits -= 1;
                }
            }
        }

        private Vector3D ConvertToXZ(float degree)
        {
            // Converts degrees to radians and maps cosine to X and sine to Z, leaving Y at 0.
            return new Vector3D((float)Math.Cos(degree * 3.14f / 180f), 0f, (float)Math.Sin(degree * 3.14f / 180f));
        }

        public void Destroy()
        {
            if (Stats.SpawnId != 0)
                _match.SpawnById(Owner, _index, Stats.SpawnType, Stats.SpawnId, LaneIndex, null, new Vector3D());

            Stats = null;
            Owner = null;
            _match = null;
            _ignoreList.Clear();
        }
    }
}
