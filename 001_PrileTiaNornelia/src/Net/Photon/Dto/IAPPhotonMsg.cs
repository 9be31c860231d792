/*
 * Purchase request naming a user and a product by numeric ids, paired with a response that adds no
 * fields.
 */
using Newtonsoft.Json;
using PrileTia.Nornelia.UserType;
using PrileTia.Nornelia.Domain;

namespace PrileTia.Nornelia.Net.Photon.Dto
{
    public class IAPPhotonRequest : BaseRequestMsg
    {
        public long uID;
        public long productID;
    }

    public class IAPPhotonResponse : BaseResponseMsg
    {
        
    }
}
