/*
 * Moves a hero forward along its lane while it spawns objects at a fixed interval, and restarts
 * the charge cycle while the cooldown and lane position allow it. Setup must run first. Enter
 * starts the cooldown and resets both timers. Simulate spawns, moves the owner, and then either
 * restarts the cycle or leaves it.
 */
namespace PrileTia.Nornelia.BattleLogic.Skills
{
    using System.Collections.Generic;
    using Newtonsoft.Json;
    using PrileTia.Nornelia.BattleLogic.Heroes;
    using PrileTia.Nornelia.Domain;
    using PrileTia.Nornelia.Domain.Enum;
    using PrileTia.Nornelia.Domain.HeroInfo;

    internal class SpawnChargeExtraInfo
    {
        public float SpawnInterval;
    }

    public class SpawnCharge : ISkill
    {
        private SpawnChargeExtraInfo _extra;
        private byte                 _index;
        private HeroSkillStats       _stats;
        private IHero                _owner;
        private float                _timePassed;
        private float                _timeSinceLastSpawn;
        private float                _chargeSpeed;
        private float                _cooldownStartTime;

        public void Setup(byte index, HeroSkillStats stats, IHero owner)
        {
            this._index    = index;
            this._stats    = stats;
            this._owner    = owner;
            // Extra is round-tripped through JSON to get a typed object, so a missing
            // SpawnInterval reads as 0, which means a spawn on every tick.
            this._extra    = JsonConvert.DeserializeObject<SpawnChargeExtraInfo>(JsonConvert.SerializeObject(stats.Extra));
            // Converts speed into lane-position units per second: ChargeSpeed 10 over a path of
            // length 50 gives 0.2, so a full lane takes 5 seconds.
            this._chargeSpeed  = stats.ChargeSpeed / owner.CurrentPath.Length;
            this._cooldownStartTime = float.MinValue;
        }

        public bool CanExecute()
        {
            bool beforeHalf = this._owner.LanePosition < 0.99999f;
            return this._owner.Match.GetTimeSinceBattleStart() - this._cooldownStartTime > this._stats.Cooldown
                   && beforeHalf;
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
            this._cooldownStartTime = this._owner.Match.GetTimeSinceBattleStart();
            this._timePassed = 0;
            this._timeSinceLastSpawn = 0;
        }

        public void Simulate(float deltaTime)
        {
            this._timePassed         += deltaTime;
            this._timeSinceLastSpawn += deltaTime;
            if (this._timeSinceLastSpawn >= this._extra.SpawnInterval)
            {
                // The counter resets to zero instead of subtracting the interval, so any overshoot
                // is dropped: an interval of 0.5 with 0.3-second ticks spawns at 0.6 and 1.2.
                this._timeSinceLastSpawn = 0;
                _owner.Match.SpawnById(_owner, this._index, this._stats.SpawnType, this._stats.SpawnId, _owner.LaneIndex, null, default);
            }

            if (this._timePassed >= this._stats.CycleLength)
            {
                // Enter set the cooldown start at the beginning of this cycle, so this re-check
                // passes only when Cooldown is shorter than CycleLength.
                if(CanExecute()) Enter();
                else this._owner.GotoNextState();
            }
                
            this._owner.SetPosition(this._owner.LanePosition + this._chargeSpeed * deltaTime);
        }

        public void Exit()
        {
        }

        public void Destroy()
        {
        }
    }
}
