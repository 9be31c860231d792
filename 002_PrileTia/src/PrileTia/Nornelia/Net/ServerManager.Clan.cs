/*
 * Clan side of the server manager. Each public clan request builds an operation object, hooks a
 * private result handler to its Callback, fills in the fields and calls Request. The handler
 * unhooks itself and passes the operation's PayLoad to the matching public On...Callback when one
 * is set. Member changes that the affected player must hear about also place their operation in
 * the shared OperationsCache. The handler then takes the first cached operation with the same
 * action back out to learn the target member ID and sends that member an offline chat message.
 * Incoming chat subjects go the other way through ProcessIncomingTeamMessage, which turns them
 * into queued callbacks.
 */
using System;
using System.Collections.Generic;
using Facebook;
using PrileTia.Nornelia;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Net;
using PrileTia.Nornelia.Net.Operation;
using PrileTia.Nornelia.Net.Photon.Dto;
using PrileTia.Nornelia.Net.Result;
using PrileTia.Nornelia.UserType;
using UnityEngine;

namespace PrileTia.Nornelia.Net
{
    public partial class ServerManager : MonoBehaviour
    {


        /// <summary>
        /// Maps a chat subject string to its incoming-event callback and queues it with NO_ERROR,
        /// passing the subject itself as the payload. The clan strings here match the subjects sent
        /// by _informCLanMemberAboutClanOperations and ClanDisbandResult below. For example,
        /// "Clan_Kick" queues OnIncomingClanKickCallback. A subject that is not listed leaves
        /// callback null and is dropped without being queued.
        /// </summary>
        private void ProcessIncomingTeamMessage(string teamMessage)
        {
            ServerCallback callback = null;
            switch (teamMessage)
            {
                case "Team_Join_Accept":
                    callback = OnIncomingTeamJoinAcceptCallback;
                    break;
                case "Team_Join_Reject":
                    callback = OnIncomingTeamJoinRejectCallback;
                    break;
                case "Team_Kick":
                    callback = OnIncomingTeamKickCallback;
                    break;
                case "Team_Disband":
                    callback = OnIncomingTeamDisbandCallback;
                    break;
                case "Team_Promote":
                    callback = OnIncomingTeamPromoteCallback;
                    break;
                case "Team_Invite":
                    callback = OnIncomingTeamInviteCallback;
                    break;
                case "Clan_Join_Accept":
                    callback = OnIncomingClanJoinAcceptCallback;
                    break;
                case "Clan_Join_Reject":
                    callback = OnIncomingClanJoinRejectCallback;
                    break;
                case "Clan_Kick":
                    callback = OnIncomingClanKickCallback;
                    break;
                case "Clan_Disband":
                    callback = OnIncomingClanDisbandCallback;
                    break;
                case "Clan_Promote":
                    callback = OnIncomingClanPromoteCallback;
                    break;
                case "Clan_Demote":
                    callback = OnIncomingClanDemoteCallback;
                    break;
                case "Clan_Promote_Leader":
                    callback = OnIncomingClanPromoteLeaderCallback;
                    break;
                case "Clan_Invite":
                    callback = OnIncomingClanInviteCallback;
                    break;
            }

            // This check also skips queuing when a subject matched but its callback field is
            // unassigned, because the null delegate was copied into callback.
            if (callback != null)
                DoQueueCallback(callback, ServerResult.NO_ERROR, teamMessage);
        }


        /// <summary>
        /// Scans OperationsCache from the front, then removes and returns the first entry whose
        /// runtime type is exactly teamOperationType. Subclasses do not match because the
        /// comparison uses GetType. A TeamMemberOperation entry must also have Action equal to
        /// teamMemberAction. With a cache of [JOIN_REQUEST op, op with another action], a search
        /// for that other action skips index 0 and removes index 1. Returns null and leaves the
        /// cache unchanged when nothing matches.
        /// </summary>
        private BaseOperation _getAndRemoveFirstCachedTeamOperationOfType(Type teamOperationType,
                                                                          TeamAction teamMemberAction =
                                                                              TeamAction.JOIN_REQUEST)
        {
            BaseOperation op = null;
            for (int i = 0; i < OperationsCache.Count; i++)
            {
                BaseOperation bop = OperationsCache[i];
                var bopType = bop.GetType();
                if (bopType.Equals(teamOperationType))
                {
                    if (bopType.Equals(typeof (TeamMemberOperation)))
                    {
                        var tmop = (TeamMemberOperation) bop;
                        if (tmop.Action == teamMemberAction)
                            op = tmop;
                    }
                    else
                    {
                        op = bop;
                    }
                }

                // Only one entry is removed, and the loop stops at once, so RemoveAt never shifts
                // indexes that are still to be visited.
                if (op != null)
                {
                    OperationsCache.RemoveAt(i);
                    break;
                }
            }

            return op;
        }

