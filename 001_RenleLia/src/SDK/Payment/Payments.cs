/*
 * Charges a card for gig tickets and returns the server's reply as a Charge. The ticket and card
 * details go as a URL-encoded form to the payments endpoint for the current user. The client uses
 * BaseAddress plus a relative path and the bearer token from Global.token, and sets no timeout, so
 * the HttpClient default applies.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using RenleLia.Models;
using Newtonsoft.Json;

namespace RenleLia.SDK.Payment
{
    public class Payments
    {
        public Payments()
        {
        }


        public async static Task<Charge> handlePayment(Gig gig, List<Models.Ticket> purchaseTickets, Card card, int ticketCount)
        {
            using (HttpClient client = new HttpClient())
            {
                try
                {
                    client.BaseAddress = new Uri(Global.baseDomain);
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Global.token);

                    // purchaseTickets must hold at least one ticket, since only the first one's id
                    // is sent; an empty list throws and ends in the catch. For 3 tickets to a gig
                    // named "Late Show", the description reads "3 tickets for Late Show".
                    FormUrlEncodedContent request = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("payment_description", ticketCount.ToString() + " tickets for " + gig.name),
                        new KeyValuePair<string, string>("comedy_club_id", gig.comedy_club.id.ToString()),
                        new KeyValuePair<string, string>("gig_id", gig.id.ToString()),
                        new KeyValuePair<string, string>("ticket_id", purchaseTickets[0].id.ToString()),
                        new KeyValuePair<string, string>("ticket_count", ticketCount.ToString()),
                        new KeyValuePair<string, string>("card_number", card.cardNumber),
                        new KeyValuePair<string, string>("exp_month", card.expMonth),
                        new KeyValuePair<string, string>("exp_year", card.expYear),
                        new KeyValuePair<string, string>("cvc", card.cvc),
                    });

                    HttpResponseMessage response = await client.PostAsync("payments/ticket-sale/charge/" + GlobalUser.Id.ToString(), request).ConfigureAwait(false);

                    // The body is deserialized whatever the status code is, so error replies must
                    // also parse as a Charge.
                    string json = await response.Content.ReadAsStringAsync();
                    var charge = JsonConvert.DeserializeObject<Charge>(json);

                    return charge;
                }
                catch (Exception e)
                {
                    // Any exception, whether a network failure or JSON that does not parse,
                    // becomes a Charge with Code "500" and the exception text as its Message.
                    return new Charge
                    {
                        Code = "500",
                        Message = e.ToString()
                    };
                }
            }
        }
    }
}
