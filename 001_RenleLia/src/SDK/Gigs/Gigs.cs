/*
 * Client calls for the server's gig endpoints: listing upcoming gigs with date, location and
 * paging filters; listing gigs linked to the current user; cancelling a gig; and attaching a
 * bringer name to a gig. Each request carries Global.token as a bearer token and ends its path
 * with GlobalUser.Id. The list methods turn every failure into an empty collection. The two PUT
 * methods instead return a response object whose Code string ("400" or "500") and Message describe
 * what went wrong, so callers can show an error without catching exceptions.
 */
using RenleLia.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Net;
using Xamarin.Forms;
namespace RenleLia.SDK.Gigs
{
    public class Gigs
    {
        public Gigs()
        {
        }

        /// <summary>
        /// GETs gig/upcoming/{day-month-year}/{user id} with country, county and page as query
        /// values. With no arguments it asks for today, any location and page 1. For example,
        /// country "United Kingdom", county null and page 2 give the query
        /// "?country=United%20Kingdom&amp;county=&amp;page=2". Any failure, including an
        /// unparseable fromDate, returns an empty collection.
        /// </summary>
        public static async Task<ObservableCollection<Gig>> upcomingGigs(string fromDate = null,string country = null, string county = null, int page = 1)
        {
            using (var client = new HttpClient())
            {
                try
                {
                    DateTime date = DateTime.Today;
                    // DateTime.Parse follows the current culture and throws FormatException on
                    // text it cannot read; the outer catch turns that into an empty result.
                    if (fromDate != null)
                    {
                        date = DateTime.Parse(fromDate);
                    }
                    // Both null and the "Any" choice mean no filter. The parameter is still sent,
                    // with an empty value.
                    if (country == null || country == "Any")
                    {
                        country = "";
                    }
                    if (county == null || county == "Any")
                    {
                        county = "";
                    }
                    // date.Date drops any time part. The "dd-MM-yyyy" format fixes the path
                    // segment to two-digit day and month with dashes, whatever format fromDate
                    // arrived in.
                    var uri = new Uri(Global.baseDomain + "gig/upcoming/" + date.Date.ToString("dd-MM-yyyy") + "/" + GlobalUser.Id + "?country=" + Uri.EscapeDataString(country) + "&county=" + Uri.EscapeDataString(county)+ "&page="+page);
                    var httpClient = new HttpClient
                    {
                        DefaultRequestHeaders = { Authorization = new AuthenticationHeaderValue("Bearer", Global.token) }
                    };
                    HttpResponseMessage result = await httpClient.GetAsync(uri).ConfigureAwait(false);
                    if (result.IsSuccessStatusCode == true)
                    {
                        var res = JsonConvert.DeserializeObject<ObservableCollection<Gig>>(await result.Content.ReadAsStringAsync());
                        return res;
                    }
                    else
                    {
                        // An empty page is also what the caller sees at the end of the results, so
                        // paging code cannot tell the end of the list from an error.
                        return new ObservableCollection<Gig>();
                    }
                }
                catch (Exception ex)
                {
                    return new ObservableCollection<Gig>();
                }
            }
        }

