/*
 * Fear effect. Apply scales the target's speed, forces it into the Move state, stops it attacking
 * and raises the applied event at once. Each Simulate tick flags removal once the target's lane
 * position is at or below 0.00001, and Remove then restores speed and attacking.
 */
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.Domain.HeroInfo;
using PrileTia.Nornelia.Domain.Enum;

namespace PrileTia.Nornelia.BattleLogic.SkillEffects
{
    public class Fear : ISkillEffect
    {
        private IHero _target;
        private IHero _owner;
        private float _expectedSpeedMul;
        private byte _attackIndex;
        private ushort _effectIndex;

        public SkillEffectStats Stats { get; private set; }
        public bool WantsRemove { get; set; }
        public int TeamIndex { get; set; }


        public void Setup(IHero owner, SkillEffectStats stats, byte attackIndex, ushort effectIndex)
        {
            this._owner = owner;
            this._attackIndex = attackIndex;
            this._effectIndex = effectIndex;
            this.Stats = stats;
            TeamIndex = owner.TeamIndex;
        }

        public void Apply(IHero hero)
        {
            this._target = hero;
            // Saved before scaling so Remove can put back the exact earlier value instead of
            // dividing.
            _expectedSpeedMul = _target.SpeedMultiplier;
            this._target.SpeedMultiplier *= this.Stats.SpeedMultiplier;
            this._target.ChangeState(HeroStatus.Move);
            this._target.CanAttack = false;
            _owner.Match.RaiseEffectAppliedEvent(_target.UniqueId, (ushort)_owner.Stats.HeroId, _attackIndex, _effectIndex, _owner.UniqueId);
        }

        public void Simulate(float deltaTime)
        {
            this.WantsRemove = this._target.LanePosition <= 0.00001f;
        }

        public void Remove()
        {
            // Assigning the saved value also discards any speed changes other effects made while
            // fear was active.
            _target.SpeedMultiplier = _expectedSpeedMul;
            _target.CanAttack = true;
            Stats = null; 
            _target = null;
        }
    }
}
