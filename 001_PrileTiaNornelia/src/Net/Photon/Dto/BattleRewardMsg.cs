/*
 * Message types for battle rewards: two request types add no fields to their base, and the
 * response reports the chest won.
 */
using Newtonsoft.Json;
using PrileTia.Nornelia.Domain;

namespace PrileTia.Nornelia.Net.Photon.Dto
{
    #region Request
    public class SpinBattleRewardRequest : BaseRequestMsg
    {
        
    }
    
    public class AddBattleRewardRequest : BaseRequestMsg
    {
        
    }
    #endregion

    #region Response

    public class AddBattleRewardResponse : BaseResponseMsg
    {
        public Chest PrizeWon;
    }
    #endregion
}
