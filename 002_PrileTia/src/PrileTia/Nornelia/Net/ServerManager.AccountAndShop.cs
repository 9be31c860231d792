/*
 * Sends account, profile, donation, shop and in-app purchase requests to the server and routes
 * each reply back to the caller through a public callback. Each public method builds an operation
 * object, fills in its fields, subscribes a private result handler to the operation's Callback,
 * and only then calls Request. Each handler treats obj as the operation that fired: it
 * unsubscribes itself, so a handler runs once per request, then raises the matching On...Callback
 * if one is set. Login and register handlers also call PopulateUnlockProgress on success. Purchase
 * and registration handlers also report to AnalyticsManager. Most login and new-account paths call
 * LogoutAccount before sending.
 */
using System.Collections;
using System.Collections.Generic;

using Newtonsoft.Json;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.HeroInfo;
using PrileTia.Nornelia.Net.External;
using PrileTia.Nornelia.Net.External.Authen;
using PrileTia.Nornelia.Net.External.FacebookExternal;
using PrileTia.Nornelia.Net.External.Social;
using PrileTia.Nornelia.Net.Operation;
using PrileTia.Nornelia.Net.Photon.Dto;
using PrileTia.Nornelia.Net.Result;
using PrileTia.Nornelia.UserType;
using UnityEngine;

#pragma warning disable 168
#pragma warning disable 219
namespace PrileTia.Nornelia.Net
{
	public partial class ServerManager : MonoBehaviour
	{
		/// <summary>
		/// Detaches itself from the operation, then gives the listener the result with no payload.
		/// Unlock progress is populated only on success, and only after the listener has run.
		/// </summary>
		private void LoginActualAccountResult(ServerResult result, object obj)
		{
			BaseOperation op = obj as BaseOperation;
			op.Callback -= LoginActualAccountResult;

            	if (OnLoginCallback != null) {
                OnLoginCallback(result, null);
			}
			if (result == ServerResult.Success) {
				PopulateUnlockProgress();
			}
		}

		/// <summary>
		/// Ends any current session before sending the guest login, so the reply belongs to the new
		/// guest identity. The result is reported through the shared OnLoginCallback.
		/// </summary>
		public void LoginGuestAccount(long userId, string password)
		{
			LogoutAccount();

			LoginGuestOperation op = new LoginGuestOperation(this);
			Logger.DebugFormat ("Using Guest {0}", userId);
			op.UId = userId;
			op.Password = password;
			op.Callback += LoginGuestAccountResult;

			op.Request();
		}
		/// <summary>
		/// Same ordering as the actual-account handler: the listener runs first, then unlock
		/// progress is populated on success.
		/// </summary>
		private void LoginGuestAccountResult(ServerResult result, object obj)
		{
			BaseOperation op = obj as BaseOperation;
			op.Callback -= LoginGuestAccountResult;

					if (OnLoginCallback != null) {
							OnLoginCallback(result, null);
					}
					if (result == ServerResult.Success) {
							PopulateUnlockProgress();
					}

		}

        /// <summary>
        /// Does not log out. The token is linked to the session that is already logged in. Only
        /// OnGTokenBindCallback hears the result, and unlock progress is not refreshed.
        /// </summary>
        public void BindGTokenToAccount(string gtokenId) {
            BindGTokenOperation op = new BindGTokenOperation(this);
            op.GTokenId = gtokenId;
            op.Callback += BindGtokenAccountResult;
            op.Request();
        }

        private void BindGtokenAccountResult(ServerResult result, object obj)
        {
			BaseOperation op = obj as BaseOperation;
			op.Callback -= BindGtokenAccountResult;

            if (OnGTokenBindCallback != null) {
                OnGTokenBindCallback(result, null);
            }
        }

        /// <summary>
        /// If GameClientMgr.IsLogin(false) reports an active login, the token is bound to that
        /// account and the method returns. In that case only OnGTokenBindCallback fires, never
        /// OnLoginGTokenCallback. Otherwise the old session is closed and a fresh login operation
        /// is sent.
        /// </summary>
        public void LoginGTokenAccount(string gtokenid, string username, string nickname, string fbid = null, string email = null)
        {
            if (GameClientMgr.IsLogin(false) == true) {
                BindGTokenToAccount(gtokenid);
                return;
            }
            LogoutAccount();
            var op = new LoginGTokenOperation(this);
			op.Callback += LoginGTokenAccountResult;
            _startGtokenLogin(op, gtokenid, username, nickname, fbid, email);
		}

