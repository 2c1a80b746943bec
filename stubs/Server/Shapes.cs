// JSON shaping for the web-service stand-in: each record as the app's models read it (their exact keys).
using Server.Data;

namespace Server
{
    internal static class Shapes
    {
        public static object User(Store s, User u)
        {
            if (u == null)
            {
                return null;
            }
            bool hasAddress = new[] { u.Sl1, u.Sl2, u.City, u.County, u.Country, u.Postcode }.Any(x => !string.IsNullOrEmpty(x));
            return new
            {
                u.Id,
                u.FirstName,
                u.LastName,
                u.StageName,
                u.Username,
                u.Email,
                u.PhoneNumber,
                u.ProfilePicture,
                ProfilePictureThumbnail = u.ProfilePicture,
                u.Bio,
                u.PerformanceVideoLink,
                u.Instagram,
                u.Twitter,
                u.Facebook,
                FollowerCount = s.Follows.Count(f => f.ComedianId == u.Id),
                FollowingCount = s.Follows.Count(f => f.FollowerId == u.Id),
                PostCount = s.Posts.Count(p => p.UserId == u.Id && p.DeletedAt == null),
                RenleLiaGigsCount = s.Applications.Count(a => a.UserId == u.Id && (a.Status == 2 || a.Status == 6)),
                u.NumberOfGigs,
                u.RoleId,
                u.AccountLevel,
                u.PlayerId,
                RegisterDate = Api.Stamp(u.RegisterDate),
                u.Status,
                Tags = u.TagIds.Select(id => s.Tags.First(t => t.TagId == id)).Select(t => new { t.TagId, t.Name }).ToList(),
                Address = hasAddress ? new { u.Sl1, u.Sl2, u.City, u.County, u.Country, u.Postcode } : null,
            };
        }

        public static object Requirement(Requirement r) => r == null ? null : new
        {
            id = r.Id,
            comedy_club_id = r.ClubId,
            profile_picture = r.ProfilePicture,
            performance_link = r.PerformanceLink,
            number_of_gigs = r.NumberOfGigs,
            bio = r.Bio,
        };

        public static object Admin(Store s, ClubAdmin a) => new { id = a.Id, user_id = a.UserId, comedy_club_id = a.ClubId, user = User(s, s.User(a.UserId)) };

        public static object Club(Store s, Club c, string distance = null) => c == null ? null : new
        {
            id = c.Id,
            name = c.Name,
            email = c.Email,
            created_user_id = c.CreatedUserId.ToString(),
            logo = c.Logo,
            can_sell_tickets = c.CanSellTickets,
            sl1 = c.Sl1,
            sl2 = c.Sl2,
            town = c.Town,
            city = c.City,
            county = c.County,
            country = c.Country,
            postcode = c.Postcode,
            lat = c.Lat,
            lng = c.Lng,
            distance,
            follower_count = s.ClubFollows.Count(f => f.ClubId == c.Id),
            deleted_at = Api.Stamp(c.DeletedAt),
            // A club that requires nothing still has the object, its flags unset (GigPage reads them).
            comedy_club_applicant_requirements = Requirement(s.Requirements.FirstOrDefault(r => r.ClubId == c.Id)) ?? new { },
            comedy_club_admins = s.ClubAdmins.Where(a => a.ClubId == c.Id).Select(a => Admin(s, a)).ToList(),
        };

        public static int SpotsLeft(Store s, Spot spot) => spot.ApplicantLimit - s.Applications.Count(a => a.SpotId == spot.Id && (a.Status == 1 || a.Status == 2 || a.Status == 6));

        public static object Spot(Store s, Spot spot, bool withApplications) => spot == null ? null : new
        {
            id = spot.Id,
            spotType = new { length = spot.Length },
            spotsLeft = SpotsLeft(s, spot),
            fee = spot.Fee,
            isBringer = spot.IsBringer,
            isStayer = spot.IsStayer,
            isPaid = spot.IsPaid,
            mustConfirm = spot.MustConfirm,
            applicationsClosed = spot.ApplicationsClosed,
            applicantLimit = spot.ApplicantLimit,
            users_applied = withApplications ? s.Applications.Where(a => a.SpotId == spot.Id).Select(a => Applied(s, a)).ToList() : new List<object>(),
        };

