using System.Collections.Generic;
using Newtonsoft.Json;

namespace RenleLia.Models
{
    public class ChatRoom
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("user_id")]
        public int UserId { get; set; }

        [JsonProperty("type_id")]
        public int TypeId { get; set; }

        [JsonProperty("date_created")]
        public string DateCreated { get; set; }

        [JsonProperty("deleted_at")]
        public string DeletedAt { get; set; }

        [JsonProperty("members")]
        public List<User> Members { get; set; }

        public string LatestMessageShort
        {
            get
            {
                // Type 3 is shown with a fixed GIF label. LatestMessage must not be null here, or
                // this getter throws.
                if (LatestMessage.ChatMessageType == 3)
                {
                    return "sent a GIF from GIPHY.";
                }
                else
                {
                    // Newlines become spaces, then the text is cut to 20 characters plus "...": a
                    // 25-character text shows its first 20 chars followed by "...".
                    return Truncate(LatestMessage.MessageStringWithoutHTML.Replace(System.Environment.NewLine, " "), 20);
                }
            }
            // Setter does nothing, so deserialisation or binding cannot overwrite the derived
            // text.
            set { }
        }

        [JsonProperty("latest_message")]
        public ChatMessage LatestMessage { get; set; }

        [JsonProperty("chat_image")]
        public string ChatImage { get; set; }

        [JsonProperty("unread_message_count")]
        public int UnreadMessageCount { get; set; }

        /// <summary>
        /// True only for a positive count.
        /// </summary>
        public bool UnreadMessageCountVisibility
        {
            get
            {
                if (UnreadMessageCount > 0)
                    return true;
                else
                    return false;
            }
        }

        public string Truncate(string value, int maxChars)
        {
            // A null value throws here.
            return value.Length <= maxChars ? value : value.Substring(0, maxChars) + "...";
        }
    }
}
