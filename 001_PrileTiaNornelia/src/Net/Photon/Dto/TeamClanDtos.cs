/*
 * Team and clan payloads. Requests create, disband and change the settings of a team or clan, act
 * on members, and read team info, a member, pending lists and search results. Settings requests
 * carry a flags value beside every setting field. Team messages use public fields and clan
 * messages use auto-properties.
 */
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.UserType;
using System;
using System.Collections.Generic;

namespace PrileTia.Nornelia.Net.Photon.Dto
{
    #region Team
    public class CreateTeamRequest : BaseRequestMsg
    {
        public string Name;
        public TeamMode Mode;
        public TeamLogo Logo;
    }

    public class DisbandTeamRequest : BaseRequestMsg
    {
        public int TeamID;
    }

    /// <summary>
    /// Flags names which of Logo and Mode to apply.
    /// </summary>
    public class UpdateTeamSettingRequest : BaseRequestMsg
    {
        public int TeamID;
        public TeamSettingFlags Flags;
        public TeamLogo Logo;
        public TeamMode Mode;
    }

    public class TeamMemberRequest : BaseRequestMsg
    {
        /// <summary>
        /// One request type covers every team member operation: Action chooses it, and MemberID
        /// names the member acted on.
        /// </summary>
        public TeamAction Action;
        public int TeamID;
        public long MemberID;
    }

    public class GetTeamInfoRequest : BaseRequestMsg
    {
        public int TeamID;
    }

    public class GetTeamMemberInfoRequest : BaseRequestMsg
    {
        public int TeamID;
        public long TeamMemberID;
    }

    public class GetTeamPendingListRequest : BaseRequestMsg
    {
        /// <summary>
        /// Keyed by a member id, unlike the other team reads, which take TeamID.
        /// </summary>
        public long TeamMemberID;
    }

    public class SearchTeamRequest : BaseRequestMsg
    {
        /// <summary>
        /// Answered by SearchTeamResponse with a list of TeamInfo.
        /// </summary>
        public string TeamName;
    }

    public class GetTeamInfoResponse : BaseResponseMsg
    {
        public TeamInfo TeamInfo;
    }

    public class GetTeamMemberInfoResponse : BaseResponseMsg
    {
        public TeamMemberInfo TeamMemberInfo;
    }

    public class GetTeamPendingListResponse : BaseResponseMsg
    {
        public List<TeamMemberInfo> TeamPendingList;
    }

    /// <summary>
    /// Three responses share the same List&lt;TeamInfo&gt; shape, so only the message type tells a
    /// team list, a search result and a recommendation apart.
    /// </summary>
    public class GetTeamListResponse : BaseResponseMsg
    {
        public List<TeamInfo> TeamList;
    }

    public class SearchTeamResponse : BaseResponseMsg
    {
        public List<TeamInfo> TeamList;
    }

    public class GetRecommendedTeamListResponse : BaseResponseMsg
    {
        public List<TeamInfo> TeamList;
    }
    #endregion

    #region Clan
    public class CreateClanRequest : BaseRequestMsg
    {
        public string Name { get; set; }
        public Faction Faction { get; set; }
        public ClanLogo Logo { get; set; }
        public ClanMode Mode { get; set; }
        public string Message { get; set; }
        public CurrencyType CurrencyType { get; set; }
    }

    public class DisbandClanRequest : BaseRequestMsg
    {
        /// <summary>
        /// Int32 is the same type as int; clan ids are spelled Int32, team ids int.
        /// </summary>
        public Int32 ClanID { get; set; }
    }

    /// <summary>
    /// Flags names which of the other settings to apply.
    /// </summary>
    public class ChangeClanSettingRequest : BaseRequestMsg
    {
        public ClanSettingFlags Flags { get; set; }
        public Int32 ClanID { get; set; }
        public ClanLogo Logo { get; set; }
        public ClanMode Mode { get; set; }
        public Int32 MinJoinLevel { get; set; }
        public string Message { get; set; }
    }

    /// <summary>
    /// Gold and Gem are the amounts of an exchange action.
    /// </summary>
    public class ClanMemberModRequest : BaseRequestMsg
    {
        /// <summary>
        /// Like TeamMemberRequest, one message carries every clan member operation, chosen by
        /// Action.
        /// </summary>
        public ClanAction Action { get; set; }
        public Int32 ClanID { get; set; }
        /// <summary>
        /// Int64 is the same type as long, which UId uses elsewhere.
        /// </summary>
        public Int64 MemberID { get; set; }
        public Int32 Gold { get; set; }
        public Int32 Gem { get; set; }
    }

    public class GetClanInfoRequest : BaseRequestMsg
    {
        public Int32 ClanID { get; set; }
    }

    public class CreateClanResponse : BaseResponseMsg
    {
    }

    public class DisbandClanResponse : BaseResponseMsg
    {
    }

    public class ChangeClanSettingResponse : BaseResponseMsg
    {
    }

    public class ClanMemberModResponse : BaseResponseMsg
    {
    }

    public class GetClanInfoResponse : BaseResponseMsg
    {
        /// <summary>
        /// The property name starts in lower case, so any serializer that keeps member names sends
        /// it as clanInfo.
        /// </summary>
        public ClanInfo clanInfo { get; set; }
    }
    #endregion
}
