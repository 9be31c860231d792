/*
 * Logs the player into the chat server, loads the friend roster, and then fetches friend profiles,
 * account info and rank before completing. Request attaches the roster and auth-error handlers and
 * starts the XMPP login. Roster items fill Manager's friend and pending lists and friendIdList.
 * When the roster ends, up to three web requests are sent and two chat rooms are joined. Each
 * request's result sets its flag and calls CheckCanDispose, which reports Success once all three
 * flags are set. Handlers compare the UID captured in Request with Manager.UId, so callbacks that
 * arrive after the user changed are logged and their data is not applied.
 */
using System;
using System.Collections.Generic;

using Matrix.Xmpp.Sasl;

using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Net.Chat;
using PrileTia.Nornelia.Net.Chat.Dto;
using PrileTia.Nornelia.Net.Leaderboard;
using PrileTia.Nornelia.Net.Leaderboard.Dto;
using PrileTia.Nornelia.Net.Result;
using PrileTia.Nornelia.Net.Web.Dto;

namespace PrileTia.Nornelia.Net.Operation
{
	using ResponseCallback = global::PrileTia.Nornelia.Net.Web.WebResponseCallback;
	using ErrorCallback = global::PrileTia.Nornelia.Net.Web.WebErrorCallback;
	using GenericWebResponse = global::PrileTia.Nornelia.Net.Web.GenericWebResponse;

	public class LoginChatOperation : BaseOperation
	{
		public LoginChatOperation (ServerManager parent) : base (parent)
		{
		}
		
		/// <summary>
		/// UID is captured from Manager.UId in Request, and a later mismatch marks a callback as
		/// belonging to an earlier login.
		/// </summary>
		public long UID = 0;
		/// <summary>
		/// Completion flags that CheckCanDispose reads. Each one is set when its request returns,
		/// even after a failure, except acctReq: a failed account lookup ends the operation.
		/// </summary>
		public bool friendInfoReq = false;
		public bool rankReq = false;
		public bool acctReq = false;
		
		/// <summary>
		/// The list holds the ids of every roster entry, friend or pending, so one profile lookup
		/// can cover them all when the roster ends.
		/// </summary>
		public List<long> friendIdList;
		
		public override void Request ()
		{	
			Logger.Debug ("LoginChatOperation:Request");
			
			UID = Manager.UId;
			
			Manager.ChatClient.OnRosterStartCallback += XMPPRosterStartResult;
			Manager.ChatClient.OnRosterItemCallback += XMPPRosterItemResult;
			Manager.ChatClient.OnRosterEndCallback += XMPPRosterEndResult;
			Manager.ChatClient.OnAuthErrorCallback += XMPPAuthErrorResult;
			// RegisteringNewAccount is a static flag on ChatClient, and it is cleared once a
			// roster for the current user completes.
			Manager.ChatClient.LoginAccount (Manager.Token, ChatClient.RegisteringNewAccount);
			
			friendIdList = new List<long>();
			
		}
		
		private void CheckCanDispose()
		{
			// Whichever of the three results arrives last triggers Success, so the order in which
			// they come back does not matter.
			if (rankReq == true && acctReq == true && friendInfoReq == true) {
				this.Response(ServerResult.Success);
			}
		}
		
		private void XMPPAuthErrorResult (ServerResult result, object obj)
		{
			Manager.ChatClient.OnAuthErrorCallback -= XMPPAuthErrorResult;
			SaslEventArgs args = (SaslEventArgs)obj;
			
			Logger.Debug ("LoginChatOperation:AUTH ERROR "+args.Failure.Condition);
			
			// Not-authorized leads to a logout, and then a new login with registration set to true
			// in XMPPCloseResult. Other failure conditions complete the operation with the result.
			if (args.Failure.Condition == FailureCondition.NotAuthorized) {
				
				Manager.ChatClient.OnCloseCallback += XMPPCloseResult;
				Manager.ChatClient.Logout ();
			} else {
				Manager.ChatClient.OnRosterStartCallback -= XMPPRosterStartResult;
				Manager.ChatClient.OnRosterItemCallback -= XMPPRosterItemResult;
				Manager.ChatClient.OnRosterEndCallback -= XMPPRosterEndResult;
				Response (result);
			}
		}
		
