/*
 * Creates a guest account from just a nickname, saves its credentials and logs it in. The server's
 * token is decoded for the guest user id and token password. These are kept in UId and Password
 * and saved through Manager.SetGuestAccountInfo. The chat client is flagged as registering a new
 * account, and a LoginGuestOperation with those credentials runs next. Its result, with that login
 * operation as payload, becomes this operation's response. A failed registration is reported at
 * once.
 */
using UnityEngine;
using PrileTia.Nornelia.Net.Result;
using PrileTia.Nornelia.Net.Web.Enum;
using PrileTia.Nornelia.Net.Chat;
using PrileTia.Nornelia.Net.Web;
using PrileTia.Nornelia.Net.Web.Dto;
using PrileTia.Nornelia.Net.Photon.Dto;
using PrileTia.Nornelia.Security.Token;
using PrileTia.Nornelia.Util;

namespace PrileTia.Nornelia.Net.Operation
{
	public class RegisterGuestOperation : BaseOperation
	{
		/// <summary>
		/// Can only be set from outside, and it is the only player-supplied field sent with the
		/// registration.
		/// </summary>
		public string Nickname {private get;set;}
		string Token {get;set;}
		/// <summary>
		/// Filled from the decoded registration token, so callers can read the new guest
		/// credentials after a successful registration.
		/// </summary>
		public long UId { get; private set; }
		public string Password { get; private set; }

		public RegisterGuestOperation(ServerManager parent) : base(parent)
		{
		}

		override public void Request()
		{
			Logger.Debug("RegisterGuestOperation::Register Step 0");
			RegisterGuestRequest request = new RegisterGuestRequest
			{
                Nickname = this.Nickname,
                Platform = PrileTia.Nornelia.Domain.Enum.RuntimePlatform.WP8
			};
			Manager.WebClient.QueueRequest<RegisterGuestRequest, RegisterGuestResponse>("RegisterGuestRequest",request, RegisterGuestAccountResult, ErrorCallback);
		}
		
		
		private void RegisterGuestAccountResult(GenericWebResponse response)
		{
			RegisterGuestResponse tokenResponse = (RegisterGuestResponse)response.Object;
			Logger.Debug("RegisterGuestOperation::Register Step 1: " + tokenResponse.Result);
			if(tokenResponse.Result == ServerResult.Success)
			{
				Token = tokenResponse.Token;
				Logger.Debug("RegisterGuestOperation::Register Step 2: START");
                TokenData token = TokenData.DecodeToken(Token);
                UId = token.UId;
                Password = token.TokenPass;
                // The credentials are saved before the login starts, so they are kept even if the
                // login that follows fails.
                Manager.SetGuestAccountInfo(UId, Password);

                ChatClient.RegisteringNewAccount = true;
                
                LoginGuestOperation login = new LoginGuestOperation(Manager);
                login.UId = UId;
                login.Password = Password;
                login.Callback += LoginGuestAccountResult;
                login.Request();
			}
			else
			{
				//problem
				Response(tokenResponse.Result, null);
			}
		}
		
		/// <summary>
		/// Reports only chat registration failures; success waits for the roster-end handler.
		/// </summary>
		private void XMPPRegisterResult(ServerResult result, object obj)
		{
			Manager.ChatClient.OnRegisterCallback -= XMPPRegisterResult;
			Logger.Debug("RegisterGuestOperation::XMPPRegisterResult: " + result);
			if(result != ServerResult.Success)
			{
				Response(result, obj);
			}
		}
		
		/// <summary>
		/// On a successful chat roster end, logs in with the UId and Password set during
		/// registration; otherwise it reports the chat result.
		/// </summary>
		private void XMPPLoginResult(ServerResult result, object obj)
		{
			Manager.ChatClient.OnRosterEndCallback -= XMPPLoginResult;
			Logger.Debug("RegisterGuestOperation::XMPPLoginResult: " + result);
			if(result == ServerResult.Success)
			{
                LoginGuestOperation login = new LoginGuestOperation(Manager);
                login.UId = UId;
					login.Password = Password;
                login.Callback += LoginGuestAccountResult;
                login.Request();
			}
			else
			{
				Response(result, obj);
			}
		}

		private void LoginGuestAccountResult(ServerResult result, object obj)
		{
			BaseOperation op = obj as BaseOperation;
			op.Callback -= LoginGuestAccountResult;
			// Passes the finished LoginGuestOperation as the payload rather than null.
			Response(result, obj);
		}
	}
}
