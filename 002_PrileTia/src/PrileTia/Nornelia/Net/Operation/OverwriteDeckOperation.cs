/*
 * Sends a named deck to the Photon server to overwrite the stored deck, then reports the server's
 * payload. The handler is attached to the shared Photon response event before the request is
 * queued. It ignores responses with other codes and detaches only when the OverwriteHeroesDeck
 * response arrives.
 */
using UnityEngine;
using PrileTia.Nornelia.Net.Result;
using PrileTia.Nornelia.Net.Photon.Dto;
using PrileTia.Nornelia.Net.Photon.Enum;
using PrileTia.Nornelia.Util;
using PrileTia.Nornelia.Domain;

namespace PrileTia.Nornelia.Net.Operation{
	public class OverwriteDeckOperation : BaseOperation {
		public OverwriteDeckOperation(ServerManager server) : base(server)
		{
			
		}
		public string DeckName {get;set;}
		public Deck Deck {get;set;}
		
		public override void Request ()
		{
			Logger.Debug("OverwriteDeckOperation::Request");
			OverwriteHeroesDeckRequest request = new OverwriteHeroesDeckRequest { DeckName = DeckName, Deck = this.Deck };
			Manager.PhotonClient.OnResponseCallback += OverwriteHeroesDeckResult;
			Manager.PhotonClient.QueueRequest<OverwriteHeroesDeckRequest, OverwriteHeroesDeckResponse>(RequestNumber.OverwriteHeroesDeck, request, Manager.Token);
		}
		
		private void OverwriteHeroesDeckResult(ServerResult result, object param)
		{
			PhotonResponse response = param as PhotonResponse;
			// The response event is shared by every Photon request, so other responses are skipped
			// and the handler stays attached until its own code arrives.
			if(response.ResponseCode == ClientResponseCode.OverwriteHeroesDeck)
			{
				Manager.PhotonClient.OnResponseCallback -= OverwriteHeroesDeckResult;
				Response(result, response.Payload);
			}
		}
	}
}
