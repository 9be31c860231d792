/*
 * Asks the server over Photon whether global chat is available and reports the reply. Request
 * attaches the result handler to the shared response callback and queues an empty request with the
 * session token. The handler finishes on the first GlobalChatGetStatus reply.
 */
using PrileTia.Nornelia.Net.Photon.Dto;
using PrileTia.Nornelia.Net.Result;

namespace PrileTia.Nornelia.Net.Operation
{
    public class GetGlobalChatStatusOperation : BaseOperation
    {
        public GetGlobalChatStatusOperation(ServerManager server)
            :base(server)
        {
        }

        public override void Request()
        {
            var req = new CanChatGlobalRequest();
            Manager.PhotonClient.OnResponseCallback += GetGlobalChatStatusResult;
            Manager.PhotonClient.QueueRequest<CanChatGlobalRequest, CanChatGlobalResponse>(
                Photon.Enum.ClientRequestCode.GlobalChatGetStatus, req, Manager.Token);

        }

        private void GetGlobalChatStatusResult(ServerResult result, object param)
        {
            // Responses with any other code are left for their own operations.
            var photonResponse = param as PhotonResponse;
            if (photonResponse.ResponseCode == Photon.Enum.ClientResponseCode.GlobalChatGetStatus)
            {
                Manager.PhotonClient.OnResponseCallback -= GetGlobalChatStatusResult;
                // The payload is passed on unwrapped for success and failure alike. The handler
                // detaches first, so a second matching reply is not reported.
                Response(result, photonResponse.Payload);
            }
        }
    }
}
