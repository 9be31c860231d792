/*
 * Sends an amount toward the donation identified by DonationId over Photon. The handler waits on
 * the shared response event for the send-donation code, detaches, and reports back.
 */
using PrileTia.Nornelia.Net.Photon.Dto;
using PrileTia.Nornelia.Net.Photon.Enum;
using PrileTia.Nornelia.Net.Result;


namespace PrileTia.Nornelia.Net.Operation
{
    public class SendDonationOperation : BaseOperation
    {

        public SendDonationOperation(ServerManager parent)
            : base(parent)
        {

        }
        /// <summary>
        /// Both values are copied into the request unchanged; Amount gets no range check here.
        /// </summary>
        public long DonationId { get; set; }
        public int Amount { get; set; }

        public override void Request()
        {
            Logger.Debug("SendDonationOperation::Request");
            Manager.PhotonClient.OnResponseCallback += SendDonationResult;
            Manager.PhotonClient.QueueRequest < SendDonationRequest, SendDonationResponse>(ClientOpCode.SendDonation, new SendDonationRequest
                    {
                        DonationId = DonationId,
                        Amount = Amount
                    }, Manager.Token);
        }

        private void SendDonationResult(ServerResult result, object param)
        {
            PhotonResponse res = param as PhotonResponse;
            if (res.ResponseCode == ClientResponseCode.SendDonation)
            {
                Manager.PhotonClient.OnResponseCallback -= SendDonationResult;
                // The data passed on depends on the outcome: on success the caller gets only the
                // payload, on failure the whole PhotonResponse, so the object's type differs by
                // result.
                if (result == ServerResult.Success)
                {
                    Response(result, res.Payload);
                }
                else
                {
                    Response(result, param);
                }
            }
        }

    }
}
