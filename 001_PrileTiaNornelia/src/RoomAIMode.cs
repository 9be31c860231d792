/*
 * Which AI mode a room runs, with None as the 0 default.
 */
namespace PrileTia.Nornelia
{
    public enum RoomAIMode
    {
        None,
        Normal,
        BossFight
    }
}
