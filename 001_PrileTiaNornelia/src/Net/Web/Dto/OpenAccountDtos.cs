/*
 * Messages for creating and linking accounts: binding or unbinding an external provider account
 * for a user id, registering with a username and password or as a guest, and upgrading a guest
 * account. The register responses return a token. The bind and unbind responses return the updated
 * UserInfo. The upgrade response adds no fields of its own.
 */
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Net.Web.Enum;
using PrileTia.Nornelia.UserType;
using System;

namespace PrileTia.Nornelia.Net.Web.Dto
{
    public class BindExternalAccountRequest : BaseRequest
    {
        public Int64 UId;
        public string UserId;
        public string AccessToken;
        public ExternalProvider ExternalProvider;
    }

    public class BindExternalAccountResponse : BaseResponse
    {
        public UserInfo UserInfo;
    }

    /// <summary>
    /// Unlike the bind request, this one also sends Username and Password alongside the provider
    /// credentials.
    /// </summary>
    public class UnBindExternalAccountRequest : BaseRequest
    {
        public Int64 UId;
        public string UserId;
        public string AccessToken;
        public ExternalProvider ExternalProvider;
        public string Username;
        public string Password;
    }

    public class UnBindExternalAccountResponse : BaseResponse
    {
        public UserInfo UserInfo;
    }

    public class RegisterActualRequest : BaseRequest
    {
        public string Username;
        public string Password;
        public string ReferralId;
        public string Nickname;
        public string Email;
        public RuntimePlatform Platform;
    }

    public class RegisterActualResponse : BaseResponse
    {
        public string Token;
    }

    public class RegisterGuestRequest : BaseRequest
    {
        public string Nickname;
        public RuntimePlatform Platform;
    }

    public class RegisterGuestResponse : BaseResponse
    {
        public string Token;
    }

    public class UpgradeGuestRequest : BaseRequest
    {
        public string Username;
        public string Password;
        public string ReferralId;
        public string UserEmail;
        /// <summary>
        /// Takes a Token where the bind requests take a UId.
        /// </summary>
        public string Token;
    }

    public class UpgradeGuestResponse : BaseResponse
    {
    }
}
