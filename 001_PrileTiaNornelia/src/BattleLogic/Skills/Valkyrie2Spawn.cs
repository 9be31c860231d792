/*
 * Spawns objects during a timed cast. Setup builds a pool of lane indexes, Enter starts a cycle
 * and the cooldown clock, and Simulate fires one spawn for each entry in Hits as the cycle passes
 * that fraction. Each spawn takes a lane out of the pool, and nothing here refills it. When the
 * extra data sets Linked, spawned heroes are watched, and the owner is flagged for removal once
 * any of them dies; Destroy drops those subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Domain.HeroInfo;

namespace PrileTia.Nornelia.BattleLogic.Skills
{
    public class Valkyrie2Spawn : ISkill
    {
        private byte _index;
        private HeroSkillStats _stats;
        private IHero _owner;
        private float _currentCycleTime;
        private int _useCount;
    
        private Valkyrie2SpawnExtraInfo _extra;
        private List<int> _lanesList = new List<int>();
        private float _cooldownStartTime;
        private int _nextHitIndex;
        private readonly List<IHero> _linkedChildren = new List<IHero>();

        public void Setup(byte index, HeroSkillStats stats, IHero owner)
        {
            _index = index;
            _stats = stats;
            _owner = owner;
            // Extra is round-tripped through JSON to get the typed settings. Without Extra, _extra
            // stays null and every option reads as off.
            if(stats.Extra != null) _extra = JsonConvert.DeserializeObject<Valkyrie2SpawnExtraInfo>(JsonConvert.SerializeObject(stats.Extra));
            
            // On a map of 3 lanes with the owner in lane 1, ExculdeOwnerLane gives [0, 2];
            // otherwise the pool is [0, 1, 2].
            _lanesList = _extra != null && _extra.ExculdeOwnerLane ? Enumerable.Range(0, _owner.Match.Map.LaneCount).Where(i => i != _owner.LaneIndex).ToList() : Enumerable.Range(0, _owner.Match.Map.LaneCount).ToList();
            _cooldownStartTime = float.MinValue;
        }

        public bool CanExecute()
        {
            // Enter puts the cooldown start at the end of the cycle. Entering at 10 s with
            // CycleLength 2 and Cooldown 5 makes this true only after more than 17 s.
            return _useCount < _stats.MaxUses && _owner.Match.GetTimeSinceBattleStart() - _cooldownStartTime > _stats.Cooldown;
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
            _cooldownStartTime = _owner.Match.GetTimeSinceBattleStart() + _stats.CycleLength;
            _nextHitIndex = 0;
        }

        public void Simulate(float deltaTime)
        {
            _currentCycleTime += deltaTime;
        
            if (_currentCycleTime >= _stats.CycleLength)
            {
                _owner.GotoNextState();
            }

            // Hits holds fractions of the cycle, so with CycleLength 2 a hit of 0.5 fires once
            // more than 1 s has passed. At most one hit fires per tick, and this check still runs
            // on the tick that ends the cycle.
            if (_nextHitIndex < _stats.Hits.Count && _currentCycleTime > _stats.Hits[_nextHitIndex] * _stats.CycleLength)
            {
                _nextHitIndex++;
                SpawnObject();
            }
        }
    
        private void SpawnObject()
        {
            var rnd = new Random();
            var randomLaneIndex = _extra != null && _extra.RandomLane ? rnd.Next(0, _lanesList.Count) : _owner.LaneIndex;
            // Once the pool is empty, Next(0, 0) yields 0 and this returns, so later hits spawn
            // nothing.
            if (randomLaneIndex >= _lanesList.Count) return;
            var obj = _owner.Match.SpawnById(_owner, _index, _stats.SpawnType, _stats.SpawnId, _lanesList[randomLaneIndex]);
            _lanesList.RemoveAt(randomLaneIndex);

            if (_extra != null && _extra.Linked)
            {
                switch (_stats.SpawnType)
                {
                    case BattleSpawnType.Projectile:
                        break;
                    case BattleSpawnType.Trap:
                        break;
                    case BattleSpawnType.Hero:
                        var hero = (IHero) obj;
                        hero.OnStateChange += OnChildHeroStateChange;
                        _linkedChildren.Add(hero);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        private void OnChildHeroStateChange(HeroStatus heroStatus)
        {
            if (heroStatus == HeroStatus.Dead) _owner.WantsRemove = true;
        }

        public void Exit()
        {
        
        }

        public void Destroy()
        {
            foreach (IHero child in _linkedChildren)
            {
                child.OnStateChange -= OnChildHeroStateChange;
            }
            _linkedChildren.Clear();
            _owner = null;
            _stats = null;
        }
    }
}
