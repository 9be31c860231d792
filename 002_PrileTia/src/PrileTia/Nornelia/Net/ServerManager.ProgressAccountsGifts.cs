/*
 * Wraps the client's server calls for purchases, wishlist, decks, hero unlocks, level completion,
 * gifts, friends and chat, and keeps the account credentials kept in Preferences. Most public
 * methods build an operation object, set its fields, subscribe a private result handler and call
 * Request. When the server answers, that handler removes itself from the operation's Callback and
 * passes the result on to the matching On...Callback delegate, if one is set. Hero-unlock progress
 * lives in two dictionaries, one per team. _populateUnlockProgress fills them,
 * UpdateUnlockProgress reads them, UnlockHeroResult removes entries from them, and
 * ClearUnlockProgress empties them on logout. Chat calls go straight to ChatClient and report
 * CHAT_SERVER_OFFLINE when ChatServerOnline is false.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PrileTia.Nornelia.Net.Operation;
using PrileTia.Nornelia.Net.Result;
using PrileTia.Nornelia.Domain;
using HeroInfo = PrileTia.Nornelia.Domain.HeroInfo;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.UserType;
using PrileTia.Nornelia.Preference;

namespace PrileTia.Nornelia.Net
{
    public partial class ServerManager : MonoBehaviour
    {
        /// <summary>
        /// Result handler for an IAPOperation. On success with a known iap id it reports analytics:
        /// currency gains for some purchase types, then a purchase record for every type. Whatever
        /// the result, it then forwards the result and the operation's PayLoad to OnBuyIAPCallback.
        /// </summary>
        private void BuyIAPResult(ServerResult result, object obj)
        {
            Logger.DebugFormat("BuyIAPResult: {0}", result);

            // obj must be the IAPOperation that raised the callback; any other object makes this
            // null, and the next line throws.
            IAPOperation operation = (obj as IAPOperation);
            // Detaches this handler so the finished operation no longer references it.
            operation.Callback -= BuyIAPResult;

            if (result == ServerResult.SUCCESS)
            {
                // Guards the Repo_IAPShopInfo lookup below; for an unknown id no analytics are
                // sent, but the listener is still called.
                if (GameDataRepo.ValidIAP(operation.iapId))
                {
                    IAPShopInfo iap = GameDataRepo.Repo_IAPShopInfo[operation.iapId];
                    // Only GEM, BUNDLE and COMMANDER report currency gains; any other type skips
                    // to the purchase record.
                    switch(iap.IAPType)
                    {
                        case IAPType.GEM:
                        case IAPType.BUNDLE:
                        case IAPType.COMMANDER:
                            // Zero amounts are skipped, so a bundle with Gem 100 and Gold 0
                            // reports a single GEM gain of 100.
                            if(iap.Gem > 0)
                            {
                                AnalyticsManager.Instance.GainRes(
                                    AnalyticsManager.AM_CURRENCY.GEM, iap.Gem, AnalyticsManager.AM_ITEMTYPE.IAP, iap.IAPType
                                );
                            }

                            if(iap.Gold > 0)
                            {
                                AnalyticsManager.Instance.GainRes(
                                    AnalyticsManager.AM_CURRENCY.GOLD, iap.Gold, AnalyticsManager.AM_ITEMTYPE.IAP, iap.IAPType
                                );
                            }

                            break;
                    }

                    string name = AnalyticsManager.GetEnglishNameForItemType(AnalyticsManager.AM_ITEMTYPE.IAP, iap.ItemId, GAMEFACTION.NONE);                    
                    AnalyticsManager.Instance.InAppPurchase(
                        iap.Price, iap.IAPType, 
                        name, iap.ProductId, 
                        operation.OrderId,
                        operation.GetIAPPlatform()
                    );
                }
            }

            // Runs for failures too, so the listener always learns the outcome; operation.PayLoad
            // is passed through unchanged.
            if (OnBuyIAPCallback != null)
            {
                OnBuyIAPCallback(result, operation.PayLoad);
            }
        }

        /// <summary>
        /// Reads RecentIAPOrderId at call time, so that field must already hold the order to verify
        /// before this is called.
        /// </summary>
        public void IAPPaypalVerify()
        {
            IAPPayPalVerifyOperation operation = new IAPPayPalVerifyOperation(this);
            operation.BuyerId = UserInfo.UId;
            operation.OrderId = RecentIAPOrderId;
            operation.Callback += IAPPaypalVerifyResult;
            operation.Request();
        }

        /// <summary>
        /// Shares OnBuyIAPCallback with BuyIAPResult but always passes a null payload, so that
        /// listener has to handle answers from both flows.
        /// </summary>
        private void IAPPaypalVerifyResult(ServerResult result, object obj)
        {
            Logger.DebugFormat("IAPPaypalVerifyResult: {0}", result);

            BaseOperation operation = (obj as BaseOperation);
            operation.Callback -= IAPPaypalVerifyResult;

            if (OnBuyIAPCallback != null)
            {
                OnBuyIAPCallback(result, null);
            }
        }

        /// <summary>
        /// Add and remove send the same UpdateWishlistOperation and differ only in IsAdd; each has
        /// its own handler and listener.
        /// </summary>
        public void AddToWishlist(ItemType itemType, int itemId)
        {
            UpdateWishlistOperation operation = new UpdateWishlistOperation(this);
            operation.IsAdd = true;
            operation.ItemId = itemId;
            operation.ItemType = itemType;
            operation.Callback += AddToWishlistResult;
            operation.Request();
        }

        /// <summary>
        /// Forwards only the result; the wishlist is not changed locally here.
        /// </summary>
        private void AddToWishlistResult(ServerResult result, object obj)
        {
            BaseOperation operation = (obj as BaseOperation);
            operation.Callback -= AddToWishlistResult;

            if (OnAddToWishlistCallback != null)
            {
                OnAddToWishlistCallback(result, null);
            }
        }

        public void RemoveFromWishlist(ItemType itemType, int itemId)
        {
            UpdateWishlistOperation operation = new UpdateWishlistOperation(this);
            operation.IsAdd = false;
            operation.ItemId = itemId;
            operation.ItemType = itemType;
            operation.Callback += RemoveFromWishlistResult;
            operation.Request();
        }

        private void RemoveFromWishlistResult(ServerResult result, object obj)
        {
            BaseOperation operation = (obj as BaseOperation);
            operation.Callback -= RemoveFromWishlistResult;

            if (OnRemoveFromWishlistCallback != null)
            {
                OnRemoveFromWishlistCallback(result, null);
            }
        }

        /// <summary>
        /// Sends the deck object with its name; no local deck state is changed, and the listener
        /// gets only the result.
        /// </summary>
        public void OverwriteDeck(string deckName, Deck deck)
        {
            Logger.Debug("Server::OverwriteDeckOperation: " + deckName);

            OverwriteDeckOperation operation = new OverwriteDeckOperation(this);
            operation.Callback += OverwriteDeckResult;
            operation.DeckName = deckName;
            operation.Deck = deck;
            operation.Request();

        }

        private void OverwriteDeckResult(ServerResult result, object obj)
        {
            BaseOperation operation = (obj as BaseOperation);
            operation.Callback -= OverwriteDeckResult;

            if (OnOverwriteDeckCallback != null)
            {
                OnOverwriteDeckCallback(result, null);
            }
        }

        /// <summary>
        /// Deletes the deck by name on the server; the listener gets only the result, with a null
        /// payload.
        /// </summary>
        public void RemoveDeck(string deckName)
        {
            Logger.Debug("Server::RemoveDeckOperation: " + deckName);

            RemoveDeckOperation operation = new RemoveDeckOperation(this);
            operation.Callback += RemoveDeckResult;
            operation.DeckName = deckName;
            operation.Request();
        }

        private void RemoveDeckResult(ServerResult result, object obj)
        {
            BaseOperation operation = (obj as BaseOperation);
            operation.Callback -= RemoveDeckResult;

            if (OnRemoveDeckCallback != null)
            {
                OnRemoveDeckCallback(result, null);
            }
        }

        /// <summary>
        /// isForce travels on the operation so UnlockHeroResult can tell a forced unlock apart and
        /// report its gem cost.
        /// </summary>
        public void UnlockHero(int heroId, bool isForce)
        {
            UnlockHeroOperation operation = new UnlockHeroOperation(this);
            operation.Callback += UnlockHeroResult;
            operation.HeroId = heroId;
            operation.isForce = isForce;
            operation.Request();
        }

        /// <summary>
        /// On success the hero is removed from both progress dictionaries, so UpdateUnlockProgress
        /// stops offering it for unlock. Both dictionaries are checked because the id may sit in
        /// either team's table.
        /// </summary>
        private void UnlockHeroResult(ServerResult result, object obj)
        {
            UnlockHeroOperation operation = obj as UnlockHeroOperation;
            operation.Callback -= UnlockHeroResult;

            if (result == ServerResult.SUCCESS)
            {
                if (HeavenHeroesUnlockedInfo.ContainsKey(operation.HeroId))
                {
                    HeavenHeroesUnlockedInfo.Remove(operation.HeroId);
                }

                if (HellHeroesUnlockedInfo.ContainsKey(operation.HeroId))
                {
                    HellHeroesUnlockedInfo.Remove(operation.HeroId);
                }
                
                // A forced unlock is reported as a gem spend of the hero's BuyNowGem price; the id
                // must exist in Repo_HeroShopInfo.
                if (operation.isForce)
                {
                    HeroInfo.HeroShopInfo heroShopInfo = GameDataRepo.Repo_HeroShopInfo[operation.HeroId];
                    AnalyticsManager.Instance.SpendResourceHelper(
                        AnalyticsManager.AM_ITEMTYPE.HERO, operation.HeroId, 0, heroShopInfo.BuyNowGem
                    );
                }
            }

            // Called on failure as well; the progress dictionaries are only changed on SUCCESS.
            if (OnUnlockHeroCallback != null)
            {
                OnUnlockHeroCallback(result, null);
            }
        }

        /// <summary>
        /// Checks every hero waiting in the two progress dictionaries against its unlock conditions
        /// from GameDataRepo. It collects the ids whose player-level and hero requirements are both
        /// met. It sends no unlock request itself; it only hands the collected ids to
        /// OnIncomingUnlockHeroesCallback.
        /// </summary>
        public void UpdateUnlockProgress()
        {
            List<int> list = new List<int>();
            Logger.Debug("UpdateUnlockProgress");

            int heroId = 0;
            // Putting both dictionaries in one list lets a single loop walk the heaven table
            // first, then the hell table.
            List<Dictionary<int, HeroInfo.HeroUnlockConditions>> list_dicKeyValues = new List<Dictionary<int, HeroInfo.HeroUnlockConditions>>();
            list_dicKeyValues.Add(HeavenHeroesUnlockedInfo);
            list_dicKeyValues.Add(HellHeroesUnlockedInfo);

            for (int k = 0; k < list_dicKeyValues.Count; ++k)
            {
                foreach (KeyValuePair<int, HeroInfo.HeroUnlockConditions> kvp in list_dicKeyValues[k])
                {
                    heroId = kvp.Key;
                    HeroInfo.HeroUnlockConditions heroUnlockProgress = kvp.Value;
                    // Every hero id in the progress dictionaries is expected to have an entry in
                    // Repo_HeroUnlockConditions.
                    HeroInfo.HeroUnlockConditions data = GameDataRepo.Repo_HeroUnlockConditions[heroId];

                    // && short-circuits, so the hero requirement is checked only when the
                    // player-level requirement already holds.
                    bool hasFulfilled = (
                        HeroInfo.HeroUnlockConditions.HasFulfill_ReqPlayerLevelInfo(data, ref heroUnlockProgress, HistoryRecord, GameInfo)
                    &&  HeroInfo.HeroUnlockConditions.HasFulfill_ReqHeroInfo(data, ref heroUnlockProgress, GameInfo)
                    );

                    if (hasFulfilled)
                    {
                        Logger.Debug("- Unlock heroId " + heroId);
                        list.Add(heroId);
                    }
                }
            }

            // An empty list is never sent; the listener hears nothing when no hero qualifies.
            if (list.Count > 0 && OnIncomingUnlockHeroesCallback != null)
            {
                OnIncomingUnlockHeroesCallback(ServerResult.SUCCESS, list);
            }
        }

        public void PopulateUnlockProgress()
        {
            // Started by string name, so the coroutine can also be stopped by that name; renaming
            // StartUnlockNewHeroesCheckRoutine breaks this call without a compile error.
            StartCoroutine("StartUnlockNewHeroesCheckRoutine");
        }

        void GetUnlockProgressResult(ServerResult result, object obj)
        {
        }

        /// <summary>
        /// Requests the unlock progress for team A and team B at the same time, waits until both
        /// have answered, stores what arrived, then runs UpdateUnlockProgress once over both
        /// tables.
        /// </summary>
        IEnumerator _populateUnlockProgress()
        {
            GetHeroUnlockProgressOperation operationA = new GetHeroUnlockProgressOperation(this);
            GetHeroUnlockProgressOperation operationB = new GetHeroUnlockProgressOperation(this);

            ServerResult resultA = ServerResult.SUCCESS;
            ServerResult resultB = ServerResult.SUCCESS;
            bool doneA = false;
            bool doneB = false;

            // Each lambda captures the local flags; done is set whatever the result, so a failed
            // request still ends the wait below.
            operationA.Callback += (result, obj) =>
            {
                resultA = result;
                doneA = true;
                (obj as BaseOperation).Callback -= GetUnlockProgressResult;
            };

            operationB.Callback += (result, obj) =>
            {
                resultB = result;
                doneB = true;
                (obj as BaseOperation).Callback -= GetUnlockProgressResult;
            };

            // Team A's answer feeds HeavenHeroesUnlockedInfo and team B's feeds
            // HellHeroesUnlockedInfo, as assigned after the wait.
            operationA.GetTeamType = TeamType.A;
            operationA.Request();

            operationB.GetTeamType = TeamType.B;
            operationB.Request();

            // Loops until both requests have answered, whatever their results.
            while (!(doneA && doneB))
            {
                // Polls every 0.05 seconds; there is no time limit, so the loop ends only once
                // both callbacks have run.
                yield return new WaitForSeconds(0.05f);
            }

            // A null UnlockInfo leaves the existing dictionary in place, so a request that
            // returned nothing keeps the earlier progress instead of clearing it.
            if (operationA.UnlockInfo != null)
            {
                HeavenHeroesUnlockedInfo = operationA.UnlockInfo;
            }

            if (operationB.UnlockInfo != null)
            {
                HellHeroesUnlockedInfo = operationB.UnlockInfo;
            }

            // Runs after both assignments so one pass sees both teams' fresh data.
            UpdateUnlockProgress();
        }

        /// <summary>
        /// Makes sure both dictionaries exist and are empty, so later code that loops over them or
        /// looks up keys finds empty tables rather than null. LogoutAccount calls this.
        /// </summary>
        public void ClearUnlockProgress()
        {
            if (HeavenHeroesUnlockedInfo == null)
            {
                HeavenHeroesUnlockedInfo = new Dictionary<int, HeroInfo.HeroUnlockConditions>();
            }

            HeavenHeroesUnlockedInfo.Clear();

            if (HellHeroesUnlockedInfo == null)
            {
                HellHeroesUnlockedInfo = new Dictionary<int, HeroInfo.HeroUnlockConditions>();
            }

            HellHeroesUnlockedInfo.Clear();
        }

        /// <summary>
        /// Saves a finished stage with its faction and star rating; the listener gets only the
        /// result.
        /// </summary>
        public void CompletePVELevel(Faction faction, int stageId, int starRating)
        {
            SaveCompletedPVELevelOperation operation = new SaveCompletedPVELevelOperation(this);
            operation.Faction = faction;
            operation.StageId = stageId;
            operation.StarRating = starRating;
            operation.Callback += CompletePVELevelResult;
            operation.Request();
        }

        private void CompletePVELevelResult(ServerResult result, object obj)
        {
            BaseOperation operation = (obj as BaseOperation);
            operation.Callback -= CompletePVELevelResult;

            if (OnCompletePVELevelCallback != null)
            {
                OnCompletePVELevelCallback(result, null);
            }
        }

        /// <summary>
        /// Reports the finished tutorial level; the listener gets only the result, with a null
        /// payload.
        /// </summary>
        public void CompleteTutorialLevel(int tutorLevel)
        {
            CompleteTutorialOperation operation = new CompleteTutorialOperation(this);
            operation.TutorialLevel = tutorLevel;
            operation.Callback += CompleteTutorialLevelResult;
            operation.Request();
        }

        private void CompleteTutorialLevelResult(ServerResult result, object obj)
        {
            BaseOperation operation = (obj as BaseOperation);
            operation.Callback -= CompleteTutorialLevelResult;

            if (OnCompleteTutorialLevelCallback != null)
            {
                OnCompleteTutorialLevelCallback(result, null);
            }
        }
    
        //Account System
        public bool IsLogin { get { return Token != string.Empty; } }

        //Account System - G Token
        public bool HasGTokenAccount { get { return Preferences.HasKey("GTokenUsername") && !string.IsNullOrEmpty(Preferences.Get("GTokenUsername"))
                                                      && Preferences.HasKey("GTokenPassword") && !string.IsNullOrEmpty(Preferences.Get("GTokenPassword"));
                                          } }
        /// <summary>
        /// Reads both keys without checking them; call HasGTokenAccount first, which also rejects
        /// empty values.
        /// </summary>
        public void GetGTokenAccountInfo(out string username, out string password)
        {
            username = Preferences.Get( "GTokenUsername" );
            password = Preferences.Get( "GTokenPassword" );
        }

        /// <summary>
        /// When SAVE_LOGIN_INFO is off, nothing is written and any values stored earlier stay as
        /// they were.
        /// </summary>
        public void SetGTokenAccountInfo(string username, string password)
        {
            if (!ConfigManager.SAVE_LOGIN_INFO)
            {
                return;
            }

            Preferences.Set("GTokenUsername", username);
            Preferences.Set("GTokenPassword", password);
        }

        /// <summary>
        /// Removes both keys, so HasGTokenAccount becomes false.
        /// </summary>
        public void ClearGTokenAccountInfo()
        {
            Preferences.Delete("GTokenUsername");
            Preferences.Delete("GTokenPassword");
        }

        //Account System - Actual Account
        public bool HasActualAccount { get { return Preferences.HasKey("ActualUsername") && Preferences.HasKey("ActualPassword"); } }
        
        /// <summary>
        /// HasActualAccount checks only that both keys exist, not that they are non-empty, so this
        /// can return empty strings.
        /// </summary>
        public void GetActualAccountInfo(out string username, out string password)
        {
            username = Preferences.Get( "ActualUsername" );
            password = Preferences.Get( "ActualPassword" );
        }

        /// <summary>
        /// Same SAVE_LOGIN_INFO gate as the other setters: when it is off, earlier values stay in
        /// place.
        /// </summary>
        public void SetActualAccountInfo(string username, string password)
        {
            if (!ConfigManager.SAVE_LOGIN_INFO)
            {
                return;
            }

            Preferences.Set( "ActualUsername", username ); 
            Preferences.Set( "ActualPassword", password );
        }

        public void ClearActualAccountInfo()
        {
            Preferences.Delete( "ActualUsername" );
            Preferences.Delete( "ActualPassword" );
        }

        //Account System - Guest
        public bool HasGuestAccount
        {
            // Only key presence is tested; the stored values are not checked here.
            get { return Preferences.HasKey("GuestUserId") && Preferences.HasKey("GuestPassword"); }
        }

        public bool IsGuestAccountLogin
        {
            // True only when guest credentials are stored, a session token is held and the current
            // AccountType is GUEST.
            get { return HasGuestAccount && IsLogin && AccountType == AccountType.GUEST; }
        }

        public void GetGuestAccountInfo(out long userId, out string password)
        {
            // The id is stored as text by SetGuestAccountInfo, so 12345 is saved as "12345" and
            // parsed back to 12345. A stored value that is not a number makes long.Parse throw.
            userId = long.Parse(Preferences.Get( "GuestUserId" ));
            password = Preferences.Get( "GuestPassword" );
        }

        /// <summary>
        /// Stores the numeric id as a string, which is the form GetGuestAccountInfo parses back.
        /// </summary>
        public void SetGuestAccountInfo(long userId, string password)
        {
            if (!ConfigManager.SAVE_LOGIN_INFO)
            {
                return;
            }

            Preferences.Set( "GuestUserId", userId.ToString() );
            Preferences.Set( "GuestPassword", password );
            
            Logger.Debug(userId);
        }

        public void ClearGuestAccountInfo()
        {
            Preferences.Delete( "GuestUserId" );
            Preferences.Delete( "GuestPassword" );
        }

        //Account System - Facebook Account
        public bool HasFacebookAccount { get { return Preferences.HasKey("FacebookLogin"); } }


        /// <summary>
        /// Only the key's presence matters, since HasFacebookAccount tests HasKey, so an empty
        /// value is stored. Unlike the credential setters, this is not gated by SAVE_LOGIN_INFO.
        /// </summary>
        public void SetFacebookInfo()
        {
            Debug.Log("SET FACEBOOK INFO");

            Preferences.Set( "FacebookLogin", string.Empty );
        }           

        //Account System - GPGS Account
        public bool HasGPGSAccount { get { return Preferences.HasKey("GPGSLogin"); } } 

        /// <summary>
        /// Works like SetFacebookInfo: it stores a presence marker that HasGPGSAccount reads, with
        /// no SAVE_LOGIN_INFO gate.
        /// </summary>
        public void SetGPGSInfo()
        {
            Debug.Log("SET GPGS INFO");

            Preferences.Set( "GPGSLogin", string.Empty );
        }          

        /// <summary>
        /// Removing the marker makes HasFacebookAccount false.
        /// </summary>
        public void ClearFacebookAcc()
        {
            Preferences.Delete( "FacebookLogin" );
        }

        /// <summary>
        /// Removing the marker makes HasGPGSAccount false.
        /// </summary>
        public void ClearGPGSAcc()
        {
            Preferences.Delete( "GPGSLogin" );
        }

        /// <summary>
        /// Ends the session: it cancels any pending friend PvP, drops the token and user id, logs
        /// out of Facebook, clears cached data, disconnects the network clients and resets the
        /// local friend, unlock and chat state. Stored account preferences are left alone, so the
        /// saved logins survive a logout.
        /// </summary>
        public void LogoutAccount()
        {
            // Runs before Token and UId are cleared, so the cancel is sent while the session
            // values are still set.
            if (_tempFriendPvpOpponentId != 0)
            {
                FriendPvpCancel(_tempFriendPvpOpponentId);
            }

            // An empty Token makes IsLogin false, and so IsGuestAccountLogin too.
            Token = string.Empty;
            UId = 0;

            // Calls LogOut only when the Facebook SDK is initialized and a user is logged in.
            if (Facebook.Unity.FB.IsInitialized && Facebook.Unity.FB.IsLoggedIn) 
            {
                Facebook.Unity.FB.LogOut();
            }

            DataManager.Clear();
            PhotonClient.Disconnect();
            ChatClient.Logout();

            ClearFriendList();
            ClearFriendRequests();
            ClearFriendPvpRequests();
            ClearTeamEventMessages();
            ClearUnlockProgress();

            ClearMessageLog();
        }

        /// <summary>
        /// New instances replace the old ones instead of clearing them, so any code still holding
        /// an old reference keeps the old contents.
        /// </summary>
        public void ClearFriendList()
        {
            FriendList = new Dictionary<long, ProfileInfo>();
            PendingAdd = new Dictionary<long, ProfileInfo>();
        }

        public void ClearFriendRequests()
        {
            FriendRequest = new List<string>();
        }

        public void ClearFriendPvpRequests()
        {
            FriendPvpRequest = new Dictionary<long, FriendPvpRequest>();
        }

        public void ClearTeamEventMessages()
        {
            TeamEventMessages = new List<string>();
        }

        public void ClearMessageLog()
        {
            ChatLog = new Dictionary<string, ChatInfo>();
            RoomLog = new Dictionary<string, ChatInfo>();
        }

        /// <summary>
        /// Handles only the first pending item per call, and friend requests take priority over
        /// team messages. Nothing is removed from either list here, and friend request entries must
        /// be numeric id strings for long.Parse.
        /// </summary>
        public void AttemptToFlushFriendReq()
        {
            if (FriendRequest.Count > 0)
            {
                long remoteId = long.Parse(FriendRequest[0]);
                DoQueueCallback(OnIncomingFriendRequestCallback, ServerResult.SUCCESS, remoteId);
            }
            else if (TeamEventMessages.Count > 0)
            {
                ProcessIncomingTeamMessage(TeamEventMessages[0]);
            }
        }

        /// <summary>
        /// Sends AddFriend for each queued id in order, then empties the queue.
        /// </summary>
        public void FlushDelayedFriendAdd()
        {
            for (int k = 0; k < DelayedFriendAdd.Count; ++k)
            {
                AddFriend(DelayedFriendAdd[k], false, true);
            }

            DelayedFriendAdd.Clear();
        }

        /// <summary>
        /// Searches by keyword; the handler passes the operation's PayLoad to OnSearchUserCallback.
        /// </summary>
        public void SearchUser(string keyword)
        {
            SearchUserOperation operation = new SearchUserOperation(this);
            operation.Keyword = keyword;
            operation.Callback += SearchUserResult;
            operation.Request();
        }

        private void SearchUserResult(ServerResult result, object obj)
        {
            Logger.Debug("Server::SearchUserResult: " + result);
            BaseOperation operation = (obj as BaseOperation);
            operation.Callback -= SearchUserResult;

            if (OnSearchUserCallback != null)
            {
                OnSearchUserCallback(result, operation.PayLoad);
            }
        }

        /// <summary>
        /// autoAdd decides what GetFbFriendsResult does with the answer: add the friends itself, or
        /// return the id map to the listener.
        /// </summary>
        public void GetFbFriendsOperation(string[] FbIds, bool autoAdd)
        {
            Debug.LogWarning("Server::GetFbFriendsOperation");

            GetUIdByFbIdOperation operation = new GetUIdByFbIdOperation(this);
            operation.Callback += GetFbFriendsResult;
            operation.autoAdd = autoAdd;
            operation.FbId = FbIds;
            operation.Request();
        }

        /// <summary>
        /// On failure the listener gets the result with no payload. On success with autoAdd, each
        /// returned user id not already in FriendList is added and the listener gets SUCCESS. If
        /// the chat server is offline, nothing is added and the listener gets CHAT_SERVER_OFFLINE.
        /// Without autoAdd the listener gets the Facebook-id to user-id dictionary. For example,
        /// with payload {"a":5,"b":7} and 5 already a friend, only 7 is added.
        /// </summary>
        private void GetFbFriendsResult(ServerResult result, object obj)
        {
            GetUIdByFbIdOperation operation = (obj as GetUIdByFbIdOperation);
            operation.Callback -= GetFbFriendsResult;

            if (result == ServerResult.SUCCESS)
            {
                if (obj != null)
                {
                    // PayLoad must be a Dictionary<string, long>; any other type throws
                    // InvalidCastException.
                    Dictionary<string, long> fbFriends = (Dictionary<string, long>)operation.PayLoad;
                    if (operation.autoAdd == true)
                    {
                        if (ChatServerOnline)
                        {
                            foreach (KeyValuePair<string, long> fbId in fbFriends)
                            {
                                if (!FriendList.ContainsKey(fbId.Value))
                                {
                                    AddFriend(fbId.Value, false, true);
                                }
                            }

                            if (OnGetFbFriendsCallback != null)
                            {
                                OnGetFbFriendsCallback(ServerResult.SUCCESS, null);
                            }
                        }
                        else 
                        {
                            if (OnGetFbFriendsCallback != null)
                            {
                                OnGetFbFriendsCallback(ServerResult.CHAT_SERVER_OFFLINE, null);
                            }
                        }
                    }
                    else if (OnGetFbFriendsCallback != null)
                    {
                        OnGetFbFriendsCallback(result, fbFriends);
                    }
                }
            }
            else if (OnGetFbFriendsCallback != null)
            {
                OnGetFbFriendsCallback(result, null);
            }
        }

        /// <summary>
        /// Profile, player info, history and game info lookups all follow the same pattern: the
        /// user id goes on the operation, and the handler forwards operation.PayLoad to its own
        /// listener.
        /// </summary>
        public void GetPlayerProfile(long userId)
        {
            Logger.Debug("Server::GetPlayerProfile: " + userId);
            
            GetProfileInfoByUIdOperation operation = new GetProfileInfoByUIdOperation(this);
            operation.Callback += GetPlayerProfileResult;
            operation.UId = userId;
            operation.Request();
        }

        private void GetPlayerProfileResult(ServerResult result, object obj)
        {
            Logger.Debug("Server::GetPlayerProfileResult: ");
          
            BaseOperation operation = (obj as BaseOperation);
            operation.Callback -= GetPlayerProfileResult;
            
            if (OnGetPlayerProfileCallback != null)
            {
                OnGetPlayerProfileCallback(result, operation.PayLoad);
            }
        }

        

        public void GetPlayerInfo(long userId)
        {
            Logger.Debug("Server::GetUserInfo: " + userId);
            
            GetPlayerInfoByUIdOperation operation = new GetPlayerInfoByUIdOperation(this);
            operation.UId = userId;
            operation.Callback += GetPlayerInfoResult;
            operation.Request();
        }

        private void GetPlayerInfoResult(ServerResult result, object obj)
        {
            Logger.Debug("Server::GetPlayerInfoResult: ");
          
            BaseOperation operation = (obj as BaseOperation);
            operation.Callback -= GetPlayerInfoResult;
            
            if (OnGetPlayerInfoCallback != null)
            {
                OnGetPlayerInfoCallback(result, operation.PayLoad);
            }
        }

        public void GetHistoryRecord(long userId)
        {
            GetHistoryRecordByUIdOperation operation = new GetHistoryRecordByUIdOperation(this);
            operation.UId = userId;
            operation.Callback += GetHistoryRecordResult;
            operation.Request();
        }

        private void GetHistoryRecordResult(ServerResult result, object obj)
        {
            BaseOperation operation = (obj as BaseOperation);
            operation.Callback -= GetHistoryRecordResult;
            
            if (OnGetHistoryRecordCallback != null)
            {
                OnGetHistoryRecordCallback(result, operation.PayLoad);
            }
        }

        public void GetGameInfo(long userId)
        {
            GetGameInfoByUIdOperation operation = new GetGameInfoByUIdOperation(this);
            operation.UId = userId;
            operation.Callback += GetGameInfoResult;
            operation.Request();
        }

        private void GetGameInfoResult(ServerResult result, object obj)
        {
            BaseOperation operation = (obj as BaseOperation);
            operation.Callback -= GetGameInfoResult;
            
            if (OnGetGameInfoCallback != null)
            {
                OnGetGameInfoCallback(result, operation.PayLoad);
            }
        }

        /// <summary>
        /// Requests the PvP room list; the handler forwards operation.PayLoad to
        /// OnGetPvpRoomsCallback.
        /// </summary>
        public void GetPvpRooms()
        {
            GetPVPRoomsOperation operation = new GetPVPRoomsOperation(this);
            operation.Callback += GetPvpRoomsResult;
            operation.Request();
        }

        private void GetPvpRoomsResult(ServerResult result, object obj)
        {
            BaseOperation operation = (obj as BaseOperation);
            operation.Callback -= GetPvpRoomsResult;
 
            if (OnGetPvpRoomsCallback != null)
            {
                OnGetPvpRoomsCallback(result, operation.PayLoad);
            }
        }

        /// <summary>
        /// Goes through ChatClient rather than an operation; when the chat server is offline the
        /// listener is answered at once with no request sent.
        /// </summary>
        public void GetChatRooms()
        {
            if (ChatServerOnline)
            {
                ChatClient.GetChatrooms();
            }
            else if (OnGetChatRoomsCallback != null)
            {
                OnGetChatRoomsCallback(ServerResult.CHAT_SERVER_OFFLINE, null);
            }
        }

        /// <summary>
        /// No operation is involved, so there is nothing to unsubscribe; obj is forwarded as
        /// received.
        /// </summary>
        private void GetChatRoomsResult(ServerResult result, object obj)
        {
            if (OnGetChatRoomsCallback != null)
            {
                OnGetChatRoomsCallback(result, obj);
            }
        }

        /// <summary>
        /// Sends an item of the given type and id to the receiver's user id; the listener gets the
        /// operation object.
        /// </summary>
        public void GiftItem(long userId, ItemType itemType, int ItemId)
        {
            GiftItemOperation operation = new GiftItemOperation(this);
            operation.Callback += GiftItemResult;
            operation.RecieverUId = userId;
            operation.ItemType = itemType;
            operation.ItemId = ItemId;
            operation.Request();
        }

        /// <summary>
        /// The listener gets obj, the operation itself, not its PayLoad, so it must cast to the
        /// operation type to read any returned data.
        /// </summary>
        private void GiftItemResult(ServerResult result, object obj)
        {
            Logger.DebugFormat("GiftItemResult: {0}", result);
            BaseOperation operation = (obj as BaseOperation);
            operation.Callback -= GiftItemResult;
            
            if (OnGiftItemCallback != null)
            {
                OnGiftItemCallback(result, obj);
            }
        }

        /// <summary>
        /// Claims a gift by its position; ReceiveGiftById sends the same operation type with GiftId
        /// set, and each has its own listener.
        /// </summary>
        public void ReceiveGift(int GiftPos)
        {
            ReceiveGiftOperation operation = new ReceiveGiftOperation(this);
            operation.Callback += ReceiveGiftResult;
            operation.GiftPos = GiftPos;
            operation.Request();
        }

        private void ReceiveGiftResult(ServerResult result, object obj)
        {
            Logger.DebugFormat("ReceiveGiftResult: {0}", result);
            BaseOperation operation = (obj as BaseOperation);
            operation.Callback -= ReceiveGiftResult;
            
            if (OnReceiveGiftCallback != null)
            {
                OnReceiveGiftCallback(result, obj);
            }
        }

        public void ReceiveGiftById(int giftId)
        {
            ReceiveGiftOperation operation = new ReceiveGiftOperation(this);
            operation.Callback += ReceiveGiftByIdResult;
            operation.GiftId = giftId;
            operation.Request();
        }

        private void ReceiveGiftByIdResult(ServerResult result, object obj)
        {
            Logger.DebugFormat("ReceiveGiftByIdResult: {0}", result);
            BaseOperation operation = (obj as BaseOperation);
            operation.Callback -= ReceiveGiftByIdResult;
            
            if (OnReceiveGiftByIdCallback != null)
            {
                OnReceiveGiftByIdCallback(result, obj);
            }
        }

        /// <summary>
        /// Adds the message to the local log, keyed by the receiver's id as a string, before
        /// sending it. Then it reports SUCCESS once the message has been handed to ChatClient,
        /// which is not a delivery confirmation.
        /// </summary>
        public void SendChatMessage(long userId, string msg)
        {
            if (ChatServerOnline)
            {                
                ChatLogEntry msgEntry = new ChatLogEntry();
                msgEntry.Sender = UId.ToString();
                msgEntry.Message = msg;
                msgEntry.TimeStamp = ServerTime.Now;

                if (!ChatLog.ContainsKey(userId.ToString()))
                {
                    ChatLog[userId.ToString()] = new ChatInfo();
                }

                ChatLog[userId.ToString()].ChatLog.Add(msgEntry);

                // At most one entry is dropped per message; a log already holding MAX_CHATMSG
                // entries grows to MAX_CHATMSG + 1 and then loses its oldest entry at index 0.
                if (ChatLog[userId.ToString()].ChatLog.Count > MAX_CHATMSG)
                {
                    ChatLog[userId.ToString()].ChatLog.RemoveAt(0);
                }
                
                ChatClient.SendChatMessage(userId, msgEntry);
                
                if (OnSendChatMessageCallback != null)
                {
                    OnSendChatMessageCallback(ServerResult.SUCCESS, null);
                }
            }
            else if (OnSendChatMessageCallback != null)
            {
                OnSendChatMessageCallback(ServerResult.CHAT_SERVER_OFFLINE, null);
            }
        }

        /// <summary>
        /// Room messages are passed to ChatClient without being added to RoomLog here; SUCCESS
        /// means handed over, not delivered.
        /// </summary>
        public void SendRoomMessage(string roomName, string msg)
        {
            if (ChatServerOnline)
            {                
                ChatClient.SendRoomMessage(roomName, msg);
                
                if (OnSendRoomMessageCallback != null)
                {
                    OnSendRoomMessageCallback(ServerResult.SUCCESS, null);
                }
            } 
            else if (OnSendRoomMessageCallback != null)
            {
                OnSendRoomMessageCallback(ServerResult.CHAT_SERVER_OFFLINE, null);
            }
        }
    }
}
