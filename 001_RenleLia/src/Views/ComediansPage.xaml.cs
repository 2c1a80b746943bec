/*
 * Fetches every comedian from the backend with the stored bearer token and builds a tappable tile
 * for each one in code, showing an avatar and a first name. The tiles are dealt in turn into three
 * columns, and each column has an iOS copy and an Android copy, chosen by platform. The
 * _lastAddedStack marker is shared between loading and refreshing, and it decides which column
 * gets the next tile. Each appearance updates the unread-notification badge, but comedians load
 * only on the first appearance. Pull-to-refresh clears every column, resets the marker and loads
 * again.
 */
using RenleLia.Models;
using RenleLia.Services;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenleLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ComediansPage : ContentPage
    {
        /// <summary>
        /// Stays false until the first load in OnAppearing finishes. getComedians only appends
        /// tiles, so loading again on every appearance would add duplicate tiles to the columns.
        /// </summary>
        bool _isNotFirstView;
        /// <summary>
        /// Resolved once, when the page is created. It is used only by getUnreadNotificationCount,
        /// where any failure just hides the badge.
        /// </summary>
        private ISDKInterface _sdk = DependencyService.Get<ISDKInterface>();

        /// <summary>
        /// Each successful fetch replaces this with the deserialized list, so the instance created
        /// here only lasts until the first response arrives.
        /// </summary>
        public ObservableCollection<User> _comedians = new ObservableCollection<User>();
        /// <summary>
        /// Names the column that got the last tile. Starting at "stackLayout3" sends the first tile
        /// to column 1. For example, four comedians land in columns 1, 2, 3 and then 1 again.
        /// </summary>
        string _lastAddedStack = "stackLayout3";
        public ComediansPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Sends a GET to Global.baseDomain plus "comedian/all". The continuation handles the
        /// success case, a 400 response and any other status, and only success builds tiles. Unwrap
        /// makes the outer await wait for the whole inner async lambda, including the UI work on
        /// the main thread, not just for the lambda to return its Task.
        /// </summary>
        public async Task getComedians()
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    try
                    {
                        Uri targetURI = new Uri(Global.baseDomain + @"comedian/all");
                        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Global.token);
                        

                        // If the request itself fails, reading tasks.Result throws. That exception
                        // travels through the unwrapped task into the catch below, which shows the
                        // "Comedians Error" alert.
                        await client.GetAsync(targetURI).ContinueWith(async (tasks) =>
                        {

                            if (tasks.Result.IsSuccessStatusCode)
                            {
                                // Deserialization happens inside the continuation. All view
                                // changes are then sent to the main thread, because the
                                // continuation can run on a pool thread.
                                _comedians = JsonConvert.DeserializeObject<ObservableCollection<User>>(await tasks.Result.Content.ReadAsStringAsync());
                                await Device.InvokeOnMainThreadAsync(async () =>
                                {
                                    
                                    // An empty list shows the "no comedians" labels for both
                                    // platforms and does not make the list scroll views visible.
                                    if (_comedians.Count > 0)
                                    {
                                        foreach (var comedian in _comedians)
                                        {
                                            // Each tile is 200 wide with a 20 bottom margin. It
                                            // holds an 80x80 frame whose corner radius is half its
                                            // size, so the clipped thumbnail shows as a circle.
                                            StackLayout stackLayout = new StackLayout()
                                            {
                                                Margin = new Thickness(0, 0, 0, 20),
                                                WidthRequest = 200
                                            };

                                            // Only an empty thumbnail string selects the bundled
                                            // placeholder image. Any other value is used directly
                                            // as the image source.
                                            Frame comedianProfilePictureFrame = new Frame()
                                            {
                                                Padding = new Thickness(0),
                                                HasShadow = false,
                                                WidthRequest = 80,
                                                HeightRequest = 80,
                                                CornerRadius = 40,
                                                IsClippedToBounds = true,
                                                HorizontalOptions = LayoutOptions.Center,
                                                BackgroundColor = Color.FromHex("#E3E3E3"),
                                                Content = new Image
                                                {
                                                    Source = comedian.ProfilePictureThumbnail != "" ? comedian.ProfilePictureThumbnail : "comediansPlaceholder.png",
                                                    Aspect = Aspect.AspectFill,
                                                    WidthRequest = 80,
                                                    HeightRequest = 80
                                                }
                                            };

                                            Label comedianFirstName = new Label()
                                            {
                                                Text = comedian.FirstName,
                                                HorizontalTextAlignment = TextAlignment.Center
                                            };

                                            stackLayout.Children.Add(comedianProfilePictureFrame);
                                            stackLayout.Children.Add(comedianFirstName);


                                            // The tap handler is attached to the whole tile. Each
                                            // foreach iteration has its own comedian variable, so
                                            // every tile opens the profile of its own comedian in
                                            // a modal page.
                                            TapGestureRecognizer tapProfile = new TapGestureRecognizer();
                                            tapProfile.Tapped += (s, e) =>
                                            {
                                                Navigation.PushModalAsync(new ComedianProfilePage(comedian));
                                            };
                                            stackLayout.GestureRecognizers.Add(tapProfile);

                                            // Moves through the columns 1→2→3→1. Only iOS and
                                            // Android add the tile to a column, but the marker
                                            // still moves forward on any platform.
                                            if (_lastAddedStack.Equals("stackLayout1"))
                                            {
                                                if (DeviceInfo.Platform == DevicePlatform.iOS)
                                                {
                                                    ComedianList2.Children.Add(stackLayout);
                                                } else if (DeviceInfo.Platform == DevicePlatform.Android)
                                                {
                                                    AndroidComedianList2.Children.Add(stackLayout);
                                                }
                                                
                                                _lastAddedStack = "stackLayout2";
                                            }
                                            else if (_lastAddedStack.Equals("stackLayout2"))
                                            {
                                                if (DeviceInfo.Platform == DevicePlatform.iOS)
                                                {
                                                    ComedianList3.Children.Add(stackLayout);
                                                }
                                                else if (DeviceInfo.Platform == DevicePlatform.Android)
                                                {
                                                    AndroidComedianList3.Children.Add(stackLayout);
                                                }
                                                
                                                _lastAddedStack = "stackLayout3";
                                            }
                                            else if (_lastAddedStack.Equals("stackLayout3"))
                                            {
                                                if (DeviceInfo.Platform == DevicePlatform.iOS)
                                                {
                                                    ComedianList1.Children.Add(stackLayout);
                                                }
                                                else if (DeviceInfo.Platform == DevicePlatform.Android)
                                                {
                                                    AndroidComedianList1.Children.Add(stackLayout);
                                                }
                                                
                                                _lastAddedStack = "stackLayout1";
                                            }
                                        }
                                        // Views for both platforms are toggled whatever the
                                        // platform, so the other platform's hidden copies change
                                        // as well.
                                        ComediansListScroll.IsVisible = true;
                                        AndroidComediansListScroll.IsVisible = true;
                                        NoComedians.IsVisible = false;
                                        AndroidNoComedians.IsVisible = false;
                                        ComediansActivityStack.IsVisible = false;
                                        AndroidComediansActivityStack.IsVisible = false;
                                    }
                                    else
                                    {
                                        _comedians.Clear();
                                        NoComedians.IsVisible = true;
                                        AndroidNoComedians.IsVisible = true;
                                    }
                                    
                                });
                            }
                            else if (tasks.Result.StatusCode == HttpStatusCode.BadRequest)
                            {
                                // A 400 response gets its own alert, and every other non-success
                                // status falls through to the generic error alert below.
                                await Device.InvokeOnMainThreadAsync(() => DisplayAlert("Bad Request", "There was an issue getting comedians", "Ok"));

                            }
                            else
                            {
                                await Device.InvokeOnMainThreadAsync(() => DisplayAlert("Error", "There was an error getting comedians", "Ok"));
                            };
                        }).Unwrap();
                    }
                    catch (Exception e)
                    {

                        await DisplayAlert("Comedians Error", e.ToString(), "Ok");
                    }
                }
            }
            catch (Exception e)
            {
                // Catches failures outside the inner try, such as an exception thrown while the
                // inner catch is showing its alert.
                await DisplayAlert("Not Supported Exception 4", e.ToString(), "Ok");
            }
            
        }

        /// <summary>
        /// Does nothing when the selection is null. Setting SelectedItem back to null after
        /// navigating fires this handler again with null, which that check ignores, and it lets the
        /// same row be selected again.
        /// </summary>
        public async void ComediansList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem != null)
            {
                // The as cast gives null for any item that is not a ComedyClub, and that null is
                // passed on to the page.
                var item = e.SelectedItem as ComedyClub;
                await Navigation.PushAsync(new ComedyClubPage(item));
                ((ListView)sender).SelectedItem = null;
            }
        }

        /// <summary>
        /// Clears all six columns and resets the marker, so the reload starts again in column 1
        /// rather than continuing the old rotation.
        /// </summary>
        public async void RefreshComedians(object sender, EventArgs e)
        {
            _comedians.Clear();
            ComedianList1.Children.Clear();
            AndroidComedianList1.Children.Clear();
            ComedianList2.Children.Clear();
            AndroidComedianList2.Children.Clear();
            ComedianList3.Children.Clear();
            AndroidComedianList3.Children.Clear();
            _lastAddedStack = "stackLayout3";
            await getComedians();
            // getComedians catches its own exceptions, so this line runs and stops the refresh
            // spinner even when loading fails.
            ComediansRefreshView.IsRefreshing = false;

        }

        /// <summary>
        /// Shows the count when it is positive and hides the badge when it is zero or the call
        /// throws. A null result leaves the badge as it was.
        /// </summary>
        public async Task getUnreadNotificationCount()
        {
            try
            {
                var result = await _sdk.undreadNotificationCountForUser(GlobalUser.Id);
                if (result != null)
                {
                    if (result.notifications > 0)
                    {
                        NotificationCountFrame.IsVisible = true;
                        NotificationCountLabel.Text = result.notifications.ToString();
                    }
                    else
                    {
                        NotificationCountFrame.IsVisible = false;
                    }

                }
            }
            catch (Exception)
            {
                NotificationCountFrame.IsVisible = false;
            }
        }

        public async void goToSearch(object sender, EventArgs e)
        {
            // Wrapping the search page in a NavigationPage gives it its own navigation stack
            // inside the modal, so it can push further pages.
            await Navigation.PushModalAsync(new NavigationPage(new SearchPage()));
        }

        /// <summary>
        /// Does the same as goToSearch.
        /// </summary>
        public async void goToSearchAndroid(object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(new NavigationPage(new SearchPage()));
        }

        public async void LaunchNotificationsPage(object sender, EventArgs e)
        {
            // Pushed modally without a NavigationPage wrapper, unlike search.
            await Navigation.PushModalAsync(new NotificationsPage());

        }

        /// <summary>
        /// The badge update is awaited before the first comedian load. _isNotFirstView is set only
        /// after that load finishes.
        /// </summary>
        protected async override void OnAppearing()
        {
            base.OnAppearing();
            // Do something every time the appears
            await getUnreadNotificationCount();
            if (!_isNotFirstView)
            {
                await getComedians();
                _isNotFirstView = true;
            }
        }
    }
}
