using PrileTia.Nornelia.Domain.Enum;

namespace PrileTia.Nornelia.Domain.Battle
{
    /// <summary>
    /// One projectile type; an empty Class falls back to Projectile.
    /// </summary>
    public class ProjectileStats
    {
        public int ProjectileId;
        public string Class;
        public float Speed;
        public float Delay;
        public float CollisionRadius;
        public int MaxHits;
        public float MaxTravelDist;
        public BattleSpawnType SpawnType;
        public int SpawnId;
        public string OnHitSound;
        public string OnEndFx;
    }
}
