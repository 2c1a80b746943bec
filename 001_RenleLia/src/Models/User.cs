/*
 * User shape shared by every API reply that includes a person. The properties map to JSON keys by
 * name. Tags and Address are nested objects that may be absent from a reply, so they can be null.
 */
using System.Collections.Generic;

namespace RenleLia.Models
{
    /// <summary>
    /// A user as the API returns it (login, profiles, followers, chat members...). The JSON keys are
    /// the property names. NumberOfGigs is text, "Not Set" until the user gives it.
    /// </summary>
    public class User
    {
        public int Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string StageName { get; set; }
        public string Username { get; set; }
        public string Email { get; set; }
        public string PhoneNumber { get; set; }
        public string ProfilePicture { get; set; }
        public string ProfilePictureThumbnail { get; set; }
        public string Bio { get; set; }
        public string PerformanceVideoLink { get; set; }
        public string Instagram { get; set; }
        public string Twitter { get; set; }
        public string Facebook { get; set; }
        /// <summary>
        /// Counts arrive as ints; a missing key leaves 0.
        /// </summary>
        public int FollowerCount { get; set; }
        public int FollowingCount { get; set; }
        public int PostCount { get; set; }
        /// <summary>
        /// A count held as an int, apart from NumberOfGigs, which is free text the user supplies.
        /// </summary>
        public int RenleLiaGigsCount { get; set; }
        public string NumberOfGigs { get; set; }
        public int RoleId { get; set; }
        public string AccountLevel { get; set; }
        public string PlayerId { get; set; }
        public string RegisterDate { get; set; }
        public string Status { get; set; }
        /// <summary>
        /// Each UserTag's Direction is set only on the device and is not part of what the API sends
        /// here.
        /// </summary>
        public List<UserTag> Tags { get; set; }
        public Address Address { get; set; }
    }

    public class Address
    {
        public string Sl1 { get; set; }
        public string Sl2 { get; set; }
        public string City { get; set; }
        public string County { get; set; }
        public string Country { get; set; }
        public string Postcode { get; set; }
    }
}
