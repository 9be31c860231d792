/*
 * Changes the player's avatar to the given ID through one Photon request and passes the server
 * result and reply payload to the caller. ChangeAvatarResult listens on the client's shared
 * response event and is attached before the request is queued. It ignores replies with any other
 * code and detaches on the ChangeAvatar reply.
 */
using PrileTia.Nornelia.Net.Photon;
using PrileTia.Nornelia.Net.Photon.Dto;
using PrileTia.Nornelia.Net.Result;
using PrileTia.Nornelia.Net.Photon.Enum;

namespace PrileTia.Nornelia.Net.Operation
{
    /// <summary>
    /// 修改头像操作类
    /// </summary>
    public class ChangeAvatarOperation : BaseOperation
    {
        public ChangeAvatarOperation(ServerManager server) : base(server)
        {
        }

        /// <summary>
        /// 头像ID
        /// </summary>
        public int AvatarId { get; set; }

        /// <summary>
        /// 发起请求
        /// </summary>
        override public void Request()
        {
            Logger.Debug("ChangeAvatarOperation::Request");
            ChangeAvatarRequest req = new ChangeAvatarRequest();
            req.AvatarId = AvatarId;
            Manager.PhotonClient.OnResponseCallback += ChangeAvatarResult;
            Manager.PhotonClient.QueueRequest<ChangeAvatarRequest, ChangeAvatarResponse>((byte)ClientMessageCode.ChangeAvatar, req, Manager.Token);
        }

        /// <summary>
        /// API请求结果回调
        /// </summary>
        private void ChangeAvatarResult(ServerResult result, object param)
        {
            PhotonResponse resp = param as PhotonResponse;
            // Replies meant for other operations fall through and leave this handler attached.
            if (resp.ResponseCode == ClientResponseCode.ChangeAvatar)
            {
                Manager.PhotonClient.OnResponseCallback -= ChangeAvatarResult;
                Response(result, resp.Payload);
            }
        }
    }
}
