/*
 * Homing projectile that chases one hero and hits only that hero. Init takes the first given
 * target. When none is given, it scans the active heroes with the skill's team, lane and
 * visibility filters and a priority-distance comparer to pick one, then warns it with PreHit.
 * Simulate follows the target's current position every tick. Once close enough, it hits the target
 * and raises the projectile hit event, then marks itself for removal.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.BattleLogic;
using PrileTia.Nornelia.Domain.Battle;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Domain.HeroInfo;

namespace PrileTia.Nornelia.BattleLogic.Projectiles
{
    public class Projectile : IProjectile
    {
        private IHero _owner;
        private byte _index;
        private HeroSkillStats _skillStats;
        private Match _match;
        private IHero _target;
        private Vector3D _targetLastPost;

        public uint UniqueId { get; private set; }
        public bool WantsRemove { get; protected set; }
        public Vector3D WorldPos { get; set; }
        public ProjectileStats Stats { get; private set; }
        public int TeamIndex { get; set; }
        public int PlayerIndex { get; set; }
        public int LaneIndex { get; set; }
        public float Speed { get; set; }
        public bool IsOnLane { get; private set; }
        public float LanePosition { get; private set; }

        public Projectile(ProjectileStats stats)
        {
            Stats = stats;
        }

        public void Init(uint uniqueId, IHero owner, byte attackIndex, List<IHero> targets, int laneIndex, Vector3D worldPos)
        {
            UniqueId = uniqueId;
            PlayerIndex = owner.PlayerIndex;
            _owner = owner;
            _index = attackIndex;
            _skillStats = owner.Stats.Skills[attackIndex];
            _match = owner.Match;
            WorldPos = _owner.WorldPosition;
            // Compares candidates with the owner as reference; used only when no targets are
            // passed in.
            var comparer = new HeroSort()
            { 
                Owner = owner, 
                Cond = BattleSortCondition.PriorityDistance
            };

            if (targets != null && targets.Count > 0)
            {
                _target = targets[0];
                _targetLastPost = _target.WorldPosition;
                var eta = (_targetLastPost - WorldPos).Length / Stats.Speed;
                _target.PreHit(_owner, _index, _skillStats, eta);
            }
            else
            {
                for (int i = 0; i < _match.ActiveHeroes.Count; i++)
                {
                    var hero = _match.ActiveHeroes[i];

                    bool teamMatch = _skillStats.TargetType == BattleTargetFilter.All
                        || ((hero == owner) && (_skillStats.TargetType == BattleTargetFilter.Self))
                        || ((hero.PlayerIndex == owner.PlayerIndex) && (_skillStats.TargetType == BattleTargetFilter.Ally))
                        || ((hero.TeamIndex == owner.TeamIndex) && hero.UniqueId != owner.UniqueId && (_skillStats.TargetType == BattleTargetFilter.Team))
                        || (hero.TeamIndex != owner.TeamIndex && _skillStats.TargetType == BattleTargetFilter.Enemy);

                    bool laneMatch = _skillStats.LaneFilterType == BattleTargetLaneFilter.All
                        || (hero.LaneIndex == owner.LaneIndex && _skillStats.LaneFilterType == BattleTargetLaneFilter.Same)
                        || (hero.LaneIndex != owner.LaneIndex && _skillStats.LaneFilterType == BattleTargetLaneFilter.Different);

                    bool visibilityMatch = hero.CurrentInvisibility == BattleAttackType.None
                        || (hero.CurrentInvisibility != BattleAttackType.None && (hero.CurrentInvisibility & _skillStats.Type) != _skillStats.Type);

                    // With no target yet every hero gets -1, so the first hero passing the filters
                    // is taken; after that a hero replaces the current target only when Compare
                    // returns exactly -1 against it.
                    int result = _target == null ? -1 : comparer.Compare(hero, _target);

                    if (teamMatch && laneMatch && visibilityMatch && result == -1)
                    {
                        _target = hero;
                        _targetLastPost = _target.WorldPosition;
                    }
                }

                // When no hero qualified, _target stays null and no PreHit is sent; the projectile
                // then heads for the default position.
                var eta = (_targetLastPost - WorldPos).Length / Stats.Speed;
                if (_target != null) _target.PreHit(_owner, _index, _skillStats, eta);
            }
        }

        public void Simulate(float deltaTime)
        {
            // Reads the target's current position each tick, so the projectile chases a moving
            // hero.
            if (_target != null) _targetLastPost = _target.WorldPosition;
            var diff = _targetLastPost - WorldPos;
            var distLeft = diff.Length;

            // Moves a full step of speed times deltaTime along the unit direction with no
            // snapping, so it can pass the point; speed 20 with deltaTime 0.05 moves 1 unit.
            WorldPos += diff.Unit() * Stats.Speed * deltaTime;

            // Distance is measured before this tick's move. Within the collision radius a live
            // target is hit; with no target the projectile is just removed, without a hit event.
            if (distLeft < Stats.CollisionRadius)
            {
                if (_target != null)
                {
                    _target.OnHit(_owner, _index, _skillStats);
                    _owner.Match.RaiseProjectileHitEvent(UniqueId, Stats, _owner.PlayerIndex);
                }

                WantsRemove = true;
            }
        }

        public void Destroy()
        {
            Stats = null;
            _owner = null;
            _match = null;
        }
    }
}
