/*
 * Contract for a hero skill with a check-then-run cycle: CanExecute and WantsExecute, then Enter,
 * Simulate and Exit. It has no access modifier, so it is internal.
 */
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.Domain.HeroInfo;

namespace PrileTia.Nornelia.BattleLogic.Skills
{
    interface ISkill
    {
        void Setup(byte index, HeroSkillStats stats, IHero owner);

        bool CanExecute();
        bool WantsExecute();
        void Enter();
        void Simulate(float deltaTime);
        void Exit();
        void Destroy();
    }
}
