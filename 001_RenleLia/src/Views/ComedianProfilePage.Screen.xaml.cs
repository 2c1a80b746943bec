/*
 * Builds the comedian profile screen in code: a header with a round avatar and name, four count
 * columns, Follow and Message buttons, a bio, a performance link, tags, social icons, and a
 * three-tab view for posts, images and gigs. The constructor runs InitializeComponent, which
 * creates every control, stores the ones other members need in fields, wires events to the class's
 * handler methods and finally sets the page Content. Each tab stacks an empty-state view, a
 * content view and a loading view; at start only the loading view is visible. Post rows come from
 * CreatePostTemplate, whose cells bind by path to each post item.
 */
using RenleLia.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;
using RenleLia.ViewModels;
using Octane.Xamarin.Forms.VideoPlayer;
using FFImageLoading.Forms;
using RenleLia.CustomControls;
using Xam.Plugin.TabView;

namespace RenleLia.Views
{
    [XamlFilePath("Views/Comedians/ComedianProfilePage.xaml")]
    public partial class ComedianProfilePage : ContentPage
    {
        /// <summary>
        /// These element fields are assigned only inside InitializeComponent, so they stay null
        /// until the constructor has run it; code that sets text or visibility on them depends on
        /// that order.
        /// </summary>
        ImageButton CloseButton;
        /// <summary>
        /// Starts with a bundled placeholder image on an orange background, sized 60 by 60 and
        /// clipped to a circle by its frame.
        /// </summary>
        CachedImage ComedianImage;
        Label ComediansName;
        /// <summary>
        /// The four count labels are built by the same local helper and all start with the text
        /// "0".
        /// </summary>
        Label PostCountLabel;
        Label GigsCountLabel;
        Label FollowersCountLabel;
        Label FollowingCountLabel;
        /// <summary>
        /// Despite the name this is a one-row Grid 35 units high with two equal star columns:
        /// Follow in column 0, Message in column 1.
        /// </summary>
        Grid ComedianFollowStack;
        Button ComedianFollowButton;
        Button ComedianMessageButton;
        /// <summary>
        /// Starts hidden and without text.
        /// </summary>
        Label GigsWithRenleLia;
        ScrollView BioScrollView;
        /// <summary>
        /// Set to render its text as HTML, in Helvetica at size 14, inside BioScrollView with both
        /// scroll bars hidden.
        /// </summary>
        SelectableLabel Bio;
        StackLayout PerformanceVideoLinkStack;
        Label PerformanceVideoLinkLabel;
        StackLayout TagsStack;
        /// <summary>
        /// Wrapping row layout for tag views; its parent TagsStack starts hidden, so tags show only
        /// once that stack is made visible.
        /// </summary>
        FlexLayout tags;
        StackLayout InstagramStack;
        StackLayout TwitterStack;
        StackLayout FacebookStack;
        TabViewControl TabViewComedian;
        /// <summary>
        /// NoPosts, ComediansPosts and PostsActivityStack share the posts tab; the first two start
        /// hidden and the activity stack starts visible.
        /// </summary>
        StackLayout NoPosts;
        ListView ComediansPosts;
        StackLayout PostsActivityStack;
        /// <summary>
        /// The images tab follows the same pattern: NoImages hidden, ImagesActivityStack visible,
        /// and the gallery grid empty with three equal star columns and 1-unit spacing.
        /// </summary>
        StackLayout NoImages;
        Grid ComedianImageGalleryGrid;
        StackLayout ImagesActivityStack;
        /// <summary>
        /// Gigs tab trio: NoGigs and GigsList start hidden, ActivityStack starts visible; GigsList
        /// rows come from CreateGigCell and it allows pull-to-refresh.
        /// </summary>
        StackLayout NoGigs;
        ListView GigsList;
        StackLayout ActivityStack;

        public ComedianProfilePage()
        {
            // Every control and event subscription is created here, so nothing in the page can be
            // used before this call returns.
            InitializeComponent();
        }