        /// <summary>
        /// GETs gig/for-user/{user id} and returns the parsed gigs. A non-2xx status and any
        /// exception, caught at either level, give an empty collection. A body of JSON null still
        /// returns null.
        /// </summary>
        public static async Task<ObservableCollection<Gig>> getGigsForUser()
        {
            try
            {
                using (var client = new HttpClient())
                {
                    try
                    {
                        DateTime date = DateTime.Today;
                        
                        var uri = new Uri(Global.baseDomain+"gig/for-user/"+GlobalUser.Id);
                        var httpClient = new HttpClient
                        {
                            DefaultRequestHeaders = { Authorization = new AuthenticationHeaderValue("Bearer", Global.token) }
                        };
                        // Without ConfigureAwait(false), the method resumes on the caller's
                        // synchronization context, unlike upcomingGigs.
                        HttpResponseMessage result = await httpClient.GetAsync(uri);
                        if (result.IsSuccessStatusCode == true)
                        {
                            var res = JsonConvert.DeserializeObject<ObservableCollection<Gig>>(await result.Content.ReadAsStringAsync());
                            return res;
                        }
                        else
                        {
                            var statusCode = result.StatusCode;
                            return new ObservableCollection<Gig>();
                        }
                    }
                    catch (HttpRequestException ex)
                    {
                        return new ObservableCollection<Gig>();
                    }
                    catch (Exception ex)
                    {
                        return new ObservableCollection<Gig>();
                    }

                }
            }
            catch (Exception ex)
            {
                return new ObservableCollection<Gig>();
            }
        }

        /// <summary>
        /// Same shape as getGigsForUser, against gig/for-user-accepted-and-created/{user id}. It
        /// also resumes on the caller's context and maps every failure to an empty collection.
        /// </summary>
        public static async Task<ObservableCollection<Gig>> getUpcomingAcceptedAndCreatedGigs()
        {
            try
            {
                using (var client = new HttpClient())
                {
                    try
                    {
                        DateTime date = DateTime.Today;

                        var uri = new Uri(Global.baseDomain + "gig/for-user-accepted-and-created/" + GlobalUser.Id);
                        var httpClient = new HttpClient
                        {
                            DefaultRequestHeaders = { Authorization = new AuthenticationHeaderValue("Bearer", Global.token) }
                        };
                        HttpResponseMessage result = await httpClient.GetAsync(uri);
                        if (result.IsSuccessStatusCode == true)
                        {
                            var res = JsonConvert.DeserializeObject<ObservableCollection<Gig>>(await result.Content.ReadAsStringAsync());
                            return res;
                        }
                        else
                        {
                            var statusCode = result.StatusCode;
                            return new ObservableCollection<Gig>();
                        }
                    }
                    catch (HttpRequestException ex)
                    {
                        return new ObservableCollection<Gig>();
                    }
                    catch (Exception ex)
                    {
                        return new ObservableCollection<Gig>();
                    }

                }
            }
            catch (Exception ex)
            {
                return new ObservableCollection<Gig>();
            }
        }

        /// <summary>
        /// PUTs to gig/cancel/{gig id}/{user id} with no body. On a 2xx reply the parsed response
        /// is returned whether or not it reports success. A 400 status maps to Code "400", any
        /// other failing status to Code "500", and exceptions to Code "500" with connectivity text
        /// or the exception dump. gig must not be null, because its id is read for the URL and for
        /// every fallback response.
        /// </summary>
        public static async Task<CancelGigResponse> startCancelGig(Gig gig)
        {
            using (var client = new HttpClient())
            {
                try
                {
                    client.BaseAddress = new Uri(Global.baseDomain);
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Global.token);

                    // Passing null content sends the PUT with an empty body; the gig and user are
                    // identified only by the path.
                    HttpResponseMessage result = await client.PutAsync("gig/cancel/" + gig.id + "/" + GlobalUser.Id, null).ConfigureAwait(false);
                    if (result.IsSuccessStatusCode == true)
                    {
                        var res = JsonConvert.DeserializeObject<CancelGigResponse>(await result.Content.ReadAsStringAsync());
                        // Both branches hand back the server's object, so callers must check
                        // Message or Code themselves to tell "Gig cancelled" from other replies.
                        if (res.Message == "Gig cancelled")
                        {
                            try
                            {
                                return res;
                            }
                            catch (Exception ex)
                            {
                                await Application.Current.MainPage.DisplayAlert("Oops!", "Something Went Wrong. Please try again or contact support.", "Ok");
                                return new CancelGigResponse()
                                {
                                    Code = "500",
                                    GigId = gig.id.ToString(),
                                    Message = "Something Went Wrong. Please try again or contact support.",
                                };
                            }
                        }
                        else
                        {
                            return res;
                        }
                    }
                    else
                    {
                        // Only BadRequest gets the "400" code; every other non-2xx status falls
                        // through to "500".
                        if (result.StatusCode == HttpStatusCode.BadRequest)
                        {
                            return new CancelGigResponse()
                            {
                                Code = "400",
                                GigId = gig.id.ToString(),
                                Message = "Something Went Wrong. Please try again or contact support.",
                            };
                        }
                        else
                        {
                            // HttpResponseMessage.ToString gives the status line and headers, not
                            // the response body.
                            return new CancelGigResponse()
                            {
                                Code = "500",
                                GigId = gig.id.ToString(),
                                Message = result.ToString(),
                            };
                        }
                    }
                }
                catch (HttpRequestException ex)
                {
                    return new CancelGigResponse()
                    {
                        Code = "500",
                        GigId = gig.id.ToString(),
                        Message = "Looks like we can't reach the RenleLia server to create your gig. Please check your internet connection",
                    };
                }
                catch (Exception ex)
                {
                    // ex.ToString includes the exception type, message and stack trace, and it
                    // lands in Message where callers may display it.
                    return new CancelGigResponse()
                    {
                        Code = "500",
                        GigId = gig.id.ToString(),
                        Message = ex.ToString(),
                    };
                }
            }
        }

