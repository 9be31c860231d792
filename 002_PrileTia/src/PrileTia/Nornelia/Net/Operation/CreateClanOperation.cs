/*
 * Creates a clan on the Photon server from the name, faction, logo, mode, message and currency
 * type the caller sets. Request copies these properties into a CreateClanRequest and attaches
 * CreateClanResult to the shared response event before queueing the request with the manager's
 * token. The handler watches every response and acts only on the CreateClan code. It then detaches
 * itself and passes the result and the raw payload to Response.
 */
using PrileTia.Nornelia.Net.Photon.Enum;
using PrileTia.Nornelia.Net.Photon.Dto;
using PrileTia.Nornelia.Net.Web;
using PrileTia.Nornelia.Net.Web.Dto;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Net.Result;


namespace PrileTia.Nornelia.Net.Operation
{
    public class CreateClanOperation : BaseOperation
    {
        public CreateClanOperation(ServerManager parent)
            : base(parent) { }

        public string ClanName { get; set; }
        public UserType.Faction ClanFaction { get; set; }
        public ClanLogo Logo { get; set; }
        public ClanMode Mode { get; set; }
        public string ClanMessage { get; set; }
        public CurrencyType CurrencyType { get; set; }

        public override void Request()
        {
            Logger.Debug("CreateClanOperation::Request");
            CreateClanRequest r = new CreateClanRequest();
            r.Name = this.ClanName;
            r.Faction = this.ClanFaction;
            r.Logo = this.Logo;
            r.Mode = this.Mode;
            r.Message = this.ClanMessage;
            // CurrencyType is sent as chosen; the server decides what the creation costs in it.
            r.CurrencyType = this.CurrencyType;

            // Attaching before queueing keeps the handler listening for the reply whenever it
            // arrives.
            Manager.PhotonClient.OnResponseCallback += CreateClanResult;
            Manager.PhotonClient.QueueRequest<CreateClanRequest, CreateClanResponse>((byte)ClientRequestCode.CreateClan, r, this.Manager.Token);

        }

        private void CreateClanResult(ServerResult result, object param)
        {
            PhotonResponse response = (param as PhotonResponse);
            if (response.ResponseCode == ClientResponseCode.CreateClan)
            {
                Manager.PhotonClient.OnResponseCallback -= CreateClanResult;
                Response(result, response.Payload);
            }
        }

    }
}
