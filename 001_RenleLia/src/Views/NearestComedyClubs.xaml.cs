/*
 * Shows the comedy clubs near the device's current location and opens related pages. The first
 * appearance and each pull-to-refresh read the location, ask the dependency-service SDK for nearby
 * clubs, and bind the result to whichever platform list exists. Each load also stops that list's
 * refresh spinner and shows its empty label when nothing comes back. Tapping a club pushes its
 * detail page, and the other handlers open the map, search, notifications and chat pages.
 */
using RenleLia.Helpers;
using RenleLia.ViewModels;
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using RenleLia.Models;
using RenleLia.Services;
using Xamarin.Essentials;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace RenleLia.Views
{
    public partial class NearestComedyClubs : ContentPage
    {
        private ISDKInterface _sdk = DependencyService.Get<ISDKInterface>();
        /// <summary>
        /// Starts false, so only the first OnAppearing loads; coming back from a pushed page keeps
        /// the current list.
        /// </summary>
        private bool _isNotFirstView;

        public NearestComedyClubs()
        {
            InitializeComponent();
            // Only the running platform's layout is built; the other's fields stay null.
            if (ComedyClubsList != null)
                ComedyClubsList.ItemTemplate = CreateClubItemTemplate();
            if (AndroidComedyClubsList != null)
                AndroidComedyClubsList.ItemTemplate = new DataTemplate(new ClubTemplate().LoadDataTemplate);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (!_isNotFirstView)
            {
                _isNotFirstView = true;
                await getNearestComedyClubs();
            }
        }

        /// <summary>
        /// Lists the comedy clubs nearest to where the phone is.
        /// </summary>
        private async Task getNearestComedyClubs()
        {
            // Stays null when the location is null or any call in the try throws, and is then
            // handled like an empty result.
            ObservableCollection<ComedyClub> comedyClubs = null;
            try
            {
                var location = await Geolocation.GetLocationAsync();
                if (location != null)
                {
                    comedyClubs = await _sdk.getNearestComedyClubs(location.Latitude, location.Longitude);
                }
            }
            catch (Exception)
            {
            }
            // For example, null or 0 clubs makes this true and shows the empty label, while 3
            // clubs hides it.
            bool none = comedyClubs == null || comedyClubs.Count == 0;
            if (ComedyClubsList != null)
            {
                // Assigned even when null, which clears results left from an earlier load.
                ComedyClubsList.ItemsSource = comedyClubs;
                // Runs after the try/catch, so the spinner stops whatever the outcome.
                ComedyClubsList.IsRefreshing = false;
                NoComedyClubs.IsVisible = none;
            }
            if (AndroidComedyClubsList != null)
            {
                AndroidComedyClubsList.ItemsSource = comedyClubs;
                AndroidComedyClubsList.IsRefreshing = false;
                AndroidNoComedyClubs.IsVisible = none;
            }
        }

        /// <summary>
        /// Reloads on every pull, unlike OnAppearing, which loads only once.
        /// </summary>
        async void RefreshComedyClubs(object sender, EventArgs args)
        {
            await getNearestComedyClubs();
        }

        async void ComedyClubsList_ItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            if (args.SelectedItem is ComedyClub comedyClub)
            {
                ((ListView)sender).SelectedItem = null;
                await Navigation.PushAsync(new ComedyClubPage(comedyClub));
            }
        }

        async void LaunchNotificationsPage(object sender, EventArgs args)
        {
            await Navigation.PushModalAsync(new NotificationsPage());
        }

        async void goToMapPage(object sender, EventArgs args)
        {
            // Wrapping the page in a NavigationPage gives the modal its own navigation stack.
            await Navigation.PushModalAsync(new NavigationPage(new ComedyClubsMapPage()));
        }

        async void goToMapPageAndroid(object sender, EventArgs args)
        {
            await Navigation.PushModalAsync(new NavigationPage(new ComedyClubsMapPage()));
        }

        async void goToSearch(object sender, EventArgs args)
        {
            ContentPage searchPage = new SearchPage();
            await Navigation.PushModalAsync(new NavigationPage(searchPage));
        }

        async void goToSearchAndroid(object sender, EventArgs args)
        {
            ContentPage searchPage = new SearchPage();
            await Navigation.PushModalAsync(new NavigationPage(searchPage));
        }

        async void gotToMessagesPage(object sender, EventArgs args)
        {
            // Pushed onto the current stack, not shown modally like the map and search pages.
            await Navigation.PushAsync(new ChatRooms());
        }
    }
}
