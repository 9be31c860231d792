/*
 * Requests the list of PvP rooms over Photon, sending an empty request with the manager's token.
 * The handler is attached to the shared response event before queueing and skips replies with
 * other codes. On the GetPVPRooms reply it detaches and reports the RoomList, or null when the
 * payload is not a GetPVPRoomsResponse.
 */
using PrileTia.Nornelia.Net.Photon.Dto;
using PrileTia.Nornelia.Net.Photon.Enum;

namespace PrileTia.Nornelia.Net.Operation
{
		public class GetPVPRoomsOperation : BaseOperation
		{
				public GetPVPRoomsOperation (ServerManager server) : base (server)
				{
				}
		
				public override void Request ()
				{
						Logger.Debug ("GetPVPRoomsOperation::Request");
						Manager.PhotonClient.OnResponseCallback += this.GetPVPRoomsResponseResult;
						Manager.PhotonClient.QueueRequest<GetPVPRoomsRequest, GetPVPRoomsResponse> (
				(byte)ClientRequestCodes.GetPVPRooms,
				new GetPVPRoomsRequest () { },
				Manager.Token);
				}//End of request method
		
				private void GetPVPRoomsResponseResult (Net.Result.ServerResult result, object param)
				{
						PhotonResponse response = param as PhotonResponse;
						if (response.ResponseCode == ClientResponseCode.GetPVPRooms) {
								Manager.PhotonClient.OnResponseCallback -= this.GetPVPRoomsResponseResult;
								var payload = response.Payload as GetPVPRoomsResponse;
								Response (result, payload != null ? payload.RoomList : null);
						}
				}
		}
}
