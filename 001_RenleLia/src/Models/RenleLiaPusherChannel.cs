/*
 * Describes the payload of a realtime channel event: a type string plus either a chat message
 * under the object key or a typing indicator under typing_object, with whichever is absent from
 * the JSON left null.
 */
using Newtonsoft.Json;

namespace RenleLia.Models
{
    public class RenleLiaPusherChannel
    {
        public message message { get; set; }
    }

    public class message
    {
        public string type { get; set; }
        [JsonProperty("object")]
        public ChatMessage objectParams { get; set; }
        [JsonProperty("typing_object")]
        public TypingIndicator typingObjectParams { get; set; }

    }

    public class TypingIndicator
    {
        [JsonProperty("chat_room")]
        public ChatRoom chatRoom { get; set; }
        [JsonProperty("user_typing_id")]
        public int userTypingId { get; set; }

        [JsonProperty("typing")]
        public bool isTyping { get; set; }
    }
}
