// Stand-in for the web service's database: every record the endpoints keep, held in memory.
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Server.Data;

namespace Server
{
    public sealed class Store
    {
        // One request at a time works on the store; the endpoints' filter holds this gate.
        internal readonly SemaphoreSlim Gate = new SemaphoreSlim(1, 1);
        readonly Dictionary<string, int> counters = new Dictionary<string, int>();

        public Store()
        {
            string[] tags = { "LGBTQ", "Slapstic", "Dark", "Self Deprecating", "Romantic", "Improv", "Clean", "One Liners", "Story Telling", "Deadpan", "Political", "Musical" };
            for (int i = 0; i < tags.Length; i++)
            {
                Tags.Add(new Tag { TagId = i + 1, Name = tags[i] });
            }
            AppVersions.Add(new AppVersion { Id = NextId("version"), VersionNumber = "1.0.0", Platform = "Android", DateReleased = System.DateTime.Today });
            AppVersions.Add(new AppVersion { Id = NextId("version"), VersionNumber = "1.0.0", Platform = "iOS", DateReleased = System.DateTime.Today });
        }

        public List<User> Users { get; } = new List<User>();
        public Dictionary<string, int> Tokens { get; } = new Dictionary<string, int>();
        public List<Follow> Follows { get; } = new List<Follow>();
        public List<Tag> Tags { get; } = new List<Tag>();
        public List<AppVersion> AppVersions { get; } = new List<AppVersion>();
        public List<PasswordReset> PasswordResets { get; } = new List<PasswordReset>();
        public List<Upload> Uploads { get; } = new List<Upload>();

        public List<Club> Clubs { get; } = new List<Club>();
        public List<ClubAdmin> ClubAdmins { get; } = new List<ClubAdmin>();
        public List<ClubFollow> ClubFollows { get; } = new List<ClubFollow>();
        public List<Requirement> Requirements { get; } = new List<Requirement>();
        public List<Ban> Bans { get; } = new List<Ban>();

        public List<Gig> Gigs { get; } = new List<Gig>();
        public List<Spot> Spots { get; } = new List<Spot>();
        public List<Application> Applications { get; } = new List<Application>();
        public List<Ticket> Tickets { get; } = new List<Ticket>();
        public List<TicketIssued> TicketsIssued { get; } = new List<TicketIssued>();
        public List<Review> Reviews { get; } = new List<Review>();
        public List<RunningOrderEntry> RunningOrders { get; } = new List<RunningOrderEntry>();

        public List<Post> Posts { get; } = new List<Post>();
        public List<Comment> Comments { get; } = new List<Comment>();
        public List<Report> Reports { get; } = new List<Report>();

        public List<ChatRoom> Rooms { get; } = new List<ChatRoom>();
        public List<ChatMessage> Messages { get; } = new List<ChatMessage>();
        public List<Notification> Notifications { get; } = new List<Notification>();

        public List<StripeAccount> ConnectAccounts { get; } = new List<StripeAccount>();
        public List<Charge> Charges { get; } = new List<Charge>();
        public List<FestivalShow> FestivalShows { get; } = new List<FestivalShow>();

        // Mails the SMTP stand-in received; written from the SMTP server's own threads, so lock it to read.
        public List<Mail> Mail { get; } = new List<Mail>();

        public int NextId(string kind)
        {
            lock (counters)
            {
                counters.TryGetValue(kind, out int id);
                counters[kind] = ++id;
                return id;
            }
        }

        public User User(int id) => Users.FirstOrDefault(u => u.Id == id);
        public Club Club(int id) => Clubs.FirstOrDefault(c => c.Id == id && c.DeletedAt == null);
        public Gig Gig(int id) => Gigs.FirstOrDefault(g => g.Id == id && g.DeletedAt == null);

        // The club's creator and its admins run the club and its gigs.
        public bool RunsClub(int userId, int clubId)
        {
            var club = Club(clubId);
            return club != null && (club.CreatedUserId == userId || ClubAdmins.Any(a => a.ClubId == clubId && a.UserId == userId));
        }

        public bool RunsGig(int userId, Gig gig) => gig.UserId == userId || RunsClub(userId, gig.ClubId);

        public bool IsBanned(int userId, int clubId, System.DateTime day) => Bans.Any(b => b.UserId == userId && b.ClubId == clubId
            && (b.PermanentBlock == 1 || (b.BlockedFrom.Date <= day.Date && day.Date <= b.BlockedTo.Date)));
    }
}

