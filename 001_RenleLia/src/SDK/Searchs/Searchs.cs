/*
 * Runs a search for the current user and returns the server's Search result. A failed status or
 * any exception gives a new Search instead.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using RenleLia.Models;
using Newtonsoft.Json;

namespace RenleLia.SDK.Searchs
{
    public class Searchs
    {
        public Searchs()
        {
        }


        public async static Task<Search> search(String query)
        {
            using (HttpClient client = new HttpClient())
            {
                try
                {
                    // The query is escaped so that a "/" or "?" in it stays within its path segment.
                    Uri u = new Uri(Global.baseDomain + "search/" + Uri.EscapeDataString(query) + "/" + GlobalUser.Id.ToString());

                    // The request goes through this client, which carries the bearer header and
                    // sets no timeout, so the HttpClient default applies.
                    var headers = new HttpClient()
                    {
                        DefaultRequestHeaders =
                    {
                        Authorization = new AuthenticationHeaderValue("Bearer", Global.token)
                    }
                    };
                    // Searching "open mic" as user 7 requests ".../search/open%20mic/7".
                    HttpResponseMessage response = await headers.GetAsync(u).ConfigureAwait(false);

                    if (response.IsSuccessStatusCode)
                    {
                        string json = await response.Content.ReadAsStringAsync();
                        // The reply must parse as a single Search object. Anything else throws,
                        // and the catch returns a new Search.
                        var comics = JsonConvert.DeserializeObject<Search>(json);

                        return comics;
                    }
                    else
                    {
                        return new Search();
                    }

                }
                catch (Exception e)
                {
                    return new Search();
                }
            }
        }
    }
}