		private void XMPPCloseResult (ServerResult result, object obj)
		{
			Logger.Debug ("LoginChatOperation:XMPPCloseResult");
			
			Manager.ChatClient.OnCloseCallback -= XMPPCloseResult;
			
			// Logout cleared the roster callbacks, so they are attached again for the new login.
			Manager.ChatClient.OnRosterStartCallback += XMPPRosterStartResult;
			Manager.ChatClient.OnRosterItemCallback += XMPPRosterItemResult;
			Manager.ChatClient.OnRosterEndCallback += XMPPRosterEndResult;
			Manager.ChatClient.OnAuthErrorCallback += XMPPAuthErrorResult;
			Manager.ChatClient.LoginAccount (Manager.Token,true);
		}
		
		private void XMPPRosterStartResult (ServerResult result, object obj)
		{
			// Reaching the roster means authentication got through, so the auth-error handler is
			// removed. Friend and message data from any earlier session is cleared before the new
			// items arrive.
			if(UID == Manager.UId)
			{
				Logger.Debug ("LoginChatOperation::XMPPRosterStartResult:"+result); 
				Manager.ChatClient.OnAuthErrorCallback -= XMPPAuthErrorResult;
			
				Manager.ClearFriendList ();
				Manager.ClearMessageLog ();
			}
			else
			{
				Logger.Debug ("LoginChatOperation::OLD OPERATION? UID did not match!"); 
			}
		}
		
		private void XMPPRosterItemResult (ServerResult result, object obj)
		{
			if(UID == Manager.UId)
			{
				FriendId friendId = obj as FriendId;
				
				Logger.Debug ("LoginChatOperation::XMPPRosterItemResult: "+ friendId.UId); 
				if (friendId.IsPendingFriend == true) {
					// Entries are added with a null profile, and GetProfileOtherInfoResult fills
					// in the value once the profiles are fetched.
					Manager.PendingAdd [friendId.UId] = null;	
				} else {
					Manager.FriendList [friendId.UId] = null;
				}
				friendIdList.Add(friendId.UId);
			}
			else
			{
				Logger.Debug ("LoginChatOperation::OLD OPERATION? UID did not match!"); 
			}
		}
		
		private void XMPPRosterEndResult (ServerResult result, object obj)
		{
			Logger.Debug ("LoginChatOperation::XMPPRosterEndResult:"+result); 
			
			if(UID == Manager.UId)
			{
				
				// The flag is cleared here so a later login does not ask for registration again.
				ChatClient.RegisteringNewAccount=false;
				Manager.ChatClient.OnRosterStartCallback -= XMPPRosterStartResult;
				Manager.ChatClient.OnRosterItemCallback -= XMPPRosterItemResult;
				Manager.ChatClient.OnRosterEndCallback -= XMPPRosterEndResult;
				
				if (result == ServerResult.Success) {
					
					// With an empty roster no profile lookup is sent and the friend flag is set at
					// once, so completion then waits only on the account and rank results.
					if (friendIdList.Count > 0) {
						var profileInfoRequest = new GetProfileInfoRequest { 
							UIdList = friendIdList,
							Token = Manager.Token
						};
						
						Manager.WebClient.QueueRequest<GetProfileInfoRequest, GetProfileInfoResponse> (
							"GetProfileInfoRequest",
							profileInfoRequest,
							GetProfileOtherInfoResult,
							ErrorCallback
						);
					}
					else
					{
						friendInfoReq = true;
					}
					
					
					// The account request passes UId 0, while the rank request below passes
					// Manager.UId.
					var acctInfoReq = new GetAccountInfoRequest {
						UId = 0,
						Token = Manager.Token
					};
					
					Manager.WebClient.QueueRequest<GetAccountInfoRequest, GetAccountInfoResponse> (
							"GetAccountInfoRequest",
							acctInfoReq,
							GetAccountInfoResult,
							ErrorCallback
					);


					Manager.LeaderboardClient.QueueRequest<GetRankRequest, GetRankResponse> (
						"GetRankRequest",
						new GetRankRequest () { 
							UId = Manager.UId,
							Token = Manager.Token, 
							RoomId = ConfigManager.DEFAULT_LOG_ROOM_ID
						},
						GetRankResult,
						ErrorCallback
					);

					// Both rooms are joined right after the requests are queued, without waiting
					// for their results. The first room name is a localized string.
					Manager.JoinRoom (LanguageManager.GetString(APIManager.Instance.MSGID_PublicRoomname, null), true);
					Manager.JoinRoom (APIManager.Instance.GlobalChatRoomName,false);
				} else {
					// A failed roster end completes with that result, and no follow-up requests
					// are sent.
					Response (result);
				}
			}
			else
			{
				Logger.Debug ("LoginChatOperation::OLD OPERATION? UID did not match!"); 
			}
		}
		
