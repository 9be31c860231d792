/*
 * Reports a finished PVE stage to the game server over Photon, sending the faction, stage id and
 * star rating from the properties, which must be set before Request is called. The reply is
 * matched by its response code on the shared callback event, and then the handler detaches and
 * forwards the payload.
 */
using PrileTia.Nornelia.Net.Photon.Dto;
using PrileTia.Nornelia.Net.Photon.Enum;
using PrileTia.Nornelia.Net.Result;
using PrileTia.Nornelia.UserType;
using UnityEngine;


namespace PrileTia.Nornelia.Net.Operation
{
    public class SaveCompletedPVELevelOperation : BaseOperation
    {

        public SaveCompletedPVELevelOperation(ServerManager server)
            : base(server)
        {
        }

        /** Request */
        public Faction Faction { get; set; }
        public int StageId { get; set; }
		public int StarRating { get; set; }

        public override void Request()
        {
            Logger.Debug("SaveCompletedPVELevelOperation::Request");

            // The handler is attached before the request is queued, so it is already listening
            // whenever the reply is dispatched.
            Manager.PhotonClient.OnResponseCallback += SaveCompletedPVELevelResult;
            Manager.PhotonClient.QueueRequest < SaveCompletedPVELevelRequest, SaveCompletedPVELevelResponse>(ClientOpCode.SaveCompletedPVELevel, new SaveCompletedPVELevelRequest
				{
					Faction = Faction,
					StageId = StageId,
					StarRating = StarRating
				}, Manager.Token);
        }

        private void SaveCompletedPVELevelResult(ServerResult result, object param)
        {
            PhotonResponse res = param as PhotonResponse;
            if (res.ResponseCode == ClientResponseCode.SaveCompletedPVELevel)
            {
                Manager.PhotonClient.OnResponseCallback -= SaveCompletedPVELevelResult;
                Response(result, res.Payload);
            }
        }
    }
}
