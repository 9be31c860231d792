/*
 * Builds a whole chain of heroes in Init and then flies through them one by one. Detect filters
 * the active heroes and picks the one nearest the owner within skill range. It then repeatedly
 * takes the candidate nearest the current link within MaxTravelDist, removing each pick so no hero
 * is listed twice. Simulate homes on Targets[0], calls OnHit when close enough, drops it from the
 * list and announces the next one with PreHit. It asks for removal once the list is empty.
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
    class ChainProjectile : IProjectile
    {
        public ProjectileStats Stats { get; private set; }
        public uint UniqueId { get; private set; }

        public int TeamIndex { get; set; }
        public int PlayerIndex { get; set; }
        public int LaneIndex { get; set; }
        public float Speed { get; set; }
        public float LanePosition { get; private set; }
        public bool WantsRemove { get; private set; }
        public bool IsOnLane { get; private set; }
        public Vector3D WorldPos { get; set; }

        private IHero _owner;
        private byte _index;
        private HeroSkillStats _skillStats;
        private Match _match;
        private Vector3D _targetLastPost;
        public List<IHero> Targets;
        private IHero _target;

        public ChainProjectile(ProjectileStats stats)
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
            // Unlike the lane projectiles, this one starts at the given worldPos rather than at
            // the owner's position.
            WorldPos = worldPos;

            // Detect runs once here, so the chain is fixed at launch; if it finds nobody, Targets
            // is empty and the first Simulate asks for removal.
            Detect();
            if (Targets.Count > 0)
            {
                _target = Targets[0];
                // The delay passed to PreHit is straight-line distance over speed, e.g. 12 units
                // at speed 6 gives 2.
                _target.PreHit(_owner, _index, _skillStats, (_target.WorldPosition - WorldPos).Length / Stats.Speed);
            }
        }

        private void Detect()
        {
            var owner       = _owner;
            var type        = _skillStats.Type;
            var targetType  = _skillStats.TargetType;

            // Find potential targets
            List<IHero> potentialTargets = new List<IHero>();
            for (int i = 0; i < _match.ActiveHeroes.Count; i++)
            {
                var hero = _match.ActiveHeroes[i];

                bool targetFilter = false;
                switch (targetType)
                {
                    case BattleTargetFilter.All: targetFilter = true; break;
                    case BattleTargetFilter.Enemy: targetFilter = hero.TeamIndex != owner.TeamIndex; break;
                    // Here Ally and Team exclude the owner by reference, and AllExceptSelf is also
                    // accepted.
                    case BattleTargetFilter.Ally: targetFilter = hero.PlayerIndex == owner.PlayerIndex && hero != _owner; break;
                    case BattleTargetFilter.Self: targetFilter = hero == owner; break;
                    case BattleTargetFilter.Team: targetFilter = hero.TeamIndex == owner.TeamIndex && hero != _owner; break;
                    // AllExceptSelf matches every hero other than the owner.
                    case BattleTargetFilter.AllExceptSelf:
                        targetFilter = hero != owner;
                        break;
                }

                if (!targetFilter)
                    continue;

                // A hero is skipped only when its invisibility flags include every bit of the
                // skill Type.
                var res = hero.CurrentInvisibility == 0 || !((hero.CurrentInvisibility & type) == type);

                if (!res)
                    continue;

                potentialTargets.Add(hero);
            }

            // The first pick is measured from the owner with the skill range and the owner's
            // collision radius; later links use the projectile's MaxTravelDist and
            // CollisionRadius.
            var firstRange = _skillStats.Range * _skillStats.Range;
            var firstRadius = _owner.Stats.CollisionRadius * _owner.Stats.CollisionRadius;

            var firstTarget = FindNearestTarget(potentialTargets, firstRadius, firstRange, owner.WorldPosition);

            Targets = new List<IHero>();

            var detectRange = Stats.MaxTravelDist * Stats.MaxTravelDist;
            var radiusSq = Stats.CollisionRadius * Stats.CollisionRadius;

            // Chain!
            IHero currentTarget = firstTarget;
            // The first target is not added directly. It stays in the candidate list, so the first
            // search from its own position scores it as zero distance minus both radii and picks
            // it unless another candidate scores lower, or equal and later in the list. Each pass
            // removes one candidate, so the loop ends once none is within range.
            while (currentTarget != null)
            {
                IHero nextTarget = FindNearestTarget(potentialTargets, radiusSq, detectRange, currentTarget.WorldPosition);

                if (nextTarget != null)
                {
                    Targets.Add(nextTarget);

                    // No more duplicates
                    potentialTargets.Remove(nextTarget);
                }

                currentTarget = nextTarget;
            }

        }

        /// <summary>
        /// Scores each candidate as squared centre distance minus radiusSq minus the candidate's
        /// squared radius, and returns the lowest score not above detectRangeSq, or null. For
        /// example, distance 10 (100) with radiusSq 4 and candidate radius 2 (4) scores 92, which a
        /// range of 10 (100) accepts. With equal scores the later candidate wins.
        /// </summary>
        private IHero FindNearestTarget(List<IHero> potentialTargets, float radiusSq, float detectRangeSq, Vector3D distCheckOrigin)
        {
            IHero nearestTarget = null;
            float minDist = float.MaxValue;

            for (int i = 0; i < potentialTargets.Count; i++)
            {
                var curr = potentialTargets[i];

                float dist = (curr.WorldPosition - distCheckOrigin).LengthSquare - radiusSq - curr.Stats.CollisionRadius * curr.Stats.CollisionRadius;

                if (dist <= detectRangeSq && dist <= minDist)
                {
                    minDist = dist;
                    nearestTarget = curr;
                }
            }

            return nearestTarget;
        }

        public void Simulate(float deltaTime)
        {
            if (_target == null || Targets.Count == 0)
            {
                WantsRemove = true;
                return;
            }

            // The target's position is read each tick, so the projectile follows a moving hero.
            _targetLastPost = _target.WorldPosition;

            Vector3D dir = _targetLastPost - WorldPos;
            var distToTarget = dir.Length;

            WorldPos += dir.Unit() * Stats.Speed * deltaTime;

            // Contact is tested with the distance from before this tick's move.
            if (distToTarget < Stats.CollisionRadius)
            {
                if (_target != null)
                {
                    Targets.Remove(_target);
                    _target.OnHit(_owner, _index, _skillStats);
                }

                if (Targets.Count > 0)
                {
                    _target = Targets[0];
                    _target.PreHit(_owner, _index, _skillStats, (_target.WorldPosition - WorldPos).Length / Stats.Speed);
                }
                else
                    WantsRemove = true;
            }
        }

        public void Destroy()
        {
            Stats = null;
            _owner = null;
            _match = null;
        }
    }
}
