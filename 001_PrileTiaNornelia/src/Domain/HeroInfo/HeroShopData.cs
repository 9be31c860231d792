/*
 * Shop price records for heroes, skins and portraits, plus hero unlock conditions. The same
 * HeroUnlockConditions shape carries both the requirement and the player's progress. Each static
 * check reads the requirement from data, writes what the player has into progress, and returns
 * whether the requirement is met. A caller therefore runs both checks and needs a non-null
 * progress object, since only its members are replaced.
 */
using PrileTia.Nornelia.UserType;
using System;
using System.Collections.Generic;

namespace PrileTia.Nornelia.Domain.HeroInfo
{
    /// <summary>
    /// Skin state of one purchased hero.
    /// </summary>
    public class HeroSkins
    {
        public int CurrentSkin { get; set; }
    }

    public class HeroShopInfo
    {
        public int Gold { get; set; }
        public int Gem { get; set; }
        public int BuyNowGem { get; set; }
        public int GiftGem { get; set; }
        public bool IsLimitedEdition { get; set; }
        public int UnitAvailables { get; set; }
        public DateTime? AvailablesBefore { get; set; }
    }

    public class HeroSkinShopInfo
    {
        public int Gold { get; set; }
        public int Gem { get; set; }
        public int GiftGem { get; set; }
        public bool isLimitedEdition { get; set; }
        public int UnitAvailable { get; set; }
        public DateTime? AvailableBefore { get; set; }
    }

    public class PortraitShopInfo
    {
        public int Gold { get; set; }
        public int Gem { get; set; }
        public int GiftGem { get; set; }
        public bool isLimitedEdition { get; set; }
        public int UnitAvailable { get; set; }
        public DateTime? AvailableBefore { get; set; }
    }

    public class ReqPlayerLevelInfo
    {
        public int ReqPlayerLevel { get; set; }
        public Faction Faction { get; set; }
    }

    public class ReqHeroInfo
    {
        public List<int> HeroIds { get; set; }
    }

    /// <summary>
    /// As game data: what unlocking a hero requires. As progress: what the player has of it.
    /// </summary>
    public class HeroUnlockConditions
    {
        public int HeroId { get; set; }
        public ReqPlayerLevelInfo ReqPlayerLevelInfo { get; set; }
        public ReqHeroInfo ReqHeroInfo { get; set; }

        /// <summary>
        /// Writes the player's level in the required faction into progress; true when it reaches the required level.
        /// </summary>
        public static bool HasFulfill_ReqPlayerLevelInfo(HeroUnlockConditions data, ref HeroUnlockConditions progress, HistoryRecord record, GameInfo gameInfo)
        {
            // A missing requirement counts as met and leaves progress.ReqPlayerLevelInfo as it
            // was.
            if (data.ReqPlayerLevelInfo == null) return true;

            Faction faction = data.ReqPlayerLevelInfo.Faction;
            // Any other faction uses the higher level: Heaven 7 and Hell 12 give 12.
            int level = faction == Faction.HEAVEN ? record.HeavenLevel : faction == Faction.HELL ? record.HellLevel : Math.Max(record.HeavenLevel, record.HellLevel);
            // Progress records the level reached even when it falls short.
            progress.ReqPlayerLevelInfo = new ReqPlayerLevelInfo { ReqPlayerLevel = level, Faction = faction };
            return level >= data.ReqPlayerLevelInfo.ReqPlayerLevel;
        }

        /// <summary>
        /// Writes the required heroes the player owns (purchased or unlocked) into progress; true when all are owned.
        /// </summary>
        public static bool HasFulfill_ReqHeroInfo(HeroUnlockConditions data, ref HeroUnlockConditions progress, GameInfo gameInfo)
        {
            // A missing hero requirement counts as met. An empty HeroIds list also passes, because
            // 0 owned equals 0 required.
            if (data.ReqHeroInfo == null || data.ReqHeroInfo.HeroIds == null) return true;

            List<int> owned = new List<int>();
            foreach (int heroId in data.ReqHeroInfo.HeroIds)
            {
                // Purchased heroes are keyed by the id as a string, while unlocked ones are listed
                // by the int id.
                string id = heroId.ToString();
                if (gameInfo.HeavenHeroesPurchased.ContainsKey(id) || gameInfo.HellHeroesPurchased.ContainsKey(id)
                    || gameInfo.HeavenHeroesUnlocked.Contains(heroId) || gameInfo.HellHeroesUnlocked.Contains(heroId))
                    owned.Add(heroId);
            }
            progress.ReqHeroInfo = new ReqHeroInfo { HeroIds = owned };
            // A required id listed twice is counted twice on both sides, so the counts still match
            // when that hero is owned.
            return owned.Count == data.ReqHeroInfo.HeroIds.Count;
        }
    }
}