        /// <summary>
        /// Sends the same LoginGTokenOperation as the login path. The only difference is the
        /// handler attached, so the reply goes to OnRegisterGTokenCallback instead of
        /// OnLoginGTokenCallback.
        /// </summary>
        public void RegisterGTOkenAccount(string gtokenid, string username, string nickname, string fbid = null, string email = null) {
            if (GameClientMgr.IsLogin(false) == true) {
                BindGTokenToAccount(gtokenid);
                return;
            }
            LogoutAccount();
            var op = new LoginGTokenOperation(this);
            op.Callback += RegisterGTokenAccountResult;

            _startGtokenLogin(op, gtokenid, username, nickname, fbid, email);
        }

        /// <summary>
        /// Callers must attach their handler before calling this, because Request is sent at the
        /// end of this method.
        /// </summary>
        private void _startGtokenLogin(LoginGTokenOperation op, string gtokenid, string username, string nickname, string fbid = null, string email = null) {
            Logger.Debug("server::LoginGTokenAccount: ");
            op.Username = null;
            op.Email = email;
            op.FbId = fbid;
            op.GTokenId = gtokenid;
            op.Nickname = nickname;
            op.Request();
        }

        /// <summary>
        /// On success, unlock progress is populated after the listener has been told.
        /// </summary>
        private void LoginGTokenAccountResult(ServerResult result, object obj)
		{
            Logger.Debug("server::LoginGTokenAccount: ");
			BaseOperation op = obj as BaseOperation;
			op.Callback -= LoginGTokenAccountResult;

            if (OnLoginGTokenCallback != null) {
				OnLoginGTokenCallback(result, null);
			}
            if (result == ServerResult.Success) {
				PopulateUnlockProgress();
            }
		}

        /// <summary>
        /// Mirrors the login handler but notifies the register listener.
        /// </summary>
        private void RegisterGTokenAccountResult(ServerResult result, object obj)
        {
            Logger.Debug("server::RegisterGTokenAccount: ");
            BaseOperation op = obj as BaseOperation;
            op.Callback -= RegisterGTokenAccountResult;

            if (OnRegisterGTokenCallback != null) {
                OnRegisterGTokenCallback(result, null);
            }
            if (result == ServerResult.Success) {
                PopulateUnlockProgress();
            }
        }


		/// <summary>
		/// Logs out first, then sends the provider and its auth data together in one external login
		/// operation.
		/// </summary>
		public void LoginExternal(IAuthenProvider provider, IAuthenData data)
		{
			Logger.Debug("server::LoginExternal: ");
			LogoutAccount();

			LoginExternalOperation op = new LoginExternalOperation(this);
			op.Provider = provider;
			op.Data = data;
			op.Callback += LoginExternalAccountResult;

			op.Request();
		}
		/// <summary>
		/// Unlike the other login handlers, this one populates unlock progress before notifying the
		/// listener.
		/// </summary>
		private void LoginExternalAccountResult(ServerResult result, object obj)
		{
			Logger.Debug("server::LoginExternalAccountResult: ");
			BaseOperation op = obj as BaseOperation;
			op.Callback -= LoginExternalAccountResult;

			if(result == ServerResult.Success)
			{
				PopulateUnlockProgress();
			}

            if (OnLoginExternalCallback != null) {
                OnLoginExternalCallback(result, null);
            }
		}

		#region BindAccount
		/// <summary>
		/// Does not log out. The social identity is attached to the account currently signed in.
		/// </summary>
		public void BindSocialAccount(ISocialProvider provider, ISocialData data)
		{
			Logger.Debug("server::BindSocialAccount: ");

			BindSocialOperation op = new BindSocialOperation(this);
			op.Provider = provider;
			op.Data = data;
			op.Callback += BindSocialAccountResult;

			op.Request();
		}
		private void BindSocialAccountResult(ServerResult result, object obj)
		{
			Logger.Debug("server::BindSocialAccountResult: ");
			BaseOperation op = obj as BaseOperation;
			op.Callback -= BindSocialAccountResult;

            // Any failed bind calls FacebookProvider.Instance.BindFailed(), whatever provider was
            // passed in. This happens before the listener is notified.
            if (result != ServerResult.Success) {
                FacebookProvider.Instance.BindFailed();
            }

			if(OnBindSocialAccountCallback != null)
			{
				OnBindSocialAccountCallback(result, null);
			}
		}