        /// <summary>
        /// Sends the offline special message only when the local user has a team and is its Leader.
        /// The team ID is the message body, as decimal text. For other roles, or a user with no
        /// team, nothing is sent.
        /// </summary>
        private void _informTeamMemberAboutTeamOperations(long memberID, string subject)
        {
            if (TeamMemberInfo != null && TeamMemberInfo.Role == TeamMemberRole.Leader)
            {
                ChatClient.SendSpecialMessage_Offline(memberID, subject, TeamMemberInfo.TeamID.ToString());
            }
        }

        /// <summary>
        /// Same first-match-and-remove scan as the team version, but for clan operations. A
        /// ClanMemberModOperation must also carry the requested ClanAction, which is
        /// default(ClanAction) when the argument is omitted. If two promotions are pending, for
        /// members A and then B, the first Promote reply removes A's entry because A's was added
        /// first.
        /// </summary>
        private BaseOperation _getAndRemoveFirstCachedClanOperationOfType(Type ClanOperationType,
                                                                          ClanAction CLanMemberAction =
                                                                              default(ClanAction))
        {
            BaseOperation op = null;
            for (int i = 0; i < OperationsCache.Count; i++)
            {
                BaseOperation bop = OperationsCache[i];
                var bopType = bop.GetType();
                if (bopType.Equals(ClanOperationType))
                {
                    if (bopType.Equals(typeof (ClanMemberModOperation)))
                    {
                        var cmop = (ClanMemberModOperation) bop;
                        if (cmop.Action == CLanMemberAction)
                        {
                            op = cmop;
                        }
                    }
                    else
                    {
                        op = bop;
                    }
                }

                if (op != null)
                {
                    OperationsCache.RemoveAt(i);
                    break;
                }
            }

            return op;
        }


        /// <summary>
        /// Tells memberID about a clan change through an offline chat message whose body is the
        /// clan ID. It sends only while the local user is Leader or CoLeader of a clan. Otherwise
        /// nothing is sent, and the caller gets no sign of that.
        /// </summary>
        private void _informCLanMemberAboutClanOperations(long memberID, string subject)
        {
            if (ClanMemberInfo != null)
            {
                if (ClanMemberInfo.Role == ClanMemberRole.Leader || ClanMemberInfo.Role == ClanMemberRole.CoLeader)
                {
                    ChatClient.SendSpecialMessage_Offline(memberID, subject, ClanMemberInfo.ClanID.ToString());
                }
            }
        }
        /// <summary>
        /// Requests the clan info for clanId. The reply arrives in GetClanInfoResult.
        /// </summary>
        public void GetClanInfo(int clanId)
        {
            var op = new GetClanInfoOperation(this);
            op.Callback += GetClanInfoResult;
            op.ClanID = clanId;
            op.Request();
        }

        /// <summary>
        /// Every result handler below follows this shape. It casts the sender back to BaseOperation
        /// and removes itself from that operation's Callback, so each request triggers it once. It
        /// then passes PayLoad to the public callback if anyone subscribed.
        /// </summary>
        private void GetClanInfoResult(ServerResult result, object obj)
        {
            var operation = obj as BaseOperation;
            operation.Callback -= GetClanInfoResult;
            if (OnGetClanInfoCallback != null)
                OnGetClanInfoCallback(result, operation.PayLoad);
        }

        
        /// <summary>
        /// Looks up a clan member record by user ID, not by clan ID.
        /// </summary>
        public void GetClanMemberInfo(long userId)
        {
            var op = new GetClanMemberInfoByUIdOperation(this);
            op.Callback += GetClanMemberInfoResult;
            op.UId = userId;
            op.Request();
        }

