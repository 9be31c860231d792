/*
 * Why a battle ended, stored as a byte.
 */
namespace PrileTia.Nornelia.Domain.Enum
{
    public enum BattleEndReason : byte
    {
        Normal,
        PlayerQuit,
        OpponentQuit,
        OpponentDisconnected,
    }
}
