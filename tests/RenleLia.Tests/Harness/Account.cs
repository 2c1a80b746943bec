using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json.Linq;
using Server;

namespace RenleLia.Tests
{
    /// <summary>
    /// A user of the web-service stand-in, made through its own register and login endpoints, so a
    /// test can set up what other users did (their clubs, gigs, posts) before it drives the app.
    /// </summary>
    public sealed class Account
    {
        static int count;
        readonly WebService service;

        Account(WebService service)
        {
            this.service = service;
            Client = new HttpClient { BaseAddress = new Uri(service.ApiUrl) };
        }

        public int Id { get; private set; }
        public string Username { get; private set; }
        public string Email { get; private set; }
        public string Password { get; } = "Secret123!";
        public string FirstName { get; private set; }
        HttpClient Client { get; }

        /// <summary>Registers and logs in a new user; a comedian unless told otherwise.</summary>
        public static Account Register(WebService service, string firstName = "Ann", bool comedian = true)
        {
            var n = System.Threading.Interlocked.Increment(ref count);
            var account = new Account(service) { FirstName = firstName, Username = firstName.ToLower() + n + Guid.NewGuid().ToString("N").Substring(0, 6) };
            account.Email = account.Username + "@mail.example";
            account.Call(HttpMethod.Post, "register", "firstName", firstName, "lastName", "Tester", "username", account.Username,
                "email", account.Email, "password", account.Password, "password2", account.Password,
                "accountType", comedian ? "2" : "3", "dob", "1/5/1990", "marketingOptIn", "false");
            var login = account.Call(HttpMethod.Post, "login", "username", account.Username, "password", account.Password);
            account.Id = (int)login["user"]["Id"];
            account.Client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", (string)login["token"]);
            return account;
        }

        /// <summary>Calls the web service as this user: path may hold {uid}; fields are name, value pairs sent as a form
        /// (a pair whose value is null is left out).</summary>
        public JToken Call(HttpMethod method, string path, params string[] fields)
        {
            var request = new HttpRequestMessage(method, path.Replace("{uid}", Id.ToString()));
            if (fields.Length > 0)
            {
                var form = new List<KeyValuePair<string, string>>();
                for (var i = 0; i < fields.Length; i += 2)
                    if (fields[i + 1] != null)
                        form.Add(new KeyValuePair<string, string>(fields[i], fields[i + 1]));
                request.Content = new FormUrlEncodedContent(form);
            }
            var response = Client.SendAsync(request).GetAwaiter().GetResult();
            var body = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            if (!response.IsSuccessStatusCode)
                throw new InvalidOperationException(method + " " + path + ": " + (int)response.StatusCode + " " + body);
            return string.IsNullOrEmpty(body) ? null : JToken.Parse(body);
        }

        /// <summary>Makes a comedy club of this user's and returns its id: by default the cellar in Leeds; a part
        /// of the address given as null is not sent.</summary>
        public int NewClub(string name, string email = "club@mail.example", string sl1 = "The Cellar", string sl2 = "1 High St", string town = "Leeds",
            string city = "Leeds", string county = "W. Yorkshire", string country = "United Kingdom", string postcode = "LS1 1AA") =>
            int.Parse((string)Call(HttpMethod.Post, "comedyclub/create/{uid}", "name", name, "email", email, "sl1", sl1, "sl2", sl2, "town", town,
                "city", city, "county", county, "country", country, "postcode", postcode)["ClubId"]);

        /// <summary>Makes a gig at one of this user's clubs and returns its id (a null description is not sent).</summary>
        public int NewGig(int club, string name, DateTime date, string start = "19:00:00", string end = "22:00:00", string description = "Jokes") =>
            int.Parse((string)Call(HttpMethod.Post, "gig/create/{uid}", "name", name, "comedy_club_id", club.ToString(), "description", description,
                "date", date.ToString("yyyy-MM-dd"), "start_time", start, "end_time", end)["GigId"]);

        /// <summary>Adds an unpaid spot for 3 comedians to the gig and returns its id. type is the spot type's id
        /// (1 = 5 minutes, 2 = 7, 3 = 10, 4 = 15, 5 = 20); flags: b bringer, s stayer, c must confirm.</summary>
        public int NewSpot(int gig, int type, string flags = "")
        {
            Call(HttpMethod.Post, "spot/create/{uid}", "gigId", gig.ToString(), "spotType", type.ToString(), "fee", "0", "applicantLimit", "3", "isPaid", "0",
                "isBringer", flags.Contains('b') ? "1" : "0", "isStayer", flags.Contains('s') ? "1" : "0", "mustConfirm", flags.Contains('c') ? "1" : "0");
            return service.Store.Spots.Last(s => s.GigId == gig).Id;
        }

        /// <summary>Puts one kind of ticket on sale for the gig.</summary>
        public void NewTicket(int gig, string title, int quantity, double price, bool absorbFee = false) =>
            Call(HttpMethod.Post, "ticket/create/{uid}", "gig_id", gig.ToString(), "ticket_title", title, "quantity", quantity.ToString(),
                "price", price.ToString(CultureInfo.InvariantCulture), "absorb_fee", absorbFee ? "1" : "0");

        /// <summary>Sets up the club's business (Stripe connect) account, so that it can sell tickets.</summary>
        public void NewStripeAccount(int club, string sortcode = "123456", string accountNumber = "12345678") =>
            Call(HttpMethod.Post, "payments/stripe/create/{uid}", "comedy_club_id", club.ToString(), "sortcode", sortcode, "accountNumber", accountNumber);

        /// <summary>Applies for the spot of the gig; the web service's answer.</summary>
        public JToken Apply(int gig, int spot) => Call(HttpMethod.Post, "gig/apply/{uid}", "gig_id", gig.ToString(), "spot_id", spot.ToString());

        /// <summary>The chat room of this user and the other (made by this one), with this user's messages in it.</summary>
        public int NewRoom(Account other, params string[] messages)
        {
            var room = (int)Call(HttpMethod.Post, "chat/room/create/{uid}", "type_id", "1", "recipient_user_id", other.Id.ToString())["ChatRoom"]["id"];
            foreach (var text in messages)
                Say(room, text);
            return room;
        }

        public void Say(int room, string text) =>
            Call(HttpMethod.Post, "chat/message/create/{uid}", "chat_room_id", room.ToString(), "message", text, "chat_message_type", "1");
    }
}
