/*
 * Lets the user look up comedians by name and then act on a tapped comedian according to a mode
 * string given to the constructor. In "comedy club admin" mode the comedian is made an admin of
 * the given club; in "comedian ban" mode a ban page opens. The text-change handler waits for
 * typing to pause, shows a spinner, queries the SDK and rebuilds the results panel through
 * renderComedians. The club and mode fields are set once in the constructor and read again later
 * by the tap handlers.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using RenleLia.Models;
using RenleLia.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.CommunityToolkit.Extensions;

namespace RenleLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ComediansSearchPage : ContentPage
    {
        /// <summary>
        /// Club passed on to both tap actions: it receives the admin, or it is given to the ban
        /// page.
        /// </summary>
        ComedyClub _comedyClub = null;
        /// <summary>
        /// Mode string compared against two exact values; any other value keeps the label's default
        /// text and makes rows do nothing when tapped.
        /// </summary>
        string _type = null;
        public ObservableCollection<Search> _searchResults = new ObservableCollection<Search> { };
        /// <summary>
        /// Service resolved once per page instance; it supplies both the search and the
        /// admin-assignment calls used below.
        /// </summary>
        private ISDKInterface _sdk = DependencyService.Get<ISDKInterface>();
        public ComediansSearchPage(ComedyClub comedyClub, string type)
        {
            InitializeComponent();
            _comedyClub = comedyClub;
            _type = type;
            // Only the prompt text depends on the mode here; the real branching happens again when
            // a row is tapped.
            if (_type == "comedy club admin")
            {
                this.EnterNameLabel.Text = "Enter the name of a comedian you want to be an admin.";
            } else if(_type == "comedian ban")
            {
                this.EnterNameLabel.Text = "Enter the name of a comedian you want to ban.";
            }
            
        }

        /// <summary>
        /// Debounces typing: each keystroke starts its own delayed run holding a snapshot of the
        /// text. After one second a run searches only if the box still matches its snapshot. Typing
        /// "A" then "Al" quickly means the "A" run sees "Al", does nothing, and only the "Al" run
        /// searches.
        /// </summary>
        public async void submitSearch(object sender, TextChangedEventArgs e)
        {
            try
            {
                String oldText = SearchBarEntry.Text;
                await Task.Delay(1000);
                // Runs after the delay whether or not a search follows, so any edit hides the
                // prompt.
                this.EnterNameLabel.IsVisible = false;
                // Cleared box: the empty snapshot is checked before the match test, so the hint
                // shows even if the user has started typing again.
                if (oldText == "")
                {
                    this.favouritesStack.IsVisible = true;
                    this.SearchResults.Children.Clear();
                    this.SearchResults.Children.Add(new Label
                    {
                        Text = "Enter the name of a comedian, comedy club or gig.",
                        FontSize = 12,
                        TextColor = Color.FromHex("#b3b3b3")
                    });
                }
                else if (oldText == SearchBarEntry.Text)
                {
                    this.SearchResults.Children.Clear();
                    this.SearchResults.Children.Add(new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Children = {
                        new ActivityIndicator{
                            IsEnabled = true,
                            IsRunning = true,
                            IsVisible = true
                        },
                        new Label {
                        Text = "Searching...", }
                        }
                    });
                    // Keeps the spinner row visible for an extra half second before the search
                    // call starts.
                    await Task.Delay(500);
                    // Result carries three lists (Comedians, ComedyClubs, Gigs), but only the
                    // comedians are rendered on this page.
                    Search searchResults = _sdk.search(oldText);
                    // Removes the spinner; renderComedians only appends, so the panel must be
                    // cleared first.
                    this.SearchResults.Children.Clear();
                    renderComedians(searchResults.Comedians);

                    // "No results." appears only when all three lists are empty. If comedians is
                    // empty but clubs or gigs are not, the panel stays blank.
                    if (searchResults.Comedians.Count < 1 && searchResults.ComedyClubs.Count < 1 && searchResults.Gigs.Count < 1)
                    {
                        this.SearchResults.Children.Clear();
                        this.SearchResults.Children.Add(new Label
                        {
                            Text = "No results.",
                            HorizontalTextAlignment = TextAlignment.Start,
                            FontSize = 12,
                            TextColor = Color.FromHex("#3C453F")
                        });
                    }
                }
            }
            catch(Exception ex)
            {
                // Any failure, including a missing list in the result, is reported as the full
                // exception text in an alert.
                await DisplayAlert("Alert", ex.ToString(), "Ok");
            }

        }
        /// <summary>
        /// Appends a bold header and one tappable row per comedian to SearchResults without
        /// clearing it first.
        /// </summary>
        public async void renderComedians(ObservableCollection<User> comedians)
        {
            // An empty list adds nothing, not even the header.
            if (comedians.Count > 0)
            {
                var headerComedians = new Label
                {
                    Text = "Comedians",
                    HorizontalTextAlignment = TextAlignment.Start,
                    FontSize = 18,
                    FontAttributes = FontAttributes.Bold,
                    Padding = new Thickness(0, 15, 0, 5)
                };
                // Header colour follows the app theme: the first colour is for light mode, the
                // second for dark.
                headerComedians.SetAppThemeColor(Label.TextColorProperty, Color.FromHex("#3C453F"), Color.FromHex("#c2c6cb"));
                this.SearchResults.Children.Add(headerComedians);


                // Each row's command captures its own loop comedian, so a tap acts on the comedian
                // shown in that row.
                foreach (User comedian in comedians)
                {
                    var comedianStack = new StackLayout
                    {
                        Margin = new Thickness(0, 0, 0, 15)
                    };
                    comedianStack.GestureRecognizers.Add(new TapGestureRecognizer
                    {
                        Command = (new Command(async () => {
                            // The mode is read when the row is tapped, not when the row is built.
                            if (_type == "comedy club admin")
                            {
                                // On success this call pops the page; on failure it shows an alert
                                // and the page stays.
                                await addComedianAsComedyClubAdmin(comedian, _comedyClub);
                            }
                            else if (_type == "comedian ban")
                            {
                                // Pushes the ban page on top of this one, so going back returns
                                // here with the results still shown.
                                await Navigation.PushAsync(new CreateComedianBanPage(comedian, _comedyClub));
                            }
                        })
                    )

                    });
                    comedianStack.Children.Add(new StackLayout
                    {
                        Children = {
                            new StackLayout{
                                Orientation = StackOrientation.Horizontal,
                                Children=
                                {
                                    new StackLayout{
                                        HeightRequest = 48,
                                        WidthRequest = 48,
                                        VerticalOptions = LayoutOptions.Center,
                                        Children =
                                        {
                                            new Frame
                                            {
                                                BackgroundColor = Color.FromHex("#FFFFFF"),
                                                BorderColor = Color.FromHex("#D8DAD9"),
                                                HeightRequest = 48,
                                                WidthRequest = 48,
                                                CornerRadius = 24,
                                                IsClippedToBounds = true,
                                                HasShadow = false,
                                                Padding = new Thickness(0,0,0,0),
                                                HorizontalOptions = LayoutOptions.Start,
                                                VerticalOptions = LayoutOptions.Start,
                                                Content = new Image
                                                {
                                                    Source = ((comedian.ProfilePictureThumbnail != "") ? comedian.ProfilePictureThumbnail : "comediansPlaceholder.png"),
                                                    VerticalOptions = LayoutOptions.CenterAndExpand, HorizontalOptions = LayoutOptions.Center,
                                                    HeightRequest = 48,
                                                    WidthRequest = 48,
                                                    Aspect = Aspect.AspectFill,
                                                }
                                            }
                                        }
                                    },
                                    new StackLayout {  
                                        HorizontalOptions = LayoutOptions.StartAndExpand,
                                        VerticalOptions = LayoutOptions.Center,
                                        Margin = new Thickness(5,4,0,0),
                                        Children =
                                        {
                                            new Label {
                                            // Display name is first and last name joined by a
                                            // single space.
                                            Text = (comedian.FirstName+" "+comedian.LastName),
                                            HorizontalTextAlignment = TextAlignment.Start,
                                            FontSize = 14,
                                            FontAttributes = FontAttributes.Bold,
                                            TextColor = Color.FromHex("#ff7a1d")
                                            }
                                        }
                                    }

                                }

                            }

                        }
                    });

                    this.SearchResults.Children.Add(comedianStack);

                }
            }
        }
        
        /// <summary>
        /// Sends both ids as strings and returns to the previous page only when the SDK reports
        /// true. A false result or an exception shows an alert and leaves this page open.
        /// </summary>
        public async Task addComedianAsComedyClubAdmin(User comedian, ComedyClub comedyClub)
        {
            try
            {
                // The comedian id comes from Id and the club id from id, as those members are
                // named on their types.
                Boolean addSuccessful = await _sdk.addComedianAsComedyClubAdmin(comedian.Id.ToString(), comedyClub.id.ToString());
                if (addSuccessful)
                {
                    await this.Navigation.PopAsync();
                }else {
                    await DisplayAlert("Oops!", "Comedian could not be assigned as a comedy club admin.", "Ok");
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Oops!", ex.ToString(), "Ok");
            }
        }
    }
}
