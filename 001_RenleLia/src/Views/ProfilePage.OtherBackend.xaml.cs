/*
 * Runs the profile tab of the app. Each time the page appears, it colours the menu frames for the
 * current theme and sets the site domain from the stored environment choice. If the user is signed
 * in, it fetches their profile to fill in the display name and a completion bar; otherwise it
 * shows only the login button. The fetched profile is kept in a field, and the tap handlers pass
 * it to the profile and edit pages. Logout and the environment picker both expire cookies and
 * clear the user id and token held in Settings and Preferences before they return to MainPage.
 */
namespace RenleLia.Views
{
    using RenleLia.Services;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Net.Http;
    using System.Threading;
    using Xamanimation;
    using Xamarin.Essentials;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfilePage : ContentPage
    {
        private byte[] imageData;

        /// <summary>
        /// When not null, OnAppearing shows this stream as the profile thumbnail. The ImageSource
        /// lambda reads the field when the image loads, not when the lambda is created.
        /// </summary>
        private Stream imageStream;

        /// <summary>
        /// Holds the last profile response parsed in OnAppearing and is handed to MyProfilePage and
        /// ProfileEditPage. It stays null until a fetch succeeds, so those pages get null if they
        /// are opened before then.
        /// </summary>
        private GenericResponse<Models.Profile[]> userInformation;

        public ProfilePage()
        {
            this.InitializeComponent();
            // The placeholder is set through the main-thread dispatcher, so it is applied after
            // the constructor returns and not during InitializeComponent.
            Device.BeginInvokeOnMainThread(() =>
            {
                this.EventImage.LoadingPlaceholder = "renleliaBackgroundSmall.png";
            });
            this.EventImage.SizeChanged += (sender, e) =>
            {
                // Before layout, Xamarin.Forms reports a width of -1, so these view settings wait
                // until the image has a real size.
                if (this.EventImage.Width <= -1)
                {
                    return;
                }

                Device.BeginInvokeOnMainThread(() =>
               {
                   this.EventImage.DownsampleToViewSize = true;
                   // Each channel is divided by 255f to get the 0–1 range the Color constructor
                   // expects, which gives an opaque orange (1, 0.478, 0.114, 1).
                   this.EventImage.BackgroundColor = new Color(255 / 255f, 122 / 255f, 29 / 255f, 255 / 255f);
               });
            };
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // The bar is reset on every appearance, so a failed or early-returning fetch never
            // leaves a value from an earlier visit.
            this.ProfileCompletionProgressBar.Progress = 0;

            // Any theme that is not Light, including Unspecified, is treated as dark.
            bool isDarkMode = Application.Current.RequestedTheme != OSAppTheme.Light;

            this.MyProfileFrame.BackgroundColor = isDarkMode == true ? Color.FromHex("#303236") : Color.FromHex("#FFFFFF");
            this.MyGigsFrame.BackgroundColor = isDarkMode == true ? Color.FromHex("#303236") : Color.FromHex("#FFFFFF");
            this.MyComedyClubFrame.BackgroundColor = isDarkMode == true ? Color.FromHex("#303236") : Color.FromHex("#FFFFFF");
            this.CreateComedyClubFrame.BackgroundColor = isDarkMode == true ? Color.FromHex("#303236") : Color.FromHex("#FFFFFF");
            this.CreateGigFrame.BackgroundColor = isDarkMode == true ? Color.FromHex("#303236") : Color.FromHex("#FFFFFF");
            this.SettingsFrame.BackgroundColor = isDarkMode == true ? Color.FromHex("#303236") : Color.FromHex("#FFFFFF");
            this.ProfileFrame.BackgroundColor = isDarkMode == true ? Color.FromHex("#303236") : Color.FromHex("#FFFFFF");

            this.VersionLabel.Text = "Version " + AppInfo.VersionString + " (Build " + AppInfo.BuildString + ")";

            // Production is the default when no environment has been stored. The same three names
            // are mapped in AppEnvironmentPickerChanged, and any other value leaves SiteDomain as
            // it was.
            Settings.SiteType = Preferences.Get("siteType", "Production");
            this.AppEnvironmentPicker.SelectedItem = Settings.SiteType;

            if (Settings.SiteType == "Production")
            {
                Settings.SiteDomain = "social.app.example";
            }
            else if (Settings.SiteType == "Staging")
            {
                Settings.SiteDomain = "staging.social.app.example";
            }
            else if (Settings.SiteType == "Local")
            {
                Settings.SiteDomain = "local.app.example";
            }

            // Menu frames are shown for a signed-in user, but the completion stack is hidden again
            // below. It becomes visible again only if the profile has no full name or fewer than
            // seven fields are filled.
            if (Settings.IsLoggedIn == true)
            {
                this.UsersName.IsVisible = true;
                this.ProfileCompletionStack.IsVisible = true;
                this.MyProfileFrame.IsVisible = true;
                this.MyGigsFrame.IsVisible = true;
                this.MyComedyClubFrame.IsVisible = true;
                this.CreateComedyClubFrame.IsVisible = true;
                this.CreateGigFrame.IsVisible = true;
                this.SettingsFrame.IsVisible = true;
                this.MyProfileFrame.IsVisible = true;
                this.ProfileCompletionLabel.Text = "Profile Completion";
                this.ProfileCompletionProgressBar.ProgressColor = Color.Orange;
                this.ProfileCompletionStack.IsVisible = false;
                this.LoginButtonFrame.IsVisible = false;

                // Both thumbnails are hidden first, and only the one for the current platform is
                // shown again.
                if (this.imageStream != null)
                {
                    this.ProfilePictureThumbnail.IsVisible = false;
                    this.AndroidProfilePictureThumbnail.IsVisible = false;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        var firstWidth = Preferences.Get("imageWidth", 0);
                        var firstHeight = Preferences.Get("imageHeight", 0);
                        if (Device.RuntimePlatform == Device.iOS)
                        {
                            this.ProfilePictureThumbnail.IsVisible = true;
                            this.ProfilePictureThumbnail.WidthRequest = 100;
                            // The height keeps the stored aspect ratio at a fixed width of 100,
                            // using integer division. For example, a 400×300 image gives
                            // 100*300/400 = 75. A missing or zero stored width falls back to a
                            // 100×100 square.
                            this.ProfilePictureThumbnail.HeightRequest = firstWidth > 0 ? (100 * firstHeight / firstWidth) : 100;
                            this.ProfilePictureThumbnail.Source = ImageSource.FromStream(() => this.imageStream);
                        }
                        else
                        {
                            this.AndroidProfilePictureThumbnail.IsVisible = true;
                            this.AndroidProfilePictureThumbnail.WidthRequest = 100;
                            this.AndroidProfilePictureThumbnail.HeightRequest = firstWidth > 0 ? (100 * firstHeight / firstWidth) : 100;
                            this.AndroidProfilePictureThumbnail.Source = ImageSource.FromStream(() => this.imageStream);
                        }
                    });
                }

                // Any exception here, such as a network failure, a timeout or a parse error, ends
                // in one generic alert. A non-success status code shows nothing.
                try
                {
                    var token = Settings.BearerToken;

                    using (var client = new HttpClient())
                    {
                        var postURL = $"https://{Settings.SiteDomain}/api/authuser/0?";

                        client.BaseAddress = new Uri(postURL);
                        client.Timeout = TimeSpan.FromSeconds(90);

                        client.DefaultRequestHeaders.Accept.Clear();
                        // The bearer token is sent in the X-RequestDigest header, not as an
                        // Authorization header.
                        client.DefaultRequestHeaders.Add("X-RequestDigest", token);

                        // The request goes to the base address itself, so the address depends on
                        // the current SiteDomain when the page appears.
                        HttpResponseMessage response = await client.GetAsync(postURL);

                        if (response.IsSuccessStatusCode)
                        {
                            String resultContent = await response.Content.ReadAsStringAsync();
                            this.userInformation = JsonConvert.DeserializeObject<GenericResponse<Models.Profile[]>>(resultContent);

                            // Both branches choose the name the same way: the comedic value if it
                            // is neither null nor empty, otherwise name.
                            if (this.userInformation.data[0].fullName != null)
                            {
                                if (this.userInformation.data[0].comedic != null)
                                {
                                    this.UsersName.Text = this.userInformation.data[0].comedic != "" ? this.userInformation.data[0].comedic : this.userInformation.data[0].name;
                                }
                                else
                                {
                                    this.UsersName.Text = this.userInformation.data[0].name;
                                }
                            }
                            else
                            {
                                if (this.userInformation.data[0].comedic != null)
                                {
                                    this.UsersName.Text = this.userInformation.data[0].comedic != "" ? this.userInformation.data[0].comedic : this.userInformation.data[0].name;
                                }
                                else
                                {
                                    this.UsersName.Text = this.userInformation.data[0].name;
                                }
                            }

                            // The chosen display name and the first name are stored so that other
                            // screens can read them without another request.
                            Preferences.Set("userDisplayName", this.UsersName.Text);
                            Preferences.Set("userFirstName", this.userInformation.data[0].name);

                            var count = 0;

                            // With no full name, the profile counts as not started: the bar stays
                            // at 0 and the method returns before any other field is counted.
                            if (this.userInformation.data[0].fullName == null)
                            {
                                this.ProfileCompletionStack.IsVisible = true;
                                this.ProfileCompletionProgressBar.Progress = 0;
                                return;
                            }

                            // Seven fields are checked, each adding one: full name, primary email,
                            // birthday, file id, home location, tags and bio.
                            if (this.userInformation.data[0].fullName != null)
                            {
                                count = count + 1;
                            }

                            if (this.userInformation.data[0].primaryEmail != null)
                            {
                                count = count + 1;
                            }

                            if (this.userInformation.data[0].birthday != null)
                            {
                                count = count + 1;
                            }

                            if (this.userInformation.data[0].fileId != null)
                            {
                                count = count + 1;
                            }

                            if (this.userInformation.data[0].homeLocation != null)
                            {
                                count = count + 1;
                            }

                            if (this.userInformation.data[0].tags != null)
                            {
                                // Tags count only when the list has at least one entry; an empty
                                // list counts the same as a missing one.
                                if (this.userInformation.data[0].tags.Count > 0)
                                {
                                    count = count + 1;
                                }
                            }

                            if (this.userInformation.data[0].bio != null)
                            {
                                count = count + 1;
                            }

                            if (count < 7)
                            {
                                this.ProfileCompletionStack.IsVisible = true;
                            }

                            // The count is cast to float so the division is not integer division.
                            // For example, five filled fields give 5/7 ≈ 0.714, and the stack
                            // stays visible until all seven are filled.
                            var completion = (float)count / 7;
                            this.ProfileCompletionProgressBar.Progress = completion;
                        }
                    }
                }
                catch (Exception)
                {
                    await DisplayAlert("Error", "Something went wrong fetching your profile home page", "Confirm");
                }
            }
            else
            {
                // A signed-out user sees only the login button. The name and all menu frames are
                // hidden.
                this.LoginButtonFrame.IsVisible = true;
                this.ProfileCompletionStack.IsVisible = false;
                this.MyProfileFrame.IsVisible = false;
                this.MyGigsFrame.IsVisible = false;
                this.MyComedyClubFrame.IsVisible = false;
                this.CreateComedyClubFrame.IsVisible = false;
                this.CreateGigFrame.IsVisible = false;
                this.SettingsFrame.IsVisible = false;
                this.UsersName.IsVisible = false;
            }
        }

        private async void goToMyProfile(System.Object sender, System.EventArgs e)
        {
            // This passes whatever OnAppearing last stored, which is null if no fetch has
            // succeeded yet.
            await this.Navigation.PushAsync(new MyProfilePage(this.userInformation), true);
        }

        private async void goToMyGigs(System.Object sender, System.EventArgs e)
        {
            await this.Navigation.PushAsync(new MyGigsPage(), true);
        }

        private async void goToCreateGig(System.Object sender, System.EventArgs e)
        {
            await this.Navigation.PushAsync(new CreateGigPage("New"), true);
        }

        private async void goToCreateComedyClub(System.Object sender, System.EventArgs e)
        {
            await this.Navigation.PushAsync(new CreateComedyClubPage(), true);
        }

        private async void goToMyComedyClubs(System.Object sender, System.EventArgs e)
        {
            await this.Navigation.PushAsync(new MyComedyClubPage(), true);
        }

        private async void gotToSettings(System.Object sender, System.EventArgs e)
        {
            await this.Navigation.PushAsync(new SettingsPage(), true);
        }

        private async void gotToEditProfile(System.Object sender, System.EventArgs e)
        {
            await this.Navigation.PushAsync(new ProfileEditPage(this.userInformation), true);
        }

        private async void goToLoginModal(System.Object sender, System.EventArgs e)
        {
            // The login page is loaded in a web view from the current SiteDomain, so it follows
            // the environment chosen in the picker.
            var webPage = new AndroidWebPage { Url = "https://" + Settings.SiteDomain + "/login" };
            await this.Navigation.PushModalAsync(webPage, true);
        }

        private async void handleLogout(System.Object sender, System.EventArgs e)
        {
            // Every cookie container is walked, and each cookie for the current site domain is
            // marked expired before all cookies are cleared.
            var cookies = CrossWebView.GetAllCookieContainers();

            foreach (var cookie in cookies)
            {
                foreach (Cookie c in cookie.GetCookies(new Uri("https://" + Settings.SiteDomain)))
                {
                    c.Expired = true;
                }
            }

            CrossWebView.ClearAllCookies();

            // Stored credentials are removed so that a restart does not restore the session.
            Preferences.Remove("myUserID");
            Preferences.Remove("bearerToken");

            Settings.IsLoggedIn = false;
            Settings.MyUserID = null;
            Settings.BearerToken = null;
            // MyUserID ends as "logout", not null, because this assignment overwrites the null set
            // just above.
            Settings.MyUserID = "logout";

            // MainPage is pushed as a modal without animation, on top of this page.
            await this.Navigation.PushModalAsync(new MainPage(), false);
        }

        private void AppEnvironmentPickerChanged(System.Object sender, System.EventArgs e)
        {
            // The selection is stored before anything else, so the choice survives a restart and
            // OnAppearing reads it back.
            var selectedValue = this.AppEnvironmentPicker.SelectedItem.ToString();

            Preferences.Set("siteType", selectedValue);
            Settings.SiteType = selectedValue;

            // The domain is updated before the cookie loop below, so the cookies expired are the
            // ones matching the newly chosen environment.
            if (selectedValue == "Production")
            {
                Settings.SiteDomain = "social.app.example";
            }
            else if (selectedValue == "Staging")
            {
                Settings.SiteDomain = "staging.social.app.example";
            }
            else if (selectedValue == "Local")
            {
                Settings.SiteDomain = "local.app.example";
            }

            var cookiesS = CrossWebView.GetAllCookieContainers();
            foreach (var cookie in cookiesS)
            {
                foreach (Cookie c in cookie.GetCookies(new Uri("https://" + Settings.SiteDomain)))
                {
                    c.Expired = true;
                }
            }

            CrossWebView.ClearAllCookies();

            Device.BeginInvokeOnMainThread(() =>
            {
                // A signed-in user is logged out with the same steps as handleLogout, and MainPage
                // is pushed as a modal. Otherwise the app root is replaced with a new navigation
                // stack.
                if (MainPage._viewModel.IsLoggedIn == true)
                {
                    MainPage._viewModel.IsLoggedIn = false;
                    Preferences.Remove("myUserID");
                    Preferences.Remove("bearerToken");
                    Settings.IsLoggedIn = false;
                    Settings.MyUserID = null;
                    Settings.BearerToken = null;
                    Settings.MyUserID = "logout";
                    this.Navigation.PushModalAsync(new MainPage(), false);
                    return;
                }

                // Replacing Application.Current.MainPage drops the whole current navigation stack,
                // this page included.
                Application.Current.MainPage = new NavigationPage(new Views.MainPage());
            });
        }
    }
}
