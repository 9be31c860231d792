/*
 * Requests the recommended clan list from the Photon server. The request carries nothing except
 * the session token. Request attaches GetRecommendedClanListResult to the shared response event
 * before queueing the request. The handler ignores other codes. On the matching code it detaches
 * itself and forwards the result and the raw payload.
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
    /// <summary>
    /// The class has no access modifier, so it is internal to its assembly, unlike the public
    /// operations around it.
    /// </summary>
    class GetRecommendedCLanListOperation : BaseOperation
    {
        public GetRecommendedCLanListOperation(ServerManager parent) : base(parent) { }


        public override void Request()
        {
            Logger.Debug("GetRecommendedClanList::Request");
            GetRecommendedClanListRequest r = new GetRecommendedClanListRequest();

            Manager.PhotonClient.OnResponseCallback += GetRecommendedClanListResult;
            Manager.PhotonClient.QueueRequest<GetRecommendedClanListRequest, GetRecommendedClanListResponse>((byte)ClientRequestCode.GetRecommendedClanList, r, this.Manager.Token);
        }

        private void GetRecommendedClanListResult(ServerResult result, object param)
        {
            PhotonResponse response = (param as PhotonResponse);
            if (response.ResponseCode == ClientResponseCode.GetRecommendedClanList)
            {
                Manager.PhotonClient.OnResponseCallback -= GetRecommendedClanListResult;
                Response(result, response.Payload);
            }
        }

    }
}
