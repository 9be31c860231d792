/*
 * Checks the faction filter and faction total over a fixed board of four leaderboard entries.
 */
using System.Collections.Generic;
using System.Linq;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.UserType;
using Xunit;

namespace PrileTia.Tests.Domain
{
    public class LeaderboardEntryTests
    {
        static readonly List<LeaderboardEntry> Board = new List<LeaderboardEntry>
        {
            new LeaderboardEntry { UId = 1, Faction = Faction.HELL, NetWin = 5 },
            new LeaderboardEntry { UId = 2, Faction = Faction.BOTH, NetWin = 7 },
            new LeaderboardEntry { UId = 3, Faction = Faction.HEAVEN, NetWin = 3 },
            new LeaderboardEntry { UId = 4, Faction = Faction.HEAVEN, NetWin = -1 },
        };

        [Fact]
        public void FactionLeaderboardKeepsTheFactionAndBothInOrder()
        {
            // The filter keeps the requested faction plus BOTH, in board order: HEAVEN gives 2, 3,
            // 4 and HELL gives 1, 2; an empty board gives an empty result.
            Assert.Equal(new long[] { 2, 3, 4 }, Board.GetFactionLeaderboard(Faction.HEAVEN).Select(e => e.UId));
            Assert.Equal(new long[] { 1, 2 }, Board.GetFactionLeaderboard(Faction.HELL).Select(e => e.UId));
            Assert.Empty(new List<LeaderboardEntry>().GetFactionLeaderboard(Faction.HELL));
        }

        [Fact]
        public void FactionOverallSumsNetWinsOfThatFactionOnly()
        {
            // The total sums only entries of that exact faction and leaves BOTH out: HEAVEN is 3 +
            // (-1) = 2, and HELL is 5 rather than 12.
            Assert.Equal(2, Board.GetFactionOverall(Faction.HEAVEN));
            Assert.Equal(5, Board.GetFactionOverall(Faction.HELL));
        }
    }
}
