/*
 * Logs in a guest account by its numeric user id and password through the web server. A successful
 * reply is decoded for the user id, which is stored with the token and the server time on the
 * manager. A LoginCommonOperation then completes the login, and its result becomes this
 * operation's response. A failed reply is reported at once.
 */
using UnityEngine;
using PrileTia.Nornelia.Net.Web.Enum;
using PrileTia.Nornelia.Net.Web.Dto;
using PrileTia.Nornelia.Net.Photon.Dto;
using PrileTia.Nornelia.Net.Result;
using PrileTia.Nornelia.Net.Web;
using PrileTia.Nornelia.Security.Token;
using PrileTia.Nornelia.Util;
using PrileTia.Nornelia.Net.Chat;

namespace PrileTia.Nornelia.Net.Operation
{
	public class LoginGuestOperation : BaseOperation
	{
		public LoginGuestOperation(ServerManager parent) : base(parent)
		{
		}
		/// <summary>
		/// Both UId and Password must be set before Request; RegisterGuestOperation fills them from
		/// its registration token.
		/// </summary>
		public long UId { get; set; }
		public string Password { get; set; }
		override public void Request()
		{
			Logger.Debug("LoginGuestOperation::Request");
			LoginGuestRequest request = new LoginGuestRequest()
			{
				UId = UId,
				Password = Password,
                Platform = PrileTia.Nornelia.Domain.Enum.RuntimePlatform.WP8
			};
			Manager.WebClient.QueueRequest<LoginGuestRequest, LoginGuestResponse>("LoginGuestRequest",request, LoginAccountResult, ErrorCallback);
		}
		private void LoginAccountResult(GenericWebResponse response)
		{
			LoginGuestResponse accountResponse = response.Object as LoginGuestResponse;
            Logger.Debug("LoginGuestOperation::LoginAccountResult:" + accountResponse.Result);
			if(accountResponse.Result == ServerResult.Success)
			{   
				TokenData token = TokenData.DecodeToken(accountResponse.Token);
				Manager.ServerTime.SetServerTime(accountResponse.ServerTime.FromIso8601String());
                Manager.Token = accountResponse.Token;
                // Manager.UId is taken from the decoded token, not from the UId property that was
                // sent.
                Manager.UId = token.UId;

                LoginCommonOperation commonOp = new LoginCommonOperation(Manager);
                commonOp.Callback += LoginCommonResult;
                commonOp.Request();
			}
			else
			{
                Response(accountResponse.Result, null);
			}
		}

		private void LoginCommonResult(ServerResult result, object param)
		{
			LoginCommonOperation operation = param as LoginCommonOperation;
			operation.Callback -= LoginCommonResult;
			// Forwards the common step's result with no payload once its handler is detached.
			Response(result, null);
		}
	}
}
