/*
 * Builds the whole dashboard in code instead of XAML. The header holds search, a messages button
 * and a notification icon, each badge with a red count. Below it sit a horizontal row of upcoming
 * gigs, a featured festival card, a tonight card drawn with gray placeholders, and an invite
 * section, all inside one RefreshView. OnAppearing sets the greeting, fills both badges from the
 * service fetched through DependencyService, then reloads gigs; pull-to-refresh repeats only the
 * gig load. The remaining handlers push pages or open the share sheet.
 */
using RenleLia.Models;
using RenleLia.Services;
using RenleLia.Views;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamanimation;
using Xamarin.Essentials;
using Xamarin.Forms;
using static Xamarin.Essentials.Permissions;

namespace RenleLia.Views
{
    public partial class DashboardPage : ContentPage
    {
        /// <summary>
        /// Turned true at the end of the spin in AnimateHeartFromBackground, so that block runs at
        /// most once per page instance.
        /// </summary>
        bool spinHeartOnce;
        List<Gig> rockClubBookedGigs;
        bool firstLoad;

        /// <summary>
        /// loadGigs replaces both collections with new instances rather than changing their
        /// contents.
        /// </summary>
        ObservableCollection<Gig> _gigs = new ObservableCollection<Gig>();
        ObservableCollection<Gig> _upcomingGigs = new ObservableCollection<Gig>();
        /// <summary>
        /// Null until set; gigTonightTapped ignores taps while it is null.
        /// </summary>
        Gig _gigTonight;
        /// <summary>
        /// Resolved once when the page is created; every data call on this page goes through it.
        /// </summary>
        ISDKInterface _sdk = DependencyService.Get<ISDKInterface>();

        /// <summary>
        /// These controls are created and assigned in InitializeComponent below, not loaded from
        /// markup.
        /// </summary>
        private StackLayout MainStack;
        private StackLayout GotToMessagesStack;
        private Frame UnreadMessagesCountFrame;
        private Label UnreadMessagesCountLabel;
        private StackLayout NotificationBellStack;
        private Image Icon;
        private Frame NotificationCountFrame;
        private Label NotificationCountLabel;
        private Label HelloLabel;
        private RefreshView DashboardRefreshView;
        private StackLayout UpcomingStack;
        private Label UpcomingGigsLabel;
        private StackLayout UsersUpcomingGigs;
        private Frame RenleLiaComedyFestival;
        private Label GigTonightLabel;
        private Frame GigTonight;
        private Image GigTonightImage;
        private Frame GigTonightDayPlaceholder;
        private Frame GigTonightMonthPlaceholder;
        private Label GigTonightDay;
        private Label GigTonightMonth;
        private Frame GigTonightNamePlaceholder;
        private Frame GigTonightTimePlaceholder;
        private Label GigTonightName;
        private Label GigTonightTime;

        public DashboardPage()
        {
            // Must run first, since OnAppearing and every handler use the control fields it
            // assigns.
            InitializeComponent();
            // Runs after InitializeComponent, so this resource color is the last value given to
            // BackgroundColor; the ResourceDictionary indexer throws if the key is absent.
            BackgroundColor = (Color)Application.Current.Resources["Background"];
            firstLoad = true;

            this.Padding = 0;
        }

        /// <summary>
        /// Local helpers apply light and dark color pairs. On the tonight card, gray placeholder
        /// frames start visible while the real labels start hidden with sample text.
        /// </summary>
        private void InitializeComponent()
        {
            Color unreadRed = Color.FromHex("#F33A3A");
            Color placeholderGray = Color.FromHex("#E3E3E3");
            Color mutedGray = Color.FromHex("#B3B3B3");
            Color accentOrange = Color.FromHex("#FF7A1D");

            void SetThemeTextColor(Label label) =>
                label.SetAppThemeColor(Label.TextColorProperty, Color.FromHex("#323232"), Color.FromHex("#c2c6cb"));

            void SetCardBackground(Frame frame) =>
                frame.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex("#FFFFFF"), Color.FromHex("#303236"));