        public static object Review(Review r) => r == null ? null : new
        {
            id = r.Id,
            user_id = r.UserId,
            comedian_user_id = r.ComedianUserId,
            comedy_club_id = r.ClubId,
            gig_id = r.GigId,
            ability_to_work_with = r.AbilityToWorkWith,
            punctuation = r.Punctuation,
            brought_bringer = r.BroughtBringer,
            stayed_to_the_end = r.StayedToTheEnd,
            stage_presence = r.StagePresence,
            material_quality = r.MaterialQuality,
            delivery = r.Delivery,
            date_created = Api.Stamp(r.DateCreated),
            deleted_at = (string)null,
        };

        public static object Applied(Store s, Application a)
        {
            var gig = s.Gigs.First(g => g.Id == a.GigId);
            return new
            {
                id = a.Id,
                user_id = a.UserId,
                gig_id = a.GigId,
                date_applied = Api.Stamp(a.DateApplied),
                status = a.Status,
                bringer_name = a.BringerName,
                comedian = User(s, s.User(a.UserId)),
                spot_id = a.SpotId,
                spot = Spot(s, s.Spots.FirstOrDefault(x => x.Id == a.SpotId), false),
                comedianReviewFromClub = Review(s.Reviews.FirstOrDefault(r => r.GigId == a.GigId && r.ComedianUserId == a.UserId && r.ClubId == gig.ClubId)),
            };
        }

        public static object Ticket(Ticket t) => new { id = t.Id, TicketTitle = t.Title, Price = t.Price, AbsorbFee = t.AbsorbFee };

        public static object TicketIssued(TicketIssued t) => new { id = t.Id, token = t.Token, isScanned = t.IsScanned };

        public static object Gig(Store s, Gig g, User viewer)
        {
            if (g == null)
            {
                return null;
            }
            var applications = s.Applications.Where(a => a.GigId == g.Id).ToList();
            var club = s.Clubs.FirstOrDefault(c => c.Id == g.ClubId);
            var tickets = s.Tickets.Where(t => t.GigId == g.Id).ToList();
            return new
            {
                id = g.Id,
                name = g.Name,
                image = g.Image,
                thumbnail = g.Image,
                image_medium = g.Image,
                user_id = g.UserId,
                applicant_limit = g.ApplicantLimit,
                fee = g.Fee,
                description = g.Description,
                date = Api.Date(g.Date),
                start_time = Api.Time(g.StartTime),
                end_time = Api.Time(g.EndTime),
                is_ticketed = tickets.Count > 0 ? 1 : 0,
                gig_type_id = g.GigTypeId,
                date_cancelled = Api.Stamp(g.DateCancelled),
                deleted_at = Api.Stamp(g.DeletedAt),
                comedy_club = Club(s, club),
                user_is_comedy_club_admin = viewer != null && s.RunsClub(viewer.Id, g.ClubId),
                spots = s.Spots.Where(x => x.GigId == g.Id).OrderBy(x => x.Length).Select(x => Spot(s, x, true)).ToList(),
                tickets = tickets.Select(Ticket).ToList(),
                mc = g.Mc,
                user = User(s, s.User(g.UserId)),
                users_applied = applications.Select(a => Applied(s, a)).ToList(),
                number_of_comedians_not_reviewed = applications.Count(a => (a.Status == 2 || a.Status == 6)
                    && !s.Reviews.Any(r => r.GigId == g.Id && r.ComedianUserId == a.UserId)),
            };
        }

        public static List<object> Gigs(Store s, IEnumerable<Gig> gigs, User viewer) => gigs.Select(g => Gig(s, g, viewer)).ToList();

        public static object Comment(Store s, Comment c, User viewer) => new
        {
            id = c.Id,
            user_id = c.UserId,
            post_id = c.PostId,
            text = c.Text,
            user = User(s, s.User(c.UserId)),
            likes_count = c.Likes.Count,
            has_user_liked = c.Likes.Contains(viewer.Id),
            timestamp = Api.Stamp(c.Timestamp),
        };

