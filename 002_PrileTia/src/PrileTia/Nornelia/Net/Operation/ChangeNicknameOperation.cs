/*
 * Renames the player through one Photon request whose NickName field takes the Nickname property,
 * then hands the caller the server result and reply payload. The handler stays on the client's
 * shared response event from before the request is queued until the ChangeNickName reply arrives.
 * Replies with other codes are ignored and leave it attached.
 */
namespace PrileTia.Nornelia.Net.Operation
{
    using PrileTia.Nornelia.Net.Photon;
    using PrileTia.Nornelia.Net.Photon.Dto;
    using PrileTia.Nornelia.Net.Result;
    using PrileTia.Nornelia.Net.Web;
    using PrileTia.Nornelia.Net.Web.Dto;
    using PrileTia.Nornelia.Net.Photon.Enum;

    /// <summary>
    /// 修改昵称请求类
    /// </summary>
    public class ChangeNicknameOperation : BaseOperation
    {
        public ChangeNicknameOperation(ServerManager parent) : base(parent)
        {
        }

        /// <summary>
        /// 昵称
        /// </summary>
        public string Nickname { get; set; }

        /// <summary>
        /// 发起请求
        /// </summary>
        override public void Request()
        {
            Logger.Debug("ChangeNickNameOperation::Request");
            ChangeNickNameRequest req = new ChangeNickNameRequest();
            req.NickName = Nickname;
            Manager.PhotonClient.OnResponseCallback += ChangeNickNameResult;
            Manager.PhotonClient.QueueRequest<ChangeNickNameRequest, ChangeNickNameResponse>((byte)ClientMessageCode.ChangeNickName, req, Manager.Token);
        }

        /// <summary>
        /// API请求结果回调
        /// </summary>
        private void ChangeNickNameResult(ServerResult result, object param)
        {
            PhotonResponse resp = param as PhotonResponse;
            if (resp.ResponseCode == ClientResponseCode.ChangeNickName)
            {
                // Unsubscribed before Response, so a later ChangeNickName reply cannot reach this
                // operation again.
                Manager.PhotonClient.OnResponseCallback -= ChangeNickNameResult;
                Response(result, resp.Payload);
            }
        }
    }
}
