/*
 * Parses the unread-count reply; a new instance has a null Code and a count of 0.
 */
using Newtonsoft.Json;

namespace RenleLia.Models
{
    public class UnreadMessagesCount
    {
        [JsonProperty("Code")]
        public string Code { get; set; }

        [JsonProperty("UnreadMessageCount")]
        public int UnreadMessageCount { get; set; }
    }
}
