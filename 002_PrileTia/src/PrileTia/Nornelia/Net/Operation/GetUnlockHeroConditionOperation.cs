/*
 * Asks the Photon server for the unlock condition of the hero with HeroId. Request attaches the
 * handler to the shared response event before queueing, and the handler skips replies with other
 * codes. On the GetUnlockHeroCondition reply it detaches and passes the whole PhotonResponse, not
 * just its payload, to Response, whatever the result.
 */
using PrileTia.Nornelia.Net.Operation;
using PrileTia.Nornelia.Net.Result;
using PrileTia.Nornelia.Net.Photon.Dto;
using PrileTia.Nornelia.Net.Photon.Enum;


namespace PrileTia.Nornelia.Net.Operation
{
		public class GetUnlockHeroConditionOperation : BaseOperation
		{
				public GetUnlockHeroConditionOperation (ServerManager server) : base (server) {}
				public int HeroId { get; set; }
				
				public override void Request ()
				{
						Logger.Debug ("GetUnlockHeroConditionOperation::Request");
						Manager.PhotonClient.OnResponseCallback += this.GetUnlockHeroConditionResponseResult;
						Manager.PhotonClient.QueueRequest<UnlockHeroConditionRequest, UnlockHeroConditionResponse> (
				(byte)ClientRequestCodes.GetUnlockHeroCondition,
				new UnlockHeroConditionRequest () { HeroId = HeroId },
				Manager.Token);
				}//End of request method
		
				private void GetUnlockHeroConditionResponseResult (ServerResult result, object param)
				{
						PhotonResponse response = param as PhotonResponse;	
						if (response.ResponseCode == ClientResponseCode.GetUnlockHeroCondition) {
								Manager.PhotonClient.OnResponseCallback -= this.GetUnlockHeroConditionResponseResult;
								Response (result, param);
						}
				}
		}
}//End of namespace
