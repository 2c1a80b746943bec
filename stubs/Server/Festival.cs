// Stand-in for the web service's comedy-festival endpoints: a show's registration and its entry fee, charged
// through Billing.
using Server.Data;

namespace Server
{
    internal static class Festival
    {
        public static void Map(RouteGroupBuilder api, WebService web)
        {
            var store = web.Store;

            api.MapPost("comedy-festival-register-show/{uid}", async (HttpContext ctx) =>
            {
                var form = await Api.Form(ctx);
                var show = new FestivalShow
                {
                    UserId = Api.Me(ctx).Id,
                    ShowName = form.Text("show_name")?.Trim(),
                    ShowType = form.Text("show_type"),
                    ActsAppearing = form.Text("acts_appearing"),
                    Dates = form.Text("festival_date_delector"),
                    Description = form.Text("description"),
                    TicketPrices = form.Text("ticket_prices"),
                    VenueCapacity = form.Text("venue_capacity"),
                    VenueName = form.Text("venue_name"),
                    VenueSl1 = form.Text("venue_sl1"),
                    VenueSl2 = form.Text("venue_sl2"),
                    VenueTown = form.Text("venue_town"),
                    VenueCity = form.Text("venue_city"),
                    VenuePostcode = form.Text("venue_postcode"),
                    VenueCountry = form.Text("venue_country"),
                };
                if (string.IsNullOrEmpty(show.ShowName) || string.IsNullOrEmpty(show.Dates) || string.IsNullOrEmpty(show.VenueName))
                {
                    return Api.Reply(400, "Please give the show's name, dates and venue");
                }
                show.Id = store.NextId("show");
                store.FestivalShows.Add(show);
                return Api.Json(new
                {
                    Code = "200",
                    Message = "Show registered",
                    Show = new
                    {
                        id = show.Id,
                        user_id = show.UserId,
                        show_name = show.ShowName,
                        show_type = show.ShowType,
                        acts_appearing = show.ActsAppearing,
                        dates = show.Dates,
                        description = show.Description,
                        ticket_prices = show.TicketPrices,
                        venue_capacity = show.VenueCapacity,
                        venue_name = show.VenueName,
                        venue_sl1 = show.VenueSl1,
                        venue_sl2 = show.VenueSl2,
                        venue_town = show.VenueTown,
                        venue_city = show.VenueCity,
                        venue_postcode = show.VenuePostcode,
                        venue_country = show.VenueCountry,
                    },
                });
            });

            // The payment page reads the reply only on a 2xx status, so a refusal comes back as 200 with its own Code.
            api.MapPost("comedy-festival-payment/{uid}", async (HttpContext ctx) =>
            {
                var form = await Api.Form(ctx);
                var me = Api.Me(ctx);
                var show = store.FestivalShows.FirstOrDefault(s => s.Id == form.Int("gigId") && s.UserId == me.Id);
                IResult Answer(string code, string message) => Api.Json(new { Code = code, Message = message });
                if (show == null)
                {
                    return Answer("404", "Show not found");
                }
                if (show.Paid)
                {
                    return Answer("409", "This show has already been paid for");
                }
                var charge = new Charge { Id = "ch_" + Api.RandomHex(12), UserId = me.Id, ShowId = show.Id, Description = "Comedy festival registration: " + show.ShowName };
                store.Charges.Add(charge);
                // No card is charged here: whether the payment succeeds comes only from the
                // Billing switch, where Stripe would decide by the card.
                if (!web.Billing.Pay)
                {
                    charge.Status = "declined";
                    return Answer("402", Payments.Declined);
                }
                charge.Status = "paid";
                show.Paid = true;
                return Answer("200", "Payment complete");
            });
        }
    }
}
