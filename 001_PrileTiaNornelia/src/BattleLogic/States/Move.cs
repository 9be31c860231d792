using PrileTia.Nornelia.BattleLogic.Heroes;

namespace PrileTia.Nornelia.BattleLogic.States
{
    /// <summary>
    /// Walks the owner along its lane at Speed (lane fraction per second) times its speed
    /// multiplier, choosing the next state every tick so targets in reach stop it at once.
    /// </summary>
    public class Move : IState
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
            _owner.SetPosition(_owner.LanePosition + _owner.Speed * _owner.SpeedMultiplier * deltaTime);
            _owner.GotoNextState();
        }
    }
}