		/// <summary>
		/// Unbinding carries a username and password along with the social provider and data.
		/// </summary>
		public void UnBindSocialAccount(ISocialProvider provider, ISocialData data, string username, string password)
		{
			UnBindSocialOperation op = new UnBindSocialOperation(this);
			op.Provider = provider;
			op.Data = data;
			op.Username = username;
			op.Password = password;
			op.Callback += UnBindSocialAccountResult;

			op.Request();
		}
		private void UnBindSocialAccountResult(ServerResult result, object obj)
		{
			BaseOperation op = obj as BaseOperation;
			op.Callback -= UnBindSocialAccountResult;

			if(OnUnBindSocialAccountCallback != null)
			{
				OnUnBindSocialAccountCallback(result, null);
			}
		}
		#endregion

		/// <summary>
		/// This four-argument overload sends an UpgradeGuestOperation without logging out, so it
		/// acts on the current session. The five-argument overload below logs out and sends a
		/// RegisterActualOperation that includes a nickname. Both report through
		/// RegisterActualAccountResult.
		/// </summary>
		public void RegisterActualAccount(string username, string password, string referralId, string email)
		{
			UpgradeGuestOperation op = new UpgradeGuestOperation(this);
			op.Username = username;
			op.Password = password;
			op.ReferralId = referralId;
			op.Email = email;
			op.Callback += RegisterActualAccountResult;

			op.Request();
		}
		public void RegisterActualAccount(string username, string password, string referralId, string email, string nickname)
		{
			LogoutAccount();

			RegisterActualOperation op = new RegisterActualOperation(this);
			op.Username = username;
			op.Password = password;
			op.ReferralId = referralId;
			op.Email = email;
			op.Nickname = nickname;
			op.Callback += RegisterActualAccountResult;

			op.Request();
		}
		/// <summary>
		/// Serves both overloads. After the listener runs, a successful result populates unlock
		/// progress and records a NORNELIA registration in analytics, whether the request was an
		/// upgrade or a new account.
		/// </summary>
		private void RegisterActualAccountResult(ServerResult result, object obj)
		{
			BaseOperation op = obj as BaseOperation;
			op.Callback -= RegisterActualAccountResult;

            if (OnRegisterActualAccountCallback != null) {
                OnRegisterActualAccountCallback(result, null);
			}

			if (result == ServerResult.Success)
			{
				PopulateUnlockProgress();
				AnalyticsManager.Instance.RegisterAcc(AnalyticsManager.AM_ACCMETHOD.NORNELIA);
			}		
		}

		//Upgrade Guest
		private void UpgradeGuestResult(ServerResult result, object obj)
		{
			BaseOperation op = obj as BaseOperation;
			op.Callback -= UpgradeGuestResult;

			if (OnUpdateGuestAccountCallback != null) {
				OnUpdateGuestAccountCallback(result, null);
				AnalyticsManager.Instance.UpgradeAcc();
			}
		}

		//Register Guest
		public void RegisterGuestAccount(string nickname)
		{
			// Logs out before creating the guest, so the new guest account becomes the session.
			LogoutAccount();

			RegisterGuestOperation op = new RegisterGuestOperation(this);
			op.Nickname = nickname;
			op.Callback += RegisterGuestAccountResult;

			op.Request();
		}
		private void RegisterGuestAccountResult(ServerResult result, object obj)
		{
			BaseOperation op = obj as BaseOperation;
			op.Callback -= RegisterGuestAccountResult;

			if(OnRegisterGuestAccountCallback != null)
			{
				OnRegisterGuestAccountCallback(result, null);
			}

			// On success, unlock progress is refreshed and the registration is tracked with the
			// GUEST method.
			if (result == ServerResult.Success)
			{
				PopulateUnlockProgress();
				AnalyticsManager.Instance.RegisterAcc(AnalyticsManager.AM_ACCMETHOD.GUEST);
			}
		}

