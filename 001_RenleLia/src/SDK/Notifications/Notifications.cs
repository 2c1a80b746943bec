/*
 * Fetches the signed-in user's notifications from the server, either one page of the list or the
 * unread count. Each call builds its own HttpClient with a 10-second timeout and a bearer header
 * from Global.token, and takes the user id from GlobalUser.Id. A non-success status or any
 * exception becomes an empty collection or a zero count, so a failed request does not throw to the
 * caller.
 */
using System;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using RenleLia.Models;
using Newtonsoft.Json;

namespace RenleLia.SDK.Notifications
{
    public class Notifications
    {
        public Notifications()
        {
        }


        public async static Task<ObservableCollection<Notification>> allForUser(int userID, int page)
        {
            using (HttpClient client = new HttpClient())
            {
                try
                {
                    // Global.baseDomain must end with "/" for this concatenation to form a valid
                    // path. Page 2 for user 7 gives
                    // ".../notification/get-all-for-user/0/7?page=2", and the 0 segment is always
                    // sent as written.
                    Uri u = new Uri(Global.baseDomain + "notification/get-all-for-user/0/" + GlobalUser.Id.ToString() + "?page=" + page.ToString());
                    client.Timeout = TimeSpan.FromSeconds(10);
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Global.token);

                    var source = new CancellationTokenSource();
                    HttpResponseMessage response = await client.GetAsync(u, source.Token).ConfigureAwait(false);

                    if (response.IsSuccessStatusCode)
                    {
                        string json = await response.Content.ReadAsStringAsync();
                        // The body must be a JSON array. A JSON object or malformed text throws
                        // here, and the catch below returns an empty collection.
                        var trips = JsonConvert.DeserializeObject<ObservableCollection<Notification>>(json);

                        return trips;
                    }
                    else
                    {
                        return new ObservableCollection<Notification>();
                    }

                }
                catch (Exception e)
                {
                    return new ObservableCollection<Notification>();
                }
            }
        }



        public async static Task<NotificationCount> unreadCountForUser(int userID)
        {
            using (HttpClient client = new HttpClient())
            {
                try
                {
                    // This route has no paging and no extra segment. For user 7 it is
                    // ".../notification/get-user-notification-count/7".
                    Uri u = new Uri(Global.baseDomain + "notification/get-user-notification-count/" + GlobalUser.Id.ToString());
                    var headers = new HttpClient();
                    headers.Timeout = TimeSpan.FromSeconds(10);
                    headers.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Global.token);

                    var src = new CancellationTokenSource();
                    HttpResponseMessage response = await headers.GetAsync(u, src.Token).ConfigureAwait(false);

                    if (response.IsSuccessStatusCode)
                    {
                        string json = await response.Content.ReadAsStringAsync();
                        var trips = JsonConvert.DeserializeObject<NotificationCount>(json);

                        return trips;
                    }
                    else
                    {
                        // A failed status is reported as a count of 0, so the caller sees the same
                        // value as when there are no unread notifications.
                        return new NotificationCount
                        {
                            notifications = 0
                        };
                    }

                }
                catch (Exception e)
                {
                    return new NotificationCount
                    {
                        notifications = 0
                    };
                }
            }
        }
    }
}
