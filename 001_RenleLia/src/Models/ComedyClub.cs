/*
 * Parses a comedy club with its address, coordinates, follower count and deletion time. Properties
 * bind to JSON keys by their own names, and the nested applicant requirements and admin list stay
 * null when the reply omits them.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace RenleLia.Models
{
    public class ComedyClub
    {
        public int id { get; set; }
        public string name { get; set; }
        public string email { get; set; }
        public string created_user_id { get; set; }
        public string logo { get; set; }
        /// <summary>
        /// Nullable, so an absent or null value stays null instead of turning into 0.
        /// </summary>
        public int? can_sell_tickets { get; set; }
        public string sl1 { get; set; }
        public string sl2 { get; set; }
        public string town { get; set; }
        public string city { get; set; }
        public string county { get; set; }
        public string country { get; set; }
        public string postcode { get; set; }
        public float lat { get; set; }
        public float lng { get; set; }
        /// <summary>
        /// Distance arrives as text, not as a number.
        /// </summary>
        public string distance { get; set; }
        public int follower_count { get; set; }
        public string deleted_at { get; set; }
        public ComedyClubApplicantRequirement comedy_club_applicant_requirements { get; set; }        
        public List<ComedyClubAdmin> comedy_club_admins { get; set; }
    }
}
