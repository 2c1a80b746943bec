/*
 * Fetches the user's gigs through the SDK from DependencyService, keeps those with a non-zero
 * is_ticketed, and binds them to GigsList, showing NoGigs when none remain. Pull-to-refresh reruns
 * the same load, which stops the spinner. Picking a gig fetches its issued tickets before pushing
 * the scanner page with them.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using RenleLia.Models;
using RenleLia.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenleLia.Views
{
    /// <summary>
    /// Lists the user's ticketed gigs; picking one opens the door scanner with that gig's issued
    /// tickets.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectGigToScanPage : ContentPage
    {
        ISDKInterface _sdk = DependencyService.Get<ISDKInterface>();

        public SelectGigToScanPage()
        {
            InitializeComponent();
            NavigationPage.SetBackButtonTitle(this, "");
            // This is not awaited, so the page appears before the gigs arrive.
            loadGigs();
        }

        private async Task loadGigs()
        {
            var gigs = (await _sdk.getGigsForUser()).Where(g => g.is_ticketed != 0).ToList();
            GigsList.ItemsSource = gigs;
            NoGigs.IsVisible = gigs.Count == 0;
            GigsList.IsRefreshing = false;
        }

        public async void RefreshGigs(object sender, EventArgs e)
        {
            await loadGigs();
        }

        public async void GigsList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem is Gig gig)
            {
                // Clearing the selection lets the same gig be picked again. It raises ItemSelected
                // with null, which the type test above skips.
                GigsList.SelectedItem = null;
                var ticketsIssued = await _sdk.allTicketsIssuedForGig(gig.id);
                await Navigation.PushAsync(new QRCodeTicketScannerPage(ticketsIssued, gig));
            }
        }
    }
}
