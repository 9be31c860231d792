/*
 * A spawn state that pushes its owner forward along its path by the fraction in the stats' Extra
 * LanePosition. It then waits SpawnDuration on the match clock, counted from Enter, before moving
 * on. Without Extra the offset stays zero and the position is unchanged.
 */
using Newtonsoft.Json;
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.BattleLogic.Skills;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Battle;

namespace PrileTia.Nornelia.BattleLogic.States
{
    public class IceDragonSpawnExTraInfo
    {
        public float LanePosition;
    }

    public class IceDragonSpawn : IState
    {
        private IHero _owner;

        private float _timePassed;
        private float _startTime;

        IceDragonSpawnExTraInfo _extra;
        float _lanePosMultiple;

        public void Setup(IHero owner)
        {
            _owner = owner;

            if (_owner.Stats.Extra!=null)
            {
                _extra = JsonConvert.DeserializeObject<IceDragonSpawnExTraInfo>(JsonConvert.SerializeObject(_owner.Stats.Extra));
                _lanePosMultiple = _extra.LanePosition;
            }

            // The offset is a path fraction added to the current position, so 0.3 plus 0.2 puts
            // the owner at 0.5; the world position is then recomputed to match.
            _owner.LanePosition+= _lanePosMultiple;
            _owner.WorldPosition = _owner.CurrentPath.GetPositionByPercentage(_owner.LanePosition);
            _owner.SetPosition(_owner.LanePosition);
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
            _timePassed = _owner.Match.GetTimeSinceBattleStartWithPause() - _startTime;

            if (_timePassed >= _owner.Stats.SpawnDuration)
                _owner.GotoNextState();
        }
    }
}
