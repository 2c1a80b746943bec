/*
 * Parses a club's applicant requirements. Every field is a nullable int, so a missing or null JSON
 * value stays null, and callers must tell null apart from 0.
 */
using Newtonsoft.Json;

namespace RenleLia.Models
{
    public class ComedyClubApplicantRequirement
    {
        [JsonProperty("id")]
        public int? Id { get; set; }

        [JsonProperty("comedy_club_id")]
        public int? ComedyClubId { get; set; }

        [JsonProperty("profile_picture")]
        public int? ProfilePicture { get; set; }

        [JsonProperty("performance_link")]
        public int? PerformanceLink { get; set; }

        [JsonProperty("number_of_gigs")]
        public int? NumberOfGigs { get; set; }

        [JsonProperty("bio")]
        public int? Bio { get; set; }
    }
}
