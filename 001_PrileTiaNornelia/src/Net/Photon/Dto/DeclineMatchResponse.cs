/*
 * Empty response type for declining a match, relying wholly on its base.
 */
using Newtonsoft.Json;
using PrileTia.Nornelia.Domain;

namespace PrileTia.Nornelia.Net.Photon.Dto
{
    #region Response

    public class DeclineMatchResponse : BaseResponseMsg
    {
        
    }
    #endregion
    
}