            void SetCardColors(Frame frame)
            {
                SetCardBackground(frame);
                frame.SetAppThemeColor(Frame.BorderColorProperty, Color.FromHex("#E3E3E3"), Color.FromHex("#919599"));
            }

            Padding = 0;
            this.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex("#FFFFFF"), Color.FromHex("#282a2f"));

            // Header: title, search, messages and notification bell.
            var dashboardLabel = new Label
            {
                Text = "Dashboard",
                Padding = new Thickness(20, 0, 20, 0),
                FontSize = 30,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            dashboardLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromHex("#000000"), Color.FromHex("#c2c6cb"));

            var searchButton = new ImageButton
            {
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                WidthRequest = 22,
                HeightRequest = 22,
                Margin = new Thickness(0),
                IsOpaque = true
            };
            searchButton.SetOnAppTheme<ImageSource>(ImageButton.SourceProperty, "feather/search.png", "feather/searchDarkMode.png");
            searchButton.Clicked += goToSearch;

            var messagesButton = new ImageButton
            {
                Aspect = Aspect.AspectFit,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.End,
                HeightRequest = 26,
                WidthRequest = 26,
                Margin = new Thickness(8, 3, 11, 0),
                Rotation = 20,
                IsOpaque = true
            };
            messagesButton.SetOnAppTheme<ImageSource>(ImageButton.SourceProperty, "message.png", "messageDarkMode.png");
            messagesButton.Clicked += gotToMessagesPage;

            UnreadMessagesCountLabel = new Label
            {
                Text = "0",
                FontSize = 10,
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };

            UnreadMessagesCountFrame = new Frame
            {
                IsVisible = false,
                HasShadow = false,
                Padding = 0,
                Margin = new Thickness(20, -30, 0, 0),
                CornerRadius = 9,
                WidthRequest = 18,
                HeightRequest = 18,
                BackgroundColor = unreadRed,
                HorizontalOptions = LayoutOptions.Center,
                Content = UnreadMessagesCountLabel
            };
            var unreadMessagesTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            unreadMessagesTap.Tapped += gotToMessagesPage;
            UnreadMessagesCountFrame.GestureRecognizers.Add(unreadMessagesTap);

            GotToMessagesStack = new StackLayout
            {
                Spacing = 0,
                Children = { messagesButton, UnreadMessagesCountFrame }
            };

            Icon = new Image
            {
                Source = "RenleLiaIcon512Transparent.png",
                WidthRequest = 42,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Aspect = Aspect.Fill,
                IsOpaque = true
            };

            var iconFrame = new Frame
            {
                HasShadow = false,
                Padding = 0,
                WidthRequest = 42,
                HeightRequest = 42,
                CornerRadius = 10,
                Content = Icon
            };
            iconFrame.SetDynamicResource(VisualElement.BackgroundColorProperty, "Primary");

            NotificationCountLabel = new Label
            {
                TextColor = Color.White,
                FontSize = 10,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center
            };

