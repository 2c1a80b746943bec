/*
 * Links one user to one comedy club as an admin, with that user's full record nested under the
 * user key.
 */
using Newtonsoft.Json;

namespace RenleLia.Models
{
    public class ComedyClubAdmin
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("user_id")]
        public int UserId { get; set; }

        [JsonProperty("comedy_club_id")]
        public int ComedyClubId { get; set; }

        [JsonProperty("user")]
        public User User { get; set; }
    }
}
