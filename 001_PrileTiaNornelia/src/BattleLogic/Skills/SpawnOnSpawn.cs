/*
 * Spawns configured objects at set points within a timed cycle, optionally in a random lane. It
 * can link spawned heroes so that the owner is flagged for removal when one of them dies. Enter
 * counts a use and restarts the cycle. Simulate fires spawns at the hit fractions. Destroy unhooks
 * every linked child.
 */
namespace PrileTia.Nornelia.BattleLogic.Skills
{
    using System;
    using System.Collections.Generic;
    using Domain.Enum;
    using Heroes;
    using Newtonsoft.Json;
    using PrileTia.Nornelia.Domain;
    using PrileTia.Nornelia.Domain.HeroInfo;

    internal class SpawnOnSpawnExtraInfo
    {
        public bool Linked;
        public bool RandomLane;
    }

    public class SpawnOnSpawn : ISkill
    {
        private byte                   _index;
        private HeroSkillStats         _stats;
        private IHero                  _owner;
        private float                  _currentCycleTime;
        private int                    _useCount;
        private SpawnOnSpawnExtraInfo  _extra;
        private float                  _cooldownStartTime;
        private int                    _nextHitIndex;
        private readonly List<IHero>   _linkedChildren = new List<IHero>();

        public void Setup(byte index, HeroSkillStats stats, IHero owner)
        {
            _index    = index;
            _stats    = stats;
            _owner    = owner;
            // Extra is optional. With no extra data, the spawn goes to the owner's lane and
            // nothing is linked.
            if(stats.Extra != null)_extra   = JsonConvert.DeserializeObject<SpawnOnSpawnExtraInfo>(JsonConvert.SerializeObject(stats.Extra));
            _cooldownStartTime = Single.MinValue;
        }

        public bool CanExecute()
        {
            // A MaxUses of 0 means unlimited uses.
            return (this._useCount < this._stats.MaxUses || this._stats.MaxUses == 0)
                   && this._owner.Match.GetTimeSinceBattleStart() - this._cooldownStartTime > this._stats.Cooldown;
        }

        public bool WantsExecute()
        {
            return true;
        }

        public List<IHero> FindTargets()
        {
            return null;
        }

        public void Enter()
        {
            this._useCount += 1;
            this._currentCycleTime = 0;
            
            // The cooldown is counted from the end of the cycle. Entered at 10 with CycleLength 2
            // and Cooldown 5, CanExecute passes again only after 17.
            _cooldownStartTime = _owner.Match.GetTimeSinceBattleStart() + _stats.CycleLength;

            this._nextHitIndex = 0;
        }

        public void Simulate(float deltaTime)
        {
            this._currentCycleTime += deltaTime;
            if (this._currentCycleTime >= this._stats.CycleLength)
            {
                // No return follows, so a hit that is due on this tick still spawns.
                this._owner.GotoNextState();
            }

            // Hits holds fractions of the cycle: with CycleLength 2, a value of 0.5 spawns once
            // the time passes 1. At most one hit fires per tick.
            if (this._nextHitIndex < this._stats.Hits.Count && this._currentCycleTime > this._stats.Hits[this._nextHitIndex] * this._stats.CycleLength)
            {
                this._nextHitIndex += 1;
                this.SpawnObject();
            }
        }

        private void SpawnObject()
        {
            Random random      = new Random();
            // Random lanes range from 0 up to LaneCount − 1.
            var    lane        = _extra != null && _extra.RandomLane ? random.Next(0, this._owner.Match.Map.LaneCount) : _owner.LaneIndex;
            var    hero        = _owner.Match.SpawnById(this._owner, this._index, this._stats.SpawnType, this._stats.SpawnId, lane, null, default);

            if (_extra != null && _extra.Linked)
            {
                // Only spawned heroes are linked. Projectiles and traps are left alone, and any
                // other spawn type throws.
                switch (_stats.SpawnType)
                {
                    case BattleSpawnType.Projectile:
                        break;
                    case BattleSpawnType.Trap:
                        break;
                    case BattleSpawnType.Hero:
                        IHero childHero = (IHero) hero;
                        // The child is kept in _linkedChildren so that Destroy can remove this
                        // subscription.
                        childHero.OnStateChange += this.OnChildHeroStateChange;
                        this._linkedChildren.Add(childHero);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        private void OnChildHeroStateChange(HeroStatus heroStatus)
        {
            if (heroStatus == HeroStatus.Dead)
            {
                // The death of a linked child only sets the owner's removal flag here.
                _owner.WantsRemove = true;
            }
        }

        public void Exit()
        {
        }

        public void Destroy()
        {
            foreach (IHero child in this._linkedChildren)
            {
                child.OnStateChange -= this.OnChildHeroStateChange;
            }
            this._linkedChildren.Clear();
            this._owner = null;
            this._stats = null;
        }
    }
}
