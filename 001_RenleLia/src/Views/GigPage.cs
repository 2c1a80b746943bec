/*
 * Builds the gig detail page's whole view tree in code: a cover-image header with back and edit
 * controls laid over it, a rounded tab frame holding a scrolling details column, and a ticket bar
 * pinned at the bottom. The fields keep references to the labels, stacks and buttons that the rest
 * of the class fills, shows or hides. Taps and clicks go to the class's handler methods. Icon
 * tiles come from CreateIconFrame, which follows the app theme as it changes.
 */
using FFImageLoading.Forms;
using RenleLia.Custom;
using Xam.Plugin.TabView;
using Xamarin.Forms;

namespace RenleLia.Views
{
    public partial class GigPage : ContentPage
    {
        private CachedImage EventImage;
        private Button EditGigButton;
        private Label TitleLabel;
        private AdMobView adSection;
        private Label DateLabel;
        private Label TimeLabel;
        private StackLayout DateTimeStack;
        private Label Sl1Label;
        private Label AddressLabel;
        private StackLayout AddressStack;
        private Label MCLabel;
        private StackLayout MCStack;
        private Button AddBringNameButton;
        private Label BringerNameLabel;
        private StackLayout AddBringNameStack;
        /// <summary>
        /// StatusLabel, SpotsActivityIndicator, GigCancelledLabel, AddBringNameStack,
        /// CancelGigButton and TicketButtonStack all start hidden.
        /// </summary>
        private Label StatusLabel;
        private ActivityIndicator SpotsActivityIndicator;
        private StackLayout Spots;
        private Label GigCancelledLabel;
        private Label DescriptionLabel;
        private StackLayout AboutStack;
        private Image ComedyClubCover;
        private Label ComedyClubName;
        private Label ComedyClubCity;
        private Button CancelGigButton;
        private Button RunningOrderButton;
        private TabViewControl TabView;
        private Label FirstTicketPrice;
        private Label FirstTicketTitle;
        private StackLayout TicketButtonStack;

        /// <summary>
        /// Negative margins create the overlaps: the top bar is pulled 250 up onto the 300-high
        /// image, and the content frame is pulled 30 up so its rounded corners sit over the image.
        /// </summary>
        private void InitializeComponent()
        {
            var accentColor = Color.FromHex("#FF7A1D");
            var cancelColor = Color.FromHex("#E74C3C");
            var lightText = Color.FromHex("#000000");
            var darkText = Color.FromHex("#c2c6cb");
            var clubText = Color.FromHex("#323232");

            NavigationPage.SetHasNavigationBar(this, false);
            this.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex("#F9F9F9"), Color.FromHex("#282a2f"));

            // Header with cover image, back button and edit button
            EventImage = new CachedImage
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                Aspect = Aspect.AspectFill,
                HeightRequest = 300,
                DownsampleToViewSize = true,
                Source = "renleliaBackgroundSmall.png",
                BackgroundColor = accentColor,
                IsOpaque = true
            };

            var backButtonTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            backButtonTap.Tapped += backButtonTappedd;

            var backButtonFrame = new Frame
            {
                BackgroundColor = Color.White,
                HasShadow = false,
                Padding = new Thickness(0),
                WidthRequest = 40,
                HeightRequest = 40,
                CornerRadius = 20,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                BorderColor = Color.Black,
                Content = new Image
                {
                    Source = "feather/arrowLeft.png",
                    WidthRequest = 20,
                    HeightRequest = 20,
                    HorizontalOptions = LayoutOptions.Center
                }
            };
            backButtonFrame.GestureRecognizers.Add(backButtonTap);

            EditGigButton = new Button
            {
                Text = "Edit",
                TextColor = Color.White,
                BackgroundColor = Color.FromHex("#007BFF"),
                WidthRequest = 60,
                HeightRequest = 30,
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.End
            };
            EditGigButton.Clicked += editGig;

