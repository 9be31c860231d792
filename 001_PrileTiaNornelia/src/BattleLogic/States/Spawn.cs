/*
 * A plain spawn state that records the match time on Enter and moves to the next state once the
 * owner's SpawnDuration has passed since then.
 */
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.BattleLogic.Skills;

namespace PrileTia.Nornelia.BattleLogic.States
{
    public class Spawn : IState
    {
        private IHero _owner;

        private float _timePassed;
        private float _startTime;

        public void Setup(IHero owner)
        {
            _owner = owner;
        }

        public void Enter()
        {
            _startTime = _owner.Match.GetTimeSinceBattleStartWithPause();
        }

        public void Exit()
        {

        }

        public void Destroy()
        {
        }

        public void Simulate(float deltaTime)
        {
            // Elapsed time is read from the match clock rather than by summing deltaTime.
            _timePassed = _owner.Match.GetTimeSinceBattleStartWithPause() - _startTime;

            if (_timePassed >= _owner.Stats.SpawnDuration)
                _owner.GotoNextState();
        }
    }
}
