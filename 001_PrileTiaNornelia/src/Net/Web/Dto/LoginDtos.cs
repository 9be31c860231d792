/*
 * Messages for three ways to log in: by username and password, as a guest by user id and password,
 * or through an external provider with its user id and access token. All three responses return
 * the server time, a token and a ban reason. The external login also reports whether a new account
 * was created.
 */
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.Net.Web.Enum;
using System;

namespace PrileTia.Nornelia.Net.Web.Dto
{
    public class LoginActualRequest : BaseRequest
    {
        public string Username;
        public string Password;
        public RuntimePlatform Platform;
    }

    public class LoginActualResponse : BaseResponse
    {
        public string ServerTime;
        public string Token;
        public string BanReason;
    }

    public class LoginGuestRequest : BaseRequest
    {
        public Int64 UId;
        public string Password;
        public RuntimePlatform Platform;
    }

    public class LoginGuestResponse : BaseResponse
    {
        public string ServerTime;
        public string Token;
        public string BanReason;
    }

    public class LoginExternalRequest : BaseRequest
    {
        public string UserId;
        public string AccessToken;
        public ExternalProvider ExternalProvider;
        public string Username;
        public string Password;
        public RuntimePlatform Platform;
    }

    public class LoginExternalResponse : BaseResponse
    {
        public string ServerTime;
        public string Token;
        public string BanReason;
        public bool IsNewAccount;
    }
}