            var topBar = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0, -250, 0, 0),
                VerticalOptions = LayoutOptions.Start,
                Padding = new Thickness(20, 0, 20, 0),
                Children = { backButtonFrame, EditGigButton }
            };

            var headerStack = new StackLayout
            {
                Spacing = 0,
                HeightRequest = 300,
                Children = { EventImage, topBar }
            };

            // Title and ad
            TitleLabel = new Label
            {
                FontSize = 20,
                FontAttributes = FontAttributes.Bold
            };
            TitleLabel.SetAppThemeColor(Label.TextColorProperty, lightText, darkText);

            adSection = new AdMobView { HeightRequest = 60 };
            adSection.SetOnAppTheme<Brush>(VisualElement.BackgroundProperty,
                new SolidColorBrush(Color.FromHex("#F9F9F9")),
                new SolidColorBrush(Color.FromHex("#303236")));

            var adContainer = new StackLayout
            {
                Spacing = 0,
                HeightRequest = 60,
                Margin = new Thickness(0, 10, 0, 0),
                Children = { adSection }
            };

            // Date and time
            DateLabel = new Label { FontSize = 14 };
            DateLabel.SetAppThemeColor(Label.TextColorProperty, lightText, darkText);

            TimeLabel = new Label { FontSize = 13 };
            TimeLabel.SetAppThemeColor(Label.TextColorProperty, lightText, darkText);

            DateTimeStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0, 10, 0, 0),
                Children =
                {
                    CreateIconFrame("feather/calendar.png"),
                    new StackLayout
                    {
                        Spacing = 0,
                        Margin = new Thickness(10, 10, 0, 0),
                        Children = { DateLabel, TimeLabel }
                    }
                }
            };

            // Address
            Sl1Label = new Label { FontSize = 14 };
            Sl1Label.SetAppThemeColor(Label.TextColorProperty, lightText, darkText);

            AddressLabel = new Label { FontSize = 13 };
            AddressLabel.SetAppThemeColor(Label.TextColorProperty, lightText, darkText);

            var addressTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            addressTap.Tapped += openMap;

            AddressStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0, 10, 0, 0),
                Children =
                {
                    CreateIconFrame("feather/compass.png"),
                    new StackLayout
                    {
                        Spacing = 0,
                        Margin = new Thickness(10, 10, 0, 0),
                        Children = { Sl1Label, AddressLabel }
                    }
                }
            };
            AddressStack.GestureRecognizers.Add(addressTap);

            // MC
            MCLabel = new Label
            {
                FontSize = 14,
                Margin = new Thickness(10, 10, 0, 0)
            };
            MCLabel.SetAppThemeColor(Label.TextColorProperty, lightText, darkText);

            var mcTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            mcTap.Tapped += showMcProfile;
            MCLabel.GestureRecognizers.Add(mcTap);

            MCStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0, 10, 0, 10),
                Children = { CreateIconFrame("feather/microphone.png"), MCLabel }
            };

            var infoStack = new StackLayout
            {
                Children = { DateTimeStack, AddressStack, MCStack }
            };

            // Bringer name
            AddBringNameButton = new Button
            {
                Text = "Add Bringer Name",
                HorizontalOptions = LayoutOptions.Start,
                BackgroundColor = Color.Transparent,
                TextColor = Color.FromHex("#006EE6"),
                VerticalOptions = LayoutOptions.Center
            };
            AddBringNameButton.Clicked += addBringerName;

            BringerNameLabel = new Label
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 14
            };
            BringerNameLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromHex("#B3B3B3"), darkText);

            AddBringNameStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                IsVisible = false,
                Children = { AddBringNameButton, BringerNameLabel }
            };

            // Status, spots and cancellation
            StatusLabel = new Label
            {
                FontSize = 15,
                IsVisible = false
            };

            SpotsActivityIndicator = new ActivityIndicator
            {
                IsEnabled = true,
                IsRunning = true,
                IsVisible = false
            };

            Spots = new StackLayout { Margin = new Thickness(0, 10, 0, 30) };

            GigCancelledLabel = new Label
            {
                Text = "Gig Cancelled!",
                BackgroundColor = cancelColor,
                TextColor = Color.White,
                Margin = new Thickness(0, 20, 0, 30),
                Padding = new Thickness(0, 10, 0, 10),
                HorizontalTextAlignment = TextAlignment.Center,
                IsVisible = false
            };

            // About
            var aboutHeader = new Label
            {
                Text = "About",
                FontSize = 18,
                FontAttributes = FontAttributes.Bold
            };
            aboutHeader.SetAppThemeColor(Label.TextColorProperty, lightText, darkText);

            DescriptionLabel = new Label
            {
                FontSize = 14,
                Margin = new Thickness(0, 5, 0, 0)
            };
            DescriptionLabel.SetAppThemeColor(Label.TextColorProperty, lightText, darkText);

            AboutStack = new StackLayout
            {
                Spacing = 0,
                Margin = new Thickness(0),
                Children = { aboutHeader, DescriptionLabel }
            };

            // Comedy club card
            var clubHeader = new Label
            {
                Text = "Comedy Club",
                FontSize = 18,
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(0, 0, 0, 10)
            };
            clubHeader.SetAppThemeColor(Label.TextColorProperty, clubText, darkText);

            ComedyClubCover = new Image
            {
                Source = "renleliaBackgroundSmall.png",
                Aspect = Aspect.AspectFill,
                VerticalOptions = LayoutOptions.Center,
                IsOpaque = true
            };

            var coverStack = new StackLayout
            {
                BackgroundColor = accentColor,
                HeightRequest = 170,
                IsClippedToBounds = true,
                Children = { ComedyClubCover }
            };

            ComedyClubName = new Label
            {
                Text = "Comedy Club Name",
                FontAttributes = FontAttributes.Bold
            };
            ComedyClubName.SetAppThemeColor(Label.TextColorProperty, clubText, darkText);

            ComedyClubCity = new Label();
            ComedyClubCity.SetAppThemeColor(Label.TextColorProperty, clubText, darkText);

            var clubInfoStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.EndAndExpand,
                Margin = new Thickness(0, 0, 0, 30),
                Padding = new Thickness(10),
                Children = { ComedyClubName, ComedyClubCity }
            };

            var clubTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            clubTap.Tapped += goToComedyClub;

            var clubFrame = new Frame
            {
                HasShadow = true,
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 300,
                CornerRadius = 15,
                IsClippedToBounds = true,
                Content = new StackLayout
                {
                    Spacing = 0,
                    Children = { coverStack, clubInfoStack }
                }
            };
            clubFrame.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex("#FFFFFF"), Color.FromHex("#303236"));
            clubFrame.GestureRecognizers.Add(clubTap);

            var clubSection = new StackLayout
            {
                Padding = new Thickness(0, 20, 0, 0),
                Children =
                {
                    clubHeader,
                    new StackLayout
                    {
                        Padding = new Thickness(10, 20, 10, 20),
                        Children = { clubFrame }
                    }
                }
            };

            // Cancel button
            CancelGigButton = new Button
            {
                Text = "Cancel Gig",
                BackgroundColor = cancelColor,
                TextColor = Color.White,
                Margin = new Thickness(10, 0, 10, 20),
                IsVisible = false
            };
            CancelGigButton.Clicked += cancelGig;

            RunningOrderButton = new Button
            {
                Text = "Running Order",
                TextColor = Color.White,
                Margin = new Thickness(10, 0, 10, 20)
            };
            RunningOrderButton.SetDynamicResource(VisualElement.BackgroundColorProperty, "Primary");
            RunningOrderButton.Clicked += goToRunningOrder;

            var detailsStack = new StackLayout
            {
                Spacing = 0,
                Margin = new Thickness(0, 20, 0, 0),
                Children =
                {
                    TitleLabel,
                    adContainer,
                    infoStack,
                    AddBringNameStack,
                    StatusLabel,
                    SpotsActivityIndicator,
                    Spots,
                    GigCancelledLabel,
                    AboutStack,
                    clubSection,
                    RunningOrderButton,
                    CancelGigButton
                }
            };

            var detailsScroll = new ScrollView
            {
                VerticalScrollBarVisibility = ScrollBarVisibility.Never,
                Padding = new Thickness(20, 0, 20, 0),
                Content = detailsStack
            };

            var detailsTab = new TabItem
            {
                HeaderText = "Details",
                HeaderIconSize = 18,
                Content = detailsScroll
            };

            TabView = new TabViewControl
            {
                HeaderBackgroundColor = Color.Transparent,
                HeaderSelectionUnderlineColor = accentColor,
                HeaderTabTextColor = accentColor,
                HeaderTabTextFontSize = 12
            };
            TabView.ItemSource.Add(detailsTab);

            var contentFrame = new Frame
            {
                Padding = new Thickness(0, 10, 0, -20),
                Margin = new Thickness(0, -30, 0, 0),
                HasShadow = false,
                CornerRadius = 30,
                VerticalOptions = LayoutOptions.FillAndExpand,
                IsClippedToBounds = true,
                Content = TabView
            };
            contentFrame.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex("#F9F9F9"), Color.FromHex("#282a2f"));

            // Ticket bar
            var divider = new Frame
            {
                HeightRequest = 1,
                CornerRadius = 0,
                BackgroundColor = Color.FromHex("#B3B3B3"),
                HasShadow = false,
                Padding = new Thickness(0)
            };
            Grid.SetRow(divider, 0);

            FirstTicketPrice = new Label { Text = "£0" };
            FirstTicketTitle = new Label
            {
                Text = "General Admission",
                FontSize = 12
            };

            var priceStack = new StackLayout
            {
                Spacing = 0,
                Margin = new Thickness(20, 0, 0, 0),
                Children = { FirstTicketPrice, FirstTicketTitle }
            };
            Grid.SetColumn(priceStack, 0);
            Grid.SetRow(priceStack, 1);

            var ticketsButton = new Button
            {
                Text = "Tickets",
                TextColor = Color.White,
                Margin = new Thickness(0, 0, 20, 0)
            };
            ticketsButton.SetDynamicResource(VisualElement.BackgroundColorProperty, "Primary");
            ticketsButton.Clicked += goToPurchaseTickets;
            Grid.SetColumn(ticketsButton, 1);
            Grid.SetRow(ticketsButton, 1);

            var ticketGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(1) },
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(140) },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };
            ticketGrid.Children.Add(priceStack);
            ticketGrid.Children.Add(ticketsButton);

            TicketButtonStack = new StackLayout
            {
                Spacing = 0,
                BackgroundColor = Color.White,
                IsVisible = false,
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(0),
                HeightRequest = 80,
                Padding = new Thickness(0),
                Children = { divider, ticketGrid }
            };

            Content = new StackLayout
            {
                Spacing = 0,
                Children = { headerStack, contentFrame, TicketButtonStack }
            };
        }

        private static Frame CreateIconFrame(string iconSource)
        {
            var frame = new Frame
            {
                Padding = new Thickness(0),
                HasShadow = false,
                WidthRequest = 35,
                HeightRequest = 35,
                CornerRadius = 12,
                VerticalOptions = LayoutOptions.Start,
                Content = new StackLayout
                {
                    Spacing = 0,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    WidthRequest = 20,
                    HeightRequest = 20,
                    Children =
                    {
                        new Image
                        {
                            Source = iconSource,
                            WidthRequest = 20,
                            HorizontalOptions = LayoutOptions.CenterAndExpand,
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                            IsOpaque = true
                        }
                    }
                }
            };
            // In dark theme the tile gets a fixed #303236. Otherwise it tracks the
            // "PrimaryColorOpaic" resource, so changing that resource restyles every tile.
            SetThemedResourceColor(frame, VisualElement.BackgroundColorProperty, "PrimaryColorOpaic", Color.FromHex("#303236"));
            return frame;
        }

        private static void SetThemedResourceColor(Element target, BindableProperty property, string lightResourceKey, Color dark)
        {
            void Apply()
            {
                // The theme is read each time Apply runs. A null Application.Current counts as the
                // light theme.
                if (Application.Current?.RequestedTheme == OSAppTheme.Dark)
                    target.SetValue(property, dark);
                else
                    target.SetDynamicResource(property, lightResourceKey);
            }

            Apply();
            // Each call adds one handler, so the application's event keeps a reference to every
            // tile created this way.
            if (Application.Current != null)
                Application.Current.RequestedThemeChanged += (sender, e) => Apply();
        }
    }
}
