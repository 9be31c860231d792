namespace PrileTia.Nornelia.BattleLogic
{
	/// <summary>
	/// Represents when a Hero's player index changed (e.g. when a hero switches possession to another player). e.g. in narkwitch
	/// </summary>
	public class BattleHeroPlayerIndexChangedArgs : System.EventArgs
    {
		/// <summary>
		/// Identifies the hero whose ownership moved from OldPlayerIndex to NewPlayerIndex.
		/// </summary>
		public ushort UniqueId;
		public int OldPlayerIndex;
		public int NewPlayerIndex;
    }
}
