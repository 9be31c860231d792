/*
 * Sends an unlock request for HeroId over the Photon client, with the isForce flag and the
 * manager's token, and completes with the server's result and the response payload. The handler
 * joins the shared OnResponseCallback before the request is queued. It detaches only when an
 * UnlockHero response arrives.
 */
using PrileTia.Nornelia.Net.Photon.Dto;
using PrileTia.Nornelia.Net.Result;
using PrileTia.Nornelia.Net.Photon.Enum;

namespace PrileTia.Nornelia.Net.Operation
{
    public class UnlockHeroOperation : BaseOperation
    {
        public UnlockHeroOperation(ServerManager server) : base(server) { }

        public int HeroId { get; set; }
        public bool isForce { get; set; }

        public override void Request()
        {
            Logger.Debug("UnlockHeroOperation::Request: " + HeroId);
            var request = new UnlockHeroRequest();
            request.HeroId = HeroId;
            request.isForce = isForce;
            Manager.PhotonClient.OnResponseCallback += new ServerCallback(UnlockHeroResponseResult);
            Manager.PhotonClient.QueueRequest<UnlockHeroRequest, UnlockHeroResponse>(
                (byte)ClientResponseCode.UnlockHero, request, Manager.Token);
        }

        private void UnlockHeroResponseResult(ServerResult result, object param)
        {
            var response = param as PhotonResponse;
            // Other operations share this callback. A response with any other code leaves this
            // handler attached and waiting.
            if (response.ResponseCode == ClientResponseCode.UnlockHero)
            {
                Manager.PhotonClient.OnResponseCallback -= UnlockHeroResponseResult;
                Response(result, response.Payload);
            }
        }
    }
}