        /// <summary>
        /// Page content is stacked top to bottom as close button, header, counts, details and tabs.
        /// Light and dark colours are set in pairs through SetAppThemeColor or SetOnAppTheme. The
        /// local createCountStack places each caption and count pair in row 1 and the given column,
        /// giving Posts 0, Gigs 1, Followers 2, Following 3. Only the Followers and Following
        /// stacks get tap recognizers. countsStack's top margin of -15 pulls the counts up toward
        /// the header.
        /// </summary>
        private void InitializeComponent()
        {
            Color primaryTextLight = Color.FromHex("#323232");
            Color primaryTextDark = Color.FromHex("#c2c6cb");
            Color subtleText = Color.FromHex("#B3B3B3");

            this.SetAppThemeColor(BackgroundColorProperty, Color.FromHex("#FFFFFF"), Color.FromHex("#282a2f"));

            CloseButton = new ImageButton
            {
                Aspect = Aspect.AspectFit,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.End,
                WidthRequest = 20,
                HeightRequest = 20
            };
            CloseButton.SetOnAppTheme<ImageSource>(ImageButton.SourceProperty, "close.png", "closeDarkMode.png");
            CloseButton.Clicked += closePage;

            ComedianImage = new CachedImage
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Aspect = Aspect.AspectFill,
                HeightRequest = 60,
                WidthRequest = 60,
                DownsampleToViewSize = true,
                Source = "renleliaBackgroundSmall.png",
                BackgroundColor = Color.FromHex("#FF7A1D")
            };

            Frame profileImageFrame = new Frame
            {
                Padding = new Thickness(0),
                HasShadow = false,
                BorderColor = Color.White,
                WidthRequest = 60,
                HeightRequest = 60,
                CornerRadius = 30,
                IsClippedToBounds = true,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Content = ComedianImage
            };

            ComediansName = new Label
            {
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(5, 0, 0, 0),
                FontSize = 24
            };
            ComediansName.SetAppThemeColor(Label.TextColorProperty, primaryTextLight, primaryTextDark);

            StackLayout headerStack = new StackLayout
            {
                Spacing = 0,
                Padding = new Thickness(20, 0, 0, 0),
                Margin = new Thickness(0),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    profileImageFrame,
                    new StackLayout
                    {
                        VerticalOptions = LayoutOptions.Center,
                        Children = { ComediansName }
                    }
                }
            };

            Label createCountLabel()
            {
                Label countLabel = new Label
                {
                    Text = "0",
                    HorizontalTextAlignment = TextAlignment.Center,
                    FontAttributes = FontAttributes.Bold
                };
                countLabel.SetAppThemeColor(Label.TextColorProperty, primaryTextLight, primaryTextDark);
                return countLabel;
            }

            StackLayout createCountStack(string title, Label countLabel, int column)
            {
                StackLayout countStack = new StackLayout
                {
                    Children =
                    {
                        new Label
                        {
                            Text = title,
                            HorizontalTextAlignment = TextAlignment.Center,
                            FontSize = 12,
                            TextColor = subtleText
                        },
                        countLabel
                    }
                };
                Grid.SetRow(countStack, 1);
                Grid.SetColumn(countStack, column);
                return countStack;
            }

            PostCountLabel = createCountLabel();
            GigsCountLabel = createCountLabel();
            FollowersCountLabel = createCountLabel();
            FollowingCountLabel = createCountLabel();

            StackLayout followersStack = createCountStack("Followers", FollowersCountLabel, 2);
            TapGestureRecognizer followersTap = new TapGestureRecognizer();
            followersTap.Tapped += showFollowers;
            followersStack.GestureRecognizers.Add(followersTap);

            StackLayout followingStack = createCountStack("Following", FollowingCountLabel, 3);
            TapGestureRecognizer followingTap = new TapGestureRecognizer();
            followingTap.Tapped += showFollowing;
            followingStack.GestureRecognizers.Add(followingTap);