        /// <summary>
        /// PUTs gig_id and bringer_name as a URL-encoded form to gig/add-bringer-name/{user id}. On
        /// a 2xx reply it returns the parsed Response without checking its contents. Failing
        /// statuses and exceptions map to Code "400" or "500" the same way startCancelGig does.
        /// </summary>
        public static async Task<Response> addBringerName(Gig gig, string bringerName)
        {
            using (var client = new HttpClient())
            {
                try
                {
                    client.BaseAddress = new Uri(Global.baseDomain);
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Global.token);
                    // This call sends a URL-encoded form, unlike the multipart forms used
                    // elsewhere, so the server must accept that encoding on this route.
                    var stringPayload = new FormUrlEncodedContent(new[] {
                        new KeyValuePair<string, string>("gig_id", gig.id.ToString()),
                        new KeyValuePair<string, string>("bringer_name", bringerName),
                    });
                    HttpResponseMessage result = await client.PutAsync("gig/add-bringer-name/" + GlobalUser.Id, stringPayload).ConfigureAwait(false);
                    if (result.IsSuccessStatusCode == true)
                    {
                        var res = JsonConvert.DeserializeObject<Response>(await result.Content.ReadAsStringAsync());
                        try
                        {
                            return res;
                        }
                        catch (Exception ex)
                        {
                            await Application.Current.MainPage.DisplayAlert("Oops!", "Something Went Wrong. Please try again or contact support.", "Ok");
                            return new Response()
                            {
                                Code = "500",
                                Message = "Something Went Wrong. Please try again or contact support.",
                            };
                        }
                    }
                    else
                    {
                        // BadRequest is reported with a generic message; the server's own error
                        // body is not read.
                        if (result.StatusCode == HttpStatusCode.BadRequest)
                        {
                            return new Response()
                            {
                                Code = "400",
                                Message = "Something Went Wrong. Please try again or contact support.",
                            };
                        }
                        else
                        {
                            return new Response()
                            {
                                Code = "500",
                                Message = result.ToString(),
                            };
                        }
                    }
                }
                catch (HttpRequestException ex)
                {
                    // Network errors reuse the same connectivity message as cancellation.
                    return new Response()
                    {
                        Code = "500",
                        Message = "Looks like we can't reach the RenleLia server to create your gig. Please check your internet connection",
                    };
                }
                catch (Exception ex)
                {
                    return new Response()
                    {
                        Code = "500",
                        Message = ex.ToString(),
                    };
                }
            }
        }
    }
}
