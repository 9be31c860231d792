/*
 * Exchanges clan member points for a currency on the Photon server. Request sends Amount together
 * with CurrencyType, converted to the exchange enum. It attaches ExchangeClanMemberPointsResult to
 * the shared response event and then queues the request with the session token. The handler waits
 * for the ExchangeClanMemberPoints code, detaches itself and reports the typed response.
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
    public class ExchangeClanMemberPointsOperation : BaseOperation
    {
        public ExchangeClanMemberPointsOperation(ServerManager parent) : base(parent) { }
        public CurrencyType CurrencyType { get; set; }
        public int Amount { get; set; }

        public override void Request()
        {
            Logger.Debug("ExchangeClanMemberPointsOperantion::Request");
            ExchangeClanMemberPointsRequest r = new ExchangeClanMemberPointsRequest();
            r.Amount = this.Amount;
            // The cast keeps the numeric value of CurrencyType. Each currency value therefore has
            // to have the same number in ClanMemberPointExchangeType for the server to read the
            // intended exchange.
            r.CurrencyType = (ClanMemberPointExchangeType)this.CurrencyType;

            Manager.PhotonClient.OnResponseCallback += ExchangeClanMemberPointsResult;
            Manager.PhotonClient.QueueRequest<ExchangeClanMemberPointsRequest, ExchangeClanMemberPointsResponse>((byte)ClientRequestCode.ExchangeClanMemberPoints, r, this.Manager.Token);
        }

        private void ExchangeClanMemberPointsResult(ServerResult result, object param)
        {
            PhotonResponse response = (param as PhotonResponse);
            if(response.ResponseCode == ClientResponseCode.ExchangeClanMemberPoints)
            {
                Manager.PhotonClient.OnResponseCallback -= ExchangeClanMemberPointsResult;
                // Payload is narrowed with as, so a payload of any other type reaches Response as
                // null.
                ExchangeClanMemberPointsResponse r = response.Payload as ExchangeClanMemberPointsResponse;
                Response(result, r);
            }
        }
    }
}