        private void GetClanMemberInfoResult(ServerResult result, object obj)
        {
            var operation = obj as BaseOperation;
            operation.Callback -= GetClanMemberInfoResult;
            if (OnGetClanMemberInfoCallback != null)
                OnGetClanMemberInfoCallback(result, operation.PayLoad);
        }

        
        /// <summary>
        /// Sends a settings change with only the Logo flag set, so ClanLogo is the only setting the
        /// server is asked to apply. It targets the local user's clan, or clan ID 0 when no clan
        /// member info is loaded.
        /// </summary>
        public void ChangeClanLogo(ClanLogo clanLogo)
        {
            var op = new ChangeClanSettingOperation(this);
            op.Callback += ChangeClanLogoResult;
            op.Flags = ClanSettingFlags.Logo;
            op.ClanID = ClanMemberInfo != null ? ClanMemberInfo.ClanID : 0;
            op.ClanLogo = clanLogo;
            op.Request();
        }

        private void ChangeClanLogoResult(ServerResult result, object obj)
        {
            var operation = obj as BaseOperation;
            operation.Callback -= ChangeClanLogoResult;
            if (OnChangeClanLogoCallback != null)
                OnChangeClanLogoCallback(result, operation.PayLoad);
        }

        
        public void ChangeClanName(string clanName)
        {
            Logger.Debug("ChangeClanName Request");
            OnChangeClanNameCallback(ServerResult.NO_ERROR, null);
        }

        private void ChangeClanNameResult(ServerResult result, object obj)
        {
            var operation = obj as BaseOperation;
            operation.Callback -= ChangeClanNameResult;
            if (OnChangeClanNameCallback != null)
                OnChangeClanNameCallback(result, operation.PayLoad);
        }

        
        /// <summary>
        /// Uses the same settings operation as ChangeClanLogo, but flagged Message and carrying the
        /// slogan as ClanMessage.
        /// </summary>
        public void ChangeClanSlogan(string slogan)
        {
            var op = new ChangeClanSettingOperation(this);
            op.Callback += ChangeClanSloganResult;
            op.Flags = ClanSettingFlags.Message;
            op.ClanID = ClanMemberInfo != null ? ClanMemberInfo.ClanID : 0;
            op.ClanMessage = slogan;
            op.Request();
        }

        private void ChangeClanSloganResult(ServerResult result, object obj)
        {
            var operation = obj as BaseOperation;
            operation.Callback -= ChangeClanSloganResult;
            if (OnChangeClanSloganCallback != null)
                OnChangeClanSloganCallback(result, operation.PayLoad);
        }

        
        /// <summary>
        /// Updates join level, join mode, logo and message in one request. All four flags are set,
        /// so the four fields are sent together.
        /// </summary>
        public void ChangeJoinMethod(int minJoinlv, int clanMode, ClanLogo logo, string slogan)
        {
            var op = new ChangeClanSettingOperation(this);
            op.Callback += ChangeJoinMethodResult;
            op.Flags = ClanSettingFlags.JoinLevel | ClanSettingFlags.JoinMode | ClanSettingFlags.Logo |
                       ClanSettingFlags.Message;
            op.ClanID = ClanMemberInfo != null ? ClanMemberInfo.ClanID : 0;
            // clanMode is narrowed to a byte before it becomes ClanMode. In the default unchecked
            // context, a value such as 257 keeps only its low eight bits and becomes 1.
            op.ClanMode = (ClanMode) ((Byte) clanMode);
            op.ClanMessage = slogan;
            op.ClanLogo = logo;
            op.MinJoinLevel = minJoinlv;
            op.Request();
        }

        private void ChangeJoinMethodResult(ServerResult result, object obj)
        {
            var operation = obj as BaseOperation;
            operation.Callback -= ChangeJoinMethodResult;
            if (OnChangeJoinMethodCallback != null)
                OnChangeJoinMethodCallback(result, operation.PayLoad);
        }

        /*
     * Clan Network Function
     */
        public void ClanCreate(string clanName, string clanMsg, ClanLogo clanLogo, Faction faction, int currencyType)
        {
            // Creates a clan with the given name, message, logo and faction. The currencyType int
            // is cast to CurrencyType with no range check.
            var op = new CreateClanOperation(this);
            op.Callback += ClanCreateResult;
            op.ClanName = clanName;
            op.ClanMessage = clanMsg;
            op.Logo = clanLogo;
            op.ClanFaction = faction;
            op.CurrencyType = (CurrencyType) currencyType;
            op.Request();
        }

