/*
 * A spawn state that places its owner at the point on its own path matching its player's artifact
 * in the same lane. It then holds the owner for the owner's SpawnDuration before moving to the
 * next state. Setup computes the lane and world positions, Enter applies them and marks the owner
 * dirty, and Simulate measures time on the match clock starting from Setup.
 */
using System.Linq;
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.BattleLogic.Skills;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Battle;

namespace PrileTia.Nornelia.BattleLogic.States
{
    public class ArtifactGuardSpawn : IState
    {
        private float _lanePos;
        private Vector3D _worldPos;

        private IHero _owner;

        private float _timePassed;
        private float _startTime;

        public void Setup(IHero owner)
        {
            _owner = owner;

            // Finds the other player's path in this lane; with player indices 0 and 1, the
            // expression 1 - index picks the opponent.
            var opponentPath = owner.Match.Map.Paths.FirstOrDefault(p => p.LaneIndex == owner.LaneIndex && p.PlayerIndex == 1 - owner.PlayerIndex);

            var heroes = owner.Match.ActiveHeroes;

            foreach (var hero in heroes)
            {
                if (hero.LaneIndex == owner.LaneIndex && hero.PlayerIndex == owner.PlayerIndex && hero is Artifact)
                {
                    // The artifact's spot is found as a fraction of the opponent's path, turned
                    // into a world point, and then converted to a fraction of the owner's path
                    // with a tolerance of 0.01.
                    var p = opponentPath.GetPercentageWithPositionReversed(hero.WorldPosition, 0.01f);
                    
                    _lanePos = owner.CurrentPath.GetPercentageWithPositionReversed(opponentPath.GetPositionByPercentage(p), 0.01f);
                    
                    break;
                }
            }

            _worldPos = owner.CurrentPath.GetPositionByPercentage(_lanePos);

            _startTime = _owner.Match.GetTimeSinceBattleStartWithPause();
        }

        public void Enter()
        {
            _owner.LanePosition = _lanePos;
            _owner.WorldPosition = _worldPos;

            _owner.IsDirty = true;
        }

        public void Exit()
        {

        }

        public void Destroy()
        {
        }

        public void Simulate(float deltaTime)
        {
            // Time is counted from Setup, not Enter, so any delay between the two shortens the
            // visible spawn.
            _timePassed = _owner.Match.GetTimeSinceBattleStartWithPause() - _startTime;

            if (_timePassed >= _owner.Stats.SpawnDuration)
                _owner.GotoNextState();
        }
    }
}
