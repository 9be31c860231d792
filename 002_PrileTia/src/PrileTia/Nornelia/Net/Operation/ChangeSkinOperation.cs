/*
 * Sends a hero ID and a skin ID together in one Photon request, then passes the server result and
 * reply payload to the caller. ChangeHeroSkinResult is attached to the client's shared response
 * event before queuing. It ignores replies carrying other response codes and detaches once the
 * ChangeHeroSkin reply arrives.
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
    /// 修改皮肤请求操作类
    /// </summary>
    public class ChangeSkinOperation : BaseOperation
    {
        public ChangeSkinOperation(ServerManager server) : base(server)
        {

        }

        /// <summary>
        /// 英雄ID
        /// </summary>
        public int HeroId { get; set; }

        /// <summary>
        /// 皮肤ID
        /// </summary>
        public int SkinId { get; set; }

        /// <summary>
        ///  发起请求
        /// </summary>
        override public void Request()
        {
            Logger.Debug("ChangeSkinOperation::Request");
            ChangeHeroSkinRequest req = new ChangeHeroSkinRequest();
            req.HeroID = HeroId;
            req.SkinID = SkinId;
            Manager.PhotonClient.OnResponseCallback += ChangeHeroSkinResult;
            Manager.PhotonClient.QueueRequest<ChangeHeroSkinRequest, ChangeHeroSkinResponse>((byte)ClientMessageCode.ChangeHeroSkin, req, Manager.Token);
        }

        /// <summary>
        /// API请求结果回调
        /// </summary>
        private void ChangeHeroSkinResult(ServerResult result, object param)
        {
            PhotonResponse resp = param as PhotonResponse;
            // Matching on the response code is what ties a reply to this operation. Unrelated
            // replies leave the handler attached, and a match detaches it before Response queues
            // the result.
            if (resp.ResponseCode == ClientResponseCode.ChangeHeroSkin)
            {
                Manager.PhotonClient.OnResponseCallback -= ChangeHeroSkinResult;
                Response(result, resp.Payload);
            }
        }
    }
}
