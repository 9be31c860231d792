/*
 * Fetches the summary of one donation by id over Photon. Request copies the id into the request,
 * attaches a result handler to the client's shared response callback and queues the request with
 * the session token. The handler waits for a DonationSummary reply, detaches, and reports it.
 */
using PrileTia.Nornelia.Net.Result;
using PrileTia.Nornelia.Net.Photon.Dto;

namespace PrileTia.Nornelia.Net.Operation
{
    public class GetDonationSummaryOperation : BaseOperation
    {
        public GetDonationSummaryOperation(ServerManager parent)
            : base(parent)
        {

        }

        /// <summary>
        /// Copied into the request when Request runs, so it must be set before that call.
        /// </summary>
        public long DonationId { get; set; }

        public override void Request()
        {
            Logger.Debug("GetDonationSummaryOperation::Request");
            var req = new GetDonationSummaryRequest();
            req.DonationId = DonationId;
            Manager.PhotonClient.OnResponseCallback += GetDonationSummaryResult;
            Manager.PhotonClient.QueueRequest<GetDonationSummaryRequest, GetDonationSummaryResponse>
                (
                    Photon.Enum.ClientRequestCode.DonationSummary
                    , req,
                    Manager.Token
                );
        }

        private void GetDonationSummaryResult(ServerResult result, object param)
        {
            var pResponse = param as PhotonResponse;
            if (pResponse.ResponseCode == Photon.Enum.ClientResponseCode.DonationSummary)
            {
                Manager.PhotonClient.OnResponseCallback -= GetDonationSummaryResult;
                // On success the caller receives the reply payload; on failure it receives the
                // full PhotonResponse.
                if (result == ServerResult.SUCCESS)
                {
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
