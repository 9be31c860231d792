/*
 * Global chat commands for the UI. Each public method reads from or sends to the room named by
 * APIManager.Instance.GlobalChatRoomName through GameClientMgr, then hands a DATASET result to
 * _onDeferredCallback. Sent messages travel as JSON of a DATATABLE with "UID" and "message" keys,
 * and the log readers deserialize that same shape from each ChatLogEntry. Sender names are the
 * second '/'-separated segment of ChatLogEntry.Sender, and they are compared with the local
 * BattleTag to mark the player's own lines. NumOfMessage persists between calls, so a
 * "numofmessage" passed once to GetShortChatLog stays in effect afterwards.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;

public class UIActionGlobalChatCommands : UICommands {
	// Make these settable in the UI panel.
	public string PlayerNameColor = "[00FF4B]";
	public string OtherPlayerNameColor = "[FFFFFF]";
	public string MessageColor = "[FFFFFF]";
	
	/// <summary>
	/// How many of the newest log entries GetShortChatLog returns. A "numofmessage" parameter
	/// overwrites it.
	/// </summary>
	public int NumOfMessage = 2;
	
	/// <summary>
	/// Echoes the first "input" string back as a chat line from the local player, without sending
	/// anything to the server. A missing or non-list "input", an empty list or an empty first
	/// string gives no callback at all.
	/// </summary>
	public void AddMessage(object parm) {
		if (parm != null && parm is DATASET) {
			DATASET parmDataset = (DATASET) parm;
			List<string> input = new List<string>();
			if (parmDataset.ContainsKey("input") && parmDataset["input"] is List<string>) {
				input = (List<string>) parmDataset["input"];
			}
			
			if (input.Count < 1) return;
			
			string msg = input[0];
			if (string.IsNullOrEmpty(msg)) return;
			
			// Just respond with the input.
			DATASET ret = new DATASET();
			ret.Add("nickname", GameClientMgr.GetMyProfileInfo().BattleTag);
			ret.Add("chatmsg", msg);
			ret.Add("ismyself", true);
			ret.Add("datetime", System.DateTime.Now.ToString("dd/MM/yyyy - hh:mm:ss"));
			
			// Add item list max message count to the dataset.
			ret.Add("MaxItemList", ConfigManager.MAX_GLOBALCHAT_MSG);
			
			_onDeferredCallback(ret);
		}
	}
	
	/// <summary>
	/// Sends the first "input" string to the global room. A missing or empty list reports
	/// comparebool false with a localized failure text, while an empty first string returns with no
	/// callback.
	/// </summary>
	public void SendChatMessage(object parm) {
		if (parm != null && parm is DATASET) {
			DATASET parmDataset = (DATASET) parm;
			List<string> input = new List<string>();
			if (parmDataset.ContainsKey("input") && parmDataset["input"] is List<string>) {
				input = (List<string>) parmDataset["input"];
			}
			
			if (input.Count < 1) {
				DATASET ret = new DATASET();
				ret.Add("comparebool", false);
				ret.Add("message", LanguageManager.GetString(APIManager.Instance.MSGID_Fail));
				_onDeferredCallback(ret);
				return;
			}
			
			string msg = input[0];
			if (string.IsNullOrEmpty(msg)) return;
			
			// Send chat message.
			DATATABLE messageData = new DATATABLE();
			messageData.Add("UID", GameClientMgr.GetMyUserInfo().UId.ToString());
			messageData.Add("message", msg);
			
			// Send the message to all users.
			GameClientMgr.SendRoomMessage(APIManager.Instance.GlobalChatRoomName,
				JsonConvert.SerializeObject(messageData),
				SendChatMessageCallback);
		}
	}
	
	/// <summary>
	/// Reports only whether the send succeeded, as "comparebool". The other two arguments are
	/// ignored.
	/// </summary>
	private void SendChatMessageCallback(PrileTia.Nornelia.Net.Result.ServerResult result, object o, object parm) {
		DATASET ret = new DATASET();
		ret.Add("comparebool", (result == PrileTia.Nornelia.Net.Result.ServerResult.SUCCESS));
		
		_onDeferredCallback(ret);
	}
	
	public void CheckNewMessage() {
		DATASET ret = new DATASET();
		ret.Add("comparebool", GameClientMgr.IsNewChatMsg(APIManager.Instance.GlobalChatRoomName));
		
		_onDeferredCallback(ret);
	}
	
	/// <summary>
	/// Builds one DATASET per log entry, in log order. An empty or null log still calls back, with
	/// an empty "list".
	/// </summary>
	public void GetChatLog() {
		List<DATASET> logList = new List<DATASET>();
		
		List<PrileTia.Nornelia.Domain.ChatLogEntry> chatLog 
			= GameClientMgr.GetRoomLog(APIManager.Instance.GlobalChatRoomName, true);
		
		string myNickname = GameClientMgr.GetMyProfileInfo().BattleTag;
		
		if (chatLog != null && chatLog.Count > 0) {
			for (int i=0; i<chatLog.Count; ++i) {
				DATASET logDataset = new DATASET();
				PrileTia.Nornelia.Domain.ChatLogEntry logEntry = chatLog[i];
				string nickname = string.Empty;
				// Example: a Sender of "x/Alice" gives nickname "Alice". A Sender with no '/'
				// leaves the nickname empty, so it never matches the local BattleTag.
				string[] nicknameArray = logEntry.Sender.Split(new char[] {'/'});
				if (nicknameArray.Length > 1) {
					nickname = nicknameArray[1];
				}
				
				DATATABLE messageData = JsonConvert.DeserializeObject<DATATABLE>(logEntry.Message);
				
				logDataset.Add("nickname", nickname);
				logDataset.Add("UID", messageData["UID"]);
				logDataset.Add("chatmsg", messageData["message"]);
				logDataset.Add("datetime", logEntry.TimeStamp.ToLocalTime().ToString("dd/MM/yyyy - hh:mm:ss"));
				logDataset.Add("ismyself", nickname == myNickname);
				
				logList.Add(logDataset);
			}
		}
		
		DATASET ret = new DATASET();
		ret.Add("list", logList);
		_onDeferredCallback(ret);
	}
	
	/// <summary>
	/// Reports only the newest entry, and makes no callback at all when that entry came from the
	/// local player. An empty or null log calls back with an empty DATASET.
	/// </summary>
	public void GetLatestChatLog() {
		List<PrileTia.Nornelia.Domain.ChatLogEntry> chatLog 
			= GameClientMgr.GetRoomLog(APIManager.Instance.GlobalChatRoomName, true);
		
		DATASET ret = new DATASET();
		if (chatLog != null && chatLog.Count > 0) {
			// Just do the last entry one.
			PrileTia.Nornelia.Domain.ChatLogEntry logEntry = chatLog[chatLog.Count - 1];
			string nickname = string.Empty;
			string[] nicknameArray = logEntry.Sender.Split(new char[] {'/'});
			if (nicknameArray.Length > 1) {
				nickname = nicknameArray[1];
			}
			
			string myNickname = GameClientMgr.GetMyProfileInfo().BattleTag;
			if (nickname == myNickname) {
				return;
			}
			
			DATATABLE messageData = JsonConvert.DeserializeObject<DATATABLE>(logEntry.Message);
		
			ret.Add("nickname", nickname);
			ret.Add("UID", messageData["UID"]);
			ret.Add("chatmsg", messageData["message"]);
			ret.Add("timestamp", logEntry.TimeStamp);
			// Always false here, because entries from the local player returned earlier.
			ret.Add("ismyself", nickname == myNickname);
			ret.Add("MaxItemList", ConfigManager.MAX_GLOBALCHAT_MSG);	// Add item list max message count to the result.
		}
		
		_onDeferredCallback(ret);
	}
	
	public void GetShortChatLog(object param) {
		if (param != null) {
			DATASET parm = param as DATASET;
			if (parm.ContainsKey("numofmessage")) {
				NumOfMessage = System.Convert.ToInt32(parm["numofmessage"]);
			}
		}
		
		List<DATASET> logList = new List<DATASET>();
		
		List<PrileTia.Nornelia.Domain.ChatLogEntry> chatLog 
			= GameClientMgr.GetRoomLog(APIManager.Instance.GlobalChatRoomName, false);
		
		string myNickname = GameClientMgr.GetMyProfileInfo().BattleTag;
		
		if (chatLog != null && chatLog.Count > 0) {
			// Example: 5 entries with NumOfMessage 2 give startIndex 3, so entries 3 and 4 are
			// returned. With 1 entry, startIndex clamps to 0.
			int startIndex = Mathf.Max(chatLog.Count - NumOfMessage, 0);
			Debug.Log("startIndex = " + startIndex + " chatLog.Count = " + chatLog.Count);
			
			for (int i=startIndex; i<chatLog.Count; ++i) {
				DATASET logDataset = new DATASET();
				PrileTia.Nornelia.Domain.ChatLogEntry logEntry = chatLog[i];
				string nickname = string.Empty;
				string[] nicknameArray = logEntry.Sender.Split(new char[] {'/'});
				if (nicknameArray.Length > 1) {
					nickname = nicknameArray[1];
				}
				
				DATATABLE messageData = JsonConvert.DeserializeObject<DATATABLE>(chatLog[i].Message);
				
				if (myNickname == nickname) {
					nickname = PlayerNameColor + nickname + "[-]";
				} else {
					nickname = OtherPlayerNameColor + nickname  + "[-]";
				}
				
				// With the default colors, a line from another player reads "[FFFFFF]Alice[-]:
				// [FFFFFF]hi[-]".
				logDataset.Add("message", nickname + ": " + MessageColor + messageData["message"] + "[-]");
				
				logList.Add(logDataset);
			}
		}
		
		DATASET ret = new DATASET();
		ret.Add("list", logList);
		_onDeferredCallback(ret);
	}
	
	/// <summary>
	/// These forward to APIManager with _onDeferredCallback, so results reach the same callback
	/// path. The parameter is cast directly to DATASET.
	/// </summary>
	public void GetGlobalChatStatus() {
		APIManager.GetGlobalChatStatus(_onDeferredCallback);
	}
	
	public void GetPlayerProfile(object param) {
		APIManager.GetPlayerProfile((DATASET)param, _onDeferredCallback);
	}
	
	public void GetPlayerHistory(object param) {
		APIManager.GetPlayerHistory((DATASET)param, _onDeferredCallback);
	}
	
	public void GetPlayerTeam(object param) {
		APIManager.GetPlayerTeam((DATASET)param, _onDeferredCallback);
	}
}
