/*
 * A spawn state that moves its owner onto the lane with index LaneCount, outside the ordinary
 * lanes. It places the owner at the point matching the far end of the opponent's path there. It
 * then waits the owner's SpawnDuration of summed tick time before going to the next state.
 */
using System.Linq;
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.BattleLogic.Skills;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Battle;

namespace PrileTia.Nornelia.BattleLogic.States {
    public class MiddleLaneSpawn : IState {
        private float _lanePos;
        private Vector3D _worldPos;

        private IHero _owner;

        private float _timePassed;
        private float _startTime;

        public void Setup( IHero owner ) {
            _owner = owner;
            var opponentPath = owner.Match.Map.Paths.FirstOrDefault( p => p.LaneIndex == owner.Match.Map.LaneCount && p.PlayerIndex == 1 - owner.PlayerIndex );
            
            _owner.SetPosition(_lanePos, _owner.Match.Map.LaneCount, true);
            // The end of the opponent's path, fraction 1, is turned into a world point and then
            // into a fraction of the owner's path with a tolerance of 0.01.
            _owner.SetPosition(owner.CurrentPath.GetPercentageWithPositionReversed(opponentPath.GetPositionByPercentage(1), 0.01f));
        }

        public void Enter() {
        }

        public void Exit() {
        }

        public void Destroy() {
        }

        public void Simulate( float deltaTime ) {
            _timePassed += deltaTime;

            if( _timePassed >= _owner.Stats.SpawnDuration )
                _owner.GotoNextState();
        }
    }
}
