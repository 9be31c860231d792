/*
 * Implements a skill that changes player mana instead of hero health, once per cast cycle. The
 * battle loop is expected to call Setup once, then CanExecute and WantsExecute to decide whether
 * to cast, Enter at the start of a cast, and Simulate on each tick until the cycle ends.
 * IsValidTarget accepts only Artifact heroes and filters them by side, lane and range;
 * WantsExecute and Simulate both use it. When the cycle ends, Simulate adds Damage to the mana of
 * the chosen players and moves the owner to its next state.
 */
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Domain.HeroInfo;
using PrileTia.Nornelia.Util;
using System;
using System.Collections.Generic;

namespace PrileTia.Nornelia.BattleLogic.Skills
{
    public class PlayerManaDamage : ISkill
    {
        private IHero _owner;
        private HeroSkillStats _stats;
        private Match _match;
        private float _currentCycleTime;
        private int _nextHitIndex;
        /// <summary>
        /// Cached square of Range, so squared distances can be compared without taking a square
        /// root.
        /// </summary>
        private float _rangeSquared;
        private float _cooldownStartTime;

        public void Setup(byte index, HeroSkillStats stats, IHero owner)
        {
            _stats = stats;
            _owner = owner;
            _match = owner.Match;

            _rangeSquared = stats.Range * stats.Range;
            // float.MinValue makes the first CanExecute pass, because elapsed time minus MinValue
            // is far larger than any Cooldown.
            _cooldownStartTime = float.MinValue;
        }

        public bool CanExecute()
        {
            return _match.GetTimeSinceBattleStart() - _cooldownStartTime > _stats.Cooldown;
        }

        public bool WantsExecute()
        {
            // A Range within 1e-05 of zero means no target search is needed, so the skill always
            // wants to run.
            if (Math.Abs(_stats.Range) < 1e-05f) // all
                return true;

            for (int i = 0; i < _match.ActiveHeroes.Count; i++)
            {
                if (IsValidTarget(_match.ActiveHeroes[i]))
                    return true;
            }

            return false;
        }

        private bool IsValidTarget(IHero other)
        {
            // Only Artifact heroes can be targets; every other hero falls through to false.
            if(other is Artifact)
            {
                bool targetMatch =
                  _stats.TargetType == BattleTargetFilter.All ||
                  other == _owner && _stats.TargetType == BattleTargetFilter.Self ||
                  other.PlayerIndex == _owner.PlayerIndex && other.UniqueId != _owner.UniqueId && _stats.TargetType == BattleTargetFilter.Ally ||
                  other.TeamIndex == _owner.TeamIndex && other.UniqueId != _owner.UniqueId && _stats.TargetType == BattleTargetFilter.Team ||
                  other.TeamIndex != _owner.TeamIndex && _stats.TargetType == BattleTargetFilter.Enemy;

                bool laneMatch =
                _stats.LaneFilterType == BattleTargetLaneFilter.All ||
                other.LaneIndex == _owner.LaneIndex && _stats.LaneFilterType == BattleTargetLaneFilter.Same ||
                other.LaneIndex != _owner.LaneIndex && _stats.LaneFilterType == BattleTargetLaneFilter.Different;

                // Squared centre distance minus both squared collision radii is compared to the
                // squared range. Example: centres 5 apart, radii 1 and 1, range 4 gives 25 - 1 - 1
                // = 23, which is more than 16, so the hero is out of range.
                bool inRange = Math.Abs(_stats.Range) < 1e-05f ||
                              (other.WorldPosition - _owner.WorldPosition).LengthSquare -
                              other.Stats.CollisionRadius * other.Stats.CollisionRadius -
                              _owner.Stats.CollisionRadius * _owner.Stats.CollisionRadius
                              <= _rangeSquared;

                if (targetMatch && laneMatch && inRange)
                    return true;
            }
            return false;
            
        }

        public List<IHero> FindTargets()
        {
            return null;
        }

        public void Enter()
        {
            // The cooldown is measured from the start of the cast, not from its end.
            _cooldownStartTime = _match.GetTimeSinceBattleStart();
            _currentCycleTime = 0;
            _nextHitIndex = 0;
        }

        public void Simulate(float deltaTime)
        {
            _currentCycleTime += deltaTime;
            // Everything in this block runs once the cycle time reaches CycleLength; GotoNextState
            // then hands control back to the owner.
            if (_currentCycleTime >= _stats.CycleLength)
            {
                // Ally with a zero Range affects only the owner's own player, with no target
                // search.
                if (_stats.TargetType == BattleTargetFilter.Ally && Math.Abs(_stats.Range) < 1e-05f)
                {
                    Player player = _match.Players[_owner.PlayerIndex];
                    // Damage is added and the sum is passed to Utilities.Clamp with bounds 0 and
                    // InitialMana. With mana 3, Damage -5 and InitialMana 10, the sum -2 becomes
                    // 0.
                    player.CurrentMana = (Utilities.Clamp(player.CurrentMana + _stats.Damage, 0, player.InitialMana));
                }
                else if (_stats.TargetType == BattleTargetFilter.Enemy || _stats.TargetType == BattleTargetFilter.Ally)
                {
                    for (int i = 0; i < _match.ActiveHeroes.Count; i++)
                    {
                        // Each valid Artifact adds Damage to its own player's mana, so two
                        // matching Artifacts of one player change that player's mana twice.
                        if (IsValidTarget(_match.ActiveHeroes[i]))
                        {
                            Player player = _match.Players[_match.ActiveHeroes[i].PlayerIndex];
                            player.CurrentMana = (Utilities.Clamp(player.CurrentMana + _stats.Damage, 0, player.InitialMana));
                        }
                    }
                }
                _owner.GotoNextState();
            }

            // This only advances the hit index, at most one hit per tick; no effect is tied to the
            // hits in this skill.
            if (_nextHitIndex < _stats.Hits.Count &&
                _currentCycleTime > _stats.Hits[_nextHitIndex] * _stats.CycleLength)
            {
                _nextHitIndex++;                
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
