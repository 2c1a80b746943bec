/*
 * Builds one list row in code for an upcoming gig and returns it as a ViewCell whose bindings
 * resolve against whatever item the cell receives as its BindingContext. The left column stacks a
 * rounded image frame over a town label; inside the frame, a cached thumbnail is pulled up over a
 * fixed placeholder image so the placeholder shows until the thumbnail loads. The right column
 * holds the name, the status of the first applicant, the date and start time, and two badges whose
 * visibility is bound separately. Colours come from dynamic resource keys, so they follow theme
 * changes without rebuilding the cell.
 */
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace RenleLia.Views
{
    public partial class UpcomingGigsPage : ContentPage
    {
        /// <summary>
        /// Each call creates a fresh visual tree, so every row gets its own controls. The bound
        /// item must expose thumbnail, comedy_club.town, formattedName, users_applied,
        /// isStatusVisible, formattedDate, start_time, isGigTypeVisible and isOnlineGigTypeVisible.
        /// A path that does not resolve leaves its target at the default value.
        /// </summary>
        private ViewCell LoadDataTemplate()
        {
                // The placeholder has the same 110x80 size as the thumbnail so the two overlap
                // exactly.
                Image backgroundImage = new Image
                {
                    Source = "renleliaBackgroundSmall.png",
                    BackgroundColor = Color.FromHex("#FF7A1D"),
                    Aspect = Aspect.AspectFill,
                    WidthRequest = 110,
                    HeightRequest = 80
                };

                // The top margin of -80 equals the placeholder's height, which pulls the thumbnail
                // up over the placeholder inside a zero-spacing stack. Changing either height or
                // the stack's Spacing breaks the overlap. DownsampleToViewSize decodes the image
                // at view size rather than full resolution.
                CachedImage thumbnailImage = new CachedImage
                {
                    Aspect = Aspect.AspectFill,
                    WidthRequest = 110,
                    HeightRequest = 80,
                    Margin = new Thickness(0, (double)-80, 0, 0),
                    DownsampleToViewSize = true,
                    IsOpaque = true
                };

                thumbnailImage.SetBinding(CachedImage.SourceProperty, "thumbnail");

                StackLayout imageStackLayout = new StackLayout
                {
                    Spacing = 0
                };

                // Order matters: the later child draws on top, so the thumbnail covers the
                // placeholder once its source loads.
                imageStackLayout.Children.Add(backgroundImage);
                imageStackLayout.Children.Add(thumbnailImage);

                // IsClippedToBounds together with CornerRadius 10 rounds the corners of both
                // stacked images. Zero padding keeps them flush with the border.
                Frame imageFrame = new Frame
                {
                    Padding = new Thickness(0),
                    HasShadow = false,
                    CornerRadius = 10,
                    IsClippedToBounds = true,
                    BorderColor = Color.FromHex("#F9F9F9"),
                    Content = imageStackLayout
                };

                var gigNameLabel = new Label
                {
                    StyleId = "Town",
                    FontSize = 11,
                    HorizontalTextAlignment = TextAlignment.Center,
                    Margin = new Thickness(0, 5, 0, 0)
                };

                // The nested path reads town from the comedy_club object. If comedy_club is null,
                // the label stays empty.
                gigNameLabel.SetBinding(Label.TextProperty, "comedy_club.town");
                // A dynamic resource re-applies when the "Grey" entry changes at runtime. If the
                // key is absent, the colour keeps its default.
                gigNameLabel.SetDynamicResource(Label.TextColorProperty, "Grey");

                StackLayout dataStackLayout = new StackLayout
                {
                    Spacing = 0,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    HorizontalOptions = LayoutOptions.Start,
                    Margin = new Thickness(0, 15, 0, 0),
                    Children =
                    {
                        imageFrame,
                        gigNameLabel
                    }
                };

                Label nameLabel = new Label
                {
                    FontSize = 18,
                    FontAttributes = FontAttributes.Bold,
                    VerticalTextAlignment = TextAlignment.Start
                };

                nameLabel.SetBinding(Label.TextProperty, new Binding("formattedName"));
                nameLabel.SetDynamicResource(Label.TextColorProperty, "SecondaryColor");

                Label statusLabel = new Label
                {
                    StyleId = "iOSStatus",
                    FontSize = 12,
                    Margin = new Thickness(0, 2, 0, 0),
                    HeightRequest = 13
                };

                // The indexer path reads only the first entry of users_applied. An empty or null
                // list yields no text or colour.
                statusLabel.SetBinding(Label.TextProperty, "users_applied[0].statusString");
                statusLabel.SetBinding(Label.TextColorProperty, "users_applied[0].statusColor");
                // Visibility comes from a separate item flag rather than from the list, so the
                // item decides when the status line shows.
                statusLabel.SetBinding(VisualElement.IsVisibleProperty, "isStatusVisible");

                Label dateLabel = new Label
                {
                    FontSize = 13,
                    Text = "Date"
                };

                dateLabel.SetDynamicResource(Label.TextColorProperty, "Grey");

                Label formattedDateLabel = new Label
                {
                    FontSize = 14,
                    FontAttributes = FontAttributes.Bold
                };

                formattedDateLabel.SetBinding(Label.TextProperty, "formattedDate");
                formattedDateLabel.SetDynamicResource(Label.TextColorProperty, "SecondaryColor");

                StackLayout dateColumnStackLayout = new StackLayout
                {
                    Children =
                    {
                        dateLabel,
                        formattedDateLabel
                    }
                };

                Label timeLabel = new Label
                {
                    FontSize = 13,
                    Text = "Time"
                };

                timeLabel.SetDynamicResource(Label.TextColorProperty, "Grey");

                Label formattedTimesLabel = new Label
                {
                    FontSize = 14,
                    FontAttributes = FontAttributes.Bold
                };

                // Unlike the date, the time binds start_time directly, so it shows the value
                // exactly as the item holds it.
                formattedTimesLabel.SetBinding(Label.TextProperty, "start_time");
                formattedTimesLabel.SetDynamicResource(Label.TextColorProperty, "SecondaryColor");

                StackLayout startTimeStackLayout = new StackLayout
                {
                    Margin = new Thickness(5, 0, 0, 0),
                    Children =
                    {
                        timeLabel,
                        formattedTimesLabel
                    }
                };

                StackLayout dateStackLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Margin = new Thickness(0, 7, 0, 0),
                    Children =
                    {
                        dateColumnStackLayout,
                        startTimeStackLayout
                    }
                };

                var gigTypeLabel = new Label
                {
                    StyleId = "GigType",
                    FontSize = 11,
                    TextColor = new Color(1, 1, 1, 1),
                    HorizontalTextAlignment = TextAlignment.Center
                };
                // The text is fixed; only the frame's visibility varies per item.
                gigTypeLabel.Text = "RenleLia Comedy Festival";

                var gigTypeFrame = new Frame
                {
                    Padding = new Thickness(5),
                    HasShadow = false,
                    Content = gigTypeLabel,
                    Margin = new Thickness(0, 7, 0, 0),
                    CornerRadius = 12,
                    HorizontalOptions = LayoutOptions.Start
                };

                // The two badge flags are independent. If both are true, the badges stack
                // vertically, each with a 7-unit top margin.
                gigTypeFrame.SetBinding(Frame.IsVisibleProperty, new Binding("isGigTypeVisible"));
                gigTypeFrame.SetDynamicResource(VisualElement.BackgroundColorProperty, "Primary");

                var onlineGigTypeLabel = new Label
                {
                    FontSize = 11,
                    TextColor = new Color(1, 1, 1, 1),
                    HorizontalTextAlignment = TextAlignment.Center,
                    Text = "Online Gig"
                };

                var onlineGigTypeFrame = new Frame
                {
                    Padding = new Thickness(5),
                    HasShadow = false,
                    Content = onlineGigTypeLabel,
                    BackgroundColor = new Color(0.203921571373939, 0.596078455448151, 0.858823537826538, 1),
                    Margin = new Thickness(0, 7, 0, 0),
                    CornerRadius = 12,
                    HorizontalOptions = LayoutOptions.Start
                };

                onlineGigTypeFrame.SetBinding(Frame.IsVisibleProperty, new Binding("isOnlineGigTypeVisible"));

                var gigtypeStackLayout = new StackLayout
                {
                    Spacing = 0,
                    Children =
                    {
                        nameLabel,
                        statusLabel,
                        dateStackLayout,
                        gigTypeFrame,
                        onlineGigTypeFrame
                    },
                    Orientation = StackOrientation.Vertical,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Start,
                    Margin = new Thickness(0, 14, 0, 0)
                };

                // Children are added before their row and column are set. The attached Grid
                // properties set below still take effect because they are read at layout time.
                var dgridView = new Grid()
                {
                    Children =
                    {
                        dataStackLayout,
                        gigtypeStackLayout
                    },
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(10, 0, 0, 0),
                    Margin = new Thickness(0, 0, 0, 0)
                };

                Grid.SetColumn(dataStackLayout, 0);
                Grid.SetRow(dataStackLayout, 0);
                Grid.SetColumn(gigtypeStackLayout, 1);
                Grid.SetRow(gigtypeStackLayout, 0);

                // The fixed first column of 110 matches the image width, and the second column
                // takes the remaining width.
                dgridView.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(110) });
                dgridView.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                // Both stacks sit in row 0, which has a fixed height of 120. Row 1 receives no
                // children, so it only claims leftover space.
                dgridView.RowDefinitions.Add(new RowDefinition { Height = new GridLength(120) });
                dgridView.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

                StackLayout cellStackLayout = new StackLayout
                {
                    Children =
                    {
                        dgridView
                    }
                };

                // The cell is returned without a BindingContext. The list assigns the item, which
                // then drives every binding set above.
                ViewCell viewCell = new ViewCell
                {
                    View = cellStackLayout
                };

                return viewCell;
        }

    }

}
