/*
 * Wraps the server's comedian endpoints as static async calls. It can follow or unfollow a
 * comedian, check whether the signed-in user follows one, and fetch a comedian's upcoming gigs,
 * media, followers and following. Every call builds its request from Global.baseDomain, sends
 * Global.token as a Bearer header and ends the path with GlobalUser.Id, so those values must be
 * set before any method runs. The three bool methods report only whether the response status was
 * 2xx. The four list methods deserialize a JSON array with Newtonsoft.Json, fall back to an empty
 * collection on any failure, and keep no state between calls.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using RenleLia.Models;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace RenleLia.SDK.Comedian
{
    /// <summary>
    /// Has no fields and an empty constructor, and every operation is a static method, so callers
    /// use the class name directly.
    /// </summary>
    public class Comedian
    {
        public Comedian()
        { }

        /// <summary>
        /// Asks the server to make the current user follow a comedian by POSTing comedian_id as a
        /// form-urlencoded body to comedian/follow/{GlobalUser.Id}. For example, with user id 7 and
        /// comedianId 42 the request goes to comedian/follow/7 with body comedian_id=42. Any 2xx
        /// status gives true; any other status or any thrown exception, such as a malformed base
        /// address or a network failure, gives false, so false cannot tell the caller why.
        /// </summary>
        public static async Task<bool> follow(string comedianId)
        {
            using (var client = new HttpClient())
            {
                try
                {
                    // PostAsync gets a relative path that is resolved against this base address;
                    // under standard Uri rules a base without a trailing slash loses its last
                    // segment.
                    client.BaseAddress = new Uri(Global.baseDomain);
                    // The token is read when the call is made, so a token set after login takes
                    // effect on the next call.
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Global.token);

                    var content = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("comedian_id", comedianId)
                    });

                    var result = await client.PostAsync("comedian/follow/" + GlobalUser.Id.ToString(), content);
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
        /// Mirrors follow with the same body field and the same true/false rules, but POSTs to
        /// comedian/unfollow/{GlobalUser.Id}.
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
                        new KeyValuePair<string, string>("comedian_id", comedianId)
                    });

                    var result = await client.PostAsync("comedian/unfollow/" + GlobalUser.Id.ToString(), content);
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
        /// Decides only from the status code: a 2xx response means following, and anything else,
        /// including a 404 or a network failure, means not following. The response body is never
        /// read. The comedian id comes before the user id in the path, so comedian 42 and user 7
        /// give comedian/check-if-following/42/7.
        /// </summary>
        public static async Task<bool> checkIfFollowingComedian(int comedianId)
        {
            using (var client = new HttpClient())
            {
                try
                {
                    client.BaseAddress = new Uri(Global.baseDomain);
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Global.token);

                    var response = await client.GetAsync("comedian/check-if-following/" + comedianId.ToString() + "/" + GlobalUser.Id.ToString());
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
        /// Fetches the comedian's upcoming gigs from
        /// comedian/upcoming-gigs/{comedianID}/{GlobalUser.Id}. The result is never null: a non-2xx
        /// status, an exception or an empty array all give an empty ObservableCollection, so
        /// callers can bind or iterate it without a null check.
        /// </summary>
        public static async Task<ObservableCollection<Gig>> allGigsForUserWhereAccepted(int comedianID)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    try
                    {
                        DateTime currentDate = DateTime.Today;

                        // Builds an absolute Uri by plain string concatenation, so
                        // Global.baseDomain must end with a slash for the path to join correctly.
                        Uri uri = new Uri(Global.baseDomain + "comedian/upcoming-gigs/" + comedianID.ToString() + "/" + GlobalUser.Id.ToString());

                        // The request goes through this instance, which carries the Bearer header.
                        // It needs no BaseAddress because the Uri above is already absolute.
                        HttpClient httpClient = new HttpClient
                        {
                            DefaultRequestHeaders = { Authorization = new AuthenticationHeaderValue("Bearer", Global.token) }
                        };

                        // ConfigureAwait(false) lets the rest of this method continue on any
                        // thread, which works because it touches no UI objects; the caller's own
                        // await still resumes in the caller's context.
                        HttpResponseMessage response = await httpClient.GetAsync(uri).ConfigureAwait(false);

                        if (response.IsSuccessStatusCode)
                        {
                            // A body holding the JSON literal null deserializes to null, so the
                            // Count check below throws and the catch turns that into an empty
                            // collection.
                            ObservableCollection<Gig> responseList = JsonConvert.DeserializeObject<ObservableCollection<Gig>>(await response.Content.ReadAsStringAsync()); ;
                            // A non-empty list is returned as deserialized; an empty one is
                            // swapped for a fresh empty instance, which looks the same to the
                            // caller.
                            if (responseList.Count > 0)
                            {
                                return responseList;
                            }
                            else
                            {
                                return new ObservableCollection<Gig>();
                            }
                        }
                        else
                        {
                            var kl = response.StatusCode;
                            return new ObservableCollection<Gig>();
                        }
                    }
                    catch (Exception ex)
                    {
                        return new ObservableCollection<Gig>();
                    }
                }
            }
            catch (Exception ex)
            {
                // The outer catch covers exceptions that escape the inner try, such as one thrown
                // while constructing the HttpClient.
                return new ObservableCollection<Gig>();
            }
        }

        /// <summary>
        /// Follows the same pattern as allGigsForUserWhereAccepted, against
        /// comedian/media/{comedianID}/{GlobalUser.Id} and deserialized as ComedianMedia. Every
        /// failure path ends in an empty collection.
        /// </summary>
        public static async Task<ObservableCollection<ComedianMedia>> getMediaForComedian(int comedianID)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    try
                    {
                        DateTime currentDate = DateTime.Today;

                        Uri uri = new Uri(Global.baseDomain + "comedian/media/" + comedianID.ToString() + "/" + GlobalUser.Id.ToString());

                        HttpClient httpClient = new HttpClient
                        {
                            DefaultRequestHeaders = { Authorization = new AuthenticationHeaderValue("Bearer", Global.token) }
                        };

                        HttpResponseMessage response = await httpClient.GetAsync(uri).ConfigureAwait(false);

                        if (response.IsSuccessStatusCode)
                        {
                            ObservableCollection<ComedianMedia> responseList = JsonConvert.DeserializeObject<ObservableCollection<ComedianMedia>>(await response.Content.ReadAsStringAsync()); ;
                            if (responseList.Count > 0)
                            {
                                return responseList;
                            }
                            else
                            {
                                return new ObservableCollection<ComedianMedia>();
                            }
                        }
                        else
                        {
                            var kl = response.StatusCode;
                            return new ObservableCollection<ComedianMedia>();
                        }
                    }
                    catch (Exception ex)
                    {
                        return new ObservableCollection<ComedianMedia>();
                    }
                }
            }
            catch (Exception ex)
            {
                return new ObservableCollection<ComedianMedia>();
            }
        }

        /// <summary>
        /// Lists the users who follow the comedian via
        /// comedian/followers/{comedianID}/{GlobalUser.Id}, with the same empty-collection fallback
        /// as the other list calls.
        /// </summary>
        public static async Task<ObservableCollection<User>> getFollowers(int comedianID)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    try
                    {
                        DateTime currentDate = DateTime.Today;

                        Uri uri = new Uri(Global.baseDomain + "comedian/followers/" + comedianID.ToString() + "/" + GlobalUser.Id.ToString());

                        HttpClient httpClient = new HttpClient
                        {
                            DefaultRequestHeaders = { Authorization = new AuthenticationHeaderValue("Bearer", Global.token) }
                        };

                        HttpResponseMessage response = await httpClient.GetAsync(uri).ConfigureAwait(false);

                        if (response.IsSuccessStatusCode)
                        {
                            ObservableCollection<User> responseList = JsonConvert.DeserializeObject<ObservableCollection<User>>(await response.Content.ReadAsStringAsync()); ;
                            if (responseList.Count > 0)
                            {
                                return responseList;
                            }
                            else
                            {
                                return new ObservableCollection<User>();
                            }
                        }
                        else
                        {
                            var kl = response.StatusCode;
                            return new ObservableCollection<User>();
                        }
                    }
                    catch (Exception ex)
                    {
                        return new ObservableCollection<User>();
                    }
                }
            }
            catch (Exception ex)
            {
                return new ObservableCollection<User>();
            }
        }

        /// <summary>
        /// Lists the users the comedian follows via
        /// comedian/following/{comedianID}/{GlobalUser.Id}. It is identical to getFollowers apart
        /// from the path segment.
        /// </summary>
        public static async Task<ObservableCollection<User>> getFollowing(int comedianID)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    try
                    {
                        DateTime currentDate = DateTime.Today;

                        Uri uri = new Uri(Global.baseDomain + "comedian/following/" + comedianID.ToString() + "/" + GlobalUser.Id.ToString());

                        HttpClient httpClient = new HttpClient
                        {
                            DefaultRequestHeaders = { Authorization = new AuthenticationHeaderValue("Bearer", Global.token) }
                        };

                        HttpResponseMessage response = await httpClient.GetAsync(uri).ConfigureAwait(false);

                        if (response.IsSuccessStatusCode)
                        {
                            ObservableCollection<User> responseList = JsonConvert.DeserializeObject<ObservableCollection<User>>(await response.Content.ReadAsStringAsync()); ;
                            if (responseList.Count > 0)
                            {
                                return responseList;
                            }
                            else
                            {
                                return new ObservableCollection<User>();
                            }
                        }
                        else
                        {
                            var kl = response.StatusCode;
                            return new ObservableCollection<User>();
                        }
                    }
                    catch (Exception ex)
                    {
                        return new ObservableCollection<User>();
                    }
                }
            }
            catch (Exception ex)
            {
                return new ObservableCollection<User>();
            }
        }

    }
}
