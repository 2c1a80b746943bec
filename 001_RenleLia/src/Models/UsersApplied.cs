/*
 * Represents one comedian's application to a gig, driven by the numeric status code. Three getters
 * turn that code into a comedian-facing label, a promoter-facing label and a colour, and codes
 * outside 1 to 6 give "unknown" from each. The bringer and review helpers decide what else the
 * list row shows.
 */
namespace RenleLia.Models
{
    public class UsersApplied
    {
        public int id { get; set; }
        public int user_id { get; set; }
        public int gig_id { get; set; }
        public string date_applied { get; set; }
        /// <summary>
        /// Uses codes 1 to 6 as listed in statusString, and Gig counts applicants by these same
        /// values.
        /// </summary>
        public int status { get; set; }

        public string bringer_name { get; set; }

        private string _status;

        public string statusString {
            get
            {
                switch (status)
                {
                    case 1:
                        return "Applied, Not Yet Accepted";
                    case 2:
                        return "Accepted";
                    case 3:
                        return "Declined";
                    case 4:
                        return "Withdrawn";
                    case 5:
                        return "In Reserve";
                    case 6:
                        return "Confirmed";
                    default:
                        return "unknown";
                }
            }
            set
            {
                _status = value;
            }
        
        }
        /// <summary>
        /// Differs from statusString only for code 1, which promoters see as plain "Applied".
        /// </summary>
        public string statusStringForPromoter {
            get
            {
                switch (status)
                {
                    case 1:
                        return "Applied";
                    case 2:
                        return "Accepted";
                    case 3:
                        return "Declined";
                    case 4:
                        return "Withdrawn";
                    case 5:
                        return "In Reserve";
                    case 6:
                        return "Confirmed";
                    default:
                        return "unknown";
                }
            }
            set
            {
                _status = value;
            }
        }

        /// <summary>
        /// Mixes hex strings and colour names, both forms that the Xamarin.Forms colour converter
        /// accepts.
        /// </summary>
        public string statusColor
        {
            get
            {
                switch (status)
                {
                    case 1:
                        return "#ff7a1d";
                    case 2:
                        return "Green";
                    case 3:
                        return "Red";
                    case 4:
                        return "Gray";
                    case 5:
                        return "Blue";
                    case 6:
                        return "#800080";
                    default:
                        return "unknown";
                }
            }
            set
            {
                _status = value;
            }

        }
        public User comedian { get; set; }
        [Newtonsoft.Json.JsonProperty("spot_id")]
        public int? spotId { get; set; }
        public Spot spot { get; set; }
        public string formattedBringerName
        {
            get
            {
                // Null and empty names both give an empty string; otherwise the name gets a
                // "Bringer: " prefix.
                if(bringer_name != "" && bringer_name != null)
                {
                    return "Bringer: " + bringer_name;
                }
                return "";
            }
        }

        public bool displayBringerName
        {
            get
            {
                // Uses the same test as formattedBringerName, so the label shows exactly when it
                // has text.
                if (bringer_name != "" && bringer_name != null)
                {
                    return true;
                }
                return false;
            }
        }

        public ComedianReviewFromClub comedianReviewFromClub { get; set; }

        public bool? displayReviewButton { 
            get
            {
                // Shows the button when there is no review or the review has no creation date; it
                // never returns null despite its nullable type.
                if(comedianReviewFromClub == null || comedianReviewFromClub.dateCreated == null)
                {
                    return true;
                }
                return false;
            }
        }

    }
}
