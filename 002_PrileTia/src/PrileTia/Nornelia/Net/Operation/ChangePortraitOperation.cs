/*
 * Sets the player's portrait to PortraitId through one Photon request, copying it into the
 * request's PortraitID field, and returns the result with the reply payload.
 * ChangeUserPortraitResult joins the client's shared response event before the request is queued.
 * It skips replies whose code is not ChangeUserPortrait and unsubscribes when the matching one
 * comes.
 */
using PrileTia.Nornelia.Net.Photon;
using PrileTia.Nornelia.Net.Photon.Dto;
using PrileTia.Nornelia.Net.Result;
using PrileTia.Nornelia.Net.Photon.Enum;

namespace PrileTia.Nornelia.Net.Operation
{
    /// <summary>
    /// 修改玩家头像
    /// </summary>
    public class ChangePortraitOperation : BaseOperation
    {
        public ChangePortraitOperation(ServerManager server) : base(server)
        {

        }

        /// <summary>
        /// 头像ID
        /// </summary>
        public int PortraitId { get; set; }

        /// <summary>
        ///  Request
        /// </summary>
        override public void Request()
        {
            Logger.Debug("ChangePortraitOperation::Request");
            ChangeUserPortraitRequest req = new ChangeUserPortraitRequest();
            req.PortraitID = PortraitId;
            Manager.PhotonClient.OnResponseCallback += ChangeUserPortraitResult;
            Manager.PhotonClient.QueueRequest<ChangeUserPortraitRequest, ChangeUserPortraitResponse>((byte)ClientMessageCode.ChangeUserPortrait, req, Manager.Token);
        }

        /// <summary>
        /// API请求结果回调
        /// </summary>
        private void ChangeUserPortraitResult(ServerResult result, object param)
        {
            PhotonResponse resp = param as PhotonResponse;
            // Replies for other operations reach this handler too and are ignored, which keeps it
            // subscribed.
            if (resp.ResponseCode == ClientResponseCode.ChangeUserPortrait)
            {
                Manager.PhotonClient.OnResponseCallback -= ChangeUserPortraitResult;
                Response(result, resp.Payload);
            }
        }
    }
}
