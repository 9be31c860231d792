/*
 * Thin UI commands for matchmaking and friend PvP that forward to GameManager, GameClientMgr and
 * APIManager. Some return results through OutputParameter and CmdDelegateList, others through
 * _onDeferredCallback, and several act without any result.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIActionPVPCommands : UICommands {
	public void AcceptOpponent() {
		Debug.Log("Accept");
		GameManager.AcceptMatch();
	}
	
	public void RejectOpponent() {
		Debug.Log("Reject");
		GameManager.RejectMatch();
	}
	
	public void QuitPVP() {
		Debug.Log("Quit");
	}
	
	public void FriendPvpReceivedInvite() {
		DATASET ret = new DATASET();
		// comparebool is true when GameManager reports that no more waiting for a friend invite is
		// needed.
		ret.Add("comparebool", !GameManager.NeedWaitForFriendPVPInvite());
		OutputParameter = ret;
		UIEventDelegate.Execute( CmdDelegateList );
	}
	
	/// <summary>
	/// Only in FPVP games does this notify the server, with a callback that ignores the result,
	/// raise the cancelled and move-out events, and then cancel the local search. The empty-DATASET
	/// callback runs in every case.
	/// </summary>
	public void FriendPvpCancelMatch(object parm) {
		if (GameManager.GameType == GAMETYPE.FPVP) {
			GameClientMgr.FriendPvpCancel(GameManager.GetOpponentUId(), delegate(PrileTia.Nornelia.Net.Result.ServerResult a, object b, object c) { return; });
			UIRaiseEvent.RaiseEventByID(APIManager.Instance.EventID_FriendPvpCancelled);
			UIRaiseEvent.RaiseEventByID(APIManager.Instance.EventID_FriendListMoveOut);
			GameManager.CancelFindFriendMatch();
		}
		
		_onDeferredCallback(new DATASET());
	}
	
	public void CancelFindOpponent() {
		if (GameClientMgr.serverMgr != null) {
			GameClientMgr.serverMgr.LeaveMatchMaking();
		}
	}
	
	public void FriendPvpReqAccept(object parm) {
		if (parm != null && parm is DATASET) {
			DATASET data = (DATASET)parm;
			APIManager.FriendPvpReqAccept(data);
		}
	}
	
	public void FriendPvpReqReject(object parm) {
		if (parm != null && parm is DATASET) {
			DATASET data = (DATASET)parm;
			APIManager.FriendPvpReqReject(data);
		}
	}
	
	/// <summary>
	/// When no PVPRoom record matches, OutputParameter keeps its previous value, yet the delegates
	/// still run.
	/// </summary>
	public void GetSelectedRoomInfo() {
		int selectedStageID = GameManager.GetSelectedStageID();
		
		List<DATASET> dsList = RepoManager.GetRepoData(RepoManager.Instance.PVPRoomRepoID, selectedStageID);
		if (dsList != null && dsList.Count > 0) {
			OutputParameter = dsList[0];
		}
		
		UIEventDelegate.Execute( CmdDelegateList );
	}
	
	public void GetOpponentInfo() {
		DATASET data = GameManager.GetOpponentInfo();
		OutputParameter = data;
		UIEventDelegate.Execute( CmdDelegateList );
	}
	
	public void ResetOpponentInfo() {
		GameManager.ResetOpponentInfo();
	}
	
	public void GetResultInfo() {
		DATASET data = GameManager.GetResultInfo();
		OutputParameter = data;
		UIEventDelegate.Execute( CmdDelegateList );
	}
	
	public void ResetResultInfo() {
		GameManager.ResetResultInfo();
	}
	
	/// <summary>
	/// Only a "spinreward" that converts to true reaches the server. Anything else answers
	/// comparebool false right away.
	/// </summary>
	public void SpinForReward(object parm) {
		if (parm != null && parm is DATASET) {
			DATASET data = (DATASET)parm;
			
			if (data.ContainsKey("spinreward")) {
				bool spinreward = System.Convert.ToBoolean(data["spinreward"]);
				if (spinreward) {
					APIManager.SpinForReward(_onDeferredCallback);
					return;
				}
			}
		}
		
		DATASET ret = new DATASET();
		ret.Add("comparebool", false);
		_onDeferredCallback(ret);
	}
	
	public void AcceptReward() {
		APIManager.AddBattleReward(_onDeferredCallback);
	}
}
