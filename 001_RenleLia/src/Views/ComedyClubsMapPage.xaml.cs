/*
 * Loads every comedy club once when the page is built. Each club gets a map pin and a row in the
 * list. The map is centred on the first club returned. Picking a row pushes that club's page on
 * this page's own navigation stack, and ClosePage dismisses the whole modal.
 */
using System;
using RenleLia.Models;
using RenleLia.Services;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;

namespace RenleLia.Views
{
    /// <summary>
    /// Every comedy club on a map, with a pin each, and listed below it; tapping a club opens it.
    /// Opened modally in its own NavigationPage.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ComedyClubsMapPage : ContentPage
    {
        /// <summary>
        /// The SDK implementation registered with DependencyService; the calls below rely on one
        /// being registered.
        /// </summary>
        ISDKInterface _sdk = DependencyService.Get<ISDKInterface>();

        public ComedyClubsMapPage()
        {
            InitializeComponent();
            // Not awaited, as the constructor cannot await; the page shows empty until the clubs
            // arrive.
            loadComedyClubs();
        }

        private async void loadComedyClubs()
        {
            var comedyClubs = await _sdk.getAllComedyClubsInRandomOrder();
            // On null or no clubs, the page returns before touching the map, leaving no pins, no
            // list and the map's default region.
            if (comedyClubs == null || comedyClubs.Count == 0)
                return;

            ComedyClubsList.ItemsSource = comedyClubs;
            foreach (ComedyClub comedyClub in comedyClubs)
            {
                ClubsMap.Pins.Add(new Pin
                {
                    Label = comedyClub.name,
                    Address = comedyClub.sl1 + ", " + comedyClub.city,
                    Type = PinType.Place,
                    Position = new Position(comedyClub.lat, comedyClub.lng)
                });
            }
            // Centres on the first club with a 10 km radius. The order is random, so the starting
            // view can differ on each opening.
            ClubsMap.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(comedyClubs[0].lat, comedyClubs[0].lng), Distance.FromKilometers(10)));
        }

        public async void ComedyClubsList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem is ComedyClub comedyClub)
            {
                // Clearing the selection lets the same row be tapped again after coming back.
                ComedyClubsList.SelectedItem = null;
                // PushAsync needs the NavigationPage this page is opened inside.
                await Navigation.PushAsync(new ComedyClubPage(comedyClub));
            }
        }

        public async void ClosePage(object sender, EventArgs e)
        {
            // Pops the modal NavigationPage, closing any club page pushed inside it as well.
            await Navigation.PopModalAsync();
        }
    }
}
