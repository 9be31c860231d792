/*
 * Runs a timed skill that drains a percentage of current mana from the players chosen by the
 * skill's target type. Setup caches the owner, match and stats, and Enter starts the cooldown and
 * a fresh cycle. Simulate applies one drain per entry in Stats.Hits as the cycle clock passes it.
 * Once CycleLength is reached it hands the owner to its next state and does not restart itself.
 */
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.Domain.HeroInfo;
using System;

namespace PrileTia.Nornelia.BattleLogic.Skills
{
    class GoddessManaDamage
        : ISkill
    {
        private IHero _owner;
        private byte _index;
        private HeroSkillStats _stats;

        private float _currentCycleTime;
        private int _nextHitIndex;
        private float _cooldownStartTime;
        private Match _match;

        private int _targetPlayerIndex;

        public void Setup(byte index, HeroSkillStats stats, IHero owner)
        {
            _index = index;
            _stats = stats;
            _owner = owner;
            _match = owner.Match;
            // float.MinValue makes the first CanExecute check pass whatever the cooldown is.
            _cooldownStartTime = float.MinValue;
        }

        public bool CanExecute()
        {
            return _match.GetTimeSinceBattleStart() - _cooldownStartTime > _stats.Cooldown;
        }

        public bool WantsExecute()
        {
            // No target search is needed, so the skill wants to run whenever the cooldown allows.
            return true;
        }

        public void Enter()
        {
            _cooldownStartTime = _match.GetTimeSinceBattleStart();
            _currentCycleTime = 0;
            _nextHitIndex = 0;
        }

        public void Simulate(float deltaTime)
        {
            _currentCycleTime += deltaTime;

            // Hit times here are compared as plain seconds, not as fractions of CycleLength. Only
            // one entry is consumed per frame, so two hit times passed in the same frame fire on
            // consecutive frames.
            if (_nextHitIndex < _stats.Hits.Count && _currentCycleTime > _stats.Hits[_nextHitIndex])
            {
                _nextHitIndex++;

                // Damage is read as a percent: a Damage of 30 becomes 0.3.
                float perc = _stats.Damage / 100f;

                var heroes = _owner.Match.Players;

                switch (_stats.TargetType)
                {
                    // Target types with no case below, such as Ally, drain nothing.
                    case Domain.Enum.BattleTargetFilter.All:
                        foreach(var player in heroes)
                        {
                            DealDamage(player.PlayerIndex, perc);
                        }
                        break;
                    case Domain.Enum.BattleTargetFilter.Self:
                        DealDamage(_owner.PlayerIndex, perc);
                        break;
                    case Domain.Enum.BattleTargetFilter.Team:
                        foreach (var player in heroes)
                        {
                            if(player.TeamIndex == _owner.TeamIndex)
                                DealDamage(player.PlayerIndex, perc);
                        }
                        break;
                    case Domain.Enum.BattleTargetFilter.Enemy:
                        foreach (var player in heroes)
                        {
                            if(player.TeamIndex != _owner.TeamIndex)
                                DealDamage(player.PlayerIndex, perc);
                        }
                        break;
                }
            }

            // This check runs after the hit check, so a hit time passed in the final frame is
            // still applied before the state change.
            if (_currentCycleTime >= _stats.CycleLength)
            {
                _owner.GotoNextState();
            }
        }

        private void DealDamage(int playerIndex, float perc)
        {
            // Players is indexed by PlayerIndex, so each player's index must match its position in
            // that list. The cast truncates: 57 mana at 30% loses 17 (from 17.1), and 3 mana at
            // 30% loses 0.
            _owner.Match.Players[playerIndex].CurrentMana -= (int)Math.Abs(_owner.Match.Players[playerIndex].CurrentMana * perc);
        }

        public void Exit()
        {
        }

        public void Destroy()
        {
            _owner = null;
            _stats = null;
        }
    }
}
