/*
 * Adds the skill's Damage to one player's CurrentHealth at set points within a single cycle, with
 * a cooldown measured on the match clock. Setup targets the owner's own player for a Self target
 * type and the other of two players for any other type. A subscription to the owner's player-index
 * event keeps that choice pointing at the correct side.
 */
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Domain.HeroInfo;

namespace PrileTia.Nornelia.BattleLogic.Skills
{
    internal class PlayerHealthDamage : ISkill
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
            // Starting at float.MinValue makes the time difference in CanExecute enormous, so the
            // first use passes the cooldown check.
            _cooldownStartTime = float.MinValue;
            _targetPlayerIndex = stats.TargetType == BattleTargetFilter.Self ? owner.PlayerIndex : (1 - owner.PlayerIndex);
            owner.OnPlayerIndexChanged += PlayerIndexChanged;
        }

        public void PlayerIndexChanged()
        {
            // Toggles between indexes 0 and 1, following the same two-player reckoning as the 1 -
            // index choice in Setup.
            _targetPlayerIndex = 1 - _targetPlayerIndex;
        }

        public bool CanExecute()
        {
            return _match.GetTimeSinceBattleStart() - _cooldownStartTime > _stats.Cooldown;
        }

        public bool WantsExecute()
        {
            return true;
        }

        public void Enter()
        {
            _cooldownStartTime = _match.GetTimeSinceBattleStart();
            _currentCycleTime = 0f;
            _nextHitIndex = 0;
        }

        public void Simulate(float deltaTime)
        {
            _currentCycleTime += deltaTime;
            // Hits holds fractions of CycleLength. With CycleLength 2 and Hits {0.25, 0.5}, damage
            // lands once more than 0.5 and then 1 second have passed. At most one hit fires per
            // tick.
            if (_nextHitIndex < _stats.Hits.Count && _currentCycleTime > _stats.Hits[_nextHitIndex]*_stats.CycleLength)
            {
                _nextHitIndex++;
                // Damage is added rather than subtracted, so the sign of the stat decides whether
                // the player's health falls or rises.
                _owner.Match.Players[_targetPlayerIndex].CurrentHealth += _stats.Damage;
            }

            if (_currentCycleTime >= _stats.CycleLength)
            {
                _owner.GotoNextState();
            }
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
