/*
 * Messages for creating a payment order, which returns a transaction id and an order URL, and for
 * verifying that payment with a token, a buyer id and an order id.
 */
using PrileTia.Nornelia.Domain.Enum;
using PrileTia.Nornelia.IAP;
using System;

namespace PrileTia.Nornelia.Net.Web.Dto
{
    public class IAPIAppPayOrderRequest : IAPRequest
    {
        public RuntimePlatform RuntimePlatform;
    }

    public class IAPIAppPayOrderResponse : IAPResponse
    {
        public string TransactionId;
        public string OrderURL;
    }

    public class IAPIAppPayVerifyRequest : BaseRequest
    {
        public string Token;
        public Int64 BuyerId;
        public Int64 OrderId;
    }

    public class IAPIAppPayVerifyResponse : BaseResponse
    {
    }
}
