/*
 * Asks the Photon server for a match against a chosen opponent and completes when the match is
 * found or the attempt fails. Request attaches two handlers to shared client callbacks before it
 * queues the request. FindTargetMatchResponseResult handles the immediate reply and
 * FindTargetMatchEventResult handles the later match event. Both handlers ignore messages with
 * other codes, because these callbacks fire for every response and event on the client.
 */
using System;

using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Net.Photon.Dto;
using PrileTia.Nornelia.Net.Photon.Enum;
using PrileTia.Nornelia.Net.Result;

namespace PrileTia.Nornelia.Net.Operation
{
		public class JoinFriendPvpOperation : BaseOperation 
		{
				public JoinFriendPvpOperation (ServerManager server) : base (server)
				{
				}
				
				public long OpponentId {
						get;
						set;
				}
				
				public int RoomTypeId {
						get;
						set;
				}
				
				public Deck Deck { 
						get;
						set;
				}
						
				public override void Request ()
				{
						Logger.Debug ("JoinFriendPVPOperation::Request: Room " + RoomTypeId + "OpponentId " + OpponentId);
			
						Manager.PhotonClient.OnResponseCallback += FindTargetMatchResponseResult;
						Manager.PhotonClient.OnEventCallback += FindTargetMatchEventResult;
			
						Manager.PhotonClient.QueueRequest<FindTargetMatchRequest, FindTargetMatchResponse> (
								(byte)ClientRequestCode.FindTargetMatch,
								new FindTargetMatchRequest () {
										RoomTypeId = RoomTypeId, 
										Deck = Deck,
										OpponentId = OpponentId
								},
								Manager.Token
						);
				}
		
				private void FindTargetMatchResponseResult (ServerResult result, Object param)
				{
						PhotonResponse response = (param as PhotonResponse);
			
						if (response.ResponseCode == ClientResponseCode.MatchMakingFindPvp) {
				Manager.PhotonClient.OnResponseCallback -= FindTargetMatchResponseResult;
								// A successful reply does not complete the operation: the event
								// handler stays attached, and the found-match event reports the
								// outcome. On failure no event is awaited, so both handlers are
								// detached before responding.
								if (result != ServerResult.Success) {
					  			Manager.PhotonClient.OnEventCallback -= FindTargetMatchEventResult;
										Response (result, param);					  
								}
						}
				}
				
				private void FindTargetMatchEventResult (ServerResult result, Object param)
				{
						PhotonEvent paramEvent = (param as PhotonEvent);
						
						if (paramEvent.EventCode == ClientEventCode.FindMatchEvent) {
				Manager.PhotonClient.OnEventCallback -= FindTargetMatchEventResult;
				
								if (result == ServerResult.Success) {

										// On success the caller receives the event payload,
										// whereas on failure it receives the whole event object.
										FindMatchEvent eventData = paramEvent.Payload as FindMatchEvent;
						
										//Continue Matchmaking
										Response (result, eventData);
								} else {
										Response (result, param);
								}
						}
				}
		}
}
