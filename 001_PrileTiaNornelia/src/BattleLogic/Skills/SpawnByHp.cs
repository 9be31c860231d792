/*
 * Spawns an object from the owner once the owner's health fraction falls to a set threshold, and
 * can remove the owner afterwards. Setup reads RequirementHp and RemoveOwner from the stats' Extra
 * through a JSON round trip. CanExecute combines the use limit, the cooldown and the health test.
 * At each hit time Simulate spawns SpawnId in the owner's lane, with no target list.
 */
using Newtonsoft.Json;
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Domain.HeroInfo;
using System.Collections.Generic;

namespace PrileTia.Nornelia.BattleLogic.Skills
{
    internal class SpawnByHpExtraInfo
    {
        /// <summary>
        /// Compared with current health divided by stat health, so 0.5 triggers at half health or
        /// below.
        /// </summary>
        public float RequirementHp;
        public bool RemoveOwner;
    }

    public class SpawnByHP : ISkill
    {
        byte _index;
        HeroSkillStats _stats;
        IHero _owner;
        float _currentCycleTime;
        int _useCount;
        SpawnByHpExtraInfo _extra;
        float _cooldownStartTime;
        int _nextHitIndex;

        public void Setup(byte index, HeroSkillStats stats, IHero owner)
        {
            _index = index;
            _stats = stats;
            _owner = owner;
            if(stats.Extra != null)
                _extra = JsonConvert.DeserializeObject<SpawnByHpExtraInfo>(JsonConvert.SerializeObject(stats.Extra));
            _cooldownStartTime = float.MinValue;
        }

        public bool CanExecute()
        {
            // MaxUses 0 means there is no use limit. The float cast keeps the health ratio from
            // being cut to a whole number.
            return (_useCount < _stats.MaxUses || _stats.MaxUses == 0) && (_owner.Match.GetTimeSinceBattleStart() - _cooldownStartTime) > _stats.Cooldown && 
                (_owner.Health / (float)_owner.Stats.Health) <= _extra.RequirementHp;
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
            _useCount++;
            _currentCycleTime = 0;
            // The cooldown starts at the end of the cycle rather than at Enter. For example, with
            // CycleLength 2 and Cooldown 5, an Enter at time 10 allows the next use only after
            // time 17.
            _cooldownStartTime = _owner.Match.GetTimeSinceBattleStart() + _stats.CycleLength;
            _nextHitIndex = 0;
        }

        public void Simulate(float deltaTime)
        {
            _currentCycleTime += deltaTime;
            // There is no else here, so a hit time passed on the final tick still spawns after
            // GotoNextState.
            if(_currentCycleTime >= _stats.CycleLength)
            {
                _owner.GotoNextState();
            }

            if(_nextHitIndex < _stats.Hits.Count && _currentCycleTime > _stats.Hits[_nextHitIndex] *_stats.CycleLength)
            {
                _nextHitIndex++;
                SpawnObject();
                // The owner is only flagged for removal, and only after SpawnObject has already
                // used it as the spawn source.
                if (_owner != null && _extra.RemoveOwner)
                    _owner.WantsRemove = true;
            }
        }

        private void SpawnObject()
        {
            var newObject = _owner.Match.SpawnById(_owner, _index, _stats.SpawnType, _stats.SpawnId, _owner.LaneIndex, null, new Vector3D()); 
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
