/*
 * Keeps the signed-in user's profile in static properties shared across the process, so any model
 * can read it without holding a reference. Gig compares Id here to decide ownership and status
 * visibility. Values stay at their defaults (0 or null) until something assigns them, and nothing
 * in this class resets them.
 */
using System.Collections.Generic;
using Xamarin.Essentials;

namespace RenleLia.Models
{
    public class GlobalUser
    {
        public static int Id { get; set; }
        public static string FirstName { get; set; }
        public static string LastName { get; set; }
        public static string StageName { get; set; }
        public static string Username { get; set; }
        public static string Email { get; set; }
        public static string PhoneNumber { get; set; }
        public static string ProfilePicture { get; set; }
        public static string ProfilePictureThumbnail { get; set; }
        public static string RegisterDate { get; set; }
        public static int RequireReset { get; set; }
        public static string PlayerId { get; set; }
        public static string AccountLevel { get; set; }
        public static string RegisterToken { get; set; }
        public static string Status { get; set; }
        public static string Bio { get; set; }
        public static string PerformanceVideoLink { get; set; }
        public static string Instagram { get; set; }
        public static string Twitter { get; set; }
        public static string Facebook { get; set; }
        public static int FollowerCount { get; set; }
        public static int FollowingCount { get; set; }
        public static int PostCount { get; set; }
        /// <summary>
        /// NumberOfGigs is a string, while the other counts are ints.
        /// </summary>
        public static string NumberOfGigs { get; set; }
        public static int RoleId { get; set; }
        public static string Sl1 { get; set; }
        public static string Sl2 { get; set; }
        public static string City { get; set; }
        public static string County { get; set; }
        public static string Country { get; set; }
        public static string Postcode { get; set; }
        /// <summary>
        /// Null until assigned, unlike the value-type counts, which start at zero.
        /// </summary>
        public static List<UserTag> Tags { get; set; }
    }
}
