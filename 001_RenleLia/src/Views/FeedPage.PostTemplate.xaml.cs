/*
 * Builds the visual tree for one post in the feed: a CustomViewCell holding a two-column grid,
 * with the avatar on the left and the post content on the right, followed by a one-unit separator
 * line. LoadDataTemplate reads no post data itself. Every label, image and video gets its content
 * from bindings that resolve against the cell's BindingContext, using paths such as User.FirstName
 * or Gig.image_medium. The text, image, video and gig-card sections are shown or hidden by bound
 * flags, so the same layout serves posts that have any mix of them. Taps and clicks are routed to
 * handler methods on the owning FeedPage through the root field, so root must be set before
 * LoadDataTemplate runs.
 */
namespace RenleLia.Views {
    using System;
    using Plugin.Media;
    using Plugin.Media.Abstractions;
    using Xamarin.Forms;
    using Xamarin.Forms.Internals;
    using Xamarin.Forms.Xaml;
    using RenleLia;
    using RenleLia.Models;
    using FFImageLoading.Forms;
    using RenleLia.Views;
    using RenleLia.ViewModels;
    using Newtonsoft.Json;
    using RenleLia.CustomControls;
    
    
    public partial class FeedPage : ContentPage {

        private sealed partial class PostTemplate {

            /// <summary>
            /// The page that owns the handlers wired up below (showUserProfile,
            /// launchFullImageView, launchFullVideoView, goToGig, likePost, comment, share, more).
            /// If it is still null when LoadDataTemplate runs, the first handler subscription
            /// throws and no cell is built.
            /// </summary>
            internal FeedPage root;

            /// <summary>
            /// Each call builds a new, independent cell with its own views and its own name scope,
            /// so the result can be used once per list row. It is returned as object, but the value
            /// is always the CustomViewCell created below.
            /// </summary>
            internal object LoadDataTemplate() {
                // One light fill shared by the avatar frame, the avatar image, the post image and
                // both video frames, so these surfaces match before and around their content.
                Color avatarBackground = Color.FromHex("#F9F9F9");

                var cell = new CustomViewCell();
                // The scope is attached to the cell so that the RegisterName calls further down
                // (GigCardImage, LikeButton, CommentButton, ShareButton, MoreButton) land in this
                // cell's own scope. Every cell gets a fresh scope, so each cell can register the
                // same five names without clashing with other cells.
                INameScope nameScope = new NameScope();
                NameScope.SetNameScope(cell, nameScope);

                var cellLayout = new StackLayout();

                // Padding of 10 on the left and top and 15 on the right insets the content. The
                // bottom margin of 15 leaves space before the separator that is added after the
                // grid.
                var grid = new Grid {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(10, 10, 15, 0),
                    Margin = new Thickness(0, 0, 0, 15)
                };
                // The fixed 60-wide column holds the 50-wide avatar and leaves about 10 units of
                // gap before the content column.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
                // The star column takes all remaining width, and the single star row lets the
                // grid's height follow the content column.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

                // Poster's profile picture
                var avatarColumn = new StackLayout();
                // Grid position is set through attached properties on the child before it is
                // added. Both children in this grid use row 0 and differ only by column.
                Grid.SetColumn(avatarColumn, 0);
                Grid.SetRow(avatarColumn, 0);

                // A corner radius of 25 on a 50 by 50 frame makes the frame a circle.
                // IsClippedToBounds then crops the square avatar image to that circle.
                var avatarFrame = new Frame {
                    HasShadow = false,
                    BackgroundColor = avatarBackground,
                    Padding = new Thickness(0),
                    CornerRadius = 25f,
                    WidthRequest = 50,
                    HeightRequest = 50,
                    IsClippedToBounds = true,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.Start
                };
                // The tap is attached to the frame rather than to the image, so a tap anywhere on
                // the circle opens the profile.
                var profileTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                profileTap.Tapped += root.showUserProfile;
                avatarFrame.GestureRecognizers.Add(profileTap);

                var avatarImage = new CachedImage {
                    BackgroundColor = avatarBackground,
                    WidthRequest = 50,
                    HeightRequest = 50,
                    Aspect = Aspect.AspectFill,
                    IsOpaque = true
                };
                // Paths are relative to the cell's BindingContext, so each post's item must expose
                // a User with a ProfilePictureThumbnail.
                avatarImage.SetBinding(CachedImage.SourceProperty, "User.ProfilePictureThumbnail");
                avatarFrame.Content = avatarImage;
                avatarColumn.Children.Add(avatarFrame);
                grid.Children.Add(avatarColumn);

