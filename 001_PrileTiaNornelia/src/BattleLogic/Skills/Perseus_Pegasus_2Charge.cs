/*
 * Moves the owner along its lane path as a charge during which both its immunity and its
 * invisibility are set to Undetectable, and puts back the previous values afterwards. Setup turns
 * the stats' charge speed into a fraction of the current path per second. Each Simulate tick
 * advances the lane position by that fraction, scaled by the owner's speed multiplier, and hands
 * control to the owner's next state once the position reaches the end of the lane. Enter must run
 * before Exit, because Exit restores the values that Enter saved.
 */
using System;
using System.Collections.Generic;
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Domain.HeroInfo;

namespace PrileTia.Nornelia.BattleLogic.Skills
{
    public class Perseus_Pegasus_2Charge : ISkill
    {
        private IHero _owner;
        private HeroSkillStats _stats;
        private float _chargeSpeed;
        private float _currentCycleTime;
        private readonly List<IHero> _ignoreList = new List<IHero>();
        private float _rangeSquared;

        private byte _index;
        private BattleAttackType _oldImmunity;
        private BattleAttackType _oldInvisibility;

        private int _useCount;

        public void Setup(byte index, HeroSkillStats stats, IHero owner)
        {
            _index = index;
            _stats = stats;
            _owner = owner;
            // Dividing by the path length gives a speed in lane fractions per second, which
            // matches LanePosition and the end test near 1 in Simulate. For example, ChargeSpeed 6
            // on a path of length 12 covers 0.5 of the lane each second.
            _chargeSpeed = stats.ChargeSpeed/owner.CurrentPath.Length;
            _rangeSquared = stats.Range*_stats.Range;
        }

        public bool CanExecute()
        {
            // With MaxUses 0 the first charge is still allowed, because _useCount is 0, and later
            // charges are refused. Otherwise charges run while the count stays below MaxUses;
            // MaxUses 3 allows counts 0, 1 and 2.
            return _useCount == 0 || _useCount < _stats.MaxUses;
        }


        public bool WantsExecute()
        {
            return true;
        }

        public List<IHero> FindTargets()
        {
            return null;
        }

        public void Enter()
        {
            // The current values are saved so Exit can put them back. A second Enter before Exit
            // would overwrite the saved values with Undetectable.
            _oldImmunity = _owner.CurrentImmunity;
            _oldInvisibility = _owner.CurrentInvisibility;
            _owner.CurrentImmunity = BattleAttackType.Undetectable;
            _owner.CurrentInvisibility = BattleAttackType.Undetectable;
            _useCount++;
        }

        public void Simulate(float deltaTime)
        {
            _currentCycleTime += deltaTime;
            _owner.SetPosition(_owner.LanePosition + _chargeSpeed*_owner.SpeedMultiplier*deltaTime);
            // A threshold just below 1 ends the charge even when float steps never land exactly on
            // the end of the lane.
            if (_owner.LanePosition >= 0.99999f)
            {
                _owner.GotoNextState();
            }
        }

        public void Exit()
        {
            _owner.CurrentImmunity = _oldImmunity;
            _owner.CurrentInvisibility = _oldInvisibility;
        }

        public void Destroy()
        {
            _stats = null;
            _owner = null;
        }
    }
}