		private void GetAccountInfoResult (GenericWebResponse response)
		{
			GetAccountInfoResponse responseData = response.Object as GetAccountInfoResponse;

			Logger.Debug ("LoginChatOperation::GetAccountInfoResult:"+responseData.Result); 
			if(UID == Manager.UId)
			{
				if (responseData.Result == ServerResult.Success) {
					Logger.Debug ("GetAccountInfoResult::SUCCESS "+ responseData.userInfo.UId);
					Manager.UserInfo = responseData.userInfo;
				} else {
					// An error is reported here and acctReq stays unset, so CheckCanDispose
					// does not report Success afterwards.
					Response(responseData.Result);
					return;
				}
			}
			else
			{
				Logger.Debug ("LoginChatOperation::OLD OPERATION? UID did not match!"); 
			}
			
			// The flag is set even when the UID no longer matches, so a response for an earlier
			// login still counts toward completion.
			acctReq = true;
			CheckCanDispose();
		}
		
		private void GetProfileOtherInfoResult (GenericWebResponse response)
		{
			GetProfileInfoResponse responseData = response.Object as GetProfileInfoResponse;

			Logger.Debug ("LoginChatOperation::GetProfileOtherInfoResult:"+responseData.Result); 
			if(UID == Manager.UId)
			{
				if (responseData.Result == ServerResult.Success) {
					for (int i = 0; i < responseData.ProfileInfoList.Count; i++) {
						ProfileInfo info = responseData.ProfileInfoList [i];
						// A profile whose id is in PendingAdd stays a pending entry. Every other
						// profile goes to FriendList, and ClearPendingPresenceEvent is called for
						// its id.
						if (Manager.PendingAdd.ContainsKey (info.UId)) {
							Manager.PendingAdd [info.UId] = info;
						} else {
							Manager.FriendList [info.UId] = info;
							Manager.ClearPendingPresenceEvent (info.UId);
						}
					}
				}
			}
			else
			{
				Logger.Debug ("LoginChatOperation::OLD OPERATION? UID did not match!"); 
			}
			
			// The flag is set after failure too, so a failed profile lookup leaves the null
			// profiles in place and still lets the operation complete.
			friendInfoReq = true;
			CheckCanDispose();
		}

		private void GetRankResult (GenericWebResponse response)
		{
			GetRankResponse responseData = response.Object as GetRankResponse;

			Logger.Debug ("LoginChatOperation::GetRankResult: " + responseData.Result);
			if(UID == Manager.UId)
			{
				if (responseData.Result == ServerResult.Success) {
					Manager.PlayerInfo.Ranking.World = responseData.Rank.World;
					Manager.PlayerInfo.Ranking.League = responseData.Rank.League;
				}
			}
			else
			{
				Logger.Debug ("LoginChatOperation::OLD OPERATION? UID did not match!"); 
			}
			
			// A failed rank lookup keeps the previous ranking values and still counts as done.
			rankReq = true;
			CheckCanDispose();
		}
	}
}
