/*
 * Hero shape kinds, Round (0) or Rectangle (1).
 */
namespace PrileTia.Nornelia.Domain.HeroInfo
{
    public enum HeroShapeType
    {
        Round,
        Rectangle
    }
}
