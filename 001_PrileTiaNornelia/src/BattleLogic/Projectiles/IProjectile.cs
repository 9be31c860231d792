/*
 * Contract for a projectile fired by a hero. Init ties it to an owner, an attack slot, a target
 * list, and a starting lane and position, then Simulate steps it, with WantsRemove and Destroy
 * covering its removal.
 */
using PrileTia.Nornelia.BattleLogic.Heroes;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Battle;

namespace PrileTia.Nornelia.BattleLogic.Projectiles
{
    public interface IProjectile
    {
        ProjectileStats Stats { get; }
        uint UniqueId { get; }
        
        int TeamIndex { get; set; }
        int PlayerIndex { get; set; }
        int LaneIndex { get; set; }
        float Speed { get; set; }
        bool WantsRemove { get; }
        Vector3D WorldPos { get; set; }
        bool IsOnLane { get; }
        float LanePosition { get; }

        /// <summary>
        /// List is written fully qualified because this file does not import
        /// System.Collections.Generic.
        /// </summary>
        void Init(uint uniqueId, IHero owner, byte attackIndex, System.Collections.Generic.List<IHero> targets, int laneIndex, Vector3D worldPos);
        void Simulate(float deltaTime);
        void Destroy();
    }
}
