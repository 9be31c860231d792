/*
 * Holds one ranked leaderboard row, with two list helpers that filter rows by faction and sum
 * their net wins.
 */
using PrileTia.Nornelia.UserType;
using System.Collections.Generic;

namespace PrileTia.Nornelia.Domain
{
    public class LeaderboardEntry
    {
        public int Rank { get; set; }
        public long UId { get; set; }
        public string Name { get; set; }
        public int Win { get; set; }
        public int Loss { get; set; }
        public int NetWin { get; set; }
        public int PortraitId { get; set; }
        public int OldRank { get; set; }
        public int RankChange { get; set; }
        public Faction Faction { get; set; }
    }

    public static class LeaderboardEntryExtensions
    {
        /// <summary>
        /// Returns a new list in input order holding rows of the given faction plus rows marked
        /// BOTH. Passing BOTH itself yields only the BOTH rows.
        /// </summary>
        public static List<LeaderboardEntry> GetFactionLeaderboard(this List<LeaderboardEntry> list, Faction faction)
        {
            List<LeaderboardEntry> ret = new List<LeaderboardEntry>();
            foreach (LeaderboardEntry entry in list)
            {
                if (entry.Faction == faction || entry.Faction == Faction.BOTH)
                    ret.Add(entry);
            }
            return ret;
        }

        /// <summary>
        /// Unlike the filter above, this counts only exact faction matches, so BOTH rows add
        /// nothing here. An empty list gives 0.
        /// </summary>
        public static int GetFactionOverall(this List<LeaderboardEntry> list, Faction faction)
        {
            int overall = 0;

            foreach (LeaderboardEntry entry in list)
            {
                if (entry.Faction == faction)
                    overall += entry.NetWin;
            }
            return overall;
        }
    }

}
