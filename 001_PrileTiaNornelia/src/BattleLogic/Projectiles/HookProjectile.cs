/*
 * Homes on the first hero of the given list and ends in one of two ways: reaching it calls OnHit
 * and raises the hit event, while a null or dead target ends it without a hit. Both endings call
 * Owner.GotoNextState and set WantsRemove, and the guard at the top of Simulate stops any later
 * tick from repeating them.
 */
using System.Collections.Generic;
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Battle;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Domain.HeroInfo;

namespace PrileTia.Nornelia.BattleLogic.Projectiles
{
    public class HookProjectile : IProjectile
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
        IHero _target;
        byte _index;
        HeroSkillStats skillStats;
        Match _match;

        public HookProjectile(ProjectileStats stats)
        {
            Stats = stats;
        }

        public void Init(uint uniqueId, IHero owner, byte attackIndex, List<IHero> targets, int laneIndex, Vector3D worldPos)
        {
            UniqueId = uniqueId;
            Owner = owner;
            _match = owner.Match;

            // Start off at the hero
            laneIndex = owner.LaneIndex;
            TeamIndex = owner.TeamIndex;
            PlayerIndex = owner.PlayerIndex;
            LanePosition = owner.LanePosition;
            WorldPos = owner.WorldPosition;
            _index = attackIndex;
            // The list must hold at least one hero, or the indexer throws
            // ArgumentOutOfRangeException.
            _target = targets[0];
            skillStats = owner.Stats.Skills[_index];

            var dist = ((_target.WorldPosition - WorldPos).Length / Stats.Speed);
        }


        public void Simulate(float deltaTime)
        {
            if (WantsRemove)
                return;

            // Target is dead, remove yourself
            if (_target == null || _target.CurrentState == HeroStatus.Dead)
            {
                Owner.GotoNextState();
                WantsRemove = true;
                return;
            }

            // The target's position is read every tick, so the hook follows a moving hero.
            Vector3D dir = (_target.WorldPosition - WorldPos); // Dir towards target
            float distToTarget = dir.Length;

            WorldPos += dir.Unit() * Stats.Speed * deltaTime;

            // Contact uses the distance measured before this tick's move, so the hook hits once it
            // starts a tick within CollisionRadius of the target.
            if (distToTarget < Stats.CollisionRadius)
            {
                _target.OnHit(Owner, _index, skillStats);
                Owner.Match.RaiseProjectileHitEvent(UniqueId, Stats, Owner.PlayerIndex);
                Owner.GotoNextState();
                WantsRemove = true;
            }
        }

        /// <summary>
        /// Destroy spawns nothing; it only drops references.
        /// </summary>
        public void Destroy()
        {
            Stats = null;
            Owner = null;
            _match = null;
        }

    }
}