		//Register External account with Nornelia
		public void RegisterExternalAccount(string name, string userId, string accessToken)
		{
			// Sends the external user id, access token and display name as one registration. The
			// handler only forwards the result; it does not refresh unlock progress.
			LogoutAccount();

			RegisterExternalOperation op = new RegisterExternalOperation(this);
			op.UserId = userId;
			op.AccessToken = accessToken;
			op.FBName = name;
			op.Callback += RegisterExternalAccountResult;

			op.Request();
		}
		private void RegisterExternalAccountResult(ServerResult result, object obj)
		{
			BaseOperation op = obj as BaseOperation;
			op.Callback -= RegisterExternalAccountResult;

			if(OnRegisterExternalAccountCallback != null)
			{
				OnRegisterExternalAccountCallback(result, null);
			}
		}

		//ChangeNickname
		public void ChangeNickname(string newNickname) 
		{
			ChangeNicknameOperation op = new ChangeNicknameOperation(this);
			op.Nickname = newNickname;
			op.Callback += ChangeNicknameResult;

			op.Request();
		}
		/// <summary>
		/// The nickname, reset-password, email, verify-email and password handlers pass obj, the
		/// finished operation itself, as the payload. The portrait, skin and avatar handlers pass
		/// null instead.
		/// </summary>
		private void ChangeNicknameResult(ServerResult result, object obj)
		{
			BaseOperation op = obj as BaseOperation;
			op.Callback -= ChangeNicknameResult;

			if (OnChangeNicknameCallback != null)
			{
				OnChangeNicknameCallback(result, obj);
			}

		}
		//Reset Password
		public void ResetPassword(string username)
		{
			
			// Only a username is sent with this request.
			ResetPasswordOperation op = new ResetPasswordOperation(this);
			op.Username = username;
			op.Callback += ResetPasswordResult;

			op.Request();
		}
		private void ResetPasswordResult(ServerResult result, object obj)
		{
			BaseOperation op = obj as BaseOperation;
			op.Callback -= ResetPasswordResult;

			if (OnResetPasswordCallback != null)
			{
				OnResetPasswordCallback(result, obj);
			}
		}

		//ChangeEmail
		public void ChangeEmail(string password, string newEmail)
		{
			ChangeEmailOperation op = new ChangeEmailOperation(this);
			// The current ProfileInfo.Nickname is sent along with the new email and the password.
			op.Nickname = ProfileInfo.Nickname;
			op.Email = newEmail;
			op.Password = password;
			op.Callback += ChangeEmailResult;

			op.Request();
		}
		private void ChangeEmailResult(ServerResult result, object obj)
		{
			BaseOperation op = obj as BaseOperation;
			op.Callback -= ChangeEmailResult;

			if (OnChangeEmailCallback != null)
			{
				OnChangeEmailCallback(result, obj);
			}
		}


		//Verify Email
		public void VerifyEmail()
		{
			// The verification request carries no fields of its own.
			SendVerificationEmailOperation op = new SendVerificationEmailOperation(this);
			op.Callback += VerifyEmailResult;

			op.Request();
		}
		private void VerifyEmailResult(ServerResult result, object obj)
		{
			BaseOperation op = obj as BaseOperation;
			op.Callback -= VerifyEmailResult;

			if (OnVerifyEmailCallback != null)
			{
				OnVerifyEmailCallback(result, obj);
			}
		}

		//ChangePassword
		public void ChangePassword(string oldPassword, string newPassword)
		{
			ChangePasswordOperation op = new ChangePasswordOperation(this);
			op.OldPassword = oldPassword;
			op.NewPassword = newPassword;
			op.Callback += ChangePasswordResult;

			op.Request();
		}	
		private void ChangePasswordResult(ServerResult result, object obj)
		{
			BaseOperation op = obj as BaseOperation;
			op.Callback -= ChangePasswordResult;

			if (OnChangePasswordCallback != null)
			{
				OnChangePasswordCallback(result, obj);
			}
		}	

		//ChangePortrait
		public void ChangePortrait(int portraitId)
		{
				// The portrait, skin and avatar changes each send only ids. Their listeners
				// receive a null payload.
				Logger.Debug("Server::ChangePortraitOperation: " + portraitId);
			ChangePortraitOperation op = new ChangePortraitOperation(this);
			op.PortraitId = portraitId;
			op.Callback += ChangePortraitResult;

			op.Request();
		}	
		private void ChangePortraitResult(ServerResult result, object obj)
		{
			BaseOperation op = obj as BaseOperation;
			op.Callback -= ChangePortraitResult;

			if (OnChangePortraitCallback != null)
			{
				OnChangePortraitCallback(result, null);
			}
		}	

