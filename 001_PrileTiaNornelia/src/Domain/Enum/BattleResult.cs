/*
 * Battle outcomes. The upper-case names alias Win, Lose and Draw, and PLAYER_ONE_WIN and
 * PLAYER_TWO_WIN are among them.
 */
namespace PrileTia.Nornelia.Domain.Enum
{
    public enum BattleResult : byte
    {
        Win,
        Lose,
        Draw,
        QuitLocal,
        QuitRemote,
        Invalid,
        Cancel,
        Reject,
        TIMEOUT,
        ReplayEnded,
        VICTORY = Win,
        PLAYER_ONE_WIN = Win,
        DEFEAT = Lose,
        PLAYER_TWO_WIN = Lose,
        DRAW = Draw
    }
}
