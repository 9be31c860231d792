/*
 * Contract for a hero state: Setup with its owner, then Enter, Simulate, Exit and Destroy.
 */
using PrileTia.Nornelia.BattleLogic.Heroes;

namespace PrileTia.Nornelia.BattleLogic.States
{
    public interface IState
    {
        void Setup(IHero owner);
        void Enter();
        void Exit();
        void Simulate(float deltaTime);
        void Destroy();
    }
}