		//ChangeSkin
		public void ChangeSkin(int heroId, int skinId)
		{
			Logger.Debug("Server::ChangeSkinOperation: " + skinId);
			ChangeSkinOperation op = new ChangeSkinOperation(this);
			op.HeroId = heroId;
			op.SkinId = skinId;
			op.Callback += ChangeSkinResult;
		
			op.Request();
		}	
		private void ChangeSkinResult(ServerResult result, object obj)
		{
			BaseOperation op = obj as BaseOperation;
			op.Callback -= ChangeSkinResult;
		
			if (OnChangeSkinCallback != null)
			{
				OnChangeSkinCallback(result, null);
			}
		}	

		//ChangeAvatar
		public void ChangeAvatar(int avatarId)
		{
			Logger.Debug("Server::ChangeAvatarOperation: " + avatarId);
			ChangeAvatarOperation op = new ChangeAvatarOperation(this);
			op.AvatarId = avatarId;
			op.Callback += ChangeAvatarResult;

			op.Request();
		}	
		private void ChangeAvatarResult(ServerResult result, object obj)
		{
			BaseOperation op = obj as BaseOperation;
			op.Callback -= ChangeAvatarResult;

			if (OnChangeAvatarCallback != null)
			{
				OnChangeAvatarCallback(result, null);
			}
		}


		//Donation
		public void GetDonationRewardList()
		{
			// Each of the three donation requests below has its own handler and its own listener
			// event.
			GetDonationRewardListOperation op = new GetDonationRewardListOperation(this);
			op.Callback += GetDonationRewardsResult;
			
			op.Request();
		}	

		/// <summary>
		/// The donation id selects which summary the server returns.
		/// </summary>
		public void GetDonationSummary(int id)
		{
			GetDonationSummaryOperation op = new GetDonationSummaryOperation(this);
			op.DonationId = id;
			op.Callback += GetDonationSummaryResult;

			op.Request();
		}

		/// <summary>
		/// Example: SendDonation(50, 3) sends Amount 50 and DonationId 3.
		/// </summary>
		public void SendDonation(int gems, int id)
		{
			SendDonationOperation op = new SendDonationOperation(this);
			op.Amount = gems;
			op.DonationId =id;
			op.Callback += SendDonationResult;

			op.Request();
		}

		private void GetDonationSummaryResult(ServerResult result, object obj)
		{
			// The handler is detached and the listener raised on every result; on failure the
			// listener gets no payload and a log line is written.
			if(result == ServerResult.Success)
			{
				BaseOperation op = obj as BaseOperation;
				op.Callback -= GetDonationSummaryResult;

				if(OnGetDonationSummaryCallback != null)
				{
					// On success the listener receives the operation's PayLoad, not the operation
					// object.
					OnGetDonationSummaryCallback(result, op.PayLoad);
				}
			}
			else
			{
				Debug.LogError("Failed to send donation: " + result);
				BaseOperation failedOp = obj as BaseOperation;
				failedOp.Callback -= GetDonationSummaryResult;

				if(OnGetDonationSummaryCallback != null)
				{
					OnGetDonationSummaryCallback(result, null);
				}
			}
		}

		private void SendDonationResult(ServerResult result, object obj)
		{
			// The reply is cast to SendDonationOperation so that Amount and DonationId can be read
			// back for analytics. The listener always receives the PayLoad, whatever the result.
			SendDonationOperation op = obj as SendDonationOperation;
			op.Callback -= SendDonationResult;
			
			if(OnSendDonationCallback != null)
			{
				OnSendDonationCallback(result, op.PayLoad);
			}

			// Continuing the example above, a success records a 50-gem spend under item "3" and a
			// gold gain equal to the response's GoldReward under the same item. Both analytics
			// calls happen after the listener has run.
			if (result == ServerResult.Success)
			{
				// AnalyticsManager - spend gem on donation
				AnalyticsManager.Instance.SpendRes(AnalyticsManager.AM_CURRENCY.GEM, op.Amount, AnalyticsManager.AM_ITEMTYPE.DONATION, op.DonationId.ToString());

				// AnalyticsManager - gain gold reward for donation
				SendDonationResponse resp = (op.PayLoad as SendDonationResponse);
				// The payload is read as a SendDonationResponse to get the gold reward amount.
				AnalyticsManager.Instance.GainRes(AnalyticsManager.AM_CURRENCY.GOLD, resp.GoldReward, AnalyticsManager.AM_ITEMTYPE.DONATION, op.DonationId.ToString());
			}
		}

