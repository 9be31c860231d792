/*
 * Plain data records that the lobby, boss-fight, donation and season messages carry. Each class is
 * a set of settable properties with no logic: the sender fills them and the receiver reads them.
 * RoomEntry travels in GetPVPRoomsResponse, MatchInfo in GetMatchListResponse, BossInfo in
 * BossFightResponse and FindMatchEvent, DonationReward and DonationLog in the donation responses,
 * and Season in the season responses. List properties have no initializer and start as null, so a
 * reader checks them before use.
 */
using PrileTia.Nornelia.Domain.Enum;
using System;
using System.Collections.Generic;

namespace PrileTia.Nornelia.Domain
{
    /// <summary>
    /// A PVP room type as the lobby lists it; durations are in minutes.
    /// </summary>
    public class RoomEntry
    {
        public int RoomTypeId { get; set; }
        public RoomType RoomType { get; set; }
        public RoomStatus RoomStatus { get; set; }
        public string MapName { get; set; }
        public int DescId { get; set; }
        public DateTime OpenTime { get; set; }
        /// <summary>
        /// OpenTime plus this many minutes gives the end of the current opening, so 20:00 plus 30
        /// ends at 20:30. NextOpenTime is nullable, which lets a room have no next opening at all.
        /// </summary>
        public int OpenDuration { get; set; }
        public DateTime? NextOpenTime { get; set; }
        public int NextOpenDuration { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        /// <summary>
        /// The fee is an amount in the currency named by CurrencyType on the next line.
        /// </summary>
        public int EntranceFee { get; set; }
        public CurrencyType CurrencyType { get; set; }
        /// <summary>
        /// Minimum and maximum player level.
        /// </summary>
        public List<int> LevelLimit { get; set; }
        public int PlayerCount { get; set; }
        public int WinnerReward { get; set; }
        public int WinnerExp { get; set; }
        public int LoserExp { get; set; }
        public bool HasChest { get; set; }
        public bool SkipHeroCheck { get; set; }
        public int BossId { get; set; }
    }

    /// <summary>
    /// A live match that can be watched.
    /// </summary>
    public class MatchInfo
    {
        public long MatchId { get; set; }
        public MatchMode MatchMode { get; set; }
        public string GameServerIP { get; set; }
        /// <summary>
        /// Null until the sender fills it; each entry is one player's public profile from
        /// UserRecords.
        /// </summary>
        public List<ProfileInfo> Players { get; set; }
    }

    public class BossInfo
    {
        public int BossId { get; set; }
        public long UId { get; set; }
        public int Health { get; set; }
        public int CurHealth { get; set; }
        public bool IsAlive { get; set; }
        public BossStatus Status { get; set; }
        /// <summary>
        /// BeginTime is always set, but EndTime and KilledTime are nullable, so a boss record can
        /// lack an end moment or a kill moment.
        /// </summary>
        public DateTime BeginTime { get; set; }
        public DateTime? EndTime { get; set; }
        public DateTime? KilledTime { get; set; }
        public long KillerUid { get; set; }
        public int EntranceFee { get; set; }
        public CurrencyType CurrencyType { get; set; }
        public int FreeTryCount { get; set; }
        /// <summary>
        /// Seconds; 0 keeps the room's own duration.
        /// </summary>
        public int MatchDuration { get; set; }
        public int BaseExpReward { get; set; }
        public int ExpPerDmgReward { get; set; }
        public int MaxExpReward { get; set; }
        /// <summary>
        /// Null unless filled, like the other list properties of these records.
        /// </summary>
        public List<BossReward> Rewards { get; set; }
    }

    public class BossLeaderboardEntry
    {
        /// <summary>
        /// int.MaxValue for a player outside the ranked range.
        /// </summary>
        public int Rank { get; set; }
        public long UId { get; set; }
        public string Name { get; set; }
        public int PortraitId { get; set; }
        public int RankChange { get; set; }
        public int Damaged { get; set; }
        /// <summary>
        /// Seconds.
        /// </summary>
        public int Duration { get; set; }
        public int TotalMatch { get; set; }
    }

    /// <summary>
    /// A community donation goal; once reached, RewardType applies for Duration hours from ActiveTime.
    /// </summary>
    public class DonationReward
    {
        public long Id { get; set; }
        public DonationRewardStatus Status { get; set; }
        public CurrencyType Currency { get; set; }
        public RewardType RewardType { get; set; }
        public int ExpectedAmount { get; set; }
        public int CurrentAmount { get; set; }
        /// <summary>
        /// Both moments are nullable, so a goal that has not been reached carries no activation
        /// time. With Duration 24 and ActiveTime 10:00, the reward runs until 10:00 the next day.
        /// </summary>
        public DateTime? ActiveTime { get; set; }
        public DateTime? EndTime { get; set; }
        public int Duration { get; set; }
    }

    public class DonationLog
    {
        public long UId { get; set; }
        public string BattleTag { get; set; }
        public int PortraitId { get; set; }
        /// <summary>
        /// Position of this donor in the summary, sent next to the donated Amount.
        /// </summary>
        public int Rank { get; set; }
        public int Amount { get; set; }
    }

    public class Season
    {
        public int SeasonId { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
    }
}
