/*
 * Asks the Photon server to claim the gift at one position and forwards the server's answer.
 * Request subscribes a handler to the client's shared response event and then queues the request
 * with the session token. The handler ignores responses with other codes. On the gift response it
 * unsubscribes and passes the result and payload to Response.
 */
using PrileTia.Nornelia;
using PrileTia.Nornelia.Net.Result;
using PrileTia.Nornelia.Net.Operation;
using PrileTia.Nornelia.Net.Photon.Dto;
using PrileTia.Nornelia.Net.Photon.Enum;

namespace PrileTia.Nornelia.Net.Operation
{
    public class RecieveGiftOperation : BaseOperation
    {
        public int GiftPos { get; set; }

        public RecieveGiftOperation(ServerManager server) : base(server){}

        public override void Request()
        { 
            Logger.Debug("RecieveGiftOperation::Request");
            RecieveGiftRequest request = new RecieveGiftRequest();
            request.giftPos = GiftPos;
            // The handler is subscribed before the request is queued, so the response cannot
            // arrive before anything is listening.
            Manager.PhotonClient.OnResponseCallback += new ServerCallback(RecieveGiftResponseResult);
            Manager.PhotonClient.QueueRequest<RecieveGiftRequest,
                                              RecieveGiftResponse>(
                                              (byte)ClientRequestCode.RECIEVE_GIFT,
                                              request,
                                              Manager.Token);
        }
        
        void RecieveGiftResponseResult(ServerResult result, object param)
        {
            PhotonResponse objResponse = param as PhotonResponse;
            if(objResponse.ResponseCode == ClientResponseCode.RECIEVE_GIFT)
            {
                // Removing a newly created delegate still works, because delegate equality
                // compares the target and the method, so it matches the delegate added in Request.
                Manager.PhotonClient.OnResponseCallback -= new ServerCallback(RecieveGiftResponseResult);
                Response(result, objResponse.Payload);
            }  
        }
    }
}
