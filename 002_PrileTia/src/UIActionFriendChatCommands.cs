/*
 * Keeps a per-user friend chat history in static state shared by every instance, and turns chat
 * entries into DATASETs for the UI. Incoming messages pass through OnIncomingChatMessage, which
 * sets a new-message flag and appends to the history; AddChatMessage appends outgoing ones before
 * sending them. The history is loaded lazily from a JSON file named after the user's UID when
 * HistoryChat is first read, so the user info must be available by then. It is written back only
 * by SaveHistoryChat or when a new file is created.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Net.Result;
using Newtonsoft.Json;

public class UIActionFriendChatCommands : UICommands
{
    /// <summary>
    /// Last received entry, kept for GetLastIncomingMessage; null until a message arrives.
    /// </summary>
    static ChatLogEntry _lastIncomingMessage = null;
    static FriendChatInfo _historyChat = null;

    [Serializable]
	public class FriendChatInfo
	{
        /// <summary>
        /// History lists keyed by the friend's UID as a string, each kept oldest first.
        /// </summary>
        public Dictionary<string, List<ChatLogEntry>> Data;
        public int MaxChatMessage;

		public FriendChatInfo()
		{
            Data = new Dictionary<string, List<ChatLogEntry>>();
            MaxChatMessage = 0;
		}

        /// <summary>
        /// Creates the list on first use and appends the entry. Whenever the count is then at least
        /// MaxChatMessage, the entry at index 0 is removed.
        /// </summary>
        public void AddHistoryChat(ChatLogEntry chatLogEntry, string uid)
		{
            if (!Data.ContainsKey(uid))
            {
                Data.Add(uid, new List<ChatLogEntry>());
            }
            List<ChatLogEntry> logEntries = Data[uid];
            logEntries.Add(chatLogEntry);

            if (logEntries.Count >= MaxChatMessage)
            {
                logEntries.RemoveAt(0);
            }
		}

		/// <summary>
		/// Never returns null. A friend with no history gets a new empty list, which is stored so
		/// that later additions land in it.
		/// </summary>
		public List<ChatLogEntry> GetHistoryChatList(string friendId)
		{
            if (!Data.ContainsKey(friendId))
            {
                Data.Add(friendId, new List<ChatLogEntry>());
            }

            return Data[friendId];
		}

        /// <summary>
        /// When the maximum changes, removes entries from the front of every list until each fits,
        /// treating a negative maximum as 0. For example, 60 entries with a new maximum of 50 loses
        /// the oldest 10. An unchanged maximum trims nothing.
        /// </summary>
        public void UpdateMaxConfig(int max)
        {
            if (MaxChatMessage != max)
            {
                foreach (var FriendData in Data)
                {
                    int listOverflowCnt = FriendData.Value.Count - Math.Max(max, 0);
                    if (listOverflowCnt > 0)
                    {
                        FriendData.Value.RemoveRange(0, listOverflowCnt);
                    }
                }

                MaxChatMessage = max;
            }

        }
	}

    /// <summary>
    /// Set by each incoming message and cleared by CheckNewMsg.
    /// </summary>
    static bool _NewMsgIncoming = false;
    public static void OnIncomingChatMessage(ChatLogEntry chatLogEntry)
    {
        _NewMsgIncoming = true;
        _lastIncomingMessage = chatLogEntry;

        // Keyed by the sender string, the same key AddChatMessage uses for a friend's UID, so both
        // directions share one list.
        HistoryChat.AddHistoryChat(chatLogEntry, chatLogEntry.Sender);
    }


    /// <summary>
    /// The getter loads from disk on first use; assigning null makes the next read load again.
    /// </summary>
    public static FriendChatInfo HistoryChat
    {
        get
        {
            if (_historyChat == null)
            {
                _loadHistoryChat();
            }
            return _historyChat;
        }
        set
        {
            _historyChat = value;
        }
    }

    static void _loadHistoryChat()
	{
        if (_historyChat != null)
        {
            return;
        }

        string chatHistoryFolder = ConfigManager.FriendHistoryFolder;
        // Creates the folder so the new-file branch below can write into it.
        if (!Directory.Exists(chatHistoryFolder))
        {
            Directory.CreateDirectory(chatHistoryFolder);
        }
        long uId = GameClientMgr.GetMyUserInfo().UId;
        // One file per user, named by the UID: UID 42 gives the folder, the separator and then 42.
        string userHistoryFile = chatHistoryFolder + Path.DirectorySeparatorChar + uId;
        if (!File.Exists(userHistoryFile))
        {
            // A first run writes an empty history file at once; later changes reach disk only
            // through SaveHistoryChat.
            _historyChat = new FriendChatInfo();
            _historyChat.UpdateMaxConfig(ConfigManager.MaxFriendHistoryChat);
            _saveHistoryChatData();
        }
        else
        {
            string serilizedStr = File.ReadAllText(userHistoryFile);
            _historyChat = JsonConvert.DeserializeObject<FriendChatInfo>(serilizedStr);
            // Reapplies the configured maximum, trimming lists that were saved under a larger
            // limit.
            _historyChat.UpdateMaxConfig(ConfigManager.MaxFriendHistoryChat);
        }
	}

    static void _saveHistoryChatData()
    {
        // Nothing is written before the history has been loaded or assigned.
        if (_historyChat == null)
        {
            return;
        }

        string chatHistoryFolder = ConfigManager.FriendHistoryFolder;
        long uId = GameClientMgr.GetMyUserInfo().UId;
        string userHistoryFile = chatHistoryFolder + Path.DirectorySeparatorChar + uId;

        string serilizedStr = JsonConvert.SerializeObject(_historyChat);
        File.WriteAllText(userHistoryFile, serilizedStr);
    }

    public static void SaveHistoryChat()
    {
        _saveHistoryChatData();
    }

    // Name: ChatMessage
// Input Parameter:
//		input : List<string> [0]:message content
//		UID
// Output Parameter:
// Need Network Communication: true
    public void AddChatMessage(System.Object parm)
    {
        // Returns with no output when parm is not a DATASET, lacks UID or input, or has no
        // non-empty first message; input must hold a List<string>, or the cast throws.
        if (!(parm is DATASET))
        {
            return;
        }

        DATASET datas = (DATASET)parm;
        if (!datas.ContainsKey("UID") || !datas.ContainsKey("input"))
        {
            return;
        }
        List<string> inputResult = (List<string>)datas["input"];

        if (inputResult.Count < 1)
        {
            return;
        }
        string message = inputResult[0];
        if (string.IsNullOrEmpty(message))
        {
            return;
        }

        long uId = GameClientMgr.GetMyUserInfo().UId;
        // UID may be any value whose text parses as a long; otherwise long.Parse throws.
        long friendUID = long.Parse(datas["UID"].ToString());

        ChatLogEntry chatLogEntry = new ChatLogEntry();
        // Sender is our own UID as text, which _getSingleChatLogDataSet later parses to recognise
        // the entry as ours.
        chatLogEntry.Sender = uId.ToString();
        chatLogEntry.Message = message;
        chatLogEntry.TimeStamp = DateTime.Now;
        HistoryChat.AddHistoryChat(chatLogEntry, friendUID.ToString());

        // With null callbacks the send result is not reported; the entry is already in the history
        // whatever the outcome.
        GameClientMgr.SendChatMessage(friendUID, message, null, null);

        DATASET result = _getSingleChatLogDataSet(chatLogEntry, friendUID.ToString());
        _onDeferredCallback(result);
    }

// Name: GetChatLog
// Input Parameter:
// Output Parameter:
// Need Network Communication: no
    public void GetChatLog(System.Object param)
    {
        if (!(param is DATASET))
        {
            return;
        }

        DATASET infoData = param as DATASET;
        if (!infoData.ContainsKey("UID"))
        {
            return;
        }

        long uId = GameClientMgr.GetMyUserInfo().UId;
        // Unlike AddChatMessage, UID is unboxed directly, so it must be stored as a long; a boxed
        // int here throws InvalidCastException.
        long friendUID = (long)infoData["UID"];
        List<ChatLogEntry> logEntries = HistoryChat.GetHistoryChatList(friendUID.ToString());

        List<DATASET> results = _getListChatLogDataSet(logEntries, friendUID.ToString());

        DATASET returnResult = new DATASET();
        returnResult.Add("list", results);
        _onDeferredCallback(returnResult);
    }


    // Name: CheckNewMsg
// Input Parameter:
// Output Parameter:
// Need Network : no
    public void CheckNewMsg()
    {
        DATASET result = new DATASET();

        // The flag is cleared once reported, so each arrival is reported a single time.
        result.Add("comparebool", _NewMsgIncoming && _lastIncomingMessage != null);
        _NewMsgIncoming = false;

        _onDeferredCallback(result);
    }

// Name: GetLastIncomingMessage
// Input Parameter:
// Output Parameter:
// Need Network : no
    public void GetLastIncomingMessage()
    {
        if (_lastIncomingMessage == null)
        {
            return;
        }

        // The UID field of this output is left empty.
        DATASET result = _getSingleChatLogDataSet(_lastIncomingMessage, string.Empty);
        _onDeferredCallback(result);
    }

    List<DATASET> _getListChatLogDataSet(List<ChatLogEntry> chatLog, string UID)
    {
        List<DATASET> results = new List<DATASET>();
        if (chatLog != null)
        {
            for (int i = 0; i < chatLog.Count; ++i)
            {
                DATASET result = _getSingleChatLogDataSet(chatLog[i], UID);
                results.Add(result);
            }
        }
        return results;
    }
    /// <summary>
    /// Sender must be a numeric UID string, or long.Parse throws. Our own entries get a localized
    /// label and our portrait, and friends get their profile data. A sender matching the customer
    /// support ID from localized strings gets that localized name and portrait; anyone else keeps
    /// an empty nickname and portrait ID 0.
    /// </summary>
    DATASET _getSingleChatLogDataSet(ChatLogEntry chatLog, string UID)
    {
        DATASET result = new DATASET();

        string nickname = string.Empty;
        int imgRepoId = 0;
        bool isFromMe = false;

        long senderId = long.Parse(chatLog.Sender);
        if (senderId == GameClientMgr.GetMyUserInfo().UId)
        {
            isFromMe = true;
            nickname = LanguageManager.GetString(APIManager.Instance.MSGID_Me);
            imgRepoId = GameClientMgr.GetMyProfileInfo().Portrait;
        }
        else
        {
            isFromMe = false;

            long custSupportId = 0;

            if (GameClientMgr.GetFriendList().ContainsKey(senderId))
            {
                nickname = GameClientMgr.GetFriendList()[senderId].Nickname;
                imgRepoId = GameClientMgr.GetFriendList()[senderId].Portrait;
            }
            else if (long.TryParse(LanguageManager.GetString(APIManager.Instance.MSGID_CustSupportId), out custSupportId) && custSupportId == senderId)
            {
                nickname = LanguageManager.GetString(APIManager.Instance.MSGID_CustSupportName);
                // A portrait string that does not parse leaves imgRepoId at 0.
                int.TryParse(LanguageManager.GetString(APIManager.Instance.MSGID_CustSupportPortrait), out imgRepoId);
            }
        }
        List<DATASET> resDataIMG = RepoManager.GetRepoData(RepoManager.Instance.PortraitRepoID, imgRepoId);
        if (resDataIMG.Count > 0 && resDataIMG[0].ContainsKey("sprite"))
        {
            result.Add("sprite", resDataIMG[0]["sprite"]);
        }

        result.Add("UID", UID);
        result.Add("senderid", senderId.ToString());
        result.Add("nickname", nickname);
        result.Add("chatmsg", chatLog.Message);
        result.Add("timestamp", chatLog.TimeStamp);
        result.Add("ismyself", isFromMe);

        return result;
    }
}
