/*
 * Two price-lookup request types: the hero one takes no arguments, the item one names the item
 * type.
 */
using Newtonsoft.Json;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.UserType;

namespace PrileTia.Nornelia.Net.Photon.Dto
{
    public class GetLatestPriceHeroRequest : BaseRequestMsg
    {

    }

    public class GetLatestPriceItemRequest : BaseRequestMsg
    {
        public ItemType itemType;
    }
}
