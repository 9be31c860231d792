/*
 * Fetches the latest hero prices over Photon. Request attaches a handler to the shared response
 * callback and queues an empty request. On the first GetLatestPriceHero reply, the handler
 * detaches and reports the price list with the server's result.
 */
using PrileTia.Nornelia.Net.Photon.Dto;
using PrileTia.Nornelia.Net.Result;

namespace PrileTia.Nornelia.Net.Operation
{
    public class GetLatestPriceHeroOperation : BaseOperation
    {
        public GetLatestPriceHeroOperation(ServerManager server)
            :base(server)
        {
        }

        public override void Request()
        {
            Logger.Debug("GetLatestPriceHeroOperation::Request");
            var req = new GetLatestPriceHeroRequest();
            Manager.PhotonClient.OnResponseCallback += GetLatestPriceHeroResult;
            Manager.PhotonClient.QueueRequest<GetLatestPriceHeroRequest, GetLatestPriceHeroResponse>(
                Photon.Enum.ClientRequestCode.GetLatestPriceHero, req, Manager.Token);

        }

        private void GetLatestPriceHeroResult(ServerResult result, object param)
        {
            var photonResponse = param as PhotonResponse;
            if (photonResponse.ResponseCode == Photon.Enum.ClientResponseCode.GetLatestPriceHero)
            {
                Manager.PhotonClient.OnResponseCallback -= GetLatestPriceHeroResult;
                // The price list is unwrapped only when a payload is present.
                var payload = photonResponse.Payload as GetLatestPriceHeroResponse;
                // For example, a failed reply that carries no payload reports the failure with a
                // null list instead of throwing.
                Response(result, payload != null ? payload.LatestHeroPriceInfos : null);
            }
        }
    }
}
