/*
 * A skill that runs a timed cycle once entered, and at each fraction listed in the stats' Hits it
 * spawns one object or hero per chosen lane. Setup caches the owner, match, spawn id and player
 * index, and reads an optional lane limit from the stats' Extra. Enter starts the cooldown and
 * counts a use. Simulate advances the cycle clock, calls SpawnObjects at each hit point and hands
 * control back to the owner once the cycle length is reached. With no lane limit, or one at least
 * as large as the map's lane count, every lane gets a spawn.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Battle;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Domain.HeroInfo;

namespace PrileTia.Nornelia.BattleLogic.Skills
{
    public class AllLanesSpawnExtra
    {
        /// <summary>
        /// Number of distinct lanes picked at random for each hit, used only when it is smaller
        /// than the map's lane count.
        /// </summary>
        public int LaneLimit;
    }

    public class AllLanesSpawn : ISkill
    {
        private IHero _owner;
        private byte _index;
        private HeroSkillStats _stats;
        private Match _match;
        private float _currentCycleTime;
        private float _cooldownStartTime;
        private int _useCount;
        private float _rangeSquared;
        private int _nextHitIndex;
        private int _spawnId;
        private int _playerIndex;

        AllLanesSpawnExtra _extra;
        public void Setup(byte index, HeroSkillStats stats, IHero owner)
        {
            _index = index;
            _owner = owner;
            _stats = stats;
            _match = owner.Match;
            _spawnId = stats.SpawnId;
            // Starting at float.MinValue makes the cooldown test in CanExecute pass on the first
            // use.
            _cooldownStartTime = float.MinValue;
            _rangeSquared = stats.Range * stats.Range;
            _playerIndex = _owner.PlayerIndex;

            if (stats.Extra != null)
            {
                // Round-tripping Extra through JSON turns whatever object shape it holds into the
                // typed class with LaneLimit.
                _extra = JsonConvert.DeserializeObject<AllLanesSpawnExtra>(JsonConvert.SerializeObject(_stats.Extra));
            }
        }

        public bool CanExecute()
        {
            // Ready when more than Cooldown seconds have passed since the last Enter and the use
            // cap is not reached; a MaxUses of 0 means uses are unlimited.
            return (_match.GetTimeSinceBattleStart() - _cooldownStartTime) > _stats.Cooldown && (_stats.MaxUses == 0 || _useCount < _stats.MaxUses);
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
            _cooldownStartTime = _match.GetTimeSinceBattleStart();
            _currentCycleTime = 0;
            _nextHitIndex = 0;
            _useCount++;
        }

        public void Simulate(float deltaTime)
        {
            _currentCycleTime += deltaTime;

            // Once the cycle clock reaches CycleLength, the owner moves on to its next state.
            if (_currentCycleTime >= _stats.CycleLength)
            {
                if (CanExecute())
                {
                    _owner.GotoNextState();
                }
                else
                {
                    _owner.GotoNextState();
                }
            }

            // Hits holds fractions of the cycle, so with CycleLength 2 and Hits [0.25, 0.5],
            // spawns fire once the clock passes 0.5 and 1.0 seconds. At most one hit is handled
            // per tick, and the index advances before spawning, so no hit repeats.
            if (_nextHitIndex < _stats.Hits.Count && _currentCycleTime > _stats.Hits[_nextHitIndex] * _stats.CycleLength)
            {
                _nextHitIndex++;

                SpawnObjects();
            }
        }

        public void SpawnObjects()
        {
            // Collects the lane indices to spawn in, each in the range 0 to LaneCount - 1.
            var lines = new List<int>(_match.Map.LaneCount);

            if (_extra!=null)
            {
                if (_extra.LaneLimit >= _match.Map.LaneCount)
                {
                    for (int laneIndex = 0; laneIndex < _match.Map.LaneCount; laneIndex++)
                    {
                        lines.Add(laneIndex);
                    }
                }
                else
                {
                    var ran = new Random();

                    // Draws lanes until LaneLimit distinct ones are found and discards repeats;
                    // for example, a limit of 2 on 3 lanes yields two different lanes in random
                    // order.
                    while (lines.Count < _extra.LaneLimit)
                    {
                        var lastLine = ran.Next(0, _match.Map.LaneCount);

                        if (!lines.Contains(lastLine))
                        {
                            lines.Add(lastLine);
                        }
                    }
                }
            }
            else
            {
                for (int laneIndex = 0; laneIndex < _match.Map.LaneCount; laneIndex++)
                {
                    lines.Add(laneIndex);
                }
            }

            for (int i = 0; i < lines.Count; i++)
            {
                switch (_stats.SpawnType)
                {
                    case BattleSpawnType.Hero:
                    {
                        // Heroes are spawned for the owner's player by id, without passing the
                        // owner or the skill slot.
                        _match.SpawnHeroById(_playerIndex, _spawnId, lines[i]);
                        break;
                    }
                    default:
                    {
                        // Other spawn types go through the owner and this skill's index; a null
                        // result skips that lane.
                        var spawned = _match.SpawnById(_owner, _index, _stats.SpawnType, _stats.SpawnId, lines[i]);

                        if (spawned == null)
                            break;

                        // Projectiles and traps are told their lane after spawning.
                        if (_stats.SpawnType == BattleSpawnType.Projectile)
                        {
                            var projectile = (PrileTia.Nornelia.BattleLogic.Projectiles.IProjectile)spawned;
                            projectile.LaneIndex = lines[i];
                        }

                        if (_stats.SpawnType == BattleSpawnType.Trap)
                        {
                            var trap = (PrileTia.Nornelia.BattleLogic.Traps.ITrap)spawned;
                            trap.LaneIndex = lines[i];
                        }

                        break;
                        }
                }
            }
        }

        public void Exit()
        {
        }

        public void Destroy()
        {
            // Drops the references so the skill holds nothing after destruction; it must not be
            // simulated afterwards.
            _stats = null;
            _owner = null;
            _match = null;
        }
    }
}
