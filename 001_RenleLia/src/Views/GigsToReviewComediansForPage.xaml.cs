using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using RenleLia.Models;
using RenleLia.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenleLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GigsToReviewComediansForPage : ContentPage
    {
        /// <summary>
        /// Gets the platform's registered ISDKInterface implementation, which supplies the gigs.
        /// </summary>
        ISDKInterface _sdk = DependencyService.Get<ISDKInterface>();
        public ObservableCollection<Gig> _gigs = new ObservableCollection<Gig>();
        public GigsToReviewComediansForPage()
        {
            InitializeComponent();

            // Binds the empty starting collection; getGigs later swaps in a new collection and
            // rebinds it.
            GigsList.ItemsSource = _gigs;
        }
        async Task getGigs()
        {
            try
            {
                // Replaces the collection object instead of filling it, so the list must be
                // rebound in both branches below.
                _gigs = await _sdk.getGigsForUser();

                if(_gigs.Count > 0)
                {
                    LoadingGigs.IsVisible = false;
                    NoGigs.IsVisible = false;
                    GigsList.ItemsSource = _gigs;
                }
                else
                {
                    _gigs.Clear();
                    LoadingGigs.IsVisible = false;
                    NoGigs.IsVisible = true;
                    GigsList.ItemsSource = _gigs;
                }

            }

            catch (System.Net.Http.HttpRequestException e)
            {
                // A network failure gets a friendly alert, while any other exception shows its
                // full text.
                await DisplayAlert("Oops!", "We don't seem to be able get your upcoming gigs. Please make sure you are connected to the internet", "Ok");
            }
            catch (Exception e)
            {
                await DisplayAlert("Exception", e.ToString(), "Ok");
            }
        }


        public async void GigsList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Resetting SelectedItem below raises this event again with a null item, so this check
            // keeps that second call from navigating.
            if (e.SelectedItem != null)
            {
                await Navigation.PushAsync(new GigPage(true, e.SelectedItem as Gig));
                (sender as ListView).SelectedItem = null;
            }
        }
        /// <summary>
        /// getGigs catches its own exceptions, so the pull-to-refresh spinner is always stopped.
        /// </summary>
        public async void RefreshGigs(object sender, EventArgs e)
        {
            await getGigs();
            GigsList.IsRefreshing = false;
        }
        protected async override void OnAppearing()
        {
            base.OnAppearing();

            // Fetches only while no gigs are held, so coming back from a GigPage with gigs loaded
            // does not reload them.
            if(_gigs.Count > 0)
            {
                NoGigs.IsVisible = false;
            }
            else
            {
                LoadingGigs.IsVisible = true;
                await getGigs();
            }
        }
    }
}
