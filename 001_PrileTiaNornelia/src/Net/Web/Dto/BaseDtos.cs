using PrileTia.Nornelia.IAP;
using PrileTia.Nornelia.Net.Result;
using System;

namespace PrileTia.Nornelia.Net.Web.Dto
{
    /// <summary>
    /// Base of every web service request; the endpoint is named after the request type.
    /// </summary>
    public abstract class BaseRequest
    {
    }

    public abstract class BaseResponse
    {
        public ServerResult Result;
    }

    /// <summary>
    /// Opens a purchase order; sent to "IAPRequest" (store) or "IAPPayPalRequest" (PayPal).
    /// </summary>
    public class IAPRequest : BaseRequest
    {
        public Int64 BuyerId;
        public string ProductId;
        public DateTime TimeBuy;
        public IAPStatusEnums Status;
        public IAPPlatforms Platform;
    }

    public class IAPResponse : BaseResponse
    {
        public Int64 OrderNo;
    }

    public class IAPPayPalResponse : BaseResponse
    {
        public Int64 OrderNo;
        /// <summary>
        /// The PayPal page where the buyer approves the payment.
        /// </summary>
        public string ApprovalUrl;
    }

    public class IAPPayPalVerifyRequest : BaseRequest
    {
        public Int64 BuyerId;
        public Int64 OrderId;
        public string Token;
    }

    public class IAPPayPalVerifyResponse : BaseResponse
    {
    }
}
