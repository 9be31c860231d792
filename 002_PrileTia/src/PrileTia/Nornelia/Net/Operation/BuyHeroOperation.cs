/*
 * Buys a hero by ID over the Photon connection and passes the reply's payload, unchanged, to the
 * caller along with the result. The handler rides on the client's shared response event: it is
 * attached before the request is queued, ignores replies whose code is not BuyHero, and detaches
 * itself when the matching one arrives.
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
    /// 购买英雄操作类
    /// </summary>
    public class BuyHeroOperation : BaseOperation
    {
        public BuyHeroOperation(ServerManager server) : base(server)
        {
        }

        /// <summary>
        /// 英雄ID
        /// </summary>
        public int HeroId { get; set; }

        /// <summary>
        ///  Request
        /// </summary>
        override public void Request()
        {
            Logger.Debug("BuyHeroOperation::Request " + HeroId);
            BuyHeroRequest req = new BuyHeroRequest();
            req.HeroId = HeroId;
            Manager.PhotonClient.OnResponseCallback += BuyHeroResult;
            Manager.PhotonClient.QueueRequest<BuyHeroRequest, BuyHeroResponse>((byte)ClientMessageCode.BuyHero, req, Manager.Token);
        }

        /// <summary>
        /// API请求结果回调
        /// </summary>
        private void BuyHeroResult(ServerResult result, object param)
        {
            PhotonResponse resp = param as PhotonResponse;
            if (resp.ResponseCode == ClientResponseCode.BuyHero)
            {
                // Detaching here keeps later BuyHero replies from reaching an operation that is
                // already completing.
                Manager.PhotonClient.OnResponseCallback -= BuyHeroResult;
                Response(result, resp.Payload);
            }
        }
    }
}
