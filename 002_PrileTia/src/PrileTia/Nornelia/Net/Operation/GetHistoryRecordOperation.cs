/*
 * Requests the history record without naming a user, sending -1 as the id, and passes the reply
 * payload on unchanged.
 */
using PrileTia.Nornelia.Net.Photon.Dto;
using PrileTia.Nornelia.Net.Result;

namespace PrileTia.Nornelia.Net.Operation
{
    public class GetHistoryRecordOperation : BaseOperation
    {
        public GetHistoryRecordOperation(ServerManager parent)
            : base(parent)
        {
            
        }

        public override void Request()
        {
            Logger.Debug("GetHistoryRecordOperation::Request");
            // Attached before queuing; a reply with another code leaves it in place.
            Manager.PhotonClient.OnResponseCallback += this.GetHistoryRecordResponseResult;
            Manager.PhotonClient.QueueRequest<HistoryRecordRequest, HistoryRecordResponse>(
                Photon.Enum.ClientRequestCode.HistoryRecord,
                new HistoryRecordRequest()
                    {
                        UId = -1
                        },
                Manager.Token
                );
        }

        private void GetHistoryRecordResponseResult(ServerResult result, object param)
        {
            var photonResponse = param as PhotonResponse;
            if (photonResponse.ResponseCode == Photon.Enum.ClientResponseCode.HistoryRecord)
            {
                Manager.PhotonClient.OnResponseCallback -= this.GetHistoryRecordResponseResult;
                // Unlike the by-id variant, the payload is not unwrapped and is reported the same
                // way for every result.
                Response(result, photonResponse.Payload);
            }
        }


    }
}
