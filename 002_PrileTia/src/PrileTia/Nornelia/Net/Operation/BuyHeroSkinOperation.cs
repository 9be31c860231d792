/*
 * Buys a hero skin by its ID through one Photon request and returns the matching reply's payload
 * with the server result. Request attaches BuyHeroSkinResult to the client's shared response event
 * before queuing. The handler skips every reply not coded BuyHeroSkin, so it stays attached until
 * its own answer comes.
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
    /// 购买英雄皮肤请求操作
    /// </summary>
    public class BuyHeroSkinOperation : BaseOperation
    {
        public BuyHeroSkinOperation(ServerManager server) : base(server)
        {
        }

        /// <summary>
        /// 皮肤ID
        /// </summary>
        public int HeroSkinId { get; set; }

        /// <summary>
        /// 发起请求
        /// </summary>
        override public void Request()
        {
            Logger.Debug("BuyHeroSkinOperation::Request " + HeroSkinId);
            BuyHeroSkinRequest req = new BuyHeroSkinRequest();
            req.HeroSkinId = HeroSkinId;
            Manager.PhotonClient.OnResponseCallback += BuyHeroSkinResult;
            Manager.PhotonClient.QueueRequest<BuyHeroSkinRequest, BuyHeroSkinResponse>((byte)ClientMessageCode.BuyHeroSkin, req, Manager.Token);
        }

        /// <summary>
        /// API请求结果回调
        /// </summary>
        private void BuyHeroSkinResult(ServerResult result, object param)
        {
            PhotonResponse resp = param as PhotonResponse;
            if (resp.ResponseCode == ClientResponseCode.BuyHeroSkin)
            {
                // Removed before Response queues the result, so the handler does not fire again
                // for a later BuyHeroSkin reply.
                Manager.PhotonClient.OnResponseCallback -= BuyHeroSkinResult;

                Response(result, resp.Payload);
            }
        }
    }
}
