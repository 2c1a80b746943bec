/*
 * Fetches the ticket types and the issued tickets for a gig, and updates one issued ticket's
 * scanned state, all through the backend's ticket endpoints with the signed-in user's id as the
 * last path segment. The two reads return an empty ObservableCollection on a non-success status or
 * an exception, so a caller bound to the result gets a collection rather than an exception. The
 * update hands back the server's Response only when its message confirms the change, and an empty
 * Response otherwise.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Threading.Tasks;
using RenleLia.Models;
using Newtonsoft.Json;

namespace RenleLia.SDK.Ticket
{
    public class Tickets
    {
        public static async Task<ObservableCollection<Models.Ticket>> allTicketsForGig(int gigId)
        {
            using (HttpClient client = new HttpClient())
            {
                try
                {
                    client.BaseAddress = new Uri(Global.baseDomain);
                    client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", Global.token);
                    // Without ConfigureAwait(false), the code after this await resumes on the
                    // caller's synchronization context when one exists.
                    var response =  await client.GetAsync("ticket/all-tickets-for-gig/" + gigId + "/" + GlobalUser.Id);
                    if(response.IsSuccessStatusCode)
                    {
                        var responseBody = JsonConvert.DeserializeObject<ObservableCollection<Models.Ticket>>(await response.Content.ReadAsStringAsync());
                        return responseBody;
                    } else
                    {
                        return new ObservableCollection<Models.Ticket>();
                    }
                }
                catch (Exception)
                {
                    return new ObservableCollection<Models.Ticket>();
                }
            }
        }
        
        /// <summary>
        /// Same request-and-fallback shape as allTicketsForGig, aimed at the issued-tickets
        /// endpoint and deserialized as TicketIssued, so the two lists can be loaded side by side.
        /// </summary>
        public static async Task<ObservableCollection<Models.TicketIssued>> allTicketsIssuedForGig(int gigId)
        {
            using (HttpClient client = new HttpClient())
            {
                try
                {
                    client.BaseAddress = new Uri(Global.baseDomain);
                    client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", Global.token);
                    var response =  await client.GetAsync("ticket/all-tickets-issued-for-gig/" + gigId + "/" + GlobalUser.Id);
                    if(response.IsSuccessStatusCode)
                    {
                        var responseBody = JsonConvert.DeserializeObject<ObservableCollection<Models.TicketIssued>>(await response.Content.ReadAsStringAsync());
                        return responseBody;
                    } else
                    {
                        return new ObservableCollection<Models.TicketIssued>();
                    }
                }
                catch (Exception)
                {
                    return new ObservableCollection<Models.TicketIssued>();
                }
            }
        }
        
        public static async Task<Response> updateTicketIssued(int gigId, TicketIssued ticketIssued)
        {
            using (HttpClient client = new HttpClient())
            {
                try
                {
                    client.BaseAddress = new Uri(Global.baseDomain);
                    client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", Global.token);
                    // Only the issued ticket's id and its scanned flag are sent; isScanned is
                    // turned into text by ToString, so the server receives its string form.
                    var data = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("ticketIssuedId", ticketIssued.id.ToString()),
                        new KeyValuePair<string, string>("isScanned", ticketIssued.isScanned.ToString()),
                    });


                    // PUT is used, with the gig id before the user id in the path.
                    var response = await client.PutAsync("ticket/update/ticket-issued/" + gigId + "/" + GlobalUser.Id, data).ConfigureAwait(false);
                    if(response.IsSuccessStatusCode)
                    {
                        var responseBody = JsonConvert.DeserializeObject<Response>(await response.Content.ReadAsStringAsync());
                        // Success is judged by an exact, case-sensitive match on this message
                        // text; a 2xx reply with any other message, or a null body that throws
                        // here and is caught by the outer catch, both end as an empty Response.
                        if(responseBody.Message == "Ticket Issued Updated")
                        {
                            try
                            {
                                return responseBody;
                            }
                            catch(System.Exception)
                            {
                                
                                return new Response();
                            }
                        } else
                        {
                            return new Response();
                        }
                        
                    } else
                    {
                        return new Response();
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
