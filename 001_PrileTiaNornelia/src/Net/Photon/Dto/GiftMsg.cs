/*
 * Donation message types: a reward-list request with no fields of its own, and a send response
 * reporting gold.
 */
using Newtonsoft.Json;
using PrileTia.Nornelia.Domain;

namespace PrileTia.Nornelia.Net.Photon.Dto
{
    #region Request

    public class GetDonationRewardListRequest : BaseRequestMsg
    {

    }

    #endregion

    #region Response

    public class SendDonationResponse : BaseResponseMsg
    {
        /// <summary>
        /// Gold granted for the donation, as reported by the response.
        /// </summary>
        public int GoldReward;
    }
    #endregion
    
}
