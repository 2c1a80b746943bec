/*
 * Reads, creates and updates the applicant requirements a comedy club sets, through three static
 * async calls under comedyclub/applicant-requirements/. Each call sends Global.token as a Bearer
 * header and ends its path with GlobalUser.Id. A successful response is deserialized with
 * Newtonsoft.Json into a ComedyClubApplicantRequirement. Any non-2xx status or exception gives
 * null, so callers must check for null before using the result.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Essentials;
using RenleLia.Models;

namespace RenleLia.SDK.ComedyClubApplicantRequirements
{
    /// <summary>
    /// Has no fields and an empty constructor; all the work is in static methods.
    /// </summary>
    public class ComedyClubApplicantRequirements
    {

        public ComedyClubApplicantRequirements()
        { }

        /// <summary>
        /// GETs comedyclub/applicant-requirements/read/{comedyClubId}/{GlobalUser.Id}, so club 3
        /// and user 7 give the path read/3/7. The Uri is built by concatenation, so
        /// Global.baseDomain needs a trailing slash.
        /// </summary>
        public static async Task<ComedyClubApplicantRequirement> getComedyClubApplicantRequirements(int comedyClubId)
        {
            using (HttpClient client = new HttpClient())
            {
                try
                {
                    DateTime currentDate = DateTime.Today;

                    Uri uri = new Uri(Global.baseDomain + "comedyclub/applicant-requirements/read/" + comedyClubId.ToString() + "/" + GlobalUser.Id.ToString());

                    HttpClient httpClient = new HttpClient
                    {
                        DefaultRequestHeaders = { Authorization = new AuthenticationHeaderValue("Bearer", Global.token) }
                    };

                    HttpResponseMessage response = await httpClient.GetAsync(uri).ConfigureAwait(false);

                    if (response.IsSuccessStatusCode)
                    {
                        // A JSON null body deserializes to null and is returned as it is, the same
                        // value the failure paths return.
                        return JsonConvert.DeserializeObject<ComedyClubApplicantRequirement>(await response.Content.ReadAsStringAsync()); ;
                    }
                    else
                    {
                        var kl = response.StatusCode;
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
        /// POSTs the requirement as multipart/form-data to
        /// comedyclub/applicant-requirements/create/{GlobalUser.Id} and returns the server's copy,
        /// deserialized from the response. The club id travels in the body, not in the path.
        /// </summary>
        public static async Task<ComedyClubApplicantRequirement> createComedyClubApplicantRequirements(ComedyClubApplicantRequirement comedyClubApplicantRequirement)
        {
            using (var client = new HttpClient())
            {
                try
                {
                    client.BaseAddress = new Uri(Global.baseDomain);
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Global.token);
                    var multipartContent = new MultipartFormDataContent();
                    // Each field becomes text through ToString(). If any of these properties is
                    // null, the call throws before anything is sent and the outer catch returns
                    // null.
                    multipartContent.Add(new StringContent(comedyClubApplicantRequirement.ComedyClubId.ToString()), "comedy_club_id");
                    multipartContent.Add(new StringContent(comedyClubApplicantRequirement.ProfilePicture.ToString()), "profile_picture");
                    multipartContent.Add(new StringContent(comedyClubApplicantRequirement.PerformanceLink.ToString()), "performance_link");
                    multipartContent.Add(new StringContent(comedyClubApplicantRequirement.NumberOfGigs.ToString()), "number_of_gigs");
                    multipartContent.Add(new StringContent(comedyClubApplicantRequirement.Bio.ToString()), "bio");

                    var response = await client.PostAsync("comedyclub/applicant-requirements/create/" + GlobalUser.Id.ToString(), multipartContent).ConfigureAwait(false);

                    if (response.IsSuccessStatusCode)
                    {
                        // Deserialization runs here, outside the inner try, so a malformed body is
                        // caught by the outer catch and still gives null.
                        ComedyClubApplicantRequirement comedyClubApplicantRequirementResponse = JsonConvert.DeserializeObject<ComedyClubApplicantRequirement>(await response.Content.ReadAsStringAsync());
                        try
                        {
                            return comedyClubApplicantRequirementResponse;
                        }
                        catch (Exception ex)
                        {
                            return null;

                        }
                    }
                    else
                    {
                        var kl = response.StatusCode;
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
        /// Sends the same five fields as create, but form-urlencoded and by PUT to
        /// comedyclub/applicant-requirements/update/{GlobalUser.Id}. The club being updated is
        /// named only by comedy_club_id in the body. The result is the deserialized response object
        /// on a 2xx status and null otherwise, as in create.
        /// </summary>
        public static async Task<ComedyClubApplicantRequirement> updateComedyClubApplicantRequirements(ComedyClubApplicantRequirement comedyClubApplicantRequirement)
        {
            using (var client = new HttpClient())
            {
                try
                {
                    client.BaseAddress = new Uri(Global.baseDomain);
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Global.token);

                    var content = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("comedy_club_id", comedyClubApplicantRequirement.ComedyClubId.ToString()),
                        new KeyValuePair<string, string>("profile_picture", comedyClubApplicantRequirement.ProfilePicture.ToString()),
                        new KeyValuePair<string, string>("performance_link", comedyClubApplicantRequirement.PerformanceLink.ToString()),
                        new KeyValuePair<string, string>("number_of_gigs", comedyClubApplicantRequirement.NumberOfGigs.ToString()),
                        new KeyValuePair<string, string>("bio", comedyClubApplicantRequirement.Bio.ToString())
                    });

                    var response = await client.PutAsync("comedyclub/applicant-requirements/update/" + GlobalUser.Id.ToString(), content).ConfigureAwait(false);

                    if (response.IsSuccessStatusCode)
                    {
                        ComedyClubApplicantRequirement comedyClubApplicantRequirementResponse = JsonConvert.DeserializeObject<ComedyClubApplicantRequirement>(await response.Content.ReadAsStringAsync());
                        try
                        {
                            return comedyClubApplicantRequirementResponse;
                        }
                        catch (Exception ex)
                        {
                            return null;

                        }
                    }
                    else
                    {
                        var kl = response.StatusCode;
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
