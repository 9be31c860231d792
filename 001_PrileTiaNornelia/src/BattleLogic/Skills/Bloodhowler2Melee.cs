/*
 * Runs a melee attack that locks onto the best-ranked valid hero and strikes it at set fractions
 * of an attack cycle. It also moves mana between the two players after a set number of hits.
 * WantsExecute stores the chosen target for Enter and Simulate to use. Enter warns that target of
 * the first hit, and Simulate advances time, re-targets at each cycle end and applies hits.
 * FindTarget and Simulate share IsValidTarget for all filtering.
 */
using System;
using System.Collections.Generic;
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Domain.HeroInfo;
using PrileTia.Nornelia.Util;

using Newtonsoft.Json;

namespace PrileTia.Nornelia.BattleLogic.Skills {
	public class Bloodhowler2MeleeExtra {
		public int LifeStealAmount;
		public int LifeStealInterval;
		public int ManaStealAmount;
		public int ManaStealInterval;
	}

	public class Bloodhowler2Melee : ISkill {
		private HeroSkillStats _stats;
		private IHero _owner;
		private Match _match;
		private float _rangeSquared;
		private float _cooldownStartTime;
		private float _currentCycleTime;
		private byte _index;
		private IHero _currentTarget;
		private IHero _newTarget;
		private int _nextHitIndex;
		/// <summary>
		/// Attack cycle already divided by the owner's attack speed multiplier, so a cycle of 1.0
		/// at multiplier 2 lasts 0.5 seconds.
		/// </summary>
		private float _cycleLength;
		private readonly HeroSort _sorter = new HeroSort();
		private Bloodhowler2MeleeExtra _extra;
		private float _coolDown;
		/// <summary>
		/// Hits counted toward the next mana transfer; Enter does not reset it, so the count
		/// carries over between uses.
		/// </summary>
		private int _manaStealHitCount;

		public void Setup(byte index, HeroSkillStats stats, IHero owner) {
			_index = index;
			_stats = stats;
			_owner = owner;
			_match = owner.Match;
			_rangeSquared = _stats.Range * _stats.Range;
			_cooldownStartTime = float.MinValue;
			_sorter.Owner = owner;
			_sorter.Cond = BattleSortCondition.PriorityDistance;
			_cycleLength = stats.CycleLength / owner.AttackSpeedMuliplier;
			_coolDown = _stats.Cooldown;
			
			if (_stats.Extra != null){
				_extra = JsonConvert.DeserializeObject<Bloodhowler2MeleeExtra>(JsonConvert.SerializeObject(_stats.Extra));
			}
		}

		public bool CanExecute() {
			// Enter sets _coolDown to zero, so after the first use this passes as soon as battle
			// time has moved past the last Enter.
			return _owner.CurrentState != HeroStatus.Dead && _owner.Health > 0 && _match.GetTimeSinceBattleStart() - _cooldownStartTime > _coolDown;
		}

		public virtual bool WantsExecute() {
			IHero currentTarget = FindTarget();

			if (currentTarget != null) {
				_currentTarget = currentTarget;
				return true;
			}
			return false;
		}

		private IHero FindTarget() {
			var ret = new List<IHero>();
			foreach (IHero other in _match.ActiveHeroes) {
				if (IsValidTarget(other)) {
					ret.Add(other);
				}
			}

			// The sorter ranks by PriorityDistance relative to the owner and the first entry wins;
			// an empty list yields null.
			ret.Sort(_sorter);
			return ret.Count > 0 ? ret[0] : null;
		}