                // Post content
                var contentColumn = new StackLayout();
                Grid.SetColumn(contentColumn, 1);
                Grid.SetRow(contentColumn, 0);

                var headerLayout = new StackLayout { Orientation = StackOrientation.Horizontal };

                var firstNameLabel = new Label { FontAttributes = FontAttributes.Bold };
                firstNameLabel.SetBinding(Label.TextProperty, "User.FirstName");
                // The first color is used in the light theme and the second in the dark theme. The
                // same light/dark pattern is repeated for every themed label below.
                firstNameLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromHex("#000000"), Color.FromHex("#F9F9F9"));
                headerLayout.Children.Add(firstNameLabel);

                var lastNameLabel = new Label { FontAttributes = FontAttributes.Bold };
                lastNameLabel.SetBinding(Label.TextProperty, "User.LastName");
                lastNameLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromHex("#000000"), Color.FromHex("#F9F9F9"));
                headerLayout.Children.Add(lastNameLabel);

                var usernameLabel = new Label {
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 10,
                    VerticalTextAlignment = TextAlignment.Center
                };
                // The format wraps the bound value, so a username of "sam" is displayed as "@sam".
                usernameLabel.SetBinding(Label.TextProperty, new Binding("User.Username", stringFormat: "@{0}"));
                usernameLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromHex("#323232"), Color.FromHex("#c2c6cb"));
                headerLayout.Children.Add(usernameLabel);

