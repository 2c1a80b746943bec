/*
 * Maps a login response: a message, the auth token, and the user, whose key is matched by property
 * name.
 */
using Newtonsoft.Json;

namespace RenleLia.Models
{
    public class RootLogin
    {
        [JsonProperty("message")]
        public string Message { get; set; }
        [JsonProperty("token")]
        public string Token { get; set; }
        public User User { get; set; }

    }
}
