/*
 * Searches the Photon server for clans by ClanName and returns the matches through Response.
 * Request puts the name into a SearchClanRequest, attaches SearchClanResult to the shared response
 * event and queues the request with the session token. The handler ignores replies with other
 * codes. On SearchClan it detaches itself and passes the result and the raw payload on.
 */
using PrileTia.Nornelia.Net.Photon.Enum;
using PrileTia.Nornelia.Net.Photon.Dto;
using PrileTia.Nornelia.Net.Web;
using PrileTia.Nornelia.Net.Web.Dto;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Net.Result;
using PrileTia.Nornelia.Domain.Enum;


namespace PrileTia.Nornelia.Net.Operation
{
    public class SearchClanOperation : BaseOperation
    {
        public SearchClanOperation(ServerManager server)
            : base(server)
        { }

        public string ClanName { get; set; }

        public override void Request()
        {
            Logger.Debug("SearchClanOperation::Request ");

            SearchClanRequest r = new SearchClanRequest();
            r.ClanName = this.ClanName;

            Manager.PhotonClient.OnResponseCallback += SearchClanResult;
            Manager.PhotonClient.QueueRequest<SearchClanRequest, SearchClanResponse>((byte)ClientRequestCode.SearchClan, r, Manager.Token);
        }

        private void SearchClanResult(ServerResult result, object param)
        {
            PhotonResponse response = (param as PhotonResponse);
            if  (response.ResponseCode == ClientResponseCode.SearchClan)
            {
                Manager.PhotonClient.OnResponseCallback -= SearchClanResult;
                Response(result, response.Payload);
            }
        }


    }
}
