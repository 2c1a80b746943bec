using RenleLia.Helpers;
using RenleLia.ViewModels;
using RenleLia.ViewModels.ComedyClubs;
using System;
using System.Threading;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace RenleLia.Views
{
    public partial class NearestComedyClubs : ContentPage
    {
        public NearestComedyClubs()
        {
            // Both OnPlatform layouts are declared in the XAML, so the iOS and Android controls
            // each get a named field.
            InitializeComponent();
        }

        /// <summary>
        /// Wired to the iOS map button; the Android button uses goToMapPageAndroid, which builds
        /// the same page, so a change to one must be copied to the other.
        /// </summary>
        async void goToMapPage(object sender, EventArgs args)
        {
            ContentPage nearestComedyClubsPage = new NearestMap($"{Constants.HttpClient.BaseUrl}/Maps/GetAllDataPoints");
            await Navigation.PushAsync(nearestComedyClubsPage);
        }

        async void goToMapPageAndroid(object sender, EventArgs args)
        {
            ContentPage nearestComedyClubsPage = new NearestMap($"{Constants.HttpClient.BaseUrl}/Maps/GetAllDataPoints");
            await Navigation.PushAsync(nearestComedyClubsPage);
        }

        async void goToSearch(object sender, EventArgs args)
        {
            ContentPage searchPage = new SearchPage();
            await Navigation.PushAsync(searchPage);
        }

        async void goToSearchAndroid(object sender, EventArgs args)
        {
            ContentPage searchPage = new SearchPage();
            await Navigation.PushAsync(searchPage);
        }

        async void gotToMessagesPage(object sender, EventArgs args)
        {
            CancellationTokenSource cts = new CancellationTokenSource();

            // The page name selects the target through HandlePages; the second argument is passed
            // as the literal text "null", not a null reference, and the token source is created
            // fresh on each tap.
            await HandlePages.HandleCorrectPage("ConversationListPage", "null", cts);
        }
    }
}
