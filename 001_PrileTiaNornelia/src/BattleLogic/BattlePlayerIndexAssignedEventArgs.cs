namespace PrileTia.Nornelia.BattleLogic {
	/// <summary>
	///  Represents when a player index is assigned to the current client
	/// </summary>
	public class BattlePlayerIndexAssignedEventArgs : System.EventArgs
    {
        /// <summary>
        /// Set locally; this message has no byte form of its own.
        /// </summary>
        public int PlayerIndex { get; set; }
    }
}
