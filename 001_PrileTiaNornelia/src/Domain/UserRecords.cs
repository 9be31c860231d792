/*
 * Player-side records: a public profile, account links, currencies with ranking, owned heroes and
 * decks, PVE history, pending gifts and chests. The members with initializers are never null on a
 * new object: PlayerInfo.Ranking, the HistoryRecord dictionaries and the Deck lists. All other
 * reference members start null until filled. Several dictionaries key their ids as text, so hero
 * or stage 12 is looked up as "12".
 */
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.UserType;
using System;
using System.Collections.Generic;

namespace PrileTia.Nornelia.Domain
{
    public class ProfileInfo
    {
        public long UId { get; set; }
        public string Nickname { get; set; }
        public string BattleTag { get; set; }
        public int Portrait { get; set; }
        public int AvatarId { get; set; }
        public UserStatus Status { get; set; }
        public string Language { get; set; }
    }

    public class UserInfo
    {
        public long UId { get; set; }
        public AccountType AccountType { get; set; }
        public string Email { get; set; }
        public bool EmailVerified { get; set; }
        /// <summary>
        /// Each login link is a separate string, so one account can hold any mix of them, and an
        /// unset link is null.
        /// </summary>
        public string FbUserId { get; set; }
        public string GTokenId { get; set; }
        public string GoogleId { get; set; }
    }

    public class Rank
    {
        public int World { get; set; }
        public int League { get; set; }
    }

    public class PlayerInfo
    {
        public int Gold { get; set; }
        public int Gem { get; set; }
        /// <summary>
        /// Initialized, so Ranking.World and Ranking.League can be read straight away on a new
        /// PlayerInfo; both are 0 until set.
        /// </summary>
        public Rank Ranking { get; set; } = new Rank();
    }

    public class GameInfo
    {
        /// <summary>
        /// Keyed by hero id as text.
        /// </summary>
        public Dictionary<string, HeroInfo.HeroSkins> HeavenHeroesPurchased { get; set; }
        /// <summary>
        /// Same shape as the heaven dictionary above, keyed by hero id as text.
        /// </summary>
        public Dictionary<string, HeroInfo.HeroSkins> HellHeroesPurchased { get; set; }
        public List<int> HeavenHeroesUnlocked { get; set; }
        public List<int> HellHeroesUnlocked { get; set; }
        public List<int> HeroSkinCollected { get; set; }
        public List<int> PortraitsCollected { get; set; }
        public Dictionary<string, Deck> HeroesDeck { get; set; }
        public List<GiftListItem> GiftsList { get; set; }
        public List<Gift> Gifts { get; set; }
        /// <summary>
        /// Purchase count per bundle iap id.
        /// </summary>
        public Dictionary<string, int> InAppBundlePurchased { get; set; }
    }

    public class HistoryRecord
    {
        /// <summary>
        /// Star rating per completed stage, keyed by stage id as text.
        /// </summary>
        public Dictionary<string, int> CompletedHeavenStage { get; set; } = new Dictionary<string, int>();
        /// <summary>
        /// Same shape for the hell side, so stage 5 cleared with three stars is stored as "5"
        /// mapped to 3.
        /// </summary>
        public Dictionary<string, int> CompletedHellStage { get; set; } = new Dictionary<string, int>();
        public int HeavenLevel { get; set; }
        public int HellLevel { get; set; }
        /// <summary>
        /// These totals are long, so they can pass int's limit of about 2.1 billion.
        /// </summary>
        public long HeavenExp { get; set; }
        public long HellExp { get; set; }
    }

    public class Deck
    {
        /// <summary>
        /// The three lists are independent here, and nothing in this class ties their lengths
        /// together, so code that indexes one by another checks both bounds.
        /// </summary>
        public List<int> SelectedHeroes { get; set; } = new List<int>();
        public List<int> SelectedSkins { get; set; } = new List<int>();
        public List<int> SelectedCombos { get; set; } = new List<int>();
        public Faction Faction { get; set; }
    }

    /// <summary>
    /// One gift waiting in a player's gift list.
    /// </summary>
    public class GiftListItem
    {
        public long SenderId { get; set; }
        public string Message { get; set; }
        public ItemType ItemType { get; set; }
        public int ItemQuantity { get; set; }
        public int ItemId { get; set; }
        public DateTime SentDate { get; set; }
    }

    /// <summary>
    /// A battle reward chest; the lower-case names are the wire names.
    /// </summary>
    public class Chest
    {
        public int itemID { get; set; }
        public BattleRewardType rewardItemType { get; set; }
        /// <summary>
        /// Counts units of the kind named by rewardItemType.
        /// </summary>
        public int rewardAmount { get; set; }
    }
}
