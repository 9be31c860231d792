/*
 * Connects the game to an XMPP chat server and translates between game actions and XMPP traffic.
 * Awake builds one XmppClient, picks a host from ServerAddress, and wires the client's events and
 * its roster, presence, room and discovery managers to private handlers. LoginAccount or
 * RegisterNewAccount must run after Awake: they open the connection, and outcomes come back
 * through the handlers, which set ServerOnline and forward results to the public ServerCallback
 * properties. Incoming presences and messages are routed by type and subject to the matching
 * callback. Public methods send friend requests, chat, special-subject and room messages, and
 * Logout or a connection error closes the client.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using Matrix;
using Matrix.License;
using Matrix.Xmpp;
using Matrix.Xmpp.Client;
using Matrix.Xmpp.Sasl;
using Matrix.Xmpp.Roster;
using Matrix.Xmpp.Muc.User;
using Matrix.Xmpp.Register;
using Matrix.Xmpp.Disco;
using PrileTia.Nornelia.Net.Result;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Security.Token;
using PrileTia.Nornelia.Net.Util;
using PrileTia.Nornelia.Net.Chat.Dto;
using Matrix.Xmpp.XData;

namespace PrileTia.Nornelia.Net.Chat
{
public class ChatClient : MonoBehaviour
{
	private const string LICENSE = @"YOUR_MATRIX_LICENSE_KEY";
	
	public string XmppDomain = @"game.example";
    /// <summary>
    /// Domain used to build room addresses in GetRoomJId and as the target of room discovery in
    /// GetChatrooms.
    /// </summary>
    public string XmppChatroomDomain = @"conference.game.example";

    /// <summary>
    /// Fallback port, used only when the chosen server address carries no ":port" suffix.
    /// </summary>
    public int XmppPort = 5222;

    /// <summary>
    /// Clock used to stamp incoming chat and room messages that carry no delay information.
    /// </summary>
    public ServerTime ServerTime;
	

    /// <summary>
    /// Candidate "host" or "host:port" entries; Awake picks one by ConfigManager.GAME_SERVER_ID.
    /// </summary>
    public string[] ServerAddress;
    public string[] DevServerAddress;
	
	// for register new accounts
	public static bool RegisteringNewAccount = false;
	
	// whether client is connected
	public bool ServerOnline{ get; set; }
	// callbacks
	public ServerCallback OnErrorCallBack {get; set;}
	public ServerCallback OnRegisterCallback { get; set; }
	public ServerCallback OnLoginCallback{ get; set; }
	public ServerCallback OnRosterStartCallback { get; set; }
	public ServerCallback OnRosterItemCallback { get; set; }
	public ServerCallback OnRosterEndCallback { get; set; }
	public ServerCallback OnIncomingChatMessageCallback { get; set; }
	public ServerCallback OnIncomingRoomMessageCallback { get; set; }
	public ServerCallback OnGetChatRoomsCallback { get; set; }

	public ServerCallback OnIncomingFriendRequestCallback { get; set;}
	public ServerCallback OnIncomingFriendRemoveCallback { get; set;}
	public ServerCallback OnIncomingFriendReqAcceptCallback { get; set;}
	public ServerCallback OnIncomingFriendReqRejectCallback { get; set;}
	public ServerCallback OnIncomingFriendFBAddCallback { get; set;}
    public ServerCallback OnIncomingFriendOnlineCallback { get; set; }
    public ServerCallback OnIncomingFriendOfflineCallback { get; set; }
	
	public ServerCallback OnIncomingFriendPvpReceiveCallback { get; set;}
    public ServerCallback OnIncomingFriendPvpInviteCallback { get; set; }
    public ServerCallback OnIncomingFriendPvpCancelCallback { get; set; }
	
	public ServerCallback OnIncomingFriendPvpAcceptCallback { get; set;}
	public ServerCallback OnIncomingFriendPvpRejectCallback { get; set;}
	public ServerCallback OnIncomingFriendPvpResetSeriesCallback { get; set;}
	
	public ServerCallback OnIncomingPvpRejectCallback { get; set; }

    public ServerCallback OnIncomingTeamMessageCallback { get; set; }

	public ServerCallback OnAuthErrorCallback { get; set; } 
	public ServerCallback OnCloseCallback { get; set; }
	
	/// <summary>
	/// Replaced with an empty dictionary on connection close, so entries never outlive a session.
	/// </summary>
	public Dictionary<long, ProfileInfo> ProfileHash {get;set;}
	
	// xmpp modules
	XmppClient client;
	RosterManager rosterMgr;
	PresenceManager presenceMgr;
	MucManager mucMgr;
	DiscoManager discoMgr;
	
	
	
	/// <summary>
	/// Unity calls this once when the component is created, so the client and all handlers exist
	/// before any login call.
	/// </summary>
	public void Awake()
	{
		Logger.Debug( "ChatClient::Awake" );
		
		LicenseManager.SetLicense(LICENSE);
		
		ServerOnline = false;
		ProfileHash = new Dictionary<long, ProfileInfo>();

        client = new XmppClient();
		
		client.RegisterNewAccount = false;
		
		// The host and port are set explicitly just below, so they are used as given rather than
		// looked up through DNS service records.
		client.ResolveSrvRecords = false;
		
		
		// The server id is clamped into the array's bounds, so an out-of-range id falls back to an
		// end entry: with three addresses, id 5 picks index 2 and id -1 picks index 0.
		string serverAddressAndPort = ServerAddress[Mathf.Clamp(ConfigManager.GAME_SERVER_ID, 0, ServerAddress.Length -1)];
		
		ParseServerAddressAndPort(serverAddressAndPort);
		
		
		client.XmppDomain = XmppDomain;
		
		client.OnAuthError += HandleOnAuthError;
		client.OnError += HandleOnError;
	
		client.OnLogin += HandleOnLogin;
		client.OnClose += HandleOnClose;
	
		client.OnRosterStart += HandleOnRosterStart;
		client.OnRosterItem += HandleOnRosterItem;
		client.OnRosterEnd += HandleOnRosterEnd;
	
		client.OnRegister += HandleOnRegister;
		client.OnRegisterError += HandleOnRegisterError;
		client.OnRegisterInformation += HandleOnRegisterInformation;
		
		client.OnMessage += HandleOnMessage;
		client.OnPresence += HandleOnPresence;
		
		client.OnSendXml += HandleOSendXml;
		client.OnReceiveXml += HandleOnReceiveXml;
		
		rosterMgr = new RosterManager(client);
		presenceMgr = new PresenceManager(client);
		mucMgr = new MucManager(client);
		discoMgr = new DiscoManager(client);
		
		// Room discovery results arrive here asynchronously and are forwarded to
		// OnGetChatRoomsCallback.
		discoMgr.OnDiscoItemsResult += HandleDiscoItemsResult;
	}
	
	/// <summary>
	/// Splits on ':' to set host and port: "chat.host:5223" gives port 5223, and "chat.host" gives
	/// XmppPort. Any text after a second colon is ignored, and a non-numeric port makes Int32.Parse
	/// throw.
	/// </summary>
	private void ParseServerAddressAndPort(string serverAddressAndPort)
	{
		string[] arr = serverAddressAndPort.Split(new char[]{':'});
	    if(arr.Length == 1){
	      client.Hostname = arr[0];
	      client.Port = XmppPort;
	    }else{
	      client.Hostname = arr[0];
	      client.Port = Int32.Parse(arr[1]);
	    }
	}
	                      
	/// <summary>
	/// Shared null guard, so every callback property may be left unassigned without breaking event
	/// handling.
	/// </summary>
	private void DoCallback(ServerCallback callback, ServerResult result, object param)
	{
		if (callback != null)
		{
			callback(result, param);
		}
	}
	                      
	
	private void HandleOSendXml(object sender, TextEventArgs e)
	{
	}
	

	private void HandleOnReceiveXml(object sender, TextEventArgs e)
	{
	}
	
	/// <summary>
	/// Forwards the SASL failure args to OnAuthErrorCallback; the condition is logged first for
	/// diagnosis.
	/// </summary>
	private void HandleOnAuthError(object sender, SaslEventArgs e) 
    {
		Logger.Warn("ChatClient::HandleOnAuthError::"+e.Failure.Condition.ToString());
		DoCallback(OnAuthErrorCallback, ServerResult.AUTH_ERROR, e);
	}

    /// <summary>
    /// Any client exception is logged and then handled by Logout, which also detaches the login,
    /// register and roster callbacks.
    /// </summary>
    private void HandleOnError(object sender, ExceptionEventArgs e)
    {               
		Logger.WarnFormat("ChatClient::HandleOnError: {0}", e.Exception.Message);
		Logger.WarnFormat("ChatClient::HandleOnError: {0}", e.Exception.StackTrace);
	
		Logout();
    }
	
	
	/// <summary>
	/// Routes presence by type. Subscribe and Subscribed become friend request and acceptance
	/// callbacks, Available and Unavailable become online and offline callbacks, and the other
	/// types are ignored. Every callback receives the sender's local part, which is the user id
	/// string.
	/// </summary>
	private void HandleOnPresence(object sender, PresenceEventArgs e) 
	{
        var presence = e.Presence;
        var presenceType = presence.Type;

        switch ((int)presenceType)
        {
            case (int)PresenceType.Available:
                // Fires for every available presence, including room presence, where From.User is
                // the room name rather than a user id.
                DoCallback(OnIncomingFriendOnlineCallback, ServerResult.NONE, presence.From.User);

                // A just-created room stays locked until it is configured, so an instant room is
                // requested to open it with default settings.
                if (presence.MucUser != null && presence.MucUser.HasStatus(StatusCode.Initially_Locked))
                {
                    // <presence from='darkcave@chat.shakespeare.lit/firstwitch'
                    // to='crone1@shakespeare.lit/desktop'>
                    // <x xmlns='http://jabber.org/protocol/muc#user'>
                    //     <item affiliation='owner' role='moderator'/>
                    //     <status code='110'/>
                    //     <status code='201'/>
                    // </x>
                    // </presence>

                    mucMgr.RequestInstantRoom(presence.From);
                }

                break;
            case (int)PresenceType.Subscribe:
                DoCallback(OnIncomingFriendRequestCallback, ServerResult.NONE, e.Presence.From.User);
                break;
            case (int)PresenceType.Subscribed:
                DoCallback(OnIncomingFriendReqAcceptCallback, ServerResult.NONE, e.Presence.From.User);
                break;
            case (int)PresenceType.Unavailable:
                DoCallback(OnIncomingFriendOfflineCallback, ServerResult.NONE, presence.From.User);
                break;
            case (int)PresenceType.Unsubscribe:
                
                break;
            case (int)PresenceType.Unsubscribed:

                break;
            case (int)PresenceType.Probe:

                break;
            case (int)PresenceType.Error:

                break;
            default:
                break;
        }

	}
	
	/// <summary>
	/// Routes messages by type. Chat messages carry friend and team subjects or plain text,
	/// Groupchat messages carry room text, and Headline messages carry PvP signals. Subject
	/// matching is exact and case-sensitive. Message types not listed here are dropped.
	/// </summary>
	private void HandleOnMessage(object sender, Matrix.Xmpp.Client.MessageEventArgs e) 
    {
		// Created up front but only filled and sent by the plain-chat and room branches.
		ChatLogEntry chatEntry = new ChatLogEntry();
		
		switch (e.Message.Type) {
			case MessageType.Chat: //friend messages
				// A null or unknown subject falls to the default case and is treated as an
				// ordinary chat line.
				switch(e.Message.Subject) {
				case "FriendReq_FBAdd":
					DoCallback(OnIncomingFriendFBAddCallback, ServerResult.NONE, e.Message.From.User);
					break;
				case "FriendReq_Reject":
					DoCallback(OnIncomingFriendReqRejectCallback, ServerResult.NONE, e.Message.From.User);
					break;
				case "FriendReq_Remove":
					DoCallback(OnIncomingFriendRemoveCallback, ServerResult.NONE, e.Message.From.User);
					break;
                case "Team_Join_Accept":
                case "Team_Join_Reject":
                case "Team_Kick":
                case "Team_Disband":
                case "Team_Promote":
                case "Team_Invite":
                case "Clan_Join_Accept":
                case "Clan_Join_Reject":
                case "Clan_Kick":
                case "Clan_Disband":
                case "Clan_Promote":
                case "Clan_Invite":
                case "Clan_Promote_Leader":
                case "Clan_Demote":
                    // Every team and clan subject shares one handler, which forwards only the
                    // subject string.
                    HandleTeamStatusMessage(e.Message);
                    break;

				default:
					chatEntry.Sender = e.Message.From.User;
					chatEntry.Message = e.Message.Body;
					
					// The Delay element is checked before the older XDelay form, so offline or
					// history messages keep their original send time. Only live messages get the
					// local server time.
					if (e.Message.Delay != null)
					{
						chatEntry.TimeStamp = e.Message.Delay.Stamp;
					}
					else if (e.Message.XDelay != null)
					{
						chatEntry.TimeStamp = e.Message.XDelay.Stamp;
					}
					else
					{
						chatEntry.TimeStamp = ServerTime.Now;
					}
					
					DoCallback(OnIncomingChatMessageCallback, ServerResult.NONE, chatEntry);
					
					break;
				}
				break;
			case MessageType.Groupchat: // room messages
				chatEntry.Sender = (string)e.Message.From;
				
				chatEntry.Message = e.Message.Body;
				
				if (e.Message.Delay != null)
				{
					chatEntry.TimeStamp = e.Message.Delay.Stamp;
				}
				else if (e.Message.XDelay != null)
				{
					chatEntry.TimeStamp = e.Message.XDelay.Stamp;
				}
				else
				{
					chatEntry.TimeStamp = ServerTime.Now;
				}
				
				DoCallback(OnIncomingRoomMessageCallback, ServerResult.NONE, chatEntry);
				break;
			case MessageType.Headline: // PVP invites and rejects
				
				FriendPvpRequest request = new FriendPvpRequest();
				long senderUId;
				// Headline senders must have a numeric local part, because it becomes the
				// request's UId. Otherwise the message is logged and dropped before any subject is
				// checked.
				if (e.Message.From == null || !long.TryParse(e.Message.From.User, out senderUId))
				{
					Logger.Warn("ChatClient::HandleOnMessage: headline message with unexpected sender");
					break;
				}
				request.UId = senderUId;
				
				switch(e.Message.Subject) {
				case "PvpMatch_Reject":
					DoCallback(OnIncomingPvpRejectCallback, ServerResult.NONE, e.Message.Body);
					break;
                case "FriendPvp_Invite":
                    //for invite, message body is the roomtypeid 
                    int roomTypeId;
                    // A body that is not an integer drops the invite with a warning, so no
                    // callback fires.
                    if (!int.TryParse(e.Message.Body, out roomTypeId))
                    {
                        Logger.Warn("ChatClient::HandleOnMessage: invite with unexpected room type");
                        break;
                    }
                    request.RoomTypeId = roomTypeId;
                    DoCallback(OnIncomingFriendPvpInviteCallback, ServerResult.NONE, request);
                    break;
				case "FriendPvp_Receive":
					DoCallback(OnIncomingFriendPvpReceiveCallback, ServerResult.NONE, request);
					break;
				case "FriendPvp_Accept":
					DoCallback(OnIncomingFriendPvpAcceptCallback, ServerResult.NONE, request);
					break;
				case "FriendPvp_Reject":
					DoCallback(OnIncomingFriendPvpRejectCallback, ServerResult.NONE, request);
					break;
                case "FriendPvp_Cancel":
                    DoCallback(OnIncomingFriendPvpCancelCallback, ServerResult.NONE, request);
                    break;
					
				// Unlike the other PvP cases, this callback receives the sender string rather than
				// the FriendPvpRequest.
				case "FriendPVP_ResetSeries":
					DoCallback(OnIncomingFriendPvpResetSeriesCallback, ServerResult.NONE, e.Message.From.User);
					break;
				}
				
				break;
 

		 default:
			break;
		}
	
	}
	
	

	
	private void HandleDiscoItemsResult(object sender, DiscoIqEventArgs e)
	{
        List<string> chatRooms = new List<string>();
        foreach (Matrix.Xmpp.Disco.Item item in e.Items.GetItems())
        {
            string[] arr = item.Jid.ToString().Split(new char[]{'@'});
            string chatroom = arr[0];

            chatRooms.Add(chatroom);
        }
	
		DoCallback(OnGetChatRoomsCallback, ServerResult.NONE, chatRooms);
	}


	
	/// <summary>
	/// Clears per-session profiles and marks the client offline before notifying, so the close
	/// callback sees the reset state. Logout leaves this callback attached, so it still fires after
	/// a manual logout.
	/// </summary>
	private void HandleOnClose(object sender, Matrix.EventArgs e) 
	{
		Logger.Warn("ChatClient::HandleOnClose");
		
		ProfileHash = new Dictionary<long, ProfileInfo>();

		ServerOnline = false;

		DoCallback(OnCloseCallback, ServerResult.NONE, e);
	}
	

	/// <summary>
	/// Login is refused while ServerOnline is true and for an empty or undecodable token. The
	/// decoded UId becomes the XMPP username and TokenPass becomes the password. Open returns
	/// without a result: success, auth failure and errors arrive through the handlers wired in
	/// Awake.
	/// </summary>
	public void LoginAccount(string tokenstring, bool isNewAccount = false)
	{
		if (ServerOnline)
		{
			Logger.Warn("ChatClient is already online");
			return;
		}
		
		if (string.IsNullOrEmpty(tokenstring))
		{
			Logger.Error("ChatClient Token String is empty or null");
			return;
		}
		
		TokenData tokenData = TokenData.DecodeToken(tokenstring);
		
		if (tokenData == null)
		{
			Logger.Error("ChatClient fail to decode token string: " + tokenstring);
			return;
		}
		
		if (client == null)
		{
			Logger.Error("ChatClient not instantiated");
			return;
		}
		
		client.Username = tokenData.UId.ToString();
		client.Password = tokenData.TokenPass;
		// When true, the client registers the account before logging in, and
		// HandleOnRegisterInformation then fills the registration form.
		client.RegisterNewAccount = isNewAccount;

		client.Open();
	}

	
	/// <summary>
	/// Follows the same path as LoginAccount with isNewAccount set to true, decoding the token
	/// directly before opening.
	/// </summary>
	public void RegisterNewAccount(string tokenstring)
	{
		if (ServerOnline)
		{
			Logger.Warn("ChatClient is already online");
			return;
		}
		
		TokenData tokenData = TokenData.DecodeToken(tokenstring);
		
		client.Username = tokenData.UId.ToString();
		client.Password = tokenData.TokenPass;
		client.RegisterNewAccount = true;
		
		client.Open();
	}
	
	
	
	private void HandleOnLogin(object sender, Matrix.EventArgs e) 
	{
		Logger.Info("ChatClient::HandleOnLogin");
		
		// Setting this makes later LoginAccount and RegisterNewAccount calls return early until
		// close or logout.
		ServerOnline = true;
		
		DoCallback(OnLoginCallback, ServerResult.NONE, null);
	}
	
	
	private void HandleOnRosterStart(object sender, Matrix.EventArgs e) 
	{
		DoCallback(OnRosterStartCallback, ServerResult.NONE, null);
	}

	private void HandleOnRosterItem(object sender, RosterEventArgs e) 
	{
		DoCallback(OnRosterItemCallback, ServerResult.NONE, new FriendId()
		                                                    {
			                                                	UId = long.Parse(e.RosterItem.Jid.User), 
			                                                	IsPendingFriend= e.RosterItem.Ask == Ask.Subscribe ? true : false
		                                                    } );
	}
	
	
	private void HandleOnRosterEnd(object sender, Matrix.EventArgs e) 
	{
		DoCallback(OnRosterEndCallback, ServerResult.NONE, null);
	}

	
	/// <summary>
	/// Detaches only the register, login and roster callbacks, so a later session does not fire
	/// stale ones. Error, close, message and friend callbacks stay attached.
	/// </summary>
	public void Logout()
	{
		OnRegisterCallback = null;
		OnLoginCallback = null;
		OnRosterStartCallback = null;
		OnRosterItemCallback = null;
		OnRosterEndCallback = null;
		client.Close();

		ServerOnline = false;
	}
	
	
	public void OnApplicationQuit()
	{
			
		Logger.Debug("ChatClient::OnApplicationQuit()");
		
		// Unity calls this on exit, so the connection is closed through Logout before the
		// application quits.
		Logout();

	}
	
	
	public string GetJId(long uid)
	{
		return string.Format("{0}@{1}", uid, XmppDomain);
	}
	
	public string GetRoomJId(string roomName)
	{
		return string.Format("{0}@{1}", roomName, XmppChatroomDomain);
	}
	                      
	/// <summary>
	/// Only while registering, any data-form elements are stripped and the plain username and
	/// password fields are filled from the client's credentials.
	/// </summary>
	private void HandleOnRegisterInformation(object sender, RegisterEventArgs  e)
	{
		if (client.RegisterNewAccount)
		{
	        // remove all existing data elements
	        e.Register.RemoveAll<Data>();
	        
			e.Register.Username = client.Username;
	        e.Register.Password = client.Password;
		}
	}
	
	
	private void HandleOnRegister(object sender, Matrix.EventArgs  e)
	{
		Logger.Info("ChatClient::HandleOnRegister");
		
		ServerOnline = true;
		// Resetting the flag makes the next Open a normal login instead of another registration.
		client.RegisterNewAccount = false;
		
		DoCallback(OnRegisterCallback, ServerResult.NONE, null);
	}
	
	private void HandleOnRegisterError(object sender, IqEventArgs e)
	{
		Logger.Warn("ChatClient::HandleOnRegisterError");
		
		client.RegisterNewAccount = false;
		
		// Failure is reported through the same callback as success, told apart by AUTH_ERROR.
		DoCallback(OnRegisterCallback, ServerResult.AUTH_ERROR, null);
	}

	
	
	/////////////////////////////////////

	
	public void AddFriend(long userId, string username)
	{
		// Adds the contact to the roster under the given name, then requests a presence
		// subscription. The other side receives this request as a Subscribe presence in
		// HandleOnPresence.
		string jid = GetJId(userId);
		
		Logger.DebugFormat("ChatClient::AddFriend: {0}", jid);
		
		
		rosterMgr.Add(jid, username);
		presenceMgr.Subscribe(jid, "Nornelia", username);
	}
	
	
	public void RemoveFriend(long userId)
	{
		Logger.DebugFormat("ChatClient::RemoveFriend: {0}", userId);
		
		string jid = GetJId(userId);
		
		// Unsubscribes before removing the roster entry, so presence updates stop for the contact.
		presenceMgr.Unsubscribe(jid);
		rosterMgr.Remove(jid);
	}
	

	public void FriendReqAccept(long userId)
	{
		// Approves the sender's request and subscribes back, so presence flows both ways; the
		// sender then sees a Subscribed presence and its accept callback.
		presenceMgr.ApproveSubscriptionRequest(GetJId(userId));
		presenceMgr.Subscribe(GetJId(userId));
	}
	
	public void FriendReqReject(long userId)
	{
		// Cancels this side's subscription and denies the pending request from that user.
		presenceMgr.Unsubscribe(GetJId(userId));
		presenceMgr.DenySubscriptionRequest(GetJId(userId));
	}
	
	
	//Chatting
	public void SendChatMessage(long userId, ChatLogEntry chatEntry)
	{
		// Only the Message text of chatEntry is sent; the receiver stamps time and sender itself.
		Matrix.Xmpp.Client.Message msg = new Matrix.Xmpp.Client.Message
		{
			Type = MessageType.Chat,
			To = GetJId(userId),
			Body = chatEntry.Message
		};
		
		client.Send(msg);
	}
	
	//pvp
	public void SendSpecialMessage_Online(long userId, string subject, string message)
	{
		
		// Headline type routes the subject through the receiver's headline branch, where the
		// sender id and subjects such as FriendPvp_Invite are handled.
		Matrix.Xmpp.Client.Message msg = new Matrix.Xmpp.Client.Message
		{
			Type = MessageType.Headline,
			To = GetJId(userId),
			Subject = subject,
			Body = message
		};
		
		client.Send(msg);
	}
	
	//friend / teams
	public void SendSpecialMessage_Offline(long userId, string subject, string message)
	{
		
		// Chat type routes the subject through the receiver's chat branch, covering friend request
		// and team or clan subjects.
		Matrix.Xmpp.Client.Message msg = new Matrix.Xmpp.Client.Message
		{
			Type = MessageType.Chat,
			To = GetJId(userId),
			Subject = subject,
			Body = message
		};
		
		client.Send(msg);
	}
	
	public void SendRoomMessage(string roomName, string message)
	{
		Matrix.Xmpp.Client.Message msg = new Matrix.Xmpp.Client.Message
		{
			Type = MessageType.Groupchat,
			To = GetRoomJId(roomName),
			Body = message
		};
		
		client.Send(msg);
	}
	
	
	public void GetChatrooms()
	{
		// Results arrive through HandleDiscoItemsResult as room names without the domain.
		discoMgr.DiscoverItems(XmppChatroomDomain);
	}
	
	
	public void JoinRoom(string roomName, string username, bool disableHistory = true)
	{
        // The username becomes the nickname shown in room messages, and disableHistory defaults to
        // skipping the room's past messages.
        mucMgr.EnterRoom(GetRoomJId(roomName), username, disableHistory);
	}
	
	public void ExitRoom(string roomName, string username)
	{
		mucMgr.ExitRoom(GetRoomJId(roomName), username);
	}

    /// <summary>
    /// Only the subject reaches the listener; the body of team and clan messages is not forwarded.
    /// </summary>
    private void HandleTeamStatusMessage(Matrix.Xmpp.Client.Message message)
    {
        if (OnIncomingTeamMessageCallback != null)
        {
            DoCallback(OnIncomingTeamMessageCallback, ServerResult.NONE, message.Subject);
        }
    }

}
}
