/*
 * Sends the signed-in user's application for one spot on a gig to the backend as a form POST and
 * turns the JSON reply into an ApplyForSpotResponse. An exception along the way becomes a reply
 * with Code "500", so callers read a result object rather than catch.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using RenleLia.Models;
using Newtonsoft.Json;

namespace RenleLia.SDK.Spots
{
    public class Spots
    {
        public static async Task<ApplyForSpotResponse> apply(Gig gig, Spot spot)
        {
            using (HttpClient client = new HttpClient())
            {
                try
                {
                    client.BaseAddress = new Uri(Global.baseDomain);
                    client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", Global.token);
                    var data = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("gig_id", gig.id.ToString()),
                        new KeyValuePair<string, string>("spot_id", spot.id.ToString()),
                    });


                    // The user id goes in the path while the gig and spot ids go in the body; the
                    // body is deserialized whatever the HTTP status, so server error payloads
                    // reach the caller too.
                    var response = await client.PostAsync("gig/apply/" + GlobalUser.Id, data).ConfigureAwait(false);
                    var responseBody = JsonConvert.DeserializeObject<ApplyForSpotResponse>(await response.Content.ReadAsStringAsync());
                    return responseBody;
                }
                catch (System.Exception e)
                {

                    return new ApplyForSpotResponse
                    {
                        Code = "500",
                        Message = e.ToString(),
                        GigId = gig.id.ToString()
                    };

                }
            }
        }
    }
}
