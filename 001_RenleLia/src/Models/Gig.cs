/*
 * Models a gig as received from the server, with plain data properties plus computed read-only
 * properties that views bind to. Several computed members compare against the static GlobalUser.Id
 * to decide ownership and visibility, so they give correct results only after the signed-in user's
 * Id has been set. The status counts read users_applied using the same numeric status codes that
 * UsersApplied turns into labels.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RenleLia.Models
{
    public class Gig
    {
        public int id { get; set; }
        public string name { get; set; }

        public string _name;

        public string formattedName
        {
            get
            {
                // Names shorter than 50 characters pass through unchanged. Longer ones keep their
                // first 50 characters and gain "...", so a name of exactly 50 characters gets
                // "..." with nothing cut. A null name throws.
                return name.Length < 50 ? name : name.Substring(0, 50) + "...";
            }
            set
            {
                _name = value;
            }
        }
        public string image { get; set; }
        public string thumbnail { get; set; }
        public string image_medium { get; set; }
        public int user_id { get; set; }
        public int? applicant_limit { get; set; }
        public int? fee { get; set; }
        public string description { get; set; }
        public string date { get; set; }

        private string _date;

        public string formattedDate
        {
            get
            {
                // Null or empty dates give an empty string. Otherwise Convert.ToDateTime parses
                // with the current culture, and the pattern yields an abbreviated weekday,
                // abbreviated month, two-digit day and four-digit year; unparseable text throws.
                if (date != "" && date != null)
                {
                    return Convert.ToDateTime(date).ToString("ddd, MMM dd, yyyy");
                }
                return "";

            }
            set
            {
                _date = value;
            }
        }
        public string start_time { get; set; }
        public string end_time { get; set; }
        public int is_ticketed { get; set; }
        public int? gig_type_id { get; set; }

        public bool isGigTypeVisible { 
            get {
                // A null gig_type_id compares unequal, so it hides both type markers; only 2 shows
                // this one and only 3 shows the online one.
                if (gig_type_id == 2)
                {
                    return true;
                }
                return false;
            } 
        }

        public bool isOnlineGigTypeVisible
        {
            get
            {
                if (gig_type_id == 3)
                {
                    return true;
                }
                return false;
            }
        }

        public bool isNumberOfComediansWaitingForReviewVisible
        {
            get
            {
                // A null or empty date yields false; any other date must be parseable. True
                // only when the date falls within the last seven days. A date with no time counts
                // from midnight.
                if (string.IsNullOrEmpty(date))
                {
                    return false;
                }
                if (DateTime.Parse(date) < DateTime.Now)
                {
                    if (DateTime.Parse(date) > DateTime.Now.AddDays(-7))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public string date_cancelled { get; set; }
        public string deleted_at { get; set; }
        public ComedyClub comedy_club { get; set; }
        public bool user_is_comedy_club_admin { get; set; }

        public List<Spot> spots { get; set; }
        public List<Ticket> tickets { get; set; }
        public string mc { get; set; }
        public User user { get; set; }

        public List<UsersApplied> users_applied { get; set; }
        public int? number_of_comedians_not_reviewed { get; set; }

        public bool isStatusVisible
        {
            get
            {
                // Hidden when the current user created the gig, shown to everyone else.
                if (user_id == GlobalUser.Id)
                {
                    return false;
                }
                return true;
            }
        }

        public bool isGigCancelled
        {
            get
            {
                // Any non-empty date_cancelled counts as cancelled, whatever its content.
                if (date_cancelled != "" && date_cancelled != null)
                {
                    return true;
                }
                return false;
            }
        }

        public bool isGigOwnedByUserOrAdmin
        {
            get
            {
                // If the creator check passes, the rest is skipped. Otherwise a null comedy_club or
                // admin list counts as no match. created_user_id is a string, so Id is compared as
                // text.
                if (user_id == GlobalUser.Id || comedy_club?.comedy_club_admins?.Where(x => x.UserId == GlobalUser.Id).Count() > 0 || comedy_club?.created_user_id == GlobalUser.Id.ToString())
                {
                    return true;
                }
                return false;
            }
        }

        //Computed Properties
        public int? users_applied_count
        {
            get
            {
                // Each count throws if users_applied is null and never returns null despite its
                // nullable type. The codes are 1 applied, 2 accepted and 6 confirmed counted
                // together, 4 withdrawn and 5 reserve; 3 (declined) is not counted by any of them.
                return users_applied.Count(x => x.status == 1);
            }
        }
        public int? users_accepted_count
        {
            get
            {
                return users_applied.Count(x => x.status == 2 || x.status == 6);
            }
        }
        public int? users_withdrawn_count
        {
            get
            {
                return users_applied.Count(x => x.status == 4);
            }
        }
        public int? users_in_reserve_count
        {
            get
            {
                return users_applied.Count(x => x.status == 5);
            }
        }
    }
}
