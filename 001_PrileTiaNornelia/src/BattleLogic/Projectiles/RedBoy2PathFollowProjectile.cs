/*
 * Moves a projectile along one lane path as a fraction of the path's length. It hits heroes that
 * overlap it and asks to be removed once it passes its travel limit or runs out of hits. Init
 * picks the path, the start fraction and the hit budget, and Simulate then advances the projectile
 * each tick, refreshes targets and applies hits. A projectile with MaxHits of 1 instead latches
 * onto the first hero it touches and stops, then watches both that hero and the owner for death.
 * Destroy spawns follow-up projectiles on every lane if the latched hero died.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.BattleLogic.Projectiles;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Battle;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Domain.HeroInfo;
using PrileTia.Nornelia.Util;

namespace PrileTia.Nornelia.BattleLogic.Projectiles
{
  /// <summary>
  /// Filled by the JSON round-trip in Init; when the owner has Extra data, Damage replaces the
  /// skill damage for contact hits.
  /// </summary>
  internal class RedBoy2PathFollowProjectile2Info
  {
    public int Damage = 0;
  }

  internal class RedBoy2PathFollowProjectile : IProjectile
  {
    private int _laneIndex;
    private IHero _owner;
    private byte _index;
    private HeroSkillStats _skillStats;
    private Match _match;
    private List<IHero> _targets;
    private List<IHero> _ignoreList;
    private PathInfo _path;
    private float _lanePosition;
    private float _maxLanePos;
    /// <summary>
    /// Hits left for the contact loop; a MaxHits of zero means unlimited and is stored as
    /// int.MaxValue.
    /// </summary>
    private int _remainingHits;
    /// <summary>
    /// Set only when the latched hero dies; Destroy spawns follow-up projectiles only when this is
    /// true.
    /// </summary>
    private bool SpawnTargetOnDeath;
    private IHero _target;
    private bool _stopMoving;
    private RedBoy2PathFollowProjectile2Info _extraDamge = null;

    #region IProjectile Implementation

    public ProjectileStats Stats { get; private set; }

    public uint UniqueId { get; private set; }

    public int TeamIndex { get; set; }

    public int PlayerIndex { get; set; }

    public float Speed { get; set; }

    public bool WantsRemove { get; private set; }

    public Vector3D WorldPos { get; set; }

    public bool IsOnLane { get; private set; }

    public float LanePosition
    {
      get
      {
        return this._lanePosition;
      }
      set
      {
        this._lanePosition = value;
      }
    }

    public int LaneIndex
    {
      get
      {
        return this._laneIndex;
      }
      set
      {
        this._laneIndex = value;
        // Finds this player's path for the new lane; if none matches, the previous path is kept.
        foreach (PathInfo p in this._owner.Match.Map.Paths)
        {
          if (p.PlayerIndex == this.PlayerIndex && p.LaneIndex == value)
          {
            this._path = p;
            return;
          }
        }
      }
    }

    #endregion

    public RedBoy2PathFollowProjectile(ProjectileStats stats)
    {
      this.Stats = stats;
    }

    public void Init(uint uniqueId, IHero owner, byte attackIndex, List<IHero> targets, int laneIndex, Vector3D worldPos)
    {
      this.UniqueId = uniqueId;
      this.PlayerIndex = owner.PlayerIndex;
      this._owner = owner;
      this._index = attackIndex;
      this._skillStats = owner.Stats.Skills[attackIndex];
      this._match = owner.Match;
      this.IsOnLane = false;
      this._stopMoving = false;
      this.SpawnTargetOnDeath = false;
      this._targets = new List<IHero>();
      this._ignoreList = new List<IHero>();
      this._remainingHits = this.Stats.MaxHits == 0 ? int.MaxValue : this.Stats.MaxHits;

      // If the lane index is -1, we need to use the position of the owner.
      if (laneIndex == -1)
      {
        this._laneIndex = this._owner.LaneIndex;
        this._path = this._owner.CurrentPath;
      }

      // Otherwise we need the owner's path with the given lane index.
      else
      {
        this._laneIndex = laneIndex;
        this._path = owner.Match.Map.Paths.First(p => p.PlayerIndex == this.PlayerIndex && p.LaneIndex == laneIndex);
      }

      // Converts world speed into lane fraction per second, e.g. speed 4 on a path of length 20
      // advances 0.2 of the lane each second.
      this.Speed = this.Stats.Speed / this._path.Length;

      // For the laser lets move the projectile to the same start position as the hero.
      // Since the cursor may go outside the laser path this makes sure we always are on path.
      if (this.Stats.MaxHits == 1)
      {
        this._lanePosition = owner.LanePosition;
        worldPos = this._path.GetPositionByPercentage(this._lanePosition);
      }

      // Otherwise find the position closest to the given position.
      else
      {
        this._lanePosition = this._path.GetPercentageWithPosition(worldPos);
        this.WorldPos = worldPos;
      }

      // Travel limit relative to the start, e.g. start 0.7 with MaxTravelDist 0.5 gives 1.2,
      // clamped to 1, so removal happens at the path's end.
      this._maxLanePos = this._lanePosition + this.Stats.MaxTravelDist;
      this._maxLanePos = Utilities.Clamp(this._maxLanePos, 0f, 1f);

      if (this._owner.Stats.Extra != null)
      {
        // Serializing and then deserializing maps whatever object Extra holds onto the Damage
        // field by name; if there is no Damage, it stays 0.
        this._extraDamge = JsonConvert.DeserializeObject<RedBoy2PathFollowProjectile2Info>(JsonConvert.SerializeObject(this._owner.Stats.Extra));
      }
    }

    /// <summary>
    /// Rebuilds _targets from active heroes that pass the skill's team, lane and invisibility
    /// filters and are not in the ignore list.
    /// </summary>
    private void FindTargets()
    {
      this._targets.Clear();

      for (int i = 0; i < this._match.ActiveHeroes.Count; ++i)
      {
        IHero hero = this._match.ActiveHeroes[i];
        bool isTargetType = this._skillStats.TargetType == BattleTargetFilter.All
          || (hero == this._owner && this._skillStats.TargetType == BattleTargetFilter.Self)
          || (hero.PlayerIndex == this._owner.PlayerIndex && this._skillStats.TargetType == BattleTargetFilter.Ally)
          || (hero.TeamIndex == this._owner.TeamIndex && hero.UniqueId != this._owner.UniqueId && this._skillStats.TargetType == BattleTargetFilter.Team)
          || (hero.TeamIndex != this._owner.TeamIndex && this._skillStats.TargetType == BattleTargetFilter.Enemy);
        bool isLaneType = this._skillStats.LaneFilterType == BattleTargetLaneFilter.All
          || (hero.LaneIndex == this._laneIndex && this._skillStats.LaneFilterType == BattleTargetLaneFilter.Same)
          || (hero.LaneIndex != this._laneIndex && this._skillStats.LaneFilterType == BattleTargetLaneFilter.Different);
        // A hero stays targetable unless its invisibility flags cover every flag of the skill's
        // attack type.
        bool matchesInvisibilityFilter = hero.CurrentInvisibility == BattleAttackType.None
          || (hero.CurrentInvisibility != BattleAttackType.None && (hero.CurrentInvisibility & this._skillStats.Type) != this._skillStats.Type);

        if (!isTargetType || !isLaneType || !matchesInvisibilityFilter || this._ignoreList.Contains(hero))
        {
          continue;
        }

        // Each added hero gets a PreHit call; e.g. a hero at fraction 0.6, the projectile at 0.4
        // and a speed of 0.5 per second give a time to hit of 0.4 s.
        this._targets.Add(hero);

        // This divides a lane fraction by the lane fraction per second in Speed above.
        float timeToHit = Math.Abs(this._path.GetPercentageWithPosition(hero.WorldPosition) - this.LanePosition) / this.Speed;

        // Run pre-hit hooks.
        hero.PreHit(this._owner, this._index, this._skillStats, timeToHit);
      }
    }

    public void Simulate(float deltaTime)
    {
      if (!this._stopMoving)
      {
        this._lanePosition = this._lanePosition + this.Speed * deltaTime;
        this.WorldPos = this._path.GetPositionByPercentage(this._lanePosition);
      }

      // Running out of hits removes multi-hit projectiles, but a MaxHits 1 projectile stays until
      // its lane limit or a watched death sets WantsRemove.
      if (this._lanePosition >= this._maxLanePos || (this._remainingHits == 0 && this.Stats.MaxHits != 1))
      {
        this.WantsRemove = true;
      }

      if (this.WantsRemove)
      {
        return;
      }

      // Called twice per tick, so pre-hit hooks also run twice; the second call leaves out the
      // hero latched by the first loop through the ignore list.
      this.FindTargets();

      int i = 0;

      for (; i < this._targets.Count; ++i)
      {
        // Overlap test: squared distance minus target radius squared below projectile radius
        // squared, e.g. 4 minus 1 against radius 2 gives 3 < 4, a hit. Setting _stopMoving makes
        // later heroes fail, so at most one hero is latched.
        if ((this._targets[i].WorldPosition - this.WorldPos).LengthSquare -
          this._targets[i].Stats.CollisionRadius * this._targets[i].Stats.CollisionRadius <
          this.Stats.CollisionRadius * this.Stats.CollisionRadius &&
          this.Stats.MaxHits == 1 && !this._stopMoving
        )
        {
          this._target = this._targets[i];
          this._target.OnHit(this._owner, this._index, this._skillStats);
          this._ignoreList.Add(this._target);
          this._stopMoving = true;
          // The latched hero is watched for death, and its effect invisibility stays All until the
          // owner's death handler restores it.
          this._target.OnStateChange += this.OnTargetChangeState;
          this._target.CurrentEffectInvisibility = BattleSkillEffectType.All;
          this._owner.OnStateChange += this.onHeroChangeState;
          this._owner.Match.RaiseProjectileHitEvent(this.UniqueId, this.Stats);
        }
      }

      this.FindTargets();

      i = 0;

      for (; i < this._targets.Count; ++i)
      {
        IHero hero = this._targets[i];

        // Contact hits go to each overlapping hero while hits remain; for MaxHits 1 the budget is
        // 1, so at most one further hero is damaged.
        if ((hero.WorldPosition - this.WorldPos).LengthSquare - hero.Stats.CollisionRadius * hero.Stats.CollisionRadius <
          this.Stats.CollisionRadius * this.Stats.CollisionRadius &&
          this._remainingHits > 0
        )
        {
          hero.OnHit(this._owner, this._extraDamge != null ? this._extraDamge.Damage : this._skillStats.Damage);
          this._ignoreList.Add(hero);
          this._owner.Match.RaiseProjectileHitEvent(this.UniqueId, this.Stats);
          this._remainingHits--;
        }
      }
    }
    /// <summary>
    /// On the owner's death, a latched hero that is still alive gets its EffectImmunity back and
    /// advances its state, and the projectile asks to be removed.
    /// </summary>
    public void onHeroChangeState(HeroStatus stats)
    {
      if (stats == HeroStatus.Dead)
      {
        if (this._target.Health > 0)
        {
          this._target.CurrentEffectInvisibility = this._target.Stats.EffectImmunity;
          this._target.GotoNextState();
        }
        this.WantsRemove = true;
        if (this._owner != null)
        {
          this._owner.OnStateChange -= this.onHeroChangeState;
        }
      }
    }

    /// <summary>
    /// On the latched hero's death, marks the follow-up spawn for Destroy and asks for removal.
    /// </summary>
    public void OnTargetChangeState(HeroStatus stats)
    {
      if (stats == HeroStatus.Dead)
      {
        this.SpawnTargetOnDeath = true;
        this.WantsRemove = true;
        if (this._target != null)
        {
          this._target.OnStateChange -= this.OnTargetChangeState;
        }
      }
    }

    public void Destroy()
    {
      // Spawns one projectile per map lane at the current position, only for a Projectile spawn
      // type; this must run before the references below are cleared.
      if (this.Stats != null && this.Stats.SpawnId != 0 && this.SpawnTargetOnDeath)
      {
        for (int i = 0; i < this._match.Map.LaneCount; ++i)
        {

          IProjectile projectile;

          switch (this.Stats.SpawnType)
          {
            case BattleSpawnType.Projectile:
              projectile = this._match.SpawnProjectile(this._owner, this._index, this.Stats.SpawnId, null, i, this.WorldPos);
              break;
          }
        }
      }

      this.Stats = null;
      this._owner = null;
      this._targets.Clear();
      this._ignoreList.Clear();
      this._match = null;
    }
  }
}