            NotificationCountFrame = new Frame
            {
                Margin = new Thickness(0, -55, -7, 0),
                HorizontalOptions = LayoutOptions.End,
                BackgroundColor = unreadRed,
                HasShadow = false,
                Padding = 0,
                WidthRequest = 18,
                HeightRequest = 18,
                CornerRadius = 9,
                IsVisible = false,
                Content = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    Children = { NotificationCountLabel }
                }
            };

            NotificationBellStack = new StackLayout
            {
                WidthRequest = 42,
                HeightRequest = 42,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.End,
                Margin = new Thickness(0, -5, 21, 0),
                Children = { iconFrame, NotificationCountFrame }
            };
            var notificationsTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            notificationsTap.Tapped += LaunchNotificationsPage;
            NotificationBellStack.GestureRecognizers.Add(notificationsTap);

            var headerStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { dashboardLabel, searchButton, GotToMessagesStack, NotificationBellStack }
            };

            HelloLabel = new Label
            {
                Text = "Hello",
                TextColor = mutedGray,
                FontAttributes = FontAttributes.Bold,
                FontSize = 14,
                Margin = new Thickness(20, -10, 0, 0)
            };

            // Upcoming gigs.
            UpcomingGigsLabel = new Label
            {
                Text = "Upcoming Gigs",
                FontAttributes = FontAttributes.Bold,
                FontSize = 20,
                Margin = new Thickness(20, 20, 0, 5)
            };
            SetThemeTextColor(UpcomingGigsLabel);

            UsersUpcomingGigs = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(20, 0, 20, 0)
            };

            UpcomingStack = new StackLayout
            {
                Spacing = 0,
                Children =
                {
                    UpcomingGigsLabel,
                    new ScrollView
                    {
                        Orientation = ScrollOrientation.Horizontal,
                        HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
                        Content = UsersUpcomingGigs
                    }
                }
            };

            // Featured festival.
            var featuredLabel = new Label
            {
                Text = "Featured",
                FontAttributes = FontAttributes.Bold,
                FontSize = 20,
                Margin = new Thickness(0, 0, 0, 5)
            };
            SetThemeTextColor(featuredLabel);

            var festivalLogo = new Image
            {
                Source = "FestivalLogoForDashboard.png",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 150,
                Aspect = Aspect.AspectFill,
                IsOpaque = true
            };
            festivalLogo.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex("#F9F9F9"), Color.FromHex("#282a2f"));

            var festivalDatesFrame = new Frame
            {
                HasShadow = false,
                Padding = 0,
                CornerRadius = 12,
                BorderColor = placeholderGray,
                HorizontalOptions = LayoutOptions.Start,
                WidthRequest = 80,
                HeightRequest = 50,
                Margin = new Thickness(15, -40, 0, 0),
                Content = new StackLayout
                {
                    Spacing = 0,
                    VerticalOptions = LayoutOptions.Center,
                    Padding = new Thickness(5, 0, 5, 0),
                    Children =
                    {
                        new Label
                        {
                            Text = "19 - 28",
                            HorizontalTextAlignment = TextAlignment.Center,
                            FontSize = 20,
                            FontAttributes = FontAttributes.Bold,
                            TextColor = accentOrange
                        },
                        new Label
                        {
                            Text = "Jul",
                            HorizontalTextAlignment = TextAlignment.Center,
                            FontSize = 12,
                            TextColor = mutedGray
                        }
                    }
                }
            };
            SetCardBackground(festivalDatesFrame);

            var festivalNameLabel = new Label
            {
                Text = "RenleLia Comedy Festival",
                FontSize = 22,
                FontAttributes = FontAttributes.Bold
            };
            SetThemeTextColor(festivalNameLabel);

            var registerShowButton = new Button
            {
                Text = "Register Your Show!",
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.EndAndExpand,
                CornerRadius = 0
            };
            registerShowButton.SetDynamicResource(VisualElement.BackgroundColorProperty, "Primary");
            registerShowButton.Clicked += RegisterComedyFestivalShow;

            RenleLiaComedyFestival = new Frame
            {
                HasShadow = false,
                Padding = 0,
                CornerRadius = 12,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 250,
                IsClippedToBounds = true,
                Content = new StackLayout
                {
                    Children =
                    {
                        festivalLogo,
                        festivalDatesFrame,
                        new StackLayout
                        {
                            Padding = new Thickness(15, 0, 15, 0),
                            Children = { festivalNameLabel }
                        },
                        registerShowButton
                    }
                }
            };
            SetCardColors(RenleLiaComedyFestival);
            var festivalTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            festivalTap.Tapped += RegisterComedyFestivalShow;
            RenleLiaComedyFestival.GestureRecognizers.Add(festivalTap);

            var featuredStack = new StackLayout
            {
                Spacing = 0,
                Padding = new Thickness(20, 20, 20, 0),
                Children = { featuredLabel, RenleLiaComedyFestival }
            };

            // Tonight's gig, shown with placeholders until loaded.
            GigTonightLabel = new Label
            {
                Text = "Tonight",
                FontAttributes = FontAttributes.Bold,
                FontSize = 20,
                Margin = new Thickness(20, 20, 0, 5)
            };
            SetThemeTextColor(GigTonightLabel);

            GigTonightImage = new Image
            {
                BackgroundColor = placeholderGray,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 140,
                Aspect = Aspect.AspectFill,
                IsOpaque = true
            };

            GigTonightDayPlaceholder = new Frame
            {
                HasShadow = false,
                Padding = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 10,
                BackgroundColor = placeholderGray,
                CornerRadius = 0,
                Margin = new Thickness(0, 0, 0, 5)
            };

            GigTonightMonthPlaceholder = new Frame
            {
                HasShadow = false,
                Padding = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 10,
                BackgroundColor = placeholderGray,
                CornerRadius = 0
            };

            GigTonightDay = new Label
            {
                Text = "02",
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = 20,
                FontAttributes = FontAttributes.Bold,
                TextColor = accentOrange,
                IsVisible = false
            };

            GigTonightMonth = new Label
            {
                Text = "Dec",
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = 12,
                TextColor = mutedGray,
                IsVisible = false
            };

            var gigTonightDateFrame = new Frame
            {
                HasShadow = false,
                Padding = 0,
                CornerRadius = 12,
                BorderColor = placeholderGray,
                HorizontalOptions = LayoutOptions.Start,
                WidthRequest = 50,
                HeightRequest = 50,
                Margin = new Thickness(15, -40, 0, 0),
                Content = new StackLayout
                {
                    Spacing = 0,
                    VerticalOptions = LayoutOptions.Center,
                    Padding = new Thickness(5, 0, 5, 0),
                    Children = { GigTonightDayPlaceholder, GigTonightMonthPlaceholder, GigTonightDay, GigTonightMonth }
                }
            };
            SetCardBackground(gigTonightDateFrame);

            GigTonightNamePlaceholder = new Frame
            {
                HasShadow = false,
                Padding = 0,
                HorizontalOptions = LayoutOptions.Start,
                WidthRequest = 240,
                HeightRequest = 20,
                BackgroundColor = placeholderGray,
                CornerRadius = 0,
                Margin = new Thickness(0, 0, 0, 5)
            };

            GigTonightTimePlaceholder = new Frame
            {
                HasShadow = false,
                Padding = 0,
                HorizontalOptions = LayoutOptions.Start,
                WidthRequest = 150,
                HeightRequest = 20,
                BackgroundColor = placeholderGray,
                CornerRadius = 0,
                Margin = new Thickness(0, 0, 0, 5)
            };

            GigTonightName = new Label
            {
                Text = "Sample Comedy Night",
                FontSize = 22,
                FontAttributes = FontAttributes.Bold,
                IsVisible = false
            };
            SetThemeTextColor(GigTonightName);

            GigTonightTime = new Label
            {
                Text = "20:00 - 22:00",
                FontSize = 16,
                TextColor = mutedGray,
                IsVisible = false
            };

            GigTonight = new Frame
            {
                HasShadow = false,
                Padding = 0,
                CornerRadius = 12,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 250,
                IsClippedToBounds = true,
                Content = new StackLayout
                {
                    Children =
                    {
                        GigTonightImage,
                        gigTonightDateFrame,
                        new StackLayout
                        {
                            Padding = new Thickness(15, 0, 15, 0),
                            Children = { GigTonightNamePlaceholder, GigTonightTimePlaceholder, GigTonightName, GigTonightTime }
                        }
                    }
                }
            };
            SetCardColors(GigTonight);
            var gigTonightTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            gigTonightTap.Tapped += gigTonightTapped;
            GigTonight.GestureRecognizers.Add(gigTonightTap);

            var gigTonightStack = new StackLayout
            {
                Spacing = 0,
                Padding = new Thickness(20, 0, 20, 0),
                Children = { GigTonight }
            };

            // Invite friends.
            var inviteTitleLabel = new Label
            {
                Text = "Invite your friends to RenleLia",
                FontAttributes = FontAttributes.Bold,
                FontSize = 16
            };
            SetThemeTextColor(inviteTitleLabel);

            var inviteTextLabel = new Label
            {
                Text = "RenleLia is the best way to find gigs, book spots and buy tickets. Invite your friends today!",
                FontSize = 14,
                Margin = new Thickness(0, 5, 0, 5)
            };
            SetThemeTextColor(inviteTextLabel);

            var inviteButton = new Button
            {
                Text = "Invite Friends",
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(0, 0, 0, 10)
            };
            inviteButton.SetDynamicResource(VisualElement.BackgroundColorProperty, "Primary");
            inviteButton.Clicked += InviteFriendsToRenleLia;

            var inviteStack = new StackLayout
            {
                Padding = new Thickness(20, 20, 20, 0),
                Children = { inviteTitleLabel, inviteTextLabel, inviteButton }
            };

            DashboardRefreshView = new RefreshView
            {
                Padding = 0,
                Content = new ScrollView
                {
                    VerticalScrollBarVisibility = ScrollBarVisibility.Never,
                    Content = new StackLayout
                    {
                        Spacing = 0,
                        Children = { UpcomingStack, featuredStack, GigTonightLabel, gigTonightStack, inviteStack }
                    }
                }
            };
            DashboardRefreshView.Refreshing += updateGigs;

            MainStack = new StackLayout
            {
                Children = { headerStack, HelloLabel, DashboardRefreshView }
            };

            Content = MainStack;
        }

        public void gotToSearch(object sender, EventArgs e)
        {
            // Forwards to goToSearch, so both open the same modal search page.
            goToSearch(sender, e);
        }

        public async void gotToMessagesPage(object sender, EventArgs e)
        {
            // Wired both to the messages button and to a tap on the unread badge.
            await Navigation.PushAsync(new ChatRooms());
        }

        async void updateGigs(object sender, EventArgs e)
        {
            // Only DashboardRefreshView is wired to this handler. The spinner stays on for the
            // whole load.
            RefreshView refresh = sender as RefreshView;
            refresh.IsRefreshing = true;
            await loadGigs();
            refresh.IsRefreshing = false;
        }

        /// <summary>
        /// The app's upcoming gigs (as on UpcomingGigsPage) and the user's own upcoming gigs feed
        /// the gig tonight card.
        /// </summary>
        async Task loadGigs()
        {
            // The two fetches run one after the other, and the tonight values load only after both
            // collections are replaced.
            _gigs = await _sdk.getUpcomingGigs();
            _upcomingGigs = await _sdk.getUpcomingAcceptedAndCreatedGigs();
            await LoadGigTonightValuesAsync();
        }

        /// <summary>
        /// Fills the badges as UpcomingGigsPage does, the greeting and the gig tonight card.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            HelloLabel.Text = "Hello " + GlobalUser.FirstName;
            // Any failure here hides the badge without telling the user. A count of 0 hides it, 3
            // shows "3", and a null result leaves the badge as it was.
            try
            {
                NotificationCount nCount = await _sdk.undreadNotificationCountForUser(GlobalUser.Id);
                if (nCount != null)
                {
                    NotificationCountFrame.IsVisible = nCount.notifications > 0;
                    NotificationCountLabel.Text = nCount.notifications.ToString();
                }
            }
            catch (Exception)
            {
                NotificationCountFrame.IsVisible = false;
            }
            // Unlike the notification count, a failure here shows the exception text in an alert
            // before loading continues.
            try
            {
                UnreadMessagesCount unreadMessagesCount = await _sdk.getUnreadMessagesCountForUser(GlobalUser.Id);
                UnreadMessagesCountFrame.IsVisible = unreadMessagesCount.UnreadMessageCount > 0;
                UnreadMessagesCountLabel.Text = unreadMessagesCount.UnreadMessageCount.ToString();
            }
            catch (Exception e)
            {
                await DisplayAlert("Exception", e.ToString(), "Ok");
            }
            // Gigs reload on every appearance, after both badge lookups.
            await loadGigs();
        }

        async void goToSearch(System.Object sender, System.EventArgs e)
        {
            // Bar colors are chosen from the theme in effect when the page is pushed.
            await Navigation.PushModalAsync(new NavigationPage(new SearchPage())
            {
                BarBackgroundColor = AppInfo.RequestedTheme == AppTheme.Dark ? Color.FromHex("282a2f") : Color.White,
                BarTextColor = AppInfo.RequestedTheme == AppTheme.Dark ? Color.FromHex("c2c6cb") : Color.Black
            });
        }

        // Launch the NotificationsPage.
        async void LaunchNotificationsPage(System.Object sender, System.EventArgs e)
        {
            await Navigation.PushModalAsync(new NotificationsPage());
        }

        async void RegisterComedyFestivalShow(System.Object sender, System.EventArgs e)
        {
            // Reached from both the register button and a tap anywhere on the festival card.
            await Navigation.PushAsync(new ComedyFestivalRegistrationPage());
        }

        async void InviteFriendsToRenleLia(object sender, EventArgs e)
        {
            // Copy url string to client's clipboard for quicker access to foster virality.
            Clipboard.SetTextAsync("https://shop.example/products/app");

            // Inserted at the end of the referral query in the share text below.
            int inviteFriendCampaign = 665; // Referral ID appended to the invite URL.

            string contentToShare = $"Party with RenleLia: The comedy show funding and producing platform! Download RenleLia here: itms://itunes.apple.com/us/app/apple-store/id0000000000?mt=8http://referrals.example/?r=women-of-comedy_invite_{inviteFriendCampaign}\n \n---\nFree Premium Popcorn Popper Sale Today!!!!\nhttps://shop.example/products/popcorn-popper\n";

            List<string> imagesToShare = new List<string>() { "invite_friends_to_renlelia_compressed.png " };

            // Opens the platform share sheet with the text and title only.
            await Share.RequestAsync(new ShareTextRequest { Text = contentToShare, Title = "Invite Friends To RenleLia" });
        }

        async void gigTonightTapped(System.Object sender, System.EventArgs e)
        {
            if (_gigTonight != null)
            {
                await Navigation.PushAsync(new GigPage(true, _gigTonight, false));
            }
        }

        async void AnimateHeartFromBackground()
        {
            // The three steps give a 700 ms pulse (350 + 150 + 200).
            await UpcomingStack.ScaleTo(1.1, 350, Easing.SinOut); // Step 1: Scale upwards.
            await UpcomingStack.ScaleTo(0.96, 150, Easing.SinInOut); // Step 2: Scale downwards.
            await UpcomingStack.ScaleTo(1, 200, Easing.SinInOut); // Step 3: Return to native scale.


            // Grab the user's attention once with a spin.
            if (spinHeartOnce == false)
            {
                // RotateXTo takes absolute angles, so the later call to 720 turns one more full
                // circle. The flag is set only after the final 8000 ms delay, so calls during the
                // roughly 12.9 s sequence still enter this block.
                await UpcomingStack.RotateXTo(360, 750);
                await UpcomingStack.TranslateTo(70, 0, 650);
                await Task.Delay(2000);
                await UpcomingStack.RotateXTo(720, 1500, Easing.SinInOut);
                await Task.Delay(8000);
                spinHeartOnce = true; // The spin only runs once.
            }


        }
    }
}
