/*
 * Lets a hero answer an incoming magical or possess attack by sending that hit back to its
 * attacker. The owner's pre-hit event records the attacker, the attack stats and a delay, and
 * switches the owner to Undetectable immunity. WantsExecute turns true once that delay has passed.
 * Enter starts a cycle scaled by attack speed, and when it ends Simulate replays the recorded hit
 * on the attacker, restores the owner's immunity and moves the owner to its next state.
 */
using Newtonsoft.Json;
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Log;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrileTia.Nornelia.BattleLogic.Skills
{
    class Deflect : ISkill
    {
        ILogger Logger = LoggerManager.GetCurrentLogger();

        IHero _owner;
        Domain.HeroInfo.HeroSkillStats _stats;
        Match _match;

        float _currentCycleTime;
        float _cooldownStartTime;
        int _useCount;

        private bool _wantsExecute;
        private IHero _target;
        private Domain.HeroInfo.HeroSkillStats _srcStats;
        private byte _srcIndex;
        private bool _deflected;
        /// <summary>
        /// Seconds to wait after the pre-hit before WantsExecute reports true, measured from
        /// _etaCheckStartTime.
        /// </summary>
        private float _eta;
        private float _etaCheckStartTime;
        private byte _index;
        private float _cycleLenght;

        /// <summary>
        /// Set from Enter until the hit is returned; while it is set CanExecute refuses, so a
        /// second deflect cannot start mid-cycle.
        /// </summary>
        private bool _isDeflecting;

        DeflectExtraInfo _extra;

        public void Setup(byte index, Domain.HeroInfo.HeroSkillStats stats, IHero owner)
        {
            _index = index;
            _owner = owner;
            _stats = stats;
            _match = owner.Match;

            _owner.OnPreHitEvent += OwnerOnPreHitEvent;
            _owner.OnHitEvent += OwnerOnHitEvent;

            // float.MinValue makes the elapsed-time difference in CanExecute huge, so the first
            // use is not held back by cooldown.
            _cooldownStartTime = float.MinValue;

            // Round-tripping through JSON turns the loosely typed Extra object into a
            // DeflectExtraInfo.
            if (_stats.Extra != null)
                _extra = JsonConvert.DeserializeObject<DeflectExtraInfo>(JsonConvert.SerializeObject(_stats.Extra));
        }

        private void OwnerOnPreHitEvent(IHero hero, IHero attacker, int index, Domain.HeroInfo.HeroSkillStats heroSkillStats, float eta)
        {
            if (attacker.TeamIndex == hero.TeamIndex)
                return;

            if (heroSkillStats.Type == Domain.Enum.BattleAttackType.Unblockable)
                return;

            // Only Possess attacks or attacks carrying the Magical flag go on; Unblockable attacks
            // and hits from the owner's own team were already turned away above.
            if (heroSkillStats.Type != Domain.Enum.BattleAttackType.Possess &&
                (heroSkillStats.Type & Domain.Enum.BattleAttackType.Magical) == 0)
                return;

            if (!CanExecute())
                return;

            _owner.CurrentImmunity = Domain.Enum.BattleAttackType.Undetectable;
            _target = attacker;
            _srcStats = heroSkillStats;
            _srcIndex = (byte)index;
            _wantsExecute = true;
            // Starts the cycle early enough to finish as the hit lands: an eta of 2.0 with
            // CycleLength 0.5 waits 1.5 seconds. A further pre-hit before Enter overwrites the
            // recorded attacker and delay.
            _eta = eta - _stats.CycleLength;
            _etaCheckStartTime = _owner.Match.GetTimeSinceBattleStart();
            Logger.InfoFormat("Deflect Prehit {0}, eta {1}", heroSkillStats.Type, _eta);
            if (_owner is Perseus)
            {
                (_owner as Perseus).DeflecthEta = _eta;
                (_owner as Perseus).PendingDeflect = true;
            }
        }

        private void OwnerOnHitEvent(IHero hero, IHero attacker, int index, Domain.HeroInfo.HeroSkillStats heroSkillStats)
        {
        }

        public bool CanExecute()
        {
            // A MaxUses of zero means unlimited uses, and a stunned owner cannot deflect.
            return _match.GetTimeSinceBattleStart() - _cooldownStartTime > _stats.Cooldown &&
                   (_stats.MaxUses == 0 || _useCount < _stats.MaxUses) &&
                   _owner.CurrentState != Domain.Enum.HeroStatus.Stun && !_isDeflecting;
        }

        public bool WantsExecute()
        {
            var nReady = _owner.Match.GetTimeSinceBattleStart() - _etaCheckStartTime >= _eta;
            return _wantsExecute && nReady;
        }

        public List<IHero> FindTargets()
        {
            return null;
        }

        public void Enter()
        {
            if (_owner is Perseus)
            {
                (_owner as Perseus).PendingDeflect = false;
            }
            _deflected = false;
            _wantsExecute = false;
            _isDeflecting = true;
            _useCount++;
            // The cycle shrinks with attack speed: CycleLength 0.5 with a multiplier of 2 gives
            // 0.25 seconds.
            _cycleLenght = _stats.CycleLength / _owner.AttackSpeedMuliplier;

            _cooldownStartTime = _match.GetTimeSinceBattleStart();
            _currentCycleTime = 0;
        }

        public void Simulate(float deltaTime)
        {
            _currentCycleTime += deltaTime;

            if (_currentCycleTime >= _cycleLenght)
            {
                if (!_deflected)
                {
                    _deflected = true;
                    // Attackers whose HeroId is in the extra list take the hit with the owner as
                    // its source; any other attacker is hit with itself as the source.
                    if (_extra != null && _extra.SpecialHeroId.Contains(_target.Stats.HeroId))
                    {
                        _target.OnHit(_owner, _srcIndex, _srcStats);
                    }
                    else
                    {
                        _target.OnHit(_target, _srcIndex, _srcStats);
                    }
                    _isDeflecting = false;
                    // The owner's normal immunity is put back unless an UrielImmunity effect is
                    // applied, in which case CurrentImmunity is left as it is.
                    if((_owner.AppliedSkillEffectTypes & Domain.Enum.BattleSkillEffectType.UrielImmunity) == 0)
                        _owner.CurrentImmunity = _owner.Stats.Immunity;
                }
                _owner.GotoNextState();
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
