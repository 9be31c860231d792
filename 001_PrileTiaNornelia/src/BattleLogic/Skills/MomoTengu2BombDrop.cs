/*
 * Once its owner stands at the lane end, spawns one unit per lane at lane position 1. It then
 * waits for the last spawned unit to die before spawning the next wave. Each wave counts as a use,
 * and the owner moves to its next state when the count reaches MaxUses.
 */
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.HeroInfo;
using System;

namespace PrileTia.Nornelia.BattleLogic.Skills
{
    public class MomoTengu2BombDrop : ISkill
    {
        private IHero _owner;
        private byte _index;
        private HeroSkillStats _stats;
        private int _useCount;
        private IHero _bomb;
        private Random _rng;
        private int _laneCount;

        public void Setup(byte index, HeroSkillStats stats, IHero owner)
        {
            _index = index;
            _stats = stats;
            _owner = owner;

            _rng = new Random((int)owner.Match.GetTimeSinceBattleStart());
            _laneCount = owner.Match.Map.LaneCount;
        }

        public bool CanExecute()
        {
            // A MaxUses of 0 makes this false, so the skill never runs.
            return _owner.LanePosition >= 0.99999f && _useCount < _stats.MaxUses;
        }

        public bool WantsExecute()
        {
            return true;
        }

        public void Enter()
        {
            SpawnBomb();
        }

        public void Simulate(float deltaTime)
        {

        }

        private void SpawnBomb()
        {
            if (_useCount == _stats.MaxUses)
                return;

            // Only the unit spawned on the last lane is kept in _bomb and watched. Example: 3
            // lanes with MaxUses 2 spawn three units on Enter, then three more when the lane 2
            // unit dies.
            for (byte i = 0; i < _laneCount; i++)
            {
                _bomb = (IHero)_owner.Match.SpawnById(_owner, i, _stats.SpawnType, _stats.SpawnId, -1, null, new Vector3D());
                _bomb.SetPosition(1.0f, i, true);
            }
           
            _bomb.OnStateChange += OnStateChange;
            _useCount++;
            if (_useCount == _stats.MaxUses)
            {
                _owner.GotoNextState();
            }
        }

        private void OnStateChange(Domain.Enum.HeroStatus heroStatus)
        {
            if (heroStatus == Domain.Enum.HeroStatus.Dead)
            {
                // Unsubscribes before SpawnBomb replaces _bomb, so the old unit no longer calls
                // back.
                _bomb.OnStateChange -= OnStateChange;
                SpawnBomb();
            }
        }

        public void Exit()
        {
            
        }

        public void Destroy()
        {
            if (_bomb != null && _bomb.OnStateChange != null)
                _bomb.OnStateChange -= OnStateChange;
        }
    }
}
