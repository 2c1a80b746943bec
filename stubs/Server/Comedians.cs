// Stand-in for the web service's comedian endpoints: the list, follows, followers/following, upcoming gigs,
// media and a club's review of a comedian.
using Server.Data;

namespace Server
{
    internal static class Comedians
    {
        public static void Map(RouteGroupBuilder api, WebService web)
        {
            var store = web.Store;

            api.MapGet("comedian/all", () =>
                Api.Json(store.Users.Where(u => u.RoleId == 2 && u.DeleteRequested == null).OrderBy(u => u.FirstName).ThenBy(u => u.LastName).Select(u => Shapes.User(store, u)).ToList()));

            api.MapPost("comedian/follow/{uid}", async (HttpContext ctx) =>
            {
                var me = Api.Me(ctx);
                var comedian = store.User((await Api.Form(ctx)).Int("comedian_id") ?? 0);
                if (comedian == null || comedian.Id == me.Id)
                {
                    return Api.Reply(400, "Unknown comedian");
                }
                if (store.Follows.Any(f => f.FollowerId == me.Id && f.ComedianId == comedian.Id))
                {
                    return Api.Reply(409, "You already follow this comedian");
                }
                store.Follows.Add(new Follow { FollowerId = me.Id, ComedianId = comedian.Id });
                Notifications.Notify(store, comedian.Id, "new-follower", me.Id);
                return Api.Ok("Comedian followed");
            });

            api.MapPost("comedian/unfollow/{uid}", async (HttpContext ctx) =>
            {
                var me = Api.Me(ctx);
                int comedianId = (await Api.Form(ctx)).Int("comedian_id") ?? 0;
                if (store.Follows.RemoveAll(f => f.FollowerId == me.Id && f.ComedianId == comedianId) == 0)
                {
                    return Api.Reply(400, "You do not follow this comedian");
                }
                return Api.Ok("Comedian unfollowed");
            });

            api.MapGet("comedian/check-if-following/{comedianId}/{uid}", (HttpContext ctx, int comedianId) =>
                store.Follows.Any(f => f.FollowerId == Api.Me(ctx).Id && f.ComedianId == comedianId) ? Api.Ok("Following") : Api.Reply(404, "Not following"));

            api.MapGet("comedian/followers/{comedianId}/{uid}", (int comedianId) =>
                Api.Json(store.Follows.Where(f => f.ComedianId == comedianId).Select(f => Shapes.User(store, store.User(f.FollowerId))).ToList()));

            api.MapGet("comedian/following/{comedianId}/{uid}", (int comedianId) =>
                Api.Json(store.Follows.Where(f => f.FollowerId == comedianId).Select(f => Shapes.User(store, store.User(f.ComedianId))).ToList()));

            // Gigs to come where the comedian has been accepted or has confirmed.
            api.MapGet("comedian/upcoming-gigs/{comedianId}/{uid}", (HttpContext ctx, int comedianId) =>
            {
                var gigIds = store.Applications.Where(a => a.UserId == comedianId && (a.Status == 2 || a.Status == 6)).Select(a => a.GigId).ToHashSet();
                return Api.Json(Shapes.Gigs(store, store.Gigs.Where(g => gigIds.Contains(g.Id) && g.DeletedAt == null && g.DateCancelled == null && g.Date >= DateTime.Today)
                    .OrderBy(g => g.Date).ThenBy(g => g.StartTime), Api.Me(ctx)));
            });

            // The pictures and videos of the comedian's posts.
            api.MapGet("comedian/media/{comedianId}/{uid}", (int comedianId) =>
                Api.Json(store.Posts.Where(p => p.UserId == comedianId && p.DeletedAt == null && (p.Image != null || p.Video != null)).OrderByDescending(p => p.Id)
                    .Select(p => new { TypeId = p.Image != null ? 2 : 4, FilePath = p.Image ?? p.Video, ThumbnailPath = p.Image ?? p.Video }).ToList()));

            api.MapPost("comedian/review/from-club/create/{uid}", async (HttpContext ctx) =>
            {
                var form = await Api.Form(ctx);
                var me = Api.Me(ctx);
                var gig = store.Gig(form.Int("gig_id") ?? 0);
                int comedianId = form.Int("comedian_user_id") ?? 0;
                int clubId = form.Int("comedy_club_id") ?? 0;
                if (gig == null || gig.ClubId != clubId || !store.Applications.Any(a => a.GigId == gig.Id && a.UserId == comedianId && (a.Status == 2 || a.Status == 6)))
                {
                    return Api.Reply(400, "This comedian did not perform at this gig");
                }
                if (!store.RunsGig(me.Id, gig))
                {
                    return Api.Reply(403, "Only the comedy club's admins can review its comedians");
                }
                if (store.Reviews.Any(r => r.GigId == gig.Id && r.ComedianUserId == comedianId))
                {
                    return Api.Reply(403, "This comedian has already been reviewed for this gig");
                }
                store.Reviews.Add(new Review
                {
                    Id = store.NextId("review"),
                    UserId = me.Id,
                    ComedianUserId = comedianId,
                    ClubId = clubId,
                    GigId = gig.Id,
                    AbilityToWorkWith = form.Int("ability_to_work_with") ?? 0,
                    Punctuation = form.Int("punctuation") ?? 0,
                    BroughtBringer = form.Flag("brought_bringer"),
                    StayedToTheEnd = form.Flag("stayed_to_the_end"),
                    StagePresence = form.Int("stage_presence") ?? 0,
                    MaterialQuality = form.Int("material_quality") ?? 0,
                    Delivery = form.Int("delivery") ?? 0,
                    DateCreated = DateTime.Now,
                });
                return Api.Ok("Review for comedian created");
            });
        }
    }
}
