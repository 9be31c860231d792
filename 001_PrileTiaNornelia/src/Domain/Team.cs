/*
 * Data shapes for teams: a summary, a full view with members, a leaderboard row and a member
 * record. The logo is a small TeamLogo object. TeamInfo and TeamLeaderboardEntry also expose the
 * logo as JSON text through LogoJSON, which serializes with Newtonsoft.Json on read and parses on
 * write. Each member record can carry a TeamInfoBase summary of its team.
 */
using Newtonsoft.Json;
using PrileTia.Nornelia.Domain.Enum;
using System;
using System.Collections.Generic;

namespace PrileTia.Nornelia.Domain
{
    /// <summary>
    /// Repeats TeamInfo's fields except the member list. The two types are not related by
    /// inheritance, so converting between them means copying field by field.
    /// </summary>
    public class TeamInfoBase
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public long LeaderID { get; set; }
        public string LeaderBattleTag { get; set; }
        public TeamLogo Logo { get; set; }
        public TeamMode Mode { get; set; }
        public int MemCount { get; set; }
        public int MaxMemCount { get; set; }
        public int Win { get; set; }
        public int Lose { get; set; }
        public int NetWin { get; set; }
    }

    public class TeamInfo
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public long LeaderID { get; set; }
        public string LeaderBattleTag { get; set; }
        public TeamLogo Logo { get; set; }
        public TeamMode Mode { get; set; }
        public int MemCount { get; set; }
        public int MaxMemCount { get; set; }
        public int Win { get; set; }
        public int Lose { get; set; }
        public int NetWin { get; set; }
        public List<TeamMemberInfo> TeamMembers { get; set; }
        /// <summary>
        /// The getter returns empty text when Logo is null. The setter turns null into a new
        /// TeamLogo whose values are all zero and parses any other text directly. Unlike the
        /// setters in Gift, invalid JSON here throws instead of being ignored.
        /// </summary>
        public string LogoJSON
        {
            get
            {
                return Logo == null ? string.Empty : JsonConvert.SerializeObject(Logo);
            }
            set
            {
                Logo = value != null ? JsonConvert.DeserializeObject<TeamLogo>(value) : new TeamLogo();
            }
        }
    }

    public class TeamLogo
    {
        public int Foreground { get; set; }
        public int Background { get; set; }
        public int Frame { get; set; }

        /// <summary>
        /// Produces the same JSON text as LogoJSON does for a non-null logo.
        /// </summary>
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }

    public class TeamLeaderboardEntry
    {
        public int Rank { get; set; }
        public int ID { get; set; }
        public string Name { get; set; }
        public long LeaderID { get; set; }
        public string LeaderName { get; set; }
        public TeamLogo Logo { get; set; }
        public TeamMode Mode { get; set; }
        public int Level { get; set; }
        public int MemberCount { get; set; }
        public int MaxMemCount { get; set; }
        public int Win { get; set; }
        public int Lose { get; set; }
        public int NetWin { get; set; }
        public int RankChange { get; set; }

        /// <summary>
        /// This default of 4 applies only at construction. A deserializer or mapper that sets
        /// MaxMemCount afterwards replaces it.
        /// </summary>
        public TeamLeaderboardEntry()
        {
            MaxMemCount = 4;
        }

        /// <summary>
        /// Same behaviour as TeamInfo.LogoJSON: null reads as empty text, null input gives an
        /// all-zero TeamLogo, and other text is parsed without catching errors.
        /// </summary>
        public string LogoJSON
        {
            get
            {
                return Logo == null ? string.Empty : JsonConvert.SerializeObject(Logo);
            }
            set
            {
                Logo = value != null ? JsonConvert.DeserializeObject<TeamLogo>(value) : new TeamLogo();
            }
        }
    }

    public class TeamMemberInfo
    {
        public long MemberID { get; set; }
        public int TeamID { get; set; }
        public string Nickname { get; set; }
        public string BattleTag { get; set; }
        public int Portrait { get; set; }
        public TeamMemberRole Role { get; set; }
        public TeamMemberStatus Status { get; set; }
        public int Win { get; set; }
        public int Lose { get; set; }
        public int NetWin { get; set; }
        public DateTime DateJoined { get; set; }
        public DateTime? DateLeft { get; set; }
        /// <summary>
        /// A nested team summary stored next to TeamID; the code does not keep the two in step.
        /// </summary>
        public TeamInfoBase TeamInfoBase { get; set; }
        public int HeavenLevel { get; set; }
        public int HellLevel { get; set; }
    }
}
