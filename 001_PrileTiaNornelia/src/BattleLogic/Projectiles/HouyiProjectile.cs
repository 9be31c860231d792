/*
 * Area projectile that skips travel: Init puts it directly on the destination, and Simulate only
 * counts down the delay, then deals the area damage in place. After that WantsRemove is set, so
 * later ticks return at once.
 */
using System.Collections.Generic;
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Battle;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Domain.HeroInfo;
using PrileTia.Nornelia.Util;
using UnityEngine;

namespace PrileTia.Nornelia.BattleLogic.Projectiles
{
    public class HouyiProjectile : AoeProjectile
    {
        public HouyiProjectile(ProjectileStats stats) : base(stats)
        {
        }

        public override void Init(uint uniqueId, IHero owner, byte attackIndex, List<IHero> targets, int laneIndex, Vector3D worldPos)
        {
            base.Init(uniqueId, owner, attackIndex, targets, laneIndex, worldPos);
            WorldPos = TargetPosition;
        }

        public override void Simulate(float deltaTime)
        {
            if (WantsRemove) return;
            RemainingTime -= deltaTime;
            if (RemainingTime <= 0.00001f)
            {
                DealAreaDamage();
            }
        }
    }
}