        private void ClanCreateResult(ServerResult result, object obj)
        {
            var operation = obj as BaseOperation;
            operation.Callback -= ClanCreateResult;
            if (OnClanCreateCallback != null)
                OnClanCreateCallback(result, operation.PayLoad);
        }
        
        /// <summary>
        /// Only the clan Leader can start a disband; for any other role, or no clan, the call does
        /// nothing and no callback fires. It first fetches the clan info so the member list is
        /// still available after the clan is deleted.
        /// </summary>
        public void ClanDisband()
        {

            Logger.Debug("Server::ClanDisband: ");
            if (ClanMemberInfo != null && ClanMemberInfo.Role == ClanMemberRole.Leader)
            {
                var op = new GetClanInfoOperation(this);
                op.Callback += BeforeDisbandGetClanInfoResult;
                op.ClanID = ClanMemberInfo.ClanID;
                op.Request();
            }
        }

        /// <summary>
        /// On success, the fetched ClanInfo is stored in MyClanInfoCached for ClanDisbandResult to
        /// read. The disband request is sent whatever the fetch result, so a failed fetch still
        /// disbands the clan without refreshing the member list.
        /// </summary>
        private void BeforeDisbandGetClanInfoResult(ServerResult result, object obj)
        {
            var operation = obj as BaseOperation;

            if (result == ServerResult.NO_ERROR)
            {
                operation.Callback -= BeforeDisbandGetClanInfoResult;
                MyClanInfoCached = (ClanInfo) operation.PayLoad;
            }

            var op = new DisbandClanOperation(this);
            op.Callback += ClanDisbandResult;
            op.ClanID = ClanMemberInfo != null ? ClanMemberInfo.ClanID : 0;
            op.Request();
        }

        /// <summary>
        /// Forwards the disband result first. On success it walks the cached member list and sends
        /// "Clan_Disband" with the clan ID to every member whose status is Joined, skipping the
        /// local user. With members [self, A Joined, B in another status], only A is messaged.
        /// </summary>
        private void ClanDisbandResult(ServerResult result, object obj)
        {
            var operation = obj as BaseOperation;
            operation.Callback -= ClanDisbandResult;
            if (OnClanDisbandCallback != null)
                OnClanDisbandCallback(result, operation.PayLoad);
            if (result == ServerResult.NO_ERROR)
            {
                if (MyClanInfoCached != null)
                {
                    List<ClanMemberInfo> clanMemberInfos = MyClanInfoCached.ClanMembers;
                    for (int i = 0; i < clanMemberInfos.Count; i++)
                    {
                        ClanMemberInfo memberInfo = clanMemberInfos[i];
                        if (memberInfo.MemberID != UserInfo.UId && memberInfo.Status == ClanMemberStatus.Joined)
                        {
                            ChatClient.SendSpecialMessage_Offline(memberInfo.MemberID, "Clan_Disband",
                                                                  ClanMemberInfo.ClanID.ToString());
                        }
                    }
                // The cache is cleared after the loop so a later disband cannot reuse this clan's
                // member list.
                MyClanInfoCached = null;
                }
            }
            
        }

        
        /// <summary>
        /// Leaves the local user's clan, sending the user's own ClanID and MemberID. Both fall back
        /// to 0 when no clan member info is loaded.
        /// </summary>
        public void ClanLeave()
        {
            var op = new ClanMemberModOperation(this);
            op.Callback += ClanLeaveResult;
            op.Action = ClanAction.Leave;
            op.ClanID = ClanMemberInfo != null ? ClanMemberInfo.ClanID : 0;
            op.ClanMemberID = ClanMemberInfo != null ? ClanMemberInfo.MemberID : 0;
            op.Request();
        }

        private void ClanLeaveResult(ServerResult result, object obj)
        {
            var operation = obj as BaseOperation;
            operation.Callback -= ClanLeaveResult;
            if (OnClanLeaveCallback != null)
                OnClanLeaveCallback(result, operation.PayLoad);
        }

        
        /// <summary>
        /// Asks to join clanId. The operation is not cached, so no one is messaged when the reply
        /// comes back.
        /// </summary>
        public void JoinClan(int clanId)
        {
            var op = new ClanMemberModOperation(this);
            op.Callback += JoinClanResult;
            op.Action = ClanAction.JoinRequest;
            op.ClanID = clanId;
            op.Request();
        }

