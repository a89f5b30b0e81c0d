/*
 * Plain classes that Newtonsoft fills by property name from the API's JSON. Dates stay strings,
 * and a property absent from a response keeps its default: 0, false or null.
 */
using System.Collections.Generic;

namespace IxreNex.Library
{
    public class AccountModel
    {
        public int Id { get; set; }
        public string Username { get; set; }
        public string AvatarUrl { get; set; }
    }

    public class FriendModel
    {
        public int Id { get; set; }
        public int AccountId { get; set; }
        public string Nickname { get; set; }
        public int UnreadMessagesCount { get; set; }
        public bool IsOnline { get; set; }
    }

    public class FriendsListResponse
    {
        public List<FriendModel> Friends { get; set; }
    }

    /// <summary>
    /// A refused call carries only Sent false, so Messages stays null.
    /// </summary>
    public class LiveChatThreadResponse
    {
        public bool Sent { get; set; }
        public List<LiveChatMessage> Messages { get; set; }
    }

    public class LiveChatMessage
    {
        public int SenderId { get; set; }
        /// <summary>
        /// Holds the receiver's id as a number, while LiveChatManager and Newton_Main pass ids as
        /// strings.
        /// </summary>
        public int Receiver { get; set; }
        public string Message { get; set; }
        public string DateSent { get; set; }
        public string SenderNickname { get; set; }
        public string SenderAvatarUrl { get; set; }
    }
}
