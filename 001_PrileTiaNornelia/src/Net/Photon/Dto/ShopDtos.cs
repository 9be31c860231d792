/*
 * Shop, gift, wishlist and donation payloads: requests to unlock or buy heroes, skins and
 * portraits, send and claim gifts, edit the wishlist and donate. Most of the answers are empty
 * responses. The two latest-price responses also have static Serialize and Deserialize methods
 * that turn the object into UTF-8 JSON bytes through Newtonsoft.Json and back. The donation
 * responses pair the community goals with the player's own amounts.
 */
using Newtonsoft.Json;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.UserType;
using System.Collections.Generic;
using System.Text;

namespace PrileTia.Nornelia.Net.Photon.Dto
{
    #region Request
    public class UnlockHeroConditionRequest : BaseRequestMsg
    {
        public int HeroId;
    }

    public class UnlockHeroRequest : BaseRequestMsg
    {
        public int HeroId;
        public bool isForce;
    }

    public class BuyHeroRequest : BaseRequestMsg
    {
        public int HeroId;
    }

    public class BuyHeroSkinRequest : BaseRequestMsg
    {
        public int HeroSkinId;
    }

    public class BuyPortraitRequest : BaseRequestMsg
    {
        public int PortraitId;
    }

    public class GiftItemRequest : BaseRequestMsg
    {
        public long ReceiverUId;
        /// <summary>
        /// ItemId is read together with ItemType, which names the kind of item being sent.
        /// </summary>
        public int ItemId;
        public ItemType ItemType;
    }

    /// <summary>
    /// Claims a gift by its index or, when GiftId is set, by its id.
    /// </summary>
    public class ReceiveGiftRequest : RecieveGiftRequest
    {
        public int? GiftId;
    }

    public class UpdateWishlistRequest : BaseRequestMsg
    {
        public bool IsAdd;
        public int ItemId;
        public ItemType ItemType;
    }

    public class GetDonationSummaryRequest : BaseRequestMsg
    {
        public long DonationId;
    }

    public class SendDonationRequest : BaseRequestMsg
    {
        public long DonationId;
        /// <summary>
        /// An int, so a single donation is capped at int's limit.
        /// </summary>
        public int Amount;
    }
    #endregion

    #region Response
    public class UnlockHeroConditionResponse : BaseResponseMsg
    {
    }

    public class UnlockHeroResponse : BaseResponseMsg
    {
    }

    public class BuyHeroResponse : BaseResponseMsg
    {
    }

    public class BuyHeroSkinResponse : BaseResponseMsg
    {
    }

    public class BuyPortraitResponse : BaseResponseMsg
    {
    }

    public class GiftItemResponse : BaseResponseMsg
    {
    }

    public class ReceiveGiftResponse : BaseResponseMsg
    {
    }

    public class UpdateWishlistResponse : BaseResponseMsg
    {
    }

    /// <summary>
    /// Also registered as a Photon custom type; its bytes are the UTF-8 JSON.
    /// </summary>
    public class GetLatestPriceHeroResponse : BaseResponseMsg
    {
        public List<HeroPriceInfo> LatestHeroPriceInfos;

        /// <summary>
        /// Takes object, which is the shape a Photon custom-type serializer has. With no list set,
        /// the output is the UTF-8 bytes of {"LatestHeroPriceInfos":null}, because Newtonsoft
        /// writes nulls by default.
        /// </summary>
        public static byte[] Serialize(object obj)
        {
            return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(obj));
        }

        public static object Deserialize(byte[] data)
        {
            // Reads the bytes as UTF-8 and rebuilds the response. Text that is not valid JSON
            // makes Newtonsoft throw, and the text null yields null.
            return JsonConvert.DeserializeObject<GetLatestPriceHeroResponse>(Encoding.UTF8.GetString(data));
        }
    }

    /// <summary>
    /// itemType echoes the request, so the asking operation can tell its answer apart.
    /// </summary>
    public class GetLatestPriceItemResponse : BaseResponseMsg
    {
        public ItemType itemType;
        public List<ItemPriceInfo> LatestItemPriceInfos;

        /// <summary>
        /// Same JSON round trip as the hero response. itemType is written alongside the list as its
        /// enum number by default, so the echoed value survives the trip.
        /// </summary>
        public static byte[] Serialize(object obj)
        {
            return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(obj));
        }

        public static object Deserialize(byte[] data)
        {
            return JsonConvert.DeserializeObject<GetLatestPriceItemResponse>(Encoding.UTF8.GetString(data));
        }
    }

    public class SpinBattleRewardResponse : BaseResponseMsg
    {
        public Chest PrizeWon;
    }

    public class GetDonationRewardListResponse : BaseResponseMsg
    {
        /// <summary>
        /// Each goal's long Id is the kind of key MyDonations uses, so goal 7's own amount is
        /// MyDonations[7] when present.
        /// </summary>
        public List<DonationReward> DonationRewards;
        /// <summary>
        /// The player's own amount per donation id.
        /// </summary>
        public Dictionary<long, int> MyDonations;
    }

    public class GetDonationSummaryResponse : BaseResponseMsg
    {
        /// <summary>
        /// One DonationLog per donor, each carrying its Rank and Amount.
        /// </summary>
        public List<DonationLog> DonationSummary;
    }
    #endregion

    #region Event
    /// <summary>
    /// Carries no data; the event type alone signals the purchase.
    /// </summary>
    public class IAPSuccessEvent : BaseEventMsg
    {
    }
    #endregion
}
