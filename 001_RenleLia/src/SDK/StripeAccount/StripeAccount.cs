/*
 * Sets up Stripe payment records for a comedy club by posting bank or card details to the backend,
 * and reads back the user's Stripe customer account for a club. Each method builds its own
 * HttpClient with the shared base domain and bearer token, appends the signed-in user's id to the
 * path, and deserializes the JSON body whatever the HTTP status. Failures in the two create calls
 * come back as a Response with Code "500" and the exception text; a failed read yields an empty
 * StripeCustomerAccount.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using RenleLia.Models;
using Newtonsoft.Json;

namespace RenleLia.SDK.StripeAccount
{
    public class StripeAccount
    {
        public static async Task<Response> createConnectAccount(int comedyClubId, string sortcode, string accountnumber)
        {
            using (HttpClient client = new HttpClient())
            {
                try
                {

                    // Relative paths passed to PostAsync resolve against this BaseAddress, so the
                    // base domain needs a trailing slash or its last path segment is replaced.
                    client.BaseAddress = new Uri(Global.baseDomain);
                    client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", Global.token);
                    // The field names mix snake_case and camelCase (accountNumber); these exact
                    // keys are what the server receives, so renaming one changes the request.
                    var data = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("comedy_club_id", comedyClubId.ToString() ),
                        new KeyValuePair<string, string>("sortcode", sortcode),
                        new KeyValuePair<string, string>("accountNumber", accountnumber),
                    });

                    var response =  await client.PostAsync("payments/stripe/create/" + GlobalUser.Id, data).ConfigureAwait(false);
                    var responseBody = JsonConvert.DeserializeObject<Response>(await response.Content.ReadAsStringAsync());
                    return responseBody;

                }
                catch (System.Exception e)
                {

                    // Exception.ToString gives type, message and stack trace, so all of that ends
                    // up in Message.
                    return new Response
                    {
                        Code = "500",
                        Message = e.ToString(),
                    };

                }
            }
        }
        
        public static async Task<Response> createCustomerAccount(int comedyClubId, string cardNumber, string expMonth, string expYear, string cvc)
        {
            using (HttpClient client = new HttpClient())
            {
                try
                {

                    client.BaseAddress = new Uri(Global.baseDomain);
                    client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", Global.token);
                    // Card number, expiry and CVC are sent as plain strings exactly as passed in;
                    // no formatting or checks happen here.
                    var data = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("comedy_club_id", comedyClubId.ToString() ),
                        new KeyValuePair<string, string>("card_number", cardNumber),
                        new KeyValuePair<string, string>("exp_month", expMonth),
                        new KeyValuePair<string, string>("exp_year", expYear),
                        new KeyValuePair<string, string>("cvc", cvc),
                    });

                    var response =  await client.PostAsync("payments/stripe/customer/create/" + GlobalUser.Id, data).ConfigureAwait(false);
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
        
        public static async Task<StripeCustomerAccount> getCustomerAccount(int comedyClubId)
        {
            using (HttpClient client = new HttpClient())
            {
                try
                {
                    client.BaseAddress = new Uri(Global.baseDomain);
                    client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", Global.token);
                    // The club id comes before the user id in this path; the as string applies to
                    // the whole concatenation, which is already a string.
                    var response =  await client.GetAsync("payments/stripe/customer/read/" + comedyClubId + "/" + GlobalUser.Id as string).ConfigureAwait(false);
                    var responseBody = JsonConvert.DeserializeObject<StripeCustomerAccount>(await response.Content.ReadAsStringAsync());
                    return responseBody;

                }
                catch (System.Exception)
                {
                    // A failure, whether a network error or malformed JSON, yields a default
                    // StripeCustomerAccount instead of null, so callers test its fields rather
                    // than test for null.
                    return new StripeCustomerAccount();

                }
            }
        }
    }
}