namespace Server.Data
{
    using System;

    public class User
    {
        public int Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string StageName { get; set; }
        public string Username { get; set; }
        public string Email { get; set; }
        public byte[] PasswordSalt { get; set; }
        public byte[] PasswordHash { get; set; }
        public string Dob { get; set; }
        public bool MarketingOptIn { get; set; }
        public string PhoneNumber { get; set; }
        public string ProfilePicture { get; set; }
        public string Bio { get; set; }
        public string PerformanceVideoLink { get; set; }
        public string Instagram { get; set; }
        public string Twitter { get; set; }
        public string Facebook { get; set; }
        public string NumberOfGigs { get; set; } = "Not Set";
        public int RoleId { get; set; }
        public string AccountLevel { get; set; } = "1";
        public string PlayerId { get; set; }
        public string DeviceType { get; set; }
        public string DevicePlatform { get; set; }
        public DateTime RegisterDate { get; set; }
        public string Status { get; set; } = "active";
        public string Sl1 { get; set; }
        public string Sl2 { get; set; }
        public string City { get; set; }
        public string County { get; set; }
        public string Country { get; set; }
        public string Postcode { get; set; }
        public List<int> TagIds { get; } = new List<int>();
        public DateTime? DeleteRequested { get; set; }
        public int PushNotifications { get; set; } = 1;
        public int EmailNotifications { get; set; } = 1;
        public string FullName => (FirstName + " " + LastName).Trim();
    }

    public class Follow
    {
        public int FollowerId { get; set; }
        public int ComedianId { get; set; }
    }

    public class Tag
    {
        public int TagId { get; set; }
        public string Name { get; set; }
    }

    public class AppVersion
    {
        public int Id { get; set; }
        public string VersionNumber { get; set; }
        public DateTime DateReleased { get; set; }
        public string Platform { get; set; }
    }

    public class PasswordReset
    {
        public string Email { get; set; }
        public int? UserId { get; set; }
        public string Token { get; set; }
        public DateTime Requested { get; set; }
    }

