using PrileTia.Nornelia.Domain.Enum;
namespace PrileTia.Nornelia.BattleLogic
{
    /// <summary>
    /// Represents when battle has reset
    /// </summary>
    public class BattleResetEventArgs : System.EventArgs { }
}
