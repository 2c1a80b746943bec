/*
 * Wraps the server's comedy club endpoints as static async calls. It can find clubs near a
 * position or list all of them, follow or unfollow a club, check the follow state, and manage a
 * club's admins and its comedian bans. Each request sends Global.token as a Bearer header, and
 * most end the path with GlobalUser.Id; the two club-listing calls do not. List calls return null
 * on a non-2xx status or an exception, while action calls return true only for a 2xx status.
 * Nothing is cached or shared between calls.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
using RenleLia.Models;

namespace RenleLia.SDK.ComedyClubs
{
    public class ComedyClubs
    {
        public ComedyClubs()
        { }

        /// <summary>
        /// GETs comedyclub/near/{lat}/{lng} without the user id and deserializes the array. A
        /// non-2xx status or any exception gives null, so callers must check for null; an empty
        /// JSON array gives an empty collection. For example, lat 51.5 and lng -0.12 give
        /// comedyclub/near/51.5/-0.12.
        /// </summary>
        public static async Task<ObservableCollection<ComedyClub>> getNearestComedyClubs(double lat, double lng)
        {
            using (HttpClient client = new HttpClient())
            {
                try
                {
                    DateTime currentDate = DateTime.Today;

                    // lat and lng go into the path through ToString() with the invariant culture,
                    // so the decimal separator is always a point whatever the device culture.
                    Uri uri = new Uri(Global.baseDomain + "comedyclub/near/" + lat.ToString(CultureInfo.InvariantCulture) + "/" + lng.ToString(CultureInfo.InvariantCulture));

                    HttpClient httpClient = new HttpClient
                    {
                        DefaultRequestHeaders = { Authorization = new AuthenticationHeaderValue("Bearer", Global.token) }
                    };

                    HttpResponseMessage response = await httpClient.GetAsync(uri).ConfigureAwait(false);

                    if (response.IsSuccessStatusCode)
                    {
                        return JsonConvert.DeserializeObject<ObservableCollection<ComedyClub>>(await response.Content.ReadAsStringAsync()); ;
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
        /// GETs comedyclub/all/ and returns the clubs in the order the response lists them, since
        /// nothing here reorders them. The path carries no user id, and any failure gives null.
        /// </summary>
        public static async Task<ObservableCollection<ComedyClub>> getAllComedyClubsInRandomOrder()
        {
            using (HttpClient client = new HttpClient())
            {
                try
                {
                    DateTime currentDate = DateTime.Today;

                    Uri uri = new Uri(Global.baseDomain + "comedyclub/all/");

                    // The header is set on the using client, and that same client sends the
                    // request, so it is disposed when the block ends.
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Global.token);

                    HttpResponseMessage response = await client.GetAsync(uri).ConfigureAwait(false);

                    if (response.IsSuccessStatusCode)
                    {
                        return JsonConvert.DeserializeObject<ObservableCollection<ComedyClub>>(await response.Content.ReadAsStringAsync()); ;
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
        /// POSTs to comedyclub/follow/{GlobalUser.Id}, sending the value passed as comedianId under
        /// the body key comedy_club_id. A 2xx status gives true; any other status or an exception
        /// gives false.
        /// </summary>
        public static async Task<bool> follow(string comedianId)
        {
            using (var client = new HttpClient())
            {
                try
                {
                    // FormUrlEncodedContent URL-encodes the body, so characters in the id are
                    // escaped there, unlike path segments that are built by concatenation.
                    client.BaseAddress = new Uri(Global.baseDomain);
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Global.token);

                    var content = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("comedy_club_id", comedianId)
                    });

                    var result = await client.PostAsync("comedyclub/follow/" + GlobalUser.Id.ToString(), content);
                    if (result.IsSuccessStatusCode)
                    {
                        return true;

                    }
                    else
                    {
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Mirrors follow against comedyclub/unfollow/{GlobalUser.Id}, with the same body key and
        /// the same true/false rules.
        /// </summary>
        public static async Task<bool> unfollow(string comedianId)
        {
            using (var client = new HttpClient())
            {
                try
                {
                    client.BaseAddress = new Uri(Global.baseDomain);
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Global.token);

                    var content = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("comedy_club_id", comedianId)
                    });

                    var result = await client.PostAsync("comedyclub/unfollow/" + GlobalUser.Id.ToString(), content);
                    if (result.IsSuccessStatusCode)
                    {
                        return true;

                    }
                    else
                    {
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Decides only from the status code and never reads the body. Club 5 and user 7 give
        /// comedyclub/check-if-following/5/7, where a 2xx answer means following; any other status
        /// or a network failure reads as not following.
        /// </summary>
        public static async Task<bool> checkIfFollowingComedyClub(int comedyClubId)
        {
            using (var client = new HttpClient())
            {
                try
                {
                    client.BaseAddress = new Uri(Global.baseDomain);
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Global.token);

                    var response = await client.GetAsync("comedyclub/check-if-following/" + comedyClubId.ToString() + "/" + GlobalUser.Id.ToString());
                    if (response.IsSuccessStatusCode)
                    {
                        return true;
                    }
                    else
                    {
                        return false;

                    }
                }
                catch (Exception ex)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// GETs a club's admins from comedyclub/admin/read/{comedyClubId}/{GlobalUser.Id}. Null
        /// means an error, not an empty admin list, because an empty JSON array gives an empty
        /// collection.
        /// </summary>
        public static async Task<ObservableCollection<ComedyClubAdmin>> getAllComedyClubsAdmins(int comedyClubId)
        {
            using (HttpClient client = new HttpClient())
            {
                try
                {
                    DateTime currentDate = DateTime.Today;

                    Uri uri = new Uri(Global.baseDomain + "comedyclub/admin/read/" + comedyClubId.ToString() + "/" + GlobalUser.Id.ToString());

                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Global.token);

                    HttpResponseMessage response = await client.GetAsync(uri).ConfigureAwait(false);

                    if (response.IsSuccessStatusCode)
                    {
                        return JsonConvert.DeserializeObject<ObservableCollection<ComedyClubAdmin>>(await response.Content.ReadAsStringAsync()); ;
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
        /// POSTs comedian_id and comedy_club_id, form-urlencoded, to
        /// comedyclub/admin/create/{GlobalUser.Id}, and returns true only for a 2xx status.
        /// </summary>
        public static async Task<bool> addComedianAsComedyClubAdmin(string comedianId, string comedyClubId)
        {
            using (var client = new HttpClient())
            {
                try
                {
                    client.BaseAddress = new Uri(Global.baseDomain);
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Global.token);

                    var content = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("comedian_id", comedianId),
                        new KeyValuePair<string, string>("comedy_club_id", comedyClubId)
                    });

                    var result = await client.PostAsync("comedyclub/admin/create/" + GlobalUser.Id.ToString(), content);
                    if (result.IsSuccessStatusCode)
                    {
                        return true;

                    }
                    else
                    {
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Sends a DELETE with both ids in the path exactly as given, so comedian 4, club 5 and
        /// user 7 give comedyclub/admin/delete/4/5/7. The strings are joined unescaped, so a value
        /// containing a slash would add extra path segments.
        /// </summary>
        public static async Task<bool> removeComedyClubAdmin(string comedianId, string comedyClubId)
        {
            using (var client = new HttpClient())
            {
                try
                {
                    client.BaseAddress = new Uri(Global.baseDomain);
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Global.token);

                    var result = await client.DeleteAsync("comedyclub/admin/delete/" + comedianId + "/" + comedyClubId + "/" + GlobalUser.Id.ToString());
                    if (result.IsSuccessStatusCode)
                    {
                        return true;

                    }
                    else
                    {
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// GETs a club's bans from comedyclub/comedian-bans/read/{comedyClubId}/{GlobalUser.Id}.
        /// Any failure gives null, and an empty array from the server gives an empty collection.
        /// </summary>
        public static async Task<ObservableCollection<ComedianBan>> getAllComedianBans(int comedyClubId)
        {
            using (HttpClient client = new HttpClient())
            {
                try
                {
                    DateTime currentDate = DateTime.Today;

                    Uri uri = new Uri(Global.baseDomain + "comedyclub/comedian-bans/read/" + comedyClubId.ToString() + "/" + GlobalUser.Id.ToString());

                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Global.token);

                    HttpResponseMessage response = await client.GetAsync(uri).ConfigureAwait(false);

                    if (response.IsSuccessStatusCode)
                    {
                        return JsonConvert.DeserializeObject<ObservableCollection<ComedianBan>>(await response.Content.ReadAsStringAsync()); ;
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
        /// POSTs a ban as form-urlencoded fields to
        /// comedyclub/comedian-bans/create/{GlobalUser.Id}. blockedFrom and blockedTo are sent
        /// exactly as the caller formats them, since nothing here parses or checks them, and the
        /// call returns true only for a 2xx status.
        /// </summary>
        public static async Task<bool> addComedianBan(string comedianId, string comedyClubId, string blockedFrom, string blockedTo, bool permanentBlock, string reasonForBlock)
        {
            using (var client = new HttpClient())
            {
                try
                {
                    // For a permanent ban, the caller's blockedTo is discarded and replaced by a
                    // fixed date literal, so the server always receives an end date alongside the
                    // permanent flag.
                    if (permanentBlock == true)
                    {
                        blockedTo = "3023-01-01";
                    }
                    client.BaseAddress = new Uri(Global.baseDomain);
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Global.token);

                    // permanent_block is sent through bool.ToString(), which yields the text True
                    // or False with a capital first letter.
                    var content = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("comedian_id", comedianId),
                        new KeyValuePair<string, string>("comedy_club_id", comedyClubId),
                        new KeyValuePair<string, string>("blocked_from", blockedFrom),
                        new KeyValuePair<string, string>("blocked_to", blockedTo),
                        new KeyValuePair<string, string>("permanent_block", permanentBlock.ToString()),
                        new KeyValuePair<string, string>("reason_for_block", reasonForBlock),
                    });

                    var result = await client.PostAsync("comedyclub/comedian-bans/create/" + GlobalUser.Id.ToString(), content);
                    if (result.IsSuccessStatusCode)
                    {
                        return true;

                    }
                    else
                    {
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    return false;
                }
            }
        }

        public static async Task<bool> removeComedianBan(string comedianId, string comedyClubId, string banId)
        {
            using (var client = new HttpClient())
            {
                try
                {
                    client.BaseAddress = new Uri(Global.baseDomain);
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Global.token);

                    var content = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("comedian_id", comedianId),
                        new KeyValuePair<string, string>("comedy_club_id", comedyClubId),
                        new KeyValuePair<string, string>("ban_id", banId),
                    });

                    // DeleteAsync carries the comedian, club and ban ids only in the path, in that
                    // order, followed by GlobalUser.Id. For example, ids 4, 5 and 9 with user 7
                    // give comedyclub/comedian-bans/delete/4/5/9/7.
                    var result = await client.DeleteAsync("comedyclub/comedian-bans/delete/" + comedianId + "/" + comedyClubId + "/" + banId + "/" + GlobalUser.Id.ToString());
                    if (result.IsSuccessStatusCode)
                    {
                        return true;

                    }
                    else
                    {
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    return false;
                }
            }
        }
    }
}
