/*
 * Picks the nearest hero in reach as a captive once per cast. CanExecute requires no current
 * captive, a use left under MaxUses, and an elapsed cooldown. Enter counts the use, starts the
 * cooldown and picks the closest hero that CanAttack accepts. At each scheduled hit, Simulate
 * picks the closest hero again and applies OnHit unless it is immune. A successful hit makes the
 * captive Undetectable and watches its state so its death frees the slot, and a follow-up spawn
 * can be placed ahead of the owner. Any owner state change also clears the captive.
 */
using System;
using System.Collections.Generic;
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Domain.HeroInfo;
using PrileTia.Nornelia.Log;

namespace PrileTia.Nornelia.BattleLogic.Skills
{
    public class Chomp : ISkill
    {
        private byte _index;
        private IHero _owner;
        private HeroSkillStats _stats;

        /// <summary>
        /// While non-null, it blocks CanExecute. It is cleared at the start of each hit, by the
        /// captive's death, and by any owner state change.
        /// </summary>
        private IHero _captive;

        private float _rangeSquare;

        //in milisecond
        private float _currentCycleTime;

        private float _cooldownStartTime;

        /// <summary>
        /// Casts made so far, compared with MaxUses; Enter increments it.
        /// </summary>
        private int _useCount;

        private int _nextHitIndex;

        public void Setup(byte index, HeroSkillStats stats, IHero owner)
        {
            _index = index;
            this._owner = owner;
            _stats = stats;
            _rangeSquare = stats.Range * stats.Range;
            // float.MinValue makes the first cooldown check pass, because current time minus
            // MinValue exceeds any Cooldown.
            _cooldownStartTime = float.MinValue;
            owner.OnStateChange += OnHeroChangeState;
        }

        public bool CanExecute()
        {
            // MaxUses 0 means unlimited. With MaxUses 2, casts are allowed while _useCount is 0 or
            // 1.
            return _captive == null
                   && (_stats.MaxUses == 0 || _useCount < _stats.MaxUses)
                   && (_owner.Match.GetTimeSinceBattleStart() - _cooldownStartTime) > _stats.Cooldown;
        }

        public bool WantsExecute()
        {
            List<IHero> activeHeroes = this._owner.Match.ActiveHeroes;

            for (int i = 0; i < activeHeroes.Count; i++)
            {
                var hero = activeHeroes[i];
                // Returns true as soon as any hero is attackable; Enter decides which one is
                // taken.
                if (CanAttack(hero))
                    return true;
            }

            return false;
        }

        private bool CanAttack(IHero other)
        {
            bool checkTargetType = _stats.TargetType == BattleTargetFilter.Both
                                    || other == _owner && _stats.TargetType == BattleTargetFilter.Self
                                    || other.PlayerIndex == _owner.PlayerIndex && other.UniqueId != _owner.UniqueId && _stats.TargetType == BattleTargetFilter.Ally
                                    || other.TeamIndex == _owner.TeamIndex && other.UniqueId != _owner.UniqueId && _stats.TargetType == BattleTargetFilter.Team
                                    || other.TeamIndex != _owner.TeamIndex && _stats.TargetType == BattleTargetFilter.Enemy;

            bool checkLaneType = other.Stats.NoLaneCheck || _stats.LaneFilterType == BattleTargetLaneFilter.Any
                        ||  (other.LaneIndex == _owner.LaneIndex && _stats.LaneFilterType == BattleTargetLaneFilter.Same)
                        ||  (other.LaneIndex != _owner.LaneIndex && _stats.LaneFilterType == BattleTargetLaneFilter.Different);

            // Unblockable skills skip the invisibility test. Otherwise AttackAll heroes pass, and
            // other heroes pass unless their flags hold every bit of Type.
            bool checkInvisibility = (_stats.Type == BattleAttackType.Unblockable) || (other.CurrentInvisibility == BattleAttackType.AttackAll)
                                    || ((other.CurrentInvisibility != BattleAttackType.AttackAll)
                                        && ((other.CurrentInvisibility & _stats.Type) != _stats.Type));

            bool checkRange = false;
            if (other.Stats.ShapeType == HeroShapeType.Rectangle)
            {
                var heroVector = _owner.WorldPosition - other.WorldPosition;
                //distance to east-west vector (rotated hero unit vector by 90 deg)
                var eastWestDistance = Math.Abs(heroVector.ScalarProject(other.Direction)) - other.Stats.CollisionRadius;
                var northSouthUnit = Vector3D.CrossProduct(other.Direction, new Vector3D(0, 1, 0)).Unit();
                //distance to north-south line
                var northSouthDistance = Math.Abs(heroVector.ScalarProject(northSouthUnit)) - other.Stats.HalfWidth;
                checkRange = eastWestDistance <= _stats.Range && northSouthDistance < _stats.Range;
            }
            else
            {
                float distanceToSurface = (other.WorldPosition - _owner.WorldPosition).LengthSquare - _owner.Stats.CollisionRadius * _owner.Stats.CollisionRadius - other.Stats.CollisionRadius * other.Stats.CollisionRadius;
                checkRange = distanceToSurface <= _rangeSquare; 
            }

            // With CosArc 0, only heroes in the front half-plane of the facing pass; -1 turns the
            // test off.
            bool checkArc = _stats.CosArc == -1.0f || Vector3D.Dot(_owner.Direction, (other.WorldPosition - _owner.WorldPosition).Unit()) >= _stats.CosArc;


            // Heroes whose effect invisibility carries the InstantKill flag are never chosen.
            bool hasInstantKill = (other.CurrentEffectInvisibility & BattleSkillEffectType.InstantKill) != 0;

            return checkRange && checkLaneType && checkInvisibility && checkTargetType && checkArc && !hasInstantKill;
        }

