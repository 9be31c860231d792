/*
 * Describes a leaderboard payout for one faction: a sender id and a list of rank ranges, each
 * paying one RewardInfo bundle.
 */
using PrileTia.Nornelia.UserType;
using System.Collections.Generic;

namespace PrileTia.Nornelia.Domain
{
    public class LeaderboardReward
    {
        public long SenderId;
        public Faction Faction;
        public List<RankLeaderboardReward> Rewards;
    }

    public class RankLeaderboardReward
    {
        public int RankStart { get; set; }
        public int RankEnd { get; set; }
        public RewardInfo Prizes { get; set; }
    }
    
}
