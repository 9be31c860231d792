/*
 * Holds plain public fields for one hero: unique id, owning player, lane, hero id, position and
 * flags.
 */
namespace PrileTia.Nornelia.AI
{
    public class AiHeroInfo
    {
        public int UniqueId;
        public int PlayerIndex;
        public int LaneIndex;
        public int HeroId;
        public float Position;
        public uint Flags { get; set; }
    }
}