        public List<IHero> FindTargets()
        {
            return null;
        }

        public void Enter()
        {
            _currentCycleTime = 0.0f;
            _nextHitIndex = 0;

            // Each cast counts one use, whether or not a captive is found at hit time.
            _useCount++;
            _cooldownStartTime = _owner.Match.GetTimeSinceBattleStart();
            // The nearest hero wins by squared distance, and starting from float.MaxValue means
            // the first attackable hero is always taken.
            float distance = float.MaxValue;
            List<IHero> activeHeroes = this._owner.Match.ActiveHeroes;
            for (int i = 0; i < activeHeroes.Count; i++)
            {
                IHero hero = activeHeroes[i];
                if (CanAttack(hero))
                {
                    float tmp =  (hero.WorldPosition - this._owner.WorldPosition).LengthSquare;
                    if (tmp < distance)
                    {
                        distance = tmp;
                        _captive = hero;
                        // PreHit gets the time of the first hit, CycleLength × Hits[0], so Hits
                        // needs at least one entry. PreHit is called on every hero that is nearest
                        // so far during the scan, not only the final pick: with heroes at squared
                        // distance 9 and then 4, both receive PreHit.
                        _captive.PreHit(_owner, _index, _stats, _stats.CycleLength * _stats.Hits[0]);
                    }
                }
            }
        }

        public void Simulate(float deltaTime)
        {
            _currentCycleTime += deltaTime;

            if (_nextHitIndex < _stats.Hits.Count && _currentCycleTime > _stats.Hits[_nextHitIndex] * _stats.CycleLength)
            {
                _nextHitIndex++;
                // The captive is chosen again at hit time because positions can change between
                // Enter and the hit.
                _captive = null;
                float distance = float.MaxValue;
                List<IHero> activeHeroes = this._owner.Match.ActiveHeroes;
                for (int i = 0; i < activeHeroes.Count; i++)
                {
                    IHero hero = activeHeroes[i];
                    if (CanAttack(hero))
                    {
                        float tmp = (hero.WorldPosition - this._owner.WorldPosition).LengthSquare;
                        if (tmp < distance)
                        {
                            distance = tmp;
                            _captive = hero;
                            _captive.PreHit(_owner, _index, _stats, _stats.CycleLength * _stats.Hits[0]);
                        }
                    }
                }

                if (_captive != null)
                {
                    LoggerManager.GetCurrentLogger().InfoFormat("Oni Chomp has captive: {0}", _captive.Stats.HeroId);
                    // If the captive is immune to this attack type, no hit or capture is applied,
                    // but the cast still counts as a use.
                    if(((_captive.CurrentImmunity & _stats.Type) != _stats.Type))
                    {
                        var canAttack = _captive.OnHit(_owner, _index, _stats);
                        // Only a successful OnHit hides the captive and subscribes to its state,
                        // so that its death clears _captive.
                        if (canAttack)
                        {
                            _captive.CurrentInvisibility = BattleAttackType.Undetectable;
                            _captive.OnStateChange += TargetOnStateChange;
                        }
                        else
                        {
                            LoggerManager.GetCurrentLogger().WarnFormat("*** Chomp can't attack {0} ***", _captive.CurrentEffectInvisibility);
                        }
                    }

                    // A spawn follows only when a captive was found, and SpawnId 0 means no spawn.
                    // The spawn is placed ChargeSpeed ahead of the owner in lane-position units.
                    if (_stats.SpawnId != 0)
                    {
                        var beam = _owner.Match.SpawnById(_owner, _index, _stats.SpawnType, _stats.SpawnId) as IHero;
                        beam.LanePosition = _owner.LanePosition + _stats.ChargeSpeed;
                    }
                }
                else
                {
                    LoggerManager.GetCurrentLogger().Warn("Oni Chomp has captive is null");
                }
            }

            // This check runs after the hit step, so a hit due in the final tick still fires
            // before the state advances.
            if (_currentCycleTime >= _stats.CycleLength)
            {
                _owner.GotoNextState();
            }
        }

        private void TargetOnStateChange(HeroStatus heroStatus)
        {
            if (heroStatus == HeroStatus.Dead)
            {
                _captive = null;
            }
        }

        /// <summary>
        /// Every owner state change clears the captive whatever the status, so the captive check in
        /// CanExecute holds only while the owner stays in one state.
        /// </summary>
        public void OnHeroChangeState(HeroStatus Status)
        {
            _captive = null;
        }


        public void Exit()
        {

        }

        public void Destroy()
        {
            _owner.OnStateChange -= OnHeroChangeState;
        }
    }
}
