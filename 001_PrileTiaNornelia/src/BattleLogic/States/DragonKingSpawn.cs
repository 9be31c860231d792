/*
 * A spawn state that ties its owner to every artifact of the same player. While it is active,
 * those artifacts get Unblockable immunity, and any skill hit on them is passed on to the owner as
 * damage. Setup subscribes to each artifact's hit event and places the owner, and Simulate waits
 * SpawnDuration of summed tick time. Destroy unsubscribes and restores the artifacts' own immunity
 * only when no other hero with the same HeroId and player is active.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.BattleLogic.Skills;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Battle;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Domain.HeroInfo;

namespace PrileTia.Nornelia.BattleLogic.States
{
    public class DragonKingSpawn : IState
    {
        private IHero _owner;

        private float _timePassed;

        private float _lanePos;
        private Vector3D _worldPos;
        private readonly List<IHero> _artifacts = new List<IHero>();

        public void Setup(IHero owner)
        {
            _owner = owner;

            var heroes = owner.Match.ActiveHeroes;
            for (int i = 0; i < heroes.Count; i++)
            {
                var hero = heroes[i];
                if (hero.PlayerIndex == owner.PlayerIndex && hero is Artifact)
                {
                    _artifacts.Add(hero);

                    hero.CurrentImmunity = BattleAttackType.Unblockable;
                    hero.OnHitEvent += ArtifactOnHitEvent;
                }
            }

            // Looks up the opponent path whose lane index equals LaneCount, outside the 0 to
            // LaneCount - 1 range of the ordinary lanes.
            var opponentPath = owner.Match.Map.Paths.FirstOrDefault(p => p.LaneIndex == _owner.Match.Map.LaneCount && p.PlayerIndex == 1 - owner.PlayerIndex);
            
            // Moves the owner onto that extra lane first, then sets its position to where the far
            // end of the opponent's path falls on its own path.
            _owner.SetPosition(_lanePos, _owner.Match.Map.LaneCount, true);
            _owner.SetPosition(owner.CurrentPath.GetPercentageWithPositionReversed(opponentPath.GetPositionByPercentage(1), 0.01f));
        }

        public void Destroy()
        {
            // If another active hero of the same type and player exists, it still relies on the
            // artifacts, so their immunity is left unchanged.
            var negotiator = _owner.Match.ActiveHeroes.FirstOrDefault(h => h.Stats.HeroId == _owner.Stats.HeroId && h.PlayerIndex == _owner.PlayerIndex && !(h.UniqueId == _owner.UniqueId));
            for (int i = 0; i < _artifacts.Count; i++)
            {
                if (negotiator == null)
                {
                    _artifacts[i].CurrentImmunity = _artifacts[i].Stats.Immunity;
                }

                // Unsubscribing happens in every case, so the artifacts stop forwarding hits to
                // this owner.
                _artifacts[i].OnHitEvent -= ArtifactOnHitEvent;
            }
        }

        private void ArtifactOnHitEvent(IHero hero, IHero attacker, int i, HeroSkillStats arg3)
        {
            // Damage is taken from the skill's stats times the attacker's multiplier and
            // truncated, e.g. 25 * 1.5 = 37. A direct hit on the object comes with no stats.
            if (arg3 != null)
                _owner.OnHit(attacker, (int)(arg3.Damage * attacker.DamageMultiplier));
        }

        public void Enter()
        {
        }

        public void Exit()
        {
        }

        public void Simulate(float deltaTime)
        {
            _timePassed += deltaTime;

            if (_timePassed >= _owner.Stats.SpawnDuration)
                _owner.GotoNextState();
        }
    }
}
