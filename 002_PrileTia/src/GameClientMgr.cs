/*
 * Gives the rest of the game one static entry point to the network client: each request method
 * sends a request through a ServerManager and reports the outcome through a callback. InitMgr must
 * run first. It stores the manager, subscribes one private handler to each of the manager's events
 * and to the GoPlay SDK's login, logout and register events, and creates the two callback tables.
 * FreeMgr empties the tables and removes those subscriptions. A request queues the caller's
 * delegate in the one-shot table under a CallbackType and then calls the manager; the handler for
 * the matching event passes its result to DoCallbacks. DoCallbacks drains the one-shot entries of
 * that type and then calls every persistent listener added through the ListenTo methods. The
 * remaining helpers read the manager's cached player, friend and chat data directly.
 */
using System;
using System.Collections.Generic;
using PrileTia.Nornelia;
using UnityEngine;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Domain;
using HeroInfo = PrileTia.Nornelia.Domain.HeroInfo;
using PrileTia.Nornelia.UserType;
using GoPlaySDK;
using Gender = GoPlaySDK.Gender;

using PrileTia.Nornelia.Net;
using PrileTia.Nornelia.Net.External;
using PrileTia.Nornelia.Net.External.Social;
using PrileTia.Nornelia.Net.External.Authen;
using PrileTia.Nornelia.Net.External.FacebookExternal;
using PrileTia.Nornelia.Net.External.GPGSExternal;
using PrileTia.Nornelia.Net.Result;

public static class GameClientMgr
{
    /// <summary>
    /// Keys both callback tables. A request queues its callback under one value, and the handler
    /// for the matching server event dispatches under a value too, so the two must be the same or
    /// the callback waits forever. Members are numbered by declaration order, so inserting one in
    /// the middle shifts the numeric value of every member after it.
    /// </summary>
    public enum CallbackType
    {
        CBT_DISCONNECT,
        CBT_LOGIN,
        CBT_LOGIN_GTOKEN,
        CBT_LOGIN_EXTERNAL,
        CBT_BIND_EXTERNAL,
        CBT_UNBIND_EXTERNAL,
        CBT_REGISTER,
        CBT_REGISTER_GUEST,
        CBT_REGISTER_GTOKEN,
        CBT_UPGRADE_GUEST,

        CBT_UPDATED_PLAYER_PROFILE,
        CBT_UPDATED_PLAYER_INFO,
        CBT_UPDATED_PLAYER_HISTORY,
        CBT_UPDATED_PLAYER_GAMEINFO,
        CBT_UPDATED_PLAYER_USERINFO,
        CBT_UPDATED_FRIENDLIST,
        CBT_UPDATED_TEAM_MEMBERINFO,
        CBT_UPDATED_CLANMEMBERINFO,

        CBT_RESET_PASS,
        CBT_MOD_PASS,
        CBT_MOD_NICK,
        CBT_MOD_EMAIL,
        CBT_MOD_PORTRAIT,
        CBT_MOD_SKIN,
        CBT_MOD_AVATAR,

        CBT_GET_PRICEINFO_HERO,
        CBT_GET_PRICEINFO_PORTRAIT,
        CBT_GET_PRICEINFO_ITEM,
        CBT_BUY_IAP,
        CBT_BUY_HERO,
        CBT_BUY_SKIN,
        CBT_BUY_PORTRAIT,

        CBT_INCOMING_UNLOCK,
        CBT_UNLOCK_GETCOND,
        CBT_UNLOCK_HERO,

        CBT_WISHLIST_ADD,
        CBT_WISHLIST_REMOVE,

        CBT_GIFT_ITEM,
        CBT_RECEIVE_GIFT,
        CBT_RECEIVE_GIFT_BY_ID,

        CBT_DECK_OVERWRITE,
        CBT_DECK_REMOVE,

        CBT_SAVE_PVEPROGRESS,
        CBT_SAVE_TUTORIAL_PROGRESS,
        CBT_LOG_PVE,

        CBT_FRIEND_ADD,
        CBT_FRIEND_REMOVE,
        CBT_FRIEND_ACCEPT,
        CBT_FRIEND_FBADD,
        CBT_FRIEND_REJECT,
        CBT_FRIEND_ONLINE,
        CBT_FRIEND_OFFLINE,

        CBT_INCOMING_FRIEND_ADD,
        CBT_INCOMING_FRIEND_REMOVE,
        CBT_INCOMING_FRIEND_ACCEPT,
        CBT_INCOMING_FRIEND_REJECT,
        CBT_INCOMING_FRIEND_WISH,
        CBT_INCOMING_FRIEND_GIFT,

        CBT_SEARCH_USER,

        CBT_FRIENDPVP_INVITE,
        CBT_FRIENDPVP_CANCEL,
        CBT_FRIENDPVP_ACCEPT,
        CBT_FRIENDPVP_REJECT,

        CBT_INCOMING_FRIENDPVP_INVITE,
        CBT_INCOMING_FRIENDPVP_CANCEL,
        CBT_INCOMING_FRIENDPVP_ACCEPT,
        CBT_INCOMING_FRIENDPVP_REJECT,
        CBT_INCOMING_PVP_REJECT,

        CBT_DECLINE_MATCH,
        CBT_ACCEPT_MATCH,

        CBT_INCOMING_BATTLE_REWARD,
        CBT_ADD_BATTLE_REWARD,
        CBT_SPIN_BATTLE_REWARD,

        CBT_LOGIN_CHAT,
        CBT_CHAT_ERROR,
        CBT_SEND_CHATMSG,
        CBT_SEND_ROOMMSG,
        CBT_CHATMSG_RECEIVE,
        CBT_ROOMMSG_RECEIVE,
        CBT_JOIN_ROOM,
        CBT_EXIT_ROOM,
        CBT_GET_CHATROOM,

        CBT_GET_PVPROOM,
        CBT_GET_LEADERBOARD,
        CBT_GET_LEADERBOARD_WORLD,
        CBT_GET_LEADERBOARD_MONTH,
        CBT_GET_LEADERBOARD_FRIEND,

        CBT_GET_USER_PROFILE,
        CBT_GET_USER_INFO,
        CBT_GET_USER_HISTORY,
        CBT_GET_USER_GAMEINFO,
        CBT_GET_USER_TEAMMEMBERINFO,
        CBT_GET_USER_CLANMEMBERINFO,
        
        CBT_SPAWN_HERO,

        CBT_GET_DONATIONRL,
        CBT_SEND_DONATION,
        CBT_GET_DONATIONSUM,

        CBT_VERIFY_EMAIL,

        CBT_GET_LIVEMATCHES,

        /// <summary>
        /// GTOKEN LOGIN STUFF
        /// </summary>
        CBT_GOPLAY_LOGIN,
        CBT_GOPLAY_LOGIN_EXTERNAL,
        CBT_GOPLAY_REGISTER,
        CBT_GOPLAY_LOGOUT,
        CBT_GOPLAY_GETPROFILE,
        CBT_BIND_GOPLAY,

        CBT_GET_BOSSLIST,

        CBT_FRIENDPVP_RESETSERIES,
        CBT_INCOMING_FRIENDPVP_RESETSERIES,

        CBT_GET_BOSS_LEADERBOARD,

        CBT_TEAM_CREATE,
        CBT_TEAM_APPROVE,
        CBT_TEAM_INVITE,
        CBT_TEAM_JOIN,
        CBT_TEAM_KICK,
        CBT_TEAM_REJECT,

        CBT_GET_TEAM_LEADERBOARD,
        CBT_GET_RECOMMENDED_TEAM_LIST,
        CBT_TEAM_LEAVE,
        CBT_TEAM_DISBAND,
        CBT_GET_TEAM_INFO,
        CBT_GET_MY_TEAM_MEMBER_INFO,
        CBT_TEAM_PROMOTE_LEADER,
        CBT_TEAM_SEARCH,
        CBT_TEAM_CHANGE_LOGO,
        CBT_TEAM_CHANGE_JOIN_METHOD,
        CBT_GET_TEAM_RANK,

        CBT_GET_TEAM_PENDING_LIST,

        CBT_INCOMING_TEAM_JOIN_ACCEPT,
        CBT_INCOMING_TEAM_JOIN_REJECT,
        CBT_INCOMING_TEAM_KICK,
        CBT_INCOMING_TEAM_DISBAND,
        CBT_INCOMING_TEAM_PROMOTE,
        CBT_INCOMING_TEAM_INVITE,

        CBT_CLAN_GETINFO,

        CBT_CLAN_CREATE,
        CBT_CLAN_DISBAND,
        CBT_CLAN_LEAVE,
        CBT_CLAN_LEADERBOARD,
        CBT_CLAN_UPDATE_LOGO,
        CBT_CLAN_UPDATE_NAME,
        CBT_CLAN_UPDATE_SLOGAN,
        CBT_CLAN_UPDATE_JOINMETHOD,
        CBT_CLAN_JOIN,
        CBT_CLAN_PENDINGLIST,
        CBT_CLAN_ACCEPT,
        CBT_CLAN_REJECT,
        CBT_CLAN_PROMOTE_LEADER,
        CBT_CLAN_PROMOTE,
        CBT_CLAN_DEMOTE,
        CBT_CLAN_KICK,
        CBT_CLAN_EXCHANGE,
        CBT_CLAN_SEARCH,
        CBT_CLAN_INVITE,
        CBT_GET_RECOMMENDED_CLAN_LIST,
        CBT_GET_MY_CLAN_MEMBER_INFO,

        CBT_INCOMING_CLAN_JOIN_ACCEPT,
        CBT_INCOMING_CLAN_JOIN_REJECT,
        CBT_INCOMING_CLAN_KICK,
        CBT_INCOMING_CLAN_DISBAND,
        CBT_INCOMING_CLAN_PROMOTE,
        CBT_INCOMING_CLAN_INVITE,
        CBT_INCOMING_CLAN_PROMOTE_LEADER,
        CBT_INCOMING_CLAN_DEMOTE,

        CBT_GET_CLAN_RANK,
        CBT_CUSTOM,
        CBT_GLOBALCHAT_STATUS,
    }

    /// <summary>
    /// The one ServerManager every method delegates to; null until InitMgr runs. Only IsLogin,
    /// AutoLogin and GetRoomLog test it for null, so any other member called before InitMgr throws
    /// a NullReferenceException.
    /// </summary>
    public static PrileTia.Nornelia.Net.ServerManager serverMgr = null;

    /// <summary>
    /// InitMgr assigns a fresh FriendPvpRequest on every call; no other code in this class writes
    /// it, so between init calls it holds whatever callers last set.
    /// </summary>
    public static FriendPvpRequest FriendPvpTarget { get; set; }

    /// <summary>
    /// Reads through to the manager on every access, so it always shows the current chat connection
    /// state and throws if InitMgr has not run.
    /// </summary>
    public static bool ChatServerOnline { get { return serverMgr.ChatServerOnline; } }

    /// <summary>
    /// Returns the dictionary given by the manager's HeavenHeroesUnlockedInfo property, keyed by
    /// hero id; no copy is made at this level.
    /// </summary>
    public static Dictionary<int, HeroInfo.HeroUnlockConditions> HeavenHeroUnlockInfo
    {
        get { return serverMgr.HeavenHeroesUnlockedInfo; }
    }

    /// <summary>
    /// Same pass-through as HeavenHeroUnlockInfo, for the Hell faction's unlock conditions.
    /// </summary>
    public static Dictionary<int, HeroInfo.HeroUnlockConditions> HellHeroUnlockInfo
    {
        get { return serverMgr.HellHeroesUnlockedInfo; }
    }
    /// <summary>
    /// One-shot table. Each list holds the callbacks queued by request methods in the order they
    /// were queued, and DoCallbacks removes every entry of a type as it calls it. InitMgr creates
    /// it; before that it is null. The public setter lets outside code replace the whole table.
    /// </summary>
    public static Dictionary<CallbackType, List<CallbackObj>> RemoveOnCallbackDictionary { get; set; }
    /// <summary>
    /// Persistent table filled by the ListenTo methods. Each entry runs on every event of its type
    /// until it is removed with bRemove true or until FreeMgr clears the table.
    /// </summary>
    public static Dictionary<CallbackType, List<CallbackObj>> CallbackDictionary { get; set; }

    /// <summary>
    /// Checks the name with Utilities.IsValidUsername and logs a rejected name at debug level.
    /// Register, UpgradeGuestAcc and RegisterGTokenAccount use a false result to fail locally with
    /// S_ERR_BAD_USERNAME, without contacting the server.
    /// </summary>
    static bool _CheckUsername(string _string)
    {
        if (!PrileTia.Nornelia.Util.Utilities.IsValidUsername(_string))
        {
            Logger.DebugFormat("Invalid username: {0}", _string);
            return false;
        }
        return true;
    }

