/*
 * Reads and changes the tags attached to users through the backend's tag endpoints. Reads and
 * changes fail in different shapes: the list read returns an empty list on a non-success status
 * and null on an exception, while the assign and remove calls deserialize whatever body comes back
 * and turn exceptions into a Response with Code "500". Assign and remove act on the signed-in
 * user, whose id ends the path.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using RenleLia.Models;
using Newtonsoft.Json;

namespace RenleLia.SDK.Tags
{
    public class Tags
    {
        public static async Task<List<UserTag>> getTagsForComedian(int userId)
        {
            using (var httpClient = new HttpClient())
            {
                try
                {
                    // The URL is built by plain string concatenation rather than BaseAddress
                    // resolution, so userId 7 gives the base domain followed by
                    // tag/get-tags-for-user/7.
                    var url = new Uri(Global.baseDomain + "tag/get-tags-for-user/" + userId);
                
                    // This client carries the bearer token and sends the request.
                    var httpClient2 = new HttpClient()
                    {
                        DefaultRequestHeaders =
                        {
                            Authorization = new AuthenticationHeaderValue("Bearer",Global.token)
                        }
                    };
                
                    var response = await httpClient2.GetAsync(url).ConfigureAwait(false);
                    // A non-success status gives an empty list, distinct from the null returned
                    // when an exception is caught.
                    if (response.IsSuccessStatusCode)
                    {
                        var body = JsonConvert.DeserializeObject<List<UserTag>>(await response.Content.ReadAsStringAsync());
                        return body;
                    }
                    else
                    {
                        return new List<UserTag>();
                    }
                }
                catch (System.Exception)
                {
                    return null;
                }
            }
        }

        public static async Task<Response> assingToUser(int tagId)
        {
            using (HttpClient client = new HttpClient())
            {
                try
                {
                
                    client.BaseAddress = new Uri(Global.baseDomain);
                    client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", Global.token);
                    // The tag id travels in the form body under the key tagId, while the user id
                    // goes in the path.
                    var data = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("tagId", tagId.ToString()),
                    });

                    var response = await client.PostAsync("tag/assign-to-user/" + GlobalUser.Id, data).ConfigureAwait(false);
                    var responseBody = JsonConvert.DeserializeObject<Response>(await response.Content.ReadAsStringAsync());
                    return responseBody;

                }
                catch (System.Exception e)
                {
                
                    return new Response
                    {
                        Code = "500",
                        Message = e.ToString(),
                    };

                }
            }
        }
        
        public static async Task<Response> removeFromUser(int tagId)
        {
            using (HttpClient client = new HttpClient())
            {
                try
                {
                    client.BaseAddress = new Uri(Global.baseDomain);
                    client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", Global.token);
                    
                    // DELETE carries no body here, so both the tag id and the user id are path
                    // segments, tag first.
                    var response = await client.DeleteAsync("tag/remove-from-user/" + tagId + "/" + GlobalUser.Id).ConfigureAwait(false);
                    var responseBody = JsonConvert.DeserializeObject<Response>(await response.Content.ReadAsStringAsync());
                    return responseBody; 
                }
                catch (System.Exception e)
                {
                
                    return new Response
                    {
                        Code = "500",
                        Message = e.ToString(),
                    };

                }
            }
        }
        
    }
}
