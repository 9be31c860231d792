/*
 * Area projectile that flies to a fixed point. Once it is there and its delay has run out, it hits
 * every active hero inside its collision radius that passes the skill's team, lane and visibility
 * filters. Init fixes the point from the first target or the given position and warns all targets
 * with PreHit. Simulate counts down the delay and moves. DealAreaDamage does the hits, raises one
 * projectile hit event and marks the projectile for removal.
 */
using System.Collections.Generic;
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Battle;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Domain.HeroInfo;

namespace PrileTia.Nornelia.BattleLogic.Projectiles
{
    public class AoeProjectile:IProjectile
    {
        private IHero _owner;
        private byte _index;
		protected Vector3D TargetLastPost;
        private HeroSkillStats _skillStats;
        private Match _match;
		/// <summary>
		/// Seconds left before detonation is allowed, starting from Stats.Delay; subclasses count
		/// it down as well.
		/// </summary>
		protected float RemainingTime;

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
        public Vector3D TargetPosition { get; set; }

        public AoeProjectile(ProjectileStats stats)
        {
            Stats = stats;
			RemainingTime = stats.Delay;
        }

        public virtual void Init(uint uniqueId, IHero owner, byte attackIndex, List<IHero> targets, int laneIndex, Vector3D worldPos)
        {
            UniqueId = uniqueId;
            PlayerIndex = owner.PlayerIndex;
            _owner = owner;
            _index = attackIndex;
            _skillStats = owner.Stats.Skills[attackIndex];
            _match = owner.Match;
            WorldPos = _owner.WorldPosition;

			if (targets != null && targets.Count > 0)
            {
                TargetLastPost = targets[0].WorldPosition;
                // Travel time at Stats.Speed to the first target, given to every target alike; 30
                // units at speed 15 gives 2 seconds.
                var eta = (TargetLastPost - WorldPos).Length / Stats.Speed;

				foreach (var target in targets) 
				{
					target.PreHit (_owner, _index, _skillStats, eta);
				}
            }
            else
            {
                TargetLastPost = worldPos;
            }

			// The destination is fixed here, so later movement of targets does not change it.
			TargetPosition = TargetLastPost;
        }

        public virtual void Simulate(float deltaTime)
        {
           	if(WantsRemove) return;

            var diff = TargetLastPost - WorldPos;
			var distLeft = diff.Length;

			RemainingTime -= deltaTime;

			// This check runs before the tick's move, so the blast fires one tick after arrival at
			// the earliest.
			if (distLeft < 1.0f && RemainingTime <= 0.00001f)
            {
                DealAreaDamage();
            }

			var step = Stats.Speed * deltaTime;
			// Snaps onto the destination when this step would reach or pass it, so the position
			// never overshoots.
			if (distLeft > step)
				WorldPos += diff / distLeft * step;
			else
				WorldPos = TargetLastPost;
        }

        protected void DealAreaDamage()
        {
            var sqCollisionRadius = Stats.CollisionRadius * Stats.CollisionRadius;
            for (int i = 0; i < _match.ActiveHeroes.Count; i++)
            {
                var hero = _match.ActiveHeroes[i];
                // Ally means the owner's own player, owner included; Team means the owner's team
                // without the owner; Enemy means any other team.
                bool teamMatch = _skillStats.TargetType == BattleTargetFilter.All
                    || ((hero == _owner) && (_skillStats.TargetType == BattleTargetFilter.Self))
                    || ((hero.PlayerIndex == _owner.PlayerIndex) && (_skillStats.TargetType == BattleTargetFilter.Ally))
                    || ((hero.TeamIndex == _owner.TeamIndex) && hero.UniqueId != _owner.UniqueId && (_skillStats.TargetType == BattleTargetFilter.Team))
                    || (hero.TeamIndex != _owner.TeamIndex && _skillStats.TargetType == BattleTargetFilter.Enemy);

                // Lanes are compared with the owner's lane, not the projectile's.
                bool laneMatch = _skillStats.LaneFilterType == BattleTargetLaneFilter.All
                    || (hero.LaneIndex == _owner.LaneIndex && _skillStats.LaneFilterType == BattleTargetLaneFilter.Same)
                    || (hero.LaneIndex != _owner.LaneIndex && _skillStats.LaneFilterType == BattleTargetLaneFilter.Different);

                // A hero is visible unless its invisibility covers every bit of this attack type.
                bool visibilityMatch = hero.CurrentInvisibility == BattleAttackType.None
                    || (hero.CurrentInvisibility != BattleAttackType.None && (hero.CurrentInvisibility & _skillStats.Type) != _skillStats.Type);

                // Squared distances avoid a square root: radius 2 gives 4, so a hero 1.9 away
                // (3.61) is hit and one exactly 2 away is not.
                bool isInRadius = ((hero.WorldPosition - WorldPos).LengthSquare < sqCollisionRadius);

                if (teamMatch && laneMatch && visibilityMatch && isInRadius)
                {
                    hero.OnHit(_owner, _index, _skillStats);
                }
            }
            // Raised once per blast, whether or not any hero was hit.
            _owner.Match.RaiseProjectileHitEvent(UniqueId, Stats, _owner.PlayerIndex);
            WantsRemove = true;
        }

        public void Destroy()
        {
            Stats = null;
            _owner = null;
            _match = null;
        }
    }
}
