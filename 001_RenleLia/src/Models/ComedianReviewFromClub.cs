/*
 * Parses one club's review of a comedian for a gig: ids link the user, comedian, club and gig, and
 * seven integer scores rate parts of the performance, with created and deleted times kept as raw
 * strings.
 */
using Newtonsoft.Json;

namespace RenleLia.Models
{
    public class ComedianReviewFromClub
    {
        [JsonProperty("id")]
        public int id { get; set; }

        /// <summary>
        /// The JSON user_id value lands in this integer property called name.
        /// </summary>
        [JsonProperty("user_id")]
        public int name { get; set; }

        [JsonProperty("comedian_user_id")]
        public int comedianUserId { get; set; }

        [JsonProperty("comedy_club_id")]
        public int comedyClubId { get; set; }

        [JsonProperty("gig_id")]
        public int gigId { get; set; }

        /// <summary>
        /// A missing key leaves any score at 0, which cannot be told apart from a real zero.
        /// </summary>
        [JsonProperty("ability_to_work_with")]
        public int abilityToWorkWith { get; set; }

        [JsonProperty("punctuation")]
        public int punctuation { get; set; }

        [JsonProperty("brought_bringer")]
        public int broughtBringer { get; set; }

        [JsonProperty("stayed_to_the_end")]
        public int stayedToTheEnd { get; set; }

        [JsonProperty("stage_presence")]
        public int stagePresence { get; set; }

        [JsonProperty("material_quality")]
        public int materialQuality { get; set; }

        [JsonProperty("delivery")]
        public int delivery { get; set; }

        [JsonProperty("date_created")]
        public string dateCreated { get; set; }

        [JsonProperty("deleted_at")]
        public string deletedAt { get; set; }
    }
}
