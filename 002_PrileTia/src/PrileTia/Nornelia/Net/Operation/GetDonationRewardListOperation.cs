/*
 * Requests the donation reward list over Photon and reports the reply. Request attaches a handler
 * to the client's shared response callback before queuing. The handler ignores replies with other
 * codes and detaches itself on the first DonationRewardList reply.
 */
using PrileTia.Nornelia.Net.Result;
using PrileTia.Nornelia.Net.Photon.Dto;

namespace PrileTia.Nornelia.Net.Operation
{
    public class GetDonationRewardListOperation : BaseOperation
    {
        public GetDonationRewardListOperation(ServerManager parent)
            : base(parent)
        {

        }

        public override void Request()
        {
            Logger.Debug("GetDonationRewardListOperation::Request");
            // The request carries no fields; the session token passed to QueueRequest goes along
            // with it.
            var req = new GetDonationRewardListRequest();
            Manager.PhotonClient.OnResponseCallback += GetDonationRewardListResult;
            Manager.PhotonClient.QueueRequest<GetDonationRewardListRequest, GetDonationRewardListResponse>
                (
                    Photon.Enum.ClientRequestCode.DonationRewardList
                    , req,
                    Manager.Token
                );
        }

        private void GetDonationRewardListResult(ServerResult result, object param)
        {
            var pResponse = param as PhotonResponse;
            if (pResponse.ResponseCode == Photon.Enum.ClientResponseCode.DonationRewardList)
            {
                Manager.PhotonClient.OnResponseCallback -= GetDonationRewardListResult;
                if (result == ServerResult.SUCCESS)
                {
                    // Success hands on only the payload. Any other result passes the whole
                    // PhotonResponse instead.
                    Response(result, pResponse.Payload);
                }
                else
                {
                    Response(result, param);
                }
            }
        }
    }
}
