/*
 * Deals damage over time and can raise a new hero from its victim. Setup snapshots the owner's
 * match, player, lane and path, and reads a spawn description from the skill's Extra data. Apply
 * reports the effect and subscribes to the target's state. Simulate deals Stats.Damage every
 * Interval until Duration passes. If the target dies while still subscribed, the described hero is
 * spawned for the captured player and lane at the victim's spot.
 */
using Newtonsoft.Json;
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.Domain.Battle;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Domain.HeroInfo;

namespace PrileTia.Nornelia.BattleLogic.SkillEffects
{
    /// <summary>
    /// This is the typed form of the skill's Extra data: the kind of thing to spawn and its id.
    /// </summary>
    public class ZombieDOTInfo
    {
        public BattleSpawnType SpawnType;
        public int SpawnId;
    }

    public class ZombieDOT : ISkillEffect
    {
        public SkillEffectStats Stats { get; private set; }

        public bool WantsRemove { get; set; }

        public int TeamIndex { get; set; }

        private IHero _owner;

        private IHero _target;

        private float _currentInterval;

        private float _timePassed;

        private byte _attackIndex;

        private ushort _effectIndex;

        private Match _match;

        private HeroSkillStats _skillStats;

        private ZombieDOTInfo SpawnInfo;

        private int _playerIndex;

        private int _laneIndex;

        private PathInfo _currentPath;

        public void Setup(IHero owner, SkillEffectStats stats, byte attackIndex, ushort effectIndex)
        {
            _owner = owner;
            _match = owner.Match;
            _skillStats = owner.Stats.Skills[attackIndex];
            _attackIndex = attackIndex;
            _effectIndex = effectIndex;
            Stats = stats;
            TeamIndex = owner.TeamIndex;
            // These are captured now, so a spawn after the owner has died or moved still uses
            // these values.
            _playerIndex = _owner.PlayerIndex;
            _laneIndex = _owner.LaneIndex;
            _currentPath = owner.CurrentPath;
            if (_skillStats.Extra != null)
            {
                // Serializing Extra and deserializing it again turns whatever object it holds into
                // this typed class.
                SpawnInfo = JsonConvert.DeserializeObject<ZombieDOTInfo>(
                    JsonConvert.SerializeObject(_skillStats.Extra));
            }
        }

        public void Apply(IHero hero)
        {
            _target = hero;
            _currentInterval = 0.0f;
            _timePassed = 0.0f;
            _owner.Match.RaiseEffectAppliedEvent(_target.UniqueId, (ushort) _owner.Stats.HeroId,
                _attackIndex, _effectIndex, _owner.UniqueId);
            _target.OnStateChange += OnSpawnHeroOnDeath;
        }

        public void Simulate(float deltaTime)
        {
            if (WantsRemove)
                return;
            _currentInterval += deltaTime;
            _timePassed += deltaTime;
            // The duration check comes first, so the tick that ends the effect can still deal
            // damage.
            if (_timePassed > Stats.Duration)
            {
                WantsRemove = true;
            }

            // The interval counter resets to zero and drops any overshoot. With Interval 1 and 0.6
            // s ticks, hits land at 1.2 s and 2.4 s.
            if (_currentInterval >= Stats.Interval)
            {
                _currentInterval = 0.0f;
                _target.OnHit(_owner, Stats.Damage);
            }
        }

        private void OnSpawnHeroOnDeath(HeroStatus stats)
        {
            if (stats == HeroStatus.Dead && SpawnInfo != null)
            {
                // The percentage is measured on the owner's captured path, so the spawned hero
                // appears level with the victim on that player's path.
                float currentPathPercentage =
                    _target != null ? _currentPath.GetPercentageWithPosition(_target.WorldPosition) : 0;

                // Only the Hero spawn type does anything; other types skip the spawn but still
                // unsubscribe.
                switch (SpawnInfo.SpawnType)
                {
                    case BattleSpawnType.Hero:
                        IHero hero = _match.SpawnHeroById(_playerIndex, SpawnInfo.SpawnId, _laneIndex);
                        hero.SetPosition(currentPathPercentage);
                        break;
                }

                // Unsubscribing here means the spawn can happen only once.
                _target.OnStateChange -= OnSpawnHeroOnDeath;
            }
        }

        public void Remove()
        {
            if (_target != null)
            {
                _target.OnStateChange -= OnSpawnHeroOnDeath;
            }

            _owner = null;
            Stats = null;
        }
    }
}
