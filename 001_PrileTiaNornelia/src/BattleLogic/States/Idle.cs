/*
 * A pass-through state that hands control to the owner's next state on the first tick it is
 * simulated.
 */
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.BattleLogic.Skills;

namespace PrileTia.Nornelia.BattleLogic.States
{
    public class Idle : IState
    {
        private IHero _owner;

        public void Setup(IHero owner)
        {
            _owner = owner;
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
            _owner.GotoNextState();
        }
    }
}
