/*
 * Registers a username-and-password account on the web server, then on the chat server, then logs
 * in with the new credentials. After the web registration succeeds, the returned token is used for
 * a chat LoginAccount call, with both the register and roster-end handlers attached. A chat
 * register failure is reported at once. A successful roster end starts LoginActualOperation with
 * the same username and password. That login's result, with the login operation as payload,
 * becomes this operation's response.
 */
using UnityEngine;
using PrileTia.Nornelia.Net.Result;
using PrileTia.Nornelia.Net.Web.Enum;
using PrileTia.Nornelia.Net.Chat;
using PrileTia.Nornelia.Net.Web;
using PrileTia.Nornelia.Net.Photon.Dto;
using PrileTia.Nornelia.Net.Web.Dto;
using PrileTia.Nornelia.Security.Token;
using PrileTia.Nornelia.Util;

namespace PrileTia.Nornelia.Net.Operation
{
	public class RegisterActualOperation : BaseOperation
	{
		public RegisterActualOperation(ServerManager parent) : base(parent)
		{
		}

		public string Username {get;set;}
		public string Password {get;set;}
		public string ReferralId {get;set;}
		public string Email {get;set;}
		public string Nickname {get;set;}
		/// <summary>
		/// Holds the registration token only for the chat login; it is not stored on the manager
		/// here.
		/// </summary>
		string Token {get;set;}
		
		override public void Request()
		{
			Logger.Debug("RegisterActualOperation::Register Step 0");
			RegisterActualRequest request = new RegisterActualRequest
			{
				Username = this.Username,
				Password = this.Password,
				ReferralId = this.ReferralId,
				Email = this.Email,
                Nickname = this.Nickname,
                Platform = PrileTia.Nornelia.Domain.Enum.RuntimePlatform.WP8
			};
			Manager.WebClient.QueueRequest<RegisterActualRequest, RegisterActualResponse>("RegisterActualRequest",request, LoginAccountResult, ErrorCallback);
		}
		
		
		private void LoginAccountResult(GenericWebResponse response)
		{
			RegisterActualResponse tokenResponse = (RegisterActualResponse)response.Object;
			Logger.Debug("RegisterActualOperation::Register Step 1: " + tokenResponse.Result);
			if(tokenResponse.Result == ServerResult.Success)
			{
				Token = tokenResponse.Token;
				Logger.Debug("RegisterActualOperation::Register Step 2: START");
				Manager.ChatClient.OnRegisterCallback += XMPPRegisterResult;
                Manager.ChatClient.OnRosterEndCallback += XMPPLoginResult;
				// Both chat handlers are attached before this call, so neither event is missed if
				// it fires early.
				Manager.ChatClient.LoginAccount(Token, true);
			}
			else
			{
				Response(tokenResponse.Result, null);
			}
		}
		
		private void XMPPRegisterResult(ServerResult result, object obj)
		{
			Manager.ChatClient.OnRegisterCallback -= XMPPRegisterResult;
			Logger.Debug("RegisterActualOperation::XMPPRegisterResult: " + result);
			// A successful chat registration reports nothing; the flow continues when the
			// roster-end event arrives.
			if(result != ServerResult.Success)
			{
				Response(result, obj);
			}
		}
		
		private void XMPPLoginResult(ServerResult result, object obj)
		{
			Manager.ChatClient.OnRosterEndCallback -= XMPPLoginResult;
			Logger.Debug("RegisterActualOperation::XMPPLoginResult: " + result);
			if(result == ServerResult.Success)
			{
				LoginActualOperation login = new LoginActualOperation(Manager);
				login.Username = Username;
				login.Password = Password;
				login.Callback += LoginActualAccountResult;
				login.Request();
			}
			else
			{
				Response(result, obj);
			}
		}
		
		private void LoginActualAccountResult(ServerResult result, object obj)
		{
			BaseOperation op = obj as BaseOperation;
			op.Callback -= LoginActualAccountResult;
			// Unlike the common-login forwards, this passes the finished login operation itself as
			// the payload.
			Response(result, obj);
		}
	}
}
