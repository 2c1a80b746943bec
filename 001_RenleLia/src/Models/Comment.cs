/*
 * Holds one comment on a post as deserialized by Newtonsoft.Json. It also has read-only display
 * strings that are recomputed on each get from LikesCount, HasUserLiked and Timestamp, so changing
 * those properties changes what the display members return.
 */
using System;
using Newtonsoft.Json;

namespace RenleLia.Models
{
    public class Comment
    {
        [JsonProperty("id")]
        public int Id { get; set; }
        [JsonProperty("user_id")]
        public int UserId { get; set; }
        [JsonProperty("post_id")]
        public int PostId { get; set; }
        [JsonProperty("text")]
        public string Text { get; set; }
        [JsonProperty("user")]
        public User User { get; set; }
        [JsonProperty("likes_count")]
        public int? LikesCount { get; set; }
        private string _hasUserLiked;
        [JsonProperty("has_user_liked")]
        public bool HasUserLiked { get; set; }
        /// <summary>
        /// A null LikesCount makes the comparison false, and ToString on an empty nullable gives an
        /// empty string, so null, zero and negative counts all show nothing, while 12 shows "12".
        /// </summary>
        public string likes_count_formatted
        {
            get
            {
                return LikesCount <= 0 ? "" : LikesCount.ToString();
            }
            set
            {
                _hasUserLiked = value;
            }
        }
        public string like_button_image
        {
            get
            {
                return HasUserLiked ? "heartliked60.png" : "heart60.png";
            }
            set
            {
                _hasUserLiked = value;
            }
        }
        private string _timestamp;
        [JsonProperty("timestamp")]
        public string Timestamp { get; set; }
        public string formatted_timestamp
        {
            get
            {
                string time = "";
                // Timestamp must be parseable, since null or bad text makes DateTime.Parse throw;
                // it is compared against local time.
                DateTime commentDatetime = DateTime.Parse(this.Timestamp);
                DateTime currentTime = DateTime.Now;
                TimeSpan t = currentTime.Subtract(commentDatetime);
                decimal totalDaysSince = Convert.ToDecimal(t.TotalDays);
                decimal totalHoursSince = Convert.ToDecimal(t.TotalHours);
                decimal totalMinutesSince = Convert.ToDecimal(t.TotalMinutes);
                decimal totalSecondsSince = Convert.ToDecimal(t.TotalSeconds);

                // Math.Round on decimal rounds halves to even. A value of 59.5 s rounds to 60 and
                // fails this test. A future timestamp gives a negative count and returns here,
                // such as "-5s".
                if (Math.Round(totalSecondsSince) < 60)
                {
                    return Math.Round(totalSecondsSince).ToString() + "s";
                }
                else if (Math.Round(totalMinutesSince) > 59 && Math.Round(totalMinutesSince) <= 1440)
                {
                    // Covers 60 to 1440 rounded minutes: 90 minutes is 1.5 hours, which rounds to
                    // even 2 and gives "2h".
                    return Math.Round(totalHoursSince).ToString() + "h";
                }
                else
                {
                    // This branch handles under 60 rounded minutes or over 1440. 30 minutes gives
                    // "30m", 30 hours (1.25 days) gives "Yesterday", and 36 hours (1.5 days,
                    // rounded to 2) gives "2d".
                    switch (Math.Round(totalDaysSince))
                    {
                        case 0:
                            time = Math.Round(totalMinutesSince).ToString() + "m";
                            break;
                        case 1:
                            time = "Yesterday";
                            break;
                        default:
                            time = Math.Round(totalDaysSince).ToString() + "d";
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
    }
}