    static bool _CheckEmail(string _string)
    {
        if (!PrileTia.Nornelia.Util.Utilities.IsValidEmail(_string))
        {
            Logger.DebugFormat("Invalid email: {0}", _string);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Queues a callback to run once, on the next dispatch of _Id. A null callback is dropped, so a
    /// request sent without a callback still goes out but nobody is told the result. Duplicates are
    /// kept: queuing the same delegate twice makes it run twice on the next event of that type.
    /// </summary>
    static void AddToRemoveOnCallbackDictionary(CallbackType _Id, GameClientMgrCallback _callback, object _callbackParm)
    {
        if (_callback == null)
            return;

        // The list is created on first use, so a type nobody has requested has no entry, and
        // DoCallbacks skips it through its ContainsKey test.
        if (!RemoveOnCallbackDictionary.ContainsKey(_Id))
            RemoveOnCallbackDictionary[_Id] = new List<CallbackObj>();

        // Appending keeps callbacks first-in, first-out. For example, two Login calls made before
        // any reply put both delegates under CBT_LOGIN, and the first login event runs both with
        // that one result.
        RemoveOnCallbackDictionary[_Id].Add(new CallbackObj(_callback, _callbackParm));
    }

    /// <summary>
    /// Adds or removes a persistent listener for _Id. With bRemove false the delegate and its
    /// parameter are appended even if already present. With bRemove true only the first entry whose
    /// delegate equals _callback is removed, and _callbackParm is ignored. A null callback does
    /// nothing in either mode.
    /// </summary>
    static void AddToCallbackDictionary(CallbackType _Id, GameClientMgrCallback _callback, object _callbackParm, bool bRemove)
    {
        if (_callback == null)
            return;

        // The list is created even for a removal, so removing from a type that never had listeners
        // leaves an empty list behind and finds nothing to remove.
        if (!CallbackDictionary.ContainsKey(_Id))
            CallbackDictionary[_Id] = new List<CallbackObj>();

        if (bRemove)
        {
            // Delegate equality compares the target object and the method. A lambda written again
            // at the removal site compiles to a different method and will not match the one that
            // was added, so callers should keep the delegate they registered.
            int _index = CallbackDictionary[_Id].FindIndex(x => x.callback == _callback);
            // A negative index means no match, and the call then changes nothing. One call removes
            // one copy, so a delegate added twice needs two removals.
            if (_index >= 0)
                CallbackDictionary[_Id].RemoveAt(_index);
        }
        else
        {
            CallbackDictionary[_Id].Add(new CallbackObj(_callback, _callbackParm));
        }
    }

    /// <summary>
    /// Delivers one event of type _Id: first every queued one-shot callback, then every persistent
    /// listener, each with the same _Result and _Obj plus the parameter stored with it. Request
    /// methods also call it directly to report a local validation failure. That report reaches
    /// persistent listeners and any other one-shot callbacks queued for the type, not only the
    /// caller's.
    /// </summary>
    static void DoCallbacks(CallbackType _Id, ServerResult _Result, object _Obj)
    {
        if (RemoveOnCallbackDictionary.ContainsKey(_Id))
        {
            // Each entry is taken off the list before it is called, so an entry whose callback
            // throws is already consumed. The exception then leaves the later entries queued for
            // the next event. The loop runs until the list is empty, so a one-shot callback queued
            // for this same type during dispatch also runs in this pass.
            while (RemoveOnCallbackDictionary[_Id].Count > 0)
            {
                CallbackObj _fun = RemoveOnCallbackDictionary[_Id][0];
                RemoveOnCallbackDictionary[_Id].RemoveAt(0);

                _fun.callback(_Result, _Obj, _fun.callbackParam);
            }
        }

        // Persistent listeners always run after every one-shot callback of the same event has
        // returned.
        if (CallbackDictionary.ContainsKey(_Id))
        {
            // Count is read again on each pass, so a listener added during dispatch is called in
            // this same pass. Removing an entry at or before the current index shifts later
            // entries down, so the listener that moved into that slot is skipped for this event.
            for (int i = 0; i < CallbackDictionary[_Id].Count; i++)
            {
                CallbackObj _fun = CallbackDictionary[_Id][i];

                _fun.callback(_Result, _Obj, _fun.callbackParam);
            }
        }
    }

    /// <summary>
    /// Drops every one-shot and persistent callback. A request still in flight later dispatches to
    /// empty lists, so its caller is never notified.
    /// </summary>
    static void CleanUpCallback()
    {
        CallbackDictionary.Clear();
        RemoveOnCallbackDictionary.Clear();
    }

    #region GETTING DATE FROM SERVER

    /// <summary>
    /// Each On...Callback below is subscribed to one ServerManager event in InitMgr and forwards
    /// that event's result and payload to DoCallbacks under one CallbackType. Handler and event
    /// names do not always match, so InitMgr is the place to look up which event feeds which type.
    /// </summary>
    static void OnDisconnectCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_DISCONNECT, result, obj);
    }
    /// <summary>
    /// Serves both Login and LoginAsGuest, because both queue under CBT_LOGIN. A reply to either
    /// one therefore runs the queued callbacks of both.
    /// </summary>
    static void OnLoginCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_LOGIN, result, obj);
    }
    
    /// <summary>
    /// Completes LoginChatServer requests. Chat login reports under its own type, so callbacks
    /// waiting on CBT_LOGIN are not run by it.
    /// </summary>
    static void OnLoginChatCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_LOGIN_CHAT, result, obj);
    }

    /// <summary>
    /// No request method queues CBT_CHAT_ERROR, so these events reach only listeners added through
    /// ListenToChatServerError.
    /// </summary>
    static void OnChatServerErrorCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_CHAT_ERROR, result, obj);
    }

    /// <summary>
    /// Dispatches under CBT_GOPLAY_LOGIN, not CBT_LOGIN_GTOKEN. LoginUsingGToken queues under this
    /// type when no account is logged in, and _onGtokenLogin reports failures under it, so success
    /// and failure reach the same callback.
    /// </summary>
    static void OnLoginGTokenCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_GOPLAY_LOGIN, result, obj);
    }

    /// <summary>
    /// Dispatches under CBT_GOPLAY_REGISTER, the type RegisterGTokenAccount queues under and
    /// _onGtokenRgister reports failures under when no account is logged in.
    /// </summary>
    static void OnRegisterGTokenCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_GOPLAY_REGISTER, result, obj);
    }

    /// <summary>
    /// Dispatches under CBT_BIND_GOPLAY. BindGTokenToAccount queues under this type, and so do the
    /// GToken login and register paths when a non-guest session is already open.
    /// </summary>
    static void OnGTokenBindCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_BIND_GOPLAY, result, obj);
    }

    /// <summary>
    /// Completes LoginUsingExternal, including the Facebook and GPGS branches of AutoLogin.
    /// </summary>
    static void OnLoginExternalCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_LOGIN_EXTERNAL, result, obj);
    }
    /// <summary>
    /// Completes BindExternal; the manager event it is subscribed to is
    /// OnBindSocialAccountCallback.
    /// </summary>
    static void OnBindExternalCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_BIND_EXTERNAL, result, obj);
    }
    /// <summary>
    /// Completes UnbindExternal; it is subscribed to OnUnBindSocialAccountCallback.
    /// </summary>
    static void OnUnbindExternalCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_UNBIND_EXTERNAL, result, obj);
    }
    /// <summary>
    /// Completes both Register and UpgradeGuestAcc, because both queue under CBT_REGISTER.
    /// </summary>
    static void OnRegisterActualAccountCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_REGISTER, result, obj);
    }
    /// <summary>
    /// Completes RegisterAsGuest.
    /// </summary>
    static void OnRegisterGuestAccountCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_REGISTER_GUEST, result, obj);
    }
    static void OnRegisterGTokenAccountCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_REGISTER_GTOKEN, result, obj);
    }
    static void OnUpgradeGuestAccountCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_UPGRADE_GUEST, result, obj);
    }
    static void OnClanMemberInfoUpdatedCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_UPDATED_CLANMEMBERINFO, result, obj);
    }
    /// <summary>
    /// The CBT_UPDATED_ handlers report pushed changes to the local player's data. No request
    /// method queues these types by name; listeners for them are added through
    /// ListenToPlayerStatsChange, which accepts any CallbackType.
    /// </summary>
    static void OnPlayerProfileUpdatedCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_UPDATED_PLAYER_PROFILE, result, obj);
    }
    static void OnPlayerInfoUpdatedCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_UPDATED_PLAYER_INFO, result, obj);
    }
    static void OnHistoryRecordUpdatedCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_UPDATED_PLAYER_HISTORY, result, obj);
    }
    static void OnGameInfoUpdatedCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_UPDATED_PLAYER_GAMEINFO, result, obj);
    }
    static void OnUserInfoUpdatedCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_UPDATED_PLAYER_USERINFO, result, obj);
    }
    static void OnFriendListUpdatedCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_UPDATED_FRIENDLIST, result, obj);
    }
    /// <summary>
    /// Subscribed to the manager's OnTeamMemberInfoUpdateCallback; dispatches under
    /// CBT_UPDATED_TEAM_MEMBERINFO.
    /// </summary>
    static void OnTeamMemberInfoUpdateCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_UPDATED_TEAM_MEMBERINFO, result, obj);
    }
    /// <summary>
    /// Completes ResetPassword. The account handlers that follow each pair with one Change... or
    /// VerifyEmail request method of the same type.
    /// </summary>
    static void OnResetPasswordCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_RESET_PASS, result, obj);
    }
    static void OnChangeNicknameCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_MOD_NICK, result, obj);
    }
    static void OnChangeEmailCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_MOD_EMAIL, result, obj);
    }
    static void OnVerifyEmailCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_VERIFY_EMAIL, result, obj);
    }
    static void OnChangePasswordCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_MOD_PASS, result, obj);
    }
    static void OnChangePortraitCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_MOD_PORTRAIT, result, obj);
    }
    static void OnChangeSkinCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_MOD_SKIN, result, obj);
    }
    static void OnChangeAvatarCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_MOD_AVATAR, result, obj);
    }
    /// <summary>
    /// The three price handlers match the three cases of GetPriceInfo. An item type with no case
    /// there never has a callback queued for any of them.
    /// </summary>
    static void OnGetLatestPrice_HeroCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_GET_PRICEINFO_HERO, result, obj);
    }
    static void OnGetLatestPrice_PortraitCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_GET_PRICEINFO_PORTRAIT, result, obj);
    }
    static void OnGetLatestPrice_ItemCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_GET_PRICEINFO_ITEM, result, obj);
    }
    /// <summary>
    /// Completes BuyIAP; the handler's name spells CallBack with a capital B, unlike its
    /// neighbours.
    /// </summary>
    static void OnBuyIAPCallBack(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_BUY_IAP, result, obj);
    }
    /// <summary>
    /// The hero, skin and portrait purchase handlers match the three cases of BuyItem.
    /// </summary>
    static void OnBuyHeroCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_BUY_HERO, result, obj);
    }
    static void OnBuySkinCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_BUY_SKIN, result, obj);
    }
    static void OnBuyPortraitCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_BUY_PORTRAIT, result, obj);
    }
    /// <summary>
    /// Completes AddToWishlist; the removal handler below completes RemoveFromWishlist.
    /// </summary>
    static void OnAddToWishlistCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_WISHLIST_ADD, result, obj);
    }
    static void OnRemoveFromWishlistCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_WISHLIST_REMOVE, result, obj);
    }
    /// <summary>
    /// Completes OverwriteDeck; the handler below completes RemoveDeck.
    /// </summary>
    static void OnOverwriteDeckCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_DECK_OVERWRITE, result, obj);
    }
    static void OnRemoveDeckCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_DECK_REMOVE, result, obj);
    }

    /// <summary>
    /// Unlock notices pushed by the server have no request method; listeners come from
    /// ListenToIncomingUnlockHeroes.
    /// </summary>
    static void OnIncomingUnlockHeroesCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_INCOMING_UNLOCK, result, obj);
    }

    /// <summary>
    /// Completes GiftItem, sent by this player to another user.
    /// </summary>
    static void OnGiftItemCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_GIFT_ITEM, result, obj);
    }
    /// <summary>
    /// Completes ReceiveGift, which claims a gift by its position; ReceiveGiftById below has its
    /// own type.
    /// </summary>
    static void OnReceiveGiftCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_RECEIVE_GIFT, result, obj);
    }

    static void OnReceiveGiftByIdCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_RECEIVE_GIFT_BY_ID, result, obj);
    }

    /// <summary>
    /// Completes SearchUser.
    /// </summary>
    static void OnSearchUserCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_SEARCH_USER, result, obj);
    }
    /// <summary>
    /// Completes AddFriend.
    /// </summary>
    static void OnAddFriendCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_FRIEND_ADD, result, obj);
    }
    static void OnRemoveFriendCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_FRIEND_REMOVE, result, obj);
    }
    static void OnFriendReqAcceptCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_FRIEND_ACCEPT, result, obj);
    }

    static void OnFriendReqRejectCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_FRIEND_REJECT, result, obj);
    }
    /// <summary>
    /// Completes GetFbFriends under CBT_FRIEND_FBADD.
    /// </summary>
    static void OnGetFbFriendsCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_FRIEND_FBADD, result, obj);
    }
    /// <summary>
    /// Logs the raw payload at debug level before passing it on to CBT_INCOMING_FRIEND_ACCEPT
    /// listeners.
    /// </summary>
    static void OnIncomingFriendReqAcceptCallback(ServerResult result, object obj)
    {
        Logger.DebugFormat("Client::OnHandleAcceptFReq: {0}", obj);

        DoCallbacks(CallbackType.CBT_INCOMING_FRIEND_ACCEPT, result, obj);

    }

    static void OnIncomingFriendReqRejectCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_INCOMING_FRIEND_REJECT, result, obj);

        // Logged after the dispatch, so if a callback throws this line is not written.
        Logger.DebugFormat("Client::OnHandleRejectFReq: {0}", obj);
    }

    /// <summary>
    /// Completes GetChatRooms.
    /// </summary>
    static void OnGetChatRoomsCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_GET_CHATROOM, result, obj);
    }
    static void OnSendChatMessageCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_SEND_CHATMSG, result, obj);
    }

    static void OnSendRoomMessageCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_SEND_ROOMMSG, result, obj);
    }

    /// <summary>
    /// Private messages pushed by the server; listeners come from ListenToIncomingChatMessage.
    /// </summary>
    static void OnIncomingChatMessageCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_CHATMSG_RECEIVE, result, obj);
    }

    /// <summary>
    /// Room messages pushed by the server; listeners come from ListenToIncomingRoomMessage.
    /// </summary>
    static void OnIncomingRoomMessageCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_ROOMMSG_RECEIVE, result, obj);
    }
    static void OnJoinRoomCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_JOIN_ROOM, result, obj);
    }

    static void OnExitRoomCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_EXIT_ROOM, result, obj);
    }

    /// <summary>
    /// A friend request from another user; listeners come from ListenToIncomingFriendRequest.
    /// </summary>
    static void OnIncomingFriendRequestCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_INCOMING_FRIEND_ADD, result, obj);
    }

    static void OnIncomingFriendRemoveCallback(ServerResult result, object obj)
    {
        // Logs the payload before dispatching, as the accept handler above does.
        Logger.DebugFormat("Client::OnHandleIncomingRemoveNotice: {0}", obj);
        DoCallbacks(CallbackType.CBT_INCOMING_FRIEND_REMOVE, result, obj);
    }
    static void OnIncomingFriendWishCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_INCOMING_FRIEND_WISH, result, obj);
    }

    static void OnIncomingFriendGiftCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_INCOMING_FRIEND_GIFT, result, obj);
    }
    /// <summary>
    /// Presence changes use CBT_FRIEND_ONLINE and CBT_FRIEND_OFFLINE, without the INCOMING prefix
    /// that the other pushed friend events carry.
    /// </summary>
    static void OnIncomingFriendOnlineCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_FRIEND_ONLINE, result, obj);
    }
    static void OnIncomingFriendOfflineCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_FRIEND_OFFLINE, result, obj);
    }

    static void OnGetPvpRoomsCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_GET_PVPROOM, result, obj);
    }
    /// <summary>
    /// GetLeaderboard and GetLeaderboard_Month both queue under CBT_GET_LEADERBOARD, so callbacks
    /// from either are run by this handler.
    /// </summary>
    static void OnGetLeaderboardCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_GET_LEADERBOARD, result, obj);
    }
    /// <summary>
    /// Completes GetLeaderboard_World.
    /// </summary>
    static void OnGetLeaderboardWorldCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_GET_LEADERBOARD_WORLD, result, obj);
    }
    /// <summary>
    /// Dispatches CBT_GET_LEADERBOARD_MONTH. GetLeaderboard_Month queues under CBT_GET_LEADERBOARD
    /// instead, so its callback is run by the plain leaderboard handler, not by this one.
    /// </summary>
    static void OnGetLeaderboardMonthCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_GET_LEADERBOARD_MONTH, result, obj);
    }
    /// <summary>
    /// Completes GetLeaderboard_Friend.
    /// </summary>
    static void OnGetFriendLeaderboardCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_GET_LEADERBOARD_FRIEND, result, obj);
    }
    /// <summary>
    /// The four FriendPvp handlers report replies to this player's own invite, cancel, accept and
    /// reject requests.
    /// </summary>
    static void OnFriendPvpInviteCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_FRIENDPVP_INVITE, result, obj);
    }
    static void OnFriendPvpCancelCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_FRIENDPVP_CANCEL, result, obj);
    }
    static void OnFriendPvpAcceptCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_FRIENDPVP_ACCEPT, result, obj);
    }
    static void OnFriendPvpRejectCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_FRIENDPVP_REJECT, result, obj);
    }
    /// <summary>
    /// The INCOMING FriendPvp handlers carry actions taken by the other player; listeners come from
    /// the matching ListenToIncomingFriendPvp methods.
    /// </summary>
    static void OnIncomingFriendPvpInviteCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_INCOMING_FRIENDPVP_INVITE, result, obj);
    }
    static void OnIncomingFriendPvpCancelCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_INCOMING_FRIENDPVP_CANCEL, result, obj);
    }
    static void OnIncomingFriendPvpAcceptCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_INCOMING_FRIENDPVP_ACCEPT, result, obj);
    }
    static void OnIncomingFriendPvpRejectCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_INCOMING_FRIENDPVP_REJECT, result, obj);
    }
    /// <summary>
    /// A PvP rejection not tied to a friend invite; listeners come from ListenToIncomingPvpReject.
    /// </summary>
    static void OnIncomingPvpRejectCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_INCOMING_PVP_REJECT, result, obj);
    }
    static void OnIncomingFriendPvpResetSeriesCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_INCOMING_FRIENDPVP_RESETSERIES, result, obj);
    }
    
    static void OnDeclineMatchCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_DECLINE_MATCH, result, obj);
    }
    static void OnAcceptMatchCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_ACCEPT_MATCH, result, obj);
    }

    /// <summary>
    /// Pushed battle rewards; listeners come from ListenToIncomingBattleReward.
    /// </summary>
    static void OnIncomingBattleRewardCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_INCOMING_BATTLE_REWARD, result, obj);
    }
    /// <summary>
    /// Completes AddBattleReward; the handler below completes SpinBattleReward.
    /// </summary>
    static void OnAddBattleRewardCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_ADD_BATTLE_REWARD, result, obj);
    }
    static void OnSpinBattleRewardCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_SPIN_BATTLE_REWARD, result, obj);
    }

    /// <summary>
    /// Completes UnlockHero.
    /// </summary>
    static void OnUnlockHeroCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_UNLOCK_HERO, result, obj);
    }

    static void OnGetUnlockConditionsCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_UNLOCK_GETCOND, ServerResult.S_OK, null);
    }

    /// <summary>
    /// Discards the event's result and payload and reports S_OK with a null payload, so
    /// CompletePVELevel callbacks are told of success whatever the server reported, and receive no
    /// data.
    /// </summary>
    static void OnCompletePVELevelCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_SAVE_PVEPROGRESS, ServerResult.S_OK, null);
    }
    /// <summary>
    /// Same rewrite to S_OK and null, for SaveTutorialProgress callbacks.
    /// </summary>
    static void OnCompleteSaveTutorialCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_SAVE_TUTORIAL_PROGRESS, ServerResult.S_OK, null);
    }
    /// <summary>
    /// Same rewrite to S_OK and null, for LogPVE callbacks.
    /// </summary>
    static void OnLogPVECallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_LOG_PVE, ServerResult.S_OK, null);
    }

    /// <summary>
    /// Same rewrite to S_OK and null, so CustomMessage callbacks never see the server's reply
    /// payload.
    /// </summary>
    static void OnCustomMessageCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_CUSTOM, ServerResult.S_OK, null);
    }

    /// <summary>
    /// The four GetUser handlers complete GetUserInfo requests. That method queues under whichever
    /// type it is given, so these types must match its switch cases.
    /// </summary>
    static void OnGetPlayerProfileCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_GET_USER_PROFILE, result, obj);
    }
    static void OnGetPlayerInfoCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_GET_USER_INFO, result, obj);
    }
    static void OnGetHistoryRecordCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_GET_USER_HISTORY, result, obj);
    }

    static void OnGetPlayerGameInfoCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_GET_USER_GAMEINFO, result, obj);
    }

    /// <summary>
    /// Also writes a Unity log line for every spawn event before dispatching.
    /// </summary>
    static void OnSpawnHeroCallback(ServerResult result, object obj)
    {
        Debug.Log("GameClientMgr::OnSpawnHeroCallback");
        DoCallbacks(CallbackType.CBT_SPAWN_HERO, result, obj);
    }
    /// <summary>
    /// The three donation handlers complete GetDonationRewardList, SendDonation and
    /// GetDonationSummary; unlike most handlers they name their second argument payload.
    /// </summary>
    static void OnGetDonationRewardListCallback(ServerResult result, object payload)
    {
        DoCallbacks(CallbackType.CBT_GET_DONATIONRL, result, payload);
    }
    static void OnSendDonationCallback(ServerResult result, object payload)
    {
        DoCallbacks(CallbackType.CBT_SEND_DONATION, result, payload);
    }
    static void OnGetDonationSummaryCallback(ServerResult result, object payload)
    {
        DoCallbacks(CallbackType.CBT_GET_DONATIONSUM, result, payload);
    }
    /// <summary>
    /// Completes GetLiveMatches; the manager event is OnGetLiveMatches, with no Callback suffix.
    /// </summary>
    static void OnGetLiveMatchesCallback(ServerResult result, object payload)
    {
        DoCallbacks(CallbackType.CBT_GET_LIVEMATCHES, result, payload);
    }
    /// <summary>
    /// Completes GetBossList; the handler below completes GetBossLeaderboard.
    /// </summary>
    static void OnGetBossListCallback(ServerResult result, object payload)
    {
        DoCallbacks(CallbackType.CBT_GET_BOSSLIST, result, payload);
    }

    static void OnGetBossLeaderboardCallback(ServerResult result, object payload)
    {
        DoCallbacks(CallbackType.CBT_GET_BOSS_LEADERBOARD, result, payload);
    }

    /// <summary>
    /// The team handlers that follow each complete the team request method of the same type.
    /// </summary>
    static void OnCreateTeamCallback(ServerResult result, object payload)
    {
        DoCallbacks(CallbackType.CBT_TEAM_CREATE, result, payload);
    }
    /// <summary>
    /// CBT_GET_USER_TEAMMEMBERINFO is queued by GetUserInfo when it asks for another player's team
    /// data. The local player's own data goes through OnGetMyTeamMemberInfoCallback below.
    /// </summary>
    static void OnGetTeamMemberInfoCallback(ServerResult result, object payload)
    {
        DoCallbacks(CallbackType.CBT_GET_USER_TEAMMEMBERINFO, result, payload);
    }
    static void OnGetTeamInfoCallback(ServerResult result, object payload)
    {
        DoCallbacks(CallbackType.CBT_GET_TEAM_INFO, result, payload);
    }
    static void OnGetMyTeamMemberInfoCallback(ServerResult result, object payload)
    {
        DoCallbacks(CallbackType.CBT_GET_MY_TEAM_MEMBER_INFO, result, payload);
    }
    static void OnTeamJoinCallback(ServerResult result, object payload)
    {
        DoCallbacks(CallbackType.CBT_TEAM_JOIN, result, payload);
    }
    static void OnTeamApproveCallback(ServerResult result, object payload)
    {
        DoCallbacks(CallbackType.CBT_TEAM_APPROVE, result, payload);
    }
    static void OnTeamInviteCallback(ServerResult result, object payload)
    {
        DoCallbacks(CallbackType.CBT_TEAM_INVITE, result, payload);
    }
    static void OnTeamKickCallback(ServerResult result, object payload)
    {
        DoCallbacks(CallbackType.CBT_TEAM_KICK, result, payload);
    }
    static void OnTeamRejectCallback(ServerResult result, object payload)
    {
        DoCallbacks(CallbackType.CBT_TEAM_REJECT, result, payload);
    }
    static void OnTeamLeaveCallback(ServerResult result, object payload)
    {
        DoCallbacks(CallbackType.CBT_TEAM_LEAVE, result, payload);
    }
    static void OnTeamDisbandCallback(ServerResult result, object payload)
    {
        DoCallbacks(CallbackType.CBT_TEAM_DISBAND, result, payload);
    }
    static void OnGetTeamLeaderboardCallback(ServerResult result, object payload)
    {
        DoCallbacks(CallbackType.CBT_GET_TEAM_LEADERBOARD, result, payload);
    }
    static void OnGetRecommendedTeamListCallback(ServerResult result, object payload)
    {
        DoCallbacks(CallbackType.CBT_GET_RECOMMENDED_TEAM_LIST, result, payload);
    }
    static void OnTeamPromoteLeaderCallback(ServerResult result, object payload)
    {
        DoCallbacks(CallbackType.CBT_TEAM_PROMOTE_LEADER, result, payload);
    }
    static void OnTeamSearchCallback(ServerResult result, object payload)
    {
        DoCallbacks(CallbackType.CBT_TEAM_SEARCH, result, payload);
    }
    static void OnTeamChangeLogoCallback(ServerResult result, object payload)
    {
        DoCallbacks(CallbackType.CBT_TEAM_CHANGE_LOGO, result, payload);
    }
    static void OnTeamChangeJoinMethodCallback(ServerResult result, object payload)
    {
        DoCallbacks(CallbackType.CBT_TEAM_CHANGE_JOIN_METHOD, result, payload);
    }
    static void OnGetTeamRankCallback(ServerResult result, object payload)
    {
        DoCallbacks(CallbackType.CBT_GET_TEAM_RANK, result, payload);
    }

    static void OnGetTeamPendingListCallback(ServerResult result, object payload)
    {
        DoCallbacks(CallbackType.CBT_GET_TEAM_PENDING_LIST, result, payload);
    }

    /// <summary>
    /// The INCOMING team handlers carry team actions taken by other players; listeners come from
    /// the ListenToIncomingTeam methods.
    /// </summary>
    static void OnIncomingTeamAcceptCallback(ServerResult result, object payload)
    {
        DoCallbacks(CallbackType.CBT_INCOMING_TEAM_JOIN_ACCEPT, result, payload);
    }

    static void OnIncomingTeamRejectCallback(ServerResult result, object payload)
    {
        DoCallbacks(CallbackType.CBT_INCOMING_TEAM_JOIN_REJECT, result, payload);
    }

    static void OnIncomingTeamKickCallback(ServerResult result, object payload)
    {
        DoCallbacks(CallbackType.CBT_INCOMING_TEAM_KICK, result, payload);
    }

    static void OnIncomingTeamDisbandCallback(ServerResult result, object payload)
    {
        DoCallbacks(CallbackType.CBT_INCOMING_TEAM_DISBAND, result, payload);
    }

    static void OnIncomingTeamPromoteCallback(ServerResult result, object payload)
    {
        DoCallbacks(CallbackType.CBT_INCOMING_TEAM_PROMOTE, result, payload);
    }

    static void OnIncomingTeamInviteCallback(ServerResult result, object payload)
    {
        DoCallbacks(CallbackType.CBT_INCOMING_TEAM_INVITE, result, payload);
    }

    /// <summary>
    /// Completes GetClanInfo. The clan handlers that follow each complete the clan request method
    /// of the same type.
    /// </summary>
    static void OnGetClanInfoCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_CLAN_GETINFO, result, obj);
    }   
    static void OnChangeClanLogoCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_CLAN_UPDATE_LOGO, result, obj);
    }
    static void OnChangeClanNameCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_CLAN_UPDATE_NAME, result, obj);
    }
    static void OnChangeClanSloganCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_CLAN_UPDATE_SLOGAN, result, obj);
    }
    /// <summary>
    /// Completes the clan ChangeJoinMethod, not the team join-method change, which has its own
    /// handler above.
    /// </summary>
    static void OnChangeJoinMethodCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_CLAN_UPDATE_JOINMETHOD, result, obj);
    }
    static void OnClanCreateCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_CLAN_CREATE, result, obj);
    }
    static void OnClanDisbandCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_CLAN_DISBAND, result, obj);
    }
    static void OnClanLeaveCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_CLAN_LEAVE, result, obj);
    }
    static void OnGetClanLeaderboardCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_CLAN_LEADERBOARD, result, obj);
    }
    static void OnJoinClanCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_CLAN_JOIN, result, obj);
    }
    static void OnGetClanPendingListCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_CLAN_PENDINGLIST, result, obj);
    }
    static void OnAcceptJoinRequestCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_CLAN_ACCEPT, result, obj);
    }
    static void OnRejectJoinRequestCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_CLAN_REJECT, result, obj);
    }
    /// <summary>
    /// Completes GetUserInfo when it is called with CBT_GET_USER_CLANMEMBERINFO.
    /// </summary>
    static void OnGetClanMemberInfoCallback(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_GET_USER_CLANMEMBERINFO, result, obj);
    }
    /// <summary>
    /// This handler and the four after it carry no Callback suffix and are subscribed to manager
    /// events of the same short names, such as OnClanPromote.
    /// </summary>
    static void OnClanPromote(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_CLAN_PROMOTE, result, obj);
    }
    static void OnClanKick(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_CLAN_KICK, result, obj);
    }
    static void OnClanExchange(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_CLAN_EXCHANGE, result, obj);
    }
    static void OnClanPromoteLeader(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_CLAN_PROMOTE_LEADER, result, obj);
    }
    static void OnClanDemote(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_CLAN_DEMOTE, result, obj);
    }

    static void OnClanSearch(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_CLAN_SEARCH, result, obj);
    }
    static void OnGetRecommendClanList(ServerResult result, object obj)
    {
        DoCallbacks(CallbackType.CBT_GET_RECOMMENDED_CLAN_LIST, result, obj);
    }
    /// <summary>
    /// Completes GetMyClanMemberInfo for the local player, as opposed to GetUserInfo's lookup of
    /// another user.
    /// </summary>
    static void OnGetMyClanMemberInfoCallback(ServerResult result, object payload)
    {
        DoCallbacks(CallbackType.CBT_GET_MY_CLAN_MEMBER_INFO, result, payload);
    }
    /// <summary>
    /// The INCOMING clan handlers carry clan actions taken by other players; listeners come from
    /// the ListenToIncomingClan methods.
    /// </summary>
    static void OnIncomingClanAcceptCallback(ServerResult result, object payload)
    {
        DoCallbacks(CallbackType.CBT_INCOMING_CLAN_JOIN_ACCEPT, result, payload);
    }
    static void OnIncomingClanRejectCallback(ServerResult result, object payload)
    {
        DoCallbacks(CallbackType.CBT_INCOMING_CLAN_JOIN_REJECT, result, payload);
    }
    static void OnIncomingCLanKickCallback(ServerResult result, object payload)
    {
        DoCallbacks(CallbackType.CBT_INCOMING_CLAN_KICK, result, payload);
    }
    static void OnIncomingCLanDisbandCallback(ServerResult result, object payload)
    {
        DoCallbacks(CallbackType.CBT_INCOMING_CLAN_DISBAND, result, payload);
    }
    static void OnIncomingCLanPromoteCallback(ServerResult result, object payload)
    {
        DoCallbacks(CallbackType.CBT_INCOMING_CLAN_PROMOTE, result, payload);
    }
    static void OnIncomingCLanInviteCallback(ServerResult result, object payload)
    {
        DoCallbacks(CallbackType.CBT_INCOMING_CLAN_INVITE, result, payload);
    }
    static void OnIncomingCLanPromoteLeaderCallback(ServerResult result, object payload)
    {
        DoCallbacks(CallbackType.CBT_INCOMING_CLAN_PROMOTE_LEADER, result, payload);
    }
    static void OnIncomingCLanDemoteCallback(ServerResult result, object payload)
    {
        DoCallbacks(CallbackType.CBT_INCOMING_CLAN_DEMOTE, result, payload);
    }
    /// <summary>
    /// Completes ClanInvite, sent by this player.
    /// </summary>
    static void OnClanInviteCallback(ServerResult result, object payload)
    {
        DoCallbacks(CallbackType.CBT_CLAN_INVITE, result, payload);
    }


    /// <summary>
    /// Completes GetClanRank.
    /// </summary>
    static void OnGetClanRankCallback(ServerResult result, object payload)
    {
        DoCallbacks(CallbackType.CBT_GET_CLAN_RANK, result, payload);
    }




    /// <summary>
    /// Completes GetGlobalChatStatus.
    /// </summary>
    static void OnGetGlobalChatStatusCallback(ServerResult result, object payload)
    {
        DoCallbacks(CallbackType.CBT_GLOBALCHAT_STATUS, result, payload);
    }


    #endregion

    #region INIT

    /// <summary>
    /// Must run before any other member. Keeps the first ServerManager it receives: a later call
    /// with another manager leaves serverMgr unchanged but subscribes every handler to the kept
    /// manager again, so each of its events then dispatches once per subscription. It also replaces
    /// FriendPvpTarget, creates fresh empty callback tables and hooks the GoPlay SDK events. If the
    /// first call passes null, serverMgr stays null and the first subscription throws.
    /// </summary>
    public static void InitMgr(PrileTia.Nornelia.Net.ServerManager _serverMgr)
    {
        // FreeMgr never resets this field, so a call after FreeMgr also reattaches to the old
        // manager rather than the one passed in.
        if (serverMgr == null)
        {
            serverMgr = _serverMgr;
        }

        FriendPvpTarget = new FriendPvpRequest();

        // Each += adds one subscription. FreeMgr removes the same handlers one for one, so any
        // handler added here needs a matching -= there, or it keeps dispatching after FreeMgr.
        serverMgr.OnDisconnectCallback += OnDisconnectCallback;
        serverMgr.OnLoginCallback += OnLoginCallback;
        serverMgr.OnLoginChatServerCallback += OnLoginChatCallback;
        serverMgr.OnChatServerErrorCallback += OnChatServerErrorCallback;
        serverMgr.OnLoginGTokenCallback += OnLoginGTokenCallback;
        serverMgr.OnRegisterGTokenCallback += OnRegisterGTokenCallback;
        serverMgr.OnLoginExternalCallback += OnLoginExternalCallback;
        serverMgr.OnBindSocialAccountCallback += OnBindExternalCallback;
        serverMgr.OnUnBindSocialAccountCallback += OnUnbindExternalCallback;
        serverMgr.OnRegisterActualAccountCallback += OnRegisterActualAccountCallback;
        serverMgr.OnRegisterGuestAccountCallback += OnRegisterGuestAccountCallback;
        serverMgr.OnRegisterGTokenAccountCallback += OnRegisterGTokenAccountCallback;
        serverMgr.OnUpdateGuestAccountCallback += OnUpgradeGuestAccountCallback;
        serverMgr.OnClanMemberInfoUpdatedCallback += OnClanMemberInfoUpdatedCallback;
        serverMgr.OnPlayerProfileUpdatedCallback += OnPlayerProfileUpdatedCallback;
        serverMgr.OnPlayerInfoUpdatedCallback += OnPlayerInfoUpdatedCallback;
        serverMgr.OnHistoryRecordUpdatedCallback += OnHistoryRecordUpdatedCallback;
        serverMgr.OnGameInfoUpdatedCallback += OnGameInfoUpdatedCallback;
        serverMgr.OnUserInfoUpdatedCallback += OnUserInfoUpdatedCallback;
        serverMgr.OnFriendListUpdatedCallback += OnFriendListUpdatedCallback;

        serverMgr.OnTeamMemberInfoUpdateCallback += OnTeamMemberInfoUpdateCallback;

        serverMgr.OnResetPasswordCallback += OnResetPasswordCallback;
        serverMgr.OnChangeNicknameCallback += OnChangeNicknameCallback;
        serverMgr.OnChangeEmailCallback += OnChangeEmailCallback;
        serverMgr.OnVerifyEmailCallback += OnVerifyEmailCallback;
        serverMgr.OnChangePasswordCallback += OnChangePasswordCallback;
        serverMgr.OnChangePortraitCallback += OnChangePortraitCallback;
        serverMgr.OnChangeSkinCallback += OnChangeSkinCallback;
        serverMgr.OnChangeAvatarCallback += OnChangeAvatarCallback;

        serverMgr.OnGetLatestPrice_HeroCallback += OnGetLatestPrice_HeroCallback;
        serverMgr.OnGetLatestPrice_ItemCallback += OnGetLatestPrice_ItemCallback;
        serverMgr.OnGetLatestPrice_PortraitCallback += OnGetLatestPrice_PortraitCallback;
        serverMgr.OnBuyIAPCallback += OnBuyIAPCallBack;
        serverMgr.OnBuyPortraitCallback += OnBuyPortraitCallback;
        serverMgr.OnBuyHeroCallback += OnBuyHeroCallback;
        serverMgr.OnBuySkinCallback += OnBuySkinCallback;
        serverMgr.OnAddToWishlistCallback += OnAddToWishlistCallback;
        serverMgr.OnReceiveGiftCallback += OnReceiveGiftCallback;
        serverMgr.OnReceiveGiftByIdCallback += OnReceiveGiftByIdCallback;
        serverMgr.OnRemoveFromWishlistCallback += OnRemoveFromWishlistCallback;

        serverMgr.OnOverwriteDeckCallback += OnOverwriteDeckCallback;
        serverMgr.OnRemoveDeckCallback += OnRemoveDeckCallback;

        serverMgr.OnIncomingUnlockHeroesCallback += OnIncomingUnlockHeroesCallback;
        serverMgr.OnUnlockHeroCallback += OnUnlockHeroCallback;

        serverMgr.OnCompletePVELevelCallback += OnCompletePVELevelCallback;
        serverMgr.OnCompleteTutorialLevelCallback += OnCompleteSaveTutorialCallback;
        serverMgr.OnLogPVECallback += OnLogPVECallback;

        serverMgr.OnCustomMessageCallback += OnCustomMessageCallback;

        serverMgr.OnSearchUserCallback += OnSearchUserCallback;

        serverMgr.OnGetPlayerProfileCallback += OnGetPlayerProfileCallback;
        serverMgr.OnGetPlayerInfoCallback += OnGetPlayerInfoCallback;
        serverMgr.OnGetHistoryRecordCallback += OnGetHistoryRecordCallback;
        serverMgr.OnGetGameInfoCallback += OnGetPlayerGameInfoCallback;

        serverMgr.OnGiftItemCallback += OnGiftItemCallback;

        serverMgr.OnAddFriendCallback += OnAddFriendCallback;
        serverMgr.OnRemoveFriendCallback += OnRemoveFriendCallback;

        serverMgr.OnFriendReqAcceptCallback += OnFriendReqAcceptCallback;
        serverMgr.OnFriendReqRejectCallback += OnFriendReqRejectCallback;

        serverMgr.OnGetFbFriendsCallback += OnGetFbFriendsCallback;
        serverMgr.OnIncomingFriendReqAcceptCallback += OnIncomingFriendReqAcceptCallback;
        serverMgr.OnIncomingFriendReqRejectCallback += OnIncomingFriendReqRejectCallback;

        serverMgr.OnGetChatRoomsCallback += OnGetChatRoomsCallback;

        serverMgr.OnJoinRoomCallback += OnJoinRoomCallback;
        serverMgr.OnExitRoomCallback += OnExitRoomCallback;

        serverMgr.OnSendChatMessageCallback += OnSendChatMessageCallback;

        serverMgr.OnSendRoomMessageCallback += OnSendRoomMessageCallback;

        serverMgr.OnIncomingChatMessageCallback += OnIncomingChatMessageCallback;
        serverMgr.OnIncomingRoomMessageCallback += OnIncomingRoomMessageCallback;
        serverMgr.OnIncomingFriendRequestCallback += OnIncomingFriendRequestCallback;
        serverMgr.OnIncomingFriendRemoveCallback += OnIncomingFriendRemoveCallback;

        serverMgr.OnIncomingFriendWishCallback += OnIncomingFriendWishCallback;
        serverMgr.OnIncomingFriendGiftCallback += OnIncomingFriendGiftCallback;
        serverMgr.OnIncomingFriendOnlineCallback += OnIncomingFriendOnlineCallback;
        serverMgr.OnIncomingFriendOfflineCallback += OnIncomingFriendOfflineCallback;

        serverMgr.OnGetLeaderboardCallback += OnGetLeaderboardCallback;
        serverMgr.OnGetLeaderboardWorldCallback += OnGetLeaderboardWorldCallback;
        serverMgr.OnGetLeaderboardMonthCallback += OnGetLeaderboardMonthCallback;
        serverMgr.OnGetFriendLeaderboardCallback += OnGetFriendLeaderboardCallback;

        serverMgr.OnGetPvpRoomsCallback += OnGetPvpRoomsCallback;
        serverMgr.OnFriendPvpInviteCallback += OnFriendPvpInviteCallback;
        serverMgr.OnFriendPvpCancelCallback += OnFriendPvpCancelCallback;
        serverMgr.OnFriendPvpAcceptCallback += OnFriendPvpAcceptCallback;
        serverMgr.OnFriendPvpRejectCallback += OnFriendPvpRejectCallback;
        serverMgr.OnIncomingFriendPvpInviteCallback += OnIncomingFriendPvpInviteCallback;
        serverMgr.OnIncomingFriendPvpCancelCallback += OnIncomingFriendPvpCancelCallback;
        serverMgr.OnIncomingFriendPvpAcceptCallback += OnIncomingFriendPvpAcceptCallback;
        serverMgr.OnIncomingFriendPvpRejectCallback += OnIncomingFriendPvpRejectCallback;
        serverMgr.OnIncomingFriendPvpResetSeriesCallback += OnIncomingFriendPvpResetSeriesCallback;
        serverMgr.OnIncomingPvpRejectCallback += OnIncomingPvpRejectCallback;

        serverMgr.OnIncomingBattleRewardCallback += OnIncomingBattleRewardCallback;
        serverMgr.OnAddBattleRewardCallback += OnAddBattleRewardCallback;
        serverMgr.OnSpinBattleRewardCallback += OnSpinBattleRewardCallback;

        serverMgr.OnSpawnCallback += OnSpawnHeroCallback;


        serverMgr.OnGetDonationRewardListCallback += OnGetDonationRewardListCallback;
        serverMgr.OnSendDonationCallback += OnSendDonationCallback;
        serverMgr.OnGetDonationSummaryCallback += OnGetDonationSummaryCallback;

        serverMgr.OnGetLiveMatches += OnGetLiveMatchesCallback;

        serverMgr.OnGTokenBindCallback += OnGTokenBindCallback;

        serverMgr.OnGetBossListCallback += OnGetBossListCallback;
        serverMgr.OnGetBossLeaderboardCallback += OnGetBossLeaderboardCallback;

        serverMgr.OnCreateTeamCallback += OnCreateTeamCallback;
        serverMgr.OnGetTeamInfoCallback += OnGetTeamInfoCallback;
        serverMgr.OnGetTeamMemberInfoCallback += OnGetTeamMemberInfoCallback;
        serverMgr.OnGetMyTeamMemberInfoCallback += OnGetMyTeamMemberInfoCallback;

        serverMgr.OnGetTeamLeaderBoardCallback += OnGetTeamLeaderboardCallback;
        serverMgr.OnGetRecommendedTeamListCallback += OnGetRecommendedTeamListCallback;
        serverMgr.OnGetTeamRankCallback += OnGetTeamRankCallback;

        serverMgr.OnTeamJoinCallback += OnTeamJoinCallback;
        serverMgr.OnTeamApproveCallback += OnTeamApproveCallback;
        serverMgr.OnTeamInviteCallback += OnTeamInviteCallback;
        serverMgr.OnTeamDisbandCallback += OnTeamDisbandCallback;
        serverMgr.OnTeamKickCallback += OnTeamKickCallback;
        serverMgr.OnTeamLeaveCallback += OnTeamLeaveCallback;
        serverMgr.OnTeamRejectCallback += OnTeamRejectCallback;
        serverMgr.OnTeamPromoteLeaderCallback += OnTeamPromoteLeaderCallback;
        serverMgr.OnTeamSearchCallback += OnTeamSearchCallback;
        serverMgr.OnTeamChangeLogoCallback += OnTeamChangeLogoCallback;
        serverMgr.OnTeamChangeJoinMethodCallback += OnTeamChangeJoinMethodCallback;

        serverMgr.OnGetTeamPendingListCallback += OnGetTeamPendingListCallback;

        serverMgr.OnIncomingTeamJoinAcceptCallback += OnIncomingTeamAcceptCallback;
        serverMgr.OnIncomingTeamJoinRejectCallback += OnIncomingTeamRejectCallback;
        serverMgr.OnIncomingTeamKickCallback += OnIncomingTeamKickCallback;
        serverMgr.OnIncomingTeamDisbandCallback += OnIncomingTeamDisbandCallback;
        serverMgr.OnIncomingTeamPromoteCallback += OnIncomingTeamPromoteCallback;
        serverMgr.OnIncomingTeamInviteCallback += OnIncomingTeamInviteCallback;

        serverMgr.OnGetClanInfoCallback += OnGetClanInfoCallback;
        serverMgr.OnGetClanMemberInfoCallback += OnGetClanMemberInfoCallback;
        serverMgr.OnChangeClanLogoCallback += OnChangeClanLogoCallback;
        serverMgr.OnChangeClanNameCallback += OnChangeClanNameCallback;
        serverMgr.OnChangeClanSloganCallback += OnChangeClanSloganCallback;
        serverMgr.OnChangeJoinMethodCallback += OnChangeJoinMethodCallback;
        serverMgr.OnClanCreateCallback += OnClanCreateCallback;
        serverMgr.OnClanDisbandCallback += OnClanDisbandCallback;
        serverMgr.OnClanLeaveCallback += OnClanLeaveCallback;
        serverMgr.OnGetClanLeaderBoardCallback += OnGetClanLeaderboardCallback;
        serverMgr.OnJoinClanCallback += OnJoinClanCallback;
        serverMgr.OnGetClanPendingListCallback += OnGetClanPendingListCallback;
        serverMgr.OnAcceptJoinRequest += OnAcceptJoinRequestCallback;
        serverMgr.OnRejectJoinRequest += OnRejectJoinRequestCallback;
        serverMgr.OnClanPromote += OnClanPromote;
        serverMgr.OnClanKick += OnClanKick;
        serverMgr.OnClanExchange += OnClanExchange;
        serverMgr.OnClanPromoteLeader += OnClanPromoteLeader;
        serverMgr.OnClanDemote += OnClanDemote;
        serverMgr.OnClanSearch += OnClanSearch;
        serverMgr.OnGetRecommendedClanListCallback += OnGetRecommendClanList;
        serverMgr.OnGetMyClanMemberInfoCallback += OnGetMyClanMemberInfoCallback;
        serverMgr.OnIncomingClanJoinAcceptCallback += OnIncomingClanAcceptCallback;
        serverMgr.OnIncomingClanJoinRejectCallback += OnIncomingClanRejectCallback;
        serverMgr.OnIncomingClanKickCallback += OnIncomingCLanKickCallback;
        serverMgr.OnIncomingClanDisbandCallback += OnIncomingCLanDisbandCallback;
        serverMgr.OnIncomingClanPromoteCallback += OnIncomingCLanPromoteCallback;
        serverMgr.OnIncomingClanInviteCallback += OnIncomingCLanInviteCallback;
        serverMgr.OnIncomingClanPromoteLeaderCallback += OnIncomingCLanPromoteLeaderCallback;
        serverMgr.OnIncomingClanDemoteCallback += OnIncomingCLanDemoteCallback;

        serverMgr.OnClanInviteCallback += OnClanInviteCallback;
        serverMgr.OnGetClanRankCallback += OnGetClanRankCallback;

        serverMgr.OnGetGlobalChatStatusCallback += OnGetGlobalChatStatusCallback;

        // Until these tables exist, the AddTo methods and DoCallbacks throw. A repeated InitMgr
        // replaces them and drops every callback registered before it.
        RemoveOnCallbackDictionary = new Dictionary<CallbackType, List<CallbackObj>>();
        CallbackDictionary = new Dictionary<CallbackType, List<CallbackObj>>();

        // GoPlay SDK results arrive here rather than through the manager. _onGtokenLogin and
        // _onGtokenRgister either hand a success on to the manager or report a failure through
        // DoCallbacks.
        GoPlaySDK.GoPlaySdk.Instance.OnLogOut += _onGtokenLogout;
        GoPlaySDK.GoPlaySdk.Instance.OnLogin += _onGtokenLogin;
        GoPlaySDK.GoPlaySdk.Instance.OnRegister += _onGtokenRgister;

        APIManager.Init();
    }

    /// <summary>
    /// Clears both callback tables first, so requests still in flight complete with nobody
    /// notified, then removes the handlers InitMgr added. serverMgr stays set, so the reading
    /// helpers still work against the old manager afterwards.
    /// </summary>
    public static void FreeMgr()
    {
        CleanUpCallback();

        //remove all listeners

        serverMgr.OnDisconnectCallback -= OnDisconnectCallback;
        serverMgr.OnLoginCallback -= OnLoginCallback;
        serverMgr.OnLoginChatServerCallback -= OnLoginChatCallback;
        serverMgr.OnChatServerErrorCallback -= OnChatServerErrorCallback;
        serverMgr.OnLoginGTokenCallback -= OnLoginGTokenCallback;
        serverMgr.OnRegisterGTokenCallback -= OnRegisterGTokenCallback;
        serverMgr.OnLoginExternalCallback -= OnLoginExternalCallback;
        serverMgr.OnBindSocialAccountCallback -= OnBindExternalCallback;
        serverMgr.OnUnBindSocialAccountCallback -= OnUnbindExternalCallback;
        serverMgr.OnRegisterActualAccountCallback -= OnRegisterActualAccountCallback;
        serverMgr.OnRegisterGuestAccountCallback -= OnRegisterGuestAccountCallback;
        serverMgr.OnRegisterGTokenAccountCallback -= OnRegisterGTokenAccountCallback;
        serverMgr.OnUpdateGuestAccountCallback -= OnUpgradeGuestAccountCallback;
        serverMgr.OnPlayerProfileUpdatedCallback -= OnPlayerProfileUpdatedCallback;
        serverMgr.OnPlayerInfoUpdatedCallback -= OnPlayerInfoUpdatedCallback;
        serverMgr.OnHistoryRecordUpdatedCallback -= OnHistoryRecordUpdatedCallback;
        serverMgr.OnGameInfoUpdatedCallback -= OnGameInfoUpdatedCallback;
        serverMgr.OnUserInfoUpdatedCallback -= OnUserInfoUpdatedCallback;
        serverMgr.OnFriendListUpdatedCallback -= OnFriendListUpdatedCallback;
        serverMgr.OnTeamMemberInfoUpdateCallback -= OnTeamMemberInfoUpdateCallback;
        serverMgr.OnClanMemberInfoUpdatedCallback -= OnClanMemberInfoUpdatedCallback;

        serverMgr.OnResetPasswordCallback -= OnResetPasswordCallback;
        serverMgr.OnChangeNicknameCallback -= OnChangeNicknameCallback;
        serverMgr.OnChangeEmailCallback -= OnChangeEmailCallback;
        serverMgr.OnVerifyEmailCallback -= OnVerifyEmailCallback;
        serverMgr.OnChangePasswordCallback -= OnChangePasswordCallback;
        serverMgr.OnChangePortraitCallback -= OnChangePortraitCallback;
        serverMgr.OnChangeSkinCallback -= OnChangeSkinCallback;
        serverMgr.OnChangeAvatarCallback -= OnChangeAvatarCallback;

        serverMgr.OnGetLatestPrice_HeroCallback -= OnGetLatestPrice_HeroCallback;
        serverMgr.OnGetLatestPrice_ItemCallback -= OnGetLatestPrice_ItemCallback;
        serverMgr.OnGetLatestPrice_PortraitCallback -= OnGetLatestPrice_PortraitCallback;
        serverMgr.OnBuyIAPCallback -= OnBuyIAPCallBack;
        serverMgr.OnBuyPortraitCallback -= OnBuyPortraitCallback;
        serverMgr.OnBuyHeroCallback -= OnBuyHeroCallback;
        serverMgr.OnBuySkinCallback -= OnBuySkinCallback;
        serverMgr.OnAddToWishlistCallback -= OnAddToWishlistCallback;
        serverMgr.OnRemoveFromWishlistCallback -= OnRemoveFromWishlistCallback;

        serverMgr.OnOverwriteDeckCallback -= OnOverwriteDeckCallback;
        serverMgr.OnRemoveDeckCallback -= OnRemoveDeckCallback;

        serverMgr.OnIncomingUnlockHeroesCallback -= OnIncomingUnlockHeroesCallback;
        serverMgr.OnUnlockHeroCallback -= OnUnlockHeroCallback;

        serverMgr.OnCompletePVELevelCallback -= OnCompletePVELevelCallback;
        serverMgr.OnCompleteTutorialLevelCallback -= OnCompleteSaveTutorialCallback;

        serverMgr.OnLogPVECallback -= OnLogPVECallback;

        serverMgr.OnCustomMessageCallback -= OnCustomMessageCallback;

        serverMgr.OnSearchUserCallback -= OnSearchUserCallback;

        serverMgr.OnGetPlayerProfileCallback -= OnGetPlayerProfileCallback;
        serverMgr.OnGetPlayerInfoCallback -= OnGetPlayerInfoCallback;
        serverMgr.OnGetHistoryRecordCallback -= OnGetHistoryRecordCallback;
        serverMgr.OnGetGameInfoCallback -= OnGetPlayerGameInfoCallback;

        serverMgr.OnGiftItemCallback -= OnGiftItemCallback;
        serverMgr.OnReceiveGiftCallback -= OnReceiveGiftCallback;
        serverMgr.OnReceiveGiftByIdCallback -= OnReceiveGiftByIdCallback;

        serverMgr.OnAddFriendCallback -= OnAddFriendCallback;
        serverMgr.OnRemoveFriendCallback -= OnRemoveFriendCallback;

        serverMgr.OnGetFbFriendsCallback -= OnGetFbFriendsCallback;
        serverMgr.OnFriendReqAcceptCallback -= OnFriendReqAcceptCallback;
        serverMgr.OnFriendReqRejectCallback -= OnFriendReqRejectCallback;
        serverMgr.OnIncomingFriendReqAcceptCallback -= OnIncomingFriendReqAcceptCallback;
        serverMgr.OnIncomingFriendReqRejectCallback -= OnIncomingFriendReqRejectCallback;

        serverMgr.OnGetChatRoomsCallback -= OnGetChatRoomsCallback;

        serverMgr.OnJoinRoomCallback -= OnJoinRoomCallback;
        serverMgr.OnExitRoomCallback -= OnExitRoomCallback;


        serverMgr.OnSendChatMessageCallback -= OnSendChatMessageCallback;
        serverMgr.OnSendRoomMessageCallback -= OnSendRoomMessageCallback;

        serverMgr.OnIncomingChatMessageCallback -= OnIncomingChatMessageCallback;
        serverMgr.OnIncomingRoomMessageCallback -= OnIncomingRoomMessageCallback;
        serverMgr.OnIncomingFriendRequestCallback -= OnIncomingFriendRequestCallback;
        serverMgr.OnIncomingFriendRemoveCallback -= OnIncomingFriendRemoveCallback;

        serverMgr.OnIncomingFriendWishCallback -= OnIncomingFriendWishCallback;
        serverMgr.OnIncomingFriendGiftCallback -= OnIncomingFriendGiftCallback;
        serverMgr.OnIncomingFriendOnlineCallback -= OnIncomingFriendOnlineCallback;
        serverMgr.OnIncomingFriendOfflineCallback -= OnIncomingFriendOfflineCallback;

        serverMgr.OnGetLeaderboardCallback -= OnGetLeaderboardCallback;
        serverMgr.OnGetLeaderboardWorldCallback -= OnGetLeaderboardWorldCallback;
        serverMgr.OnGetLeaderboardMonthCallback -= OnGetLeaderboardMonthCallback;
        serverMgr.OnGetFriendLeaderboardCallback -= OnGetFriendLeaderboardCallback;

        serverMgr.OnGetPvpRoomsCallback -= OnGetPvpRoomsCallback;
        serverMgr.OnFriendPvpInviteCallback -= OnFriendPvpInviteCallback;
        serverMgr.OnFriendPvpCancelCallback -= OnFriendPvpCancelCallback;
        serverMgr.OnFriendPvpAcceptCallback -= OnFriendPvpAcceptCallback;
        serverMgr.OnFriendPvpRejectCallback -= OnFriendPvpRejectCallback;
        serverMgr.OnIncomingPvpRejectCallback -= OnIncomingPvpRejectCallback;
        serverMgr.OnIncomingFriendPvpInviteCallback -= OnIncomingFriendPvpInviteCallback;
        serverMgr.OnIncomingFriendPvpCancelCallback -= OnIncomingFriendPvpCancelCallback;
        serverMgr.OnIncomingFriendPvpAcceptCallback -= OnIncomingFriendPvpAcceptCallback;
        serverMgr.OnIncomingFriendPvpRejectCallback -= OnIncomingFriendPvpRejectCallback;
        serverMgr.OnIncomingFriendPvpResetSeriesCallback -= OnIncomingFriendPvpResetSeriesCallback;

        serverMgr.OnIncomingBattleRewardCallback -= OnIncomingBattleRewardCallback;
        serverMgr.OnAddBattleRewardCallback -= OnAddBattleRewardCallback;
        serverMgr.OnSpinBattleRewardCallback -= OnSpinBattleRewardCallback;

        serverMgr.OnSpawnCallback -= OnSpawnHeroCallback;

        serverMgr.OnGetLiveMatches -= OnGetLiveMatchesCallback;
        serverMgr.OnGTokenBindCallback -= OnGTokenBindCallback;

        serverMgr.OnGetBossListCallback -= OnGetBossListCallback;
        serverMgr.OnGetBossLeaderboardCallback -= OnGetBossLeaderboardCallback;

        serverMgr.OnCreateTeamCallback -= OnCreateTeamCallback;
        serverMgr.OnGetTeamInfoCallback -= OnGetTeamInfoCallback;
        serverMgr.OnGetTeamMemberInfoCallback -= OnGetTeamMemberInfoCallback;
        serverMgr.OnGetMyTeamMemberInfoCallback -= OnGetMyTeamMemberInfoCallback;
        serverMgr.OnGetTeamLeaderBoardCallback -= OnGetTeamLeaderboardCallback;
        serverMgr.OnGetRecommendedTeamListCallback -= OnGetRecommendedTeamListCallback;
        serverMgr.OnGetTeamRankCallback -= OnGetTeamRankCallback;

        serverMgr.OnTeamJoinCallback -= OnTeamJoinCallback;
        serverMgr.OnTeamApproveCallback -= OnTeamApproveCallback;
        serverMgr.OnTeamInviteCallback -= OnTeamInviteCallback;
        serverMgr.OnTeamDisbandCallback -= OnTeamDisbandCallback;
        serverMgr.OnTeamKickCallback -= OnTeamKickCallback;
        serverMgr.OnTeamLeaveCallback -= OnTeamLeaveCallback;
        serverMgr.OnTeamRejectCallback -= OnTeamRejectCallback;
        serverMgr.OnTeamPromoteLeaderCallback -= OnTeamPromoteLeaderCallback;
        serverMgr.OnTeamSearchCallback -= OnTeamSearchCallback;
        serverMgr.OnTeamChangeLogoCallback -= OnTeamChangeLogoCallback;
        serverMgr.OnTeamChangeJoinMethodCallback -= OnTeamChangeJoinMethodCallback;

        serverMgr.OnGetTeamPendingListCallback -= OnGetTeamPendingListCallback;

        serverMgr.OnIncomingTeamJoinAcceptCallback -= OnIncomingTeamAcceptCallback;
        serverMgr.OnIncomingTeamJoinRejectCallback -= OnIncomingTeamRejectCallback;
        serverMgr.OnIncomingTeamKickCallback -= OnIncomingTeamKickCallback;
        serverMgr.OnIncomingTeamDisbandCallback -= OnIncomingTeamDisbandCallback;
        serverMgr.OnIncomingTeamPromoteCallback -= OnIncomingTeamPromoteCallback;
        serverMgr.OnIncomingTeamInviteCallback -= OnIncomingTeamInviteCallback;

        serverMgr.OnGetClanInfoCallback -= OnGetClanInfoCallback;
        serverMgr.OnGetClanMemberInfoCallback -= OnGetClanMemberInfoCallback;
        serverMgr.OnChangeClanLogoCallback -= OnChangeClanLogoCallback;
        serverMgr.OnChangeClanNameCallback -= OnChangeClanNameCallback;
        serverMgr.OnChangeClanSloganCallback -= OnChangeClanSloganCallback;
        serverMgr.OnChangeJoinMethodCallback -= OnChangeJoinMethodCallback;
        serverMgr.OnClanCreateCallback -= OnClanCreateCallback;
        serverMgr.OnClanDisbandCallback -= OnClanDisbandCallback;
        serverMgr.OnClanLeaveCallback -= OnClanLeaveCallback;
        serverMgr.OnGetClanLeaderBoardCallback -= OnGetClanLeaderboardCallback;
        serverMgr.OnJoinClanCallback -= OnJoinClanCallback;
        serverMgr.OnGetClanPendingListCallback -= OnGetClanPendingListCallback;
        serverMgr.OnAcceptJoinRequest -= OnAcceptJoinRequestCallback;
        serverMgr.OnRejectJoinRequest -= OnRejectJoinRequestCallback;
        serverMgr.OnClanPromote -= OnClanPromote;
        serverMgr.OnClanKick -= OnClanKick;
        serverMgr.OnClanExchange -= OnClanExchange;
        serverMgr.OnClanPromoteLeader -= OnClanPromoteLeader;
        serverMgr.OnClanDemote -= OnClanDemote;
        serverMgr.OnClanSearch -= OnClanSearch;
        serverMgr.OnGetRecommendedClanListCallback -= OnGetRecommendClanList;
        serverMgr.OnGetMyClanMemberInfoCallback -= OnGetMyClanMemberInfoCallback;
        serverMgr.OnIncomingClanJoinAcceptCallback -= OnIncomingClanAcceptCallback;
        serverMgr.OnIncomingClanJoinRejectCallback -= OnIncomingClanRejectCallback;
        serverMgr.OnIncomingClanKickCallback -= OnIncomingCLanKickCallback;
        serverMgr.OnIncomingClanDisbandCallback -= OnIncomingCLanDisbandCallback;
        serverMgr.OnIncomingClanPromoteCallback -= OnIncomingCLanPromoteCallback;
        serverMgr.OnIncomingClanInviteCallback -= OnIncomingCLanInviteCallback;
        serverMgr.OnIncomingClanPromoteLeaderCallback -= OnIncomingCLanPromoteLeaderCallback;
        serverMgr.OnIncomingClanDemoteCallback -= OnIncomingCLanDemoteCallback;
        serverMgr.OnClanInviteCallback -= OnClanInviteCallback;

        serverMgr.OnGetClanRankCallback -= OnGetClanRankCallback;

        serverMgr.OnGetDonationRewardListCallback -= OnGetDonationRewardListCallback;
        serverMgr.OnSendDonationCallback -= OnSendDonationCallback;
        serverMgr.OnGetDonationSummaryCallback -= OnGetDonationSummaryCallback;

        serverMgr.OnGetGlobalChatStatusCallback -= OnGetGlobalChatStatusCallback;

        // Removes the three SDK handlers added in InitMgr, after which SDK login and register
        // results are no longer turned into manager calls or dispatches.
        GoPlaySDK.GoPlaySdk.Instance.OnLogOut -= _onGtokenLogout;
        GoPlaySDK.GoPlaySdk.Instance.OnLogin -= _onGtokenLogin;
        GoPlaySDK.GoPlaySdk.Instance.OnRegister -= _onGtokenRgister;
    }

    #endregion

    #region GETTING DATA FROM MANAGER

    /// <summary>
    /// Returns the time from the manager's ServerTime clock rather than the device clock.
    /// </summary>
    public static DateTime GetServerTime()
    {
        return serverMgr.ServerTime.Now;
    }

    /// <summary>
    /// The GetMy accessors send no request. They return whatever the manager currently holds for
    /// the logged-in player, and they throw if InitMgr has not run.
    /// </summary>
    public static ProfileInfo GetMyProfileInfo()
    {
        return serverMgr.ProfileInfo;
    }
    public static PlayerInfo GetMyPlayerInfo()
    {
        return serverMgr.PlayerInfo;
    }
    public static HistoryRecord GetMyHistoryRecord()
    {
        return serverMgr.HistoryRecord;
    }
    public static GameInfo GetMyGameInfo()
    {
        return serverMgr.GameInfo;
    }

    public static UserInfo GetMyUserInfo()
    {
        return serverMgr.UserInfo;
    }

    public static TeamMemberInfo GetMyTeamMemberInfo()
    {
        return serverMgr.TeamMemberInfo;
    }

    public static ClanMemberInfo GetMyClanMemberInfo()
    {
        return serverMgr.ClanMemberInfo;
    }

    /// <summary>
    /// Runs the manager's two flush steps in a fixed order: pending friend requests first, then
    /// delayed friend adds. AddFriend passes its delayAddFriend flag to the manager.
    /// </summary>
    public static void FlushFriendEvents()
    {
        serverMgr.AttemptToFlushFriendReq();
        serverMgr.FlushDelayedFriendAdd();
    }
    #region HERO UNLOCK STATE

    /// <summary>
    /// True if the hero is owned (see IsHeroCollected) or appears in either faction's unlocked
    /// list. For example, hero 7 counts as unlocked when only HellHeroesUnlocked contains 7.
    /// GameInfo is read without a null check.
    /// </summary>
    public static bool IsHeroUnlocked(int heroId)
    {
        return IsHeroCollected(heroId) || serverMgr.GameInfo.HeavenHeroesUnlocked.Contains(heroId) || serverMgr.GameInfo.HellHeroesUnlocked.Contains(heroId);
    }

    public static bool IsHeroCollected(int heroId)
    {
        // The purchase collections are keyed by the id's decimal string, so the int goes through
        // ToString: hero 12 is looked up as "12". A purchase in either faction counts.
        return serverMgr.GameInfo.HeavenHeroesPurchased.ContainsKey(heroId.ToString())
            || serverMgr.GameInfo.HellHeroesPurchased.ContainsKey(heroId.ToString());
    }
    #endregion

    #region HERO SKIN 

    /// <summary>
    /// The skin collection holds int ids directly, so no string conversion is needed, unlike the
    /// hero purchase lookup.
    /// </summary>
    public static bool IsHeroSkinCollected(int skinId)
    {
        return serverMgr.GameInfo.HeroSkinCollected.Contains(skinId);
    }

    #endregion

    #region PORTRAIT UNLOCK STATE

    public static bool IsPortraitCollected(int portraitId)
    {
        // Portrait ownership is a plain membership test on int ids.
        return serverMgr.GameInfo.PortraitsCollected.Contains(portraitId);

    }

    #endregion

    #region LEVEL STATE

    public static bool IsLevelCompleted(int levelId)
    {
        // Stage completion is keyed by string, as hero purchases are: level 105 is looked up as
        // "105", and a match in either the Heaven or the Hell record counts as completed.
        return serverMgr.HistoryRecord.CompletedHeavenStage.ContainsKey(levelId.ToString())
            || serverMgr.HistoryRecord.CompletedHellStage.ContainsKey(levelId.ToString()); ;
    }

    #endregion

    #region FRIEND LIST

    /// <summary>
    /// Returns the manager's friend dictionary, keyed by user id.
    /// </summary>
    public static Dictionary<long, ProfileInfo> GetFriendList()
    {
        return serverMgr.FriendList;
    }

    /// <summary>
    /// GetPendingFriendAdd and GetPendingList both return the manager's PendingAdd unchanged; they
    /// are interchangeable.
    /// </summary>
    public static Dictionary<long, ProfileInfo> GetPendingFriendAdd()
    {
        return serverMgr.PendingAdd;
    }

    /// <summary>
    /// Copies only AvatarId, Nickname and Portrait from profile into the stored friend entry, then
    /// clears that friend's pending presence event. For an id not in the friend list it does
    /// nothing, and no presence event is cleared either.
    /// </summary>
    public static void UpdateFriendProfile(long _UId, ref ProfileInfo profile)
    {
        if (serverMgr.FriendList.ContainsKey(_UId))
        {
            serverMgr.FriendList[_UId].AvatarId = profile.AvatarId;
            serverMgr.FriendList[_UId].Nickname = profile.Nickname;
            serverMgr.FriendList[_UId].Portrait = profile.Portrait;

            serverMgr.ClearPendingPresenceEvent(_UId);
        }
    }

    public static Dictionary<long, ProfileInfo> GetPendingList()
    {
        return serverMgr.PendingAdd;
    }

    /// <summary>
    /// Returns the manager's friend request list; its entries are strings, not long ids.
    /// </summary>
    public static List<string> GetFriendRequests()
    {
        return serverMgr.FriendRequest;
    }

    #endregion

    #region CHAT LOG

    public static List<ChatLogEntry> GetChatLog(long _UId)
    {
        // Private chat logs are keyed by the user id's string form, so 42L is looked up as "42".
        if (serverMgr.ChatLog.ContainsKey(_UId.ToString()))
        {
            // Reading a log marks it as read, so IsNewChatMsg for this user returns false
            // afterwards. With no conversation stored, the method returns null rather than an
            // empty list.
            serverMgr.ChatLog[_UId.ToString()].NewMsg = false;
            return serverMgr.ChatLog[_UId.ToString()].ChatLog;
        }

        return null;
    }

    /// <summary>
    /// Reads the unread flag without clearing it, unlike GetChatLog.
    /// </summary>
    public static bool IsNewChatMsg(long _UId)
    {
        if (serverMgr.ChatLog.ContainsKey(_UId.ToString()))
        {
            return serverMgr.ChatLog[_UId.ToString()].NewMsg;
        }
        return false;
    }

    /// <summary>
    /// True if any private conversation is flagged unread; it stops at the first one found. Room
    /// logs are not checked; the string overload covers those.
    /// </summary>
    public static bool IsNewChatMsg()
    {
        foreach (KeyValuePair<string, ChatInfo> _val in serverMgr.ChatLog)
        {
            if (_val.Value.NewMsg)
            {
                return true;
            }
        }
        return false;
    }

    #endregion

    #region PUBLIC CHAT LOG

    /// <summary>
    /// The string overload checks a named chat room's log, not a private conversation. An unknown
    /// room counts as having no new message.
    /// </summary>
    public static bool IsNewChatMsg(string roomName)
    {
        if (!serverMgr.RoomLog.ContainsKey(roomName))
            return false;

        return serverMgr.RoomLog[roomName].NewMsg;
    }

    /// <summary>
    /// Unlike the other readers, it returns null when the manager or its RoomLog is missing instead
    /// of throwing. disableNewMsg defaults to true, so a plain read marks the room as read; pass
    /// false to look without clearing the flag.
    /// </summary>
    public static List<ChatLogEntry> GetRoomLog(string roomName, bool disableNewMsg = true)
    {
        if (serverMgr != null && serverMgr.RoomLog != null && serverMgr.RoomLog.ContainsKey(roomName))
        {
            if (disableNewMsg)
                serverMgr.RoomLog[roomName].NewMsg = false;

            return serverMgr.RoomLog[roomName].ChatLog;
        }

        return null;
    }

    public static void PopRoomMsg(string roomName)
    {
        // Removes the oldest entry, at index 0, when the room exists and its log is not empty;
        // otherwise it does nothing. Every later entry shifts down one place, so indexes taken
        // earlier from GetRoomLog no longer point at the same messages.
        if (serverMgr.RoomLog.ContainsKey(roomName) && serverMgr.RoomLog[roomName].ChatLog.Count > 0)
        {
            serverMgr.RoomLog[roomName].ChatLog.RemoveAt(0);
        }
    }

    #endregion

    #endregion

    #region MANAGER COMMAND

    #region LOGIN / LOGOUT

    #region GENERAL
    /// <summary>
    /// True if any kind of stored credential exists: actual, guest, GToken, Facebook or GPGS. It
    /// does not tell whether a session is open; IsLogin does that.
    /// </summary>
    public static bool HasLoginInfo()
    {
        return serverMgr.HasActualAccount || HasGuestLoginInfo() || serverMgr.HasGTokenAccount || serverMgr.HasFacebookAccount || serverMgr.HasGPGSAccount;
    }

    public static bool HasGuestLoginInfo()
    {
        return serverMgr.HasGuestAccount;
    }

    /// <summary>
    /// Returns false before InitMgr. By default a guest session counts as logged in; with
    /// includeGuestAcc false only serverMgr.IsLogin counts. The GToken paths call it with false to
    /// choose between binding to the open account and logging in fresh.
    /// </summary>
    public static bool IsLogin(bool includeGuestAcc = true)
    {
        if (serverMgr == null) return false;

        if (includeGuestAcc)
            return serverMgr.IsGuestAccountLogin || serverMgr.IsLogin;

        return serverMgr.IsLogin;
    }

    /// <summary>
    /// Builds a new DATASET from fixed values on every call and never asks the manager, so
    /// comparebool is always false and the message is always the same text.
    /// </summary>
    public static DATASET IsAccountBanned()
    {
        return new DATASET
        {
            { "comparebool", false },
            { "message", "You have been banned for Spamming and Swearing"}
        };
    }

    /// <summary>
    /// Same fixed-value pattern as IsAccountBanned: comparebool is always false, with a constant
    /// message.
    /// </summary>
    public static DATASET IsGlobalChatBanned()
    {
        return new DATASET
        {
            { "comparebool", false },
            { "message", "You have been banned, please wait for 2000 seconds"}
        };
    }

    public static bool IsLoginAsGuest()
    {
        return serverMgr.IsGuestAccountLogin;
    }

    /// <summary>
    /// The ListenTo methods add persistent listeners that run on every event of their type. To
    /// remove one, call the same method with the same delegate and bRemove true. The parameter
    /// given here comes back as the third callback argument on every call.
    /// </summary>
    public static void ListenToChatServerError(GameClientMgrCallback _callback, object _callbackParm = null, bool bRemove = false)
    {
        AddToCallbackDictionary(CallbackType.CBT_CHAT_ERROR, _callback, _callbackParm, bRemove);
    }

    public static void ListenToDisconnect(GameClientMgrCallback _callback, object _callbackParm = null, bool bRemove = false)
    {
        AddToCallbackDictionary(CallbackType.CBT_DISCONNECT, _callback, _callbackParm, bRemove);
    }

    /// <summary>
    /// Takes the CallbackType as an argument, so it can register a persistent listener for any
    /// type, not only the CBT_UPDATED_ ones. All of the registration is done by
    /// AddToCallbackDictionary.
    /// </summary>
    public static void ListenToPlayerStatsChange(CallbackType _infoType, GameClientMgrCallback _callback, object _callbackParm = null, bool bRemove = false)
    {
        AddToCallbackDictionary(_infoType, _callback, _callbackParm, bRemove);

        switch (_infoType)
        {
            case CallbackType.CBT_UPDATED_PLAYER_PROFILE:
                break;
            case CallbackType.CBT_UPDATED_PLAYER_INFO:
                break;
            case CallbackType.CBT_UPDATED_PLAYER_HISTORY:
                break;
            case CallbackType.CBT_UPDATED_PLAYER_GAMEINFO:
                break;
            case CallbackType.CBT_UPDATED_PLAYER_USERINFO:
                break;
            case CallbackType.CBT_UPDATED_FRIENDLIST:
                break;
            case CallbackType.CBT_UPDATED_TEAM_MEMBERINFO:
                break;
            case CallbackType.CBT_UPDATED_CLANMEMBERINFO:
                break;
        }
    }

    /// <summary>
    /// Listens for server-pushed hero unlocks, which have no request method of their own.
    /// </summary>
    public static void ListenToIncomingUnlockHeroes(GameClientMgrCallback _callback, object _callbackParm = null, bool bRemove = false)
    {
        AddToCallbackDictionary(CallbackType.CBT_INCOMING_UNLOCK, _callback, _callbackParm, bRemove);
    }

    /// <summary>
    /// Listens for incoming private chat messages. The messages are also kept in the manager's
    /// ChatLog, which GetChatLog and IsNewChatMsg read.
    /// </summary>
    public static void ListenToIncomingChatMessage(GameClientMgrCallback _callback, object _callbackParm = null, bool bRemove = false)
    {
        AddToCallbackDictionary(CallbackType.CBT_CHATMSG_RECEIVE, _callback, _callbackParm, bRemove);
    }

    /// <summary>
    /// Listens for incoming room messages. The messages are also kept in the manager's RoomLog,
    /// which GetRoomLog reads.
    /// </summary>
    public static void ListenToIncomingRoomMessage(GameClientMgrCallback _callback, object _callbackParm = null, bool bRemove = false)
    {
        AddToCallbackDictionary(CallbackType.CBT_ROOMMSG_RECEIVE, _callback, _callbackParm, bRemove);
    }

    /// <summary>
    /// The incoming-friend listeners cover actions taken by other users; replies to this player's
    /// own requests arrive as one-shot callbacks instead.
    /// </summary>
    public static void ListenToIncomingFriendRequest(GameClientMgrCallback _callback, object _callbackParm = null, bool bRemove = false)
    {
        AddToCallbackDictionary(CallbackType.CBT_INCOMING_FRIEND_ADD, _callback, _callbackParm, bRemove);
    }

    public static void ListenToIncomingFriendRemove(GameClientMgrCallback _callback, object _callbackParm = null, bool bRemove = false)
    {
        AddToCallbackDictionary(CallbackType.CBT_INCOMING_FRIEND_REMOVE, _callback, _callbackParm, bRemove);
    }

    public static void ListenToIncomingFriendReqAccept(GameClientMgrCallback _callback, object _callbackParm = null, bool bRemove = false)
    {
        AddToCallbackDictionary(CallbackType.CBT_INCOMING_FRIEND_ACCEPT, _callback, _callbackParm, bRemove);
    }

    public static void ListenToIncomingFriendReqReject(GameClientMgrCallback _callback, object _callbackParm = null, bool bRemove = false)
    {
        AddToCallbackDictionary(CallbackType.CBT_INCOMING_FRIEND_REJECT, _callback, _callbackParm, bRemove);
    }

    public static void ListenToIncomingFriendWish(GameClientMgrCallback _callback, object _callbackParm = null, bool bRemove = false)
    {
        AddToCallbackDictionary(CallbackType.CBT_INCOMING_FRIEND_WISH, _callback, _callbackParm, bRemove);
    }

    public static void ListenToIncomingFriendGift(GameClientMgrCallback _callback, object _callbackParm = null, bool bRemove = false)
    {
        AddToCallbackDictionary(CallbackType.CBT_INCOMING_FRIEND_GIFT, _callback, _callbackParm, bRemove);
    }
    /// <summary>
    /// Online and offline listeners use the CBT_FRIEND_ONLINE and CBT_FRIEND_OFFLINE types, which
    /// carry no INCOMING prefix.
    /// </summary>
    public static void ListenToIncomingFriendOnline(GameClientMgrCallback _callback, object _callbackParm = null, bool bRemove = false)
    {
        AddToCallbackDictionary(CallbackType.CBT_FRIEND_ONLINE, _callback, _callbackParm, bRemove);
    }
    public static void ListenToIncomingFriendOffline(GameClientMgrCallback _callback, object _callbackParm = null, bool bRemove = false)
    {
        AddToCallbackDictionary(CallbackType.CBT_FRIEND_OFFLINE, _callback, _callbackParm, bRemove);
    }

    /// <summary>
    /// The incoming FriendPvp listeners cover invite, cancel, accept, reject and series reset
    /// actions taken by the other player.
    /// </summary>
    public static void ListenToIncomingFriendPvpInvite(GameClientMgrCallback _callback, object _callbackParm = null, bool bRemove = false)
    {
        AddToCallbackDictionary(GameClientMgr.CallbackType.CBT_INCOMING_FRIENDPVP_INVITE, _callback, _callbackParm, bRemove);
    }
    public static void ListenToIncomingFriendPvpCancel(GameClientMgrCallback _callback, object _callbackParm = null, bool bRemove = false)
    {
        AddToCallbackDictionary(GameClientMgr.CallbackType.CBT_INCOMING_FRIENDPVP_CANCEL, _callback, _callbackParm, bRemove);
    }
    public static void ListenToIncomingFriendPvpAccept(GameClientMgrCallback _callback, object _callbackParm = null, bool bRemove = false)
    {
        AddToCallbackDictionary(GameClientMgr.CallbackType.CBT_INCOMING_FRIENDPVP_ACCEPT, _callback, _callbackParm, bRemove);
    }
    public static void ListenToIncomingFriendPvpReject(GameClientMgrCallback _callback, object _callbackParm = null, bool bRemove = false)
    {
        AddToCallbackDictionary(GameClientMgr.CallbackType.CBT_INCOMING_FRIENDPVP_REJECT, _callback, _callbackParm, bRemove);
    }
    public static void ListenToIncomingPvpReject(GameClientMgrCallback _callback, object _callbackParm = null, bool bRemove = false)
    {
        AddToCallbackDictionary(CallbackType.CBT_INCOMING_PVP_REJECT, _callback, _callbackParm, bRemove);
    }
    public static void ListenToIncomingFriendPvpResetSeries(GameClientMgrCallback _callback, object _callbackParm = null, bool bRemove = false)
    {
        AddToCallbackDictionary(GameClientMgr.CallbackType.CBT_INCOMING_FRIENDPVP_RESETSERIES, _callback, _callbackParm, bRemove);
    }

    public static void ListenToIncomingBattleReward(GameClientMgrCallback _callback, object _callbackParm = null, bool bRemove = false)
    {
        AddToCallbackDictionary(CallbackType.CBT_INCOMING_BATTLE_REWARD, _callback, _callbackParm, bRemove);
    }

    /// <summary>
    /// The incoming team listeners cover join accept and reject, kick, disband, promote and invite
    /// actions pushed by the server.
    /// </summary>
    public static void ListenToIncomingTeamJoinAccept(GameClientMgrCallback _callback, object _callbackParm = null, bool bRemove = false)
    {
        AddToCallbackDictionary(GameClientMgr.CallbackType.CBT_INCOMING_TEAM_JOIN_ACCEPT, _callback, _callbackParm, bRemove);
    }
    public static void ListenToIncomingTeamJoinReject(GameClientMgrCallback _callback, object _callbackParm = null, bool bRemove = false)
    {
        AddToCallbackDictionary(GameClientMgr.CallbackType.CBT_INCOMING_TEAM_JOIN_REJECT, _callback, _callbackParm, bRemove);
    }
    public static void ListenToIncomingTeamKick(GameClientMgrCallback _callback, object _callbackParm = null, bool bRemove = false)
    {
        AddToCallbackDictionary(GameClientMgr.CallbackType.CBT_INCOMING_TEAM_KICK, _callback, _callbackParm, bRemove);
    }
    public static void ListenToIncomingTeamDisband(GameClientMgrCallback _callback, object _callbackParm = null, bool bRemove = false)
    {
        AddToCallbackDictionary(GameClientMgr.CallbackType.CBT_INCOMING_TEAM_DISBAND, _callback, _callbackParm, bRemove);
    }
    public static void ListenToIncomingTeamPromote(GameClientMgrCallback _callback, object _callbackParm = null, bool bRemove = false)
    {
        AddToCallbackDictionary(GameClientMgr.CallbackType.CBT_INCOMING_TEAM_PROMOTE, _callback, _callbackParm, bRemove);
    }
    public static void ListenToIncomingTeamInvite(GameClientMgrCallback _callback, object _callbackParm = null, bool bRemove = false)
    {
        AddToCallbackDictionary(GameClientMgr.CallbackType.CBT_INCOMING_TEAM_INVITE, _callback, _callbackParm, bRemove);
    }

    /// <summary>
    /// The incoming clan listeners mirror the team ones and add demote and promote-leader.
    /// </summary>
    public static void ListenToIncomingClanJoinAccept(GameClientMgrCallback _callback, object _callbackParm = null, bool bRemove = false)
    {
        AddToCallbackDictionary(CallbackType.CBT_INCOMING_CLAN_JOIN_ACCEPT, _callback, _callbackParm, bRemove);
    }
    public static void ListenToIncomingClanJoinReject(GameClientMgrCallback _callback, object _callbackParm = null, bool bRemove = false)
    {
        AddToCallbackDictionary(CallbackType.CBT_INCOMING_CLAN_JOIN_REJECT, _callback, _callbackParm, bRemove);
    }
    public static void ListenToIncomingClanKick(GameClientMgrCallback _callback, object _callbackParm = null, bool bRemove = false)
    {
        AddToCallbackDictionary(CallbackType.CBT_INCOMING_CLAN_KICK, _callback, _callbackParm, bRemove);
    }
    public static void ListenToIncomingClanDisband(GameClientMgrCallback _callback, object _callbackParm = null, bool bRemove = false)
    {
        AddToCallbackDictionary(CallbackType.CBT_INCOMING_CLAN_DISBAND, _callback, _callbackParm, bRemove);
    }
    public static void ListenToIncomingClanPromote(GameClientMgrCallback _callback, object _callbackParm = null, bool bRemove = false)
    {
        AddToCallbackDictionary(CallbackType.CBT_INCOMING_CLAN_PROMOTE, _callback, _callbackParm, bRemove);
    }
    public static void ListenToIncomingClanInvite(GameClientMgrCallback _callback, object _callbackParm = null, bool bRemove = false)
    {
        AddToCallbackDictionary(CallbackType.CBT_INCOMING_CLAN_INVITE, _callback, _callbackParm, bRemove);
    }
    public static void ListenToIncomingClanDemote(GameClientMgrCallback _callback, object _callbackParm = null, bool bRemove = false)
    {
        AddToCallbackDictionary(CallbackType.CBT_INCOMING_CLAN_DEMOTE, _callback, _callbackParm, bRemove);
    }
    public static void ListenToIncomingClanPromoteLeader(GameClientMgrCallback _callback, object _callbackParm = null, bool bRemove = false)
    {
        AddToCallbackDictionary(CallbackType.CBT_INCOMING_CLAN_PROMOTE_LEADER, _callback, _callbackParm, bRemove);
    }

    #endregion

    #region CHAT LOGIN

    /// <summary>
    /// Tries one stored credential in a fixed order: GToken, actual account, Facebook, GPGS, then
    /// guest. Only the first one present is tried, and a failure does not fall back to the next;
    /// with both GToken and guest data stored, only the GToken login runs. Returns without any
    /// callback if InitMgr has not run.
    /// </summary>
    public static void AutoLogin(GameClientMgrCallback _callback, object callbackParm = null)
    {
        if (serverMgr == null)
            return;


        if (serverMgr.HasGTokenAccount)
        {
            string _username, _password;
            serverMgr.GetGTokenAccountInfo(out _username, out _password);
            // Each branch queues the callback under a different type: GToken under
            // CBT_GOPLAY_LOGIN or CBT_BIND_GOPLAY, actual and guest under CBT_LOGIN, Facebook and
            // GPGS under CBT_LOGIN_EXTERNAL. A persistent listener on CBT_LOGIN alone sees only
            // some auto-logins.
            LoginUsingGToken(_username, _password, _callback, callbackParm);
        }
        else if (serverMgr.HasActualAccount)
        {
            string _username, _password;
            serverMgr.GetActualAccountInfo(out _username, out _password);
            Login(_username, _password, _callback, callbackParm);
        }
        else if (serverMgr.HasFacebookAccount)
        {
            LoginUsingExternal(FacebookProvider.Instance, null, _callback, callbackParm);
        }
        else if (serverMgr.HasGPGSAccount)
        {
            LoginUsingExternal(GPGSProvider.Instance, null, _callback, callbackParm);
        }
        else
        {
            AutoLoginAsGuest(_callback, callbackParm);
        }
    }

    /// <summary>
    /// When no guest account is stored, it does nothing: the callback is neither queued nor called,
    /// so the caller must handle that case without waiting on it.
    /// </summary>
    public static void AutoLoginAsGuest(GameClientMgrCallback _callback, object callbackParm = null)
    {
        if (serverMgr.HasGuestAccount)
        {
            long _UId;
            string _password;
            serverMgr.GetGuestAccountInfo(out _UId, out _password);

            LoginAsGuest(_UId, _password, _callback, callbackParm);
        }
    }

    /// <summary>
    /// The callback is queued before the request is sent, so it is already in place if the manager
    /// reports the result during the call. No local username check is made here, unlike Register.
    /// </summary>
    public static void Login(string _username, string _password, GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_LOGIN, _callback, _callbackParm);

        serverMgr.LoginActualAccount(_username, _password);
    }

    /// <summary>
    /// Queues under CBT_LOGIN_CHAT and asks the manager to reconnect to the chat server, rather
    /// than starting a new account login.
    /// </summary>
    public static void LoginChatServer(GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_LOGIN_CHAT, _callback, _callbackParm);
        serverMgr.ReconnectToChatServer();
    }

    /// <summary>
    /// Shares CBT_LOGIN with Login, so a reply to either request runs the callbacks queued by both.
    /// </summary>
    public static void LoginAsGuest(long userId, string password, GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_LOGIN, _callback, _callbackParm);

        serverMgr.LoginGuestAccount(userId, password);
    }
    #endregion

    #region GTOKEN LOGIN

    /// <summary>
    /// Starts a GoPlay SDK login. The callback type is chosen now: with a non-guest session already
    /// open it waits on CBT_BIND_GOPLAY, otherwise on CBT_GOPLAY_LOGIN. The SDK session id is
    /// emptied and the credentials are stored in the manager before the SDK call, so _onGtokenLogin
    /// can clear them if the login fails. The SDK reply arrives through its OnLogin event.
    /// </summary>
    public static void LoginUsingGToken(string _username, string _password, GameClientMgrCallback _callback, object _callbackParm = null)
    {
        GoPlaySDK.GoPlaySdk.Instance.UserSession.SessionId = string.Empty;
       
        if(IsLogin(false))
            AddToRemoveOnCallbackDictionary(CallbackType.CBT_BIND_GOPLAY, _callback, _callbackParm);
        else
            AddToRemoveOnCallbackDictionary(CallbackType.CBT_GOPLAY_LOGIN, _callback, _callbackParm);

        Debug.Log("LOGIN TO GTOKEN : " + _username);
        serverMgr.SetGTokenAccountInfo(_username, _password);

        GoPlaySDK.GoPlaySdk.Instance.Login(_username, _password);
    }

    public static void LoginGTokenUsingFB(string _token, GameClientMgrCallback _callback, object _callbackParm = null)
    {
    }

    /// <summary>
    /// Makes the same bind-or-register choice as LoginUsingGToken, once here and again in
    /// _onGtokenRgister. Only the username is checked locally. Otherwise the credentials are stored
    /// and the SDK registration is sent with Gender.None and the referral id last.
    /// </summary>
    public static void RegisterGTokenAccount(string _username, string _password, string _referralID, string _email,
        string _nickname, GameClientMgrCallback _callback, object _callbackParm = null)
    {
        Debug.Log("GTOKEN REGISTER");
        GoPlaySDK.GoPlaySdk.Instance.UserSession.SessionId = string.Empty;

        CallbackType _cbType = IsLogin(false) ? CallbackType.CBT_BIND_GOPLAY : CallbackType.CBT_GOPLAY_REGISTER;
        AddToRemoveOnCallbackDictionary(_cbType, _callback, _callbackParm);

        // The callback was queued just above, so this dispatch runs it synchronously, before the
        // method returns. Neither the manager nor the SDK is contacted.
        if (!_CheckUsername(_username))
        {
            DoCallbacks(_cbType, ServerResult.S_ERR_BAD_USERNAME, null);
            return;
        }

        serverMgr.SetGTokenAccountInfo(_username, _password);
        GoPlaySDK.GoPlaySdk.Instance.Register(_username, _password, _email, _nickname, null, null, GoPlaySDK.Gender.None, _referralID);
    }

    /// <summary>
    /// Binds by GoPlay id through the manager, under CBT_BIND_GOPLAY; the SDK is not called here.
    /// </summary>
    public static void BindGTokenToAccount(string gtokenID, GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_BIND_GOPLAY, _callback, _callbackParm);
        serverMgr.BindGTokenToAccount(gtokenID);
    }



    /// <summary>
    /// Handles the SDK's OnLogin event. On success it passes the GoPlay profile id (as a string),
    /// username, nickname and email to serverMgr.LoginGTokenAccount and returns without
    /// dispatching, so the waiting callback is not called here. On failure, or when the result is
    /// not a LoginResult, it clears the stored GToken credentials and dispatches with the SDK's
    /// message string as payload, which is empty when there was no result.
    /// </summary>
    static void _onGtokenLogin(GoPlaySDK.IResult callback)
    {
        Debug.Log("DONE GTOKEN LOGIN");
        // Every failure path reports this one code; the specific reason appears only in the
        // message string.
        ServerResult result = ServerResult.S_ERR_GTOKEN_ACC_NULL;
        string message = string.Empty;

        LoginResult _result = callback as LoginResult;

        if (_result != null)
        {
            if (_result.Succeeded)
            {
                Debug.Log("GOTKEN LOGIN SUCCESS: " + _result.Profile.UserName + " : " + _result.Profile.Id);
                serverMgr.LoginGTokenAccount(_result.Profile.Id.ToString(), _result.Profile.UserName,
                    _result.Profile.NickName, null, _result.Profile.Email);
                return;
            }
            else
            {
                message = _result.Message;
                Debug.Log("GOTKEN LOGIN FAIL: " + _result.Message);
            }
        }
        else
        {
            Debug.Log("GOTKEN LOGIN FAILED: No result");
        }

        serverMgr.ClearGTokenAccountInfo();
        // IsLogin(false) is evaluated again at reply time. If the session state changed since the
        // request, this dispatches to the other type, and the callback queued by LoginUsingGToken
        // keeps waiting.
        CallbackType _cbType = IsLogin(false) ? CallbackType.CBT_BIND_GOPLAY : CallbackType.CBT_GOPLAY_LOGIN;
        DoCallbacks(_cbType, result, message);

    }

    static void _onGtokenFBLogin(GoPlaySDK.IResult callback)
    {
        ServerResult result = ServerResult.S_OK;
        string message = string.Empty;

        LoginResult _result = callback as LoginResult;

        if (_result != null)
        {
            if (_result.Succeeded)
            {
            }
            else
            {
                if (_result.ErrorCode == Error.LoginErrorFacebook)
                    result = ServerResult.S_ERR_USER_NOT_FOUND_3_LOGIN;

                message = _result.Message;
            }
        }
        else
        {
            result = ServerResult.S_ERR_GTOKEN_ACC_NULL;
        }

        DoCallbacks(CallbackType.CBT_GOPLAY_LOGIN_EXTERNAL, result, message);

    }

    /// <summary>
    /// Handles the SDK's OnRegister event the same way _onGtokenLogin handles logins. On success
    /// the GoPlay profile goes to serverMgr.RegisterGTOkenAccount with no dispatch here. Otherwise
    /// the stored credentials are cleared and S_ERR_GTOKEN_ACC_NULL is dispatched with the SDK's
    /// message.
    /// </summary>
    static void _onGtokenRgister(GoPlaySDK.IResult callback)
    {
        Debug.Log("DONE GTOKEN REGISTER");
        ServerResult result = ServerResult.S_OK;
        string message = string.Empty;

        RegisterResult _result = callback as RegisterResult;

        if (_result != null)
        {
            if (_result.Succeeded)
            {
                Debug.Log("GTOKEN REGISTER SUCCESS : " + _result.Profile.UserName + " : " + _result.Profile.Id);
                serverMgr.RegisterGTOkenAccount(_result.Profile.Id.ToString(), _result.Profile.UserName,
                    _result.Profile.NickName, null, _result.Profile.Email);
                return;
            }
            else
            {
                Debug.Log("GTOKEN REGISTER FAILED: " + _result.Message + " : " + _result.ErrorCode);
                message = _result.Message;
                // A registration the SDK rejected is reported with the same code as a missing
                // result; only the message string and the log line, which includes the SDK error
                // code, tell them apart.
                result = ServerResult.S_ERR_GTOKEN_ACC_NULL;
            }
        }
        else
        {
            Debug.Log("GTOKEN REGISTER FAILED: NO RESULT");
            result = ServerResult.S_ERR_GTOKEN_ACC_NULL;
        }

        serverMgr.ClearGTokenAccountInfo();

        // Chosen again at reply time, as in _onGtokenLogin, so the type used here can differ from
        // the one RegisterGTokenAccount queued under if the login state changed in between.
        CallbackType _cbType = IsLogin(false) ? CallbackType.CBT_BIND_GOPLAY : CallbackType.CBT_GOPLAY_REGISTER;
        DoCallbacks(_cbType, result, message);
    }

    static void _onGtokenLogout(GoPlaySDK.IResult callback)
    {
    }

    #endregion

    #region Login: External
    
    /// <summary>
    /// Queues under CBT_LOGIN_EXTERNAL and hands the provider and data to the manager. AutoLogin
    /// calls it with the Facebook or GPGS provider singleton and null data.
    /// </summary>
    public static void LoginUsingExternal(IAuthenProvider provider, IAuthenData data, GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_LOGIN_EXTERNAL, _callback, _callbackParm);
        serverMgr.LoginExternal(provider, data);
    }

    /// <summary>
    /// Queues under CBT_BIND_EXTERNAL and passes the provider and data to the manager's
    /// BindSocialAccount.
    /// </summary>
    public static void BindExternal(ISocialProvider provider, ISocialData data, GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_BIND_EXTERNAL, _callback, _callbackParm);
        serverMgr.BindSocialAccount(provider, data);
    }

    /// <summary>
    /// The manager's UnBindSocialAccount takes provider and data first and the username and
    /// password last, the reverse of this method's parameter order.
    /// </summary>
    public static void UnbindExternal(string _username, string _password, ISocialProvider provider, ISocialData data, GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_UNBIND_EXTERNAL, _callback, _callbackParm);
        serverMgr.UnBindSocialAccount(provider, data, _username, _password);
    }
    #endregion

    #region REGISTER

    /// <summary>
    /// Only the username is checked locally; a bad one is reported at once with S_ERR_BAD_USERNAME
    /// and nothing is sent. Password, referral id, email and nickname go to the manager unchecked.
    /// </summary>
    public static void Register(string _username, string _password, string _referralID, string _email, string _nickname, GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_REGISTER, _callback, _callbackParm);

        if (!_CheckUsername(_username))
        {
            DoCallbacks(CallbackType.CBT_REGISTER, ServerResult.S_ERR_BAD_USERNAME, null);
            return;
        }

        serverMgr.RegisterActualAccount(_username, _password, _referralID, _email, _nickname);
    }

    /// <summary>
    /// Sends only a nickname; no username check is made for guest accounts.
    /// </summary>
    public static void RegisterAsGuest(string _nickname, GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_REGISTER_GUEST, _callback, _callbackParm);
        serverMgr.RegisterGuestAccount(_nickname);
    }

    /// <summary>
    /// Queues under CBT_REGISTER, not CBT_UPGRADE_GUEST, so its callback is run by the next
    /// CBT_REGISTER dispatch, as Register's is. The bool reports only the local username check.
    /// False means nothing was sent and the callback has already run with S_ERR_BAD_USERNAME; true
    /// means the request was sent, not that it succeeded. No nickname is passed to the manager.
    /// </summary>
    public static bool UpgradeGuestAcc(string _username, string _password, string _referralID, string _email, GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_REGISTER, _callback, _callbackParm);

        if (!_CheckUsername(_username))
        {
            DoCallbacks(CallbackType.CBT_REGISTER, ServerResult.S_ERR_BAD_USERNAME, null);
            return false;
        }

        serverMgr.RegisterActualAccount(_username, _password, _referralID, _email);
        return true;
    }

    #endregion

    #region LOGOUT

    /// <summary>
    /// Queues no callback; any result reaches only code that listens to the manager directly.
    /// </summary>
    public static void Logout()
    {
        serverMgr.LogoutAccount();
    }

    /// <summary>
    /// Clears the credentials stored in the manager, then logs out of the GoPlay SDK, whose
    /// OnLogOut event was hooked in InitMgr.
    /// </summary>
    public static void ClearGTokenAcc()
    {
        serverMgr.ClearGTokenAccountInfo();
        GoPlaySDK.GoPlaySdk.Instance.LogOut();
    }

    public static void ClearGuestAcc()
    {
        serverMgr.ClearGuestAccountInfo();
    }

    public static void ClearActualAcc()
    {
        serverMgr.ClearActualAccountInfo();
    }

    /// <summary>
    /// Logs the Facebook provider out with a null argument, then has the manager forget the stored
    /// Facebook account; the GPGS method below follows the same two steps.
    /// </summary>
    public static void ClearFacebookAcc()
    {
        FacebookProvider.Instance.LogOut(null);
        serverMgr.ClearFacebookAcc();
    }

    public static void ClearGPGSAcc()
    {
        GPGSProvider.Instance.LogOut(null);
        serverMgr.ClearGPGSAcc();
    }
    #endregion
    #endregion

    #region ACCOUNT COMMAND

    /// <summary>
    /// Each account command queues a one-shot callback under its own type and forwards its
    /// arguments unchanged. None of them validates input locally.
    /// </summary>
    public static void ResetPassword(string _username, GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_RESET_PASS, _callback, _callbackParm);
        serverMgr.ResetPassword(_username);
    }

    public static void ChangeNickname(string _newNick, GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_MOD_NICK, _callback, _callbackParm);
        serverMgr.ChangeNickname(_newNick);
    }

    /// <summary>
    /// The manager receives the current password before the new address, in the same order as this
    /// method's parameters.
    /// </summary>
    public static void ChangeEmail(string _password, string _newEmail, GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_MOD_EMAIL, _callback, _callbackParm);
        serverMgr.ChangeEmail(_password, _newEmail);
    }

    /// <summary>
    /// Takes no address; the manager decides which email to verify.
    /// </summary>
    public static void VerifyEmail(GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_VERIFY_EMAIL, _callback, _callbackParm);
        serverMgr.VerifyEmail();
    }

    public static void ChangePassword(string _oldPass, string _newPass, GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_MOD_PASS, _callback, _callbackParm);
        serverMgr.ChangePassword(_oldPass, _newPass);
    }

    public static void ChangePortrait(int _portraitId, GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_MOD_PORTRAIT, _callback, _callbackParm);
        serverMgr.ChangePortrait(_portraitId);
    }

    /// <summary>
    /// Sends the hero id and skin id together under CBT_MOD_SKIN.
    /// </summary>
    public static void ChangeSkin(int _heroId, int _SkinId, GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_MOD_SKIN, _callback, _callbackParm);
        serverMgr.ChangeSkin(_heroId, _SkinId);
    }

    public static void ChangeAvatar(int _avatarId, GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_MOD_AVATAR, _callback, _callbackParm);
        serverMgr.ChangeAvatar(_avatarId);
    }


    #endregion

    #region ITEM

    /// <summary>
    /// Maps the item type to one of three price requests. Only IT_HERO, IT_ITEM and IT_PORTRAIT
    /// have cases; for any other type, such as IT_SKIN, nothing is queued or sent and the callback
    /// never runs. The item and portrait requests pass the type on; the hero request does not.
    /// </summary>
    public static void GetPriceInfo(ItemType _itemType, GameClientMgrCallback _callback, object _callbackParm = null)
    {
        switch (_itemType)
        {
            case ItemType.IT_HERO:
                AddToRemoveOnCallbackDictionary(CallbackType.CBT_GET_PRICEINFO_HERO, _callback, _callbackParm);
                serverMgr.GetLatestPrice_Hero();
                break;

            case ItemType.IT_ITEM:
                AddToRemoveOnCallbackDictionary(CallbackType.CBT_GET_PRICEINFO_ITEM, _callback, _callbackParm);
                serverMgr.GetLatestPrice_Item(_itemType);
                break;

            case ItemType.IT_PORTRAIT:
                AddToRemoveOnCallbackDictionary(CallbackType.CBT_GET_PRICEINFO_PORTRAIT, _callback, _callbackParm);
                serverMgr.GetLatestPrice_Portrait(_itemType);
                break;
        }
    }

    /// <summary>
    /// The three donation requests each queue under their own type. SendDonation passes the gem
    /// amount before the id.
    /// </summary>
    public static void GetDonationRewardList(GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_GET_DONATIONRL, _callback, _callbackParm);
        serverMgr.GetDonationRewardList();
    }

    public static void GetDonationSummary(int id, GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_GET_DONATIONSUM, _callback, _callbackParm);
        serverMgr.GetDonationSummary(id);
    }

    public static void SendDonation(int gems, int id, GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_SEND_DONATION, _callback, _callbackParm);
        serverMgr.SendDonation(gems, id);
    }

    /// <summary>
    /// Handles IT_HERO, IT_SKIN and IT_PORTRAIT. IT_ITEM and any other type match no case, so
    /// nothing is queued or sent. Each case queues under its own CBT_BUY_ type and then calls the
    /// matching manager method with _itemId.
    /// </summary>
    public static void BuyItem(ItemType _itemType, int _itemId, GameClientMgrCallback _callback, object _callbackParm = null)
    {
        switch (_itemType)
        {
            case ItemType.IT_HERO:
                AddToRemoveOnCallbackDictionary(CallbackType.CBT_BUY_HERO, _callback, _callbackParm);
                serverMgr.BuyHero(_itemId);
                break;

            case ItemType.IT_SKIN:
                AddToRemoveOnCallbackDictionary(CallbackType.CBT_BUY_SKIN, _callback, _callbackParm);
                serverMgr.BuySkin(_itemId);
                break;

            case ItemType.IT_PORTRAIT:
                AddToRemoveOnCallbackDictionary(CallbackType.CBT_BUY_PORTRAIT, _callback, _callbackParm);
                serverMgr.BuyPortrait(_itemId);
                break;
        }
    }

    /// <summary>
    /// Queues under CBT_BUY_IAP and passes only the IAP id to the manager.
    /// </summary>
    public static void BuyIAP(int iapId, GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_BUY_IAP, _callback, _callbackParm);
        serverMgr.BuyIAP(iapId);
    }

    /// <summary>
    /// Queues no callback, so the outcome of the check is not reported through this class.
    /// </summary>
    public static void VerifyIAPPaypalResult()
    {
        serverMgr.IAPPaypalVerify();
    }

    /// <summary>
    /// Like VerifyIAPPaypalResult, it queues nothing and only forwards the call.
    /// </summary>
    public static void UpdateUnlockProgress()
    {
        serverMgr.UpdateUnlockProgress();
    }

    /// <summary>
    /// Forwards _isForce unchanged along with the hero id.
    /// </summary>
    public static void UnlockHero(int _heroId, bool _isForce, GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_UNLOCK_HERO, _callback, _callbackParm);
        serverMgr.UnlockHero(_heroId, _isForce);
    }

    /// <summary>
    /// The item type and id go to the manager as given; adding and removing use separate callback
    /// types.
    /// </summary>
    public static void AddToWishlist(ItemType _itemType, int _itemId, GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_WISHLIST_ADD, _callback, _callbackParm);
        serverMgr.AddToWishlist(_itemType, _itemId);
    }

    public static void RemoveFromWishlist(ItemType _itemType, int _itemId, GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_WISHLIST_REMOVE, _callback, _callbackParm);
        serverMgr.RemoveFromWishlist(_itemType, _itemId);
    }


    /// <summary>
    /// Sends the whole Deck under the given name; RemoveDeck below needs only the name.
    /// </summary>
    public static void OverwriteDeck(string deckName, Deck deck, GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_DECK_OVERWRITE, _callback, _callbackParm);
        serverMgr.OverwriteDeck(deckName, deck);
    }

    public static void RemoveDeck(string deckName, GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_DECK_REMOVE, _callback, _callbackParm);
        serverMgr.RemoveDeck(deckName);
    }
    #endregion


    #region FRIEND
    /// <summary>
    /// Sends the keyword as given, including an empty string.
    /// </summary>
    public static void SearchUser(string _keyword, GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_SEARCH_USER, _callback, _callbackParm);
        serverMgr.SearchUser(_keyword);
    }

    /// <summary>
    /// Queues under _infoType, then sends the request that matches it. Only six types have cases:
    /// the four CBT_GET_USER_ ones plus team and clan member info. For any other type the callback
    /// is still queued but nothing is sent, so it runs only when some other event of that type
    /// arrives.
    /// </summary>
    public static void GetUserInfo(long _UId, CallbackType _infoType, GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(_infoType, _callback, _callbackParm);

        switch (_infoType)
        {
            case CallbackType.CBT_GET_USER_PROFILE:
                serverMgr.GetPlayerProfile(_UId);
                break;
            case CallbackType.CBT_GET_USER_INFO:
                serverMgr.GetPlayerInfo(_UId);
                break;
            case CallbackType.CBT_GET_USER_HISTORY:
                serverMgr.GetHistoryRecord(_UId);
                break;
            case CallbackType.CBT_GET_USER_GAMEINFO:
                serverMgr.GetGameInfo(_UId);
                break;

            case GameClientMgr.CallbackType.CBT_GET_USER_TEAMMEMBERINFO:
                serverMgr.GetTeamMemberInfo(_UId);
                break;

            case GameClientMgr.CallbackType.CBT_GET_USER_CLANMEMBERINFO:
                serverMgr.GetClanMemberInfo(_UId);
                break;
        }
    }

    #endregion
    /// <summary>
    /// Sends the recipient id with the item type and id under CBT_GIFT_ITEM.
    /// </summary>
    public static void GiftItem(long _UId, ItemType _itemType, int _itemId, GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_GIFT_ITEM, _callback, _callbackParm);
        serverMgr.GiftItem(_UId, _itemType, _itemId);
    }

    /// <summary>
    /// ReceiveGift claims by position in the gift list and ReceiveGiftById by gift id. Each has its
    /// own type, so their callbacks do not trigger each other.
    /// </summary>
    public static void ReceiveGift(int _GiftPos, GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_RECEIVE_GIFT, _callback, _callbackParm);
        serverMgr.ReceiveGift(_GiftPos);
    }

    public static void ReceiveGiftById(int _giftId, GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_RECEIVE_GIFT_BY_ID, _callback, _callbackParm);
        serverMgr.ReceiveGiftById(_giftId);
    }

    /// <summary>
    /// The callback defaults to null, in which case nothing is queued but the request still goes
    /// out. autoAdd defaults to true and is passed straight to the manager.
    /// </summary>
    public static void GetFbFriends(string[] fbFriends, bool autoAdd = true, GameClientMgrCallback _callback = null, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_FRIEND_FBADD, _callback, _callbackParm);
        serverMgr.GetFbFriendsOperation(fbFriends, autoAdd);
    }

    /// <summary>
    /// delayAddFriend is forwarded as given, and the manager's third argument is always true.
    /// </summary>
    public static void AddFriend(long _friendName, bool delayAddFriend, GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_FRIEND_ADD, _callback, _callbackParm);

        serverMgr.AddFriend(_friendName, delayAddFriend, true);
    }

    /// <summary>
    /// Calls GetChatLog first only for its side effect: it clears that friend's unread flag before
    /// removal, so IsNewChatMsg() stops counting the conversation. The returned log is discarded.
    /// </summary>
    public static void RemoveFriend(long _friendName, GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_FRIEND_REMOVE, _callback, _callbackParm);

        GetChatLog(_friendName);
        serverMgr.RemoveFriend(_friendName);
    }

    public static void FriendReqAccept(long _UId, GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_FRIEND_ACCEPT, _callback, _callbackParm);
        serverMgr.FriendReqAccept(_UId);
    }

    public static void FriendReqReject(long _UId, GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_FRIEND_REJECT, _callback, _callbackParm);
        serverMgr.FriendReqReject(_UId);
    }

    /// <summary>
    /// Queues under CBT_GET_PVPROOM and asks the manager for the room list.
    /// </summary>
    public static void GetPvpRooms(GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_GET_PVPROOM, _callback, _callbackParm);
        serverMgr.GetPvpRooms();
    }

    /// <summary>
    /// The nullable filters go to the manager unchanged; null leaves a filter unset.
    /// </summary>
    public static void GetLeaderboard(int roomType, int? roomId, int? month, int? year, int? seasonId, GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_GET_LEADERBOARD, _callback, _callbackParm);
        serverMgr.GetLeaderboard(roomType, roomId, month, year, seasonId);
    }

    /// <summary>
    /// Reuses the manager's general GetLeaderboard with every other filter null and the faction
    /// set. It queues under CBT_GET_LEADERBOARD_WORLD, so the callback waits for the world
    /// leaderboard event.
    /// </summary>
    public static void GetLeaderboard_World(int roomType, Faction faction, GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_GET_LEADERBOARD_WORLD, _callback, _callbackParm);
        serverMgr.GetLeaderboard(roomType, null, null, null, null, faction);
    }

    /// <summary>
    /// Queues under CBT_GET_LEADERBOARD, the same type as GetLeaderboard, so a month request's
    /// callback also runs on a general leaderboard reply, and the other way round.
    /// </summary>
    public static void GetLeaderboard_Month(int month, int year, int roomType, int? roomId, GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_GET_LEADERBOARD, _callback, _callbackParm);
        serverMgr.GetLeaderboard_Month(month, year, roomType, roomId);
    }

    /// <summary>
    /// Needs no arguments; the manager builds the friend leaderboard for the logged-in player.
    /// </summary>
    public static void GetLeaderboard_Friend(GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_GET_LEADERBOARD_FRIEND, _callback, _callbackParm);
        serverMgr.GetLeaderboard_Friend();
    }

    public static void FriendPvpInvite(long userId, int roomTypeId, GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_FRIENDPVP_INVITE, _callback, _callbackParm);
        Debug.LogError("WHAT");
    }

    /// <summary>
    /// Cancel and reject need only the other user's id; accept also sends the room type.
    /// </summary>
    public static void FriendPvpCancel(long userId, GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_FRIENDPVP_CANCEL, _callback, _callbackParm);
        serverMgr.FriendPvpCancel(userId);
    }

    /// <summary>
    /// The callback is optional here; with null, the acceptance is still sent and nothing is
    /// queued.
    /// </summary>
    public static void FriendPvpAccept(long userId, int roomTypeId, GameClientMgrCallback _callback = null, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_FRIENDPVP_ACCEPT, _callback, _callbackParm);
        serverMgr.FriendPvpAccept(userId, roomTypeId);
    }

    public static void FriendPvpReject(long userId, GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_FRIENDPVP_REJECT, _callback, _callbackParm);
        serverMgr.FriendPvpReject(userId);
    }

    public static void ResetFriendPVPSeries(long userId, GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_FRIENDPVP_RESETSERIES, _callback, _callbackParm);
        serverMgr.ResetFriendPVPSeries(userId);
    }

    /// <summary>
    /// Adding and spinning the battle reward use separate types, so their callbacks do not trigger
    /// each other.
    /// </summary>
    public static void AddBattleReward(GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_ADD_BATTLE_REWARD, _callback, _callbackParm);
        serverMgr.AddBattleReward();
    }
    public static void SpinBattleReward(GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_SPIN_BATTLE_REWARD, _callback, _callbackParm);
        serverMgr.SpinBattleReward();
    }

    /// <summary>
    /// A null or empty message returns before anything is queued or sent, so the callback never
    /// runs for it. Whitespace-only text is sent.
    /// </summary>
    public static void SendChatMessage(long _UId, string _msg, GameClientMgrCallback _callback, object _callbackParm = null)
    {
        if (string.IsNullOrEmpty(_msg)) return;

        AddToRemoveOnCallbackDictionary(CallbackType.CBT_SEND_CHATMSG, _callback, _callbackParm);
        serverMgr.SendChatMessage(_UId, _msg);
    }

    /// <summary>
    /// Same empty-message rule as SendChatMessage, for a named room.
    /// </summary>
    public static void SendRoomMessage(string _roomName, string _msg, GameClientMgrCallback _callback, object _callbackParm = null)
    {
        if (string.IsNullOrEmpty(_msg)) return;

        AddToRemoveOnCallbackDictionary(CallbackType.CBT_SEND_ROOMMSG, _callback, _callbackParm);
        serverMgr.SendRoomMessage(_roomName, _msg);
    }

    /// <summary>
    /// Queues under CBT_GET_CHATROOM and asks the manager for the room list.
    /// </summary>
    public static void GetChatRooms(GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_GET_CHATROOM, _callback, _callbackParm);
        serverMgr.GetChatRooms();
    }

    /// <summary>
    /// Always passes true as the manager's second argument; ExitRoom needs only the room name.
    /// </summary>
    public static void JoinRoom(string _roomName, GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_JOIN_ROOM, _callback, _callbackParm);
        serverMgr.JoinRoom(_roomName, true);
    }

    public static void ExitRoom(string _roomName, GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_EXIT_ROOM, _callback, _callbackParm);
        serverMgr.ExitRoom(_roomName);
    }

    /// <summary>
    /// The callback is optional. Whatever the server replies, OnCompletePVELevelCallback passes
    /// S_OK and a null payload.
    /// </summary>
    public static void CompletePVELevel(Faction faction, int stageId, int starRating, GameClientMgrCallback _callback = null, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_SAVE_PVEPROGRESS, _callback, _callbackParm);
        serverMgr.CompletePVELevel(faction, stageId, starRating);
    }

    /// <summary>
    /// The callback is optional and, as with CompletePVELevel, receives S_OK and a null payload.
    /// </summary>
    public static void LogPVE(BattleResult result, int stageId, int duration, GameClientMgrCallback _callback = null, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_LOG_PVE, _callback, _callbackParm);
        serverMgr.LogPVE(result, stageId, duration);
    }

    /// <summary>
    /// Sends a free-form type and data string. The callback receives S_OK and null, never the
    /// server's reply.
    /// </summary>
    public static void CustomMessage(string type, string data, GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_CUSTOM, _callback, _callbackParm);
        serverMgr.CustomMessage(type, data);
    }

    /// <summary>
    /// Calls the manager's CompleteTutorialLevel with the progress value under
    /// CBT_SAVE_TUTORIAL_PROGRESS; the callback receives S_OK and null.
    /// </summary>
    public static void SaveTutorialProgress(int progress, GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_SAVE_TUTORIAL_PROGRESS, _callback, _callbackParm);
        serverMgr.CompleteTutorialLevel(progress);
    }

    /// <summary>
    /// Asks for live matches in one room type under CBT_GET_LIVEMATCHES.
    /// </summary>
    public static void GetLiveMatches(int roomTypeId, GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_GET_LIVEMATCHES, _callback, _callbackParm);
        serverMgr.GetLiveMatches(roomTypeId);
    }

    /// <summary>
    /// The boss list request takes no arguments; the boss leaderboard below takes one boss id.
    /// </summary>
    public static void GetBossList(GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_GET_BOSSLIST, _callback, _callbackParm);
        serverMgr.GetBossList();
    }

    public static void GetBossLeaderboard(int bossId, GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_GET_BOSS_LEADERBOARD, _callback, _callbackParm);
        serverMgr.GetBossLeaderboard(bossId);
    }

    /// <summary>
    /// The team requests from here on follow the same queue-then-send pattern. Player ids are long
    /// and team ids are int.
    /// </summary>
    public static void CreateTeam(string name, TeamMode mode, PrileTia.Nornelia.Domain.TeamLogo logo, GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_TEAM_CREATE, _callback, _callbackParm);
        serverMgr.CreateTeam(name, mode, logo);
    }

    public static void JoinTeam(int teamId, GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_TEAM_JOIN, _callback, _callbackParm);
        serverMgr.TeamJoin(teamId);
    }

    public static void GetTeamInfo(int teamId, GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_GET_TEAM_INFO, _callback, _callbackParm);
        serverMgr.GetTeamInfo(teamId);
    }

    public static void GetMyTeamMemberInfo(GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_GET_MY_TEAM_MEMBER_INFO, _callback, _callbackParm);
        serverMgr.GetMyTeamMemberInfo();
    }

    /// <summary>
    /// Approving and rejecting a join request both send the applicant's id and the team id.
    /// </summary>
    public static void TeamApprove(long userId, int teamId, GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_TEAM_APPROVE, _callback, _callbackParm);
        serverMgr.TeamApprove(userId, teamId);
    }

    public static void TeamInvite(long userId, GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_TEAM_INVITE, _callback, _callbackParm);
        serverMgr.TeamInvite(userId);
    }

    /// <summary>
    /// Leaving sends a team id, while TeamKick and TeamDisband send none.
    /// </summary>
    public static void TeamLeave(int teamId, GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_TEAM_LEAVE, _callback, _callbackParm);
        serverMgr.TeamLeave(teamId);
    }

    public static void TeamKick(long userId, GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_TEAM_KICK, _callback, _callbackParm);
        serverMgr.TeamKick(userId);
    }

    public static void TeamDisband(GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_TEAM_DISBAND, _callback, _callbackParm);
        serverMgr.TeamDisband();
    }

    public static void TeamReject(long userId, int teamId, GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_TEAM_REJECT, _callback, _callbackParm);
        serverMgr.TeamReject(userId, teamId);
    }

    /// <summary>
    /// The nullable month, year and season filters go to the manager unchanged.
    /// </summary>
    public static void GetTeamLeaderboard(int roomid, int? month, int? year, int? seasonid, GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_GET_TEAM_LEADERBOARD, _callback, _callbackParm);
        serverMgr.GetTeamLeaderboard(roomid, month, year, seasonid);

    }

    public static void GetRecommendedTeamList(GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_GET_RECOMMENDED_TEAM_LIST, _callback, _callbackParm);
        serverMgr.GetRecommendedTeamList();
    }

    public static void GetTeamRank(int teamId, GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_GET_TEAM_RANK, _callback, _callbackParm);
        serverMgr.GetTeamRank(teamId);
    }

    /// <summary>
    /// Passes the new leader's user id under CBT_TEAM_PROMOTE_LEADER.
    /// </summary>
    public static void TeamPromoteLeader(long UID, GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_TEAM_PROMOTE_LEADER, _callback, _callbackParm);
        serverMgr.TeamPromoteLeader(UID);
    }

    public static void TeamChangeLogo(TeamLogo teamLogo, GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_TEAM_CHANGE_LOGO, _callback, _callbackParm);
        serverMgr.TeamChangeLogo(teamLogo);
    }

    /// <summary>
    /// Sends only the TeamMode, unlike the clan join-method change, which sends four values.
    /// </summary>
    public static void TeamChangeJoinMethod(TeamMode mode, GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_TEAM_CHANGE_JOIN_METHOD, _callback, _callbackParm);
        serverMgr.TeamChangeJoinMethod(mode);
    }

    public static void TeamSearch(string teamName, GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_TEAM_SEARCH, _callback, _callbackParm);
        serverMgr.TeamSearch(teamName);
    }

    /// <summary>
    /// Takes the id as int, while TeamApprove and TeamKick take user ids as long.
    /// </summary>
    public static void GetTeamPendingList(int uId, GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_GET_TEAM_PENDING_LIST, _callback, _callbackParm);
        serverMgr.GetTeamPendingList(uId);
    }


    /// <summary>
    /// The clan requests from here on follow the same queue-then-send pattern; several take member
    /// ids as int.
    /// </summary>
    public static void GetClanInfo(int clanId, GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_CLAN_GETINFO, _callback, _callbackParm);
        serverMgr.GetClanInfo(clanId);
    }

    public static void ChangeClanLogo(ClanLogo clanLogo, GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_CLAN_UPDATE_LOGO, _callback, _callbackParm);
        serverMgr.ChangeClanLogo(clanLogo);
    }

    public static void ChangeClanName(string clanName, GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_CLAN_UPDATE_NAME, _callback, _callbackParm);
        serverMgr.ChangeClanName(clanName);
    }
    public static void ChangeClanSlogan(string slogan, GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_CLAN_UPDATE_SLOGAN, _callback, _callbackParm);
        serverMgr.ChangeClanSlogan(slogan);
    }
    /// <summary>
    /// Sends the minimum join level, clan mode, logo and slogan in one request under
    /// CBT_CLAN_UPDATE_JOINMETHOD.
    /// </summary>
    public static void ChangeJoinMethod(int minJoinlv, int clanMode, ClanLogo logo, string slogan, GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_CLAN_UPDATE_JOINMETHOD, _callback, _callbackParm);
        serverMgr.ChangeJoinMethod(minJoinlv, clanMode, logo, slogan);
    }
    /// <summary>
    /// Creation sends the name, message, logo, faction and an int currency type, all unchecked.
    /// </summary>
    public static void ClanCreate(string clanName, string clanMsg, ClanLogo clanLogo, Faction faction, int currencyType, GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_CLAN_CREATE, _callback, _callbackParm);
        serverMgr.ClanCreate(clanName, clanMsg, clanLogo, faction, currencyType);
    }
    public static void ClanDisband(GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_CLAN_DISBAND, _callback, _callbackParm);
        serverMgr.ClanDisband();
    }
    public static void ClanLeave(GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_CLAN_LEAVE, _callback, _callbackParm);
        serverMgr.ClanLeave();
    }

    public static void JoinClan(int clanId, GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_CLAN_JOIN, _callback, _callbackParm);
        serverMgr.JoinClan(clanId);
    }

    /// <summary>
    /// The nullable faction and period filters go to the manager unchanged.
    /// </summary>
    public static void GetClanLeaderboard(int roomType, int? roomId, Faction? faction, int? month, int? year, int? seasonid, GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_CLAN_LEADERBOARD, _callback, _callbackParm);
        serverMgr.GetClanLeaderboard(roomType, roomId, faction, month, year, seasonid);
    }

    /// <summary>
    /// Takes the user id as long, while AcceptJoinRequest and RejectJoinRequest below take it as
    /// int.
    /// </summary>
    public static void GetClanPendingList(long UId, GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_CLAN_PENDINGLIST, _callback, _callbackParm);
        serverMgr.GetClanPendingList(UId);
    }

    /// <summary>
    /// Accept and reject send the applicant's id and the clan id, both as int.
    /// </summary>
    public static void AcceptJoinRequest(int UId, int ClanId, GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_CLAN_ACCEPT, _callback, _callbackParm);
        serverMgr.AcceptJoinRequest(UId, ClanId);
    }

    public static void RejectJoinRequest(int UId, int ClanId, GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_CLAN_REJECT, _callback, _callbackParm);
        serverMgr.RejectJoinRequest(UId, ClanId);
    }

    /// <summary>
    /// Promote-leader, promote, demote and kick each send one int member id under their own type.
    /// </summary>
    public static void ClanPromoteLeader(int UId, GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_CLAN_PROMOTE_LEADER, _callback, _callbackParm);
        serverMgr.ClanPromoteLeader(UId);
    }

    public static void ClanPromote(int UId, GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_CLAN_PROMOTE, _callback, _callbackParm);
        serverMgr.ClanPromote(UId);
    }

    public static void ClanDemote(int UId, GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_CLAN_DEMOTE, _callback, _callbackParm);
        serverMgr.ClanDemote(UId);
    }

    public static void ClanKick(int UId, GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_CLAN_KICK, _callback, _callbackParm);
        serverMgr.ClanKick(UId);
    }

    /// <summary>
    /// Sends a CurrencyType and an amount under CBT_CLAN_EXCHANGE.
    /// </summary>
    public static void ClanExchange(CurrencyType currency, int amount, GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_CLAN_EXCHANGE, _callback, _callbackParm);
        serverMgr.ClanExchange(currency, amount);
    }

    public static void ClanSearch(string clanSearch, GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_CLAN_SEARCH, _callback, _callbackParm);
        serverMgr.ClanSearch(clanSearch);
    }

    public static void GetRecommendedClanList(GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_GET_RECOMMENDED_CLAN_LIST, _callback, _callbackParm);
        serverMgr.GetRecommendedClanList();
    }

    public static void GetMyClanMemberInfo(GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_GET_MY_CLAN_MEMBER_INFO, _callback, _callbackParm);
        serverMgr.GetMyClanMemberInfo();
    }

    /// <summary>
    /// Calls the manager method spelled CLanInvite.
    /// </summary>
    public static void ClanInvite(long userId, GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_CLAN_INVITE, _callback, _callbackParm);
        serverMgr.CLanInvite(userId);
    }

    /// <summary>
    /// Shares its filter shape with GetClanLeaderboard but has no faction filter, and queues under
    /// CBT_GET_CLAN_RANK.
    /// </summary>
    public static void GetClanRank(int roomtype, int? roomid, int? month, int? year, int? seasonid, GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_GET_CLAN_RANK, _callback, _callbackParm);
        serverMgr.GetClanRank(roomtype, roomid, month, year, seasonid);
    }

    /// <summary>
    /// Queues under CBT_GLOBALCHAT_STATUS and asks the manager for the global chat status.
    /// </summary>
    public static void GetGlobalChatStatus(GameClientMgrCallback _callback, object _callbackParm = null)
    {
        AddToRemoveOnCallbackDictionary(CallbackType.CBT_GLOBALCHAT_STATUS, _callback, _callbackParm);
        serverMgr.GetGlobalChatStatus();
    }
    #endregion
}