		private void GetDonationRewardsResult(ServerResult result, object obj)
		{
			// Same rule as the summary handler: a failed request still reaches callers, with no
			// payload.
			if(result == ServerResult.Success)
			{
				BaseOperation op = obj as BaseOperation;
				op.Callback -= GetDonationRewardsResult;

				if(OnGetDonationRewardListCallback != null)
				{
					OnGetDonationRewardListCallback(result, op.PayLoad);
				}
			}
			else
			{
				Debug.LogError("Failed to get donation rewards: " + result);
				BaseOperation failedOp = obj as BaseOperation;
				failedOp.Callback -= GetDonationRewardsResult;

				if(OnGetDonationRewardListCallback != null)
				{
					OnGetDonationRewardListCallback(result, null);
				}
			}
		}
		
		//GetLatestPrice_Hero
		public void GetLatestPrice_Hero()
		{
			Logger.Debug("Server::GetLatestPrice_Hero: ");
			GetLatestPriceHeroOperation op = new GetLatestPriceHeroOperation(this);
			op.Callback += GetLatestPrice_HeroResult;

			op.Request();
		}

		/// <summary>
		/// Hands the server's payload straight to the listener, on success or failure.
		/// </summary>
		private void GetLatestPrice_HeroResult(ServerResult result, object obj)
		{
			BaseOperation op = obj as BaseOperation;
			op.Callback -= GetLatestPrice_HeroResult;

			if (OnGetLatestPrice_HeroCallback != null)
			{
				OnGetLatestPrice_HeroCallback(result, op.PayLoad);
			}
		}

		//GetLatestPrice_Portrait
		public void GetLatestPrice_Portrait(ItemType itemType)
		{
            // Any item type other than ITEM_PORTRAIT returns without sending a request. In that
            // case OnGetLatestPrice_PortraitCallback never fires for the call.
            if (itemType != ItemType.ITEM_PORTRAIT) {
                return;
            }
            Logger.Debug("Server::GetLatestPrice_Portrait: ");
            GetLatestPriceItemOperation op = new GetLatestPriceItemOperation(this);
            op.itemType = itemType;
            op.Callback += GetLatestPrice_PortraitResult;

			op.Request();
		}

		/// <summary>
		/// Uses the same operation class as the portrait query but has no type filter. Its reply
		/// goes to OnGetLatestPrice_ItemCallback, even when the type is ITEM_PORTRAIT.
		/// </summary>
		public void GetLatestPrice_Item(ItemType itemType)
		{
			Logger.Debug("Server::GetLatestPrice_Item: ");

			GetLatestPriceItemOperation op = new GetLatestPriceItemOperation(this);
            op.itemType = itemType;
            op.Callback += GetLatestPrice_ItemResult;

			op.Request();
		}

		private void GetLatestPrice_PortraitResult(ServerResult result, object obj)
		{
			BaseOperation op = obj as BaseOperation;
			op.Callback -= GetLatestPrice_PortraitResult;

			if (OnGetLatestPrice_PortraitCallback != null)
			{
				OnGetLatestPrice_PortraitCallback(result, op.PayLoad);
			}
		}

		private void GetLatestPrice_ItemResult(ServerResult result, object obj)
		{
			BaseOperation op = obj as BaseOperation;
			op.Callback -= GetLatestPrice_ItemResult;

			if (OnGetLatestPrice_ItemCallback != null)
			{
				OnGetLatestPrice_ItemCallback(result, op.PayLoad);
			}
		}

		//BuyPortrait
		public void BuyPortrait(int portraitId)
		{
			// Attaching the handler before setting PortraitId is fine, because nothing is sent
			// until Request.
			BuyPortraitOperation op = new BuyPortraitOperation(this);
			op.Callback += BuyPortraitResult;
			op.PortraitId = portraitId;

			op.Request();
		}

