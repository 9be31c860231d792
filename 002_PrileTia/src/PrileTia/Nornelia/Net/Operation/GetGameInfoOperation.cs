/*
 * Loads game info without naming a user, sending -1 as the user id, and reports the raw reply
 * payload.
 */
using PrileTia.Nornelia.Net.Photon.Dto;
using PrileTia.Nornelia.Net.Result;

namespace PrileTia.Nornelia.Net.Operation
{
    public class GetGameInfoOperation : BaseOperation
    {
        public GetGameInfoOperation(ServerManager parent)
            : base(parent)
        {
            
        }

        public override void Request()
        {
            Logger.Debug("GetGameInfoOperation::Request");
            Manager.PhotonClient.OnResponseCallback += this.GetGameInfoResponseResult;
            // Unlike the by-id variant, this one sends the fixed id -1 and later passes the reply
            // payload on without unwrapping GameInfo.
            Manager.PhotonClient.QueueRequest<GameInfoRequest, GameInfoResponse>(
                Photon.Enum.ClientRequestCode.GameInfo,
                new GameInfoRequest()
                    {
                        UId = -1
                        },
                Manager.Token
                );
        }

        private void GetGameInfoResponseResult(ServerResult result, object param)
        {
            var photonResponse = param as PhotonResponse;
            if (photonResponse.ResponseCode == Photon.Enum.ClientResponseCode.GameInfo)
            {
                Manager.PhotonClient.OnResponseCallback -= this.GetGameInfoResponseResult;
                // Success and failure both hand on the payload as it arrived, so callers must
                // check the result before treating it as a GameInfoResponse.
                Response(result, photonResponse.Payload);
            }
        }


    }
}
