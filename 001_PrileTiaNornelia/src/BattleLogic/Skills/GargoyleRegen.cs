/*
 * Skill that spawns a wall hero ahead of its owner and applies its effects to qualifying heroes
 * between the two. The owner stays hidden and immune until the wall is gone. WantsExecute fills
 * the shared _targets list through FindTargets. Enter spawns and places the wall, applies the
 * effects once and sets the owner's immunity and invisibility. Simulate then damages the wall each
 * cycle. When the wall dies or is marked for removal, OnWallStateChanged or Simulate restores the
 * owner's values and moves it to the next state.
 */
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Domain.HeroInfo;
using System;
using System.Collections.Generic;

namespace PrileTia.Nornelia.BattleLogic.Skills
{
    public class GargoyleRegen : ISkill
    {
        private byte _index;
        private HeroSkillStats _stats;
        private IHero _owner;

        private float _currentCycle;
        private int _useCount;
        /// <summary>
        /// Set by Enter; OnWallStateChanged clears it when the wall dies.
        /// </summary>
        private IHero _wall;
        private float _rangeSquared;

        /// <summary>
        /// Reused by every FindTargets call; its contents are replaced, not appended.
        /// </summary>
        private List<IHero> _targets = new List<IHero>();

        public void Setup(byte index, HeroSkillStats stats, IHero owner)
        {
            _index = index;
            _stats = stats;
            _owner = owner;

            _rangeSquared = stats.Range * stats.Range;
        }

        public bool CanExecute()
        {
            // A MaxUses of 0 blocks execution.
            return _owner.CurrentState != HeroStatus.Dead &&
            _useCount < _stats.MaxUses;
        }

        public bool WantsExecute()
        {
            FindTargets();
            return _targets.Count > 0;
        }

        public List<IHero> FindTargets()
        {
            _targets.Clear();
            for (int i = 0; i < _owner.Match.ActiveHeroes.Count; ++i)
            {
                var other = _owner.Match.ActiveHeroes[i];
                var teamCheck = _stats.TargetType == BattleTargetFilter.All ||
                           (other == _owner && _stats.TargetType == BattleTargetFilter.Self ||
                           other.PlayerIndex == _owner.PlayerIndex && other.UniqueId != _owner.UniqueId && _stats.TargetType == BattleTargetFilter.Ally ||
                           other.TeamIndex == _owner.TeamIndex && other.UniqueId != _owner.UniqueId && _stats.TargetType == BattleTargetFilter.Team ||
                           other.TeamIndex != _owner.TeamIndex && _stats.TargetType == BattleTargetFilter.Enemy);

                var laneCheck = other.Stats.NoLaneCheck || _stats.LaneFilterType == BattleTargetLaneFilter.All ||
                           (other.LaneIndex == _owner.LaneIndex && _stats.LaneFilterType == BattleTargetLaneFilter.Same ||
                           other.LaneIndex != _owner.LaneIndex && _stats.LaneFilterType == BattleTargetLaneFilter.Different);

                // Non-artifact skills reach heroes without invisibility. Any skill reaches a hero
                // whose invisibility lacks some bit of its type.
                var isVisible = other.CurrentInvisibility == BattleAttackType.None && _stats.Type != BattleAttackType.Artifact ||
                    other.CurrentInvisibility != BattleAttackType.None && (other.CurrentInvisibility & _stats.Type) != _stats.Type;

                if (!teamCheck || !laneCheck || !isVisible || other.WantsRemove)
                    continue;

                // Direction is not normalised here, so the dot product equals the cosine only when
                // the owner's Direction already has unit length.
                var coneCheck = _stats.CosArc == -1 || Vector3D.Dot(_owner.Direction, (other.WorldPosition - _owner.WorldPosition).Unit()) >= _stats.CosArc;
                var inRange = false;
                if (other.Stats.ShapeType == HeroShapeType.Rectangle)
                {
                    var localEnemyPos = _owner.WorldPosition - other.WorldPosition;
                    var ahead = Math.Abs(localEnemyPos.ScalarProject(other.Direction)) - other.Stats.CollisionRadius;
                    var side = Vector3D.CrossProduct(other.Direction, new Vector3D(0, 1, 0)).Unit();
                    var lateral = Math.Abs(localEnemyPos.ScalarProject(side)) - other.Stats.HalfWidth;

                    // Rectangles compare edge gaps with the unsquared Range. Round heroes use
                    // squared distance less both squared collision radii.
                    inRange = ahead <= _stats.Range && lateral < _stats.Range;
                }
                else
                {
                    var dist = (other.WorldPosition - _owner.WorldPosition).LengthSquare - _owner.Stats.CollisionRadius * _owner.Stats.CollisionRadius - other.Stats.CollisionRadius * other.Stats.CollisionRadius;
                    inRange = dist <= _rangeSquared;
                }

                if (coneCheck && inRange)
                {
                    _targets.Add(other);
                }
            }

            return _targets;
        }