            Grid countsGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = 20 }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };
            countsGrid.Children.Add(createCountStack("Posts", PostCountLabel, 0));
            countsGrid.Children.Add(createCountStack("Gigs", GigsCountLabel, 1));
            countsGrid.Children.Add(followersStack);
            countsGrid.Children.Add(followingStack);

            StackLayout countsStack = new StackLayout
            {
                Padding = new Thickness(0, 0, 20, 0),
                Margin = new Thickness(0, -15, 0, 0),
                Children = { countsGrid }
            };

            ComedianFollowButton = new Button
            {
                Text = "Follow",
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold
            };
            ComedianFollowButton.SetDynamicResource(VisualElement.BackgroundColorProperty, "Primary");
            ComedianFollowButton.Clicked += followComedian;
            Grid.SetRow(ComedianFollowButton, 0);
            Grid.SetColumn(ComedianFollowButton, 0);

            ComedianMessageButton = new Button
            {
                BackgroundColor = Color.FromHex("#EFEFEF"),
                Text = "Message",
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold
            };
            ComedianMessageButton.Clicked += messageComedian;
            Grid.SetRow(ComedianMessageButton, 0);
            Grid.SetColumn(ComedianMessageButton, 1);

            ComedianFollowStack = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = 35 }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };
            ComedianFollowStack.Children.Add(ComedianFollowButton);
            ComedianFollowStack.Children.Add(ComedianMessageButton);

            GigsWithRenleLia = new Label
            {
                IsVisible = false,
                FontSize = 14,
                Margin = new Thickness(0, 5, 0, 0)
            };

            Bio = new SelectableLabel
            {
                Margin = new Thickness(0, 5, 0, 0)
            };
            Bio.SetValue(SelectableLabel.TextTypeProperty, TextType.Html);
            Bio.SetAppThemeColor(SelectableLabel.TextColorProperty, primaryTextLight, primaryTextDark);
            Bio.SetValue(SelectableLabel.FontFamilyProperty, "Helvetica");
            Bio.SetValue(SelectableLabel.FontSizeProperty, 14d);

            BioScrollView = new ScrollView
            {
                VerticalScrollBarVisibility = ScrollBarVisibility.Never,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
                IsClippedToBounds = true,
                Content = Bio
            };

            PerformanceVideoLinkLabel = new Label
            {
                FontSize = 14,
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center
            };
            PerformanceVideoLinkLabel.SetDynamicResource(Label.TextColorProperty, "Primary");
            TapGestureRecognizer performanceVideoLinkTap = new TapGestureRecognizer();
            performanceVideoLinkTap.Tapped += launchPerformaceVideoLink;
            PerformanceVideoLinkLabel.GestureRecognizers.Add(performanceVideoLinkTap);

            PerformanceVideoLinkStack = new StackLayout
            {
                Padding = new Thickness(0),
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    new Image
                    {
                        Source = "performanceLinkIcon",
                        WidthRequest = 20,
                        HeightRequest = 20,
                        VerticalOptions = LayoutOptions.Center
                    },
                    PerformanceVideoLinkLabel
                }
            };

            tags = new FlexLayout
            {
                Direction = FlexDirection.Row,
                Wrap = FlexWrap.Wrap,
                AlignItems = FlexAlignItems.Start
            };

            TagsStack = new StackLayout
            {
                Spacing = 0,
                IsVisible = false,
                Padding = new Thickness(0, 5, 0, 5),
                Children = { tags }
            };

            InstagramStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { new Image { Source = "instagram.png", WidthRequest = 20, HeightRequest = 20 } }
            };
            TapGestureRecognizer instagramTap = new TapGestureRecognizer();
            instagramTap.Tapped += launchInstagram;
            InstagramStack.GestureRecognizers.Add(instagramTap);

            TwitterStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(10, 0, 10, 0),
                Children = { new Image { Source = "twitter.png", WidthRequest = 20, HeightRequest = 20 } }
            };
            TapGestureRecognizer twitterTap = new TapGestureRecognizer();
            twitterTap.Tapped += launchTwitter;
            TwitterStack.GestureRecognizers.Add(twitterTap);

            FacebookStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { new Image { Source = "facebook.png", WidthRequest = 20, HeightRequest = 20 } }
            };
            TapGestureRecognizer facebookTap = new TapGestureRecognizer();
            facebookTap.Tapped += launchFacebook;
            FacebookStack.GestureRecognizers.Add(facebookTap);

            StackLayout socialStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0, 10, 0, 0),
                Children = { InstagramStack, TwitterStack, FacebookStack }
            };

            StackLayout detailsStack = new StackLayout
            {
                Spacing = 0,
                Padding = new Thickness(20, 0, 20, 0),
                Margin = new Thickness(0, 15, 0, 0),
                Children =
                {
                    ComedianFollowStack,
                    GigsWithRenleLia,
                    BioScrollView,
                    PerformanceVideoLinkStack,
                    TagsStack,
                    socialStack
                }
            };

            NoPosts = new StackLayout
            {
                Padding = new Thickness(20, 0, 20, 0),
                IsVisible = false,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Children =
                {
                    new Image { Source = "feather/home.png", HorizontalOptions = LayoutOptions.Center },
                    new Label
                    {
                        Text = "No Posts",
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center
                    },
                    new Label
                    {
                        Text = "This comedian has not posted yet, follow them to be notified of their first post.",
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center,
                        FontSize = 12,
                        TextColor = subtleText
                    }
                }
            };

            ComediansPosts = new ListView
            {
                Margin = new Thickness(0, -1, 0, 0),
                IsVisible = false,
                HasUnevenRows = true,
                VerticalOptions = LayoutOptions.FillAndExpand,
                IsPullToRefreshEnabled = false,
                SeparatorVisibility = SeparatorVisibility.None,
                ItemTemplate = CreatePostTemplate()
            };
            ComediansPosts.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex("#FFFFFF"), Color.FromHex("#282a2f"));
            ComediansPosts.ItemSelected += ComediansPosts_ItemSelected;
            ComediansPosts.Refreshing += RefreshGigs;

            PostsActivityStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Children =
                {
                    new ActivityIndicator { IsEnabled = true, IsRunning = true },
                    new Label { Text = "Loading posts...", HorizontalTextAlignment = TextAlignment.Center }
                }
            };

            TabItem postsTab = new TabItem
            {
                HeaderIcon = "feather/home.png",
                HeaderIconSize = 18,
                Content = new StackLayout
                {
                    Spacing = 0,
                    Children = { NoPosts, ComediansPosts, PostsActivityStack }
                }
            };

            NoImages = new StackLayout
            {
                Padding = new Thickness(20, 0, 20, 0),
                IsVisible = false,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    new Image { Source = "feather/image.png", HorizontalOptions = LayoutOptions.Center, WidthRequest = 30 },
                    new Label
                    {
                        Text = "No Images",
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center
                    },
                    new Label
                    {
                        Text = "This comedian has not uploaded any images yet.",
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center,
                        FontSize = 12,
                        TextColor = subtleText
                    }
                }
            };

            ComedianImageGalleryGrid = new Grid
            {
                ColumnSpacing = 1,
                RowSpacing = 1,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };

            ImagesActivityStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Children =
                {
                    new ActivityIndicator { IsEnabled = true, IsRunning = true },
                    new Label { Text = "Loading images...", HorizontalTextAlignment = TextAlignment.Center }
                }
            };

            TabItem imagesTab = new TabItem
            {
                HeaderIcon = "feather/imageTabIcon.png",
                HeaderIconSize = 18,
                Content = new StackLayout
                {
                    Children =
                    {
                        new StackLayout
                        {
                            Margin = new Thickness(0),
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            Children =
                            {
                                NoImages,
                                new ScrollView { Content = ComedianImageGalleryGrid },
                                ImagesActivityStack
                            }
                        }
                    }
                }
            };

            NoGigs = new StackLayout
            {
                Padding = new Thickness(20, 0, 20, 0),
                IsVisible = false,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    new Image { Source = "feather/smile.png", HorizontalOptions = LayoutOptions.Center },
                    new Label
                    {
                        Text = "No Gigs",
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center
                    },
                    new Label
                    {
                        Text = "This comedian has no upcoming gigs.",
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center,
                        FontSize = 12,
                        TextColor = subtleText
                    }
                }
            };

            GigsList = new ListView
            {
                IsVisible = false,
                HasUnevenRows = true,
                VerticalOptions = LayoutOptions.FillAndExpand,
                IsPullToRefreshEnabled = true,
                ItemTemplate = new DataTemplate(CreateGigCell)
            };
            GigsList.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex("#FFFFFF"), Color.FromHex("#282a2f"));
            GigsList.ItemSelected += GigsList_ItemSelected;
            GigsList.Refreshing += RefreshGigs;

            ActivityStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Children =
                {
                    new ActivityIndicator { IsEnabled = true, IsRunning = true },
                    new Label { Text = "Loading upcoming gigs...", HorizontalTextAlignment = TextAlignment.Center }
                }
            };

            TabItem gigsTab = new TabItem
            {
                HeaderIcon = "feather/smile.png",
                HeaderIconSize = 18,
                Content = new StackLayout
                {
                    Children =
                    {
                        new StackLayout
                        {
                            Margin = new Thickness(0),
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            Children = { NoGigs, GigsList, ActivityStack }
                        }
                    }
                }
            };

            TabViewComedian = new TabViewControl
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 5, 0, 0)
            };
            TabViewComedian.SetValue(TabViewControl.HeaderBackgroundColorProperty, Color.Transparent);
            TabViewComedian.SetAppThemeColor(TabViewControl.HeaderSelectionUnderlineColorProperty, Color.FromHex("#000000"), primaryTextDark);
            TabViewComedian.SetAppThemeColor(TabViewControl.HeaderTabTextColorProperty, Color.FromHex("#000000"), primaryTextDark);
            TabViewComedian.SetValue(TabViewControl.HeaderSelectionUnderlineThicknessProperty, 1d);
            TabViewComedian.SetValue(TabViewControl.HeaderTabTextFontSizeProperty, 12d);
            TabViewComedian.ItemSource.Add(postsTab);
            TabViewComedian.ItemSource.Add(imagesTab);
            TabViewComedian.ItemSource.Add(gigsTab);

            Content = new StackLayout
            {
                Spacing = 0,
                Children =
                {
                    CloseButton,
                    headerStack,
                    countsStack,
                    detailsStack,
                    TabViewComedian
                }
            };
        }

        /// <summary>
        /// Returns a template whose factory runs once for each cell the ListView creates, so every
        /// cell gets its own controls, and each binding path resolves against that cell's post
        /// item.
        /// </summary>
        private DataTemplate CreatePostTemplate()
        {
            return new DataTemplate(() =>
            {
                var cell = new ViewCell();
                // Each cell registers the same three names below, and a name can be registered
                // only once per scope, so every cell needs its own NameScope.
                INameScope nameScope = new NameScope();
                NameScope.SetNameScope(cell, nameScope);

                // Shared placeholder background for the avatar, post image and video frames while
                // content loads.
                var lightGrey = Color.FromHex("#F9F9F9");

                var grid = new Grid
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(10, 10, 15, 0),
                    Margin = new Thickness(0, 0, 0, 15)
                };
                // Column 0 is fixed at 60 for the 50-wide avatar; column 1 takes the rest of the
                // width for the post body.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

                // Avatar
                var avatarImage = new CachedImage
                {
                    BackgroundColor = lightGrey,
                    WidthRequest = 50,
                    HeightRequest = 50,
                    Aspect = Aspect.AspectFill
                };
                // Path is relative to the post item, e.g. the item's User.ProfilePictureThumbnail.
                avatarImage.SetBinding(CachedImage.SourceProperty, "User.ProfilePictureThumbnail");
                // A 50 by 50 frame with corner radius 25, half its side, clips the square image
                // into a circle.
                var avatarFrame = new Frame
                {
                    HasShadow = false,
                    BackgroundColor = lightGrey,
                    Padding = 0,
                    CornerRadius = 25,
                    WidthRequest = 50,
                    HeightRequest = 50,
                    IsClippedToBounds = true,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.Start,
                    Content = avatarImage
                };
                var avatarLayout = new StackLayout();
                avatarLayout.Children.Add(avatarFrame);
                grid.Children.Add(avatarLayout, 0, 0);

                var contentLayout = new StackLayout();

                // Header
                var headerLayout = new StackLayout { Orientation = StackOrientation.Horizontal };

                var firstNameLabel = new Label();
                firstNameLabel.SetBinding(Label.TextProperty, "User.FirstName");
                firstNameLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromHex("#000000"), Color.FromHex("#F9F9F9"));
                firstNameLabel.FontAttributes = FontAttributes.Bold;
                headerLayout.Children.Add(firstNameLabel);

                var lastNameLabel = new Label();
                lastNameLabel.SetBinding(Label.TextProperty, "User.LastName");
                lastNameLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromHex("#000000"), Color.FromHex("#F9F9F9"));
                lastNameLabel.FontAttributes = FontAttributes.Bold;
                headerLayout.Children.Add(lastNameLabel);

                var usernameLabel = new Label();
                // The string format prefixes the handle, so a Username of "abc" is shown as
                // "@abc".
                usernameLabel.SetBinding(Label.TextProperty, new Binding("User.Username", stringFormat: "@{0}"));
                usernameLabel.FontAttributes = FontAttributes.Bold;
                usernameLabel.FontSize = 10;
                usernameLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromHex("#323232"), Color.FromHex("#c2c6cb"));
                usernameLabel.VerticalTextAlignment = TextAlignment.Center;
                headerLayout.Children.Add(usernameLabel);

                var timestampLabel = new Label();
                timestampLabel.SetBinding(Label.TextProperty, "formatted_timestamp");
                timestampLabel.FontAttributes = FontAttributes.None;
                timestampLabel.FontSize = 10;
                timestampLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromHex("#323232"), Color.FromHex("#c2c6cb"));
                timestampLabel.HorizontalTextAlignment = TextAlignment.End;
                timestampLabel.VerticalTextAlignment = TextAlignment.Center;
                // EndAndExpand takes the leftover header width, pushing the timestamp to the right
                // edge after the name and handle.
                timestampLabel.HorizontalOptions = LayoutOptions.EndAndExpand;
                headerLayout.Children.Add(timestampLabel);

                contentLayout.Children.Add(headerLayout);

                // Text
                var textLabel = new Label { FontSize = 13 };
                textLabel.SetBinding(Label.TextProperty, "Text");
                contentLayout.Children.Add(textLabel);

                var gigLabel = new Label();
                // Shows "Added a new gig for " followed by the gig's club name; it shares the
                // gig_card_visible flag with the gig card below, so the two appear and hide
                // together.
                gigLabel.SetBinding(Label.TextProperty, new Binding("Gig.comedy_club.name", stringFormat: "Added a new gig for {0}"));
                gigLabel.FontSize = 13;
                gigLabel.SetBinding(VisualElement.IsVisibleProperty, "gig_card_visible");
                contentLayout.Children.Add(gigLabel);

                // Image
                var imageFrame = new Frame
                {
                    Padding = 0,
                    HasShadow = false,
                    BackgroundColor = lightGrey,
                    CornerRadius = 10,
                    IsClippedToBounds = true,
                    HeightRequest = 200
                };
                // The image frame shows only when the item's post_image_visible is true; a single
                // tap on the frame raises launchFullImageView.
                imageFrame.SetBinding(VisualElement.IsVisibleProperty, "post_image_visible");
                var imageTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                imageTap.Tapped += launchFullImageView;
                imageFrame.GestureRecognizers.Add(imageTap);
                var postImage = new CachedImage
                {
                    BackgroundColor = lightGrey,
                    Aspect = Aspect.AspectFill
                };
                postImage.SetBinding(CachedImage.SourceProperty, "PostImageThumbnail.FilePath");
                imageFrame.Content = postImage;
                contentLayout.Children.Add(imageFrame);

                // Video on iOS
                var iosVideoFrame = new Frame
                {
                    Padding = 0,
                    HasShadow = false,
                    BackgroundColor = lightGrey,
                    CornerRadius = 10,
                    IsClippedToBounds = true,
                    HeightRequest = 180
                };
                // Both platform video frames bind to the same post_video_visible flag, but only
                // one of them is added to the cell further down.
                iosVideoFrame.SetBinding(VisualElement.IsVisibleProperty, "post_video_visible");
                var iosVideoLayout = new StackLayout
                {
                    Spacing = 0,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                // The iOS player keeps the player's default control and autoplay settings, unlike
                // the Android player below.
                var iosVideoPlayer = new VideoPlayer { HeightRequest = 180 };
                iosVideoPlayer.SetBinding(VideoPlayer.SourceProperty, "PostVideo.FilePath");
                iosVideoLayout.Children.Add(iosVideoPlayer);
                iosVideoFrame.Content = iosVideoLayout;

                // Video on Android
                var androidVideoFrame = new Frame
                {
                    Padding = 0,
                    HasShadow = false,
                    BackgroundColor = lightGrey,
                    CornerRadius = 10,
                    IsClippedToBounds = true,
                    HeightRequest = 180
                };
                androidVideoFrame.SetBinding(VisualElement.IsVisibleProperty, "post_video_visible");
                var androidVideoLayout = new StackLayout
                {
                    Spacing = 0,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                // On Android the tap is attached to the layout around the player, which has its
                // controls hidden and autoplay off, so a tap raises launchFullVideoView.
                var videoTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                videoTap.Tapped += launchFullVideoView;
                androidVideoLayout.GestureRecognizers.Add(videoTap);
                var androidVideoPlayer = new VideoPlayer { HeightRequest = 180 };
                androidVideoPlayer.SetBinding(VideoPlayer.SourceProperty, "PostVideo.FilePath");
                androidVideoPlayer.SetValue(VideoPlayer.DisplayControlsProperty, false);
                androidVideoPlayer.SetValue(VideoPlayer.AutoPlayProperty, false);
                androidVideoLayout.Children.Add(androidVideoPlayer);
                // The stack places this frame below the 180-high player; the -190 top margin lifts
                // it back up so the 50 by 50 play icon overlays the top of the video, and the -10
                // bottom margin trims the space it would leave.
                var playFrame = new Frame
                {
                    Padding = 0,
                    Margin = new Thickness(0, -190, 0, -10),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    CornerRadius = 25,
                    Content = new Image
                    {
                        Source = "play.png",
                        HeightRequest = 50,
                        WidthRequest = 50,
                        Background = new SolidColorBrush(Color.Transparent)
                    }
                };
                androidVideoLayout.Children.Add(playFrame);
                androidVideoFrame.Content = androidVideoLayout;

                // Only iOS and Android get a video view; on any other runtime platform the
                // variable stays null and no video is added to the cell.
                View videoView = null;
                if (Device.RuntimePlatform == Device.iOS)
                    videoView = iosVideoFrame;
                else if (Device.RuntimePlatform == Device.Android)
                    videoView = androidVideoFrame;
                if (videoView != null)
                    contentLayout.Children.Add(videoView);

                // Gig card
                var gigFrame = new Frame
                {
                    Padding = 0,
                    HasShadow = false
                };
                gigFrame.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex("#fffaf7"), Color.FromHex("#303236"));
                gigFrame.SetAppThemeColor(Frame.BorderColorProperty, Color.FromHex("#E3E3E3"), Color.FromHex("#919599"));
                gigFrame.CornerRadius = 10;
                gigFrame.IsClippedToBounds = true;
                // Visible only when the item's gig_card_visible is true; a single tap anywhere on
                // the card raises goToGig.
                gigFrame.SetBinding(VisualElement.IsVisibleProperty, "gig_card_visible");
                var gigTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                gigTap.Tapped += goToGig;
                gigFrame.GestureRecognizers.Add(gigTap);

                var gigCardLayout = new StackLayout
                {
                    Spacing = 0,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(0, 0, 0, 0),
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    IsClippedToBounds = true
                };
                var gigInnerLayout = new StackLayout
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };

                var gigImageFrame = new Frame
                {
                    Padding = 0,
                    HasShadow = false,
                    CornerRadius = 10,
                    IsClippedToBounds = true,
                    HorizontalOptions = LayoutOptions.Start
                };
                var gigImageLayout = new StackLayout { Spacing = 0 };
                // The bundled placeholder goes in first; the cached gig image below is 141 high
                // with a -141 top margin, so it is drawn over the placeholder, which shows
                // wherever the bound Gig.image shows nothing.
                gigImageLayout.Children.Add(new Image
                {
                    Source = "renleliaBackgroundSmall.png",
                    BackgroundColor = Color.FromHex("#FF7A1D"),
                    Aspect = Aspect.AspectFill
                });
                var gigImage = new CachedImage
                {
                    Aspect = Aspect.AspectFill,
                    HeightRequest = 141,
                    Margin = new Thickness(0, -141, 0, 0),
                    DownsampleToViewSize = true
                };
                gigImage.SetBinding(CachedImage.SourceProperty, "Gig.image");
                gigImageLayout.Children.Add(gigImage);
                gigImageFrame.Content = gigImageLayout;
                gigInnerLayout.Children.Add(gigImageFrame);

                var gigDetailsLayout = new StackLayout
                {
                    Spacing = 0,
                    Orientation = StackOrientation.Vertical,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(20, 0, 20, 5)
                };
                var gigNameLabel = new Label();
                gigNameLabel.SetBinding(Label.TextProperty, "Gig.formattedName");
                // Colours from dynamic resources, such as SecondaryColor and Grey here, follow the
                // app's resource dictionary, including changes after the cell is built.
                gigNameLabel.SetDynamicResource(Label.TextColorProperty, "SecondaryColor");
                gigNameLabel.FontSize = 16;
                gigNameLabel.FontAttributes = FontAttributes.Bold;
                gigNameLabel.VerticalTextAlignment = TextAlignment.Start;
                gigDetailsLayout.Children.Add(gigNameLabel);

                var gigWhenLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Margin = new Thickness(0, 7, 0, 0)
                };

                var dateLayout = new StackLayout();
                var dateCaptionLabel = new Label { Text = "Date", FontSize = 13 };
                dateCaptionLabel.SetDynamicResource(Label.TextColorProperty, "Grey");
                dateLayout.Children.Add(dateCaptionLabel);
                var dateLabel = new Label();
                dateLabel.SetBinding(Label.TextProperty, "Gig.formattedDate");
                dateLabel.FontSize = 14;
                dateLabel.FontAttributes = FontAttributes.Bold;
                dateLabel.SetDynamicResource(Label.TextColorProperty, "SecondaryColor");
                dateLayout.Children.Add(dateLabel);
                gigWhenLayout.Children.Add(dateLayout);

                // EndAndExpand pushes the Time column to the right of the row, opposite the Date
                // column.
                var timeLayout = new StackLayout
                {
                    Margin = new Thickness(5, 0, 0, 0),
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };
                var timeCaptionLabel = new Label { Text = "Time", FontSize = 13 };
                timeCaptionLabel.SetDynamicResource(Label.TextColorProperty, "Grey");
                timeLayout.Children.Add(timeCaptionLabel);
                var timeLabel = new Label();
                timeLabel.SetBinding(Label.TextProperty, "Gig.start_time");
                timeLabel.FontSize = 14;
                timeLabel.FontAttributes = FontAttributes.Bold;
                timeLabel.SetDynamicResource(Label.TextColorProperty, "SecondaryColor");
                timeLayout.Children.Add(timeLabel);
                gigWhenLayout.Children.Add(timeLayout);

                gigDetailsLayout.Children.Add(gigWhenLayout);
                gigInnerLayout.Children.Add(gigDetailsLayout);
                gigCardLayout.Children.Add(gigInnerLayout);
                gigFrame.Content = gigCardLayout;
                contentLayout.Children.Add(gigFrame);

                // Actions
                var actionsLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Margin = new Thickness(0, 15, 0, 0)
                };

                var likeLayout = new StackLayout
                {
                    Spacing = 0,
                    Orientation = StackOrientation.Horizontal
                };
                var likeButton = new ImageButton();
                // The same string is registered in the cell's name scope and set as StyleId, so
                // the button can be found through the scope or identified from its StyleId.
                nameScope.RegisterName("LikeButton", likeButton);
                likeButton.StyleId = "LikeButton";
                likeButton.Clicked += likePost;
                // The like icon is bound to the item's like_button_image, so each row shows the
                // image its item supplies rather than a fixed one.
                likeButton.SetBinding(ImageButton.SourceProperty, "like_button_image");
                likeButton.Aspect = Aspect.AspectFit;
                likeButton.BackgroundColor = Color.Transparent;
                likeButton.WidthRequest = 20;
                likeButton.HeightRequest = 20;
                likeLayout.Children.Add(likeButton);
                var likesLabel = new Label();
                likesLabel.SetBinding(Label.TextProperty, "likes_count_formatted");
                likesLabel.FontSize = 12;
                likesLabel.VerticalTextAlignment = TextAlignment.Center;
                likesLabel.Margin = new Thickness(5, 0, 0, 0);
                // Fixed 20-unit width keeps the like and comment groups from shifting as count
                // text changes length.
                likesLabel.WidthRequest = 20;
                likeLayout.Children.Add(likesLabel);
                actionsLayout.Children.Add(likeLayout);

                // CenterAndExpand centres the comment group in the space between the like group
                // and the more button.
                var commentLayout = new StackLayout
                {
                    Spacing = 0,
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };
                var commentButton = new ImageButton();
                nameScope.RegisterName("CommentButton", commentButton);
                commentButton.StyleId = "CommentButton";
                commentButton.Clicked += comment;
                commentButton.SetOnAppTheme<ImageSource>(ImageButton.SourceProperty, "comment60.png", "comment60DarkMode.png");
                commentButton.Aspect = Aspect.AspectFit;
                commentButton.BackgroundColor = Color.Transparent;
                commentButton.WidthRequest = 20;
                commentButton.HeightRequest = 20;
                commentButton.Margin = new Thickness(0, 0, 0, 0);
                commentLayout.Children.Add(commentButton);
                var commentsLabel = new Label();
                commentsLabel.SetBinding(Label.TextProperty, "comments_count_formatted");
                commentsLabel.FontSize = 12;
                commentsLabel.VerticalTextAlignment = TextAlignment.Center;
                commentsLabel.Margin = new Thickness(5, 0, 0, 0);
                commentsLabel.WidthRequest = 20;
                commentLayout.Children.Add(commentsLabel);
                actionsLayout.Children.Add(commentLayout);

                var moreButton = new ImageButton();
                nameScope.RegisterName("MoreButton", moreButton);
                moreButton.StyleId = "MoreButton";
                moreButton.Clicked += more;
                moreButton.SetOnAppTheme<ImageSource>(ImageButton.SourceProperty, "more60.png", "more60DarkMode.png");
                moreButton.Aspect = Aspect.AspectFit;
                moreButton.BackgroundColor = Color.Transparent;
                moreButton.WidthRequest = 20;
                moreButton.HeightRequest = 20;
                moreButton.Margin = new Thickness(20, 0, 0, 0);
                actionsLayout.Children.Add(moreButton);

                contentLayout.Children.Add(actionsLayout);
                // The body goes in column 1, row 0, beside the avatar column.
                grid.Children.Add(contentLayout, 1, 0);

                var rootLayout = new StackLayout();
                rootLayout.Children.Add(grid);

                // A 1-high frame acts as the row divider, since both post ListView separators are
                // turned off; its colour follows the light or dark theme.
                var separator = new Frame
                {
                    Padding = 0,
                    HasShadow = false,
                    HeightRequest = 1
                };
                separator.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex("#E3E3E3"), Color.FromHex("#919599"));
                rootLayout.Children.Add(separator);

                // The cell's view is the root stack holding the post grid and its divider.
                cell.View = rootLayout;
                return cell;
            });
        }
    }
}
