/*
 * A skill that moves its owner backwards along its current path at a fixed speed. It stops at the
 * position of its own player's artifact in the same lane, or at the start of the path if there is
 * no such artifact. The target is fixed once in Setup, so an artifact that appears or moves later
 * does not change it.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Battle;
using PrileTia.Nornelia.Domain.HeroInfo;

namespace PrileTia.Nornelia.BattleLogic.Skills
{
    public class BackwardsRun : ISkill
    {
        private IHero _owner;
        private HeroSkillStats _stats;
        private float _chargeSpeed;
        private float _targetPos;

        public void Setup(byte index, HeroSkillStats stats, IHero owner)
        {
            _owner = owner;
            _stats = stats;
            // Dividing by the path length turns the charge speed into path fraction per second,
            // the unit LanePosition uses.
            _chargeSpeed = stats.ChargeSpeed / owner.CurrentPath.Length;

            var artifact = _owner.Match.ActiveHeroes.Find(h => h is Artifact && h.LaneIndex == _owner.LaneIndex && h.PlayerIndex == _owner.PlayerIndex);

            if(artifact != null)
            {
                _targetPos = _owner.CurrentPath.GetPercentageWithPositionReversed(artifact.WorldPosition, 0.01f);
            }
            else
            {
                _targetPos = 0;
            }
        }

        public bool CanExecute()
        {
            return true;
        }

        public bool WantsExecute()
        {
            // The skill wants to run only while the owner is still ahead of the target.
            return _owner.LanePosition > _targetPos;
        }

        public List<IHero> FindTargets()
        {
            return null;
        }

        public void Enter()
        {
        }

        public void Simulate(float deltaTime)
        {
            // Reaching or passing the target ends the skill; otherwise the position drops by speed
            // times elapsed time.
            if(_owner.LanePosition <= _targetPos)
            {
                _owner.GotoNextState();
            }
            else
                _owner.SetPosition(_owner.LanePosition - _chargeSpeed * deltaTime);
        }

        public void Exit()
        {
        }

        public void Destroy()
        {
            _owner = null;
            _stats = null;
        }
    }
}
