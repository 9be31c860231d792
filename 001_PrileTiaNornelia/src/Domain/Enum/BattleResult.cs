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
        Reject
    }
}
