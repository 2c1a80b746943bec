/*
 * Builds the search screen's results in code. Each change to the search box's text starts
 * submitSearch, which waits and then drops the call if the text has changed in the meantime;
 * otherwise it asks the dependency-service SDK for matches. The three render methods append a
 * header and one tappable card per item to the SearchResults layout, in the order they are called,
 * and each card's tap opens the matching detail page. SearchResults is the shared state:
 * submitSearch clears it before each render pass, so cards from an earlier query are removed
 * before new ones are added. The page also has an item-selected handler for a list and a close
 * handler that pops the modal stack.
 */
using System;
using Xamarin.Forms;
using System.Collections.ObjectModel;
using RenleLia.Models;
using RenleLia.Services;
using System.Threading.Tasks;
using System.Net.Http;
using Xamarin.Essentials;
using System.Net.Http.Headers;
using Xamarin.CommunityToolkit.UI.Views;

namespace RenleLia.Views
{ 
    public partial class SearchPage : ContentPage
    {
        /// <summary>
        /// The platform SDK implementation is resolved once, when the page is constructed, because
        /// field initializers run before the constructor body. Every search on this page goes
        /// through this one instance.
        /// </summary>
        ISDKInterface _sdk = DependencyService.Get<ISDKInterface>();

        public ObservableCollection<Search> _searchResults= new ObservableCollection<Search>();
        /// <summary>
        /// The page is built from XAML. The named elements used below, such as SearchBarEntry,
        /// SearchResults, EnterNameLabel and favouritesStack, exist only after InitializeComponent
        /// has run.
        /// </summary>
        public SearchPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Handles every text change, so several calls can be in flight at once, one per keystroke.
        /// Each call keeps the text it saw when it started and later compares it with the live
        /// text. Only the most recent keystroke's call goes on to search.
        /// </summary>
        public async void submitSearch(object sender, TextChangedEventArgs e)
        {
            try
            {
                string test = SearchBarEntry.Text;

                // Debounce pause. For example, if "Ann" is typed quickly, three calls start with
                // "A", "An" and "Ann". When each delay ends, the box reads "Ann", so only the
                // third call passes the check below.
                await Task.Delay(1000);

                // Hidden by every call that finishes its delay, whether the text is empty or not.
                EnterNameLabel.IsVisible = false;

                // An empty box restores the idle state: the favourites are shown, earlier results
                // are removed and a prompt is shown. Only the exact empty string takes this
                // branch.
                if (test == "")
                {

                    favouritesStack.IsVisible = true;

                    SearchResults.Children.Clear();

                    SearchResults.Children.Add(new Label
                    {
                        Text = "Enter the name of a comedian, comedy club or gig.",
                        FontSize = 12,
                        TextColor = Color.FromHex("#b3b3b3")
                    });


                    // Returning here skips the search, so an empty query never reaches the SDK.
                    return;
                }


                // True only when the text has not changed during the one-second delay. Calls made
                // stale by later typing fall through and do nothing, which leaves the layout to
                // the newest call.
                if (test == SearchBarEntry.Text)
                {

                    // Previous results are replaced by a spinner row. It stays until the container
                    // is cleared again after the SDK returns.
                    SearchResults.Children.Clear();

                   SearchResults.Children.Add(new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Children = {
                            new ActivityIndicator { IsEnabled = true, IsRunning = true, IsVisible= true },
                            new Label { Text = "Searching..." },      
                            }
                    });


                    // Gives the spinner row a moment on screen before the search call. The text is
                    // not compared again after this pause.
                    await Task.Delay(500);

                    // The SDK call returns a Search directly, with no await. Its Comedians, Gigs
                    // and ComedyClubs collections feed the three render methods below.
                    Search results = _sdk.search(test);

                    // The spinner is removed before rendering, because each render method only
                    // appends and never clears.
                    SearchResults.Children.Clear();

                        // Each render method runs to completion before the next, since none of
                        // them awaits anything. The sections therefore appear in this order:
                        // comedians, then gigs, then comedy clubs.
                        renderComedians(results.Comedians);
                        renderGigs(results.Gigs);
                        renderComedyClubs(results.ComedyClubs);

                    // The render methods add nothing for an empty collection, so when all three
                    // are empty the container holds nothing at this point. The message below is
                    // then the only child.
                    if(results.Comedians.Count < 1 && results.ComedyClubs.Count < 1 && results.Gigs.Count < 1)
                    {
                        SearchResults.Children.Clear();
                        SearchResults.Children.Add(new Label
                        {
                            Text = "No results.",
                            HorizontalTextAlignment = TextAlignment.Start,
                            FontSize = 12,
                            TextColor = Color.FromHex("#3C453F")
                        });
                    }

                }


            }
            catch (Exception ex)
            {
                // Any exception in the steps above, including one from the SDK call, is shown to
                // the user as its full text, with the stack trace, instead of ending the handler.
                await DisplayAlert("Alert", ex.ToString(), "Ok");

            }

        }

