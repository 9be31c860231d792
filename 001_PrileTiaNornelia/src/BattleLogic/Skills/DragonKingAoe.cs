/*
 * Hits every hero that passes a set of target tests at the scheduled moments of one cast.
 * WantsExecute rebuilds the shared _targets list and, unless the stats forbid it, turns the owner
 * toward the first entry. Enter resets the cycle and cooldown. Simulate rebuilds the list again at
 * each hit time and calls OnHit on each target.
 */
using System.Collections.Generic;
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Domain.HeroInfo;

namespace PrileTia.Nornelia.BattleLogic.Skills
{
    public class DragonKingAoe : ISkill
    {
        private byte _index;
        private HeroSkillStats _stats;
        private IHero _owner;
        private Match _match;

        private float _cooldownStartTime;
        private float _currentCycleTime;
        private int _nextHitIndex;

        /// <summary>
        /// Rebuilt by FindTargets on every call, so its contents reflect only the latest query.
        /// </summary>
        readonly List<IHero> _targets = new List<IHero>();

        public void Setup(byte index, HeroSkillStats stats, IHero owner)
        {
            _index = index;
            _stats = stats;
            _owner = owner;
            _match = owner.Match;

            _cooldownStartTime = float.MinValue;
        }

        public bool CanExecute()
        {
            return _match.GetTimeSinceBattleStart() - _cooldownStartTime > _stats.Cooldown;
        }

        public bool WantsExecute()
        {
            FindTargets();
            // The arc test in later FindTargets calls measures against this new facing.
            if (_targets.Count > 0 && !_stats.WontAffectOwnerRotation)
            {
                _owner.Direction = (_targets[0].WorldPosition - _owner.WorldPosition).Unit();
            }
            return _targets.Count > 0;
        }

        private void FindTargets()
        {
            _targets.Clear();
            for (var i = 0; i < _match.ActiveHeroes.Count; i++)
            {
                IHero hero = _match.ActiveHeroes[i];
                var validFilter = (_stats.TargetType == BattleTargetFilter.Any) ||
                                  (hero == _owner && _stats.TargetType == BattleTargetFilter.Self) ||
                                  (hero.PlayerIndex == _owner.PlayerIndex && hero.UniqueId != _owner.UniqueId &&
                                   _stats.TargetType == BattleTargetFilter.Ally) ||
                                  (hero.TeamIndex == _owner.TeamIndex && hero.UniqueId != _owner.UniqueId &&
                                   _stats.TargetType == BattleTargetFilter.Team) ||
                                  (hero.TeamIndex != _owner.TeamIndex &&
                                   _stats.TargetType == BattleTargetFilter.Enemy);

                var validLaneType = hero.Stats.NoLaneCheck ||
                                    (_stats.LaneFilterType == BattleTargetLaneFilter.Any) ||
                                    (hero.LaneIndex == _owner.LaneIndex &&
                                     _stats.LaneFilterType == BattleTargetLaneFilter.Same) ||
                                    (hero.LaneIndex != _owner.LaneIndex &&
                                     _stats.LaneFilterType == BattleTargetLaneFilter.Different) ||
                                    hero.LaneIndex == _owner.Match.Map.LaneCount;

                // Unblockable attacks always pass. A visible hero passes unless the attack type is
                // Artifact, and an invisible hero passes only if its invisibility bits do not
                // cover every bit of the attack type.
                var validType = (_stats.Type == BattleAttackType.Unblockable ||
                                 hero.CurrentInvisibility == 0 &&
                                 _stats.Type != BattleAttackType.Artifact) ||
                                (hero.CurrentInvisibility != 0 &&
                                 ((hero.CurrentInvisibility & _stats.Type) != _stats.Type));

                // Range is measured from the hero's lane position to the end at 1: with Range 0.3,
                // a hero at 0.8 (gap 0.2) is in range and one at 0.6 is not.
                var inRange = 1 - hero.LanePosition < _stats.Range;
                // A CosArc of −1 disables the arc. Otherwise the unit vector to the hero must lie
                // within the arc; for example, CosArc 0.5 allows up to 60 degrees either side of
                // the owner's facing.
                var inArc = _stats.CosArc == -1f ||
                            Vector3D.Dot(_owner.Direction, (hero.WorldPosition - _owner.WorldPosition).Unit()) >=
                            _stats.CosArc;
                if (validFilter && validLaneType && validType && inRange && inArc)
                    _targets.Add(hero);

            }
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

            // Not an else, so a hit due on the ending tick still lands after the state change is
            // requested.
            if (_currentCycleTime >= _stats.CycleLength)
            {
                _owner.GotoNextState();
            }

            if (_nextHitIndex < _stats.Hits.Count && _currentCycleTime > _stats.Hits[_nextHitIndex] * _stats.CycleLength)
            {
                FindTargets();
                _nextHitIndex++;

                foreach (IHero hero in _targets)
                {
                    hero.OnHit(_owner, _index, _stats);
                }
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
            _targets.Clear();
        }
    }
}