    public class Upload
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string ContentType { get; set; }
        public byte[] Bytes { get; set; }
        public string Url { get; set; }
    }

    public class Club
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public int CreatedUserId { get; set; }
        public string Logo { get; set; }
        public int? CanSellTickets { get; set; } = 0;
        public string Sl1 { get; set; }
        public string Sl2 { get; set; }
        public string Town { get; set; }
        public string City { get; set; }
        public string County { get; set; }
        public string Country { get; set; }
        public string Postcode { get; set; }
        // A stand-in for geocoding: no position is worked out from the address, so a club sits at 0,0
        // (until a test places it) and "near" distances and map pins measure from there.
        public double Lat { get; set; }
        public double Lng { get; set; }
        public DateTime? DeletedAt { get; set; }
    }

    public class ClubAdmin
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public int ClubId { get; set; }
    }

    public class ClubFollow
    {
        public int UserId { get; set; }
        public int ClubId { get; set; }
    }

    public class Requirement
    {
        public int Id { get; set; }
        public int ClubId { get; set; }
        public int? ProfilePicture { get; set; }
        public int? PerformanceLink { get; set; }
        public int? NumberOfGigs { get; set; }
        public int? Bio { get; set; }
    }

    public class Ban
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public int ClubId { get; set; }
        public DateTime BlockedFrom { get; set; }
        public DateTime BlockedTo { get; set; }
        public int PermanentBlock { get; set; }
        public string ReasonForBlock { get; set; }
    }

    public class Gig
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int UserId { get; set; }
        public int ClubId { get; set; }
        public string Description { get; set; }
        public DateTime Date { get; set; }
        public TimeSpan StartTime { get; set; }
        public TimeSpan EndTime { get; set; }
        public int? Fee { get; set; }
        public int? ApplicantLimit { get; set; }
        public int? GigTypeId { get; set; }
        public string Image { get; set; }
        public string Mc { get; set; }
        public DateTime? DateCancelled { get; set; }
        public DateTime? DeletedAt { get; set; }
    }

    public class Spot
    {
        public int Id { get; set; }
        public int GigId { get; set; }
        public int Length { get; set; }
        public double Fee { get; set; }
        public int IsBringer { get; set; }
        public int IsStayer { get; set; }
        public int IsPaid { get; set; }
        public int MustConfirm { get; set; }
        public int ApplicationsClosed { get; set; }
        public int ApplicantLimit { get; set; }
    }

    // A comedian's application for a spot. Status: 1 applied, 2 accepted, 3 declined, 4 withdrawn, 5 reserve, 6 confirmed.
    public class Application
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public int GigId { get; set; }
        public int SpotId { get; set; }
        public DateTime DateApplied { get; set; }
        public int Status { get; set; }
        public string BringerName { get; set; }
    }

    public class Ticket
    {
        public int Id { get; set; }
        public int GigId { get; set; }
        public string Title { get; set; }
        public int Quantity { get; set; }
        public int AbsorbFee { get; set; }
        public double Price { get; set; }
    }

    public class TicketIssued
    {
        public int Id { get; set; }
        public int TicketId { get; set; }
        public int GigId { get; set; }
        public int UserId { get; set; }
        public string ChargeId { get; set; }
        public string Token { get; set; }
        public int IsScanned { get; set; }
    }

    public class Review
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public int ComedianUserId { get; set; }
        public int ClubId { get; set; }
        public int GigId { get; set; }
        public int AbilityToWorkWith { get; set; }
        public int Punctuation { get; set; }
        public int BroughtBringer { get; set; }
        public int StayedToTheEnd { get; set; }
        public int StagePresence { get; set; }
        public int MaterialQuality { get; set; }
        public int Delivery { get; set; }
        public DateTime DateCreated { get; set; }
    }

    public class RunningOrderEntry
    {
        public int GigId { get; set; }
        public int Section { get; set; }
        public int Position { get; set; }
        public TimeSpan Time { get; set; }
        public int ComedianId { get; set; }
        public bool ShowIsHere { get; set; }
        public bool ShowIsDone { get; set; }
        public bool ShowIsNoShow { get; set; }
    }

    public class Post
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public string Text { get; set; }
        public int TypeId { get; set; }
        public DateTime Timestamp { get; set; }
        public string Image { get; set; }
        public string Video { get; set; }
        public int? GigId { get; set; }
        public HashSet<int> Likes { get; } = new HashSet<int>();
        public DateTime? DeletedAt { get; set; }
    }

    public class Comment
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public int PostId { get; set; }
        public string Text { get; set; }
        public DateTime Timestamp { get; set; }
        public HashSet<int> Likes { get; } = new HashSet<int>();
    }

    public class Report
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public int PostId { get; set; }
        public int ReasonId { get; set; }
        public string Body { get; set; }
    }

    public class ChatRoom
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public int TypeId { get; set; }
        public DateTime DateCreated { get; set; }
        public List<int> MemberIds { get; } = new List<int>();
    }

    public class ChatMessage
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public int RoomId { get; set; }
        public string Message { get; set; }
        public int Type { get; set; }
        public DateTime DateCreated { get; set; }
        public HashSet<int> ReadBy { get; } = new HashSet<int>();
    }

    public class Notification
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public string Type { get; set; }
        public int FromUserId { get; set; }
        public DateTime Timestamp { get; set; }
        public bool IsRead { get; set; }
        public bool Archived { get; set; }
    }

    public class StripeAccount
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public int ClubId { get; set; }
        // Only the last four digits of what was entered are kept.
        public string Last4 { get; set; }
    }

    // A card charge. Status: "declined", "requires_action", "paid".
    public class Charge
    {
        public string Id { get; set; }
        public int UserId { get; set; }
        public int GigId { get; set; }
        public int TicketId { get; set; }
        public int TicketCount { get; set; }
        public int? ShowId { get; set; }
        public string Description { get; set; }
        public double Amount { get; set; }
        public string Status { get; set; }
    }

    public class FestivalShow
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public string ShowName { get; set; }
        public string ShowType { get; set; }
        public string ActsAppearing { get; set; }
        public string Dates { get; set; }
        public string Description { get; set; }
        public string TicketPrices { get; set; }
        public string VenueCapacity { get; set; }
        public string VenueName { get; set; }
        public string VenueSl1 { get; set; }
        public string VenueSl2 { get; set; }
        public string VenueTown { get; set; }
        public string VenueCity { get; set; }
        public string VenuePostcode { get; set; }
        public string VenueCountry { get; set; }
        public bool Paid { get; set; }
    }

    public class Mail
    {
        public string From { get; set; }
        public List<string> To { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public DateTime Received { get; set; }
    }
}
