/*
 * Defines the clan data shapes: a flat summary, a full record with its member list, a logo, and a
 * leaderboard row with a rank and a rank change. The summary, full record and leaderboard row each
 * repeat the same clan fields rather than sharing a base type, so a new clan field must be added
 * to each by hand. ClanInfo and ClanLeaderboardEntry expose the logo both as an object and as JSON
 * text through LogoJSON. Both the getter and setter of LogoJSON work on the same Logo property, so
 * the two views cannot disagree.
 */
using Newtonsoft.Json;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.UserType;
using System;
using System.Collections.Generic;

namespace PrileTia.Nornelia.Domain
{
    public class ClanInfoBase
    {
        /// <summary>
        /// Static and mutable, so every caller shares this one list and a change to it affects the
        /// whole process. ClanInfo holds its own separate list with the same single entry, so the
        /// two have to be kept in step by hand.
        /// </summary>
        public static List<Byte> OfficerRoles = new List<Byte>() { 8 };

        public Int32 ID { get; set; }

        public String Name { get; set; }

        public Int64 LeaderID { get; set; }

        public String LeaderBattleTag { get; set; }

        public Faction Faction { get; set; }

        public ClanLogo Logo { get; set; }

        public Int32 Level { get; set; }

        public String Slogan { get; set; }

        public String Description { get; set; }

        public ClanMode Mode { get; set; }

        public Int32 MinJoinLevel { get; set; }

        public Int32 Gold { get; set; }

        public Int32 Gem { get; set; }

        public Int32 Win { get; set; }

        public Int32 Lose { get; set; }

        public Int32 NetWin { get; set; }

        public Int32 Point { get; set; }

        public Int32 MemCount { get; set; }

        public Int32 MaxMemCount { get; set; }
    }

    public class ClanInfo
    {
        public static List<Byte> OfficerRoles = new List<Byte>() { 8 };

        public Int32 ID { get; set; }

        public String Name { get; set; }

        public Int64 LeaderID { get; set; }

        public String LeaderBattleTag { get; set; }

        public Faction Faction { get; set; }

        public ClanLogo Logo { get; set; }

        public Int32 Level { get; set; }


        public String Slogan { get; set; }

        public String Description { get; set; }

        public ClanMode Mode { get; set; }

        public Int32 MinJoinLevel { get; set; }

        public Int32 Gold { get; set; }

        public Int32 Gem { get; set; }

        public Int32 Win { get; set; }

        public Int32 Lose { get; set; }

        public Int32 NetWin { get; set; }

        public Int32 Point { get; set; }

        public Int32 MemCount { get; set; }

        public Int32 MaxMemCount { get; set; }

        public List<ClanMemberInfo> ClanMembers { get; set; }

        /// <summary>
        /// The getter returns an empty string, not null, when Logo is null. The setter turns null
        /// into a fresh ClanLogo, so reading back after setting null gives a JSON object of zeros
        /// and nulls. Any other text goes through JsonConvert, which throws on malformed JSON.
        /// </summary>
        public string LogoJSON { get { return (Logo == null) ? string.Empty : JsonConvert.SerializeObject(Logo); } set { Logo = (value != null) ? JsonConvert.DeserializeObject<ClanLogo>(value) : new ClanLogo(); } }
    }


    public class ClanLogo
    {
        public int Foreground { get; set; }
        public string Foreground_Color { get; set; }
        public int Background { get; set; }
        public string Background_Color { get; set; }
        public int Symbol { get; set; }
        public string Symbol_Color { get; set; }

        /// <summary>
        /// Gives the same text as LogoJSON on the owning clan, since both serialize the logo with
        /// JsonConvert.
        /// </summary>
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }

    /// <summary>
    /// Carries every summary field plus Rank and RankChange, but no member list.
    /// </summary>
    public class ClanLeaderboardEntry
    {
        public Int32 Rank { get; set; }

        public Int32 ID { get; set; }

        public String Name { get; set; }

        public Int64 LeaderID { get; set; }

        public String LeaderBattleTag { get; set; }

        public Faction Faction { get; set; }

        public ClanLogo Logo { get; set; }

        public Int32 Level { get; set; }

        public String Slogan { get; set; }

        public String Description { get; set; }

        public ClanMode Mode { get; set; }

        public Int32 MinJoinLevel { get; set; }

        public Int32 Gold { get; set; }

        public Int32 Gem { get; set; }

        public Int32 Win { get; set; }

        public Int32 Lose { get; set; }

        public Int32 NetWin { get; set; }

        public Int32 Point { get; set; }

        public Int32 MemCount { get; set; }

        public Int32 MaxMemCount { get; set; }

        public Int32 RankChange { get; set; }

        /// <summary>
        /// Same round-trip rule as ClanInfo.LogoJSON: null text yields a default logo and a null
        /// logo reads as an empty string.
        /// </summary>
        public string LogoJSON { get { return (Logo == null) ? string.Empty : JsonConvert.SerializeObject(Logo); } set { Logo = (value != null) ? JsonConvert.DeserializeObject<ClanLogo>(value) : new ClanLogo(); } }
    }
}
