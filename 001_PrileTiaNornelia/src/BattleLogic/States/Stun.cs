/*
 * A state with no behaviour: it never moves the owner or calls GotoNextState, so it lasts until
 * something else changes the owner's state.
 */
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.BattleLogic.Skills;

namespace PrileTia.Nornelia.BattleLogic.States
{
    public class Stun : IState
    {
        public void Setup(IHero owner)
        {
        }

        public void Enter()
        {
        }

        public void Exit()
        {
        }

        public void Destroy()
        {
        }

        public void Simulate(float deltaTime)
        {
        }
    }
}
