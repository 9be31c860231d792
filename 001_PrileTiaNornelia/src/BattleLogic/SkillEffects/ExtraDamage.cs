/*
 * One-shot effect that deals bonus damage only to heroes whose HeroId appears in the effect's
 * Extra data. Setup turns Extra into an ExtraDamageExtra. Apply checks the hero, hits it with
 * Stats.Damage and raises the applied event, then flags itself for removal whatever the outcome,
 * and Simulate does nothing.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.Domain.HeroInfo;

namespace PrileTia.Nornelia.BattleLogic.SkillEffects
{   
    public class ExtraDamageExtra
    {
        public List<int> HeroId; 
    }
    
    public class ExtraDamage : ISkillEffect
    {
        private IHero _owner;
        private byte _attackIndex;
        private ushort _effectIndex;
        public SkillEffectStats Stats { get; private set; }
        public bool WantsRemove { get; set; }
        public int TeamIndex { get;  set; }

        private ExtraDamageExtra _extra;

        public void Setup(IHero owner, SkillEffectStats stats, byte attackIndex, ushort effectIndex)
        {
            this.Stats = stats;
            _owner = owner;
            _attackIndex = attackIndex;
            _effectIndex = effectIndex;
            TeamIndex = owner.TeamIndex;

            if (stats.Extra != null)
            {
                // Round-trips Extra through JSON so an untyped object becomes the typed id list.
                _extra = JsonConvert.DeserializeObject<ExtraDamageExtra>(JsonConvert.SerializeObject(Stats.Extra));
            }
        }

        public void Apply(IHero hero)
        {
            if (_extra.HeroId.Contains(hero.Stats.HeroId))
            {
                hero.OnHit(_owner, Stats.Damage);
                _owner.Match.RaiseEffectAppliedEvent(hero.UniqueId, (ushort) _owner.Stats.HeroId, _attackIndex, _effectIndex, _owner.UniqueId);   
            }

            // Set whether or not the hero was listed, so the effect is flagged for removal right
            // after its single Apply.
            WantsRemove = true;
        }

        public void Simulate(float deltaTime)
        {
        }

        public void Remove()
        {
            _owner = null;
        }
    }
}
