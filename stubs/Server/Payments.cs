// Stand-in for the web service's payments (Stripe behind it): ticket sales charged through Billing, the 3-D
// Secure page, and the clubs' connect accounts.
using Server.Data;

namespace Server
{
    internal static class Payments
    {
        // Stripe's own wording for a declined card, which CheckoutPage recognises.
        public const string Declined = "Your card was declined.";

        public static void Map(RouteGroupBuilder site, RouteGroupBuilder api, WebService web)
        {
            var store = web.Store;

            api.MapPost("payments/ticket-sale/charge/{uid}", async (HttpContext ctx) =>
            {
                var form = await Api.Form(ctx);
                var me = Api.Me(ctx);
                var gig = store.Gig(form.Int("gig_id") ?? 0);
                var ticket = store.Tickets.FirstOrDefault(t => t.Id == form.Int("ticket_id") && t.GigId == gig?.Id);
                int count = form.Int("ticket_count") ?? 0;
                if (gig == null || ticket == null || count <= 0 || gig.DateCancelled != null)
                {
                    return Api.Reply(400, "Please choose tickets for a gig");
                }
                int sold = store.TicketsIssued.Count(t => t.TicketId == ticket.Id);
                if (sold + count > ticket.Quantity)
                {
                    return Api.Reply(409, "There are only " + (ticket.Quantity - sold) + " tickets left");
                }
                var charge = new Charge
                {
                    Id = "ch_" + Api.RandomHex(12),
                    UserId = me.Id,
                    GigId = gig.Id,
                    TicketId = ticket.Id,
                    TicketCount = count,
                    Description = form.Text("payment_description"),
                    Amount = ticket.Price * count,
                };
                store.Charges.Add(charge);
                // Whether 3-D Secure is asked for comes from a Billing switch, whatever card is
                // sent; with Stripe, the card and its bank decide.
                if (web.Billing.AskFor3DSecure)
                {
                    charge.Status = "requires_action";
                    // The redirect URL points at this service's own page, which completes the
                    // payment when visited, rather than at a bank's page, as Stripe's redirect
                    // would.
                    string url = web.BaseUrl + "payments/3d-secure/" + charge.Id;
                    return Api.Json(new
                    {
                        Code = "200",
                        Message = "Your card requires authentication.",
                        Charge = new { id = charge.Id, next_action = new { type = "redirect_to_url", redirect_to_url = new { return_url = url, url } } },
                    });
                }
                // Success or decline comes only from the Billing switch, not from any card
                // details, unlike a real Stripe charge.
                if (!web.Billing.Pay)
                {
                    charge.Status = "declined";
                    return Api.Reply(402, Declined);
                }
                charge.Status = "paid";
                Gigs.Issue(store, ticket, me.Id, count, charge.Id);
                return Api.Ok("Payment Complete and Tickets Issued");
            });

            // The bank's 3-D Secure step: visiting it completes the payment; the page's text is the JSON reply.
            site.MapGet("/payments/3d-secure/{chargeId}", (string chargeId) =>
            {
                var charge = store.Charges.FirstOrDefault(c => c.Id == chargeId);
                string body;
                if (charge == null || charge.Status == "declined")
                {
                    body = "{\"Code\":\"404\",\"Message\":\"Payment not found\"}";
                }
                else
                {
                    if (charge.Status == "requires_action")
                    {
                        charge.Status = "paid";
                        Gigs.Issue(store, store.Tickets.First(t => t.Id == charge.TicketId), charge.UserId, charge.TicketCount, charge.Id);
                    }
                    body = "{\"Code\":\"200\",\"Message\":\"Payment take successfully and tickets issued.\"}";
                }
                return Results.Content("<html><body>" + body + "</body></html>", "text/html");
            });

            api.MapPost("payments/stripe/create/{uid}", async (HttpContext ctx) =>
            {
                var form = await Api.Form(ctx);
                var me = Api.Me(ctx);
                var club = store.Club(form.Int("comedy_club_id") ?? 0);
                string sortcode = form.Text("sortcode")?.Replace("-", "").Trim(), account = form.Text("accountNumber")?.Trim();
                if (club == null || string.IsNullOrEmpty(sortcode) || string.IsNullOrEmpty(account))
                {
                    return Api.Reply(400, "Please give a comedy club, a sort code and an account number");
                }
                if (!store.RunsClub(me.Id, club.Id))
                {
                    return Api.Reply(401, "You are not an admin of " + club.Name);
                }
                if (store.ConnectAccounts.Any(a => a.ClubId == club.Id))
                {
                    return Api.Reply(409, club.Name + " already has a business account set up");
                }
                store.ConnectAccounts.Add(new StripeAccount { Id = store.NextId("connect"), UserId = me.Id, ClubId = club.Id, Last4 = Last4(account) });
                club.CanSellTickets = 1;
                return Api.Ok("Business account set up for " + club.Name);
            });

            // The app never makes a customer account (its SDK's call to make one has no caller), so there is none to read.
            api.MapGet("payments/stripe/customer/read/{clubId}/{uid}", () => Api.Reply(404, "No customer account"));

            api.MapGet("settings/get-stripe-accounts-for-user/{uid}", (HttpContext ctx) =>
                Api.Json(store.ConnectAccounts.Where(a => a.UserId == Api.Me(ctx).Id).Select(a => new { id = a.Id, user_id = a.UserId, comedy_club_id = a.ClubId }).ToList()));
        }

        static string Last4(string digits) => digits.Length <= 4 ? digits : digits.Substring(digits.Length - 4);
    }
}
