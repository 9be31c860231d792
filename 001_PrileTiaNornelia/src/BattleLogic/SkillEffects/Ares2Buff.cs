/*
 * Damage-only variant of Buff: once the delay has passed, every tick rewrites the target's damage
 * multiplier, overwriting any other change to it, and the applied event is raised only on the
 * first such tick.
 */
using PrileTia.Nornelia.Domain.HeroInfo;
using PrileTia.Nornelia.BattleLogic.Heroes;

namespace PrileTia.Nornelia.BattleLogic.SkillEffects
{
    public class Ares2Buff : Buff
    {
        public override void Simulate(float deltaTime)
        {
            this.TimePassed += deltaTime;
            if(TimePassed > this.Stats.Delay)
            {
                Target.DamageMultiplier = this.Stats.DamageMultiplier;
                if (!Applied)
                {
                    Applied = true;
                    Owner.Match.RaiseEffectAppliedEvent(Target.UniqueId, (ushort)Owner.Stats.HeroId, AttackIndex, EffectIndex, Owner.UniqueId);
                }
            }
        }
    }
}
