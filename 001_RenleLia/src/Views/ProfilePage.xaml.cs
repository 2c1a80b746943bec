/*
 * Runs the profile tab, which shows the signed-in user's profile or a login prompt, a
 * profile-completion bar, the user's comedy clubs and gigs, photo upload and a test-only server
 * environment switch. Each time the page appears, OnAppearing refreshes it in a fixed order:
 * layout tweak, login-dependent visibility, completion bar, then two authenticated GET requests
 * that fill the club and gig collections. Those collections are later handed to the pages the tap
 * handlers push, and the create-gig button is gated on the club list. GlobalUser and Global hold
 * the shared login state, token and base URL that every request and view decision reads.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net;
using Xamarin.Forms;
using RenleLia.Models;
using System.Collections.ObjectModel;
using Plugin.Media.Abstractions;
using Plugin.Media;
using System.Threading.Tasks;

using Xamarin.Essentials;
using Newtonsoft.Json;
using Xamarin.Forms.Xaml;

namespace RenleLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Skip)]
    public partial class ProfilePage : ContentPage
    {
        /// <summary>
        /// Last photo picked or taken; the thumbnail stream lambdas read this field whenever the
        /// image loads, not a copy taken at assignment.
        /// </summary>
        private MediaFile _file;
        /// <summary>
        /// Starts empty and is replaced wholesale by getComedyClubs on success, so pages that were
        /// given the old instance keep the old list.
        /// </summary>
        public ObservableCollection<ComedyClub> _comedyClubs = new ObservableCollection<ComedyClub>();
        /// <summary>
        /// Same lifecycle as _comedyClubs, but replaced by getGigs; handed to UsersGigsPage when My
        /// Gigs is tapped.
        /// </summary>
        public ObservableCollection<Gig> _gigs = new ObservableCollection<Gig>();

        public ProfilePage()
        {
            // Must run first: every helper below reads or sets named XAML elements that only exist
            // after this call.
            InitializeComponent();

            // These async void helpers contain no await, so each runs to completion here before
            // the constructor returns.
            resizeForDevice();
            setAppVersionNumber();
            showAppEnvironmentIfUserIsATester();
            setAppEnvironmentPickerIndex();
        }

        /* ------------
         * API Requests 
         * ------------*/
        private async Task getComedyClubs()
        {   
            // do nothing if user not logged in
            if(GlobalUser.Username == null || GlobalUser.Username == "") {
                // Logged-out users skip the request, leaving _comedyClubs as it was (empty on a
                // fresh page).
                return;
            }

            try
            {
                using (var client = new HttpClient())
                {
                    try
                    {
                        DateTime today = DateTime.Today;

                        // Builds e.g. baseDomain + "comedyclub/for-user/42" for user Id 42; the
                        // bearer token from Global authorises it.
                        var uri = new Uri(Global.baseDomain + "comedyclub/for-user/" + GlobalUser.Id.ToString());
                        var httpClient = new HttpClient();
                        httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Global.token);
                        var response = await httpClient.GetAsync(uri);
                        // Check the status code from the HttpResponse.

                        if (response.IsSuccessStatusCode)
                        {
                            // read the body JSON

                            var result = await response.Content.ReadAsStringAsync();
                            // deserialize it from JSON into a concrete object
                            _comedyClubs = JsonConvert.DeserializeObject<ObservableCollection<ComedyClub>>(result);  
                                                              
                            // The My Comedy Club frame is only enabled when the server returned at
                            // least one club; an empty array disables it.
                            if(_comedyClubs.Count > 0) {
                                MyComedyClubFrame.IsEnabled = true;
                            } else {
                                MyComedyClubFrame.IsEnabled = false;
                            }
                        }
                        else if (response.StatusCode == HttpStatusCode.BadRequest)
                        {
                            // A 400 gets its own message; any other non-success status falls to
                            // the generic error alert below.
                            await DisplayAlert("Bad Request", "There was an issue getting your comedy clubs", "Ok");
                        } 
                        else {
                            await DisplayAlert("Error", "There was an error getting your comedy clubs", "Ok");
                        }
                    }
                    catch (HttpRequestException)
                    {
                        // Network failures during the request or body read land here rather than
                        // in the outer handler.
                        await DisplayAlert("No Internet", "Please make sure you have a solid internet connection", "Ok");
                    }
                    catch(Exception ex) {
                        await DisplayAlert("Exception", ex.ToString(), "Ok");
                    }
                }
            }
            catch (HttpRequestException)
            {
                await DisplayAlert("No Internet", "Please make sure you have a solid internet connection", "Ok");
            }
            catch (Exception ex)
            {
                // Catches anything thrown outside the inner try, such as creating the client.
                await DisplayAlert("Not Supported Exception", ex.ToString(), "Ok");
            }
        }

        private async Task getGigs()
        {   
            // do nothing if user not logged in
            if(GlobalUser.Username == null || GlobalUser.Username == "") {
                // Same logged-out guard as getComedyClubs; _gigs then stays unchanged.
                return;
            }

            try
            {
                using (var client = new HttpClient())
                {
                    try
                    {
                        DateTime today = DateTime.Today;

                        // Builds baseDomain + "gig/for-user/<Id>" with the same bearer token as
                        // the clubs request.
                        var uri = new Uri(Global.baseDomain + "gig/for-user/" + GlobalUser.Id.ToString());
                        var httpClient = new HttpClient();
                        httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Global.token);
                        var response = await httpClient.GetAsync(uri);
                        // Check the status code from the HttpResponse.

                        if (response.IsSuccessStatusCode)
                        {
                            // read the body JSON

                            var result = await response.Content.ReadAsStringAsync();
                            // deserialize it from JSON into a concrete object
                            _gigs = JsonConvert.DeserializeObject<ObservableCollection<Gig>>(result);
                            // Only a success reveals the My Gigs frame; a non-success status shows
                            // no alert and leaves both _gigs and the frame as they were.
                            MyGigsFrame.IsVisible = true;
                        }
                    }
                    catch (HttpRequestException)
                    {
                        await DisplayAlert("No Internet", "Please make sure you have a solid internet connection", "Ok");
                    }
                    catch(Exception ex) {
                        await DisplayAlert("Exception", ex.ToString(), "Ok");
                    }
                }
            }
            catch (HttpRequestException)
            {
                await DisplayAlert("No Internet", "Please make sure you have a solid internet connection", "Ok");
            }
            catch (Exception ex)
            {
                await DisplayAlert("Not Supported Exception", ex.ToString(), "Ok");
            }
        }

        /* ----------
         * Other
         * ---------- */
        public async Task buildProfilePage()
        {
            // Logged-in state is judged here by Username being neither null nor empty.
            if (!string.IsNullOrEmpty(GlobalUser.Username))
            {
                // The iOS and Android image controls both get the stored thumbnail, so whichever
                // one the layout shows is current.
                ProfilePictureThumbnail.Source = GlobalUser.ProfilePictureThumbnail;
                AndroidProfilePictureThumbnail.Source = GlobalUser.ProfilePictureThumbnail;
                UsersName.Text = GlobalUser.FirstName + " " + GlobalUser.LastName;
                CreateComedyClubFrame.IsVisible = true;
                LogoutButtonStack.IsVisible = true;
                LoginButtonFrame.IsVisible = false;
                MyProfileFrame.IsVisible = true;
            }
            else
            {
                // Logged-out state swaps the logout controls for the login button; MyProfileFrame
                // is not touched in this branch.
                CreateComedyClubFrame.IsVisible = false;
                LogoutButtonStack.IsVisible = false;
                LoginButtonFrame.IsVisible = true;
            }
        }

        public async void goToMyProfile(object sender, EventArgs e)
        {
            // Pushes a modal with a fresh User built from GlobalUser; both ProfilePicture and
            // ProfilePictureThumbnail are filled from the thumbnail value.
            await Navigation.PushModalAsync(new ComedianProfilePage(
                new User {
                    Id = GlobalUser.Id,
                    FirstName = GlobalUser.FirstName,
                    LastName = GlobalUser.LastName,
                    StageName = GlobalUser.StageName,
                    ProfilePicture = GlobalUser.ProfilePictureThumbnail,
                    ProfilePictureThumbnail = GlobalUser.ProfilePictureThumbnail,
                    Bio = GlobalUser.Bio,
                    PerformanceVideoLink = GlobalUser.PerformanceVideoLink,
                    AccountLevel = GlobalUser.AccountLevel,
                    Instagram = GlobalUser.Instagram,
                    Facebook = GlobalUser.Facebook,
                    Twitter = GlobalUser.Twitter,
                    PlayerId = GlobalUser.PlayerId,
                    FollowerCount = GlobalUser.FollowerCount,
                    FollowingCount = GlobalUser.FollowingCount,
                    PostCount = GlobalUser.PostCount,
                    NumberOfGigs = GlobalUser.NumberOfGigs,
                    Tags = GlobalUser.Tags
                }
            ));
        }
        public async void goToMyComedyClubs(object sender, EventArgs e)
        {
            // Passes the current collection instance, so what it shows depends on whether
            // getComedyClubs has already finished.
            await Navigation.PushAsync(new UsersComedyClubsPage(_comedyClubs));
        }
        public async void goToCreateComedyClub(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new CreateComedyClubPage());
        }
        public async void goToMyGigs(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new UsersGigsPage(_gigs));
        }
        public async void goToCreateGig(object sender, EventArgs e)
        {
            // The club list is filled in OnAppearing, so until that request succeeds, or for users
            // with no clubs, this shows the alert instead.
            if (_comedyClubs.Count > 0)
            {
                await Navigation.PushAsync(new CreateGigPage(_comedyClubs));
            }
            else
            {
                await DisplayAlert("Sorry!", "You must create a comedy club before you can create gigs", "Ok");
            }

        }
        public async void goToLoginModal(object sender, EventArgs e)
        {
            // Opens the login page modally; when it closes, OnAppearing runs again and rebuilds
            // the page for the new login state.
            await Navigation.PushModalAsync(new LoginPage(true));
        }
        public async void gotToEditProfile(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new EditProfilePage());
        }
        public async void gotToSettings(object sender, EventArgs e)
        {
            // Settings receives the same club collection instance this page holds.
            await Navigation.PushAsync(new SettingsPage(_comedyClubs));
        }
        public async void gotToGigsToReviewComediansFor(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new GigsToReviewComediansForPage());
        }
        public async void handleLogout(object sender, EventArgs e)
        {
            // Logout only happens when the user picks "Yes"; "No" leaves all state untouched.
            if (await DisplayAlert("Are You Sure?", "Are you sure you want to logout of RenleLia?", "Yes", "No") == true)
            {
                // Drops the stored token and resets Id and Username; the empty Username is what
                // makes buildProfilePage show the login prompt next time.
                SecureStorage.Remove("token");
                GlobalUser.Id = 0;
                GlobalUser.Username = "";
                // Returns to the root page of this navigation stack.
                await Navigation.PopToRootAsync();
            }

        }

        public async void resizeForDevice()
        {
            // Get Device Height
            double deviceWidth = Application.Current.MainPage.Width;
            // Sizes are read from the main page in device-independent units, so the comparisons
            // below match exact layouts only.
            double deviceHeight = Application.Current.MainPage.Height;

            // check and adjust for current device screen size
            if (deviceWidth == 414 && deviceHeight == 736)
            {
                // iPhone 8 Plus
                ProfileFrame.Margin = new Thickness(0, -90, 0, 0);
            }
            else if (deviceWidth == 375 && deviceHeight == 667)
            { // iPhone 8
                // Only these two exact sizes (414x736 and 375x667) get the -90 top margin; any
                // other size keeps the margin set in XAML.
                ProfileFrame.Margin = new Thickness(0, -90, 0, 0);
            }
        }

        public async void AddProfilePicture(object sender, EventArgs e)
        {
            // The returned string is the tapped button's text, which the switch below matches
            // against the same literals.
            var action = await App.Current.MainPage.DisplayActionSheet("Profile Picture", "Cancel", null, "Select a photo", "Take photo");
            switch (action)
            {
                case "Select a photo":
                    // Called without await, so the action sheet handler returns at once while the
                    // gallery flow continues on its own.
                    handleSelectPhoto();
                    break;
                case "Take photo":
                    handleTakePhoto();
                    break;
                case "Cancel":
                    break;
            }

        }

        public async void handleSelectPhoto()
        {
            try
            {
                await CrossMedia.Current.Initialize();

                // Initialize must complete before this capability flag is read.
                if (!CrossMedia.Current.IsPickPhotoSupported)
                {
                    await App.Current.MainPage.DisplayAlert("Gallery Not Allowed", "Please allow RenleLia permission to access your devices gallery.", "OK");
                    return;
                }

                var file = await CrossMedia.Current.PickPhotoAsync();
                // A null file means the user backed out of the gallery; nothing changes on screen
                // and nothing is uploaded.
                if (file == null)
                    return;
                _file = file;

                // The lambda reopens _file's stream each time the image source is loaded, so a
                // later pick of a different photo changes what this source yields.
                ProfilePictureThumbnail.Source = ImageSource.FromStream(() =>
                {
                    return _file.GetStream();
                });
                // Shares the same source object, so both platform image controls show the new
                // photo.
                AndroidProfilePictureThumbnail.Source = ProfilePictureThumbnail.Source;

                // Forces a 100x100 filled thumbnail so the new photo crops to the same frame
                // regardless of its aspect ratio.
                ProfilePictureThumbnail.WidthRequest = 100;
                ProfilePictureThumbnail.HeightRequest = 100;
                ProfilePictureThumbnail.Aspect = Aspect.AspectFill;

                // Both the gallery path and the camera path below upload the new photo.
                await postComedyClubImage(_file);
            }
            catch (Plugin.Media.Abstractions.MediaPermissionException mediaPermissionEx)
            {
                // Permission errors show the full exception text; any other failure shows a
                // generic settings hint instead.
                await App.Current.MainPage.DisplayAlert("uh Oh!", mediaPermissionEx.ToString(), "Ok");
            }
            catch (Exception ex)
            {
                await App.Current.MainPage.DisplayAlert("Oops!", "Please allow this app to access your photos within your device settings.", "Ok");
            }
        }

        public async void handleTakePhoto()
        {
            try
            {
                await CrossMedia.Current.Initialize();

                // Both the camera hardware and take-photo support must be present; either missing
                // ends the flow with an alert.
                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                {
                    await App.Current.MainPage.DisplayAlert("No Camera", ":( No camera available.", "OK");
                    return;
                }

                // Opens the front camera with cropping allowed and metadata not saved, storing the
                // shot under the Sample directory as test1.jpeg.
                var file = await CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions
                {
                    Directory = "Sample",
                    Name = "test1.jpeg",
                    AllowCropping = true,
                    DefaultCamera = CameraDevice.Front,
                    SaveMetaData = false
                });

                // A null file means the capture was cancelled; the current picture stays and
                // nothing is uploaded.
                if (file == null)
                    return;
                _file = file;


                ProfilePictureThumbnail.Source = ImageSource.FromStream(() =>
                {
                    return _file.GetStream();
                });
                AndroidProfilePictureThumbnail.Source = ProfilePictureThumbnail.Source;

                ProfilePictureThumbnail.WidthRequest = 100;
                ProfilePictureThumbnail.HeightRequest = 100;
                ProfilePictureThumbnail.Aspect = Aspect.AspectFill;

                // The upload runs only after the thumbnail has already been replaced, so the
                // screen shows the new photo even if the upload fails.
                await postComedyClubImage(_file);
            }
            catch(Exception ex) {
                // Any failure here, not only a permission problem, produces the camera-permission
                // message.
                await App.Current.MainPage.DisplayAlert("Oops!", "Please allow this app use your camera within your device settings.", "Ok");
            }
        }

        private async Task postComedyClubImage(MediaFile file)
        {
            try {
                MultipartFormDataContent form = new MultipartFormDataContent();
                
                // The part streams straight from the media file rather than a buffered copy.
                var stream = file.GetStream();
                var httpContent = new StreamContent(stream);

                // Name and file name are passed already wrapped in double quotes, so they appear
                // quoted in the part's Content-Disposition header.
                form.Add(httpContent, "\"profile-picture\"", "\""+file.Path+"\"");

                // Posts to baseDomain + "user/new-profile-picture/<Id>" with the bearer token.
                var uri = new Uri(Global.baseDomain + "user/new-profile-picture/" + GlobalUser.Id.ToString());

                var httpClient = new HttpClient();
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Global.token);
                var response = await httpClient.PostAsync(uri, form);
                // The body is read regardless of status but only parsed as a User on success; a
                // non-success status leaves GlobalUser unchanged without an alert.
                var postResponse = await response.Content.ReadAsStringAsync();
                // Kept, so that buildProfilePage shows the new picture when the tab reappears.
                if (response.IsSuccessStatusCode)
                    GlobalUser.ProfilePicture = GlobalUser.ProfilePictureThumbnail = JsonConvert.DeserializeObject<User>(postResponse).ProfilePicture;
            }
            catch(Exception ex) {
                // Any thrown exception, including a JSON parse failure, ends in this single alert.
                await DisplayAlert("Oops!", "Issue saving profile picture", "Ok");
            }
        }

        /// <summary>
        /// Weights add to 1.0: picture 0.10, bio 0.40, and 0.10 each for video link, gig count,
        /// Instagram, Twitter and Facebook; an empty string counts as missing.
        /// </summary>
        public async Task loadProfileCompletion()
        {
            // Example: only a bio and an Instagram handle give 0.40 + 0.10 = 0.50, so the label
            // reads 50% and the bar animates to half.
            double percentageTemp = 0;
            if(GlobalUser.ProfilePictureThumbnail != null && GlobalUser.ProfilePictureThumbnail.Length > 0) {
                percentageTemp = percentageTemp + 0.10;
            }
            if(GlobalUser.Bio != null && GlobalUser.Bio.Length > 0) {
                percentageTemp = percentageTemp + 0.40;
            }
            if(GlobalUser.PerformanceVideoLink != null && GlobalUser.PerformanceVideoLink.Length > 0) {
                percentageTemp = percentageTemp + 0.10;
            }
            if(GlobalUser.NumberOfGigs != null && GlobalUser.NumberOfGigs.Length > 0) {
                // NumberOfGigs is tested by string length like the other fields, not by its
                // numeric value.
                percentageTemp = percentageTemp + 0.10;
            }
            if(GlobalUser.Instagram != null && GlobalUser.Instagram.Length > 0) {
                percentageTemp = percentageTemp + 0.10;
            }
            if(GlobalUser.Twitter != null && GlobalUser.Twitter.Length > 0) {
                percentageTemp = percentageTemp + 0.10;
            }
            if(GlobalUser.Facebook != null && GlobalUser.Facebook.Length > 0) {
                percentageTemp = percentageTemp + 0.10;
            }

            // Adding the 0.10 steps in double arithmetic can leave a full profile at about
            // 0.9999999999999999, so the result is just under 100.
            double percentage = percentageTemp * 100;

            // Testing above 99 instead of equal to 100 still hides the stack for a full profile;
            // any missing field caps the total at 90 and keeps it visible.
            if(percentage > 99) {
                this.ProfileCompletionStack.IsVisible = false;
            } else {
                this.ProfileCompletionStack.IsVisible = true;
            }

            // Rounding turns the near-100 value into a clean "100%" and strips float noise from
            // partial totals.
            ProfileCompletionLabel.Text = "Profile Completion " + Math.Round(percentage).ToString() + "%";
            // ProgressTo takes the 0–1 fraction, not the percentage, and animates there over 500
            // ms.
            await this.ProfileCompletionProgressBar.ProgressTo(percentageTemp, 500, Easing.Linear);
        }

        public async void setAppVersionNumber() {
            // Reads the installed app version from Xamarin.Essentials at construction time.
            VersionLabel.Text = "Version " + VersionTracking.CurrentVersion;
        }

        public async void showAppEnvironmentIfUserIsATester() {
            // Only RoleId 4 or 1 reveals the environment picker; this method never hides it, so it
            // relies on the XAML default for everyone else.
            if(GlobalUser.RoleId == 4 || GlobalUser.RoleId == 1) {
                AppEnvironmentStack.IsVisible = true;
            }
        }

        public async void setAppEnvironmentPickerIndex() {
            // No stored env_url selects index 0, the live entry.
            if (Preferences.ContainsKey("env_url") == false) {
                AppEnvironmentPicker.SelectedIndex = 0;
                return;
            }

            // Each stored URL maps to a fixed picker index: live 0, staging 1, local 2; an
            // unrecognised value returns without changing the index.
            if (Preferences.Get("env_url", null) == Global.liveDomain) {
                AppEnvironmentPicker.SelectedIndex = 0;
                return;
            }

            if (Preferences.Get("env_url", null) == Global.stagingDomain) {
                AppEnvironmentPicker.SelectedIndex = 1;
                return;
            }

            if (Preferences.Get("env_url", null) == Global.localDomain) {
                AppEnvironmentPicker.SelectedIndex = 2;
                return;
            }
        }

        public async void AppEnvironmentPickerChanged(object sender,EventArgs e) {
            // Nothing is changed unless the user confirms; the alert asks for a full app restart
            // because the new URL is only stored in preferences here.
            if(await Application.Current.MainPage.DisplayAlert("Are you sure?", "Do you want to change your environment? You will be logged out. Please fully close this app and relaunch it", "Yes", "No")) {
                if(AppEnvironmentPicker.SelectedIndex == 0) {
                    // Live
                    Preferences.Set("env_url", Global.liveDomain);
                    // Stores the matching key string alongside the URL so both are read together
                    // on the next launch.
                    Preferences.Set("env_pusher_app_key", "LIVE_PUSHER_APP_KEY");
                    // Clearing the token logs the user out of the old environment's session.
                    Global.token = "";
                    await Navigation.PopToRootAsync();
                } else if(AppEnvironmentPicker.SelectedIndex == 1) {
                    // Staging
                    Preferences.Set("env_url", Global.stagingDomain);
                    Preferences.Set("env_pusher_app_key", "STAGING_PUSHER_APP_KEY");
                    Global.token = "";
                    await Navigation.PopToRootAsync();
                } else if (AppEnvironmentPicker.SelectedIndex == 2) {
                    // Local
                    Preferences.Set("env_url", Global.localDomain);
                    // The local environment stores the same key string as staging.
                    Preferences.Set("env_pusher_app_key", "STAGING_PUSHER_APP_KEY");
                    Global.token = "";
                    await Navigation.PopToRootAsync();
                }
            }
        }

        protected override async void OnAppearing()
        {
            // Runs on every appearance, including returning from pushed pages and modals, so data
            // is reloaded each time.
            base.OnAppearing();

            // Resize in case we are returning from a rotation
            resizeForDevice();

            // Display UI - order matters
            await buildProfilePage();
            // buildProfilePage runs first so login-dependent visibility is set before the
            // completion bar and the requests, which read the same GlobalUser state.
            await loadProfileCompletion();
            // Awaited before getGigs, so the clubs request finishes before gigs are fetched and
            // the create-gig check can use the list.
            await getComedyClubs();
            await getGigs();
        }
    }
}
