/*
 * Removes a named hero deck over Photon: Request attaches a handler to the shared response event,
 * then queues the request with the session token.
 */
namespace PrileTia.Nornelia.Net.Operation
{
    public class RemoveDeckOperation : BaseOperation
    {
        public RemoveDeckOperation(ServerManager server)
            : base(server)
        {
        }

        /** Request */

        public string DeckName { get; set; }

        public override void Request()
        {
            var request = new Photon.Dto.RemoveHeroesDeckRequest();
            request.DeckName = DeckName;
            Manager.PhotonClient.OnResponseCallback += RemoveHeroesDeckResult;
            Manager.PhotonClient.QueueRequest<Photon.Dto.RemoveHeroesDeckRequest, Photon.Dto.RemoveHeroesDeckResponse>(Photon.Enum.ClientOpCode.RemoveDeck, request, Manager.Token);
        }

        private void RemoveHeroesDeckResult(Result.ServerResult result, object param)
        {
            var res = param as Photon.Dto.PhotonResponse;
            // Every reply on the shared event reaches this handler. Only the remove-deck code
            // detaches it and forwards the payload; other replies leave it attached.
            if (res.ResponseCode == Photon.Enum.ClientResponseCode.RemoveDeck)
            {
                Manager.PhotonClient.OnResponseCallback -= RemoveHeroesDeckResult;
                Response(result, res.Payload);
            }
        }
    }
}
