/*
 * Runs the sign-in screen: the constructor sets the ad unit and version label, asks the server for
 * the newest app version, and switches to a "welcome back" panel when preferences already hold a
 * userId. There are two ways to log in. Typed credentials go straight to the SDK's startLogin. The
 * biometric path checks the device first, then loginExistingUser sends the username and password
 * kept in SecureStorage to the same SDK call. After a successful login, or a skip, the
 * constructor's modal flag decides whether the page pops itself or pushes MainTabbedPage.
 * resetLoginForm undoes the saved-user panel, and the version check can replace the form with an
 * upgrade prompt.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using RenleLia.Services;
using Newtonsoft.Json;
using Octane.Xamarin.Forms.VideoPlayer;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamanimation;
using RenleLia.Models;
using PusherClient;

namespace RenleLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        private string _savedUserEmail;
        private string _savedUserPassword;
        /// <summary>
        /// Platform name compared against "iOS" and "Android" in bioAuthUser and appended to the
        /// version-check URL.
        /// </summary>
        public string _device;
        /// <summary>
        /// Set only on the iOS biometric path, from the biometric service's reported authentication
        /// type.
        /// </summary>
        private string AuthType;
        /// <summary>
        /// Resolved once when the page is created and shared by both the typed and the
        /// stored-credential login paths.
        /// </summary>
        private ISDKInterface _sdk = DependencyService.Get<ISDKInterface>();
        /// <summary>
        /// Chooses between popping this modal page and pushing MainTabbedPage after login or skip.
        /// </summary>
        bool _isLaunchedAsModal;
        /// <summary>
        /// InitializeComponent must run first because every later call touches named XAML controls.
        /// _device must be set before getLatestAppVersion, which builds its URI from it. The async
        /// void helpers are not awaited, so the version check may finish after the page is already
        /// showing.
        /// </summary>
        public LoginPage(bool isLaunchedAsModal)
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);

            _device = Device.RuntimePlatform;

            _isLaunchedAsModal = isLaunchedAsModal;

            createAd();

            setAppVersionNumber();

            getLatestAppVersion();

            loadExistingUser();
        }

        /// <summary>
        /// Swaps the submit button for a progress frame while the SDK checks the typed credentials.
        /// </summary>
        public async void startLogin(object sender, EventArgs e)
        {
            submitLogin.IsVisible = false;
            loggingInFrame.IsVisible = true;

            if (( await _sdk.startLogin(Username.Text, Password.Text)))
            {
                submitLogin.IsVisible = true;
                loggingInFrame.IsVisible = false;

                // Short pause after restoring the button before navigating away.
                await Task.Delay(300);

                try
                {
                    if (_isLaunchedAsModal)
                    {
                        await Navigation.PopModalAsync();
                    }
                    else
                    {
                        await Navigation.PushAsync(new MainTabbedPage());
                    }

                }
                catch (Exception)
                {
                    submitLogin.IsVisible = true;
                    loggingInFrame.IsVisible = false;
                    await DisplayAlert("Oops!", "Something went wrong while logging in. Please try again or contact support.", "Ok");
                }
            }
            else
            {
                // Failed login: shake the form, then show the failure label for 1.5 seconds before
                // hiding it again.
                await loginForm.Animate(new ShakeAnimation());

                submitLogin.IsVisible = true;
                loggingInFrame.IsVisible = false;
                loginFailed.IsVisible = true;
                await Task.Delay(1500);
                loginFailed.IsVisible = false;
            }
            // Makes the submit button visible again whichever branch ran.
            submitLogin.IsVisible = true;
        }



        /// <summary>
        /// Biometric entry point. Every path that does not reach loginExistingUser falls back to
        /// the full typed form, except an Android prompt where the user can simply try again.
        /// Platforms other than iOS and Android do nothing here.
        /// </summary>
        public async void bioAuthUser(object sender, EventArgs e)
        {
            //Touch ID / FACE ID USER

            try
            {

                if (_device == "iOS")
                {


                    // The service is looked up again for each call rather than cached.
                    AuthType = DependencyService.Get<RenleLia.Custom.IBiometricAuthenticateService>().GetAuthenticationType();



                    if (DependencyService.Get<RenleLia.Custom.IBiometricAuthenticateService>().iOSBioEnabled())
                    {
                        if (await DependencyService.Get<RenleLia.Custom.IBiometricAuthenticateService>().AuthenticateUserIDWithTouchID())
                        {
                            // Only these three reported types count as a successful unlock. Any
                            // other value drops the user to the typed form even though
                            // authentication returned true.
                            if (AuthType.Equals("TouchId") || AuthType.Equals("FaceId") || AuthType.Equals("PassCode"))
                            {
                                //user authenticates with bio metrics
                                loginExistingUser();
                            }
                            else
                            {
                                resetLoginForm();
                            }
                        }
                        else
                        {

                            resetLoginForm();
                        }


                    }
                    else
                    {
                        resetLoginForm();
                    }


                }
                else if (_device == "Android")
                {
                    // The version string is parsed as a single number: "10" passes and "8.1"
                    // fails. A value such as "9.0.1" makes Parse throw, and the outer catch then
                    // resets the form.
                    if (float.Parse(DeviceInfo.VersionString) >= 9)
                    {


                        if (DependencyService.Get<RenleLia.Custom.IBiometricAuthenticateService>().fingerprintEnabled())
                        {
                            if (await DependencyService.Get<RenleLia.Custom.IBiometricAuthenticateService>().AuthenticateUserIDWithTouchID())
                            {
                                loginExistingUser();
                            }
                            else
                            {
                                // Failed fingerprint match keeps the saved-user panel so the user
                                // can retry.
                                await DisplayAlert("Authenticate", "Please place your finger on the fingerprint recognizer, then tap Login", "Ok");
                            }
                        }
                        else
                        {
                            await DisplayAlert("Oops!", "You will need to enable fingerprint on your device to use this feature.", "Ok");
                            resetLoginForm();
                        }


                    }
                    else
                    {
                        // Below the minimum version, the raw OS version string is shown to the
                        // user.
                        await DisplayAlert("Version", DeviceInfo.VersionString, "Ok");
                        resetLoginForm();
                    }
                }



            }
            catch (Exception ex)
            {
                resetLoginForm();
            }

        }

        /// <summary>
        /// Logs in with the credentials stored under the "username" and "password" SecureStorage
        /// keys. On failure it vibrates, alerts and falls back to the typed form.
        /// </summary>
        private async void loginExistingUser()
        {
            submitExistingLogin.IsVisible = false;
            savedLoggingInFrame.IsVisible = true;
            try
            {

                var username = await SecureStorage.GetAsync("username");
                var password = await SecureStorage.GetAsync("password");

                submitExistingLogin.IsVisible = false;
                savedLoggingInFrame.IsVisible = true;

                // The same SDK call used by startLogin, so both paths share one success rule.
                var canLogin = await _sdk.startLogin(username, password);

                if (( canLogin))
                {
                    try
                    {
                        submitExistingLogin.IsVisible = true;
                        savedLoggingInFrame.IsVisible = false;

                        if (_isLaunchedAsModal)
                        {
                            await Navigation.PopModalAsync();
                        }
                        else
                        {
                            await Navigation.PushAsync(new MainTabbedPage());
                        }
                    }
                    catch (Exception ex)
                    {
                        Vibration.Vibrate();
                        await DisplayAlert("Alert", ex.ToString(), "Ok");
                        resetLoginForm();
                        //Unable to log you in error
                    }

                }
                else
                {
                    //username or password have changed
                    Vibration.Vibrate();
                    await DisplayAlert("Login Failed!", "Incorrect login details for this user. Username and Password do not match our records", "Ok");
                    resetLoginForm();

                }




            }
            catch (TaskCanceledException ex)
            {
                //timed out
                Vibration.Vibrate();
                await DisplayAlert("Timeout", "We couldn't log you in at this time.", "Ok");
                resetLoginForm();
            }
            catch (Exception ex)
            {
                Vibration.Vibrate();
                await DisplayAlert("Alert", ex.ToString(), "Ok");
                resetLoginForm();

            }


        }

        /// <summary>
        /// Inverse of loadExistingUser: hides the welcome-back panel and shows the username,
        /// password and submit controls.
        /// </summary>
        private async void resetLoginForm()
        {
            savedUser.IsVisible = false;
            loginFormInner.IsVisible = true;
            Username.IsVisible = true;
            Password.IsVisible = true;
            submitLogin.IsVisible = true;
        }

        /// <summary>
        /// Event-handler overload so XAML can bind to the same reset.
        /// </summary>
        public async void resetLoginForm(object sender, EventArgs e)
        {
            resetLoginForm();
        }

        public async void forgotPassword(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new ForgotPasswordPage());
        }

        /// <summary>
        /// The userId key alone decides whether the saved-user panel is shown. If firstName is
        /// missing, the default "" gives "Welcome back ." on screen.
        /// </summary>
        public async void loadExistingUser()
        {
            if (Preferences.ContainsKey("userId"))
            {
                string _firstName = Preferences.Get("firstName", "");
                Username.IsVisible = false;
                Password.IsVisible = false;
                submitLogin.IsVisible = false;
                WelcomeMessage.Text = "Welcome back " + _firstName + ".";
                savedUser.IsVisible = true;
                loginFormInner.IsVisible = false;
            }

        }

        /// <summary>
        /// Leaves the page without authenticating, using the same modal-or-push rule as a
        /// successful login.
        /// </summary>
        public async void skipLogin(object sender, EventArgs e)
        {
            if (_isLaunchedAsModal)
            {
                await Navigation.PopModalAsync();
            }
            else
            {
                await Navigation.PushAsync(new MainTabbedPage());
            }
        }

        /// <summary>
        /// Requests the newest version for this platform, for example baseDomain +
        /// "app-version/Android", and compares it with the installed version.
        /// </summary>
        public async void getLatestAppVersion()
        {
            try
            {
                using (var httpClient = new HttpClient())
                {
                    try
                    {
                        var uri = new Uri(Global.baseDomain + "app-version/" + _device + "");
                        var client = new HttpClient();
                        var response = await client.GetAsync(uri);

                        if (response.IsSuccessStatusCode)
                        {
                            var contents = await response.Content.ReadAsStringAsync();
                            var _resultBack = JsonConvert.DeserializeObject<AppVersion>(contents);

                            var _currentAppVersion = VersionTracking.CurrentVersion;
                            string _latestAppVersion = _resultBack.versionNumber;

                            int compare;
                            // Numeric comparison when both strings parse, so "1.9.0" is correctly
                            // older than "1.10.0". Otherwise it falls back to string comparison. A
                            // null versionNumber fails TryParse, and string.CompareTo(null) is
                            // positive, so no upgrade prompt appears.
                            if (Version.TryParse(_currentAppVersion, out var currentVersion) && Version.TryParse(_latestAppVersion, out var latestVersion))
                            {
                                compare = currentVersion.CompareTo(latestVersion);
                            }
                            else
                            {
                                compare = _currentAppVersion.CompareTo(_latestAppVersion);
                            }

                            // Installed version older than the server's: hide the login form and
                            // show the upgrade panel, which links to goToAppStore.
                            if (compare < 0)
                            {
                                //current version is older than the latest one
                                loginForm.IsVisible = false;
                                appVersionToLow.IsVisible = true;
                                AppVersionToLowLabel.Text = "Please upgrade your RenleLia app to version " + _latestAppVersion;
                            }
                        }
                        else
                        {
                            // Non-success HTTP status leaves the login form usable and only shows
                            // this alert.
                            await DisplayAlert("Get App Version", "Could not get latest app version", "Ok");
                        }

                    }
                    catch (Exception ex)
                    {
                        await DisplayAlert("Get App Version", "Couldn't get latest app version", "Ok");
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Opens the store listing in the external browser. Platforms other than Android and iOS
        /// get nothing.
        /// </summary>
        public async void goToAppStore(object sender, EventArgs e)
        {
            if (Device.RuntimePlatform == "Android")
            {
                await Browser.OpenAsync("https://play.google.com/store/apps/details?id=com.renlelia.app", BrowserLaunchMode.External);
            }
            else if (Device.RuntimePlatform == "iOS")
            {
                await Browser.OpenAsync("https://apps.apple.com/us/app/renlelia/id0000000000", BrowserLaunchMode.External);
            }
        }

        public async void setAppVersionNumber()
        {
            // Shows the installed version read through VersionTracking, for example "Version
            // 2.3.1".
            VersionLabel.Text = "Version " + VersionTracking.CurrentVersion + "";
        }

        public async void goToRegisterPage(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new RegisterPage());
        }

        /// <summary>
        /// Picks the ad unit id from Global per platform. Any exception while setting it is
        /// swallowed, so the constructor continues without an ad.
        /// </summary>
        public async void createAd()
        {
            if (Device.RuntimePlatform == "iOS")
            {
                try
                {
                    {
                        adSection.AdUnitId = Global.iosAdId;
                    }
                }
                catch (Exception objEx)
                {
                }
            }
            else if (Device.RuntimePlatform == "Android")
            {
                try
                {
                    {
                        adSection.AdUnitId = Global.androidAdId;
                    }
                }
                catch (Exception objEx)
                {
                }
            }
        }
    }
    }
