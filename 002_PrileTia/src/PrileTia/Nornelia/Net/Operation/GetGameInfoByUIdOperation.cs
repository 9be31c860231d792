/*
 * Loads the game info of a given user over Photon. Request attaches a handler to the shared
 * response callback and queues a GameInfo request for UId. The handler acts only on a GameInfo
 * reply: it detaches, then reports the unwrapped game info on success or the full response on
 * failure.
 */
using PrileTia.Nornelia.Net.Photon.Dto;
using PrileTia.Nornelia.Net.Result;

namespace PrileTia.Nornelia.Net.Operation
{
    public class GetGameInfoByUIdOperation : BaseOperation
    {
        public GetGameInfoByUIdOperation(ServerManager parent)
            : base(parent)
        {
            
        }

        /// <summary>
        /// User whose game info is fetched; GetGameInfoOperation sends -1 in this place instead.
        /// </summary>
        public long UId { get; set; }

        public override void Request()
        {
            Logger.Debug("GetGameInfoByUIdOperation::Request");
            Manager.PhotonClient.OnResponseCallback += this.GetGameInfoResponseResult;
            Manager.PhotonClient.QueueRequest<GameInfoRequest, GameInfoResponse>(
                Photon.Enum.ClientRequestCode.GameInfo,
                new GameInfoRequest()
                    {
                        UId = UId
                                   },
                Manager.Token
                );
        }

        private void GetGameInfoResponseResult(ServerResult result, object param)
        {
            Logger.Debug("GetGameInfoByUIdOperation::GetGameInfoByUIdResponseResult " + result);

            var photonResponse = param as PhotonResponse;
            if (photonResponse.ResponseCode == Photon.Enum.ClientResponseCode.GameInfo)
            {
                Manager.PhotonClient.OnResponseCallback -= this.GetGameInfoResponseResult;
                // The cast runs before the result check, but the payload's GameInfo is read only
                // on success. A failed reply's payload is never dereferenced.
                var response = photonResponse.Payload as GameInfoResponse;
                if (result == ServerResult.SUCCESS)
                {
                    Response(result, response.GameInfo);
                }
                else
                {
                    Response(result, param);
                }
            }
        }


    }
}
