/*
 * Static APIManager entry points for decks, chat and room logs, friends, friend PvP and gifts,
 * plus the completion handlers for these and for account calls. Request methods check their
 * DATASET or arguments, often show the loading overlay, and pass GameClientMgr both a _done
 * handler and the caller's Action<DATASET>, which the handlers read back from parm. Each handler
 * builds a response holding a comparebool success flag and a message, invokes that action if it is
 * present and usually hides the overlay. Log readers and gift viewers instead turn GameClientMgr
 * and RepoManager data into DATASET entries directly for the UI.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.UserType;
using PrileTia.Nornelia.Net.Result;

public partial class APIManager : MonoBehaviour
{
    /// <summary>
    /// Works out the deck's faction from its first hero, then refuses the save if the player
    /// already holds the per-faction limit of decks. Otherwise it shows the loading overlay and
    /// asks the server to overwrite the deck. Either way defferedCallback receives a DATASET with
    /// comparebool and message, sent immediately on refusal or later through _doneSaveDeck.
    /// </summary>
    public static void SaveDeck(string deckName, Deck deck, Action<DATASET> defferedCallback)
    {
        Debug.Log("save deck: " + deckName);

        // Stays NONE when the deck has no heroes, or when the first hero's repo row is missing or
        // has no faction column. In that case deck.Faction is left as it was.
        GAMEFACTION deckFaction = GAMEFACTION.NONE;
        if (deck.SelectedHeroes.Count > 0)
        {
            List<DATASET> heroData = RepoManager.GetRepoData(RepoManager.Instance.HeroRepoID, deck.SelectedHeroes[0]);
            if (heroData != null && heroData.Count > 0 && heroData[0].ContainsKey("faction"))
            {
                deckFaction = (GAMEFACTION)Convert.ToInt32(heroData[0]["faction"]);
                // Only HEAVEN and HELL are mapped onto the domain Faction enum; any other repo
                // value leaves deck.Faction unchanged but is still used as deckFaction in the
                // limit count below.
                switch (deckFaction)
                {
                    case GAMEFACTION.HEAVEN:
                        deck.Faction = Faction.Heaven;
                        break;
                    case GAMEFACTION.HELL:
                        deck.Faction = Faction.Hell;
                        break;
                }
            }
        }

        // canSave starts true, so a player with no saved decks can always save.
        bool canSave = true;
        List<DATASET> savedDecks = GetSavedDeck();
        // One counter per faction index; only factiontype values 0 and 1 are counted, and anything
        // else is skipped by the bounds check below.
        int[] deckCountPerFaction = new int[2];
        int factionType = 0;
        for (int i = 0; i < savedDecks.Count; i++)
        {
            // A saved deck with the same name means this save overwrites it, so the loop stops and
            // the limit check is skipped. Decks later in the list are not counted at all.
            if (savedDecks[i].ContainsKey("name") && deckName == (string)savedDecks[i]["name"])
            {
                canSave = true;
                break;
            }

            if (savedDecks[i].ContainsKey("factiontype"))
            {
                factionType = Convert.ToInt32(savedDecks[i]["factiontype"]);
                // Only saved decks of the same faction as the deck being saved add to the count,
                // so the limit applies to each faction separately.
                if (factionType == (int)deckFaction && factionType >= 0 && factionType < deckCountPerFaction.Length)
                {
                    deckCountPerFaction[factionType]++;
                    // The check runs after the increment, so with a limit of 3 the third existing
                    // deck of that faction makes the count 3 and blocks the save, provided no
                    // same-named deck came earlier in the list.
                    if (deckCountPerFaction[factionType] >= ConfigManager.MAX_DECK_PER_FACTION)
                    {
                        canSave = false;
                        break;
                    }
                }
            }
        }

        if (!canSave)
        {
            // A refusal is sent straight to the caller without a server round trip and without
            // showing the loading overlay.
            DATASET result = new DATASET();
            List<string> messageParams = new List<string>();
            messageParams.Add(ConfigManager.MAX_DECK_PER_FACTION.ToString());
            result.Add("comparebool", false);
            // The limit value is passed as the single substitution parameter together with the '#'
            // marker, so the localized limit message can display the number.
            result.Add("message", LanguageManager.GetString(Instance.MSGID_ExceedDeckLimit, new object[] { '#', messageParams }));
            defferedCallback.Invoke(result);
            return;
        }

        UIManager.ShowLoading(true, false, LanguageManager.GetString(146, null));
        // _doneSaveDeck later gets defferedCallback as its parm, reports the result and then hides
        // the overlay shown here.
        GameClientMgr.OverwriteDeck(deckName, deck, new GameClientMgrCallback(_doneSaveDeck), defferedCallback);
    }

    /// <summary>
    /// Removes a saved deck by name on the server. _doneRemoveDeck reports the outcome to
    /// defferedCallback and then hides the loading overlay.
    /// </summary>
    public static void RemoveDeck(string deckName, Action<DATASET> defferedCallback)
    {
        UIManager.ShowLoading(true, false, LanguageManager.GetString(146, null));
        GameClientMgr.RemoveDeck(deckName, new GameClientMgrCallback(_doneRemoveDeck), defferedCallback);
    }

    /// <summary>
    /// Fire-and-forget: neither a completion handler nor a callback is passed, so the caller gets
    /// no result.
    /// </summary>
    public static void SaveTutorialProgress(int tutprogress)
    {
        GameClientMgr.SaveTutorialProgress(tutprogress, null, null);
    }

    /// <summary>
    /// Builds the private chat history with one user, named by input["UID"], as UI rows. Each row
    /// carries a sender name and portrait sprite taken from the local player, the friend list or
    /// the customer-support identity, the message, its timestamp and an ismyself flag.
    /// </summary>
    public static List<DATASET> GetChatLog(DATASET input)
    {
        List<DATASET> chatList = new List<DATASET>();

        long chatUId = 0L;
        // Without a UID the log is looked up for id 0.
        if (input.ContainsKey("UID"))
        {
            // The UID value is turned into text and parsed, so it must be digits that fit in a
            // long or long.Parse throws.
            chatUId = long.Parse(input["UID"].ToString());
        }
        Debug.LogWarning("Chatting with: " + input["UID"]);

        List<ChatLogEntry> chatLog = GameClientMgr.GetChatLog(chatUId);
        string nickname = string.Empty;
        int portrait = 0;
        bool isMyself = false;

        if (chatLog != null)
        {
            for (int i = 0; i < chatLog.Count; i++)
            {
                DATASET entry = new DATASET();
                // Sender ids arrive as strings and must parse as long to be compared with user
                // ids.
                long senderId = long.Parse(chatLog[i].Sender);

                // The local player is shown with the localized "me" label and their own profile
                // portrait.
                if (senderId == GameClientMgr.GetMyUserInfo().UId)
                {
                    isMyself = true;
                    nickname = LanguageManager.GetString(Instance.MSGID_Me, null);
                    portrait = GameClientMgr.GetMyProfileInfo().Portrait;
                }
                else
                {
                    isMyself = false;
                    long custSupportId = 0L;
                    // Friends come before customer support: a sender on the friend list is shown
                    // with their friend nickname and portrait.
                    if (GameClientMgr.GetFriendList().ContainsKey(senderId))
                    {
                        nickname = GameClientMgr.GetFriendList()[senderId].Nickname;
                        portrait = GameClientMgr.GetFriendList()[senderId].Portrait;
                    }
                    else if (long.TryParse(LanguageManager.GetString(Instance.MSGID_CustSupportId, null), out custSupportId) && custSupportId == senderId)
                    {
                        nickname = LanguageManager.GetString(Instance.MSGID_CustSupportName, null);
                        // If the portrait text does not parse, TryParse sets portrait to 0.
                        int.TryParse(LanguageManager.GetString(Instance.MSGID_CustSupportPortrait, null), out portrait);
                    }
                }

                // The portrait number selects a row in the portrait repo; a sprite is added only
                // when that row exists and has a sprite column.
                List<DATASET> portraitData = RepoManager.GetRepoData(RepoManager.Instance.PortraitRepoID, portrait);
                if (portraitData.Count > 0 && portraitData[0].ContainsKey("sprite"))
                {
                    entry.Add("sprite", portraitData[0]["sprite"]);
                }

                // Every row repeats the conversation partner's UID, so the UI can tie it back to
                // the conversation even for messages the local player sent.
                entry.Add("UID", input["UID"]);
                entry.Add("senderid", senderId.ToString());
                entry.Add("nickname", nickname);
                entry.Add("chatmsg", chatLog[i].Message);
                entry.Add("timestamp", chatLog[i].TimeStamp);
                entry.Add("ismyself", isMyself);
                chatList.Add(entry);
            }
        }

        return chatList;
    }

    /// <summary>
    /// Reads the log of a named chat room, or of the localized public room when input is null or
    /// has no roomname. It returns one row per message with message and timestamp; the nickname
    /// field is set to an empty string on every row.
    /// </summary>
    public static List<DATASET> GetRoomLog(DATASET input)
    {
        List<DATASET> roomList = new List<DATASET>();

        string roomName = LanguageManager.GetString(Instance.MSGID_PublicRoomname, null);
        if (input != null && input.ContainsKey("roomname"))
        {
            roomName = (string)input["roomname"];
        }

        // The second argument is passed as true here and in the other room-log readers of this
        // class.
        List<ChatLogEntry> roomLog = GameClientMgr.GetRoomLog(roomName, true);
        string nickname = string.Empty;

        if (roomLog != null)
        {
            for (int i = 0; i < roomLog.Count; i++)
            {
                DATASET entry = new DATASET();
                entry.Add("nickname", nickname);
                entry.Add("chatmsg", roomLog[i].Message);
                entry.Add("timestamp", roomLog[i].TimeStamp);
                roomList.Add(entry);
            }
        }

        return roomList;
    }

    /// <summary>
    /// Reads the global chat room, whose name comes from the Instance, and turns each message into
    /// a row with sender name, text, timestamp and whether the local player sent it. The input
    /// argument is not read.
    /// </summary>
    public static List<DATASET> GetGlobalChatRoomLog(DATASET input)
    {
        List<DATASET> roomList = new List<DATASET>();

        string roomName = Instance.GlobalChatRoomName;
        List<ChatLogEntry> roomLog = GameClientMgr.GetRoomLog(roomName, true);

        if (roomLog != null)
        {
            // Read once before the loop, since it is the same for every row.
            string myBattleTag = GameClientMgr.GetMyProfileInfo().BattleTag;
            for (int i = 0; i < roomLog.Count; i++)
            {
                DATASET entry = new DATASET();
                ChatLogEntry logEntry = roomLog[i];
                // The sender is stored as slash-separated text and the name is the second part: a
                // sender "12/Nova" gives "Nova". A sender with no '/' has no second part, and
                // indexing it throws.
                string senderName = roomLog[i].Sender.Split(new char[] { '/' })[1];

                entry.Add("nickname", senderName);
                entry.Add("chatmsg", logEntry.Message);
                entry.Add("timestamp", logEntry.TimeStamp);
                // A message counts as the player's own when the sender name equals the player's
                // battle tag.
                entry.Add("ismyself", myBattleTag == senderName);
                roomList.Add(entry);
            }
        }

        return roomList;
    }

    /// <summary>
    /// Takes the oldest entry of the public room log as an announcement, translates its code into
    /// display fields and then calls PopRoomMsg for that room, so repeated calls step through the
    /// queued announcements.
    /// </summary>
    public static DATASET GetAnnouncementMsg(DATASET input)
    {
        string roomName = LanguageManager.GetString(Instance.MSGID_PublicRoomname, null);
        List<ChatLogEntry> roomLog = GameClientMgr.GetRoomLog(roomName, true);

        DATASET result = new DATASET();
        // With a null log the result comes back empty and has no comparebool key; callers should
        // treat a missing key like false.
        if (roomLog != null)
        {
            if (roomLog.Count > 0)
            {
                result.Add("comparebool", true);
                // Index 0 is translated, and only after that is PopRoomMsg called for the room.
                TranslateAnnouncementCodeToString(ref result, roomLog[0].Message);
                GameClientMgr.PopRoomMsg(roomName);
            }
            else
            {
                result.Add("comparebool", false);
            }
        }

        return result;
    }

    /// <summary>
    /// Sends a friend request to data["UID"] and shows the loading overlay until _doneAddFriend
    /// handles the answer. Without a UID key nothing happens and defferedCallback is never invoked.
    /// </summary>
    public static void AddFriend(DATASET data, Action<DATASET> defferedCallback)
    {
        Debug.Log("Add friend request");
        if (data.ContainsKey("UID"))
        {
            long friendUId = Convert.ToInt64(data["UID"]);
            Debug.Log("Add friend ID: " + friendUId);
            UIManager.ShowLoading(true, false, string.Empty);

            // The request targets the local server when the server UI flag is not set.
            bool isLocalServer = !UISetFlag.CheckFlag(Instance.FlagID_Server);
            Debug.Log(isLocalServer);
            GameClientMgr.AddFriend(friendUId, isLocalServer, new GameClientMgrCallback(_doneAddFriend), defferedCallback);
        }
    }

    /// <summary>
    /// Removes data["UID"] from the friend list. The overlay and callback follow the same pattern
    /// as AddFriend, and the call is a no-op without a UID.
    /// </summary>
    public static void DeleteFriend(DATASET data, Action<DATASET> defferedCallback)
    {
        if (data.ContainsKey("UID"))
        {
            long friendUId = Convert.ToInt64(data["UID"]);
            Debug.Log("Del friend ID: " + friendUId);
            UIManager.ShowLoading(true, false, string.Empty);
            GameClientMgr.RemoveFriend(friendUId, new GameClientMgrCallback(_doneDeleteFriend), defferedCallback);
        }
    }

    /// <summary>
    /// Accepts a pending friend request. Only _doneAcceptFriend is attached and no caller callback
    /// is passed.
    /// </summary>
    public static void FriendReqAccept(DATASET input)
    {
        Debug.Log("FriendReqAccept");
        if (input.ContainsKey("UID"))
        {
            long friendUId = Convert.ToInt64(input["UID"]);
            GameClientMgr.FriendReqAccept(friendUId, new GameClientMgrCallback(_doneAcceptFriend), null);
        }
    }

    /// <summary>
    /// Rejects a friend request with neither a completion handler nor a callback, so the outcome is
    /// not reported.
    /// </summary>
    public static void FriendReqReject(DATASET input)
    {
        Debug.Log("FriendReqReject");
        if (input.ContainsKey("UID"))
        {
            long friendUId = Convert.ToInt64(input["UID"]);
            GameClientMgr.FriendReqReject(friendUId, null, null);
        }
    }

    /// <summary>
    /// Prepares this client as the receiver of a friend PvP match before telling the server it
    /// accepts. The opponent info, FPVP game type, stage taken from RoomID and receiver flag are
    /// all set first.
    /// </summary>
    public static void FriendPvpReqAccept(DATASET input)
    {
        Debug.Log("FriendPvpReqAccept");
        if (input.ContainsKey("UID"))
        {
            long friendUId = Convert.ToInt64(input["UID"]);
            // RoomID must be present and numeric; otherwise the indexer or int.Parse throws before
            // any game state is changed.
            int roomId = int.Parse(input["RoomID"].ToString());

            GameManager.SetOpponentInfo(input);
            GameManager.SetGameType(GAMETYPE.FPVP);
            GameManager.SetSelectedStage(roomId);
            GameManager.SetFriendPvpRequestReceiverBool(true);
            GameClientMgr.FriendPvpAccept(friendUId, roomId, null, null);
        }
    }

    public static void FriendPvpReqReject(DATASET input)
    {
        Debug.Log("FriendPvpReqReject");
        // The opponent info is cleared even when input has no UID and no reject is sent.
        GameManager.ResetOpponentInfo();
        if (input.ContainsKey("UID"))
        {
            long friendUId = Convert.ToInt64(input["UID"]);
            GameClientMgr.FriendPvpReject(friendUId, null, null);
        }
    }

    /// <summary>
    /// Asks the server to reset the friend PvP series, but only during an FPVP game with a known
    /// opponent (a nonzero opponent UId); otherwise it does nothing.
    /// </summary>
    public static void ResetFriendPVPSeries()
    {
        if (GameManager.GameType == GAMETYPE.FPVP && GameManager.GetOpponentUId() != 0L)
        {
            GameClientMgr.ResetFriendPVPSeries(GameManager.GetOpponentUId(), null, null);
        }
    }

    /// <summary>
    /// Builds the detail view data for one gift and hands it, with the caller's callback stored
    /// under "callback", to GetPlayerProfileInfo. Version 1 gifts are located by index in the gift
    /// list; version 2 gifts carry their own data and are matched to an item-repo entry by sender
    /// id. Any other version, or a failed check along the way, returns without invoking the
    /// callback.
    /// </summary>
    public static void ViewGift(DATASET data, Action<DATASET> defferedCallback)
    {
        // Gifts that do not state a version are treated as version 1. A stated version must be a
        // boxed int for the cast to succeed.
        int giftVersion = 1;
        if (data.ContainsKey("giftversion"))
        {
            giftVersion = (int)data["giftversion"];
        }

        if (giftVersion == 1)
        {
            // Version 1 needs both index and UID; if either is missing the method returns
            // silently.
            if (!data.ContainsKey("index"))
                return;
            if (!data.ContainsKey("UID"))
                return;

            DATASET giftInfo = new DATASET();
            string itemName = string.Empty;
            string itemSprite = string.Empty;

            int index = Convert.ToInt32(data["index"]);
            giftInfo.Add("index", index);
            long senderUId = Convert.ToInt64(data["UID"]);
            giftInfo.Add("UID", senderUId);
            giftInfo.Add("giftversion", giftVersion);

            List<GiftListItem> giftList = new List<GiftListItem>();
            // Only the presence of the istutorial key counts, not its value; tutorial gifts come
            // from the tutorial command list instead of the player's game info.
            if (data.ContainsKey("istutorial"))
            {
                giftList = UIActionTutorialCommands.GetTutorialGiftListItem();
            }
            else
            {
                giftList = GameClientMgr.GetMyGameInfo().GiftsList;
            }

            // An index at or past the end of the list produces nothing and the callback is not
            // called.
            if (index < giftList.Count)
            {
                switch (giftList[index].ItemType)
                {
                    case ItemType.Hero:
                        // Hero gifts take name, sprite and the high-resolution path and bundle
                        // from the hero repo table when it exists.
                        DATATABLE heroTable = RepoManager.GetRepoDataTable(RepoManager.Instance.HeroRepoID, giftList[index].ItemId, string.Empty);
                        if (heroTable != null)
                        {
                            itemName = heroTable.GetValue("name");
                            itemSprite = heroTable.GetValue("sprite");
                            giftInfo.Add("path_hi", heroTable.GetValue("path_hi"));
                            giftInfo.Add("bundle", heroTable.GetValue("bundle"));
                        }
                        break;

                    case ItemType.Portrait:
                        List<DATASET> portraitData = RepoManager.GetRepoData(RepoManager.Instance.PortraitRepoID, giftList[index].ItemId);
                        if (portraitData != null && portraitData.Count > 0)
                        {
                            if (portraitData[0].ContainsKey("name"))
                            {
                                itemName = portraitData[0]["name"].ToString();
                            }
                            if (portraitData[0].ContainsKey("sprite"))
                            {
                                itemSprite = portraitData[0]["sprite"].ToString();
                            }
                        }
                        break;

                    case ItemType.Skin:
                        List<DATASET> skinData = RepoManager.GetRepoData(RepoManager.Instance.SkinRepoID, giftList[index].ItemId);
                        // A skin gift without a repo row or a heroid ends the whole view with no
                        // callback, unlike the other types, which continue with empty fields.
                        if (skinData.Count <= 0 || !skinData[0].ContainsKey("heroid"))
                            return;

                        int heroId = Convert.ToInt32(skinData[0]["heroid"]);
                        if (skinData[0].ContainsKey("name"))
                        {
                            itemName = skinData[0]["name"].ToString();
                        }
                        if (skinData[0].ContainsKey("path_hi"))
                        {
                            giftInfo.Add("path_hi", (string)skinData[0]["path_hi"]);
                        }
                        if (skinData[0].ContainsKey("bundle"))
                        {
                            giftInfo.Add("bundle", (string)skinData[0]["bundle"]);
                        }

                        // Skins have no sprite of their own here; the icon is the sprite of the
                        // hero the skin belongs to.
                        DATATABLE skinHeroTable = RepoManager.GetRepoDataTable(RepoManager.Instance.HeroRepoID, heroId, string.Empty);
                        if (skinHeroTable != null)
                        {
                            itemSprite = skinHeroTable.GetValue("sprite");
                        }
                        break;

                    case ItemType.Gold:
                    case ItemType.Crystals:
                        // Currency gifts show only an amount; their name and sprite stay empty.
                        giftInfo.Add("amount", giftList[index].ItemQuantity);
                        break;

                    default:
                        break;
                }

                // The gift's ItemType is converted to the shop's ITEM_TYPE so the UI can compare
                // it with shop item types.
                giftInfo.Add("comparetype", (int)ShopManager.ConvertTo_ITEM_TYPE(giftList[index].ItemType));
                giftInfo.Add("message", giftList[index].Message);
                giftInfo.Add("itemname", itemName);
                giftInfo.Add("itemsprite", itemSprite);
                giftInfo.Add("callback", defferedCallback);
                GetPlayerProfileInfo(giftInfo);
            }
        }
        else if (giftVersion == 2)
        {
            // Version 2 requires a giftid key, since the indexer is used without a check. UID and
            // comparetype are fixed at 0 and the raw input is attached under "data".
            DATASET giftInfo = new DATASET();
            giftInfo.Add("giftid", data["giftid"]);
            giftInfo.Add("UID", 0);
            giftInfo.Add("comparetype", 0);
            giftInfo.Add("message", data.ContainsKey("message") ? data["message"] : string.Empty);
            giftInfo.Add("giftversion", giftVersion);
            giftInfo.Add("data", data);

            string itemName = string.Empty;
            string itemSprite = string.Empty;
            int itemRepoId = 0;

            // A linear scan of every item-repo row; the first row whose senderid matches the
            // gift's sender supplies the name, sprite and repo id. Without a match these stay
            // empty and 0.
            List<DATASET> itemsData = RepoManager.GetRepoData(RepoManager.Instance.ItemsRepoID);
            for (int i = 0; i < itemsData.Count; i++)
            {
                DATASET item = itemsData[i];
                if (item.ContainsKey("senderid") && data.ContainsKey("senderid"))
                {
                    // The gift's senderid must be a boxed long, while the repo value is numeric
                    // text that is parsed; a different boxed type fails the cast.
                    long giftSenderId = (long)data["senderid"];
                    long itemSenderId = long.Parse((string)item["senderid"]);
                    if (itemSenderId == giftSenderId)
                    {
                        // The repo name is a table of localized texts, and ExtractFromLanguage
                        // picks the display string from it.
                        itemName = LanguageManager.ExtractFromLanguage(item.GetTableList("name"));
                        itemSprite = (string)item["sprite"];
                        itemRepoId = int.Parse((string)item["id"]);
                        break;
                    }
                }
            }

            giftInfo.Add("itemname", itemName);
            giftInfo.Add("itemsprite", itemSprite);
            giftInfo.Add("itemRepoId", itemRepoId);
            giftInfo.Add("callback", defferedCallback);
            GetPlayerProfileInfo(giftInfo);
        }
    }

    /// <summary>
    /// Adds display fields for one gift item to the given dataset: always itemtype, then per-type
    /// name, sprite, asset paths or amount. Names are added as localized tables from GetTableList,
    /// not as plain strings. Types not listed add nothing beyond itemtype.
    /// </summary>
    public static void _ConvertGiftToDataset(ref DATASET dataset, ITEM_TYPE itemType, int itemId, int itemQuantity)
    {
        dataset.Add("itemtype", (int)itemType);

        switch (itemType)
        {
            case ITEM_TYPE.HERO:
                List<DATASET> heroData = RepoManager.GetRepoData(RepoManager.Instance.HeroRepoID, itemId);
                if (heroData != null && heroData.Count > 0)
                {
                    DATASET hero = heroData[0];
                    if (hero.ContainsKey("name"))
                    {
                        dataset.Add("itemname", hero.GetTableList("name"));
                    }
                    if (hero.ContainsKey("sprite"))
                    {
                        dataset.Add("itemsprite", hero["sprite"].ToString());
                    }
                    if (hero.ContainsKey("path_hi"))
                    {
                        dataset.Add("path_hi", hero["path_hi"].ToString());
                    }
                    if (hero.ContainsKey("bundle"))
                    {
                        dataset.Add("bundle", hero["bundle"].ToString());
                    }
                }
                break;

            case ITEM_TYPE.PORTRAIT:
                List<DATASET> portraitData = RepoManager.GetRepoData(RepoManager.Instance.PortraitRepoID, itemId);
                if (portraitData != null && portraitData.Count > 0)
                {
                    DATASET portrait = portraitData[0];
                    if (portrait.ContainsKey("name"))
                    {
                        dataset.Add("itemname", portrait.GetTableList("name"));
                    }
                    if (portrait.ContainsKey("sprite"))
                    {
                        dataset.Add("itemsprite", portrait["sprite"].ToString());
                    }
                    // Frame fields are added only when both framebundle and frameprefab exist, so
                    // callers never see only one of them.
                    if (portrait.ContainsKey("framebundle") && portrait.ContainsKey("frameprefab"))
                    {
                        dataset.Add("framebundle", portrait["framebundle"]);
                        dataset.Add("frameprefab", portrait["frameprefab"]);
                    }
                }
                break;

            case ITEM_TYPE.SKIN:
                List<DATASET> skinData = RepoManager.GetRepoData(RepoManager.Instance.SkinRepoID, itemId);
                // Skin rows without a heroid add no fields beyond itemtype.
                if (skinData.Count > 0 && skinData[0].ContainsKey("heroid"))
                {
                    DATASET skin = skinData[0];
                    int heroId = Convert.ToInt32(skin["heroid"]);
                    if (skin.ContainsKey("name"))
                    {
                        dataset.Add("itemname", skin.GetTableList("name"));
                    }
                    if (skin.ContainsKey("path_hi"))
                    {
                        dataset.Add("path_hi", (string)skin["path_hi"]);
                    }
                    if (skin.ContainsKey("bundle"))
                    {
                        dataset.Add("bundle", (string)skin["bundle"]);
                    }
                    // The skin's own sprite is preferred; only when it has none is the owning
                    // hero's sprite used.
                    if (skin.ContainsKey("sprite"))
                    {
                        dataset.Add("itemsprite", skin["sprite"]);
                    }
                    else
                    {
                        DATATABLE heroTable = RepoManager.GetRepoDataTable(RepoManager.Instance.HeroRepoID, heroId, string.Empty);
                        if (heroTable != null)
                        {
                            dataset.Add("itemsprite", heroTable.GetValue("sprite"));
                        }
                    }
                }
                break;

            case ITEM_TYPE.GOLD:
            case ITEM_TYPE.CRYSTALS:
                // Currency gifts carry only the quantity; no repo lookup is made.
                dataset.Add("amount", itemQuantity);
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Claims a gift by list index when one is given, otherwise by gift id. With neither key
    /// nothing happens, and neither the overlay nor the callback appears. _doneReceiveGift reports
    /// the result.
    /// </summary>
    public static void ReceiveGift(DATASET input, Action<DATASET> deferredCallback)
    {
        if (input.ContainsKey("index"))
        {
            int index = Convert.ToInt32(input["index"]);
            UIManager.ShowLoading(true, false, string.Empty);
            GameClientMgr.ReceiveGift(index, new GameClientMgrCallback(_doneReceiveGift), deferredCallback);
        }
        else if (input.ContainsKey("giftid"))
        {
            int giftId = Convert.ToInt32(input["giftid"]);
            UIManager.ShowLoading(true, false, string.Empty);
            GameClientMgr.ReceiveGiftById(giftId, new GameClientMgrCallback(_doneReceiveGift), deferredCallback);
        }
    }

    /// <summary>
    /// Handles a claimed gift. The overlay is hidden first, and on success the player-info and
    /// game-info update events are raised before the caller's callback runs, so listeners refresh
    /// before the callback is invoked.
    /// </summary>
    private static void _doneReceiveGift(ServerResult result, object obj, object parm)
    {
        // parm is the Action<DATASET> the request method passed with the call; a null parm means
        // nobody is notified.
        Action<DATASET> callback = null;
        if (parm != null)
            callback = (Action<DATASET>)parm;

        UIManager.ShowLoading(false, false, string.Empty);

        DATASET response = new DATASET();
        if (result == ServerResult.Success)
        {
            response.Add("comparebool", true);
            UIRaiseEvent.RaiseEventByID(Instance.EventID_UpdatedPlayerInfo, null);
            UIRaiseEvent.RaiseEventByID(Instance.EventID_UpdatedPlayerGameInfo, null);
        }
        else
        {
            response.Add("comparebool", false);
        }
        // The message is always the translated result code, so failures also get readable text.
        response.Add("message", TranslateResultCodeToString(Instance.API_Receive_Gift, result));

        if (callback != null)
            callback.Invoke(response);
    }

    /// <summary>
    /// Reports a deck save with comparebool set to whether the result is Success and a translated
    /// message. The callback runs before the overlay shown by SaveDeck is hidden.
    /// </summary>
    private static void _doneSaveDeck(ServerResult result, object obj, object parm)
    {
        Action<DATASET> callback = null;
        if (parm != null)
            callback = (Action<DATASET>)parm;

        DATASET response = new DATASET();
        response.Add("comparebool", result == ServerResult.Success);
        response.Add("message", TranslateResultCodeToString(Instance.API_Save_Deck, result));

        if (callback != null)
            callback.Invoke(response);

        UIManager.ShowLoading(false, false, string.Empty);
    }

    /// <summary>
    /// Reports a deck removal in the same form as _doneSaveDeck, then hides the overlay shown by
    /// RemoveDeck.
    /// </summary>
    private static void _doneRemoveDeck(ServerResult result, object obj, object parm)
    {
        Action<DATASET> callback = null;
        if (parm != null)
            callback = (Action<DATASET>)parm;

        DATASET response = new DATASET();
        response.Add("comparebool", result == ServerResult.Success);
        response.Add("message", TranslateResultCodeToString(Instance.API_Remove_Deck, result));

        if (callback != null)
            callback.Invoke(response);

        UIManager.ShowLoading(false, false, string.Empty);
    }

    /// <summary>
    /// Reports a chat send with success flag and translated message. It does not touch the loading
    /// overlay.
    /// </summary>
    private static void _doneSendChatMsg(ServerResult result, object obj, object parm)
    {
        Action<DATASET> callback = null;
        if (parm != null)
            callback = (Action<DATASET>)parm;

        DATASET response = new DATASET();
        response.Add("comparebool", result == ServerResult.Success);
        response.Add("message", TranslateResultCodeToString(Instance.API_Send_Chat, result));

        if (callback != null)
            callback.Invoke(response);
    }

    /// <summary>
    /// Reports an email change with success flag and translated message, then hides the loading
    /// overlay.
    /// </summary>
    private static void _doneChangeEmail(ServerResult result, object obj, object parm)
    {
        Action<DATASET> callback = null;
        if (parm != null)
            callback = (Action<DATASET>)parm;

        DATASET response = new DATASET();
        response.Add("comparebool", result == ServerResult.Success);
        response.Add("message", TranslateResultCodeToString(Instance.API_Change_Email, result));

        if (callback != null)
            callback.Invoke(response);

        UIManager.ShowLoading(false, false, string.Empty);
    }

    /// <summary>
    /// Reports email verification in the same form, then hides the loading overlay.
    /// </summary>
    private static void _doneVerifyEmail(ServerResult result, object obj, object parm)
    {
        Action<DATASET> callback = null;
        if (parm != null)
            callback = (Action<DATASET>)parm;

        DATASET response = new DATASET();
        response.Add("comparebool", result == ServerResult.Success);
        response.Add("message", TranslateResultCodeToString(Instance.API_Verify_Email, result));

        if (callback != null)
            callback.Invoke(response);

        UIManager.ShowLoading(false, false, string.Empty);
    }

    /// <summary>
    /// Reports a name change; the message is translated with the general API code table rather than
    /// a name-specific one.
    /// </summary>
    private static void _doneChangeName(ServerResult result, object obj, object parm)
    {
        Action<DATASET> callback = null;
        if (parm != null)
            callback = (Action<DATASET>)parm;

        DATASET response = new DATASET();
        response.Add("comparebool", result == ServerResult.Success);
        response.Add("message", TranslateResultCodeToString(Instance.API_General, result));

        if (callback != null)
            callback.Invoke(response);

        UIManager.ShowLoading(false, false, string.Empty);
    }

    /// <summary>
    /// Reports a password change with success flag and translated message, then hides the loading
    /// overlay.
    /// </summary>
    private static void _doneChangePassword(ServerResult result, object obj, object parm)
    {
        Action<DATASET> callback = null;
        if (parm != null)
            callback = (Action<DATASET>)parm;

        DATASET response = new DATASET();
        response.Add("comparebool", result == ServerResult.Success);
        response.Add("message", TranslateResultCodeToString(Instance.API_Change_Password, result));

        if (callback != null)
            callback.Invoke(response);

        UIManager.ShowLoading(false, false, string.Empty);
    }

    /// <summary>
    /// Finishes a login. On success PlayerManager.DoneLogin runs before the caller's callback, so
    /// the callback already sees the logged-in state.
    /// </summary>
    private static void _doneLogin(ServerResult result, object obj, object parm)
    {
        Action<DATASET> callback = null;
        if (parm != null)
            callback = (Action<DATASET>)parm;

        DATASET response = new DATASET();
        if (result == ServerResult.Success)
        {
            response.Add("comparebool", true);
            PlayerManager.DoneLogin();
        }
        else
        {
            response.Add("comparebool", false);
        }

        // Text supplied by the server in obj takes priority; the translated result code is only a
        // fallback when obj is null.
        string message = obj != null ? obj.ToString() : TranslateResultCodeToString(Instance.API_Login, result);
        response.Add("message", message);

        if (callback != null)
            callback.Invoke(response);

        UIManager.ShowLoading(false, false, string.Empty);
    }

    /// <summary>
    /// Finishes account registration; a success is treated as a completed login through
    /// PlayerManager.DoneLogin before the callback runs.
    /// </summary>
    private static void _doneRegister(ServerResult result, object obj, object parm)
    {
        Action<DATASET> callback = null;
        if (parm != null)
            callback = (Action<DATASET>)parm;

        DATASET response = new DATASET();
        if (result == ServerResult.Success)
        {
            response.Add("comparebool", true);
            PlayerManager.DoneLogin();
        }
        else
        {
            response.Add("comparebool", false);
        }
        response.Add("message", TranslateResultCodeToString(Instance.API_Register, result));

        if (callback != null)
            callback.Invoke(response);

        UIManager.ShowLoading(false, false, string.Empty);
    }

    /// <summary>
    /// Finishes registration with a token. The message is only the text passed in obj, and an empty
    /// string when obj is null; no result code is translated.
    /// </summary>
    private static void _doneRegisterGToken(ServerResult result, object obj, object parm)
    {
        Action<DATASET> callback = null;
        if (parm != null)
            callback = (Action<DATASET>)parm;

        DATASET response = new DATASET();
        if (result == ServerResult.Success)
        {
            response.Add("comparebool", true);
            PlayerManager.DoneLogin();
        }
        else
        {
            response.Add("comparebool", false);
        }

        string message = obj != null ? obj.ToString() : string.Empty;
        Debug.Log("message: " + message);
        response.Add("message", message);

        if (callback != null)
            callback.Invoke(response);

        UIManager.ShowLoading(false, false, string.Empty);
    }

    /// <summary>
    /// Finishes automatic login, with success handling like _doneLogin but always using the
    /// translated result code as the message.
    /// </summary>
    private static void _doneAutoLogin(ServerResult result, object obj, object parm)
    {
        Action<DATASET> callback = null;
        if (parm != null)
            callback = (Action<DATASET>)parm;

        DATASET response = new DATASET();
        if (result == ServerResult.Success)
        {
            response.Add("comparebool", true);
            PlayerManager.DoneLogin();
        }
        else
        {
            response.Add("comparebool", false);
        }
        response.Add("message", TranslateResultCodeToString(Instance.API_AutoLogin, result));

        if (callback != null)
            callback.Invoke(response);

        UIManager.ShowLoading(false, false, string.Empty);
    }

    /// <summary>
    /// Finishes automatic guest login; on success it completes the login before notifying the
    /// caller, then hides the overlay.
    /// </summary>
    private static void _doneAutoLoginAsGuest(ServerResult result, object obj, object parm)
    {
        Action<DATASET> callback = null;
        if (parm != null)
            callback = (Action<DATASET>)parm;

        DATASET response = new DATASET();
        if (result == ServerResult.Success)
        {
            response.Add("comparebool", true);
            PlayerManager.DoneLogin();
        }
        else
        {
            response.Add("comparebool", false);
        }
        response.Add("message", TranslateResultCodeToString(Instance.API_Guest_AutoLogin, result));

        if (callback != null)
            callback.Invoke(response);

        UIManager.ShowLoading(false, false, string.Empty);
    }

    /// <summary>
    /// Finishes guest registration, which on success also completes the login through
    /// PlayerManager.DoneLogin before the callback and overlay hide.
    /// </summary>
    private static void _doneRegisterAsGuest(ServerResult result, object obj, object parm)
    {
        Action<DATASET> callback = null;
        if (parm != null)
            callback = (Action<DATASET>)parm;

        DATASET response = new DATASET();
        if (result == ServerResult.Success)
        {
            response.Add("comparebool", true);
            PlayerManager.DoneLogin();
        }
        else
        {
            response.Add("comparebool", false);
        }
        response.Add("message", TranslateResultCodeToString(Instance.API_Guest_Register, result));

        if (callback != null)
            callback.Invoke(response);

        UIManager.ShowLoading(false, false, string.Empty);
    }
}
