/*
 * Holds a chat room as flat fields for SQLite storage: members, latest message and both dates stay
 * plain strings, and no attributes mark a key, index or column name.
 */
using SQLite;

namespace RenleLia.Models
{
    public class ChatRoomLocal
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public int UserId { get; set; }

        public int TypeId { get; set; }

        public string DateCreated { get; set; }

        public string DeletedAt { get; set; }

        public string Members { get; set; }

        public string LatestMessage { get; set; }

        public string ChatImage { get; set; }

        public int UnreadMessageCount { get; set; }
    }
}
