/*
 * Delayed knockback. Apply only stores the target. Once Delay passes, Simulate saves the target's
 * current immunity, sets it to Unblockable and raises the applied event. After Delay plus Duration
 * it pushes the target back along its lane, restores the immunity and flags removal. Remove also
 * restores it if the effect ends between those two points.
 */
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.HeroInfo;
using PrileTia.Nornelia.Domain.Enum;

namespace PrileTia.Nornelia.BattleLogic.SkillEffects
{
    public class Knockback : ISkillEffect
    {
        private float _timePassed;
        /// <summary>
        /// _switched marks the immunity as changed and _restored marks it as put back, so the saved
        /// value is restored at most once.
        /// </summary>
        private bool _switched;
        private bool _restored;
        private IHero _target;
        private BattleAttackType _oldImmunity;
        private IHero _owner;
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
        }

        public void Simulate(float deltaTime)
        {
            this._timePassed += deltaTime;
            if (this._timePassed >= this.Stats.Delay && !_switched)
            {
                this._switched = true;
                _oldImmunity = _target.CurrentImmunity;
                _target.CurrentImmunity = BattleAttackType.Unblockable;
                _owner.Match.RaiseEffectAppliedEvent(_target.UniqueId, (ushort)_owner.Stats.HeroId, _attackIndex, _effectIndex, _owner.UniqueId);
            }

            if(this._timePassed >= this.Stats.Duration + this.Stats.Delay)
            {
                if (_target != null)
                {
                    // Stats.Damage is read as distance in thousandths: 500 lowers LanePosition by
                    // 0.5. The push is skipped while the target carries TrollStun, but the
                    // immunity is still restored.
                    if ((_target.AppliedSkillEffectTypes & BattleSkillEffectType.TrollStun) == 0) _target.SetPosition(_target.LanePosition - (this.Stats.Damage / 1000f));
                    _target.CurrentImmunity = _oldImmunity;
                    _restored = true;
                }
            
                WantsRemove = true;
            }
        }



        public void Remove()
        {
            if (_switched && !_restored && _target != null)
            {
                _target.CurrentImmunity = _oldImmunity;
                _restored = true;
            }
            Stats = null;
        }
    }
}
