/*
 * Shows and saves a user's push and email notification choices. When the page is built it checks
 * once whether the device is registered for push and shows a notice if it is not. It then loads
 * the saved settings from the server into two switches. A flag stops switch events during that
 * load from being sent back to the server. Each later toggle sends both switch values together.
 */
using System;
using System.Threading.Tasks;
using RenleLia.Helpers;
using RenleLia.Models;
using RenleLia.Services;
using OneSignalSDK.Xamarin;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenleLia.Views {

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationsSettingsPage : ContentPage {
        private static bool _notifications;
        private static string _platform;
        private static bool _notificationsAsked;
        private static bool _locationAsked;

        private Xamarin.Essentials.Location _location;

        private PermissionStatus _locationStatus;

        private bool _isPushEnabled;
        // True while readSettings sets the switches from the server.
        private bool _readingSettings;

        private ISDKInterface _sdk = DependencyService.Get<ISDKInterface>();
        public NotificationsSettingsPage() {
            InitializeComponent();

            // Read only here, so later checks from OnAppearing reuse this cached value.
            _isPushEnabled = DependencyService.Get<INotificationsInterface>().registeredForNotifications();
            CheckNotificationsAndLocationIOS();
            readSettings();
        }

        private async Task CheckNotificationsAndLocationIOS() {
            try {
                if (!_isPushEnabled) {
                    NotificationsDisabledNotice.IsVisible = true;
                    return;
                }

                // Hides the notice again whenever push is registered.
                NotificationsDisabledNotice.IsVisible = false;
            } catch (Exception ex) {
                await DisplayAlert("Alert", "Error checking whether push is allowed: " + ex.Message, "Ok");
            }
        }


        public async void readSettings() {
            UserSettings us = await _sdk.readSettings();
            // Set after the await, so the flag covers only the switch assignments.
            _readingSettings = true;

            // Any value other than 1 turns the switch off.
            if (us.PushNotifcationsEnabled == 1) {
                // Setting IsToggled raises Toggled; updateSettings ignores it while reading, as
                // the other switch isn't set yet.
                PushNotificationsSwitch.IsToggled = true;
            }
            else {
                PushNotificationsSwitch.IsToggled = false;
            }

            if (us.EmailNotifcationsEnabled == 1) {
                EmailNotificationsSwitch.IsToggled = true;
            }
            else {
                EmailNotificationsSwitch.IsToggled = false;
            }
            // From here on, user toggles reach updateSettings and are saved.
            _readingSettings = false;
        }

        public async void updateSettings(object sender, ToggledEventArgs e) {
            if (_readingSettings)
                return;
            UserSettings us = new UserSettings();

            // Both switches are always sent, not just the one toggled; push on and email off gives
            // 1 and 0.
            us.PushNotifcationsEnabled = PushNotificationsSwitch.IsToggled ? 1 : 0;
            us.EmailNotifcationsEnabled = EmailNotificationsSwitch.IsToggled ? 1 : 0;

            await _sdk.updateSettings(us);
        }

        protected override async void OnAppearing() {
            base.OnAppearing();
            // Re-applies the notice each time the page is shown.
            await CheckNotificationsAndLocationIOS();
        }
    }
}
