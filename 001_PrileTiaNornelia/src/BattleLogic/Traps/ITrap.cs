/*
 * Contract for a trap that a hero places on a lane, carrying team, player, lane and world
 * position, a dirty flag, and Simulate and Remove.
 */
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Battle;

namespace PrileTia.Nornelia.BattleLogic.Traps
{
    public interface ITrap
    {
        TrapInfo Info { get; }
        uint UniqueId { get; }
        int TeamIndex { get; set; }
        int PlayerIndex { get; set; }
        
        bool WantsRemove { get; }
        
        int LaneIndex { get; set; }
        float LanePosition { get; set; }
        Vector3D WorldPosition { get; set; }
        bool IsDirty { get; set; }

        /// <summary>
        /// Unlike the projectile's Init, this one returns a bool result.
        /// </summary>
        bool Init(uint uniqueId, IHero owner, byte attackIndex, int laneIndex);
        void Simulate(float deltaTime);
        void Remove();
    }
}
