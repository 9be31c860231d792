/*
 * Messages for account and profile services: reading account and profile info, finding user ids by
 * username, battle tag or FbId, changing password, email and nickname, user search, ping, receipt
 * validation, referrals, external registration, GTokenId login and binding, and checking whether
 * an external account exists. Many requests carry a Token string next to their own fields. Lookups
 * answer with a single id, a list of ProfileInfo, or a map of ids.
 */
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.IAP;
using System;
using System.Collections.Generic;

namespace PrileTia.Nornelia.Net.Web.Dto
{
    public class GetAccountInfoRequest : BaseRequest
    {
        /// <summary>
        /// Carries both a UId and a Token.
        /// </summary>
        public Int64 UId;
        public string Token;
    }

    public class GetAccountInfoResponse : BaseResponse
    {
        public Domain.UserInfo userInfo;
    }

    public class GetProfileInfoRequest : BaseRequest
    {
        public Int64 UId;
        /// <summary>
        /// Sits next to the single UId for batch lookups. The response mirrors this with both a
        /// single profileInfo and a ProfileInfoList.
        /// </summary>
        public List<Int64> UIdList;
        public string Token;
    }

    public class GetProfileInfoResponse : BaseResponse
    {
        public ProfileInfo profileInfo;
        public List<ProfileInfo> ProfileInfoList;
    }

    public class GetUserIdByUsernameRequest : BaseRequest
    {
        public string Username;
        public string Token;
    }

    public class GetUserIdByUsernameResponse : BaseResponse
    {
        /// <summary>
        /// Returns the Username alongside the UId that was found.
        /// </summary>
        public Int64 UId;
        public string Username;
    }

    public class GetUserIdByBattleTagRequest : BaseRequest
    {
        public string BattleTag;
        public string Token;
    }

    public class GetUserIdByBattleTagResponse : BaseResponse
    {
        public Int64 UId;
        public string BattleTag;
    }

    public class ChangePasswordRequest : BaseRequest
    {
        public string NewPassword;
        public string Token;
        public string OldPassword;
    }

    public class ChangePasswordResponse : BaseResponse
    {
    }

    public class ResetPasswordRequest : BaseRequest
    {
        public string Username;
    }

    public class ResetPasswordResponse : BaseResponse
    {
    }

    /// <summary>
    /// Uses an Email and a ResetToken instead of the session Token that ChangePasswordRequest
    /// carries.
    /// </summary>
    public class SetNewPasswordRequest : BaseRequest
    {
        public string NewPassword;
        /// <summary>
        /// Sent as a separate field. These types do no check that it matches NewPassword.
        /// </summary>
        public string VerifyPassword;
        public string Email;
        public string ResetToken;
    }

    public class SetNewPasswordResponse : BaseResponse
    {
    }

    public class VerifyEmailRequest : BaseRequest
    {
        public string Token;
    }

    public class VerifyEmailResponse : BaseResponse
    {
    }

    public class SendVerificationEmailRequest : BaseRequest
    {
        public string Token;
    }

    public class SendVerificationEmailResponse : BaseResponse
    {
    }

    public class SearchUserRequest : BaseRequest
    {
        public string KeyWord;
    }

    public class SearchUserResponse : BaseResponse
    {
        public List<ProfileInfo> UserResults;
    }

    public class PingRequest: BaseRequest
    {
    }

    public class PingResponse: BaseResponse
    {
    }

    public class ChangeNicknameRequest : BaseRequest
    {
        public string NewNickname;
        public string Token;
    }

    public class ChangeNicknameResponse : BaseResponse
    {
    }

    /// <summary>
    /// Sends the Username and Password together with the Token.
    /// </summary>
    public class ChangeEmailRequest: BaseRequest
    {
        public string NewEmail;
        public string Username;
        public string Token;
        public string Password;
    }

    public class ChangeEmailResponse : BaseResponse
    {
    }

    /// <summary>
    /// OrderNo is an Int64 while TransactionId is a string. Platform is an IAPPlatforms value, not
    /// the RuntimePlatform that the login messages use.
    /// </summary>
    public class IAPValidatReceiptRequest : BaseRequest
    {
        public Int64 BuyerId;
        public Int64 OrderNo;
        public string Receipt;
        public string ProductId;
        public IAPPlatforms Platform;
        public string TransactionId;
    }

    public class IAPValidateReceiptResponse : BaseResponse
    {
    }

    public class AddReferralRequest : BaseRequest
    {
        public string Token;
        public string ReferralId;
    }

    public class AddReferralResponse : BaseResponse
    {
    }

	public class GetUIdByFbIdRequest : BaseRequest
	{
		public string Token;
		/// <summary>
		/// An array, so one request can look up many FbId values. The response maps string keys to
		/// Int64 user ids.
		/// </summary>
		public string[] FbId;
	}

	public class GetUIdByFbIdResponse : BaseResponse
	{
		public Dictionary<string, Int64> UId;
	}

	public class RegisterExternalRequest : BaseRequest
	{
		public string UserId;
		public string AccessToken;
		public Net.Web.Enum.ExternalProvider ExternalProvider;
		public string Username;
		public string Password;
		public string Email;
		public string Nickname;
		public string Gender;
		/// <summary>
		/// Named Referral here, where the other register requests call it ReferralId.
		/// </summary>
		public string Referral;
		public string IP;
		public RuntimePlatform Platform;
	}

	public class RegisterExternalResponse : BaseResponse
	{
		public string ServerTime;
		public string Token;
	}
	public class GTokenLoginRequest : BaseRequest
	{
		/// <summary>
		/// Sends GTokenId with FbId, Username, Nickname and Email as strings. Like the other login
		/// responses, the reply returns the server time and a token.
		/// </summary>
		public string GTokenId;
		public string FbId;
		public string Username;
		public string Nickname;
		public string Email;
		public RuntimePlatform Platform;
	}

	public class GTokenLoginResponse : BaseResponse
	{
		public string ServerTime;
		public string Token;
	}

	/// <summary>
	/// Pairs a GTokenId with the session Token. The response adds no fields of its own.
	/// </summary>
	public class GTokenBindRequest : BaseRequest
	{
		public string GTokenId;
		public string Token;
	}

	public class GTokenBindResponse : BaseResponse
	{
	}

	public class CheckExternalAccountRequest : BaseRequest
	{
		public string Token;
		public Enum.ExternalProvider ExternalProvider;
		public string Id;
	}

	public class CheckExternalAccountResponse : BaseResponse
	{
		/// <summary>
		/// Only reports whether the account exists; no user id comes back.
		/// </summary>
		public bool Exists;
	}
}
