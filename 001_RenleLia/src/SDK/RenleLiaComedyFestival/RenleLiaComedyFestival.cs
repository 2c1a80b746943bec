/*
 * Sends a comedy-festival show registration and a card payment to the server. handleSignup posts
 * show and venue details as a multipart form, and handlePayment posts a gig id and card fields the
 * same way. Both attach Global.token as a bearer token and end the path with GlobalUser.Id. Each
 * returns the server's parsed reply on a 2xx status and null otherwise. Null therefore covers
 * failing statuses, network errors and bad input alike, and the caller cannot tell these apart.
 */
using RenleLia.Models;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Net;

namespace RenleLia.SDK.RenleLiaComedyFestival
{
    public class RenleLiaComedyFestival
    {
        public RenleLiaComedyFestival()
        {
        }

        /// <summary>
        /// POSTs fourteen form fields to comedy-festival-register-show/{user id}. Every property
        /// has ToString called on it, so any null property throws NullReferenceException, which the
        /// outer catch turns into a null result before anything is sent.
        /// </summary>
        public static async Task<RenleLiaComedyFestivalRegisterResponse> handleSignup(Models.RenleLiaComedyFestival renleLiaComedyFestival)
        {
            using (var client = new HttpClient())
            {
                try
                {
                    client.BaseAddress = new Uri(Global.baseDomain);
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Global.token);
                    // The part names (including "festival_date_delector") must match the server's
                    // field names exactly; the model's property names do not carry over.
                    var form = new MultipartFormDataContent();
                    form.Add(new StringContent(renleLiaComedyFestival.ShowName.ToString()), "show_name");
                    form.Add(new StringContent(renleLiaComedyFestival.ShowType.ToString()), "show_type");
                    form.Add(new StringContent(renleLiaComedyFestival.ActsAppearing.ToString()), "acts_appearing");
                    form.Add(new StringContent(renleLiaComedyFestival.Dates.ToString()), "festival_date_delector");
                    form.Add(new StringContent(renleLiaComedyFestival.Description.ToString()), "description");
                    form.Add(new StringContent(renleLiaComedyFestival.TicketPrices.ToString()), "ticket_prices");
                    form.Add(new StringContent(renleLiaComedyFestival.VenueCapacity.ToString()), "venue_capacity");
                    form.Add(new StringContent(renleLiaComedyFestival.VenueName.ToString()), "venue_name");
                    form.Add(new StringContent(renleLiaComedyFestival.VenueSl1.ToString()), "venue_sl1");
                    form.Add(new StringContent(renleLiaComedyFestival.VenueSl2.ToString()), "venue_sl2");
                    form.Add(new StringContent(renleLiaComedyFestival.VenueTown.ToString()), "venue_town");
                    form.Add(new StringContent(renleLiaComedyFestival.VenueCity.ToString()), "venue_city");
                    form.Add(new StringContent(renleLiaComedyFestival.VenuePostcode.ToString()), "venue_postcode");
                    form.Add(new StringContent(renleLiaComedyFestival.VenueCountry.ToString()), "venue_country");

                    // The relative path resolves against BaseAddress, which therefore needs a
                    // trailing "/".
                    HttpResponseMessage result = await client.PostAsync("comedy-festival-register-show/" + GlobalUser.Id, form).ConfigureAwait(false);
                    if (result.IsSuccessStatusCode == true)
                    {
                        // The reply is returned without inspection, so its own status fields are
                        // the caller's to check.
                        var res = JsonConvert.DeserializeObject<RenleLiaComedyFestivalRegisterResponse>(await result.Content.ReadAsStringAsync());
                        try
                        {
                            return res;
                        }
                        catch (Exception ex)
                        {
                            return null;
                        }
                    }
                    else
                    {
                        var statusCode = result.StatusCode;
                        // The status code is not passed on; a rejected registration and an
                        // exception both reach the caller as null.
                        return null;
                    }
                }
                catch (Exception ex)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// POSTs the gig id and card number, expiry month and year, and CVC as a multipart form to
        /// comedy-festival-payment/{user id}. It returns the parsed Response on a 2xx status
        /// without checking its Code. On a failing status, a null field or any exception it returns
        /// null, so a declined payment and a network failure look the same to the caller.
        /// </summary>
        public static async Task<Response> handlePayment(RenleLiaComedyFestivalPayment renleLiaComedyFestivalPayment)
        {
            using (var client = new HttpClient())
            {
                try
                {
                    client.BaseAddress = new Uri(Global.baseDomain);
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Global.token);
                    var form = new MultipartFormDataContent();
                    // This part is named "gigId" in camelCase while the others use snake_case; the
                    // server's names must be matched exactly.
                    form.Add(new StringContent(renleLiaComedyFestivalPayment.GigId.ToString()), "gigId");
                    form.Add(new StringContent(renleLiaComedyFestivalPayment.CardNumber.ToString()), "card_number");
                    form.Add(new StringContent(renleLiaComedyFestivalPayment.ExpMonth.ToString()), "exp_month");
                    form.Add(new StringContent(renleLiaComedyFestivalPayment.ExpYear.ToString()), "exp_year");
                    form.Add(new StringContent(renleLiaComedyFestivalPayment.Cvc.ToString()), "cvc");


                    // ConfigureAwait(false) lets the remainder run off the caller's context, so
                    // callers that update UI must marshal back themselves.
                    HttpResponseMessage result = await client.PostAsync("comedy-festival-payment/" + GlobalUser.Id, form).ConfigureAwait(false);
                    if (result.IsSuccessStatusCode == true)
                    {
                        var res = JsonConvert.DeserializeObject<Response>(await result.Content.ReadAsStringAsync());
                        try
                        {
                            return res;
                        }
                        catch (Exception ex)
                        {
                            return null;
                        }
                    }
                    else
                    {
                        var statusCode = result.StatusCode;
                        return null;
                    }
                }
                catch (Exception ex)
                {
                    return null;
                }
            }
        }
        
    }
}
