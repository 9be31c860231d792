/*
 * Spawns heroes for the owner's player one at a time into random lanes once a hit time in the
 * cycle has passed, until a set count is reached. Setup decodes interval and count from the stats'
 * Extra object, and Enter starts the cycle and counts a use. Simulate keeps the cycle clock and a
 * separate spawn-interval clock and calls SpawnObjects when both allow.
 */
using System;
using System.Collections.Generic;
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Domain.HeroInfo;
using PrileTia.Nornelia.Util;
using Newtonsoft.Json;

namespace PrileTia.Nornelia.BattleLogic.Skills
{
    public class IMP2SpawnerExtraInfo {
        public float GoodPercentage;
        public float SpawnedHeroAmount;
        public float SpawnInterval;
        public float IntroDuration;
    }

    public class IMP2Spawner : ISkill {

        Random _random = new Random();

        private IHero _owner;
        private byte _index;
        private HeroSkillStats _stats;
        private Match _match;
        private float _currentCycleTime;
        private float _cooldownStartTime;
        private int _useCount;
        private int _nextHitIndex;
        private int _spawnId;
        private IMP2SpawnerExtraInfo _extra;
        private float _currentInterval=0;
        private bool _isSpawn=false;
        private int _spawnIndex=0;

        public void Setup(byte index, HeroSkillStats stats, IHero owner) {
            _index = index;
            _owner = owner;
            _stats = stats;
            _match = owner.Match;
            _spawnId = stats.SpawnId;
            _cooldownStartTime = float.MinValue;
            if (stats.Extra != null){
                _extra = JsonConvert.DeserializeObject<IMP2SpawnerExtraInfo>(JsonConvert.SerializeObject(stats.Extra));
            }
        }

        public bool CanExecute() {
            // MaxUses of 0 means no use limit.
            return _match.GetTimeSinceBattleStart() - _cooldownStartTime > _stats.Cooldown && (_stats.MaxUses == 0 || _useCount < _stats.MaxUses);
        }

        public bool WantsExecute() {
            return true;
        }

        public List<IHero> FindTargets() {
            return null;
        }

        public void Enter() {
            _cooldownStartTime = _match.GetTimeSinceBattleStart();
            _currentCycleTime = 0.0f;
            _nextHitIndex = 0;
            ++_useCount;
        }

        public void Simulate(float deltaTime) {
            _currentCycleTime += deltaTime;
            _currentInterval += deltaTime;
            // At cycle end the owner moves to its next state in either branch.
            if (_currentCycleTime >= _stats.CycleLength) {
                if (CanExecute()) {
                    _owner.GotoNextState();
                } else
                    _owner.GotoNextState();
            }
            // Passing any hit time turns spawning on; _isSpawn is not cleared here, so spawning
            // goes on across later cycles.
            if (_nextHitIndex < _stats.Hits.Count && (double)_currentCycleTime > _stats.Hits[_nextHitIndex] * _stats.CycleLength) {
                ++_nextHitIndex;
                _isSpawn = true;
            }
            // One hero per SpawnInterval: with SpawnInterval 0.5 and SpawnedHeroAmount 3, three
            // heroes appear at least 0.5 seconds apart. Enter does not reset _spawnIndex, so the
            // count caps all uses together.
            if (_currentInterval > _extra.SpawnInterval && _spawnIndex < _extra.SpawnedHeroAmount && _isSpawn){
                _currentInterval=0;
                SpawnObjects();
            }
        }
        public void SpawnObjects()
        {
            // Random.Next excludes its upper bound, so the lane is one of 0 to LaneCount - 1.
            int laneIndex=_random.Next(0, _match.Map.LaneCount);
            switch (_stats.SpawnType)
            {
                case BattleSpawnType.Hero:

                    IHero hero =_match.SpawnHeroById(_owner.PlayerIndex, _spawnId, laneIndex);
                    _spawnIndex++;
                    break;
                // Other spawn types do nothing and do not count toward SpawnedHeroAmount.
                default:   
                    break;
            }
        }

        public void Exit() {
        }

        public void Destroy() {
            _stats = null;
            _owner = null;
            _match = null;
        }
    }
}
