/*
 * A skill that runs once per owner. When a Zeus owner has no active traps, or a Hades owner has no
 * remaining traps, and the owner is ready, the skill adds Damage to the opposing player's health
 * at each hit time and then flags the owner for removal.
 */
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.Domain.HeroInfo;
using PrileTia.Nornelia.Util;
using System.Collections.Generic;

namespace PrileTia.Nornelia.BattleLogic.Skills
{
    public class ZeusHealthDamage : ISkill
    {
        private IHero _owner;
        private byte _index;
        private HeroSkillStats _stats;
        private float _currentCycleTime;
        private int _nextHitIndex;
        private bool _hasExecuted = false;

        public void Setup(byte index, HeroSkillStats stats, IHero owner)
        {
            _index = index;
            _stats = stats;
            _owner = owner;
        }

        public bool CanExecute()
        {
            // Only one full cycle is ever allowed; _hasExecuted is set when that cycle ends.
            return !_hasExecuted;
        }

        public bool WantsExecute()
        {
            if(_owner is Zeus)
            {
                var zeus = (Zeus)_owner;
                return zeus.ActiveTraps == 0 && zeus.IsReady;
            }
            else if(_owner is Hades)
            {
                var hades = (Hades)_owner;
                return hades.RemainingTraps == 0 && hades.IsReady;
            }            

            // Any other owner type never casts this skill.
            return false;
        }

        public List<IHero> FindTargets()
        {
            return null;
        }

        public void Enter()
        {
            _currentCycleTime = 0;
        }

        public void Simulate(float deltaTime)
        {
            _currentCycleTime += deltaTime;

            if (_nextHitIndex < _stats.Hits.Count &&
                _currentCycleTime > _stats.Hits[_nextHitIndex] * _stats.CycleLength)
            {
                _nextHitIndex++;

                // The other player is at index 1 - PlayerIndex, which assumes two players with
                // indices 0 and 1: player 0 affects player 1. Health is not clamped here.
                _owner.Match.Players[1 - _owner.PlayerIndex].CurrentHealth += _stats.Damage;
            }

            // After the cycle, the skill is marked as used and the owner is flagged for removal.
            if (_currentCycleTime > _stats.CycleLength)
            {
                _hasExecuted = true;
                _owner.WantsRemove = true;
            }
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
