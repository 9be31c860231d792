/*
 * Describes one reward tier: prizes from a sender for positions RankStart through RankEnd.
 */
using System;

namespace PrileTia.Nornelia.Domain
{
    public class BossReward
    {
        public Int64 SenderId { get; set; }

        public int RankStart { get; set; }

        public int RankEnd { get; set; }

        public RewardInfo Prizes { get; set; }
    }
}