                // EndAndExpand makes the timestamp take the leftover width of the horizontal
                // header row. Combined with end text alignment, this pins it to the right after
                // the name labels.
                var timestampLabel = new Label {
                    FontAttributes = FontAttributes.None,
                    FontSize = 10,
                    HorizontalTextAlignment = TextAlignment.End,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };
                timestampLabel.SetBinding(Label.TextProperty, "formatted_timestamp");
                timestampLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromHex("#323232"), Color.FromHex("#c2c6cb"));
                headerLayout.Children.Add(timestampLabel);

                contentColumn.Children.Add(headerLayout);

                // Post text is bound to TextWithHTML and is hidden through IsTextVisible, which
                // lets posts without text collapse this row.
                var postTextLabel = new SelectableLabel();
                postTextLabel.SetBinding(SelectableLabel.TextProperty, "TextWithHTML");
                // The size is set as a double literal because font size is a double-typed bindable
                // property.
                postTextLabel.SetValue(SelectableLabel.FontSizeProperty, 13d);
                postTextLabel.SetBinding(VisualElement.IsVisibleProperty, "IsTextVisible");
                contentColumn.Children.Add(postTextLabel);

                var newGigLabel = new Label { FontSize = 13 };
                // With a club name of "Comedy Cellar", this reads "Added a new gig for Comedy
                // Cellar". It is bound to the same gig_card_visible flag as the gig card below, so
                // the caption and the card appear together.
                newGigLabel.SetBinding(Label.TextProperty, new Binding("Gig.comedy_club.name", stringFormat: "Added a new gig for {0}"));
                newGigLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromHex("#000000"), Color.FromHex("#F9F9F9"));
                newGigLabel.SetBinding(VisualElement.IsVisibleProperty, "gig_card_visible");
                contentColumn.Children.Add(newGigLabel);

                // Post image
                var postImageFrame = new Frame {
                    Padding = new Thickness(0),
                    HasShadow = false,
                    BackgroundColor = avatarBackground,
                    CornerRadius = 10f,
                    IsClippedToBounds = true,
                    HeightRequest = 200
                };
                // The frame's bound visibility hides the whole image block, including its 200-unit
                // height, for posts without an image.
                postImageFrame.SetBinding(VisualElement.IsVisibleProperty, "post_image_visible");
                var imageTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                // The tap is on the frame, so a tap anywhere on the rounded image opens the full
                // image view.
                imageTap.Tapped += root.launchFullImageView;
                postImageFrame.GestureRecognizers.Add(imageTap);

                var postImage = new CachedImage {
                    BackgroundColor = avatarBackground,
                    Aspect = Aspect.AspectFill,
                    IsOpaque = true
                };
                // Binds to the thumbnail's file path, not to a full-size image.
                postImage.SetBinding(CachedImage.SourceProperty, "PostImageThumbnail.FilePath");
                postImageFrame.Content = postImage;
                contentColumn.Children.Add(postImageFrame);

                // Post video: iOS shows the player with controls, Android shows a preview with a play button
                var iosVideoFrame = new Frame {
                    Padding = new Thickness(0),
                    HasShadow = false,
                    BackgroundColor = avatarBackground,
                    CornerRadius = 10f,
                    IsClippedToBounds = true,
                    HeightRequest = 180
                };
                // The iOS variant shows an inline player with its own controls and has no tap
                // handler of its own.
                iosVideoFrame.SetBinding(VisualElement.IsVisibleProperty, "post_video_visible");
                var iosVideoLayout = new StackLayout {
                    Spacing = 0,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                var iosVideoPlayer = new global::Octane.Xamarin.Forms.VideoPlayer.VideoPlayer {
                    HeightRequest = 180,
                    DisplayControls = true
                };
                // Both platform players bind the same PostVideo.FilePath, so only the presentation
                // differs between them.
                iosVideoPlayer.SetBinding(global::Octane.Xamarin.Forms.VideoPlayer.VideoPlayer.SourceProperty, "PostVideo.FilePath");
                iosVideoLayout.Children.Add(iosVideoPlayer);
                iosVideoFrame.Content = iosVideoLayout;

                var androidVideoFrame = new Frame {
                    Padding = new Thickness(0),
                    HasShadow = false,
                    BackgroundColor = avatarBackground,
                    CornerRadius = 10f,
                    IsClippedToBounds = true,
                    HeightRequest = 180
                };
                androidVideoFrame.SetBinding(VisualElement.IsVisibleProperty, "post_video_visible");
                var androidVideoLayout = new StackLayout {
                    Spacing = 0,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                // On the Android variant the player shows no controls and does not autoplay.
                // Playback is reached by tapping the layout, which calls launchFullVideoView.
                var videoTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                videoTap.Tapped += root.launchFullVideoView;
                androidVideoLayout.GestureRecognizers.Add(videoTap);

                var androidVideoPlayer = new global::Octane.Xamarin.Forms.VideoPlayer.VideoPlayer {
                    HeightRequest = 180,
                    DisplayControls = false,
                    AutoPlay = false
                };
                androidVideoPlayer.SetBinding(global::Octane.Xamarin.Forms.VideoPlayer.VideoPlayer.SourceProperty, "PostVideo.FilePath");
                androidVideoLayout.Children.Add(androidVideoPlayer);

                // The top margin of -190 is larger than the player's 180 height, so the button is
                // pulled up over the player instead of sitting below it. The -10 bottom margin
                // offsets part of the height the button would otherwise add to the layout.
                var playButtonFrame = new Frame {
                    Padding = new Thickness(0),
                    Margin = new Thickness(0, -190, 0, -10),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    CornerRadius = 25f
                };
                var playImage = new Image {
                    Source = "play.png",
                    HeightRequest = 50,
                    WidthRequest = 50,
                    Background = new SolidColorBrush(Color.Transparent),
                    IsOpaque = true
                };
                playButtonFrame.Content = playImage;
                androidVideoLayout.Children.Add(playButtonFrame);
                androidVideoFrame.Content = androidVideoLayout;

                // Both frames are constructed, but OnPlatform supplies only the one matching the
                // running platform. That one view is what gets added to the content column.
                var videoOnPlatform = new OnPlatform<View> {
                    iOS = iosVideoFrame,
                    Android = androidVideoFrame
                };
                // The cast invokes OnPlatform's conversion to View, which is where the platform
                // choice is made.
                contentColumn.Children.Add((View)videoOnPlatform);

                // Gig card
                var gigCardFrame = new Frame {
                    Padding = new Thickness(0),
                    HasShadow = false,
                    CornerRadius = 10f,
                    IsClippedToBounds = true
                };
                // The card's fill and border follow the app theme, light value first and dark
                // value second.
                gigCardFrame.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex("#fffaf7"), Color.FromHex("#303236"));
                gigCardFrame.SetAppThemeColor(Frame.BorderColorProperty, Color.FromHex("#E3E3E3"), Color.FromHex("#919599"));
                // Uses the same flag as the "Added a new gig" caption, so the card and its caption
                // are shown or hidden together.
                gigCardFrame.SetBinding(VisualElement.IsVisibleProperty, "gig_card_visible");
                var gigTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                // A tap anywhere on the card calls goToGig.
                gigTap.Tapped += root.goToGig;
                gigCardFrame.GestureRecognizers.Add(gigTap);

                var gigCardLayout = new StackLayout {
                    Spacing = 0,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(0, 0, 0, 0),
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    IsClippedToBounds = true
                };
                var gigCardInner = new StackLayout {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };

                var gigImageFrame = new Frame {
                    Padding = new Thickness(0),
                    HasShadow = false,
                    CornerRadius = 10f,
                    IsClippedToBounds = true,
                    HorizontalOptions = LayoutOptions.Start
                };
                var gigImageLayout = new StackLayout { Spacing = 0 };
                // A local background image drawn on an orange fill forms the bottom layer of the
                // gig picture. The bound gig image is stacked on top of it.
                var gigBackgroundImage = new Image {
                    Source = "renleliaBackgroundSmall.png",
                    BackgroundColor = Color.FromHex("#FF7A1D"),
                    Aspect = Aspect.AspectFill,
                    IsOpaque = true
                };
                gigImageLayout.Children.Add(gigBackgroundImage);

                // The top margin of -161 equals the image's own 161 height. In a layout with zero
                // spacing, this moves the image exactly over the background, so the two occupy the
                // same area.
                var gigCardImage = new CachedImage {
                    Aspect = Aspect.AspectFill,
                    HeightRequest = 161,
                    Margin = new Thickness(0, -161, 0, 0),
                    DownsampleToViewSize = true,
                    IsOpaque = true
                };
                gigCardImage.SetBinding(CachedImage.SourceProperty, "Gig.image_medium");
                // The name is registered in the cell's scope and also stored as StyleId, so the
                // element can be found by either.
                nameScope.RegisterName("GigCardImage", gigCardImage);
                gigCardImage.StyleId = "GigCardImage";
                gigImageLayout.Children.Add(gigCardImage);
                gigImageFrame.Content = gigImageLayout;
                gigCardInner.Children.Add(gigImageFrame);

                var gigDetailsLayout = new StackLayout {
                    Spacing = 0,
                    Orientation = StackOrientation.Vertical,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(20, 0, 20, 5)
                };

                var gigNameLabel = new Label {
                    FontSize = 16,
                    FontAttributes = FontAttributes.Bold,
                    VerticalTextAlignment = TextAlignment.Start
                };
                // The name and date come from the gig's preformatted properties, while the time
                // binds the raw start_time value.
                gigNameLabel.SetBinding(Label.TextProperty, "Gig.formattedName");
                gigNameLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromHex("#323232"), Color.FromHex("#c2c6cb"));
                gigDetailsLayout.Children.Add(gigNameLabel);

                // A horizontal row with two stacked caption/value pairs, date on the left and time
                // on the right, set 7 units below the gig name.
                var dateTimeLayout = new StackLayout {
                    Orientation = StackOrientation.Horizontal,
                    Margin = new Thickness(0, 7, 0, 0)
                };

                var dateLayout = new StackLayout();
                var dateCaptionLabel = new Label { Text = "Date", FontSize = 13 };
                dateCaptionLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromHex("#323232"), Color.FromHex("#c2c6cb"));
                dateLayout.Children.Add(dateCaptionLabel);

                var dateLabel = new Label { FontSize = 14, FontAttributes = FontAttributes.Bold };
                dateLabel.SetBinding(Label.TextProperty, "Gig.formattedDate");
                dateLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromHex("#323232"), Color.FromHex("#c2c6cb"));
                dateLayout.Children.Add(dateLabel);
                dateTimeLayout.Children.Add(dateLayout);

                // EndAndExpand pushes the time column to the right end of the row, and the 5-unit
                // left margin keeps it apart from the date column.
                var timeLayout = new StackLayout {
                    Margin = new Thickness(5, 0, 0, 0),
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };
                var timeCaptionLabel = new Label { Text = "Time", FontSize = 13 };
                timeCaptionLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromHex("#323232"), Color.FromHex("#c2c6cb"));
                timeLayout.Children.Add(timeCaptionLabel);

                var timeLabel = new Label { FontSize = 14, FontAttributes = FontAttributes.Bold };
                timeLabel.SetBinding(Label.TextProperty, "Gig.start_time");
                timeLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromHex("#323232"), Color.FromHex("#c2c6cb"));
                timeLayout.Children.Add(timeLabel);
                dateTimeLayout.Children.Add(timeLayout);

                gigDetailsLayout.Children.Add(dateTimeLayout);
                gigCardInner.Children.Add(gigDetailsLayout);
                gigCardLayout.Children.Add(gigCardInner);
                gigCardFrame.Content = gigCardLayout;
                contentColumn.Children.Add(gigCardFrame);

                // Action buttons
                var actionsLayout = new StackLayout {
                    Orientation = StackOrientation.Horizontal,
                    Margin = new Thickness(0, 15, 0, 0)
                };

                var likeLayout = new StackLayout {
                    Spacing = 0,
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.StartAndExpand
                };
                // Unlike the other three buttons, the like icon comes from the bound
                // like_button_image rather than fixed theme images, so each post's item decides
                // which icon is shown.
                var likeButton = new ImageButton {
                    Aspect = Aspect.AspectFit,
                    BackgroundColor = Color.Transparent,
                    WidthRequest = 20,
                    HeightRequest = 20,
                    IsOpaque = true
                };
                likeButton.Clicked += root.likePost;
                likeButton.SetBinding(ImageButton.SourceProperty, "like_button_image");
                // Registered as LikeButton in this cell's scope, like the other named buttons.
                nameScope.RegisterName("LikeButton", likeButton);
                likeButton.StyleId = "LikeButton";
                likeLayout.Children.Add(likeButton);

                // The counts have a fixed width of 20, so a growing count does not shift the
                // buttons that follow it.
                var likesCountLabel = new Label {
                    FontSize = 12,
                    VerticalTextAlignment = TextAlignment.Center,
                    Margin = new Thickness(5, 0, 0, 0),
                    WidthRequest = 20
                };
                // Binds the preformatted like count rather than a raw number.
                likesCountLabel.SetBinding(Label.TextProperty, "likes_count_formatted");
                likeLayout.Children.Add(likesCountLabel);
                actionsLayout.Children.Add(likeLayout);

                var commentLayout = new StackLayout {
                    Spacing = 0,
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };
                var commentButton = new ImageButton {
                    Aspect = Aspect.AspectFit,
                    BackgroundColor = Color.Transparent,
                    WidthRequest = 20,
                    HeightRequest = 20,
                    Margin = new Thickness(0, 0, 0, 0),
                    IsOpaque = true
                };
                commentButton.Clicked += root.comment;
                // The icon is chosen by theme: the first file is used in light mode and the second
                // in dark mode. Share and more below follow the same pattern.
                commentButton.SetOnAppTheme<ImageSource>(ImageButton.SourceProperty, "comment60.png", "comment60DarkMode.png");
                nameScope.RegisterName("CommentButton", commentButton);
                commentButton.StyleId = "CommentButton";
                commentLayout.Children.Add(commentButton);

                var commentsCountLabel = new Label {
                    FontSize = 12,
                    VerticalTextAlignment = TextAlignment.Center,
                    Margin = new Thickness(5, 0, 0, 0),
                    WidthRequest = 20
                };
                commentsCountLabel.SetBinding(Label.TextProperty, "comments_count_formatted");
                commentLayout.Children.Add(commentsCountLabel);
                actionsLayout.Children.Add(commentLayout);

                // The share button has a 20-unit left margin and sits directly in the actions row,
                // without a count label.
                var shareButton = new ImageButton {
                    Aspect = Aspect.AspectFit,
                    BackgroundColor = Color.Transparent,
                    WidthRequest = 20,
                    HeightRequest = 20,
                    Margin = new Thickness(20, 0, 0, 0),
                    IsOpaque = true,
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };
                shareButton.Clicked += root.share;
                shareButton.SetOnAppTheme<ImageSource>(ImageButton.SourceProperty, "share60.png", "share60DarkMode.png");
                nameScope.RegisterName("ShareButton", shareButton);
                shareButton.StyleId = "ShareButton";
                actionsLayout.Children.Add(shareButton);

                // EndAndExpand keeps the more button at the right edge of the row.
                var moreButton = new ImageButton {
                    Aspect = Aspect.AspectFit,
                    BackgroundColor = Color.Transparent,
                    WidthRequest = 20,
                    HeightRequest = 20,
                    Margin = new Thickness(20, 0, 0, 0),
                    IsOpaque = true,
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };
                moreButton.Clicked += root.more;
                moreButton.SetOnAppTheme<ImageSource>(ImageButton.SourceProperty, "more60.png", "more60DarkMode.png");
                nameScope.RegisterName("MoreButton", moreButton);
                moreButton.StyleId = "MoreButton";
                actionsLayout.Children.Add(moreButton);

                contentColumn.Children.Add(actionsLayout);
                grid.Children.Add(contentColumn);
                cellLayout.Children.Add(grid);

                // Separator line
                var separator = new Frame {
                    Padding = new Thickness(0),
                    HasShadow = false,
                    HeightRequest = 1
                };
                separator.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex("#E3E3E3"), Color.FromHex("#919599"));
                cellLayout.Children.Add(separator);

                // The finished tree is attached to the cell as its view only after all its
                // children have been added.
                cell.View = cellLayout;
                return cell;
            }
        }
    }
}
