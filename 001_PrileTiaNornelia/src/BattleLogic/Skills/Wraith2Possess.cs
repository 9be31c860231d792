/*
 * Changes possession so that the possessing hero is used up: when the target dies the owner is
 * flagged for removal, and the target may be cloned onto the owner's side. Setup reads optional
 * Wraith2PossessExtra settings from the stats' Extra data. ActivatePossess watches the target in
 * one of three ways: clone it at once and wait for the original's death; wait for a hero spawned
 * by a target that has a SpawnOnDeath skill and possess that hero; or wait for the target's death.
 * The owner is made resistant to everything at Enter and after each successful hit, and these
 * settings are reset only when no target is found.
 */
using Newtonsoft.Json;
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.BattleLogic.SkillEffects;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Domain.HeroInfo;

namespace PrileTia.Nornelia.BattleLogic.Skills
{
    public class Wraith2Possess : Possess
    {
        /// <summary>
        /// Null when the skill stats carry no Extra; ActivatePossess then makes no immediate
        /// clone and uses no extra deflect force.
        /// </summary>
        private Wraith2PossessExtra _extra;
        /// <summary>
        /// The same stats object as the base class holds, kept here because the base field is
        /// private.
        /// </summary>
        private HeroSkillStats _stats;
        /// <summary>
        /// Set after the first successful hit, so owner effects are cleared and applied only once
        /// per skill instance.
        /// </summary>
        private bool _applyHideMesh = false;

        public override void Setup(byte index, HeroSkillStats stats, IHero owner)
        {
            base.Setup(index, stats, owner);

            if (stats.Extra != null)
                _extra = JsonConvert.DeserializeObject<Wraith2PossessExtra>(JsonConvert.SerializeObject(stats.Extra));

            _stats = stats;
        }

        public override void Enter()
        {
            base.Enter();
            // The owner resists everything from the start of the cast, before any hit.
            _resistAll();
        }

        protected override void TargetOnStateChange(HeroStatus heroStatus)
        {
            if (heroStatus == HeroStatus.Dead)
            {
                Target.OnStateChange -= TargetOnStateChange;
                if (_extra != null && _extra.CloneTarget)
                    _cloneTarget(Target, (int)(Target.Stats.Health * _extra.CloneHPMultiplier));
                // The owner is removed, instead of returning to its path as in the base class.
                Owner.WantsRemove = true;
            }
        }

        /// <summary>
        /// Used after an immediate clone: the owner survives until the original target dies and is
        /// then removed.
        /// </summary>
        protected virtual void DetectTargetDead(HeroStatus heroStatus)
        {
            if (heroStatus == HeroStatus.Dead)
            {
                Target.OnStateChange -= DetectTargetDead;
                Owner.WantsRemove = true;
            }
        }

        protected virtual void OnHeroSpawnSucceed(object sender, BattleHeroSpawnSucceedEventArgs args)
        {
            IHero target = null;
            var targetPossess = Owner.Match.ActiveHeroes;
            foreach(var the in targetPossess)
            {
                // Accepts a hero only if its id matches the spawned one and it was spawned by the
                // current Target.
                if (args.OwnerId == Target.UniqueId && the.UniqueId == args.UniqueId)
                {
                    target = the;
                    break;
                }
            }
            if (target == null) return;

            // Unsubscribes once a match is found, so later spawns are ignored.
            Owner.Match.BattleHeroSpawnSucceed -= OnHeroSpawnSucceed;

            // Resetting the cycle time delays the stun check in Simulate by another full
            // CycleLength.
            _currentCycleTime = 0;
            Target = target;
            ActivatePossess(Target);
        }

        public override void Simulate(float deltaTime)
        {
            base.Simulate(deltaTime);

            // Once the cycle ends, the owner is put into Stun on every following tick.
            if (_currentCycleTime >= _stats.CycleLength)
                Owner.ChangeState(HeroStatus.Stun);
        }

        protected override void ActivatePossess(IHero hero)
        {
            if (hero != null)
            {
                // Immunity is set back to its stat value before OnHit, replacing the Undetectable
                // immunity set at Enter.
                Owner.CurrentImmunity = Owner.Stats.Immunity;

                var hit = hero.OnHit(Owner, _index, _stats);
                if (hit)
                {
                    Owner.CurrentEffectInvisibility = Owner.Stats.EffectImmunity;

                    if (_extra != null && _extra.ImmediateClone)
                    {
                        // The clone copies the target's current health, not its base health.
                        _cloneTarget(hero, hero.Health);
                        hero.OnStateChange += DetectTargetDead;
                    }
                    else
                    {
                        // Targets that spawn a hero on death are followed through the spawn event
                        // instead of through their own death.
                        if (_IsTargetSpawnHeroOnDeath(hero))
                        {
                            Owner.Match.BattleHeroSpawnSucceed += OnHeroSpawnSucceed;
                        }
                        else
                            hero.OnStateChange += TargetOnStateChange;
                    }

                    if (!_applyHideMesh)
                    {
                        _applyHideMesh = true;
                        // Existing effects on the owner are removed before this skill's owner
                        // effects are applied.
                        Owner.RemoveSkillEffects(-1);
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
                    }

                    _resistAll();
                }
                else
                {
                    // The value passed is minus the owner's health minus DeflectForce: health 100
                    // and force 50 give -150. With no Extra, the force is 0.
                    Owner.OnHit(hero, -Owner.Health - (_extra?.DeflectForce ?? 0));//deflect self with force when target is immune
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

        private bool _IsTargetSpawnHeroOnDeath(IHero hero)
        {
            var skills = hero.Stats.Skills;
            foreach (var s in skills)
            {
                // The skill class name must match exactly, including case.
                if (s.ClassName == "SpawnOnDeath")
                    return true;
            }
            return false;
        }

        private void _resistAll()
        {
            Owner.CurrentInvisibility = BattleAttackType.Undetectable;
            Owner.CurrentImmunity = BattleAttackType.Undetectable;
            Owner.CurrentEffectInvisibility = BattleSkillEffectType.All;
        }

        private void _resetInvisibility()
        {
            Owner.CurrentInvisibility = Owner.InitialInvisibility;
            Owner.CurrentImmunity = Owner.Stats.Immunity;
            Owner.CurrentEffectInvisibility = Owner.Stats.EffectImmunity;
        }

        private void _cloneTarget(IHero hero, int health)
        {
            var clone = Owner.Match.SpawnHeroById(Owner.PlayerIndex, hero.Stats.HeroId, hero.LaneIndex, false, 0, hero.WorldPosition, null, false, true);
            clone.Health = health;

            // The clone gets the Possess bit in both current and initial invisibility.
            // Possess-based skills whose Type is that bit then skip it, even after its
            // invisibility is reset.
            if ((clone.CurrentInvisibility & BattleAttackType.Possess) != BattleAttackType.Possess)
                clone.CurrentInvisibility |= BattleAttackType.Possess;

            if ((clone.InitialInvisibility & BattleAttackType.Possess) != BattleAttackType.Possess)
                clone.InitialInvisibility |= BattleAttackType.Possess;
        }
    }
}
