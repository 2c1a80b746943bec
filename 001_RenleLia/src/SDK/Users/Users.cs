/*
 * Asks the backend to delete the signed-in user's account and reports the outcome as a Response. A
 * 409 Conflict reply becomes a Response with Code "409" and a message saying the request was
 * already made; other failures and exceptions yield an empty Response, and a success returns the
 * server's own body.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using RenleLia.Models;
using Newtonsoft.Json;

namespace RenleLia.SDK.Users
{
    public class Users
    {
        public static async Task<Response> deleteUserRequest()
        {
            using (HttpClient client = new HttpClient())
            {
                try
                {
                    client.BaseAddress = new Uri(Global.baseDomain);
                    client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", Global.token);
                    var response =  await client.DeleteAsync("user/delete-user-request/" + GlobalUser.Id);
                    if(response.IsSuccessStatusCode)
                    {
                        var responseBody = JsonConvert.DeserializeObject<Response>(await response.Content.ReadAsStringAsync());
                        return responseBody;
                    } else
                    {
                        // Conflict is the only status given its own message, so the caller can
                        // tell an earlier pending request from other errors.
                        if(response.StatusCode == System.Net.HttpStatusCode.Conflict)
                        {
                            Response rsponse = new Response();
                            rsponse.Code = "409";
                            rsponse.Message = "You have already requested for your account to be deleted";
                            return rsponse;
                        } else {
                            return new Response();
                        }
                    }
                }
                catch (Exception)
                {
                    return new Response();
                }
            }
        }
    }
}