		private bool IsValidTarget(IHero other) {
			bool validTargetType = _stats.TargetType == BattleTargetFilter.All || other == _owner && _stats.TargetType == BattleTargetFilter.Self || other.PlayerIndex == _owner.PlayerIndex && other.UniqueId != _owner.UniqueId && _stats.TargetType == BattleTargetFilter.Ally || other.TeamIndex == _owner.TeamIndex && other.UniqueId != _owner.UniqueId && _stats.TargetType == BattleTargetFilter.Team || other.TeamIndex != _owner.TeamIndex && _stats.TargetType == BattleTargetFilter.Enemy;
			bool validLane = other.Stats.NoLaneCheck || _stats.LaneFilterType == BattleTargetLaneFilter.All || other.LaneIndex == _owner.LaneIndex && _stats.LaneFilterType == BattleTargetLaneFilter.Same || other.LaneIndex != _owner.LaneIndex && _stats.LaneFilterType == BattleTargetLaneFilter.Different;
			// A visible hero passes unless the skill's Type is Artifact; an invisible one passes
			// only when its flags do not cover every bit of the skill's Type.
			bool validInvisibility = other.CurrentInvisibility == BattleAttackType.None && _stats.Type != BattleAttackType.Artifact || other.CurrentInvisibility != BattleAttackType.None && (other.CurrentInvisibility & _stats.Type) != _stats.Type;
			if (!validTargetType || !validLane || !validInvisibility || other.WantsRemove)
				return false;

			bool validArc = (_stats.CosArc == -1.0f || Vector3D.Dot(_owner.Direction, (other.WorldPosition - _owner.WorldPosition).Unit()) >= _stats.CosArc);

			bool inRange = false;
			// Rectangular heroes are tested per axis: the gap along their facing minus
			// CollisionRadius and sideways minus HalfWidth must each be within Range, unsquared.
			if (other.Stats.ShapeType == HeroShapeType.Rectangle) {
				Vector3D d = _owner.WorldPosition - other.WorldPosition;
				float fLengthDist = (float)Math.Abs(d.ScalarProject(other.Direction)) - other.Stats.CollisionRadius;
				Vector3D wRightDir = Vector3D.CrossProduct(other.Direction, new Vector3D(0, 1, 0)).Unit();
				float wdRightDist = (float)Math.Abs(d.ScalarProject(wRightDir)) - other.Stats.HalfWidth;
				inRange = fLengthDist <= _stats.Range && wdRightDist < _stats.Range;
			} else {
				// Radii are subtracted as squares: centres 5 apart with radii 1 and 1 give 25 - 1
				// - 1 = 23, inside a Range of 5.
				float sqRange = (other.WorldPosition - _owner.WorldPosition).LengthSquare - _owner.Stats.CollisionRadius * _owner.Stats.CollisionRadius - other.Stats.CollisionRadius * other.Stats.CollisionRadius;
				inRange = sqRange <= _rangeSquared;
			}

			return validArc && inRange;
		}

		public void Enter() {
			_cooldownStartTime = _owner.Match.GetTimeSinceBattleStart();
			_currentCycleTime = 0.0f;
			_nextHitIndex = 0;
			_coolDown = 0f;
			// PreHit gets the first hit time from the unscaled cycle: CycleLength 1.2 with Hits[0]
			// 0.5 gives 0.6.
			float when = _stats.CycleLength;
			_cycleLength = _stats.CycleLength / _owner.AttackSpeedMuliplier;
			
			if (_stats.Hits.Count > 0) when *= _stats.Hits[0];

			// _newTarget holds the last hero warned through PreHit, so re-entering on the same
			// target sends no second warning.
			if (_currentTarget != null && !_currentTarget.Equals(_newTarget)) {
				_currentTarget.PreHit(_owner, _index, _stats, when);
				_newTarget = _currentTarget;
			}
		}

		public void Simulate(float deltaTime) {
			_currentCycleTime += deltaTime;

			if (_currentCycleTime >= _cycleLength) {
				// The current target is kept while it stays valid; otherwise a new one is searched
				// for, and with none the owner moves to its next state.
				if (_currentTarget == null || !IsValidTarget(_currentTarget)) {
					IHero nextTarget = FindTarget();
					if (nextTarget == null) {
						_owner.GotoNextState();
						return;
					}

					_currentTarget = nextTarget;
				}

				_nextHitIndex = 0;
				_currentCycleTime = 0.0f;
			}

			// At most one hit fires per call, once cycle time passes that hit's fraction of the
			// scaled cycle.
			if (_currentTarget != null && _nextHitIndex < _stats.Hits.Count && _currentCycleTime > _stats.Hits[_nextHitIndex] * _cycleLength) {
				++_nextHitIndex;
				_currentTarget.OnHit(_owner, _index, _stats);
				_manaStealHitCount++;
				// Every ManaStealInterval hits, the owner's player gains ManaStealAmount, clamped
				// between its current mana and InitialMana, and the target's player loses the
				// same, clamped from 0 to InitialMana; with interval 3 this happens on hits 3, 6
				// and so on.
				if (_manaStealHitCount >= _extra.ManaStealInterval){
					
					_manaStealHitCount = 0;
					Player player = _owner.Match.Players[_owner.PlayerIndex];
					player.CurrentMana = Utilities.Clamp(player.CurrentMana + _extra.ManaStealAmount, player.CurrentMana, player.InitialMana);

					Player enemyPlayer = _owner.Match.Players[_currentTarget.PlayerIndex];
					enemyPlayer.CurrentMana = Utilities.Clamp(enemyPlayer.CurrentMana - _extra.ManaStealAmount, 0, enemyPlayer.InitialMana);
				}
			}
		}

		public void Exit() {
		}

		public void Destroy() {
			_owner = null;
			_stats = null;
			_match = null;
		}
	}
}