        /// <summary>
        /// Appends a "Comedians" header, then one row per comedian with a round avatar and the full
        /// name. Nothing is added, not even the header, when the collection is empty. It does not
        /// clear SearchResults, so the caller decides what stays above it.
        /// </summary>
        public async void renderComedians(ObservableCollection<User> comedians)
        {

            if(comedians.Count > 0)
            {


                var header = new Label
                {
                    Text = "Comedians",
                    HorizontalTextAlignment = TextAlignment.Start,
                    FontSize = 18,
                    FontAttributes = FontAttributes.Bold,
                    Padding = new Thickness(0, 15, 0, 5)

                };
                // Sets two text colours, one for the light theme and one for the dark theme, so
                // the header follows the device theme. This is a method call, so it cannot go
                // inside the object initializer above.
                header.SetAppThemeColor(Label.TextColorProperty, Color.FromHex("#3C453F"), Color.FromHex("#c2c6cb"));
                SearchResults.Children.Add(header);




                // The foreach variable is a fresh variable on each pass, so each row's tap command
                // captures its own comedian, not the last one in the list.
                foreach (var comedian in comedians)
                {

                    SearchResults.Children.Add(new StackLayout
                    {
                        Margin = new Thickness(0, 0, 0, 15),
                        GestureRecognizers = {
                            new TapGestureRecognizer {
                                // The profile opens as a modal page. Club and gig cards push onto
                                // the navigation stack instead.
                                Command = new Command(async() =>
                                {
                                    await Navigation.PushModalAsync(new ComedianProfilePage(comedian));
                                })
                            }
                        },
                        Children = {
                                 new StackLayout {
                            Children = {
                               new StackLayout {
                                         Orientation = StackOrientation.Horizontal,
                                         Children = {
                                            new StackLayout {
                                                // The 48x48 box matches the frame and image inside
                                                // it, so the row reserves exactly the avatar's size.
                                                HeightRequest  = 48,
                                                WidthRequest = 48,
                                                VerticalOptions = LayoutOptions.Center,
                                                Children = {

                                                    new Frame {
                                                        // A corner radius of 24 is half of the 48-unit side.
                                                        // Combined with IsClippedToBounds, this clips the
                                                        // square image to a circle.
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
                                                        Content = new Image {
                                                            Source = comedian.ProfilePictureThumbnail != "" ?  comedian.ProfilePictureThumbnail : "comediansPlaceholder.png",
                                                            VerticalOptions = LayoutOptions.CenterAndExpand,
                                                            HorizontalOptions = LayoutOptions.Center,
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
                                                    Children = {
                                                        new Label {
                                                        // The name is built as first name, a space, then
                                                        // last name; for example "Ada" and "Lee" give "Ada
                                                        // Lee". The placeholder image above is used only
                                                        // when the thumbnail is the empty string. Any other
                                                        // value, null included, is passed to Source
                                                        // unchanged.
                                                        Text = comedian.FirstName + " " + comedian.LastName,
                                                        HorizontalTextAlignment = TextAlignment.Start,
                                                        FontSize = 14,
                                                        FontAttributes = FontAttributes.Bold,
                                                        TextColor = Color.FromHex("#ff7a1d")

                                                    },


                                                    }
                                                }
                                         }
                                    }
                            }
                        }
                        }
                    });
                }


            }

        }

        /// <summary>
        /// Appends a "Comedy Clubs" header and one card per club, showing a 110x80 logo and the
        /// club name. It adds nothing when the collection is empty and, like the other render
        /// methods, never clears the container.
        /// </summary>
        public async void renderComedyClubs(ObservableCollection<ComedyClub> comedyClubs)
        {

            if(comedyClubs.Count > 0)
            {


                var header = new Label
                {
                    Text = "Comedy Clubs",
                    HorizontalTextAlignment = TextAlignment.Start,
                    FontSize = 18,
                    FontAttributes = FontAttributes.Bold,
                    Padding = new Thickness(0, 15, 0, 5)

                };
                // Applies the same light and dark header colours as the comedian section, so all
                // section headers match.
                header.SetAppThemeColor(Label.TextColorProperty, Color.FromHex("#3C453F"), Color.FromHex("#c2c6cb"));
                SearchResults.Children.Add(header);




                // Each card's tap command captures its own club, because the foreach variable is
                // fresh on every pass.
                foreach (var comedyClub in comedyClubs)
                {

                    // The tap recognizer sits on the outer StackLayout, so a tap anywhere on the
                    // card, logo or name, opens the club.
                    SearchResults.Children.Add(new StackLayout
                    {
                        Margin = new Thickness(0, 0, 0, 15),
                        GestureRecognizers = {
                            new TapGestureRecognizer {
                                Command = new Command(async() =>
                                {
                                    // The club page is pushed onto the navigation stack, not shown
                                    // modally.
                                    await Navigation.PushAsync(new ComedyClubPage(comedyClub));
                                })
                            }
                        },
                        Children = {
                                 new StackLayout {
                            Children = {
                               new StackLayout {
                                         Orientation = StackOrientation.Horizontal,
                                         Children = {
                                            new StackLayout {
                                                // The box has the same 110x80 size as the frame and
                                                // image inside it, so every logo takes the same
                                                // space whatever its source size.
                                                HeightRequest  = 80,
                                                WidthRequest = 110,
                                                VerticalOptions = LayoutOptions.Center,
                                                Children = {

                                                    new Frame {
                                                        // A corner radius of 10 on a clipped frame gives the
                                                        // logo rounded corners. AspectFill crops the image
                                                        // to fill the 110x80 area.
                                                        BackgroundColor = Color.FromHex("#FFFFFF"),
                                                        BorderColor = Color.FromHex("#D8DAD9"),
                                                        HeightRequest = 80,
                                                        WidthRequest = 110,
                                                        CornerRadius = 10,
                                                        IsClippedToBounds = true,
                                                        HasShadow = false,
                                                        Padding = new Thickness(0,0,0,0),
                                                        HorizontalOptions = LayoutOptions.Start,
                                                        VerticalOptions = LayoutOptions.Start,           
                                                        Content = new Image {
                                                            Source = comedyClub.logo != ""? comedyClub.logo  : "comediansPlaceholder.png",
                                                            VerticalOptions = LayoutOptions.CenterAndExpand,
                                                            HorizontalOptions = LayoutOptions.Center,
                                                            HeightRequest = 80,
                                                            WidthRequest = 110,
                                                            Aspect = Aspect.AspectFill,
                                                        }
                                                    }
                                                }
                                            },

                                             new StackLayout {
                                                    HorizontalOptions = LayoutOptions.StartAndExpand,
                                                    VerticalOptions = LayoutOptions.Center,
                                                    Margin = new Thickness(5,4,0,0),
                                                    Children = {
                                                        new Label {
                                                        // Only the club's name is shown beside the logo.
                                                        Text = comedyClub.name,
                                                        HorizontalTextAlignment = TextAlignment.Start,
                                                        FontSize = 14,
                                                        FontAttributes = FontAttributes.Bold,
                                                        TextColor = Color.FromHex("#ff7a1d")

                                                    },


                                                    }
                                                }
                                         }
                                    }
                            }
                        }
                        }
                    });
                }


            }

        }

        /// <summary>
        /// Appends a "Gigs" header and one card per gig, showing the gig's image, its name and Date
        /// and Time columns. An empty collection adds nothing.
        /// </summary>
        public async void renderGigs(ObservableCollection<Gig> gigs)
        {

            if(gigs.Count > 0)
            {


                var header = new Label
                {
                    Text = "Gigs",
                    HorizontalTextAlignment = TextAlignment.Start,
                    FontSize = 18,
                    FontAttributes = FontAttributes.Bold,
                    Padding = new Thickness(0, 15, 0, 5)

                };
                // Uses the same light and dark theme colours as the other section headers.
                header.SetAppThemeColor(Label.TextColorProperty, Color.FromHex("#3C453F"), Color.FromHex("#c2c6cb"));
                SearchResults.Children.Add(header);




                // Each gig's labels are created before the card so that their theme colours can be
                // set with SetAppThemeColor, a call that cannot be made inside the card's nested
                // initializer.
                foreach (var gig in gigs)
                {

                    // The gig name is black in the light theme and the shared grey in the dark
                    // theme, unlike the orange names on comedian and club rows.
                    var nameLabel = new Label
                    {
                        Text = gig.name,
                        HorizontalTextAlignment = TextAlignment.Start,
                        FontSize = 14,
                        FontAttributes = FontAttributes.Bold
                    };
                    // Sets the name label's light and dark text colours, so it follows the device
                    // theme.
                    nameLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromHex("#000000"), Color.FromHex("#c2c6cb"));

                    // The smaller, non-bold "Date" caption sits above the bold date value in the
                    // same column.
                    var dateHeading = new Label
                    {
                        Text = "Date",
                        HorizontalTextAlignment = TextAlignment.Start,
                        FontSize = 13,
                    };
                    // The date caption uses the same light and dark colours as the name label.
                    dateHeading.SetAppThemeColor(Label.TextColorProperty, Color.FromHex("#000000"), Color.FromHex("#c2c6cb"));

                    // Shows formattedDate as supplied by the gig, with no further formatting here.
                    var dateLabel = new Label
                    {
                        Text = gig.formattedDate,
                        HorizontalTextAlignment = TextAlignment.Start,
                        FontSize = 14,
                        FontAttributes = FontAttributes.Bold
                    };
                    // The date value uses the same light and dark colours as the name label.
                    dateLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromHex("#000000"), Color.FromHex("#c2c6cb"));

                    // The "Time" caption heads the second column, beside the date column.
                    var timeHeading = new Label
                    {
                        Text = "Time",
                        HorizontalTextAlignment = TextAlignment.Start,
                        FontSize = 13,
                    };
                    // The time caption uses the same light and dark colours as the name label.
                    timeHeading.SetAppThemeColor(Label.TextColorProperty, Color.FromHex("#000000"), Color.FromHex("#c2c6cb"));

                    // Shows start_time as supplied by the gig, with no further formatting here.
                    var timeLabel = new Label
                    {
                        Text = gig.start_time,
                        HorizontalTextAlignment = TextAlignment.Start,
                        FontSize = 14,
                        FontAttributes = FontAttributes.Bold
                    };
                    // The time value uses the same light and dark colours as the name label.
                    timeLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromHex("#000000"), Color.FromHex("#c2c6cb"));

                    // Each card holds the image on the left and, on the right, the name above a
                    // horizontal row with the date and time columns.
                    SearchResults.Children.Add(new StackLayout
                    {
                        Margin = new Thickness(0, 0, 0, 15),
                        GestureRecognizers = {
                            new TapGestureRecognizer {
                                // Each command captures its own gig, because the foreach variable
                                // is fresh on every pass.
                                Command = new Command(async() =>
                                {
                                    // The gig page is pushed onto the navigation stack, with the
                                    // tapped gig between two false flags.
                                    await Navigation.PushAsync(new GigPage(false, gig, false));
                                })
                            }
                        },
                        Children = {
                                 new StackLayout {
                            Children = {
                               new StackLayout {
                                         Orientation = StackOrientation.Horizontal,
                                         Children = {
                                            new StackLayout {
                                                // The image box is 110x80, the same size as the club
                                                // logos, so gig and club cards line up.
                                                HeightRequest  = 80,
                                                WidthRequest = 110,
                                                VerticalOptions = LayoutOptions.Center,
                                                Children = {

                                                    new Frame {
                                                        // The bordered frame with a corner radius of 10
                                                        // clips the gig image to rounded corners. The
                                                        // bundled placeholder is used only when image is the
                                                        // empty string.
                                                        BackgroundColor = Color.FromHex("#FFFFFF"),
                                                        BorderColor = Color.FromHex("#D8DAD9"),
                                                        HeightRequest = 80,
                                                        WidthRequest = 110,
                                                        CornerRadius = 10,
                                                        IsClippedToBounds = true,
                                                        HasShadow = false,
                                                        Padding = new Thickness(0,0,0,0),
                                                        HorizontalOptions = LayoutOptions.Start,
                                                        VerticalOptions = LayoutOptions.Start,           
                                                        Content = new Image {
                                                            Source = gig.image != "" ? gig.image : "comediansPlaceholder.png",
                                                            VerticalOptions = LayoutOptions.CenterAndExpand,
                                                            HorizontalOptions = LayoutOptions.Center,
                                                            HeightRequest = 80,
                                                            WidthRequest = 110,
                                                            Aspect = Aspect.AspectFill,
                                                        }
                                                    }
                                                }
                                            },

                                             new StackLayout {
                                                    HorizontalOptions = LayoutOptions.StartAndExpand,
                                                    VerticalOptions = LayoutOptions.Center,
                                                    Margin = new Thickness(5,4,0,10),

                                                    Children = {
                                                        nameLabel,

                                                         new StackLayout {
                                             HorizontalOptions = LayoutOptions.StartAndExpand,
                                                        VerticalOptions = LayoutOptions.Center,
                                                        Orientation = StackOrientation.Horizontal,
                                                       
                                                        Children = {
                                                                new StackLayout {
                                                                  // Both columns use StartAndExpand, so the date and
                                                                  // time columns share the row's spare width.
                                                                  HorizontalOptions = LayoutOptions.StartAndExpand,
                                                                        VerticalOptions = LayoutOptions.Center,
                                                                    Children = {
                                                                        dateHeading,

                                                                        dateLabel,

                                                                    }
                                                                },

                                                                 new StackLayout {
                                                                  HorizontalOptions = LayoutOptions.StartAndExpand,
                                                                        VerticalOptions = LayoutOptions.Center,
                                                                    Children = {
                                                                        timeHeading,

                                                                        timeLabel,

                                                                    }
                                                                }
                                                        }
                                                         }


                                                    }
                                                }
                                         }
                                    }
                            }
                        }
                        }
                    });
                }


            }

        }

        /// <summary>
        /// Handles selection in a list whose items are expected to be Notification objects.
        /// Selection is reset once it has been handled.
        /// </summary>
        public async void SearchResultsList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {

            try
            {
                // Resetting SelectedItem to null below raises this event again with a null item.
                // This check ignores that second call, and the reset also lets the same row be
                // selected again later.
                if (e.SelectedItem != null)
                {

                    // The "as" cast gives null for an item that is not a Notification. Reading its
                    // type then throws, and the catch below reports it in an alert.
                    Notification selectedNotification = e.SelectedItem as Notification;

                    if (selectedNotification.type == "new-follower")
                    {

                    }


                    ((ListView)sender).SelectedItem = null;

                }

            }
            catch (Exception ex)
            {

                // Shows the full exception text, so a failure while handling the selection does
                // not escape the async void handler.
                await DisplayAlert("Exception", ex.ToString(), "Ok");

            };

        }

        /// <summary>
        /// Removes the top page of the modal navigation stack when the close control is triggered.
        /// </summary>
        public async void close(object sender, EventArgs e)
        {
            // Awaiting the pop lets the async void handler finish only after the navigation call
            // completes.
            await Navigation.PopModalAsync();
        }

    }
}
