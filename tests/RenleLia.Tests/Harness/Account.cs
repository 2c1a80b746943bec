using System;
using System.Collections.Generic;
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

        Account(WebService service)
        {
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

        /// <summary>Calls the web service as this user: path may hold {uid}; fields are name, value pairs sent as a form.</summary>
        public JToken Call(HttpMethod method, string path, params string[] fields)
        {
            var request = new HttpRequestMessage(method, path.Replace("{uid}", Id.ToString()));
            if (fields.Length > 0)
            {
                var form = new List<KeyValuePair<string, string>>();
                for (var i = 0; i < fields.Length; i += 2)
                    form.Add(new KeyValuePair<string, string>(fields[i], fields[i + 1]));
                request.Content = new FormUrlEncodedContent(form);
            }
            var response = Client.SendAsync(request).GetAwaiter().GetResult();
            var body = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            if (!response.IsSuccessStatusCode)
                throw new InvalidOperationException(method + " " + path + ": " + (int)response.StatusCode + " " + body);
            return string.IsNullOrEmpty(body) ? null : JToken.Parse(body);
        }
    }
}
