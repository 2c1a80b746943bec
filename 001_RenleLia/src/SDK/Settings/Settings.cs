/*
 * Reads and updates the current user's settings and lists the user's Stripe Connect accounts, each
 * call through its own HttpClient carrying the bearer token from Global.token. Failed statuses and
 * exceptions become empty results: an empty account list, a new UserSettings or a new Response.
 * Only the account lookup sets a 10-second timeout; the other two calls use the HttpClient
 * default.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using RenleLia.Models;
using Newtonsoft.Json;

namespace RenleLia.SDK.Settings
{
    public class Settings
    {
        public Settings()
        {
        }

        public async static Task<ObservableListCollection<StripeConnectAccount>> GetStripeConnectAccountsForUser() {
            using (HttpClient client = new HttpClient())
            {
                try
                {
                    // For user 7 the accounts come from
                    // ".../settings/get-stripe-accounts-for-user/7", and the body must be a JSON
                    // array.
                    Uri u = new Uri(Global.baseDomain + "settings/get-stripe-accounts-for-user/" + GlobalUser.Id.ToString());
                    client.Timeout = TimeSpan.FromSeconds(10);
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Global.token);

                    var source = new CancellationTokenSource();
                    HttpResponseMessage response = await client.GetAsync(u, source.Token).ConfigureAwait(false);

                    if (response.IsSuccessStatusCode)
                    {
                        string json = await response.Content.ReadAsStringAsync();
                        var cards = JsonConvert.DeserializeObject<ObservableListCollection<StripeConnectAccount>>(json);

                        return cards;
                    }
                    else
                    {
                        return new ObservableListCollection<StripeConnectAccount>();
                    }

                }
                catch (Exception e)
                {
                    return new ObservableListCollection<StripeConnectAccount>();
                }
            }
        }

        public async static Task<UserSettings> readSettings()
        {
            using (HttpClient client = new HttpClient())
            {
                try
                {
                    // The relative path below resolves against BaseAddress, so baseDomain must end
                    // with "/"; otherwise its last path segment is replaced.
                    client.BaseAddress = new Uri(Global.baseDomain);
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Global.token);

                    HttpResponseMessage response = await client.GetAsync("settings/read/" + GlobalUser.Id.ToString()).ConfigureAwait(false);

                    if (response.IsSuccessStatusCode)
                    {
                        string json = await response.Content.ReadAsStringAsync();
                        var settings = JsonConvert.DeserializeObject<UserSettings>(json);

                        return settings;
                    }
                    else
                    {
                        // A failed status returns a new UserSettings holding default values, not
                        // null.
                        return new UserSettings();
                    }

                }
                catch (Exception e)
                {
                    return new UserSettings();
                }
            }
        }


        public async static Task<Response> updateSettings(UserSettings settings)
        {
            using (HttpClient client = new HttpClient())
            {
                try
                {
                    client.BaseAddress = new Uri(Global.baseDomain);
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Global.token);

                    // Only the two notification flags are sent, under the keys exactly as spelled
                    // here. Each value is the property's ToString text, which for a bool is "True"
                    // or "False".
                    FormUrlEncodedContent request = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("push_notifcations_enabled", settings.PushNotifcationsEnabled.ToString()),
                        new KeyValuePair<string, string>("email_notifcations_enabled", settings.EmailNotifcationsEnabled.ToString()),
                    });

                    // The update is a PUT to a route keyed by the user id, for example
                    // "settings/update/7".
                    HttpResponseMessage response = await client.PutAsync("settings/update/" + GlobalUser.Id.ToString(), request).ConfigureAwait(false);

                    if (response.IsSuccessStatusCode)
                    {
                        string json = await response.Content.ReadAsStringAsync();
                        var responseObject = JsonConvert.DeserializeObject<Response>(json);

                        // The server's Response is returned as parsed, with no check of its
                        // Message, unlike the post calls.
                        return responseObject;
                    }
                    else
                    {
                        return new Response();
                    }
                }
                catch (Exception e)
                {
                    return new Response();
                }
            }
        }


    }
}
