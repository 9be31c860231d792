/*
 * Brings the owner back after its health drops to zero, a limited number of times, and holds a
 * revival period before returning control. Setup reads ReviveHP from the stats' Extra and marks
 * the owner as able to revive. Enter clears positive and negative effects, applies the owner
 * effect immunity and sets health. If the owner dies again during the period, Simulate ends it and
 * blocks all later revivals; otherwise, after CycleLength it restores normal immunity and full
 * health.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Domain.HeroInfo;

namespace PrileTia.Nornelia.BattleLogic.Skills
{
    public class ReviveExtra
    {
        /// <summary>
        /// Health set on Enter; zero or less falls back to the owner's full stat health.
        /// </summary>
        public int ReviveHP;
    }

    public class Revive : ISkill
    {
        private HeroSkillStats _stats;
        private IHero _owner;
        private int _useCount;
        private float _currentTime;
        private ReviveExtra _extra;

        public void Setup(byte index, HeroSkillStats stats, IHero owner)
        {
            _stats = stats;
            _owner = owner;
            _useCount = 0;
            // The JSON round trip turns whatever object Extra holds into the typed class, and
            // fields that are absent stay 0.
            _extra = JsonConvert.DeserializeObject<ReviveExtra>(JsonConvert.SerializeObject(_stats.Extra));
            _owner.CanRevive = true;
        }

        public bool CanExecute()
        {
            // MaxUses 0 allows unlimited revivals, as long as CanRevive stays true.
            return _owner.CanRevive && _owner.Health <= 0 && (_stats.MaxUses == 0 || _useCount < _stats.MaxUses);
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
            _currentTime = 0f;
            _owner.RemoveSkillEffects(BattleSkillEffectType.Positive | BattleSkillEffectType.Negative);
            _owner.CurrentEffectInvisibility = _stats.OwnerEffectImmunity;
            _owner.Health = _extra != null && _extra.ReviveHP > 0 ? _extra.ReviveHP : _owner.Stats.Health;
        }

        public void Simulate(float deltaTime)
        {
            if (_owner.Health <= 0)
            {
                _die();
            }
            else
            {
                _currentTime += deltaTime;
                if (_currentTime >= _stats.CycleLength)
                    _revive();
            }
        }

        private void _revive()
        {
            _owner.CurrentEffectInvisibility = _owner.Stats.EffectImmunity;
            // Health is restored to the full stat value at the end, even when ReviveHP gave less
            // on Enter.
            _owner.Health = _owner.Stats.Health;
            _owner.GotoNextState();
        }

        private void _die()
        {
            // Clearing CanRevive blocks CanExecute from then on, which matters for MaxUses 0,
            // where the count alone would never stop it.
            _useCount = _stats.MaxUses;
            _owner.CanRevive = false;
            _owner.GotoNextState();
        }

        public void Exit()
        {
            // Effect immunity is reset on any exit, including one caused by another state change
            // rather than by _revive or _die.
            _owner.CurrentEffectInvisibility = _owner.Stats.EffectImmunity;
        }

        public void Destroy()
        {
            _stats = null;
            _owner = null;
        }
    }
}
