/*
 * Serializable kinds of hit force, Force (0) or Explosion (1).
 */
namespace PrileTia.Nornelia.Domain.HeroInfo
{
    [System.Serializable]
    public enum HitForceType
    {
        Force,
        Explosion
    }
}
