/*
 * A final state that adds up tick time and flags the owner for removal once DeathDuration is
 * reached; it never moves to another state.
 */
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.BattleLogic.Skills;

namespace PrileTia.Nornelia.BattleLogic.States
{
    public class Death : IState
    {
        private IHero _owner;

        private float _timePassed;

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
            _timePassed += deltaTime;

            if (_timePassed >= _owner.Stats.DeathDuration)
            {
                // The flag is set again on every later tick, and acting on WantsRemove is left to
                // whatever reads it.
                _owner.WantsRemove = true;
            }
        }
    }
}