        private void JoinClanResult(ServerResult result, object obj)
        {
            var operation = obj as BaseOperation;
            operation.Callback -= JoinClanResult;
            if (OnJoinClanCallback != null)
                OnJoinClanCallback(result, operation.PayLoad);
        }

        
        /// <summary>
        /// Every filter except roomType is nullable and is copied as given. How a null filter is
        /// treated is left to the operation.
        /// </summary>
        public void GetClanLeaderboard(int roomType, int? roomId, Faction? faction, int? month, int? year, int? seasonid)
        {
            var op = new GetClanLeaderboardOperation(this);
            op.Callback += GetClanLeaderboardResult;
            op.RoomType = roomType;
            op.Faction = faction;
            op.RoomId = roomId;
            op.Month = month;
            op.Year = year;
            op.SeasonId = seasonid;
            op.Request();
        }

        private void GetClanLeaderboardResult(ServerResult result, object param)
        {
            var operation = param as BaseOperation;
            operation.Callback -= GetClanLeaderboardResult;
            if (OnGetClanLeaderBoardCallback != null)
                OnGetClanLeaderBoardCallback(result, operation.PayLoad);
        }

        
        /// <summary>
        /// A UID of 0 stands for the local user, whose UId is read from the singleton Instance.
        /// </summary>
        public void GetClanPendingList(long UID)
        {
            var op = new GetClanPendingListOperation(this);
            op.ClanMemberId = UID == 0 ? Instance.UserInfo.UId : UID;
            op.Callback += GetClanPendingListResult;
            op.Request();
        }

        /// <summary>
        /// Unlike most handlers, this one unwraps the payload as GetClanPendingListResponse and
        /// forwards only its ClanPendingList.
        /// </summary>
        private void GetClanPendingListResult(ServerResult result, object param)
        {
            Logger.Debug("GetClanPendingList" + result);
            var operation = param as BaseOperation;
            var op = operation.PayLoad as GetClanPendingListResponse;
            operation.Callback -= GetClanPendingListResult;
            if (OnGetClanPendingListCallback != null)
                OnGetClanPendingListCallback(result, op.ClanPendingList);
        }
        

        /// <summary>
        /// Approves a join request. The operation is cached before Request so that
        /// AcceptJoinRequestResult can later find the accepted member's ID and notify them.
        /// </summary>
        public void AcceptJoinRequest(int UID, int ClanId)
        {
            var op = new ClanMemberModOperation(this);
            op.Callback += AcceptJoinRequestResult;
            op.Action = ClanAction.JoinAccept;
            op.ClanMemberID = UID;
            op.ClanID = ClanId;
            OperationsCache.Add(op);
            op.Request();
        }

        private void AcceptJoinRequestResult(ServerResult result, object param)
        {
            var operation = param as BaseOperation;
            operation.Callback -= AcceptJoinRequestResult;
            if (OnAcceptJoinRequest != null)
                OnAcceptJoinRequest(result, operation.PayLoad);

            // Takes the oldest cached JoinAccept operation, which is not necessarily the one that
            // produced this reply. The two agree when replies arrive in the order the requests
            // were sent. The entry is removed even when the result is an error, and then no
            // message is sent.
            var op =
                _getAndRemoveFirstCachedClanOperationOfType(typeof (ClanMemberModOperation), ClanAction.JoinAccept) as
                    ClanMemberModOperation;
            if (result == ServerResult.NO_ERROR && op != null)
            {
                _informCLanMemberAboutClanOperations(op.ClanMemberID, "Clan_Join_Accept");
            }
                
        }

        /// <summary>
        /// Rejects a join request. Unlike an accept, nothing is cached and the applicant gets no
        /// message.
        /// </summary>
        public void RejectJoinRequest(int UID, int ClanId)
        {
            var op = new ClanMemberModOperation(this);
            op.Callback += RejectJoinRequestResult;
            op.Action = ClanAction.JoinReject;
            op.ClanMemberID = UID;
            op.ClanID = ClanId;
            op.Request();
        }

