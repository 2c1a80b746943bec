/*
 * Shows a modal two-column grid of Giphy GIFs and records the one the user taps. The constructor
 * styles the navigation bar and starts a trending request. A debounced search handler replaces the
 * results as the user types. Both store the parsed response in _giphyData and call renderGifs,
 * which rebuilds both columns from it on the main thread; OnAppearing calls it too. Tapping an
 * image sets _selectedGiphy and _gifSelected just before the page pops itself.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using FFImageLoading.Forms;
using RenleLia.Models;
using RenleLia.Views.Partials;
using Newtonsoft.Json;
using ChatInputBarView = RenleLia.Views.Partials.ChatInputBarView;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace RenleLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GifSelectorPage : ContentPage
    {
        /// <summary>
        /// Set, together with _gifSelected, only by the tap commands built in renderGifs; stays
        /// null until an image is tapped.
        /// </summary>
        public Giphy _selectedGiphy;
        public bool _gifSelected = false;
        /// <summary>
        /// Holds the latest parsed response. Each successful request replaces it wholesale, and
        /// renderGifs reads it, so whichever request finishes last decides what is drawn.
        /// </summary>
        GiphyData _giphyData= new GiphyData();
        /// <summary>
        /// Names the column that got the previous image. renderGifs resets it to GridStack2, so the
        /// first image always lands in the first column.
        /// </summary>
        string _lastAddedStack = "GridStack2";
        // Giphy's address, read from the env_giphy_url setting as Global reads env_url.
        string _giphyUrl => Preferences.Get("env_giphy_url", "https://api.giphy.com/v1/gifs/");

        public GifSelectorPage(ChatInputBarView chatInputBarView)
        {
            InitializeComponent();
          
            // The bar colours are set on the app's main page, which is cast to NavigationPage; a
            // main page of another type would throw here.
            if (AppInfo.RequestedTheme == AppTheme.Dark)
            {
                ((NavigationPage)Application.Current.MainPage).BarTextColor = Color.White;
                ((NavigationPage)Application.Current.MainPage).BarBackgroundColor = Color.FromHex("#282a2f");
            }
            else
            {
                ((NavigationPage)Application.Current.MainPage).BarTextColor = Color.Black;
                ((NavigationPage)Application.Current.MainPage).BarBackgroundColor = Color.White;
            }
            // This is an async void call, so the constructor returns before the request completes
            // and the grids fill in later.
            loadRandomGifs();
        }

        public async void loadRandomGifs()
        {
            //load random Gifs
            using (var client = new HttpClient())
            {
                try
                {
                    // The grids are cleared before the request. If the request throws or returns a
                    // non-success status, the grids stay empty and _giphyData keeps its previous
                    // value.
                    GifsGrid1.Children.Clear(); GifsGrid2.Children.Clear();

                    // Requests trending results with a limit of 25 and rating g. The path is
                    // appended directly, so _giphyUrl must end with a slash.
                    Uri uri = new Uri($"{_giphyUrl}trending?api_key=YOUR_GIPHY_API_KEY&limit=25&rating=g");

                    client.Timeout = TimeSpan.FromSeconds(10);
                    CancellationTokenSource source = new CancellationTokenSource();
                    CancellationToken token = source.Token;

                    // The code after this await resumes on the captured main-thread context,
                    // so the UI work that follows runs on the main thread.
                    var response = await client.GetAsync(uri, token).ConfigureAwait(true);

                    if (response.IsSuccessStatusCode)
                    {
                        var gifResults = await response.Content.ReadAsStringAsync();
                        // Trending results are stored and drawn here, since OnAppearing may run
                        // before or after this request finishes.
                        _giphyData = JsonConvert.DeserializeObject<GiphyData>(gifResults);
                        await renderGifs();
                    }
                }
                catch (Exception ex)
                {
                }
            }
        }

        public async Task renderGifs()
        {
           try
            {
                // This only queues the layout work, so the awaited Task can finish before the
                // grids are rebuilt. An exception inside the lambda goes to the inner catch, not
                // the outer one.
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    _lastAddedStack = "GridStack2";
                    //Add Gifs to page
                    GifsGrid1.Children.Clear();
                    GifsGrid2.Children.Clear();

                    StackLayout StackLayout1 = new StackLayout();
                    StackLayout StackLayout2 = new StackLayout();

                    try
                    {
                        // Images alternate between the columns: with 25 results, items 1, 3, ...,
                        // 25 go to column one (13 images) and items 2, 4, ..., 24 to column two
                        // (12). If Data is null or a size fails to convert, the inner catch ends
                        // the render. Both grids then stay empty, because the stacks are added
                        // only after the loop.
                        foreach (Giphy giphy in _giphyData.Data)
                        {
                            if (_lastAddedStack == "GridStack2")
                            {
                                //New image for stack 1
                                StackLayout1.Children.Add(
                                new CachedImage
                                {
                                    Source = giphy.Images.FixedWidthDownsampled.Url,
                                    HeightRequest = Convert.ToDouble(giphy.Images.FixedWidthDownsampled.Height),
                                    WidthRequest = Convert.ToDouble(giphy.Images.FixedWidthDownsampled.Width),
                                    IsOpaque = true,
                                    GestureRecognizers =
                                    {
                                        new TapGestureRecognizer
                                        {
                                            // Each command closes over its own giphy from the
                                            // foreach, so a tap selects the item it was built for.
                                            // The pop is not awaited.
                                            Command = new Command(() =>
                                            {
                                                _selectedGiphy = giphy;
                                                _gifSelected = true;
                                                Navigation.PopModalAsync();
                                            })
                                        }
                                    }
                                });
                                _lastAddedStack = "GridStack1";
                            }
                            else if (_lastAddedStack == "GridStack1")
                            {
                                //New image for stack 2
                                StackLayout2.Children.Add(new CachedImage
                                {
                                    Source = giphy.Images.FixedWidthDownsampled.Url,
                                    HeightRequest = Convert.ToDouble(giphy.Images.FixedWidthDownsampled.Height),
                                    WidthRequest = Convert.ToDouble(giphy.Images.FixedWidthDownsampled.Width),
                                    IsOpaque = true,
                                    GestureRecognizers =
                                    {
                                        new TapGestureRecognizer
                                        {
                                            Command = new Command(() =>
                                            {
                                                _selectedGiphy = giphy;
                                                _gifSelected = true;
                                                Navigation.PopModalAsync();
                                            })
                                        }
                                    }
                                });
                                _lastAddedStack = "GridStack2";
                            }
                        }

                        //Add stacks to display
                        GifsGrid1.Children.Add(StackLayout1);
                        GifsGrid2.Children.Add(StackLayout2);
                    }
                    catch (Exception ex)
                    {

                    }
                });
            }
            catch(Exception ex)
            {
               // Reached only if queuing the work to the main thread itself throws.
               await DisplayAlert("Gif Oops", ex.ToString(), "Ok");
            }
        }

        /// <summary>
        /// Runs on every text change and is debounced. Each call waits two seconds and continues
        /// only if the text still equals the value it captured. Typing c, ca and cat quickly starts
        /// three waits, and only the call holding cat still matches and sends a request.
        /// </summary>
        public async void submitSearch(object sender, TextChangedEventArgs e)
        {
            try
            {
                String query = SearchBarEntry.Text;
                SearchingActivityIndicator.IsVisible = true;

                // An empty query skips the search and leaves the current results in place.
                if (query != "")
                {
                    IsBusy = true;
                    await Task.Delay(2000);

                    //search query submitted on developing text
                    if (query == SearchBarEntry.Text)
                    {
                        SearchBarEntry.Unfocus();

                        // Only Android clears the grids before the search request. Other platforms
                        // keep the old images until renderGifs replaces them.
                        if (DeviceInfo.Platform == DevicePlatform.Android)
                        {
                            GifsGrid1.Children.Clear(); GifsGrid2.Children.Clear();
                        }

                        using (var client = new HttpClient())
                        {
                            try
                            {
                                // The query is escaped for the URL. This search uses rating r,
                                // unlike the trending request's g, and asks for the first 25
                                // results.
                                Uri uri = new Uri($"{_giphyUrl}search?api_key=YOUR_GIPHY_API_KEY&q={Uri.EscapeDataString(query ?? "")}&limit=25&offset=0&rating=r&lang=en");

                                client.Timeout = TimeSpan.FromSeconds(10);
                                CancellationTokenSource source = new CancellationTokenSource();
                                CancellationToken token = source.Token;

                                // The lines after this await, including the resets of IsBusy and
                                // the indicator, resume on the captured main-thread context.
                                var response = await client.GetAsync(uri, token).ConfigureAwait(true);

                                if (response.IsSuccessStatusCode)
                                {
                                    var gifResults = await response.Content.ReadAsStringAsync();

                                    _giphyData = new GiphyData();
                                    _giphyData = JsonConvert.DeserializeObject<GiphyData>(gifResults);

                                    await renderGifs();
                                }
                            }
                            catch (Exception ex)
                            {
                            }
                        }
                    }
                    // Every non-empty call reaches this after its wait, whether or not it
                    // searched.
                    IsBusy = false;
                    SearchingActivityIndicator.IsVisible = false;
                }
            }
            catch (Exception ex)
            {
                // Only errors outside the inner try land here; failures of the request itself are
                // swallowed by the inner catch.
                SearchingActivityIndicator.IsVisible = false;
                await DisplayAlert("Alert", ex.ToString(), "Ok");
            }
        }

        public async void close(object sender, EventArgs e)
        {
            // Dismisses the modal without touching _gifSelected, so it stays false unless an image
            // was tapped.
            await Navigation.PopModalAsync();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Redraws from whatever _giphyData holds. On first appearance this may still be the
            // default object if the trending request has not finished.
            await renderGifs();
        }
    }
}
