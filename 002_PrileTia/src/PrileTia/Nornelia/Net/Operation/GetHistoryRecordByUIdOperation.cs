/*
 * Loads the history record of a given user over Photon; it is the by-id counterpart of the request
 * that sends -1. Request attaches a response handler and queues a HistoryRecord request for UId.
 * The handler waits for a HistoryRecord reply, detaches, and reports the unwrapped HistoryRecord
 * on success or the full response otherwise.
 */
using PrileTia.Nornelia.Net.Photon.Dto;
using PrileTia.Nornelia.Net.Result;

namespace PrileTia.Nornelia.Net.Operation
{
    public class GetHistoryRecordByUIdOperation : BaseOperation
    {
        public GetHistoryRecordByUIdOperation(ServerManager parent)
            : base(parent)
        {
            
        }

        /// <summary>
        /// Copied into the request when Request runs, so it must be set before that call.
        /// </summary>
        public long UId { get; set; }

        public override void Request()
        {
            Logger.Debug("GetHistoryRecordByUIdOperation::Request");
            Manager.PhotonClient.OnResponseCallback += this.GetHistoryRecordResponseResult;
            Manager.PhotonClient.QueueRequest<HistoryRecordRequest, HistoryRecordResponse>(
                Photon.Enum.ClientRequestCode.HistoryRecord,
                new HistoryRecordRequest()
                    {
                        UId = UId
                                   },
                Manager.Token
                );
        }

        private void GetHistoryRecordResponseResult(ServerResult result, object param)
        {
            Logger.Debug("GetHistoryRecordByUIdOperation::GetHistoryRecordByUIdResponseResult " + result);

            var photonResponse = param as PhotonResponse;
            if (photonResponse.ResponseCode == Photon.Enum.ClientResponseCode.HistoryRecord)
            {
                Manager.PhotonClient.OnResponseCallback -= this.GetHistoryRecordResponseResult;
                // The cast comes before the result check, but HistoryRecord is read only on
                // success, so a failed reply's payload is never dereferenced.
                var response = photonResponse.Payload as HistoryRecordResponse;
                if (result == ServerResult.SUCCESS)
                {
                    Response(result, response.HistoryRecord);
                }
                else
                {
                    Response(result, param);
                }
            }
        }


    }
}
