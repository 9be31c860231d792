/*
 * Timed stat buff run as an ISkillEffect. Setup binds the owner and stats, Apply picks the target
 * and resets the clock, and each Simulate tick advances time. After Delay it multiplies speed and
 * attack speed, sets damage and raises the applied event once. At Duration it flags itself for
 * removal, and Remove then undoes these changes.
 */
using System;
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.Domain.HeroInfo;

namespace PrileTia.Nornelia.BattleLogic.SkillEffects
{
    public class Buff : ISkillEffect
    {
        protected IHero Target;
        protected IHero Owner;
        protected byte AttackIndex;
        protected ushort EffectIndex;
        protected float TimePassed;
        protected bool Applied;
        
        public SkillEffectStats Stats { get; private set; }
        public bool WantsRemove { get; set; }
        public int TeamIndex { get;  set; }

        /// <summary>
        /// Multipliers as they stood right after this buff applied; Remove divides its factor back
        /// out only if nothing has changed them since.
        /// </summary>
        private float _expectedSpeedMul;
        private float _exprectedAttackSpeedMul;

        public void Setup(IHero owner, SkillEffectStats stats, byte attackIndex, ushort effectIndex)
        {
            this.Owner = owner;
            this.AttackIndex = attackIndex;
            this.EffectIndex = effectIndex;
            this.Stats = stats;
            TeamIndex = owner.TeamIndex;
        }

        public void Apply(IHero hero)
        {
            this.Target = hero;
            this.TimePassed = 0;
        }

        public virtual void Simulate(float deltaTime)
        {
            this.TimePassed += deltaTime;
            if (TimePassed > this.Stats.Delay && !Applied)
            {
                Applied = true;
                Target.SpeedMultiplier *= this.Stats.SpeedMultiplier;
                // Damage is assigned, not multiplied, so Remove resets it to 1 instead of
                // dividing.
                Target.DamageMultiplier = this.Stats.DamageMultiplier;
                Target.AttackSpeedMuliplier *= this.Stats.AttackSpeedMultiplier;
                Owner.Match.RaiseEffectAppliedEvent(Target.UniqueId, (ushort)Owner.Stats.HeroId, AttackIndex, EffectIndex, Owner.UniqueId);
                _expectedSpeedMul = Target.SpeedMultiplier;
                _exprectedAttackSpeedMul = Target.AttackSpeedMuliplier;
            }
            // Duration counts from Apply, not from the end of Delay: with a 1 s delay and a 3 s
            // duration, removal is flagged at 3 s, about 2 s after the buff applied.
            if (TimePassed >= this.Stats.Duration)
            {
                WantsRemove = true;
            }
        }

        public virtual void Remove()
        {
            if (Math.Abs(Target.SpeedMultiplier - _expectedSpeedMul) < 0.00001f)
            {
                Target.SpeedMultiplier /= Stats.SpeedMultiplier;
            }
            if (Math.Abs(Target.AttackSpeedMuliplier - _exprectedAttackSpeedMul) < float.Epsilon)
            {
                Target.AttackSpeedMuliplier /= Stats.AttackSpeedMultiplier;
            }
            Target.DamageMultiplier = 1;
            Stats = null;
        }
    }
}
