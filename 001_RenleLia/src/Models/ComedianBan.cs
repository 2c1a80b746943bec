/*
 * Parses a club's ban on a user and derives display values from it: the raw from/to strings are
 * reformatted as day/month/year, and the permanent_block integer picks between a permanent label
 * and a date range.
 */
using Newtonsoft.Json;
using System;

namespace RenleLia.Models
{
    public class ComedianBan
    {
        public int id { get; set; }
        public int user_id { get; set; }
        public int club_id { get; set; }

        [JsonProperty("blocked_from")]
        public string BlockedFrom { get; set; }

        [JsonProperty("blocked_to")]
        public string BlockedTo { get; set; }
        public int permanent_block { get; set; }
        public string reason_for_block { get; set; }

        [JsonProperty("user")]
        public User User { get; set; }

        public string BlockedFromFormatted
        {
            get
            {
                // Null or empty yields an empty string; anything else goes through
                // Convert.ToDateTime with the current culture, so unparseable text throws here,
                // and day 5 of month 3 prints as "05/03/" plus the four-digit year.
                if (BlockedFrom != "" && BlockedFrom != null)
                    return Convert.ToDateTime(BlockedFrom).ToString("dd/MM/yyyy");
                else
                    return "";
            }
            // Setting stores the raw value, so reading back returns it reformatted rather than as
            // written.
            set { this.BlockedFrom = value; }
        }

        public string BlockedToFormatted
        {
            get
            {
                if (BlockedTo != "" && BlockedTo != null)
                    return Convert.ToDateTime(BlockedTo).ToString("dd/MM/yyyy");
                else
                    return "";
            }
            set { this.BlockedTo = value; }
        }

        public bool ShowPermanentBan
        {
            get
            {
                // Any nonzero value counts as permanent, while ShowDateRange hides only for
                // exactly 1, so a value of 2 shows both.
                if (permanent_block == 0)
                    return false;
                else
                    return true;
            }
        }

        public bool ShowDateRange
        {
            get
            {
                if (permanent_block == 1)
                    return false;
                else
                    return true;
            }
        }

    }
}
