/*
 * Response type for completing the tutorial; it adds nothing to its base response.
 */
using Newtonsoft.Json;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.UserType;

namespace PrileTia.Nornelia.Net.Photon.Dto
{
    #region Response

    public class CompleteTutorialResponse : BaseResponseMsg
    {
    }
    #endregion
}
