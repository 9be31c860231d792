/*
 * Runs a timed minion-spawning cast. Setup caches the owner, the match and a cycle length scaled
 * by attack speed. CanExecute checks life, cooldown and a use cap, and Enter restarts the timer
 * and counts a use. Simulate fires one spawn per listed hit fraction, using the spawn id for the
 * faction of the first hero the owner's player chose. Setup must run before the other methods.
 */
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Domain.HeroInfo;
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.UserType;
using Newtonsoft.Json;

namespace PrileTia.Nornelia.BattleLogic.Skills
{
    public class MinionSpawningExtra
    {
        public int HeavenSpawn;
        public int HellSpawn;
    }

    public class MinionSpawning : ISkill
    {
        HeroSkillStats _stats;
        IHero _owner;
        Match _match;

        float _cooldownStartTime;
        float _currentCycleTime;
        byte _index;
        private int _nextHitIndex;
        float _cycleLenght;
        int _useCount;
        MinionSpawningExtra _extra;

        public void Setup(byte index, HeroSkillStats stats, IHero owner)
        {
            _index = index;
            _stats = stats;
            _owner = owner;
            _match = owner.Match;

            // Starting at float.MinValue makes the elapsed-time term huge, so cooldown does not
            // block the first cast.
            _cooldownStartTime = float.MinValue;
            // Fixed at Setup: CycleLength 2 with multiplier 1.25 gives 1.6 seconds, and later
            // multiplier changes don't reach this skill.
            _cycleLenght = stats.CycleLength / owner.AttackSpeedMuliplier;
            // Extra is bound to MinionSpawningExtra by a JSON round trip; without Extra, _extra
            // stays null.
            if (_stats.Extra != null)
                _extra = JsonConvert.DeserializeObject<MinionSpawningExtra>(JsonConvert.SerializeObject(_stats.Extra));
        }

        public bool CanExecute()
        {
            // A MaxUses of 0 means no cap on the number of uses.
            return _owner.CurrentState != HeroStatus.Dead && _owner.Health > 0 && _match.GetTimeSinceBattleStart() - _cooldownStartTime > _stats.Cooldown && (_stats.MaxUses == 0 || _useCount < _stats.MaxUses);
        }

        public virtual bool WantsExecute()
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
            if (_currentCycleTime >= _cycleLenght)
            {
                _owner.GotoNextState();
            }
            
            // Hits are fractions of the cycle: with a 1.6 s cycle and Hits [0.5], the spawn fires
            // once time passes 0.8 s. At most one hit fires per call, and this check still runs in
            // the call that reached the cycle end.
            if (_nextHitIndex < _stats.Hits.Count && _currentCycleTime > _stats.Hits[_nextHitIndex] * _cycleLenght)
            {
                _nextHitIndex++;
                // Only HEAVEN and HELL map to a spawn id; any other faction spawns nothing, though
                // the hit index still advances.
                Faction playerFaction = _match.GetPlayer(_owner.PlayerIndex).ChosenHeroes[0].Faction;
                if (playerFaction == Faction.HEAVEN)
                {
                    _match.SpawnById(_owner, _index, _stats.SpawnType, _extra.HeavenSpawn);
                }
                else if (playerFaction == Faction.HELL)
                {
                    _match.SpawnById(_owner, _index, _stats.SpawnType, _extra.HellSpawn);
                }
            }
        }

        public void Exit()
        {
        }

        public void Destroy()
        {
            _owner = null;
            _stats = null;
            _match = null;
        }
    }
}
