/*
 * Creates and reads running orders for a gig on behalf of GlobalUser.Id. Both calls use a
 * 10-second timeout and the bearer token from Global.token. Each returns an
 * ObservableListCollection that is empty on a failed status, a timeout or any other exception.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using RenleLia.Models;
using Newtonsoft.Json;

namespace RenleLia.SDK.RunningOrders
{
    public class RunningOrders
    {
        public RunningOrders()
        {
        }

        public async static Task<ObservableListCollection<RunningOrder>> createRunningOrder(int gig)
        {
            using (HttpClient client = new HttpClient())
            {
                try
                {
                    Uri u = new Uri(Global.baseDomain + "running-order/create/" + GlobalUser.Id.ToString());
                    client.Timeout = TimeSpan.FromSeconds(10);
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Global.token);

                    // Only the gig id goes in the form body. The user id is in the route, so user
                    // 7 posts to ".../running-order/create/7".
                    FormUrlEncodedContent request = new FormUrlEncodedContent(new[]
                        {
                        new KeyValuePair<string, string>("gig_id", gig.ToString()),

                    });


                    // A request that runs past the 10 seconds surfaces as a TaskCanceledException,
                    // which the first catch turns into an empty collection.
                    HttpResponseMessage response = await client.PostAsync(u, request).ConfigureAwait(false);

                    if (response.IsSuccessStatusCode)
                    {
                        string json = await response.Content.ReadAsStringAsync();
                        var comics = JsonConvert.DeserializeObject<ObservableListCollection<RunningOrder>>(json);

                        // A reply of an empty array returns a fresh empty collection. A JSON null
                        // makes Count throw, which also ends in an empty collection, so every path
                        // here returns a non-null result.
                        if (comics.Count > 0)
                        {
                            return comics;
                        }
                        else
                        {
                            return new ObservableListCollection<RunningOrder>();
                        }
                    }
                    else
                    {
                        return new ObservableListCollection<RunningOrder>();
                    }
                }
                catch (TaskCanceledException e)
                {
                    // Both catches return the same empty collection, so the caller cannot tell a
                    // timeout from any other failure.
                    return new ObservableListCollection<RunningOrder>();
                }
                catch (Exception e)
                {
                    return new ObservableListCollection<RunningOrder>();
                }
            }
        }

        /// <summary>
        /// The gig and user ids go into the route and the section into the query.
        /// </summary>
        public async static Task<ObservableListCollection<RunningOrder>> getFullRunningOrder(int gig, int sectionId)
        {
            using (HttpClient client = new HttpClient())
            {
                try
                {
                    // For gig 12, user 7 and section 3, this gives
                    // ".../running-order/read/12/7?section=3".
                    Uri u = new Uri(Global.baseDomain + "running-order/read/" + gig.ToString() + "/" + GlobalUser.Id.ToString() + "?section=" + sectionId.ToString());
                    client.Timeout = TimeSpan.FromSeconds(10);
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Global.token);

                    var source = new CancellationTokenSource();
                    HttpResponseMessage response = await client.GetAsync(u, source.Token).ConfigureAwait(false);

                    if (response.IsSuccessStatusCode)
                    {
                        string json = await response.Content.ReadAsStringAsync();
                        var comics = JsonConvert.DeserializeObject<ObservableListCollection<RunningOrder>>(json);

                        // The result is returned without a count check, unlike createRunningOrder,
                        // so a JSON null body comes back as null.
                        return comics;
                    }
                    else
                    {
                        return new ObservableListCollection<RunningOrder>();
                    }

                }
                catch (Exception e)
                {
                    return new ObservableListCollection<RunningOrder>();
                }
            }
        }
    }
}
