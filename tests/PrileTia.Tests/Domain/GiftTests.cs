/*
 * Checks that creating a user gift from a gift copies its sender and message, takes item type,
 * quantity and id as given, and stamps the send time in UTC.
 */
using System;
using PrileTia.Nornelia.Domain;
using PrileTia.Nornelia.UserType;
using Xunit;

namespace PrileTia.Tests.Domain
{
    public class GiftTests
    {
        [Fact]
        public void CreateUserGiftCopiesSenderAndMessage()
        {
            var gift = new Gift { SenderId = SenderIdConst.LevelUpReward, Message = "Level up!" };

            GiftListItem item = gift.CreateUserGift(ItemType.SKIN, 2, 7);

            Assert.Equal(SenderIdConst.LevelUpReward, item.SenderId);
            Assert.Equal("Level up!", item.Message);
            Assert.Equal(ItemType.SKIN, item.ItemType);
            Assert.Equal(2, item.ItemQuantity);
            Assert.Equal(7, item.ItemId);
            Assert.Equal(DateTimeKind.Utc, item.SentDate.Kind);
            // The five-second window allows for test run time.
            Assert.True((DateTime.UtcNow - item.SentDate).TotalSeconds < 5);

            // Leaving quantity and id out gives a quantity of 1 and an id of 0.
            GiftListItem gold = gift.CreateUserGift(ItemType.GOLD);
            Assert.Equal(1, gold.ItemQuantity);
            Assert.Equal(0, gold.ItemId);
        }
    }
}
