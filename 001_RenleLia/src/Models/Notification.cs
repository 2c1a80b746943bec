/*
 * Models one activity notification and derives its display text, icon file and relative age from
 * the raw type and timestamp strings each time they are read. message and icon switch on the same
 * set of type keys, and an unknown or null type yields empty strings for both. The sender is
 * mapped from the from_user JSON key, while the other properties rely on their names matching the
 * JSON keys.
 */
using System;
using Newtonsoft.Json;

namespace RenleLia.Models
{
    public class Notification
    {
        public int id { get; set; }
        public int user_id { get; set; }
        public string type { get; set; }

        private string _type;

        /// <summary>
        /// Maps each known type key to a fixed sentence; a switch on a null string falls through to
        /// default, giving an empty message.
        /// </summary>
        public string message
        {
            get
            {
                string message = "";
                switch(type)
                {
                    case "new-follower":
                        message = "Started following you";
                        break;
                    case "applied-for-spot":
                        message = "Applied for a spot";
                        break;
                    case "accepted-for-spot":
                        message = "You have been accepted for a spot";
                        break;
                    case "withdrawn-from-spot":
                        message = "Withdrawn from spot";
                        break;
                    case "declined-for-spot":
                        message = "You have been declined from spot";
                        break;
                    case "new-gig":
                        message = "Has created a new gig";
                        break;
                    case "new-post-like":
                        message = "Liked your post";
                        break;
                    case "new-post-comment":
                        message = "Commented on your post";
                        break;
                    case "new-comment-like":
                        message = "Liked your comment";
                        break;
                    case "new-chat-message":
                        message = "Sent you a message on chat";
                        break;
                    case "joined-spot-reserve-list":
                        message = "Joined reserve list";
                        break;
                    case "review-reminder":
                        message = "Review the comedians from your gig yesterday";
                        break;
                    default:
                        message = "";
                        break;
                }
                return message;
            }
            set
            {
                _type = value;
            }
        }

        private string _icon;

        /// <summary>
        /// Several types share an image: post and comment likes both use newlike.png, comments and
        /// chat messages use newcomment.png, and spot applications and reserve-list joins use
        /// appliedforspot.png. new-gig maps to an empty string, the same as an unknown type.
        /// </summary>
        public string icon
        {
            get
            {
                string iconSrc = "";
                switch (type)
                {
                    case "new-follower":
                        iconSrc = "newfollower.png";
                        break;
                    case "applied-for-spot":
                        iconSrc = "appliedforspot.png";
                        break;
                    case "accepted-for-spot":
                        iconSrc = "acceptedforspot.png";
                        break;
                    case "withdrawn-from-spot":
                        iconSrc = "withdrawnfromgig.png";
                        break;
                    case "declined-for-spot":
                        iconSrc = "declinedforspot.png";
                        break;
                    case "new-gig":
                        iconSrc = "";
                        break;
                    case "new-post-like":
                        iconSrc = "newlike.png";
                        break;
                    case "new-post-comment":
                        iconSrc = "newcomment.png";
                        break;
                    case "new-comment-like":
                        iconSrc = "newlike.png";
                        break;
                    case "new-chat-message":
                        iconSrc = "newcomment.png";
                        break;
                    case "joined-spot-reserve-list":
                        iconSrc = "appliedforspot.png";
                        break;
                    case "review-reminder":
                        iconSrc = "reviewedSmall.png";
                        break;
                    default:
                        iconSrc = "";
                        break;
                }
                return iconSrc;
            }
            set
            {
                _icon = value;
            }
        }

        private string _timestamp;
        public string timestamp { get; set; }
        public string formatted_timestamp
        {
            get
            {
                string time = "";
                // Uses the same bucketing as the comment timestamp but with spelled-out suffixes;
                // a null or unparseable timestamp throws.
                DateTime commentDatetime = DateTime.Parse(timestamp);
                DateTime currentTime = DateTime.Now;
                TimeSpan t = currentTime.Subtract(commentDatetime);
                decimal totalDaysSince = Convert.ToDecimal(t.TotalDays);
                decimal totalHoursSince = Convert.ToDecimal(t.TotalHours);
                decimal totalMinutesSince = Convert.ToDecimal(t.TotalMinutes);
                decimal totalSecondsSince = Convert.ToDecimal(t.TotalSeconds);

                // Halves round to even on decimal. Under 60 rounded seconds returns seconds,
                // including negative values for future timestamps, so 45 s gives "45 seconds ago".
                if (Math.Round(totalSecondsSince) < 60)
                {
                    return Math.Round(totalSecondsSince).ToString() + " seconds ago";
                }
                else if (Math.Round(totalMinutesSince) > 59 && Math.Round(totalMinutesSince) <= 1440)
                {
                    // Applies from 60 to 1440 rounded minutes: 150 minutes is 2.5 hours, which
                    // rounds to even 2 and gives "2 hours ago", not 3.
                    return Math.Round(totalHoursSince).ToString() + " hours ago";
                }
                else
                {
                    // This switch handles under 60 rounded minutes or over 1440. Day 0 reports
                    // minutes, so 20 minutes gives "20 minutes ago". 28 hours (1.17 days) gives
                    // "Yesterday", and 50 hours (2.08 days) gives "2 days ago".
                    switch (Math.Round(totalDaysSince))
                    {
                        case 0:
                            time = Math.Round(totalMinutesSince).ToString() + " minutes ago";
                            break;
                        case 1:
                            time = "Yesterday";
                            break;
                        default:
                            time = Math.Round(totalDaysSince).ToString() + " days ago";
                            break;
                    }
                }
                return time;
            }
            set
            {
                _timestamp = value;
            }
        }
        /// <summary>
        /// Needs an explicit key because the property name differs from the JSON name.
        /// </summary>
        [JsonProperty("from_user")]
        public User fromUser { get; set; }

    }
}
