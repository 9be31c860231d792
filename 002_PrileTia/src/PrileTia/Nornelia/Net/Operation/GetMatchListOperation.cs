/*
 * Asks the Photon server for the match list of one room type and passes the reply payload to
 * Response. Request subscribes GetMatchListResult to the shared OnResponseCallback before queueing
 * the request, so the handler sees every Photon response. It ignores replies with other codes and
 * unsubscribes only once a GetMatchList reply arrives.
 */
using PrileTia.Nornelia.Net.Operation;
using PrileTia.Nornelia.Net.Result;
using PrileTia.Nornelia.Net.Photon.Dto;
using PrileTia.Nornelia.Net.Photon.Enum;

namespace PrileTia.Nornelia.Net.Operation
{
		public class GetMatchListOperation : BaseOperation
		{
				public GetMatchListOperation (ServerManager parent) : base (parent)
				{
				}
		
				public int RoomTypeId { get; set; }
		
				public override void Request ()
				{
						Logger.Debug ("GetMatchListOperation::Request");
						Manager.PhotonClient.OnResponseCallback += this.GetMatchListResult;
						Manager.PhotonClient.QueueRequest<GetMatchListRequest, GetMatchListResponse> (
				(byte)ClientRequestCodes.GetMatchList,
				new GetMatchListRequest () { RoomTypeId = RoomTypeId },
				Manager.Token);
				}
				
				private void GetMatchListResult (ServerResult result, object param)
				{
						PhotonResponse response = param as PhotonResponse;					
						if (response.ResponseCode == ClientResponseCode.GetMatchList) {
								Manager.PhotonClient.OnResponseCallback -= this.GetMatchListResult;
								Response (result, response.Payload);
						}
				}
		}
}
