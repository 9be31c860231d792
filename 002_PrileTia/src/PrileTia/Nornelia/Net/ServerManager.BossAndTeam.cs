/*
 * Sends live-match, boss-fight and team requests to the server and passes each reply to whichever
 * listener is subscribed to the matching On...Callback event. Every request method follows one
 * pattern: build an operation object, set its fields, attach a private result handler to its
 * Callback, then call Request. That handler detaches itself, casts the object it receives back to
 * the operation, and forwards the result with the payload or a field of a typed response. Approve,
 * invite, kick, reject and promote also put the operation in OperationsCache, so their handlers
 * can recover the affected member and send them a chat notice on success. MyTeamInfoCached is
 * shared state: team-info replies fill it, and leaving or disbanding clears it. Disbanding needs
 * two requests in order, a team-info refresh and then the disband, so the member list is on hand
 * when members are notified.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using GoPlaySDK;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.UserType;
using PrileTia.Nornelia.Net.Operation;
using PrileTia.Nornelia.Net.Photon;
using PrileTia.Nornelia.Net.Photon.Dto;
using PrileTia.Nornelia.Net.Result;
using PrileTia.Nornelia.Net;
using PrileTia.Nornelia.Net.Chat;

namespace PrileTia.Nornelia.Net
{
	public partial class ServerManager : MonoBehaviour
	{
        /// <summary>
        /// Sends the decline only while ChatServerOnline is true. Otherwise it reports
        /// ServerResult.Fail with a null payload straight away, inside this call, so
        /// OnDeclineMatchCallback listeners must accept a null payload.
        /// </summary>
        public void DeclineMatch(string host, long OpponentId, long matchId)
        {
            if (ChatServerOnline)
            {
                DeclineMatchOperation op = new DeclineMatchOperation(this);
                op.GameServerHost = host;
                op.MatchId = matchId;
                op.OpponentId = OpponentId;
                // The decline carries the local player's nickname from ProfileInfo along with the
                // opponent and match ids.
                op.Name = this.ProfileInfo.Nickname;
                op.Callback += DeclineMatchResult;
                op.Request();
            }
            else
            {
                if (OnDeclineMatchCallback != null)
                {
                    OnDeclineMatchCallback(ServerResult.Fail, null);
                }
            }
        }

        /// <summary>
        /// Result handler for DeclineMatch; it expects param to be the finished operation itself.
        /// Removing the handler from that operation's Callback makes each handler a one-shot
        /// subscription.
        /// </summary>
        private void DeclineMatchResult(ServerResult result, object param)
        {
            Logger.Debug("DeclineMatchResult" + result);
            BaseOperation op = param as BaseOperation;
            op.Callback -= DeclineMatchResult;

            if (OnDeclineMatchCallback != null)
            {
                OnDeclineMatchCallback(result, op.PayLoad);
            }
        }

        /// <summary>
        /// Unlike DeclineMatch, this request has no ChatServerOnline check and is always sent.
        /// </summary>
        public void GetLiveMatches(int roomTypeId)
        {
            var op = new GetMatchListOperation(this);
            op.Callback += GetLiveMatchesResult;
            op.RoomTypeId = roomTypeId;
            op.Request();
        }

        /// <summary>
        /// Same forwarding pattern as the other handlers, but declared public. The payload goes to
        /// OnGetLiveMatches untouched, so listeners cast it themselves.
        /// </summary>
        public void GetLiveMatchesResult(ServerResult result, object param)
        {
            Logger.Debug("GetLiveMatchesResult" + result);
            BaseOperation op = param as BaseOperation;
            op.Callback -= GetLiveMatchesResult;

            if (OnGetLiveMatches != null)
            {
                OnGetLiveMatches(result, op.PayLoad);
            }
        }

        #region BOSS

        /// <summary>
        /// GetBossList, StartBossFight and EndBossFight all send a BossFightOperation and differ
        /// only in Action and the fields they fill. Here Action is 0 and no boss id is set.
        /// </summary>
        public void GetBossList()
        {
            Logger.Debug("Server::GetBossList: ");

            var op = new BossFightOperation(this);
            op.Callback += GetBossListResult;
            op.Action = 0;
            op.Request();
        }

        private void GetBossListResult(ServerResult result, object obj)
        {
            BaseOperation op = obj as BaseOperation;
            op.Callback -= GetBossListResult;

            if (OnGetBossListCallback != null)
            {
                OnGetBossListCallback(result, op.PayLoad);
            }
        }

	    /// <summary>
	    /// Action 1 with the chosen boss id; the reply goes to OnStartBossFightCallback.
	    /// </summary>
	    public void StartBossFight(int bossId) {
		    Logger.Debug("Server::StartBossFight: ");

		    var op = new BossFightOperation(this);
		    op.Callback += StartBossFightResult;
		    op.Action = 1;
		    op.BossId = bossId;
		    op.Request();
	    }

	    private void StartBossFightResult(ServerResult result, object obj) {
		    BaseOperation op = obj as BaseOperation;
		    op.Callback -= StartBossFightResult;

		    if (OnStartBossFightCallback != null) {
			    OnStartBossFightCallback(result, op.PayLoad);
		    }
	    }

	    /// <summary>
	    /// Action 2 reports the fight outcome: damage dealt, fight duration and the player's
	    /// faction, along with the boss id.
	    /// </summary>
	    public void EndBossFight(int bossId, int damage, int duration, Faction faction) {
            Logger.Debug("Server::EndBossFight: ");

            var op = new BossFightOperation(this);
            op.Callback += EndBossFightResult;
            op.Action = 2;
            op.BossId = bossId;
            op.Damage = damage;
            op.Duration = duration;
            op.Faction = faction;
            op.Request();
        }

        private void EndBossFightResult(ServerResult result, object obj)
        {
            BaseOperation op = obj as BaseOperation;
            op.Callback -= EndBossFightResult;

            if (OnEndBossFightCallback != null)
            {
                OnEndBossFightCallback(result, op.PayLoad);
            }
        }

        /// <summary>
        /// Leaderboard requests use their own operation type rather than BossFightOperation, keyed
        /// only by boss id.
        /// </summary>
        public void GetBossLeaderboard(int bossId) {
            Logger.Debug("Server::GetBossLeaderboard: ");

            var op = new GetBossLeaderboardOperation(this);
            op.Callback += GetBossLeaderboardResult;
            op.BossId = bossId;
            op.Request();
        }

        private void GetBossLeaderboardResult(ServerResult result, object obj)
        {
            BaseOperation op = obj as BaseOperation;
            op.Callback -= GetBossLeaderboardResult;

            if (OnGetBossLeaderboardCallback != null)
            {
                OnGetBossLeaderboardCallback(result, op.PayLoad);
            }
        }

        #endregion

		#region Team

		/// <summary>
		/// Sends the new team's name, join mode and logo in one request. The reply payload goes to
		/// OnCreateTeamCallback unchanged.
		/// </summary>
		public void CreateTeam(string name, TeamMode mode, TeamLogo logo)
        {
            Logger.Debug("Server::CreateTeam: ");

            var op = new CreateTeamOperation(this);
            op.Callback += CreateTeamResult;
            op.Name = name;
            op.Mode = mode;
            op.Logo = logo;
            op.Request();
        }

        private void CreateTeamResult(ServerResult result, object obj)
        {
            BaseOperation op = obj as BaseOperation;
            op.Callback -= CreateTeamResult;

			if (OnCreateTeamCallback != null) {
				OnCreateTeamCallback(result, op.PayLoad);
			}
        }

		/// <summary>
		/// Requests info for any team id, not just the player's own. The handler also decides
		/// whether to refresh MyTeamInfoCached.
		/// </summary>
		public void GetTeamInfo(int teamId)
        {
            Logger.Debug("Server::GetTeamInfo: ");

            var op = new GetTeamInfoOperation(this);
            op.Callback += GetTeamInfoResult;
            op.TeamID = teamId;
            op.Request();
        }

        /// <summary>
        /// The payload is cast directly to GetTeamInfoResponse, and only its TeamInfo is forwarded.
        /// The cache is updated only inside the listener check, so with no OnGetTeamInfoCallback
        /// subscriber, MyTeamInfoCached is not refreshed.
        /// </summary>
        private void GetTeamInfoResult(ServerResult result, object obj)
        {
            BaseOperation op = obj as BaseOperation;
			GetTeamInfoResponse response = (GetTeamInfoResponse)op.PayLoad;
            op.Callback -= GetTeamInfoResult;

            if (OnGetTeamInfoCallback != null)
            {
	            OnGetTeamInfoCallback(result, response.TeamInfo);

	            // Caches the reply only when it is the player's own team. For example, with
	            // TeamMemberInfo.TeamID 42, a reply for team 42 replaces MyTeamInfoCached, while a
	            // reply for team 7 leaves it as it was.
	            if (TeamMemberInfo != null && response.TeamInfo != null &&
	                response.TeamInfo.ID == TeamMemberInfo.TeamID) {
		            MyTeamInfoCached = response.TeamInfo;
	            }
            }
        }

		/// <summary>
		/// Looks up a member by user id through GetTeamMemberInfoByUIDOperation; the handler
		/// forwards only the response's TeamMemberInfo.
		/// </summary>
		public void GetTeamMemberInfo(long userid)
        {
            Logger.Debug("Server::GetTeamMemberInfo: ");

            var op = new GetTeamMemberInfoByUIDOperation(this);
	        op.Callback += GetTeamMemberInfoResult;
            op.TeamMemberID = userid;
            op.Request();
        }

        private void GetTeamMemberInfoResult(ServerResult result, object obj) {
            BaseOperation op = obj as BaseOperation;
			var response = (GetTeamMemberInfoResponse)op.PayLoad;
            op.Callback -= GetTeamMemberInfoResult;

			if (OnGetTeamMemberInfoCallback != null) {
				OnGetTeamMemberInfoCallback(result, response.TeamMemberInfo);
			}
        }

		/// <summary>
		/// No operation is sent here. The method subscribes to DataManager's team-member update
		/// event and then invalidates the cached data for GetTeamMemberInfoOperation. Subscribing
		/// first means the handler is already attached even if the update is raised during the
		/// invalidate call.
		/// </summary>
		public void GetMyTeamMemberInfo()
        {
            Logger.Debug("Server::GetMyTeamMemberInfo: ");

            DataManager.OnTeamMemberInfoUpdateCallback += GetMyTeamMemberInfoResult;
			DataManager.InvalidateUserData(typeof(GetTeamMemberInfoOperation));
        }

		/// <summary>
		/// One-shot handler: it detaches from DataManager on the first update and passes obj
		/// through to OnGetMyTeamMemberInfoCallback as it arrived.
		/// </summary>
		private void GetMyTeamMemberInfoResult(ServerResult result, object obj)
        {
            DataManager.OnTeamMemberInfoUpdateCallback -= GetMyTeamMemberInfoResult;

			if (OnGetMyTeamMemberInfoCallback != null) {
				OnGetMyTeamMemberInfoCallback(result, obj);
			}
        }

        /// <summary>
        /// The operation is added to OperationsCache so that TeamApproveResult can recover MemberID
        /// and notify the approved player.
        /// </summary>
        public void TeamApprove(long userid, int teamId)
        {
            Logger.Debug("Server::TeamApprove: ");

            var op = new TeamMemberOperation(this);
            op.Callback += TeamApproveResult;
            op.Action = TeamAction.ApproveRequest;
            op.TeamID = teamId;
            op.MemberID = userid;
            op.Request();
            OperationsCache.Add(op);
        }

        private void TeamApproveResult(ServerResult result, object obj)
        {
            BaseOperation op = obj as BaseOperation;
            op.Callback -= TeamApproveResult;
            if (OnTeamApproveCallback != null)
            {
                OnTeamApproveCallback(result, op.PayLoad);
            }

            // Takes the first cached ApproveRequest entry, not necessarily the operation that just
            // replied. Pairing therefore depends on replies coming back in send order: approving
            // users 1001 then 1002 means the first reply removes the entry for 1001. The entry is
            // removed whatever the result, so failed requests do not stay in the cache.
            TeamMemberOperation totalOperation = _getAndRemoveFirstCachedTeamOperationOfType(typeof(TeamMemberOperation), TeamAction.ApproveRequest) as TeamMemberOperation;
            if (result == ServerResult.Success && totalOperation != null) {
                // Inform user about his team operation.
                _informTeamMemberAboutTeamOperations(totalOperation.MemberID, "Team_Join_Accept");
            }
        }

        /// <summary>
        /// Invites into the player's own team; with no TeamMemberInfo loaded, the team id sent is
        /// 0.
        /// </summary>
        public void TeamInvite(long userid)
        {
            Logger.Debug("Server::TeamInvite: ");

            var op = new TeamMemberOperation(this);
            op.Callback += TeamInviteResult;
            op.Action = TeamAction.SendInvitation;
            op.TeamID = TeamMemberInfo != null ? TeamMemberInfo.TeamID : 0;
            op.MemberID = userid;
            op.Request();
            OperationsCache.Add(op);
        }

        private void TeamInviteResult(ServerResult result, object obj)
        {
            BaseOperation op = obj as BaseOperation;
            op.Callback -= TeamInviteResult;
            if (OnTeamInviteCallback != null)
            {
                OnTeamInviteCallback(result, op.PayLoad);
            }

            // Only a successful invite with a matching cached entry produces the Team_Invite
            // notice to the invited user.
            TeamMemberOperation totalOperation = _getAndRemoveFirstCachedTeamOperationOfType(typeof(TeamMemberOperation), TeamAction.SendInvitation) as TeamMemberOperation;
            if (result == ServerResult.Success && totalOperation != null) {
                // Inform user about his team operation..
                _informTeamMemberAboutTeamOperations(totalOperation.MemberID, "Team_Invite");
            }
        }

        /// <summary>
        /// A join request sends only the team id. It is not cached and triggers no notification, so
        /// the server reply is the only feedback.
        /// </summary>
        public void TeamJoin(int teamId)
        {
            Logger.Debug("Server::TeamJoin: ");

            var op = new TeamMemberOperation(this);
            op.Callback += TeamJoinResult;
            op.Action = TeamAction.SendRequest;
            op.TeamID = teamId;
            op.Request();
        }

        private void TeamJoinResult(ServerResult result, object obj)
        {
            BaseOperation op = obj as BaseOperation;
            op.Callback -= TeamJoinResult;
            if (OnTeamJoinCallback != null)
            {
                OnTeamJoinCallback(result, op.PayLoad);
            }
        }

        /// <summary>
        /// The member id is the player's own, or 0 if TeamMemberInfo is not loaded.
        /// </summary>
        public void TeamLeave(int teamId)
        {
            Logger.Debug("Server::TeamLeave: ");

            var op = new TeamMemberOperation(this);
            op.Callback += TeamLeaveResult;
            op.Action = TeamAction.Leave;
            op.TeamID = teamId;
            op.MemberID = TeamMemberInfo != null ? TeamMemberInfo.MemberID : 0;
            op.Request();
        }

        private void TeamLeaveResult(ServerResult result, object obj)
        {
            BaseOperation op = obj as BaseOperation;
            op.Callback -= TeamLeaveResult;
            if (OnTeamLeaveCallback != null)
            {
                OnTeamLeaveCallback(result, op.PayLoad);
            }

		    // After a successful leave, the cached team no longer belongs to the player, so it is
		    // dropped; a failed leave keeps it.
		    if (result == ServerResult.Success) {
			    MyTeamInfoCached = null;
		    }
        }

        /// <summary>
        /// Kicks from the player's own team (team id 0 without TeamMemberInfo) and caches the
        /// operation for the Team_Kick notice.
        /// </summary>
        public void TeamKick(long userId)
        {
            Logger.Debug("Server::TeamKick: ");

            var op = new TeamMemberOperation(this);
            op.Callback += TeamKickResult;
            op.Action = TeamAction.Kick;
            op.TeamID = TeamMemberInfo != null ? TeamMemberInfo.TeamID : 0;
            op.MemberID = userId;
            op.Request();
            OperationsCache.Add(op);
        }

        private void TeamKickResult(ServerResult result, object obj)
        {
            BaseOperation op = obj as BaseOperation;
            op.Callback -= TeamKickResult;
            if (OnTeamKickCallback != null)
            {
                OnTeamKickCallback(result, op.PayLoad);
            }

            // Same first-in-cache pairing as approve, filtered on TeamAction.Kick so pending
            // approvals or invites are not consumed here.
            TeamMemberOperation totalOperation = _getAndRemoveFirstCachedTeamOperationOfType(typeof(TeamMemberOperation), TeamAction.Kick) as TeamMemberOperation;
            if (result == ServerResult.Success && totalOperation != null) {
                // Inform user about his team operation..
                _informTeamMemberAboutTeamOperations(totalOperation.MemberID, "Team_Kick");
            }
        }

        /// <summary>
        /// Rejects a join request for an explicit team id, not the one taken from TeamMemberInfo,
        /// and caches it for the Team_Join_Reject notice.
        /// </summary>
        public void TeamReject(long userId, int teamId)
        {
            Logger.Debug("Server::TeamReject: ");

            var op = new TeamMemberOperation(this);
            op.Callback += TeamRejectResult;
            op.Action = TeamAction.RejectRequest;
            op.TeamID = teamId;
            op.MemberID = userId;
            op.Request();
            OperationsCache.Add(op);
        }

        private void TeamRejectResult(ServerResult result, object obj)
        {
            BaseOperation op = obj as BaseOperation;
            op.Callback -= TeamRejectResult;
            if (OnTeamRejectCallback != null)
            {
                OnTeamRejectCallback(result, op.PayLoad);
            }

            TeamMemberOperation totalOperation = _getAndRemoveFirstCachedTeamOperationOfType(typeof(TeamMemberOperation), TeamAction.RejectRequest) as TeamMemberOperation;
            if (result == ServerResult.Success && totalOperation != null) {
                // Inform user about his team operation..
                _informTeamMemberAboutTeamOperations(totalOperation.MemberID, "Team_Join_Reject");
            }
        }

        /// <summary>
        /// Acts only when the player's loaded membership has the Leader role. Otherwise nothing is
        /// sent and OnTeamDisbandCallback is never raised. When it does act, it first refreshes
        /// team info so the member list is current for the notices sent after disbanding.
        /// </summary>
        public void TeamDisband()
        {
            Logger.Debug("Server::TeamDisband: ");

            if (TeamMemberInfo != null && TeamMemberInfo.Role == TeamMemberRole.Leader) {
                
	            GetTeamInfoOperation operation = new GetTeamInfoOperation(this);
	            operation.Callback += BeforeDisbandGetTeamInfoResult;
	            operation.TeamID = TeamMemberInfo.TeamID;
	            operation.Request();
            }
        }

        /// <summary>
        /// Step two of disbanding: the disband request is sent whether or not the refresh
        /// succeeded. On failure, MyTeamInfoCached keeps its earlier value, and this handler stays
        /// attached to that operation because it only detaches on success.
        /// </summary>
        private void BeforeDisbandGetTeamInfoResult(ServerResult result, object obj)
        {
            BaseOperation op = obj as BaseOperation;
			
			if (result == ServerResult.Success) {
				op.Callback -= BeforeDisbandGetTeamInfoResult;
				var response = (GetTeamInfoResponse)op.PayLoad;
				MyTeamInfoCached = response.TeamInfo;
			}

            // The team id is read again from TeamMemberInfo when this reply arrives, and is 0 if
            // that info is gone by then.
            DisbandTeamOperation operation = new DisbandTeamOperation(this);
            operation.Callback += TeamDisbandResult;
            operation.TeamID = TeamMemberInfo != null ? TeamMemberInfo.TeamID : 0;
            operation.Request();
        }


        private void TeamDisbandResult(ServerResult result, object obj)
        {
            BaseOperation op = obj as BaseOperation;
            op.Callback -= TeamDisbandResult;

            if (OnTeamDisbandCallback != null)
            {
                OnTeamDisbandCallback(result, op.PayLoad);
            }

			// Notifies the team only after a successful disband and only if a cached team list
			// exists. Each member other than the local user whose status is Approved gets an
			// offline Team_Disband message carrying the team id. For example, with members self, B
			// (Approved) and C (pending), only B is messaged. The cache is then cleared.
			if (result == ServerResult.Success && MyTeamInfoCached != null) {
				List<TeamMemberInfo> teamMembers = MyTeamInfoCached.TeamMembers;
				for (int iMember = 0; iMember < teamMembers.Count; iMember++) {
					TeamMemberInfo teamMemberInfo = teamMembers[iMember];

					if (teamMemberInfo.MemberID != UserInfo.UId &&
						teamMemberInfo.Status == TeamMemberStatus.Approved) {
						// TeamMemberInfo.TeamID is read here for the message text, so
						// TeamMemberInfo must still be set at this point.
						ChatClient.SendSpecialMessage_Offline(teamMemberInfo.MemberID, "Team_Disband", TeamMemberInfo.TeamID.ToString());
					}
				}

				MyTeamInfoCached = null;
			}
        } 

        /// <summary>
        /// Month, year and season id are nullable and passed through as given, so callers choose
        /// which period filters apply.
        /// </summary>
        public void GetTeamLeaderboard(int roomid, int? month, int? year, int? seasonid)
        {
            Logger.Debug("Server::GetTeamLeaderboard: ");

            var op = new GetTeamLeaderboardOperation(this);
            op.Callback += GetTeamLeaderboardResult;
            op.RoomId = roomid;
            op.Month = month;
            op.Year = year;
            op.SeasonId = seasonid;
            op.Request();
        }

        private void GetTeamLeaderboardResult(ServerResult result, object obj)
        {
            BaseOperation op = obj as BaseOperation;
            op.Callback -= GetTeamLeaderboardResult;
            if (OnGetTeamLeaderBoardCallback != null)
            {
                OnGetTeamLeaderBoardCallback(result, op.PayLoad);
            }
        }

        public void GetRecommendedTeamList()
        {
            Logger.Debug("Server::GetRecommendedTeamList: ");

            var op = new GetRecommendedTeamListOperation(this);
            op.Callback += GetRecommendedTeamListResult;
            op.Request();
        }

        /// <summary>
        /// Forwards only the response's TeamList, not the whole payload.
        /// </summary>
        private void GetRecommendedTeamListResult(ServerResult result, object obj)
        {
            BaseOperation op = obj as BaseOperation;
			var response = (GetRecommendedTeamListResponse)op.PayLoad;
            op.Callback -= GetRecommendedTeamListResult;
            if (OnGetRecommendedTeamListCallback != null)
            {
                OnGetRecommendedTeamListCallback(result, response.TeamList);
            }
        }

        /// <summary>
        /// Requests the rank of the given team id; the raw payload goes to OnGetTeamRankCallback.
        /// </summary>
        public void GetTeamRank(int teamId)
        {
            Logger.Debug("Server::GetTeamRank: ");

            var op = new GetTeamRankOperation(this);
            op.Callback += GetTeamRankResult;
            op.TeamId = teamId;
            op.Request();
        }

        private void GetTeamRankResult(ServerResult result, object obj)
        {
            BaseOperation op = obj as BaseOperation;
            op.Callback -= GetTeamRankResult;
            if (OnGetTeamRankCallback != null)
            {
                OnGetTeamRankCallback(result, op.PayLoad);
            }
        }

        /// <summary>
        /// Promotes a member of the player's own team to leader and caches the operation for the
        /// Team_Promote notice.
        /// </summary>
        public void TeamPromoteLeader(long userid)
        {
            Logger.Debug("Server::TeamPromoteLeader: ");

            var op = new TeamMemberOperation(this);
            op.Callback += TeamPromoteLeaderResult;
            op.Action = TeamAction.PromotedAsLeader;
            op.TeamID = TeamMemberInfo != null ? TeamMemberInfo.TeamID : 0;
            op.MemberID = userid;
            op.Request();
            OperationsCache.Add(op);
        }

        private void TeamPromoteLeaderResult(ServerResult result, object obj)
        {
            BaseOperation op = obj as BaseOperation;
            op.Callback -= TeamPromoteLeaderResult;
            if (OnTeamPromoteLeaderCallback != null)
            {
                OnTeamPromoteLeaderCallback(result, op.PayLoad);
            }

            // Filtered on PromotedAsLeader, so only promotion entries are taken from the cache.
            TeamMemberOperation totalOperation = _getAndRemoveFirstCachedTeamOperationOfType(typeof(TeamMemberOperation), TeamAction.PromotedAsLeader) as TeamMemberOperation;
            if (result == ServerResult.Success && totalOperation != null) {
                // Inform user about his team operation.
                _informTeamMemberAboutTeamOperations(totalOperation.MemberID, "Team_Promote");
            }
        }

        /// <summary>
        /// The search text is logged and sent as given, with no trimming or empty check here.
        /// </summary>
        public void TeamSearch(string teamName)
        {
            Logger.Debug("Server::TeamSearch: " + teamName);

            var op = new SearchTeamOperation(this);
            op.Callback += TeamSearchResult;
            op.TeamName = teamName;
            op.Request();
        }

        private void TeamSearchResult(ServerResult result, object obj)
        {
            BaseOperation op = obj as BaseOperation;
            op.Callback -= TeamSearchResult;

            if (OnTeamSearchCallback != null)
            {
                OnTeamSearchCallback(result, op.PayLoad);
            }
        }

        /// <summary>
        /// UpdateTeamSettingOperation can carry several settings. Flags set to Logo marks the logo
        /// as the field this request changes, and only Logo is filled.
        /// </summary>
        public void TeamChangeLogo(TeamLogo teamLogo)
        {
            Logger.Debug("Server::TeamChangeLogo: ");

            var op = new UpdateTeamSettingOperation(this);
            op.Callback += TeamChangeLogoResult;
            op.Flags = TeamSettingFlags.Logo;
            op.TeamID = TeamMemberInfo != null ? TeamMemberInfo.TeamID : 0;
            op.Logo = teamLogo;
            op.Request();
        }

        private void TeamChangeLogoResult(ServerResult result, object obj)
        {
            BaseOperation op = obj as BaseOperation;
            op.Callback -= TeamChangeLogoResult;

            if (OnTeamChangeLogoCallback != null)
            {
                OnTeamChangeLogoCallback(result, op.PayLoad);
            }
        }

        /// <summary>
        /// Same operation as the logo change, but with the Mode flag and only Mode filled, so the
        /// join method changes alone.
        /// </summary>
        public void TeamChangeJoinMethod(TeamMode teamMode)
        {
            Logger.Debug("Server::TeamChangeJoinMethod: ");

            var op = new UpdateTeamSettingOperation(this);
            op.Callback += TeamChangeJoinMethodResult;
            op.Flags = TeamSettingFlags.Mode;
            op.TeamID = TeamMemberInfo != null ? TeamMemberInfo.TeamID : 0;
            op.Mode = teamMode;
            op.Request();
        }

        private void TeamChangeJoinMethodResult(ServerResult result, object obj)
        {
            BaseOperation op = obj as BaseOperation;
            op.Callback -= TeamChangeJoinMethodResult;

            if (OnTeamChangeJoinMethodCallback != null)
            {
                OnTeamChangeJoinMethodCallback(result, op.PayLoad);
            }
        }

		/// <summary>
		/// The given user id is sent as TeamMemberId; the handler forwards only the response's
		/// TeamPendingList.
		/// </summary>
		public void GetTeamPendingList(long uId)
        {
            Logger.Debug("Server::GetTeamPendingList: ");

            var op = new GetTeamPendingListOperation(this);
	        op.TeamMemberId = uId;
            op.Callback += GetTeamPendingListResult;
            op.Request();
        }

        private void GetTeamPendingListResult(ServerResult result, object obj)
        {
            BaseOperation op = obj as BaseOperation;
			var response = (GetTeamPendingListResponse)op.PayLoad;
            op.Callback -= GetTeamPendingListResult;

            if (OnGetTeamPendingListCallback != null) {
                OnGetTeamPendingListCallback(result, response.TeamPendingList);
            }
        }

        /// <summary>
        /// Receives a team event as a JSON string cast directly from obj. The message is appended
        /// to TeamEventMessages before ProcessIncomingTeamMessage handles it, so the stored list
        /// keeps every message received, in arrival order.
        /// </summary>
        void OnIncomingTeamMessage(ServerResult result, object obj)
        {
            string jsonMsg = (string)obj;

            TeamEventMessages.Add(jsonMsg);
            ProcessIncomingTeamMessage(jsonMsg);
        }

        #endregion
	}
}
