/*
 * Logs in with a username and password over the web client and, on success, stores the session and
 * runs LoginCommonOperation. LoginAccountResult decodes the returned token to get the user id,
 * syncs the server time, and saves the token, user id and credentials on Manager. It then starts
 * the common login, and LoginCommonResult forwards that operation's result. A login result other
 * than Success is reported without running the common step.
 */
using System;

using PrileTia.Nornelia.Net.Result;
using PrileTia.Nornelia.Net.Web;
using PrileTia.Nornelia.Net.Web.Dto;
using PrileTia.Nornelia.Security.Token;
using PrileTia.Nornelia.Util;

namespace PrileTia.Nornelia.Net.Operation
{
	public class LoginActualOperation : BaseOperation
	{
		public LoginActualOperation (ServerManager parent) : base (parent)
		{
		}
		
		public string Username {
			get;
			set;
		}
		
		public string Password {
			get;
			set;
		}
		
		public override void Request ()
		{
			Logger.Debug ("LoginActualOperation::Request");
			
			LoginActualRequest request = new LoginActualRequest () {
				Username = this.Username,
				Password = this.Password,
				Platform = Domain.Enum.RuntimePlatform.WIN8Store
			};
			
			Manager.WebClient.QueueRequest<LoginActualRequest, LoginActualResponse> (
				"LoginActualRequest",
				request,
				LoginAccountResult,
				ErrorCallback
			);
		}
		
		private void LoginAccountResult (GenericWebResponse response)
		{
			Logger.Debug ("LoginActualOperation::LoginAccountResult");
			
			LoginActualResponse actualResponse = (LoginActualResponse)response.Object;
			
			if (actualResponse.Result == ServerResult.Success) {
				TokenData data = TokenData.DecodeToken (actualResponse.Token);
				
				//sync recent player time with server time
				Manager.ServerTime.SetServerTime (actualResponse.ServerTime.FromIso8601String ());
				// The token must be stored before the common login starts, because the lobby
				// register request that follows from it sends Manager.Token.
				Manager.Token = actualResponse.Token;
				Manager.UId = data.UId;
				Manager.SetActualAccountInfo (Username, Password);
				
				LoginCommonOperation commonOperation = new LoginCommonOperation (Manager);
				
				commonOperation.Callback += LoginCommonResult;
				commonOperation.Request ();
			} else {
				Response (actualResponse.Result);
			}			
		}
		
		private void LoginCommonResult (ServerResult result, object param)
		{
			// The common operation passes itself as the parameter, which lets this handler detach
			// from it.
			LoginCommonOperation op = param as LoginCommonOperation;
			op.Callback -= LoginCommonResult;
			
			Response (result);
		}
	}
}
