/*
 * Picks a random level-up reward. A single process-wide LevelUpRewardManager loads a list of
 * LevelUpReward level bands through DataLoader. GenerateLevelUpReward then finds the first band
 * that covers the level and rolls a number from 0 to 99 against that band's weighted items.
 * LoadDataFromJson has to succeed first; until then generation returns null.
 */
using PrileTia.Nornelia.UserType;
using System;
using System.Collections.Generic;

namespace PrileTia.Nornelia.Domain
{

    public class LevelUpRewardRandom
    {
        public ItemType Primary { get; set; }
        public ItemType Secondary { get; set; }
        public RewardInfo Data { get; set; }
    }

    public class LevelUpRewardItem : RewardInfo
    {
        public int Probability { get; set; }
        public LevelUpRewardRandom Random { get; set; }
    }

    public class LevelUpReward
    {
        public int MinLevel { get; set; }
        public int MaxLevel { get; set; }
        public List<LevelUpRewardItem> Rewards { get; set; }

        /// <summary>
        /// The lower bound is exclusive and the upper bound is inclusive. With MinLevel 10 and
        /// MaxLevel 20, level 10 gives false, while 11 and 20 give true.
        /// </summary>
        public bool IsAvailableLevel(int level)
        {
            if (MinLevel < level && level <= MaxLevel)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Walks the items and subtracts each weight from the roll until one weight exceeds what is
        /// left. With weights 30 and 50 and a roll of 45: 30 &gt; 45 fails, the roll drops to 15,
        /// and 50 &gt; 15 returns the second item. If the roll outlasts every weight, an empty item
        /// is returned, with zero Gold and Gem and null lists.
        /// </summary>
        public LevelUpRewardItem GenerateReward(int _probability)
        {
            foreach (var reward in Rewards)
            {
                // Found Level up reward
                if (reward.Probability > _probability)
                {
                    return reward;
                }
                else
                {
                    _probability -= reward.Probability;
                }

            }

            return new LevelUpRewardItem();
        }
    }

    public class LevelUpRewardManager
    {
        static Random _staticRandom = new System.Random();
        private List<LevelUpReward> ListRewards = new List<LevelUpReward>();
        static LevelUpRewardManager __instance = new LevelUpRewardManager();
        public static LevelUpRewardManager GetInstance()
        {
            return __instance;
        }

        public bool LoadDataFromJson(string filePath)
        {
            ListRewards.Clear();
            // The loader's list replaces the current one, and an empty result makes the load
            // report false.
            ListRewards = DataLoader.LoadLoadLevelUpReward(filePath);
            if(ListRewards.Count == 0)
            {
                return false;
            }
            return true;
        }

        public LevelUpRewardItem GenerateLevelUpReward(int level)
        {
            // Nothing loaded gives null, while a level that no band covers gives an empty item, so
            // callers see two different forms of "no reward".
            if (ListRewards.Count == 0) return null;

            var resutlLevelUp = new LevelUpRewardItem();
            foreach (var levelUpReward in ListRewards)
            {
                if (levelUpReward.IsAvailableLevel(level))
                {
                    int max = 100;
                    // Next(100) yields 0 through 99, so the weights in a band reach every roll
                    // only when they sum to at least 100.
                    int rndValue = _staticRandom.Next( max);
                    return levelUpReward.GenerateReward(rndValue);
                }
            }

            return resutlLevelUp;
        }
    }
}
