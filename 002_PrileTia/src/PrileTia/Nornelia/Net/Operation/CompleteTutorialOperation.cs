/*
 * Tells the Photon server which tutorial level was completed. Request wraps TutorialLevel as
 * CompletedTutorial in a new request, attaches CompleteTutorialResult to the shared response
 * event, and queues the request with the session token. The handler skips replies with other
 * codes. On the CompleteTutorial code it detaches itself and forwards the result and the payload.
 */
using PrileTia.Nornelia.Net.Photon.Enum;
using PrileTia.Nornelia.Net.Photon.Dto;
using PrileTia.Nornelia.Net.Result;

namespace PrileTia.Nornelia.Net.Operation
{
    public class CompleteTutorialOperation : BaseOperation
    {
        public CompleteTutorialOperation(ServerManager server)
            : base(server)
        { }

        public int TutorialLevel { get; set; }

        public override void Request()
        {
            Logger.Debug("CompleteTutorialOperation::Request");

            Manager.PhotonClient.OnResponseCallback += CompleteTutorialResult;
            Manager.PhotonClient.QueueRequest<CompleteTutorialRequest, CompleteTutorialResponse>((byte)ClientRequestCode.CompleteTutorial, new CompleteTutorialRequest() { CompletedTutorial = this.TutorialLevel }, Manager.Token);
        }

        private void CompleteTutorialResult(ServerResult result, object param)
        {
            PhotonResponse response = (param as PhotonResponse);
            if  (response.ResponseCode == ClientResponseCode.CompleteTutorial)
            {
                Manager.PhotonClient.OnResponseCallback -= CompleteTutorialResult;
                Response(result, response.Payload);
            }
        }
    }
}
