/*
 * Drains mana from the players who own artifacts near the caster and hands the same amount to the
 * caster's player. WantsExecute looks for any active hero that passes IsValidTarget. Once the
 * skill is entered, Simulate fires each hit at its fraction of the cycle, and every valid artifact
 * at that moment moves mana between the two players' pools, each clamped to its initial amount.
 */
using System;
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Domain.HeroInfo;
using PrileTia.Nornelia.Log;
using PrileTia.Nornelia.Util;

namespace PrileTia.Nornelia.BattleLogic.Skills
{
    public class Dracula2Mana : ISkill
    {
        private IHero _owner;
        private HeroSkillStats _stats;
        private Match _match;

        private float _currentCycleTime;
        private int _nextHitIndex;
        private float _rangeSquared;

        /// <summary>
        /// Setup leaves this at zero, so the first use waits until battle time exceeds Cooldown.
        /// </summary>
        private float _cooldownStartTime;

        public void Setup(byte index, HeroSkillStats stats, IHero owner)
        {
            _owner = owner;
            _stats = stats;
            _match = owner.Match;
            // Kept squared so the range test needs no square root.
            _rangeSquared = stats.Range * stats.Range;
        }

        public bool CanExecute()
        {
            return _match.GetTimeSinceBattleStart() - _cooldownStartTime > _stats.Cooldown;
        }

        public bool WantsExecute()
        {
            for (var i = 0; i < _match.ActiveHeroes.Count; i++)
            {
                if (IsValidTarget(_match.ActiveHeroes[i]))
                    return true;
            }
            return false;
        }

        public void Enter()
        {
            _cooldownStartTime = _match.GetTimeSinceBattleStart();
            _currentCycleTime = 0;
            _nextHitIndex = 0;
        }

        private bool IsValidTarget(IHero other)
        {
            // Only Artifact heroes can be targets; any other hero is rejected before the filters
            // are checked.
            if (other as Artifact == null)
                return false;

            var validFilter = (_stats.TargetType == BattleTargetFilter.Any) ||
                              (other == _owner && _stats.TargetType == BattleTargetFilter.Self) ||
                              (other.PlayerIndex == _owner.PlayerIndex && other.UniqueId != _owner.UniqueId &&
                               _stats.TargetType == BattleTargetFilter.Ally) ||
                              (other.TeamIndex == _owner.TeamIndex && other.UniqueId != _owner.UniqueId &&
                               _stats.TargetType == BattleTargetFilter.Team) ||
                              (other.TeamIndex != _owner.TeamIndex &&
                               _stats.TargetType == BattleTargetFilter.Enemy);

            var validLaneType = (_stats.LaneFilterType == BattleTargetLaneFilter.Any) ||
                                (other.LaneIndex == _owner.LaneIndex &&
                                 _stats.LaneFilterType == BattleTargetLaneFilter.Same) ||
                                (other.LaneIndex != _owner.LaneIndex &&
                                 _stats.LaneFilterType == BattleTargetLaneFilter.Different);
            // Squared distance less both squared collision radii is compared with squared range:
            // distance 5, radii 1 and 2, and Range 3 give 25 − 1 − 4 = 20, which exceeds 9, so
            // that artifact is out of range.
            var inRange = (other.WorldPosition - _owner.WorldPosition).LengthSquare -
                          other.Stats.CollisionRadius * other.Stats.CollisionRadius -
                          _owner.Stats.CollisionRadius * _owner.Stats.CollisionRadius <= _rangeSquared;
            if (validFilter && validLaneType && inRange)
                return true;

            return false;
        }

        public void Simulate(float deltaTime)
        {
            _currentCycleTime += deltaTime;

            // The cycle-end check comes first, so no hit fires on the tick the cycle ends.
            if (_currentCycleTime >= _stats.CycleLength)
            {
                _owner.GotoNextState();
            }
            else if (_nextHitIndex < _stats.Hits.Count &&
                     _currentCycleTime > _stats.Hits[_nextHitIndex] * _stats.CycleLength)
            {
                _nextHitIndex++;
                for (var i = 0; i < _match.ActiveHeroes.Count; i++)
                {
                    if (IsValidTarget(_match.ActiveHeroes[i]))
                    {
                        Player player = _match.Players[_match.ActiveHeroes[i].PlayerIndex];
                        // Damage is added to the artifact owner's mana, so a negative Damage
                        // drains it, while the caster's player gains the absolute value. Damage −3
                        // takes 3 and gives 3, with each result clamped between 0 and InitialMana.
                        // Each valid artifact triggers its own transfer.
                        player.CurrentMana = Utilities.Clamp(player.CurrentMana + _stats.Damage, 0, player.InitialMana);
                        Player player2 = _match.Players[_owner.PlayerIndex];
                        player2.CurrentMana = Utilities.Clamp(player2.CurrentMana + Math.Abs(_stats.Damage), 0, player2.InitialMana);
                    }
                }
            }
        }

        public void Exit()
        {
        }

        public void Destroy()
        {
        }
    }
}
