/*
 * Contract for a skill effect: Setup binds its owner, stats and attack and effect indices, Apply
 * attaches it to a hero, Simulate steps it, and Remove ends it.
 */
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.Domain.HeroInfo;

namespace PrileTia.Nornelia.BattleLogic.SkillEffects
{
    public interface ISkillEffect
    {
        SkillEffectStats Stats { get; }
        bool WantsRemove { get; set; }
        int TeamIndex { get; set; }
        void Setup(IHero owner, SkillEffectStats stats, byte attackIndex, ushort effectIndex);

        void Apply(IHero hero);
        void Simulate(float deltaTime);
        void Remove();
    }
}
