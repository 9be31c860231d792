/*
 * Extends AoeProjectile so that, when Init received a target, each tick first copies that target's
 * current position into the inherited TargetLastPost and then runs the base step.
 */
using System.Collections.Generic;
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Battle;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Domain.HeroInfo;

namespace PrileTia.Nornelia.BattleLogic.Projectiles
{
    public class AoeTargetProjectile : AoeProjectile
    {
        private IHero _target;

        public AoeTargetProjectile(ProjectileStats stats) : base(stats)
        {
        }

        public override void Init(uint uniqueId, IHero owner, byte attackIndex, List<IHero> targets, int laneIndex, Vector3D worldPos)
        {
            base.Init(uniqueId, owner, attackIndex, targets, laneIndex, worldPos);

            // Only the first hero of the list is tracked; with a null or empty list TargetLastPost
            // is never refreshed here.
            if (targets != null && targets.Count > 0)
                _target = targets[0];
        }

        public override void Simulate(float deltaTime)
        {
            if (WantsRemove)
                return;

            if (_target != null)
                TargetLastPost = _target.WorldPosition;

            base.Simulate(deltaTime);
        }
    }
}
