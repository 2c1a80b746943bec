/*
 * Sets up the app when it is constructed: registers a service, starts version tracking,
 * initializes push notifications and asks the user for permission, creates a pusher client, and
 * sets the default culture before showing a splash page. The lifecycle hooks are empty.
 */
using Xamarin.Forms;
using RenleLia.Services;
using RenleLia.Views;
using Xamarin.Essentials;
using OneSignalSDK.Xamarin;
using RenleLia.SDK.RenleLiaPusher;

namespace RenleLia
{
    public partial class App : Application
    {
        private bool _isLoggedIn = false;

        public App()
        {
            InitializeComponent();

            DependencyService.Register<ISDKInterface>();
            VersionTracking.Track();

            //Setup Remote Notifications
            OneSignal.Default.Initialize("YOUR_ONESIGNAL_APP_ID");
            OneSignal.Default.PromptForPushNotificationsWithUserResponse();

            //Set PusherAPI
            var pusherClient = new RenleLiaPusher();

            // New threads without their own culture format dates and numbers the British English
            // way.
            System.Globalization.CultureInfo.DefaultThreadCurrentCulture = new System.Globalization.CultureInfo("en-GB");

            // The NavigationPage wrapper lets the splash page push later pages onto a stack.
            MainPage = new NavigationPage(new SplashScreenPage());
        }

        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }
    }
}
