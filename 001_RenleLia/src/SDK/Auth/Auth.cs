/*
 * Signs a user in against the API and, on success, spreads the result across app state. The token
 * goes into Models.Global, the user id and first name into Preferences, and the credentials and
 * token into SecureStorage. The full profile goes into GlobalUser through buildGlobalUser. Every
 * failure path returns false, so callers only learn whether login worked.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using System.Net.Http;
using Newtonsoft.Json;
using RenleLia.Models;

namespace RenleLia.SDK.Auth
{
    public class Auth
    {

        //Login for email and password login

        public static async Task<Boolean> startLogin(string username, string password)
        {
            using (var client = new HttpClient())
            {
                try
                {
                    // Because "login" is relative, baseDomain needs a trailing slash; without one,
                    // Uri resolution replaces its last path segment instead of appending.
                    client.BaseAddress = new System.Uri(Models.Global.baseDomain);
                    client.Timeout = TimeSpan.FromSeconds(10d);

                    // Sent as application/x-www-form-urlencoded, with both values escaped by
                    // FormUrlEncodedContent.
                    var content = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("username", username),
                        new KeyValuePair<string, string>("password", password)
                    });
                    HttpResponseMessage loginResult = await client.PostAsync("login", content);

                    if (loginResult.IsSuccessStatusCode)
                    {
                        var getItems = JsonConvert.DeserializeObject<RootLogin>(await loginResult.Content.ReadAsStringAsync());

                        // A 2xx status alone is not enough; the body's Message must be the exact
                        // string "true". A null parse result or a missing User throws here, and
                        // the general catch turns that into false.
                        if(getItems.Message == "true")
                        {
                            // The chat calls put Global.token in their Bearer header, so it must
                            // be set before they run.
                            Models.Global.token = getItems.Token;
                            Preferences.Set("userId", getItems.User.Id);
                            Preferences.Set("firstName", getItems.User.FirstName);

                            await SecureStorage.SetAsync("username", username);
                            await SecureStorage.SetAsync("password", password);
                            await SecureStorage.SetAsync("token", getItems.Token);

                            // Runs last, after the storage writes, so GlobalUser is filled only
                            // once every earlier step has succeeded.
                            buildGlobalUser(getItems.User);
                            return true;
                        }

                        else
                        {
                            return false;
                        }

                    }
                    else
                    {
                        return false;
                    }
                }

                catch (TimeoutException ex)
                {
                    return false;
                }

                catch (Exception ex)
                {
                    return false;
                }
            }
        }


        //Load the logged in user's settings into the global class

        private static void buildGlobalUser(User user)
        {
            // Fields are copied one by one onto the static GlobalUser, so a property added to User
            // reaches it only if a line is added here.
            GlobalUser.Id = user.Id;
            GlobalUser.FirstName = user.FirstName;
            GlobalUser.LastName = user.LastName;
            GlobalUser.StageName = user.StageName;
            GlobalUser.Username = user.Username;
            GlobalUser.PhoneNumber = user.PhoneNumber;
            GlobalUser.ProfilePicture = user.ProfilePicture;
            GlobalUser.ProfilePictureThumbnail = user.ProfilePictureThumbnail;
            GlobalUser.Email = user.Email;
            GlobalUser.Bio = user.Bio;
            GlobalUser.PerformanceVideoLink = user.PerformanceVideoLink;
            GlobalUser.Instagram = user.Instagram;
            GlobalUser.Twitter = user.Twitter;
            GlobalUser.Facebook = user.Facebook;
            GlobalUser.FollowerCount = user.FollowerCount;
            GlobalUser.FollowingCount = user.FollowingCount;
            GlobalUser.PostCount = user.PostCount;
            GlobalUser.NumberOfGigs = user.NumberOfGigs;
            GlobalUser.RoleId = user.RoleId;
            GlobalUser.Tags = user.Tags;

            // With no address, the address fields keep whatever an earlier call left in them.
            if(user.Address != null)
            {
                GlobalUser.Sl1 = user.Address.Sl1;
                GlobalUser.Sl2 = user.Address.Sl2;
                GlobalUser.City = user.Address.City;
                GlobalUser.County = user.Address.County;
                GlobalUser.Country = user.Address.Country;
                GlobalUser.Postcode = user.Address.Postcode;
            }

        }


    }
}