        public void Enter()
        {
            _currentCycle = 0;
            _useCount++;

            // The wall belongs to the owner's player and lane. It is placed ChargeSpeed further
            // along the lane than the owner.
            _wall = _owner.Match.SpawnHeroById(_owner.PlayerIndex, _stats.SpawnId, _owner.LaneIndex);
            _wall.SetPosition(_owner.LanePosition + _stats.ChargeSpeed);
            // Subscribing lets the wall's death end the skill through the handler, not only
            // through Simulate's check.
            _wall.OnStateChange += OnWallStateChanged;

            for (var i = 0; i < _wall.Match.ActiveHeroes.Count; i++)
            {
                var other = _wall.Match.ActiveHeroes[i];
                var teamCheck = _stats.TargetType == BattleTargetFilter.All ||
                           (other == _owner && _stats.TargetType == BattleTargetFilter.Self ||
                           other.PlayerIndex == _owner.PlayerIndex && other.UniqueId != _owner.UniqueId && _stats.TargetType == BattleTargetFilter.Ally ||
                           other.TeamIndex == _owner.TeamIndex && other.UniqueId != _owner.UniqueId && _stats.TargetType == BattleTargetFilter.Team ||
                           other.TeamIndex != _owner.TeamIndex && _stats.TargetType == BattleTargetFilter.Enemy);

                var laneCheck = other.Stats.NoLaneCheck || _stats.LaneFilterType == BattleTargetLaneFilter.All ||
                           (other.LaneIndex == _owner.LaneIndex && _stats.LaneFilterType == BattleTargetLaneFilter.Same ||
                           other.LaneIndex != _owner.LaneIndex && _stats.LaneFilterType == BattleTargetLaneFilter.Different);

                var isVisible = other.CurrentInvisibility == BattleAttackType.None && _stats.Type != BattleAttackType.Artifact ||
                    other.CurrentInvisibility != BattleAttackType.None && (other.CurrentInvisibility & _stats.Type) != _stats.Type;

                if (!teamCheck || !laneCheck || other.WantsRemove || !isVisible)
                    continue;

                // A hero counts as in front when it lies behind the wall relative to the wall's
                // facing and ahead of the owner, that is, between them. A hero whose centre is
                // inside the wall's collision circle also counts.
                var inFrontWall = Vector3D.Dot(_wall.Direction, (other.WorldPosition - _wall.WorldPosition).Unit()) < 0;
                var inFrontArcher = Vector3D.Dot(_owner.Direction, (other.WorldPosition - _owner.WorldPosition).Unit()) > 0;
                var inFront = inFrontWall && inFrontArcher;
                var inside = (other.WorldPosition - _wall.WorldPosition).LengthSquare <= _wall.Stats.CollisionRadius * _wall.Stats.CollisionRadius;
                if (inFront || inside)
                {
                    // Every effect is applied once, here at Enter, not again each cycle.
                    for (ushort j = 0; j < _stats.Effects.Count; j++)
                    {
                        other.ApplySkillEffect(_owner, _index, j, _stats.Effects[j]);
                    }
                }
            }

            // While the wall stands, the owner's immunity and invisibility are Undetectable and
            // its effect invisibility is All. Both exit paths reset them.
            _owner.CurrentImmunity = BattleAttackType.Undetectable;
            _owner.CurrentEffectInvisibility = BattleSkillEffectType.All;
            _owner.CurrentInvisibility = BattleAttackType.Undetectable;
        }

        private void OnWallStateChanged(HeroStatus state)
        {
            if (state == HeroStatus.Dead)
            {
                _wall = null;
                // Values are restored from the owner's Stats and InitialInvisibility, not from
                // whatever they held before Enter.
                _owner.CurrentImmunity = _owner.Stats.Immunity;
                _owner.CurrentEffectInvisibility = _owner.Stats.EffectImmunity;
                _owner.CurrentInvisibility = _owner.InitialInvisibility;
                _owner.GotoNextState();
            }
        }

        public void Simulate(float deltaTime)
        {
            _currentCycle += deltaTime;
            // Each elapsed cycle, while a wall exists, the owner deals Damage to it, wearing it
            // down. The clock resets to 0 and drops any overshoot: with CycleLength 1, a clock of
            // 1.3 restarts at 0, not 0.3.
            if (_currentCycle >= _stats.CycleLength && _wall != null)
            {
                _currentCycle = 0;
                _wall.OnHit(_owner, _stats.Damage);
            }

            // Also catches a wall marked for removal without a Dead state change. If Simulate runs
            // after the handler, _wall is null, so this repeats the same restore and
            // GotoNextState.
            if (_wall == null || _wall.WantsRemove)
            {
                _owner.CurrentImmunity = _owner.Stats.Immunity;
                _owner.CurrentEffectInvisibility = _owner.Stats.EffectImmunity;
                _owner.CurrentInvisibility = _owner.InitialInvisibility;
                _owner.GotoNextState();
            }
        }

        public void Exit() { }
        public void Destroy() { }
    }
}
