/*
 * Fetches the full account info of the current user through the manager's web client. Request
 * sends UId -1 with the manager's token and routes the reply to GetAccountInfoResult, or to
 * ErrorCallback on failure. The handler passes the whole GetAccountInfoResponse to Response only
 * when the result is Success and Manager.OnUserInfoUpdatedCallback is set; otherwise it passes
 * null along with the server's result.
 */
using System;

using PrileTia.Nornelia.Net.Operation;
using PrileTia.Nornelia.Net.Result;
using PrileTia.Nornelia.Net.Web;
using PrileTia.Nornelia.Net.Web.Dto;

using PrileTia.Nornelia.Net.Photon.Enum;
using PrileTia.Nornelia.UserType;

using ExitGames.Client.Photon;

namespace PrileTia.Nornelia.Net.Operation
{
		public class GetUserInfoOperation : BaseOperation
		{
				public GetUserInfoOperation (ServerManager parent) : base (parent)
				{
				}
				
				public override void Request ()
				{
						Logger.Debug ("GetuserInfoOperation::Request");
						GetAccountInfoRequest request = new GetAccountInfoRequest () {
								UId = -1, // To Represent 'Whole User Info of Current User'
								Token = Manager.Token
						};
						Manager.WebClient.QueueRequest<GetAccountInfoRequest, GetAccountInfoResponse> ("GetAccountInfoRequest",
				request,
				GetAccountInfoResult,
				ErrorCallback);
				}// End of method
		
				private void GetAccountInfoResult (GenericWebResponse response)
				{
						GetAccountInfoResponse _response = response.Object as GetAccountInfoResponse;
						Logger.Debug ("GetuserInfoOperation::GetAccountInfoResult" + _response.Result);
						if (_response.Result == ServerResult.Success && Manager.OnUserInfoUpdatedCallback != null) {
								Logger.Debug ("GetuserInfoOperation::Okay");
								Response (_response.Result, response.Object);
						} else {
								// A Success result still lands here, with null data, when no
								// update callback is registered.
								Response (_response.Result, null);
						}
				}
		}//End of class
}//End of namespace