        private void RejectJoinRequestResult(ServerResult result, object param)
        {
            var operation = param as BaseOperation;
            operation.Callback -= RejectJoinRequestResult;
            if (OnRejectJoinRequest != null)
                OnRejectJoinRequest(result, operation.PayLoad);
        }

        
        /// <summary>
        /// Promotes UID within the local user's clan. The operation is cached so the promoted
        /// member can be told once the server confirms.
        /// </summary>
        public void ClanPromote(int UID)
        {
            var op = new ClanMemberModOperation(this);
            op.Callback += ClanPromoteResult;
            op.Action = ClanAction.Promote;
            op.ClanMemberID = UID;
            op.ClanID = ClanMemberInfo != null ? ClanMemberInfo.ClanID : 0;
            OperationsCache.Add(op);
            op.Request();
        }

        private void ClanPromoteResult(ServerResult result, object param)
        {
            var operation = param as BaseOperation;
            operation.Callback -= ClanPromoteResult;
            if (OnClanPromote != null)
                OnClanPromote(result, operation.PayLoad);

            var op =
                _getAndRemoveFirstCachedClanOperationOfType(typeof (ClanMemberModOperation), ClanAction.Promote) as
                    ClanMemberModOperation;
            if (result == ServerResult.NO_ERROR && op != null)
            {
                _informCLanMemberAboutClanOperations(op.ClanMemberID, "Clan_Promote");
            }
        }

        
        
        /// <summary>
        /// Hands leadership to UId. The operation is cached so the new leader gets a
        /// "Clan_Promote_Leader" message when the result is NO_ERROR.
        /// </summary>
        public void ClanPromoteLeader(int UId)
        {
            var op = new ClanMemberModOperation(this);
            op.Callback += ClanPromoteLeaderResult;
            op.Action = ClanAction.PromoteLeader;
            op.ClanID = ClanMemberInfo != null ? ClanMemberInfo.ClanID : 0;
            op.ClanMemberID = UId;
            OperationsCache.Add(op);
            op.Request();
        }

        private void ClanPromoteLeaderResult(ServerResult result, object param)
        {
            var operation = param as BaseOperation;
            operation.Callback -= ClanPromoteLeaderResult;
            if (OnClanPromoteLeader != null)
                OnClanPromoteLeader(result, operation.PayLoad);

            var op =
                _getAndRemoveFirstCachedClanOperationOfType(typeof (ClanMemberModOperation),
                                                            ClanAction.PromoteLeader) as
                    ClanMemberModOperation;
            if (result == ServerResult.NO_ERROR && op != null)
            {
                _informCLanMemberAboutClanOperations(op.ClanMemberID, "Clan_Promote_Leader");
            }
        }

        /// <summary>
        /// Demotes UID, using the same cache-then-notify steps as ClanPromote with the Demote
        /// action.
        /// </summary>
        public void ClanDemote(int UID)
        {
            var op = new ClanMemberModOperation(this);
            op.Callback += ClanDemoteResult;
            op.Action = ClanAction.Demote;
            op.ClanMemberID = UID;
            op.ClanID = ClanMemberInfo != null ? ClanMemberInfo.ClanID : 0;
            OperationsCache.Add(op);
            op.Request();
        }

        private void ClanDemoteResult(ServerResult result, object param)
        {
            var operation = param as BaseOperation;
            operation.Callback -= ClanDemoteResult;
            if (OnClanDemote != null)
                OnClanDemote(result, operation.PayLoad);

            var op =
                _getAndRemoveFirstCachedClanOperationOfType(typeof (ClanMemberModOperation), ClanAction.Demote) as
                    ClanMemberModOperation;
            if (result == ServerResult.NO_ERROR && op != null)
            {
                _informCLanMemberAboutClanOperations(op.ClanMemberID, "Clan_Demote");
            }
        }

        
        /// <summary>
        /// Kicks UID from the local user's clan. The operation goes into OperationsCache, where
        /// ClanKickResult finds it by the Kick action to message the removed member.
        /// </summary>
        public void ClanKick(int UID)
        {
            var op = new ClanMemberModOperation(this);
            op.Callback += ClanKickResult;
            op.Action = ClanAction.Kick;
            op.ClanMemberID = UID;
            op.ClanID = ClanMemberInfo != null ? ClanMemberInfo.ClanID : 0;
            op.Request();
            OperationsCache.Add(op);
        }