        public static object Post(Store s, Post p, User viewer) => new
        {
            p.Id,
            User = User(s, s.User(p.UserId)),
            p.Text,
            p.TypeId,
            Timestamp = Api.Stamp(p.Timestamp),
            LikesCount = p.Likes.Count,
            CommentsCount = s.Comments.Count(c => c.PostId == p.Id),
            HasUserLiked = p.Likes.Contains(viewer.Id),
            FriendlyUrl = p.Id + "-" + Slug(p.Text),
            PostImage = p.Image == null ? null : new { FilePath = p.Image },
            PostImageThumbnail = p.Image == null ? null : new { FilePath = p.Image },
            PostVideo = p.Video == null ? null : new { FilePath = p.Video },
            Gig = p.GigId == null ? null : Gig(s, s.Gig(p.GigId.Value), viewer),
        };

        static string Slug(string text)
        {
            var words = (text ?? "").ToLowerInvariant().Split(' ', StringSplitOptions.RemoveEmptyEntries)
                .Select(w => new string(w.Where(char.IsLetterOrDigit).ToArray())).Where(w => w.Length > 0).Take(6);
            return string.Join("-", words);
        }

        public static object Message(Store s, ChatMessage m, User viewer)
        {
            var room = s.Rooms.First(r => r.Id == m.RoomId);
            bool read = viewer == null || m.UserId == viewer.Id
                ? room.MemberIds.Where(id => id != m.UserId).All(id => m.ReadBy.Contains(id))
                : m.ReadBy.Contains(viewer.Id);
            return new
            {
                id = m.Id,
                user_id = m.UserId,
                message = m.Message,
                chat_message_type = m.Type,
                chat_room_id = m.RoomId,
                date_created = Api.Stamp(m.DateCreated),
                formatted_date = m.DateCreated.ToString("dd MMM yyyy", System.Globalization.CultureInfo.InvariantCulture),
                is_read = read ? 1 : 0,
                deleted_at = (string)null,
                user = User(s, s.User(m.UserId)),
                formattedTime = m.DateCreated.ToString("HH:mm", System.Globalization.CultureInfo.InvariantCulture),
            };
        }

        public static object Room(Store s, ChatRoom r, User viewer)
        {
            var others = r.MemberIds.Where(id => viewer == null || id != viewer.Id).Select(s.User).Where(u => u != null).ToList();
            var latest = s.Messages.Where(m => m.RoomId == r.Id).OrderByDescending(m => m.Id).FirstOrDefault();
            return new
            {
                id = r.Id,
                name = string.Join(", ", others.Select(u => u.FullName)),
                user_id = r.UserId,
                type_id = r.TypeId,
                date_created = Api.Stamp(r.DateCreated),
                deleted_at = (string)null,
                members = r.MemberIds.Select(id => User(s, s.User(id))).ToList(),
                // The app reads latest_message on every room, so a room without messages gets an empty one.
                latest_message = latest != null ? Message(s, latest, viewer) : new
                {
                    id = 0,
                    user_id = 0,
                    message = "",
                    chat_message_type = 1,
                    chat_room_id = r.Id,
                    date_created = Api.Stamp(r.DateCreated),
                    formatted_date = "",
                    is_read = 1,
                    deleted_at = (string)null,
                    user = (object)null,
                    formattedTime = "",
                },
                chat_image = others.Select(u => u.ProfilePicture).FirstOrDefault(),
                unread_message_count = viewer == null ? 0 : s.Messages.Count(m => m.RoomId == r.Id && m.UserId != viewer.Id && !m.ReadBy.Contains(viewer.Id)),
            };
        }

        public static object Notification(Store s, Notification n) => new
        {
            id = n.Id,
            user_id = n.UserId,
            type = n.Type,
            timestamp = Api.Stamp(n.Timestamp),
            from_user = User(s, s.User(n.FromUserId)),
        };
    }
}
