/*
 * Adds another player as a friend in two steps: a web profile lookup for the given UID, then a
 * chat-service friend request using that profile's battle tag. GetProfileOtherInfoResult checks
 * the returned UID, stores the profile in FriendInfo and subscribes to the chat roster callback.
 * AddFriendOperationResult then files the profile under either the manager's pending adds or its
 * friend list, and reports the result. Both steps work on dictionaries owned by the manager and
 * keyed by UID.
 */
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Net.Chat.Dto;
using PrileTia.Nornelia.Net.Result;
using PrileTia.Nornelia.Net.Web;
using PrileTia.Nornelia.Net.Web.Dto;
using System;
using System.Collections.Generic;

namespace PrileTia.Nornelia.Net.Operation
{
    /// <summary>
    /// 添加好友请求
    /// </summary>
    public class AddFriendOperation : BaseOperation
    {
        public AddFriendOperation(ServerManager parent) : base(parent)
        {
        }

        /// <summary>
        /// 被添加好友的UID
        /// </summary>
        public Int64 UId { get; set; }

        /// <summary>
        /// 被添加好友的信息
        /// </summary>
        public ProfileInfo FriendInfo { get; private set; }

        /// <summary>
        /// 发起请求
        /// </summary>
        override public void Request()
        {
            // 先获取用户信息
            GetProfileInfoRequest req = new GetProfileInfoRequest { UId = UId, Token = Manager.Token };
            Manager.WebClient.QueueRequest<GetProfileInfoRequest, GetProfileInfoResponse>("GetProfileInfoRequest", req, new WebResponseCallback(GetProfileOtherInfoResult), new WebErrorCallback(ErrorCallback));
        }

        private void GetProfileOtherInfoResult(GenericWebResponse response)
        {
            GetProfileInfoResponse resp = response.Object as GetProfileInfoResponse;
            Logger.Debug("AddFriendOperation::GetProfileOtherInfoResult:" + resp.Result);

            if (resp.Result == ServerResult.Success)
            {
                // The profile must belong to the requested UID before any chat call is made, since
                // its battle tag is what the chat service receives.
                if (resp.profileInfo.UId == UId)
                {
                    FriendInfo = new ProfileInfo();
                    FriendInfo = resp.profileInfo;

                    // 再加好友
                    Manager.ChatClient.OnRosterItemCallback += AddFriendOperationResult;
                    Manager.ChatClient.AddFriend(UId, FriendInfo.BattleTag);
                    Manager.ClearPendingPresenceEvent(UId);
                }
                else
                {
                    Logger.Debug("AddFriendOperation::GetProfileOtherInfoResult:" + resp.Result + " UID Mismatch");
                }
            }
            else
            {
                Response(resp.Result, null);
            }
        }

        private void AddFriendOperationResult(ServerResult result, object obj)
        {
            Logger.Debug("AddFriendOperationResult::" + result);
            Manager.ChatClient.OnRosterItemCallback -= AddFriendOperationResult;
            if (result == ServerResult.Success)
            {
                FriendId friendId = obj as FriendId;
                if (friendId.UId == UId)
                {
                    // A pending friendship, or a UID already in PendingAdd, keeps the entry there
                    // with the fresh profile. Only a confirmed one moves: for example, a
                    // non-pending UID 42 is removed from PendingAdd and stored as FriendList[42].
                    if (friendId.IsPendingFriend || Manager.PendingAdd.ContainsKey(UId))
                    {
                        Manager.PendingAdd[UId] = FriendInfo;
                    }
                    else
                    {
                        Manager.PendingAdd.Remove(UId);
                        Manager.FriendList[UId] = FriendInfo;
                        Manager.ClearPendingPresenceEvent(UId);
                    }
                }
                else
                {
                    Logger.Debug("AddFriendOperation::AddFriendOperationResult:" + result + " UID Mismatch");
                }
            }
            // Reported for every roster reply, failures and UID mismatches included, after the
            // handler has detached.
            Response(result, null);
        }
    }
}
