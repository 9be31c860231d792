/*
 * Plain data holder for one trap: unique id, owning player, lane and trap id.
 */
namespace PrileTia.Nornelia.AI
{
    public class AiTrap
    {
        public int UniqueId;
        public int PlayerIndex;
        public int LaneIndex;
        public int TrapId;
    }
}