        private void ClanKickResult(ServerResult result, object param)
        {
            var operation = param as BaseOperation;
            operation.Callback -= ClanKickResult;
            if (OnClanKick != null)
                OnClanKick(result, operation.PayLoad);

            var op =
                _getAndRemoveFirstCachedClanOperationOfType(typeof (ClanMemberModOperation), ClanAction.Kick) as
                    ClanMemberModOperation;
            if (result == ServerResult.NO_ERROR && op != null)
            {
                _informCLanMemberAboutClanOperations(op.ClanMemberID, "Clan_Kick");
            }
        }

        
        /// <summary>
        /// Exchanges clan member points for the given amount of the given currency. Nothing is
        /// cached and no message is sent.
        /// </summary>
        public void ClanExchange(CurrencyType currency, int amount)
        {
            var op = new ExchangeClanMemberPointsOperation(this);
            op.Callback += ClanExchangeResult;
            op.CurrencyType = currency;
            op.Amount = amount;
            op.Request();
        }

        private void ClanExchangeResult(ServerResult result, object param)
        {
            var operation = param as BaseOperation;
            operation.Callback -= ClanExchangeResult;
            if (OnClanExchange != null)
                OnClanExchange(result, operation.PayLoad);
        }

        
        /// <summary>
        /// Searches clans by name. The payload is passed to OnClanSearch unchanged.
        /// </summary>
        public void ClanSearch(string clanName)
        {
            Logger.Debug("Server::ClanSearch: " + clanName);
            var op = new SearchClanOperation(this);
            op.Callback += ClanSearchResult;
            op.ClanName = clanName;
            op.Request();
        }

        private void ClanSearchResult(ServerResult result, object obj)
        {
            var operation = obj as BaseOperation;
            operation.Callback -= ClanSearchResult;
            if (OnClanSearch != null)
                OnClanSearch(result, operation.PayLoad);
        }

        
        public void GetRecommendedClanList()
        {
            Logger.Debug("Server::GetRecommendedClanList: ");
            var op = new GetRecommendedCLanListOperation(this);
            op.Callback += GetRecommendedClanListResult;
            op.Request();
        }

        /// <summary>
        /// Casts the payload to GetRecommendedClanListResponse and forwards only its ClanList.
        /// </summary>
        private void GetRecommendedClanListResult(ServerResult result, object obj)
        {
            var operation = obj as BaseOperation;
            var rcl = (GetRecommendedClanListResponse) operation.PayLoad;
            operation.Callback -= GetRecommendedClanListResult;
            if (OnGetRecommendedClanListCallback != null)
                OnGetRecommendedClanListCallback(result, rcl.ClanList);
        }
        

        /// <summary>
        /// Unlike the other requests, this one goes through DataManager rather than a direct
        /// operation. The handler is hooked to OnClanMemberInfoUpdateCallback before
        /// InvalidateUserData runs, so it is already in place when DataManager reports the update.
        /// </summary>
        public void GetMyClanMemberInfo()
        {
            Logger.Debug("Server::GetMyClanMemberInfo: ");
            DataManager.OnClanMemberInfoUpdateCallback += GetMyCLanMemberInfoResult;

            DataManager.InvalidateUserData(typeof (GetClanMemberInfoOperation));
        }

        /// <summary>
        /// Unhooks itself first, so each GetMyClanMemberInfo call forwards at most one update. It
        /// then passes DataManager's object straight to OnGetMyClanMemberInfoCallback.
        /// </summary>
        private void GetMyCLanMemberInfoResult(ServerResult result, object obj)
        {
            DataManager.OnClanMemberInfoUpdateCallback -= GetMyCLanMemberInfoResult;
            if (OnGetMyClanMemberInfoCallback != null)
                OnGetMyClanMemberInfoCallback(result, obj);
        }

        /*
     * End of Clan network
     */

        
        public void CLanInvite(long userid)
        {
            // Invites userid into the local user's clan, or clan ID 0 without clan member info.
            // The operation is cached under the Invite action, the same way the other member
            // changes keep their target ID for later lookup.
            Logger.Debug("Server::CLanInvite: ");
            ClanMemberModOperation op = new ClanMemberModOperation(this);
            op.Callback += ClanInviteResult;
            op.Action = ClanAction.Invite;
            op.ClanID = ClanMemberInfo != null ? ClanMemberInfo.ClanID : 0;
            op.ClanMemberID = userid;
            op.Request();
            OperationsCache.Add(op);
        }
    }
}
