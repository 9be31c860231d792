/*
 * Sends a team settings update for TeamID, with its flags, logo and mode, over the Photon client
 * using the manager's token. The operation completes with the server's result and payload. The
 * handler is attached to the shared OnResponseCallback before queuing, and the same UpdateTeam
 * code both labels the request and selects the matching response.
 */
using System;
using PrileTia.Nornelia.Net.Photon.Dto;
using PrileTia.Nornelia.Net.Result;
using PrileTia.Nornelia.Net.Photon.Enum;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Enum;

namespace PrileTia.Nornelia.Net.Operation
{
    public class UpdateTeamSettingOperation : BaseOperation
    {
        public UpdateTeamSettingOperation(ServerManager server) : base(server) { }

        public int TeamID { get; set; }
        public TeamSettingFlags Flags { get; set; }
        public TeamLogo Logo { get; set; }
        public TeamMode Mode { get; set; }

        public override void Request()
        {
            Logger.Debug("UpdateTeamSettingOperation::Request ");
            var request = new UpdateTeamSettingRequest();
            request.TeamID = TeamID;
            request.Flags = Flags;
            request.Logo = Logo;
            request.Mode = Mode;
            // The handler must be attached before queuing so a fast reply is still delivered to
            // it.
            Manager.PhotonClient.OnResponseCallback += new ServerCallback(UpdateTeamSettingResult);
            Manager.PhotonClient.QueueRequest<UpdateTeamSettingRequest, UpdateTeamSettingResponse>(
                (byte)ClientResponseCode.UpdateTeam, request, Manager.Token);
        }

        private void UpdateTeamSettingResult(ServerResult result, object param)
        {
            var response = param as PhotonResponse;
            // Responses to other operations go through the same callback and are skipped here, so
            // the handler stays attached until the UpdateTeam reply arrives.
            if (response.ResponseCode == ClientResponseCode.UpdateTeam)
            {
                Manager.PhotonClient.OnResponseCallback -= UpdateTeamSettingResult;
                Response(result, response.Payload);
            }
        }
    }
}
