/*
 * Buys a portrait by ID with a single Photon request and forwards the reply payload and result to
 * the caller. The handler is attached to the client's shared response event before the request is
 * queued. It ignores replies carrying any other response code and unsubscribes when the
 * BuyPortrait reply arrives, so each instance finishes on at most one reply.
 */
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Net.Photon;
using PrileTia.Nornelia.Net.Photon.Dto;
using PrileTia.Nornelia.Net.Result;
using PrileTia.Nornelia.Net.Web;
using PrileTia.Nornelia.Net.Web.Dto;
using PrileTia.Nornelia.Net.Photon.Enum;

namespace PrileTia.Nornelia.Net.Operation
{
    /// <summary>
    /// 购买头像请求类
    /// </summary>
    public class BuyPortraitOperation : BaseOperation
    {
        public BuyPortraitOperation(ServerManager server) : base(server)
        {
        }

        /// <summary>
        /// 头像ID
        /// </summary>
        public int PortraitId { get; set; }

        /// <summary>
        /// 发起请求
        /// </summary>
        override public void Request()
        {
            Logger.Debug("BuyPortraitOperation::Request " + PortraitId);
            BuyPortraitRequest req = new BuyPortraitRequest();
            req.PortraitId = PortraitId;
            Manager.PhotonClient.OnResponseCallback += BuyPortraitResult;
            Manager.PhotonClient.QueueRequest<BuyPortraitRequest, BuyPortraitResponse>((byte)ClientMessageCode.BuyPortrait, req, Manager.Token);
        }

        /// <summary>
        /// API请求结果回调
        /// </summary>
        private void BuyPortraitResult(ServerResult result, object param)
        {
            PhotonResponse resp = param as PhotonResponse;
            // Matching on the response code, not on any request ID, is what ties a reply to this
            // operation.
            if (resp.ResponseCode == ClientResponseCode.BuyPortrait)
            {
                Manager.PhotonClient.OnResponseCallback -= BuyPortraitResult;

                Response(result, resp.Payload);
            }
        }
    }
}
