/*
 * Holds one roster entry, as the chat client passes it to its roster item callback.
 */
namespace PrileTia.Nornelia.Net.Chat.Dto
{
    public class FriendId
    {
        public FriendId()
        {
        }

        public long UId { get; set; }

        public bool IsPendingFriend { get; set; }

    }
}
