/*
 * A possession variant in which the owner resists detection, immunity and effects while casting
 * and while possessing, and pushes itself back when a hit fails. It reuses the base target search
 * and death handling, and overrides only Setup, Enter and ActivatePossess.
 */
using Newtonsoft.Json;
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.BattleLogic.SkillEffects;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Domain.HeroInfo;

namespace PrileTia.Nornelia.BattleLogic.Skills
{
    public class WraithPossessExtra
    {
        /// <summary>
        /// Added to the deflection value on a failed hit; when Extra is absent, 0 is used.
        /// </summary>
        public int DeflectForce;
    }

    public class WraithPossess : Possess
    {
        private HeroSkillStats _stats;
        /// <summary>
        /// Null when Extra is absent; the failed-hit path then uses no extra force.
        /// </summary>
        private WraithPossessExtra _extra;

        public override void Setup(byte index, HeroSkillStats stats, IHero owner)
        {
            base.Setup(index, stats, owner);
            if (stats.Extra != null)
                _extra = JsonConvert.DeserializeObject<WraithPossessExtra>(JsonConvert.SerializeObject(stats.Extra));

            _stats = stats;
        }

        public override void Enter()
        {
            base.Enter();
            _resistAll();
        }

        protected override void ActivatePossess(IHero target)
        {
            if (target != null)
            {
                var hit = target.OnHit(Owner, _index, _stats);
                if (hit)
                {
                    // Invisibility is reset before the effects are applied and set to full
                    // resistance again afterwards, so the owner ends the hit fully resistant.
                    _resetInvisibility();
                    target.OnStateChange += TargetOnStateChange;

                    for (ushort i = 0; i < _stats.Effects.Count; i++)
                    {
                        var stats = _stats.Effects[i];
                        if (!stats.ApplyToOwner) continue;
                        var activeEffect = Owner.ApplySkillEffect(Owner, _index, i, stats);
                        if (activeEffect != null)
                        {
                            if (activeEffect.Stats.Type == BattleSkillEffectType.WraithHideMesh)
                                _hideMeshEffect = activeEffect;
                        }
                    }
                    // Unlike the base class, a use is counted only when the hit lands.
                    _useCount++;                    
                    _resistAll();
                    Owner.ChangeState(HeroStatus.Stun);
                }
                else
                {
                    // Health 100 with DeflectForce 30 passes -130.
                    Owner.OnHit(target, -Owner.Health - (_extra?.DeflectForce ?? 0));//deflect self with force when target is immune
                    Owner.GotoNextState();
                }
            }
            else
            {
                // With no target, the resistances set at Enter are undone before the owner moves
                // on.
                _resetInvisibility();
                Owner.GotoNextState();
            }
        }

        void _resistAll()
        {
            Owner.CurrentInvisibility = BattleAttackType.Undetectable;
            Owner.CurrentImmunity = BattleAttackType.Undetectable;
            Owner.CurrentEffectInvisibility = BattleSkillEffectType.All;
        }

        void _resetInvisibility()
        {
            Owner.CurrentInvisibility = Owner.InitialInvisibility;
            Owner.CurrentImmunity = Owner.Stats.Immunity;
            Owner.CurrentEffectInvisibility = Owner.Stats.EffectImmunity;
        }

    }
}
