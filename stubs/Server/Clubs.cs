// Stand-in for the web service's comedy-club endpoints: clubs, nearest by distance, follows, admins, comedian
// bans and applicant requirements.
using System.Globalization;
using Server.Data;

namespace Server
{
    internal static class Clubs
    {
        public static void Map(RouteGroupBuilder api, WebService web)
        {
            var store = web.Store;

            void Fill(Club club, IFormCollection form)
            {
                club.Name = form.Text("name")?.Trim();
                club.Email = form.Text("email")?.Trim();
                club.Sl1 = form.Text("sl1");
                club.Sl2 = form.Text("sl2");
                club.Town = form.Text("town");
                club.City = form.Text("city");
                club.County = form.Text("county");
                club.Country = form.Text("country");
                club.Postcode = form.Text("postcode");
            }

            api.MapGet("comedyclub/for-user/{uid}", (HttpContext ctx) =>
                Api.Json(store.Clubs.Where(c => c.DeletedAt == null && store.RunsClub(Api.Me(ctx).Id, c.Id)).Select(c => Shapes.Club(store, c)).ToList()));

            api.MapPost("comedyclub/create/{uid}", async (HttpContext ctx) =>
            {
                var form = await Api.Form(ctx);
                var club = new Club { CreatedUserId = Api.Me(ctx).Id };
                Fill(club, form);
                if (string.IsNullOrEmpty(club.Name))
                {
                    return Api.Reply(400, "Please give the comedy club a name");
                }
                club.Id = store.NextId("club");
                store.Clubs.Add(club);
                return Api.Json(new { Code = "200", Message = "New comedy club created", ClubId = club.Id.ToString() });
            });

            api.MapPut("comedyclub/update/{clubId}/{uid}", async (HttpContext ctx, int clubId) =>
            {
                var form = await Api.Form(ctx);
                var club = store.Club(clubId);
                if (club == null)
                {
                    return Api.Reply(404, "Comedy club not found");
                }
                if (!store.RunsClub(Api.Me(ctx).Id, clubId))
                {
                    return Api.Reply(403, "You are not an admin of this comedy club");
                }
                if (string.IsNullOrWhiteSpace(form.Text("name")))
                {
                    return Api.Reply(400, "Please give the comedy club a name");
                }
                Fill(club, form);
                return Api.Json(new { Code = "200", Message = "Comedy club updated", ClubId = club.Id.ToString() });
            });

            api.MapPost("comedyclub/new-image/{uid}", async (HttpContext ctx) =>
            {
                var form = await Api.Form(ctx);
                var club = store.Club(form.Int("comedy_club_id") ?? 0);
                var file = form.File("comedy_club_image");
                if (club == null || file == null)
                {
                    return Api.Reply(400, "Please send a comedy club and an image");
                }
                if (!store.RunsClub(Api.Me(ctx).Id, club.Id))
                {
                    return Api.Reply(403, "You are not an admin of this comedy club");
                }
                club.Logo = await Api.SaveUpload(web, file);
                return Api.Ok("Comedy club image updated");
            });

            api.MapDelete("comedyclub/delete/{clubId}/{uid}", (HttpContext ctx, int clubId) =>
            {
                var club = store.Club(clubId);
                if (club == null)
                {
                    return Api.Reply(404, "Comedy club not found");
                }
                if (club.CreatedUserId != Api.Me(ctx).Id)
                {
                    return Api.Reply(403, "Only the comedy club's creator can delete it");
                }
                club.DeletedAt = DateTime.Now;
                return Api.Ok("Comedy club deleted");
            });

            // Distance in miles from the point the app sends (its culture's decimal separator).
            api.MapGet("comedyclub/near/{lat}/{lng}", (string lat, string lng) =>
            {
                double? from = Api.Number(lat), to = Api.Number(lng);
                if (from == null || to == null)
                {
                    return Api.Reply(400, "Invalid location");
                }
                return Api.Json(store.Clubs.Where(c => c.DeletedAt == null).Select(c => (club: c, miles: Miles(from.Value, to.Value, c.Lat, c.Lng))).OrderBy(x => x.miles)
                    .Select(x => Shapes.Club(store, x.club, x.miles.ToString("0.0", CultureInfo.InvariantCulture))).ToList());
            });

            api.MapGet("comedyclub/all", () =>
                Api.Json(store.Clubs.Where(c => c.DeletedAt == null).OrderBy(c => Random.Shared.Next()).Select(c => Shapes.Club(store, c)).ToList()));

            api.MapPost("comedyclub/follow/{uid}", async (HttpContext ctx) =>
            {
                var me = Api.Me(ctx);
                var club = store.Club((await Api.Form(ctx)).Int("comedy_club_id") ?? 0);
                if (club == null)
                {
                    return Api.Reply(400, "Unknown comedy club");
                }
                if (store.ClubFollows.Any(f => f.UserId == me.Id && f.ClubId == club.Id))
                {
                    return Api.Reply(409, "You already follow this comedy club");
                }
                store.ClubFollows.Add(new ClubFollow { UserId = me.Id, ClubId = club.Id });
                return Api.Ok("Comedy club followed");
            });

            api.MapPost("comedyclub/unfollow/{uid}", async (HttpContext ctx) =>
            {
                int clubId = (await Api.Form(ctx)).Int("comedy_club_id") ?? 0;
                if (store.ClubFollows.RemoveAll(f => f.UserId == Api.Me(ctx).Id && f.ClubId == clubId) == 0)
                {
                    return Api.Reply(400, "You do not follow this comedy club");
                }
                return Api.Ok("Comedy club unfollowed");
            });

            api.MapGet("comedyclub/check-if-following/{clubId}/{uid}", (HttpContext ctx, int clubId) =>
                store.ClubFollows.Any(f => f.UserId == Api.Me(ctx).Id && f.ClubId == clubId) ? Api.Ok("Following") : Api.Reply(404, "Not following"));

            api.MapGet("comedyclub/admin/read/{clubId}/{uid}", (int clubId) =>
                Api.Json(store.ClubAdmins.Where(a => a.ClubId == clubId).Select(a => Shapes.Admin(store, a)).ToList()));

            api.MapPost("comedyclub/admin/create/{uid}", async (HttpContext ctx) =>
            {
                var form = await Api.Form(ctx);
                var club = store.Club(form.Int("comedy_club_id") ?? 0);
                var user = store.User(form.Int("comedian_id") ?? 0);
                if (club == null || user == null)
                {
                    return Api.Reply(400, "Unknown comedy club or user");
                }
                if (!store.RunsClub(Api.Me(ctx).Id, club.Id))
                {
                    return Api.Reply(403, "You are not an admin of this comedy club");
                }
                if (store.ClubAdmins.Any(a => a.ClubId == club.Id && a.UserId == user.Id))
                {
                    return Api.Reply(409, "This user is already an admin of this comedy club");
                }
                store.ClubAdmins.Add(new ClubAdmin { Id = store.NextId("admin"), UserId = user.Id, ClubId = club.Id });
                return Api.Ok("Comedy club admin added");
            });

            api.MapDelete("comedyclub/admin/delete/{comedianId}/{clubId}/{uid}", (HttpContext ctx, int comedianId, int clubId) =>
            {
                if (!store.RunsClub(Api.Me(ctx).Id, clubId))
                {
                    return Api.Reply(403, "You are not an admin of this comedy club");
                }
                if (store.ClubAdmins.RemoveAll(a => a.ClubId == clubId && a.UserId == comedianId) == 0)
                {
                    return Api.Reply(404, "This user is not an admin of this comedy club");
                }
                return Api.Ok("Comedy club admin removed");
            });

            api.MapGet("comedyclub/comedian-bans/read/{clubId}/{uid}", (int clubId) =>
                Api.Json(store.Bans.Where(b => b.ClubId == clubId).Select(b => new
                {
                    id = b.Id,
                    user_id = b.UserId,
                    club_id = b.ClubId,
                    blocked_from = Api.Date(b.BlockedFrom),
                    blocked_to = Api.Date(b.BlockedTo),
                    permanent_block = b.PermanentBlock,
                    reason_for_block = b.ReasonForBlock,
                    user = Shapes.User(store, store.User(b.UserId)),
                }).ToList()));

            // permanent_block arrives as "True"/"False" and is kept, and read back, as 1/0.
            api.MapPost("comedyclub/comedian-bans/create/{uid}", async (HttpContext ctx) =>
            {
                var form = await Api.Form(ctx);
                var club = store.Club(form.Int("comedy_club_id") ?? 0);
                var user = store.User(form.Int("comedian_id") ?? 0);
                DateTime? from = Api.ParseDate(form.Text("blocked_from")), to = Api.ParseDate(form.Text("blocked_to"));
                if (club == null || user == null || from == null || to == null || to < from)
                {
                    return Api.Reply(400, "Please give a comedian and the dates of the ban");
                }
                if (!store.RunsClub(Api.Me(ctx).Id, club.Id))
                {
                    return Api.Reply(403, "You are not an admin of this comedy club");
                }
                store.Bans.Add(new Ban
                {
                    Id = store.NextId("ban"),
                    UserId = user.Id,
                    ClubId = club.Id,
                    BlockedFrom = from.Value,
                    BlockedTo = to.Value,
                    PermanentBlock = form.Flag("permanent_block"),
                    ReasonForBlock = form.Text("reason_for_block"),
                });
                return Api.Ok("Comedian banned");
            });

            api.MapDelete("comedyclub/comedian-bans/delete/{comedianId}/{clubId}/{banId}/{uid}", (HttpContext ctx, int comedianId, int clubId, int banId) =>
            {
                if (!store.RunsClub(Api.Me(ctx).Id, clubId))
                {
                    return Api.Reply(403, "You are not an admin of this comedy club");
                }
                if (store.Bans.RemoveAll(b => b.Id == banId && b.ClubId == clubId && b.UserId == comedianId) == 0)
                {
                    return Api.Reply(404, "Ban not found");
                }
                return Api.Ok("Ban removed");
            });

            api.MapGet("comedyclub/applicant-requirements/read/{clubId}/{uid}", (int clubId) =>
            {
                var requirement = store.Requirements.FirstOrDefault(r => r.ClubId == clubId);
                return requirement == null ? Api.Reply(404, "No applicant requirements for this comedy club") : Api.Json(Shapes.Requirement(requirement));
            });

            // Create (multipart) and update (form) carry the same fields; an empty value means not set.
            async Task<IResult> SaveRequirement(HttpContext ctx, bool create)
            {
                var form = await Api.Form(ctx);
                int clubId = form.Int("comedy_club_id") ?? 0;
                if (store.Club(clubId) == null)
                {
                    return Api.Reply(400, "Unknown comedy club");
                }
                if (!store.RunsClub(Api.Me(ctx).Id, clubId))
                {
                    return Api.Reply(403, "You are not an admin of this comedy club");
                }
                var requirement = store.Requirements.FirstOrDefault(r => r.ClubId == clubId);
                if (create && requirement != null)
                {
                    return Api.Reply(409, "This comedy club already has applicant requirements");
                }
                if (!create && requirement == null)
                {
                    return Api.Reply(404, "No applicant requirements for this comedy club");
                }
                if (requirement == null)
                {
                    requirement = new Requirement { Id = store.NextId("requirement"), ClubId = clubId };
                    store.Requirements.Add(requirement);
                }
                requirement.ProfilePicture = form.Int("profile_picture");
                requirement.PerformanceLink = form.Int("performance_link");
                requirement.NumberOfGigs = form.Int("number_of_gigs");
                requirement.Bio = form.Int("bio");
                return Api.Json(Shapes.Requirement(requirement));
            }

            api.MapPost("comedyclub/applicant-requirements/create/{uid}", async (HttpContext ctx) => { return await SaveRequirement(ctx, true); });
            api.MapPut("comedyclub/applicant-requirements/update/{uid}", async (HttpContext ctx) => { return await SaveRequirement(ctx, false); });
        }

        static double Miles(double lat1, double lng1, double lat2, double lng2)
        {
            double Rad(double d) => d * Math.PI / 180;
            double a = Math.Pow(Math.Sin(Rad(lat2 - lat1) / 2), 2) + Math.Cos(Rad(lat1)) * Math.Cos(Rad(lat2)) * Math.Pow(Math.Sin(Rad(lng2 - lng1) / 2), 2);
            return 3958.8 * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }
    }
}
