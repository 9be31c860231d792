/*
 * Force data a skill applies on hit: its magnitude and force type.
 */
namespace PrileTia.Nornelia.Domain.HeroInfo
{
    public class HitForce
    {
        public float ForceMagnitude;
        public HitForceType Type;
    }
}
