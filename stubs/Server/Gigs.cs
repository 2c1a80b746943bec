// Stand-in for the web service's gig endpoints: gigs, spots, applications (apply, withdraw, confirm, bringer),
// tickets and running orders.
using Server.Data;

namespace Server
{
    internal static class Gigs
    {
        const int PageSize = 10;

        // The spot types the app sends by id (its pickers' 5 to 30 minutes), with their lengths.
        static readonly Dictionary<int, int> SpotLengths = new Dictionary<int, int> { [1] = 5, [2] = 7, [3] = 10, [4] = 15, [5] = 20, [6] = 25, [9] = 30 };

        public static void Map(RouteGroupBuilder api, WebService web)
        {
            var store = web.Store;

            IEnumerable<Gig> Live() => store.Gigs.Where(g => g.DeletedAt == null);

            // Gigs from the given day on, not cancelled, filtered by the club's country and county ("" = any).
            api.MapGet("gig/upcoming/{fromDate}/{uid}", (HttpContext ctx, string fromDate, string country, string county, int? page) =>
            {
                var from = Api.ParseDate(fromDate);
                if (from == null)
                {
                    return Api.Reply(400, "Invalid date");
                }
                bool Matches(string wanted, string actual) => string.IsNullOrEmpty(wanted) || wanted == "Any" || string.Equals(wanted, actual, StringComparison.OrdinalIgnoreCase);
                int n = Math.Max(page ?? 1, 1);
                var gigs = Live().Where(g => g.DateCancelled == null && g.Date >= from.Value.Date)
                    .Where(g => store.Club(g.ClubId) is Club c && Matches(country, c.Country) && Matches(county, c.County))
                    .OrderBy(g => g.Date).ThenBy(g => g.StartTime).Skip((n - 1) * PageSize).Take(PageSize);
                return Api.Json(Shapes.Gigs(store, gigs, Api.Me(ctx)));
            });

            // The gigs the user runs (created, or at clubs they run).
            api.MapGet("gig/for-user/{uid}", (HttpContext ctx) =>
                Api.Json(Shapes.Gigs(store, Live().Where(g => store.RunsGig(Api.Me(ctx).Id, g)).OrderByDescending(g => g.Date), Api.Me(ctx))));

            api.MapGet("gig/for-user-accepted-and-created/{uid}", (HttpContext ctx) =>
            {
                var me = Api.Me(ctx);
                var accepted = store.Applications.Where(a => a.UserId == me.Id && (a.Status == 2 || a.Status == 6)).Select(a => a.GigId).ToHashSet();
                return Api.Json(Shapes.Gigs(store, Live().Where(g => g.Date >= DateTime.Today && (g.UserId == me.Id || accepted.Contains(g.Id)))
                    .OrderBy(g => g.Date).ThenBy(g => g.StartTime), me));
            });

            api.MapGet("gig/read/{gigId}/{uid}", (HttpContext ctx, int gigId) =>
            {
                var gig = store.Gig(gigId);
                return gig == null ? Api.Reply(404, "Gig not found") : Api.Json(Shapes.Gig(store, gig, Api.Me(ctx)));
            });

            // What create and update both take: the name, the club (one the user runs), the description, the date and times.
            IResult Fill(Gig gig, IFormCollection form, User me)
            {
                var club = store.Club(form.Int("comedy_club_id") ?? 0);
                var date = Api.ParseDate(form.Text("date"));
                var start = Api.ParseTime(form.Text("start_time"));
                var end = Api.ParseTime(form.Text("end_time"));
                if (string.IsNullOrWhiteSpace(form.Text("name")) || club == null || date == null || start == null || end == null)
                {
                    return Api.Reply(400, "Please give the gig a name, a comedy club, a date and its times");
                }
                if (!store.RunsClub(me.Id, club.Id))
                {
                    return Api.Reply(403, "You are not an admin of this comedy club");
                }
                gig.Name = form.Text("name").Trim();
                gig.ClubId = club.Id;
                gig.Description = form.Text("description");
                gig.Date = date.Value.Date;
                gig.StartTime = start.Value;
                gig.EndTime = end.Value;
                return null;
            }

            api.MapPost("gig/create/{uid}", async (HttpContext ctx) =>
            {
                var me = Api.Me(ctx);
                var gig = new Gig { UserId = me.Id };
                var refused = Fill(gig, await Api.Form(ctx), me);
                if (refused != null)
                {
                    return refused;
                }
                gig.Id = store.NextId("gig");
                store.Gigs.Add(gig);
                foreach (var follower in store.ClubFollows.Where(f => f.ClubId == gig.ClubId))
                {
                    Notifications.Notify(store, follower.UserId, "new-gig", me.Id);
                }
                return Api.Json(new { Code = "200", Message = "New gig created", GigId = gig.Id.ToString() });
            });

            api.MapPut("gig/update/{gigId}/{uid}", async (HttpContext ctx, int gigId) =>
            {
                var form = await Api.Form(ctx);
                var gig = store.Gig(gigId);
                if (gig == null)
                {
                    return Api.Reply(404, "Gig not found");
                }
                if (!store.RunsGig(Api.Me(ctx).Id, gig))
                {
                    return Api.Reply(403, "You are not an admin of this gig");
                }
                var refused = Fill(gig, form, Api.Me(ctx));
                if (refused != null)
                {
                    return refused;
                }
                gig.Fee = form.Int("fee");
                return Api.Json(new { Code = "200", Message = "Gig updated", GigId = gig.Id.ToString() });
            });

            api.MapPost("gig/new-image/{uid}", async (HttpContext ctx) =>
            {
                var form = await Api.Form(ctx);
                var gig = store.Gig(form.Int("gig_id") ?? 0);
                var file = form.File("gig_image");
                if (gig == null || file == null)
                {
                    return Api.Reply(400, "Please send a gig and an image");
                }
                if (!store.RunsGig(Api.Me(ctx).Id, gig))
                {
                    return Api.Reply(403, "You are not an admin of this gig");
                }
                gig.Image = await Api.SaveUpload(web, file);
                return Api.Ok("Gig image updated");
            });

            api.MapPut("gig/cancel/{gigId}/{uid}", (HttpContext ctx, int gigId) =>
            {
                var gig = store.Gig(gigId);
                if (gig == null || gig.DateCancelled != null)
                {
                    return Api.Json(new { Code = "400", Message = "This gig cannot be cancelled", GigId = gigId.ToString() }, 400);
                }
                if (!store.RunsGig(Api.Me(ctx).Id, gig))
                {
                    return Api.Json(new { Code = "403", Message = "You are not an admin of this gig", GigId = gigId.ToString() }, 403);
                }
                gig.DateCancelled = DateTime.Now;
                return Api.Json(new { Code = "200", Message = "Gig cancelled", GigId = gigId.ToString() });
            });

            api.MapGet("gig/applied/{gigId}/{uid}", (int gigId) =>
                Api.Json(store.Applications.Where(a => a.GigId == gigId).OrderBy(a => a.DateApplied).Select(a => Shapes.Applied(store, a)).ToList()));

            // The answers GigPage tells apart: "Applied for spot", 400, 403 (banned), 409 (applied already).
            api.MapPost("gig/apply/{uid}", async (HttpContext ctx) =>
            {
                var form = await Api.Form(ctx);
                var me = Api.Me(ctx);
                int gigId = form.Int("gig_id") ?? 0;
                var gig = store.Gig(gigId);
                var spot = store.Spots.FirstOrDefault(s => s.Id == form.Int("spot_id") && s.GigId == gigId);
                IResult Answer(int status, string message) => Api.Json(new { Code = status.ToString(), Message = message, GigId = gigId.ToString() }, status);
                if (gig == null || spot == null || gig.DateCancelled != null || spot.ApplicationsClosed == 1 || gig.Date < DateTime.Today)
                {
                    return Answer(400, "This spot is not open for applications");
                }
                if (store.IsBanned(me.Id, gig.ClubId, DateTime.Today))
                {
                    return Answer(403, "You have been blocked from applying for gigs at this club");
                }
                if (store.Applications.Any(a => a.SpotId == spot.Id && a.UserId == me.Id))
                {
                    return Answer(409, "You have already applied for this spot");
                }
                // A full spot takes further applicants on its reserve list.
                bool full = Shapes.SpotsLeft(store, spot) <= 0;
                store.Applications.Add(new Application { Id = store.NextId("application"), UserId = me.Id, GigId = gig.Id, SpotId = spot.Id, DateApplied = DateTime.Now, Status = full ? 5 : 1 });
                Notifications.Notify(store, gig.UserId, full ? "joined-spot-reserve-list" : "applied-for-spot", me.Id);
                return Answer(200, "Applied for spot");
            });

            Application Mine(IFormCollection form, User me) => store.Applications.FirstOrDefault(a => a.UserId == me.Id && a.GigId == form.Int("gig_id")
                && (!form.ContainsKey("spot_id") || a.SpotId == form.Int("spot_id")));

            api.MapPut("gig/withdraw/{uid}", async (HttpContext ctx) =>
            {
                var form = await Api.Form(ctx);
                var me = Api.Me(ctx);
                var application = Mine(form, me);
                if (application == null || application.Status == 3 || application.Status == 4)
                {
                    return Api.Reply(400, "You have no application for this spot");
                }
                var gig = store.Gigs.First(g => g.Id == application.GigId);
                if (gig.Date == DateTime.Today)
                {
                    return Api.Reply(405, "You are not allowed to withdraw on the day of the gig");
                }
                application.Status = 4;
                Notifications.Notify(store, gig.UserId, "withdrawn-from-spot", me.Id);
                return Api.Ok("You have withdrawn from the gig");
            });

            api.MapPut("gig/confirm/{uid}", async (HttpContext ctx) =>
            {
                var form = await Api.Form(ctx);
                var application = Mine(form, Api.Me(ctx));
                if (application == null || application.Status != 2)
                {
                    return Api.Reply(400, "You have no accepted spot to confirm");
                }
                application.Status = 6;
                return Api.Ok("You have confirmed your spot at " + store.Gigs.First(g => g.Id == application.GigId).Name);
            });

            api.MapPut("gig/add-bringer-name/{uid}", async (HttpContext ctx) =>
            {
                var form = await Api.Form(ctx);
                var me = Api.Me(ctx);
                var application = store.Applications.FirstOrDefault(a => a.UserId == me.Id && a.GigId == form.Int("gig_id") && (a.Status == 2 || a.Status == 6));
                string name = form.Text("bringer_name")?.Trim();
                if (application == null || string.IsNullOrEmpty(name))
                {
                    return Api.Reply(400, "You have no accepted spot at this gig");
                }
                application.BringerName = name;
                return Api.Ok("Bringer name saved");
            });

            // Create and update of a spot (spotType is a spot type's id): 403 when the gig already has a spot of that length.
            async Task<IResult> SaveSpot(HttpContext ctx, int? spotId)
            {
                var form = await Api.Form(ctx);
                var spot = spotId == null ? new Spot { GigId = form.Int("gigId") ?? 0 } : store.Spots.FirstOrDefault(s => s.Id == spotId);
                var gig = spot == null ? null : store.Gig(spot.GigId);
                int? length = SpotLengths.TryGetValue(form.Int("spotType") ?? 0, out int minutes) ? minutes : null;
                if (gig == null || length == null)
                {
                    return Api.Reply(400, "Please give the spot a gig and a length");
                }
                if (!store.RunsGig(Api.Me(ctx).Id, gig))
                {
                    return Api.Reply(401, "You are not an admin of this gig");
                }
                if (store.Spots.Any(s => s.GigId == gig.Id && s.Length == length && s.Id != spot.Id))
                {
                    return Api.Reply(403, "This gig already has a spot of " + length + " minutes");
                }
                spot.Length = length.Value;
                spot.Fee = Api.Number(form.Text("fee")) ?? 0;
                spot.IsPaid = form.Flag("isPaid");
                spot.IsBringer = form.Flag("isBringer");
                spot.IsStayer = form.Flag("isStayer");
                spot.ApplicantLimit = form.Int("applicantLimit") ?? 0;
                if (form.ContainsKey("mustConfirm"))
                {
                    spot.MustConfirm = form.Flag("mustConfirm");
                }
                if (form.ContainsKey("applicationsClosed"))
                {
                    spot.ApplicationsClosed = form.Flag("applicationsClosed");
                }
                if (spotId == null)
                {
                    spot.Id = store.NextId("spot");
                    store.Spots.Add(spot);
                }
                return Api.Json(new { Code = "200", Message = spotId == null ? "New spot created" : "Spot updated", GigId = gig.Id.ToString() });
            }

            api.MapPost("spot/create/{uid}", async (HttpContext ctx) => { return await SaveSpot(ctx, null); });
            api.MapPut("spot/update/{spotId}/{uid}", (HttpContext ctx, int spotId) => SaveSpot(ctx, spotId));

            api.MapPost("ticket/create/{uid}", async (HttpContext ctx) =>
            {
                var form = await Api.Form(ctx);
                var gig = store.Gig(form.Int("gig_id") ?? 0);
                int? quantity = form.Int("quantity");
                double? price = Api.Number(form.Text("price"));
                if (gig == null || string.IsNullOrWhiteSpace(form.Text("ticket_title")) || quantity == null || quantity <= 0 || price == null || price < 0)
                {
                    return Api.Reply(400, "Please give the ticket a title, a quantity and a price");
                }
                if (!store.RunsGig(Api.Me(ctx).Id, gig))
                {
                    return Api.Reply(403, "You are not an admin of this gig");
                }
                var ticket = new Ticket { Id = store.NextId("ticket"), GigId = gig.Id, Title = form.Text("ticket_title").Trim(), Quantity = quantity.Value, AbsorbFee = form.Flag("absorb_fee"), Price = price.Value };
                store.Tickets.Add(ticket);
                return Api.Json(new { Code = "200", Message = "New ticket created", GigId = gig.Id.ToString() });
            });

            api.MapGet("ticket/all-tickets-for-gig/{gigId}/{uid}", (int gigId) =>
                Api.Json(store.Tickets.Where(t => t.GigId == gigId).Select(Shapes.Ticket).ToList()));

            api.MapGet("ticket/all-tickets-issued-for-gig/{gigId}/{uid}", (HttpContext ctx, int gigId) =>
            {
                var gig = store.Gig(gigId);
                if (gig == null || !store.RunsGig(Api.Me(ctx).Id, gig))
                {
                    return Api.Reply(403, "You are not an admin of this gig");
                }
                return Api.Json(store.TicketsIssued.Where(t => t.GigId == gigId).Select(Shapes.TicketIssued).ToList());
            });

            api.MapPut("ticket/update/ticket-issued/{gigId}/{uid}", async (HttpContext ctx, int gigId) =>
            {
                var form = await Api.Form(ctx);
                var gig = store.Gig(gigId);
                if (gig == null || !store.RunsGig(Api.Me(ctx).Id, gig))
                {
                    return Api.Reply(403, "You are not an admin of this gig");
                }
                var issued = store.TicketsIssued.FirstOrDefault(t => t.Id == form.Int("ticketIssuedId") && t.GigId == gigId);
                if (issued == null)
                {
                    return Api.Reply(404, "Ticket scanned does not exist for this gig");
                }
                issued.IsScanned = form.Flag("isScanned");
                return Api.Ok("Ticket Issued Updated");
            });

            // The accepted and confirmed comedians in the order they applied, in two sections, timed from the
            // gig's start by each one's spot length.
            api.MapPost("running-order/create/{uid}", async (HttpContext ctx) =>
            {
                var gig = store.Gig((await Api.Form(ctx)).Int("gig_id") ?? 0);
                if (gig == null)
                {
                    return Api.Reply(400, "Gig not found");
                }
                if (!store.RunsGig(Api.Me(ctx).Id, gig))
                {
                    return Api.Reply(403, "You are not an admin of this gig");
                }
                var acts = store.Applications.Where(a => a.GigId == gig.Id && (a.Status == 2 || a.Status == 6)).OrderBy(a => a.DateApplied).ToList();
                store.RunningOrders.RemoveAll(r => r.GigId == gig.Id);
                var time = gig.StartTime;
                int firstSection = (acts.Count + 1) / 2;
                for (int i = 0; i < acts.Count; i++)
                {
                    int section = i < firstSection ? 1 : 2;
                    store.RunningOrders.Add(new RunningOrderEntry { GigId = gig.Id, Section = section, Position = section == 1 ? i + 1 : i - firstSection + 1, Time = time, ComedianId = acts[i].UserId });
                    time += TimeSpan.FromMinutes(store.Spots.FirstOrDefault(s => s.Id == acts[i].SpotId)?.Length ?? 0);
                }
                return RunningOrder(store, gig.Id);
            });

            // One section of the order, or the whole when none is asked for.
            api.MapGet("running-order/read/{gigId}/{uid}", (int gigId, int? section) => RunningOrder(store, gigId, section));
        }

        static IResult RunningOrder(Store store, int gigId, int? section = null) => Api.Json(store.RunningOrders.Where(r => r.GigId == gigId && (section == null || r.Section == section))
            .OrderBy(r => r.Section).ThenBy(r => r.Position)
            .Select(r => new
            {
                r.Position,
                TimeString = r.Time.ToString(@"hh\:mm"),
                comedian = Shapes.User(store, store.User(r.ComedianId)),
                r.ShowIsHere,
                r.ShowIsDone,
                r.ShowIsNoShow,
                r.Section,
            }).ToList());

        // Tickets bought: one record each, with a random token the QR code carries.
        public static void Issue(Store store, Ticket ticket, int userId, int count, string chargeId)
        {
            for (int i = 0; i < count; i++)
            {
                store.TicketsIssued.Add(new TicketIssued
                {
                    Id = store.NextId("ticket-issued"),
                    TicketId = ticket.Id,
                    GigId = ticket.GigId,
                    UserId = userId,
                    ChargeId = chargeId,
                    Token = Api.RandomHex(16),
                });
            }
        }
    }
}
