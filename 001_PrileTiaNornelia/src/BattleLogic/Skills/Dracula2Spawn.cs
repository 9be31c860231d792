/*
 * Spawns copies of the skill's SpawnId object for the caster's player in lanes other than the
 * caster's own. The skill always wants to run, so only cooldown and MaxUses in CanExecute gate it.
 * Simulate fires each hit at its fraction of the cycle, and every hit calls SpawnObject, which
 * picks lanes using the optional lane limit and spawns one object per lane.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.HeroInfo;
using PrileTia.Nornelia.Log;

namespace PrileTia.Nornelia.BattleLogic.Skills
{
    public class Dracula2SpawnExtra
    {
        /// <summary>
        /// Read from the skill's Extra data. At or above the map's lane count every other lane is
        /// used; below it, LaneLimit − 1 random other lanes are chosen.
        /// </summary>
        public int LaneLimit;
    }  

    class Dracula2Spawn : ISkill
    {
        private IHero _owner;
        private HeroSkillStats _stats;
        private Match _match;

        private float _currentCycleTime;
        private float _cooldownStartTime;
        private int _useCount;
        private int _nextHitIndex;

        int _laneIndex;

        Dracula2SpawnExtra _extra;

        public void Setup(byte index, HeroSkillStats stats, IHero owner)
        {
            _owner = owner;
            _stats = stats;
            _match = owner.Match;
            // The lane is taken once at Setup, so later lane changes of the owner do not change
            // which lane is skipped.
            _laneIndex = owner.LaneIndex;
            _cooldownStartTime = float.MinValue;

            if (stats.Extra != null)
            {
                _extra = JsonConvert.DeserializeObject<Dracula2SpawnExtra>(JsonConvert.SerializeObject(_stats.Extra));
            }
        }

        public bool CanExecute()
        {
            return _match.GetTimeSinceBattleStart() - _cooldownStartTime > _stats.Cooldown && (_stats.MaxUses == 0 || _useCount < _stats.MaxUses);
        }

        public bool WantsExecute()
        {
            return true;
        }

        public void Enter()
        {
            _cooldownStartTime = _match.GetTimeSinceBattleStart();
            _currentCycleTime = 0;
            _nextHitIndex = 0;
            _useCount++;
        }

        public void Simulate(float deltaTime)
        {
            
            _currentCycleTime += deltaTime;

            if (_currentCycleTime >= _stats.CycleLength)
            {
                // Not followed by an else, so a hit due on the same tick still spawns after the
                // state change is requested.
                _owner.GotoNextState();
            }
            if (_nextHitIndex < _stats.Hits.Count && _currentCycleTime > _stats.Hits[_nextHitIndex]*_stats.CycleLength)
            {
                _nextHitIndex++;
                SpawnObject();
            }
        }

        void SpawnObject()
        {
            var lanes = new List<int>(_match.Map.LaneCount);
            if (_extra != null)
            {
                if (_extra.LaneLimit >= _match.Map.LaneCount)
                {
                    for (var laneIndex = 0; laneIndex < _match.Map.LaneCount; laneIndex++)
                    {
                        if (laneIndex != _laneIndex)
                        {
                            lanes.Add(laneIndex);
                        }
                    }
                }
                else
                {
                    // A new Random with a default seed is made on each call.
                    var rand = new System.Random();
                    // Draws until LaneLimit − 1 distinct lanes other than the caster's are found:
                    // with 5 lanes, LaneLimit 3 and the caster in lane 0, two of lanes 1 to 4 are
                    // picked.
                    while (lanes.Count < _extra.LaneLimit - 1)
                    {
                        int val = rand.Next(0, _match.Map.LaneCount);
                        if (!lanes.Contains(val) && val != _laneIndex)
                        {
                            lanes.Add(val);
                        }
                    }
                }
            }
            else
            {
                for (var laneIndex = 0; laneIndex < _match.Map.LaneCount; laneIndex++)
                {
                    if (laneIndex != _laneIndex)
                    {
                        lanes.Add(laneIndex);
                    }
                }
            }

            for (var i = 0; i < lanes.Count; i++)
            {
                _match.SpawnHeroById(_owner.PlayerIndex, _stats.SpawnId, lanes[i], false, 0, Vector3D.Zero, _owner, false, false);
            }

        }

        public void Exit()
        {
        }

        public void Destroy()
        {
            _stats = null;
            _owner = null;
            _match = null;
        }
    }
}