		private void BuyPortraitResult(ServerResult result, object obj)
		{
			Logger.DebugFormat("BuyPortraitResult: {0}", result);
			// On success, the portrait's gold and gem prices are looked up in the local
			// Repo_PortraitShopInfo by the id the operation carried. They are reported to
			// analytics before the listener is notified.
			BuyPortraitOperation op = (obj as BuyPortraitOperation);
			op.Callback -= BuyPortraitResult;

			if (result == ServerResult.Success)
			{
				// analytics
				PortraitShopInfo portraitShopInfo =  GameDataRepo.Repo_PortraitShopInfo[op.PortraitId];
				AnalyticsManager.Instance.SpendResourceHelper(AnalyticsManager.AM_ITEMTYPE.PORTRAIT, op.PortraitId, portraitShopInfo.Gold, portraitShopInfo.Gem);
			}

			if (OnBuyPortraitCallback != null)
			{
				OnBuyPortraitCallback(result, null);
			}
		}

		//BuyHero
		public void BuyHero(int heroId)
		{
			BuyHeroOperation op = new BuyHeroOperation(this);
			op.Callback += BuyHeroResult;
			op.HeroId = heroId;

			op.Request();
		}

		private void BuyHeroResult(ServerResult result, object obj)
		{
			Logger.DebugFormat("BuyHeroResult: {0}", result);
			BuyHeroOperation op = (obj as BuyHeroOperation);
			op.Callback -= BuyHeroResult;

			if (result == ServerResult.Success)
			{
				// analytics
				HeroShopInfo heroShopInfo =  GameDataRepo.Repo_HeroShopInfo[op.HeroId];
				// Hero purchases are recorded with a gold cost of 0; only the gem price from
				// HeroShopInfo is reported.
				AnalyticsManager.Instance.SpendResourceHelper(AnalyticsManager.AM_ITEMTYPE.HERO, op.HeroId, 0, heroShopInfo.Gem);
			}

			if (OnBuyHeroCallback != null)
			{
				OnBuyHeroCallback(result, null);
			}
		}

		//BuySkin
		public void BuySkin(int skinId)
		{
			BuyHeroSkinOperation op = new BuyHeroSkinOperation(this);
			op.HeroSkinId = skinId;
			op.Callback += BuySkinResult;

			op.Request();
		}

		private void BuySkinResult(ServerResult result, object obj)
		{
			Logger.DebugFormat("BuySkinResult: {0}", result);
			BuyHeroSkinOperation op = (obj as BuyHeroSkinOperation);
			op.Callback -= BuySkinResult;

			// As with portraits, the skin's gold and gem prices come from the local shop table,
			// keyed by the id sent.
			if (result == ServerResult.Success)
			{
				// analytics
				HeroSkinShopInfo skinShopInfo = GameDataRepo.Repo_HeroSkinShopInfo[op.HeroSkinId];
				AnalyticsManager.Instance.SpendResourceHelper(AnalyticsManager.AM_ITEMTYPE.SKIN, op.HeroSkinId, skinShopInfo.Gold, skinShopInfo.Gem);
			}

			if (OnBuySkinCallback != null)
			{
				OnBuySkinCallback(result, null);
			}
		}

		//BuyIAP
		public void BuyIAP(int iapId)
		{
			// Starts the coroutine by its name string with iapId as its single argument, so the
			// purchase can wait across frames for the store to be ready.
			StartCoroutine("_buyIAP", iapId);
		}
		private IEnumerator _buyIAP(int iapId)
		{
			IAPOperation op = new IAPOperation(this);
			// RecentIAPOrderId is cleared before any waiting, so callers do not see a previous
			// order's id while this purchase is pending.
			RecentIAPOrderId = 0;
			while(IAPOperation.UnibillReady == false)
			{
				// Waits one frame per pass until IAPOperation.UnibillReady becomes true. No
				// timeout is applied.
				yield return null;
			}

			// Reports Failure with no payload and stops without sending when the store is
			// initialized but not ready.
			if(IAPOperation.UnibillInitialized == true && IAPOperation.UnibillReady == false)
			{
				if(OnBuyIAPCallback != null)
				{
					OnBuyIAPCallback(ServerResult.Failure, null);
				}
				yield break;
			}

			op.Callback += BuyIAPResult;
			// ProductId defaults to an empty string. It is replaced only when
			// GameDataRepo.ValidIAP accepts the id; otherwise the request is sent with the empty
			// ProductId.
			op.ProductId = string.Empty;
			op.iapId = iapId;

			if(GameDataRepo.ValidIAP(iapId) == true)
			{
				op.ProductId = GameDataRepo.GetProductIdByIapId(iapId);
			}

			// BuyIAPResult receives the outcome of this request.
			op.Request();
		}
	}
}
