using System;
using System.Collections.Generic;

namespace PrileTia.Nornelia.Domain
{
    public class ChatLogEntry
    {
        public string Sender { get; set; }
        public string Message { get; set; }
        public DateTime TimeStamp { get; set; }
    }

    /// <summary>
    /// The messages with one friend or in one room, and whether any arrived unread.
    /// </summary>
    public class ChatInfo
    {
        public List<ChatLogEntry> ChatLog { get; set; } = new List<ChatLogEntry>();
        public bool NewMsg { get; set; }
    }

    /// <summary>
    /// A friend's invitation to a PVP match in one room type.
    /// </summary>
    public class FriendPvpRequest
    {
        public long UId { get; set; }
        public int RoomTypeId { get; set; }
    }
}
