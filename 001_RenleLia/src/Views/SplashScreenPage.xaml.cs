/*
 * Runs the app's start-up check. The constructor asks the server for the latest version for this
 * platform, and then either shows an upgrade prompt with a store button or checks whether the
 * saved login is still valid. The login check sends the stored bearer token and user id. On
 * success it copies the returned user into the static GlobalUser fields and Global.token and opens
 * the main tabbed page; every other outcome replaces this page with the login page. Meanwhile
 * OnAppearing plays the Android welcome text, and on a later appearance resets the app root to a
 * fresh login page.
 */
using RenleLia.Models;
using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace RenleLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SplashScreenPage : ContentPage
    {
        /// <summary>
        /// False until the first OnAppearing; once set, any later appearance of this page is
        /// handled as a return after logout and sends the user to login.
        /// </summary>
        bool _isLoggedOut;
        /// <summary>
        /// Platform name from Device.RuntimePlatform; it gates the welcome animation and is the
        /// last segment of the version request path.
        /// </summary>
        string _device;

        public SplashScreenPage()
        {
            InitializeComponent();
            IsBusy = true;
            _device = Device.RuntimePlatform;
            // getLatestAppVersion is async void, so the constructor returns at once and the
            // version and login flow carries on in the background; its exceptions cannot reach
            // this caller.
            getLatestAppVersion();
        }

        /// <summary>
        /// Only on Android, shows the activity stack, hides the animation and fades the welcome
        /// label in over two seconds, greeting a returning user by the stored first name; on other
        /// platforms it does nothing.
        /// </summary>
        public async Task loadWelcomeMessage()
        {
            //Animate the welcome message
            if (_device == "Android")
            {
                ActivityStack.IsVisible = true;
                renleliaAnimation.IsVisible = false;

                BackgroundColor = Color.FromHex("#ff7a1d");
                // The firstName preference picks the greeting; the empty default passed to Get is
                // not reached here because ContainsKey was checked first.
                if (Preferences.ContainsKey("firstName"))
                {
                    string firstName = Preferences.Get("firstName", "");
                    WelcomeMessage.Text = "Welcome Back " + firstName;
                    await WelcomeMessage.FadeTo(1, 2000);
                }
                else
                {
                    WelcomeMessage.Text = "Welcome To RenleLia";
                    await WelcomeMessage.FadeTo(1, 2000);
                }
            }                             
        }

        /// <summary>
        /// Waits one second, then asks the server whether the saved session is valid for the stored
        /// user id. Only a success status leads to the main page; every other status and every
        /// caught exception ends on the login page with the page beneath it removed from the stack.
        /// </summary>
        public async Task isUserLoggedIn()
        {
            await Task.Delay(1000);
            using (var client = new HttpClient())
            {
                try
                {
                    var token = await SecureStorage.GetAsync("token");
                    // Falls back to 0 when no userId was stored, so the request still goes out, as
                    // is-user-logged-in/0.
                    var userId = Preferences.Get("userId", 0);

                    // A request running past ten seconds is cancelled by HttpClient and surfaces
                    // as TaskCanceledException, handled below.
                    client.Timeout = TimeSpan.FromSeconds(10.0);
                    var source = new CancellationTokenSource();

                    client.BaseAddress = new Uri(Global.baseDomain);
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

                    var response = await client.GetAsync("is-user-logged-in/" + userId);

                    if (response.IsSuccessStatusCode) //Success
                    {
                        var responseContent = await response.Content.ReadAsStringAsync();
                        var rootLogin = JsonConvert.DeserializeObject<RootLogin>(responseContent);
                        // Global.token is set only after the server accepted the stored token.
                        Global.token = token;
                        buildGlobalUser(rootLogin.User);
                        await Navigation.PushAsync(new MainTabbedPage());
                    }
                    else if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        await Navigation.PushAsync(new LoginPage(false));
                        // After the push the login page is last in the stack, so Count - 2 is the
                        // page under it, this splash when it was on top; removing it keeps the
                        // back button from returning to the splash.
                        Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                    }
                    else
                    {
                        await Navigation.PushAsync(new LoginPage(false));
                        Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                    }
                }
                catch (HttpRequestException e)
                {
                    Vibration.Vibrate();
                    await DisplayAlert("Oops!", e.Message, "Ok");
                    await Navigation.PushAsync(new LoginPage(false));
                    Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                    return;
                }
                catch (TaskCanceledException)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Navigation.PushAsync(new LoginPage(false));
                        Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                    });
                }
                catch (Exception)
                {
                    await Navigation.PushAsync(new LoginPage(false));
                    Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                    return;
                }
            }
        }

        /// <summary>
        /// Copies every profile field from the server's user into the static GlobalUser fields.
        /// Address lines are copied only when an address is present, so for a user without one
        /// GlobalUser keeps whatever address values it already held.
        /// </summary>
        private void buildGlobalUser(User user)
        {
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

        /// <summary>
        /// Fetches the latest published version for this platform and compares it to the installed
        /// one. An older install shows the upgrade panel and stops there; an equal or newer
        /// install, a failed status, a timeout or a caught exception continue to isUserLoggedIn,
        /// some after an alert.
        /// </summary>
        public async void getLatestAppVersion()
        {
            try
            {
                using (var client = new HttpClient())
                {
                    try
                    {
                        client.Timeout = TimeSpan.FromSeconds(10.0);
                        var source = new CancellationTokenSource();
                        var url = new Uri(Global.baseDomain + "app-version/" + _device);
                        // ConfigureAwait(false) lets the rest of this method resume off the UI
                        // thread, which is why the page and navigation updates below are posted
                        // with BeginInvokeOnMainThread.
                        var responseMessage = await client.GetAsync(url, source.Token).ConfigureAwait(false);

                        if (responseMessage.IsSuccessStatusCode)
                        {
                            var content = await responseMessage.Content.ReadAsStringAsync();
                            var appVersion = JsonConvert.DeserializeObject<AppVersion>(content);
                            int result;
                            // Numeric comparison is used when both strings parse as Version:
                            // installed 1.2.9 against latest 1.2.10 compares 9 with 10, gives a
                            // negative result and asks for an upgrade. If either string fails to
                            // parse, the two are compared as text instead.
                            if (Version.TryParse(VersionTracking.CurrentVersion, out var currentVersion) && Version.TryParse(appVersion.versionNumber, out var latestVersion))
                                result = currentVersion.CompareTo(latestVersion);
                            else
                                result = VersionTracking.CurrentVersion.CompareTo(appVersion.versionNumber);

                            // Negative means the installed version is older; zero or positive
                            // falls through to the login check.
                            if (result < 0)
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    ActivityStack.IsVisible = false;
                                    // The upgrade panel replaces the spinner and no login check is
                                    // started, so the user stays on this page until they use the
                                    // store button.
                                    appVersionToLow.IsVisible = true;

                                    BackgroundColor = Color.FromHex("#ff7a1d");
                                    AppVersionToLowLabel.Text = "Please upgrade your RenleLia app to version " + appVersion.versionNumber;
                                });
                            }
                            else
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    // The returned task is not awaited; the empty continuation
                                    // only attaches to it and does nothing with its result or
                                    // fault.
                                    isUserLoggedIn().ContinueWith(tasks =>
                                    {

                                    });
                                });
                            }
                        }
                        else
                        {
                            // A non-success status is not fatal: after the alert the login check
                            // still runs.
                            await DisplayAlert("Get App Version", "Could not get latest app version", "Ok");
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                isUserLoggedIn().ContinueWith(tasks =>
                                {

                                });
                            });
                        }
                    }
                    catch (TaskCanceledException)
                    {
                        // A timeout vibrates the device and goes straight to the login check
                        // without an alert.
                        Vibration.Vibrate();
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            isUserLoggedIn().ContinueWith(tasks =>
                            {

                            });
                        });
                    }
                    catch (HttpRequestException httpRequestException)
                    {
                        Vibration.Vibrate();
                        // The request error is shown to the user before the login check starts,
                        // which then makes its own request.
                        await DisplayAlert("Oops!", httpRequestException.Message, "Ok");
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            isUserLoggedIn().ContinueWith(tasks =>
                            {

                            });
                        });
                        return;
                    }
                    catch (Exception e)
                    {
                        // Unexpected errors show the full exception text first, then a general
                        // message, before the login check runs.
                        await DisplayAlert("Error", e.ToString(), "Ok");
                        await DisplayAlert("Get App Version", "Couldn't get latest app version", "Ok");
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            isUserLoggedIn().ContinueWith(tasks =>
                            {

                            });
                        });
                    }
                }
            }
            catch (Exception)
            {
                // Covers failures not handled by the inner catches, such as one thrown by an alert
                // inside them, and still starts the login check.
                Device.BeginInvokeOnMainThread(() =>
                {
                    isUserLoggedIn().ContinueWith(tasks =>
                    {

                    });
                });
            }
        }

        /// <summary>
        /// Handler for the upgrade button: opens the store listing for Android or iOS in the
        /// external browser; on any other platform it does nothing.
        /// </summary>
        public async void goToAppStore(object sender, EventArgs e)
        {
            if (Device.RuntimePlatform == "Android")
            {
                await Browser.OpenAsync("https://play.google.com/store/apps/details?id=com.renlelia.app", BrowserLaunchMode.External);
            }
            else if (Device.RuntimePlatform == "iOS")
            {
                await Browser.OpenAsync("https://apps.apple.com/us/app/renlelia/id1565736985", BrowserLaunchMode.External);
            }
        }

        /// <summary>
        /// Plays the welcome animation on every appearance, then uses _isLoggedOut as a first-visit
        /// flag.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();         
            await loadWelcomeMessage();

            if (!_isLoggedOut)
            {
                _isLoggedOut = true;
            }
            else
            {
                // On a later appearance the whole navigation stack is replaced by a new
                // NavigationPage rooted at the login page, rather than pushing onto the current
                // one.
                Application.Current.MainPage = new NavigationPage(new LoginPage(false));
            }
        }
    }
}
