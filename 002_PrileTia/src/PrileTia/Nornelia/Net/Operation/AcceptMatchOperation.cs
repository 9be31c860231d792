/*
 * Sends an accept-match request for MatchId through the Photon client, using the manager's token,
 * and listens on the shared response callback. The handler ignores other response codes and
 * unsubscribes once its own arrives. It forwards only non-success results through Response.
 */
using PrileTia.Nornelia.Net.Photon.Dto;
using PrileTia.Nornelia.Net.Photon.Enum;

namespace PrileTia.Nornelia.Net.Operation
{
	public class AcceptMatchOperation : BaseOperation
	{
		public long MatchId {get; set;}

		public AcceptMatchOperation(ServerManager parent) : base(parent)
		{
		}

		public override void Request()
		{
			Logger.Debug("AcceptMatchOperation::Request");

			AcceptMatchRequest request = new AcceptMatchRequest();
			request.MatchId = MatchId;

			// Subscribed before the request is queued; the handler then sees every Photon response
			// until its own code arrives.
			Manager.PhotonClient.OnResponseCallback += AcceptMatchResult;
			Manager.PhotonClient.QueueRequest<AcceptMatchRequest, AcceptMatchResponse>((byte)ClientRequest.CR_ACCEPTMATCH, request, Manager.Token);
		}

		private void AcceptMatchResult(PrileTia.Nornelia.Net.Result.ServerResult result, object param)
		{
			PhotonResponse response = param as PhotonResponse;

			if (response.ResponseCode == ClientResponseCode.CR_ACCEPTMATCH)
			{
				Manager.PhotonClient.OnResponseCallback -= AcceptMatchResult;

				if (result != Net.Result.ServerResult.SUCCESS)
				{
					this.Response(result, param);
				}
			}
		}
	}
}
