/*
 * Describes a configured gift: its sender id, who may receive it, what it contains, a message, a
 * stock count and a date window. Condition and Data can also be read and written as JSON text
 * through ConditionJSON and DataJSON, which use Newtonsoft.Json. CreateUserGift turns the gift
 * into a GiftListItem for one item type. GiftLog pairs a gift id with a user id and a receive
 * time, and SenderIdConst holds fixed negative sender ids.
 */
using Newtonsoft.Json;
using PrileTia.Nornelia.UserType;
using System;
using System.Collections.Generic;

namespace PrileTia.Nornelia.Domain
{
    public class Gift
    {
        public int Id { get; set; }
        public long SenderId { get; set; }
        public GiftCondition Condition { get; set; }
        public GiftData Data { get; set; }
        public string Message { get; set; }
        public string Description { get; set; }
        public int UnitAvailable { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public bool Enabled { get; set; }

        /// <summary>
        /// The getter returns an empty string when Condition is null. The setter ignores null or
        /// empty text and swallows parse errors, so text that is not valid GiftCondition JSON
        /// leaves Condition as it was.
        /// </summary>
        public string ConditionJSON
        {
            get
            {
                return Condition != null ? JsonConvert.SerializeObject(Condition) : string.Empty;
            }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    try
                    {
                        Condition = JsonConvert.DeserializeObject<GiftCondition>(value);
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Works like ConditionJSON but for Data: null Data reads as empty text, and blank or
        /// unparsable input leaves Data unchanged.
        /// </summary>
        public string DataJSON
        {
            get
            {
                return Data != null ? JsonConvert.SerializeObject(Data) : string.Empty;
            }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    try
                    {
                        Data = JsonConvert.DeserializeObject<GiftData>(value);
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Copies only SenderId and Message from the gift. Quantity defaults to 1 and item id to 0,
        /// and SentDate is taken as UTC at call time. Enabled, the date window, UnitAvailable and
        /// Condition are not checked here.
        /// </summary>
        public GiftListItem CreateUserGift(ItemType itemType, int itemQuantity = 1, int itemId = 0)
        {
            var userGift = new GiftListItem
            {
                SenderId = SenderId,
                Message = Message,
                ItemType = itemType,
                ItemQuantity = itemQuantity,
                ItemId = itemId,
                SentDate = DateTime.UtcNow
            };

            return userGift;
        }
    }
        
    /// <summary>
    /// Every member is nullable or a reference type, so a field missing from the JSON comes back as
    /// null.
    /// </summary>
    public class GiftCondition
    {
        public List<long> ExceptUsers { get; set; }
        public List<long> UserId { get; set; }
        public AccountType? AccountType { get; set; }
        public Faction? Faction { get; set; }
        public int? MinLevel { get; set; }
        public int? MaxLevel { get; set; }
        public string ReferralId { get; set; }
        public int? RegisterAfter { get; set; }
    }

    /// <summary>
    /// Has the same members as RewardInfo but is a separate type, so values must be copied field by
    /// field between the two.
    /// </summary>
    public class GiftData
    {
        public int Gold { get; set; }
        public int Gem { get; set; }
        public List<int> Hero { get; set; }
        public List<int> Skin { get; set; }
        public List<int> Portrait { get; set; }
        public List<int> Frame { get; set; }
    }

    public class GiftLog
    {
        public int GiftId { get; set; }
        public long UserId { get; set; }
        public DateTime ReceiveDate { get; set; }
    }

    public class SenderIdConst
    {
        public const long CompletedTutorial = -1000;
        public const long LevelUpReward = -111;
    }
}
