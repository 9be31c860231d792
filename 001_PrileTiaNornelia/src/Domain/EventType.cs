/*
 * Server event kinds, stored as a byte, including paired enable and disable entries for
 * matchmaking.
 */
namespace PrileTia.Nornelia.Domain
{
    public enum EventType : byte
    {
        BroadCast,
        Notification,
        RoomOpen,
        RoomClose,
        WeeklyAward,
        MonthlyAward,

        EnableManualMatchMaking,
        DisableManualMatchMaking,

        EnableGameMasterMatchMaking,
        DisableGameMasterMatchMaking,

        WorldBossRelease
    }
}
