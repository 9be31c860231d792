/*
 * Carries the outcome of a finished battle as settable properties; it has no byte serialization of
 * its own, and PlayersHealthRemaining stays null until a caller assigns a list.
 */
using System.Collections.Generic;
using PrileTia.Nornelia.Domain.Enum;
namespace PrileTia.Nornelia.BattleLogic
{
	/// <summary>
	/// Represents when battle has ended
	/// </summary>
	public class BattleEndedEventArgs : System.EventArgs
    {
		public int PlayerIndex { get; set; }
		public BattleResult Result { get; set; }
		public BattleRewardType RewardType { get; set; }
		public int RewardAmount { get; set; }
		public int Exp { get; set; }
        public float Duration { get; set; }
        public List<int> PlayersHealthRemaining {get; set; }
        public byte WinningTeam { get; set; }
        public BattleEndReason Reason { get; set; }
	}
}
