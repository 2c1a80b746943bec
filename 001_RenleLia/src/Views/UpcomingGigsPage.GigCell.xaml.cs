/*
 * Builds in code the cell for one upcoming gig: a rounded image column with the town beneath it,
 * and a details column with the name, application status, date, time and a festival badge. Every
 * changing value is bound to a path on the cell's binding context, so one cell layout serves
 * whatever item it is given. CreateGigCell lays out a two-column grid and calls CreateCaption and
 * CreateValue for the date and time pairs. The three static colors are shared by all three
 * methods, so text and accent colors stay the same across light and dark themes.
 */
using FFImageLoading.Forms;
using RenleLia.Models;
using RenleLia.Services;
using Octane.Xamarin.Forms.VideoPlayer;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenleLia.Views
{
    public partial class UpcomingGigsPage : ContentPage
    {
        /// <summary>
        /// TextLight and TextDark are passed together to SetAppThemeColor as the light- and
        /// dark-theme text colors.
        /// </summary>
        private static readonly Color TextLight = Color.FromHex("#000000");
        private static readonly Color TextDark = Color.FromHex("#c2c6cb");
        /// <summary>
        /// Accent fills the image placeholder and the badge frame in both themes.
        /// </summary>
        private static readonly Color Accent = Color.FromHex("#FF7A1D");

        /// <summary>
        /// Each call returns a new cell that holds no data until a binding context is set. Column 0
        /// is fixed at 110, matching the image width, and row 0 is fixed at 120 high.
        /// </summary>
        private static ViewCell CreateGigCell()
        {
            var grid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(10, 10, 15, 0),
                Margin = new Thickness(0, 0, 0, 15),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(110) },
                    new ColumnDefinition { Width = GridLength.Star }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(120) },
                    new RowDefinition { Height = GridLength.Star }
                }
            };

            var placeholder = new Image
            {
                Source = "renleliaBackgroundSmall.png",
                BackgroundColor = Accent,
                Aspect = Aspect.AspectFill,
                WidthRequest = 110,
                HeightRequest = 80
            };

            // The top margin of -80 equals the placeholder's height. It pulls the thumbnail up
            // over the placeholder in the zero-spacing stack below, so wherever the thumbnail
            // draws nothing, the placeholder shows through.
            var thumbnail = new CachedImage
            {
                Aspect = Aspect.AspectFill,
                WidthRequest = 110,
                HeightRequest = 80,
                Margin = new Thickness(0, -80, 0, 0),
                DownsampleToViewSize = true,
                IsOpaque = true
            };
            thumbnail.SetBinding(CachedImage.SourceProperty, "thumbnail");

            // With CornerRadius 10 and IsClippedToBounds, both stacked images are clipped to
            // rounded corners. Zero padding keeps the images flush with the frame edge.
            var imageFrame = new Frame
            {
                Padding = new Thickness(0),
                HasShadow = false,
                CornerRadius = 10,
                IsClippedToBounds = true,
                BorderColor = Color.FromHex("#F9F9F9"),
                Content = new StackLayout
                {
                    Spacing = 0,
                    Children = { placeholder, thumbnail }
                }
            };

            var town = new Label
            {
                StyleId = "Town",
                FontSize = 11,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 5, 0, 0)
            };
            town.SetBinding(Label.TextProperty, "comedy_club.town");
            // "Grey" is read from the app resources once, when the cell is built. If there is no
            // current app, no such resource, or a value that is not a Color, the light-theme town
            // color falls back to Color.Default. Dark theme always uses white.
            object grey = null;
            Application.Current?.Resources?.TryGetValue("Grey", out grey);
            town.SetAppThemeColor(Label.TextColorProperty, grey is Color greyColor ? greyColor : Color.Default, Color.FromHex("#FFFFFF"));

            var imageColumn = new StackLayout
            {
                Spacing = 0,
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(0, 5, 0, 0),
                Children = { imageFrame, town }
            };
            // Grid.Children.Add(view, left, top) places the image column at column 0, row 0.
            grid.Children.Add(imageColumn, 0, 0);

            var name = new Label
            {
                FontSize = 16,
                FontAttributes = FontAttributes.Bold,
                VerticalTextAlignment = TextAlignment.Start
            };
            name.SetBinding(Label.TextProperty, "formattedName");
            name.SetAppThemeColor(Label.TextColorProperty, TextLight, TextDark);

            var status = new Label
            {
                StyleId = "AndroidStatus",
                FontSize = 12,
                Margin = new Thickness(0, 2, 0, 0),
                HeightRequest = 13
            };
            // Both text and color come from the first entry of users_applied only. Whether the
            // label shows is bound separately to isStatusVisible. HeightRequest 13 fixes the
            // label's height.
            status.SetBinding(Label.TextProperty, "users_applied[0].statusString");
            status.SetBinding(Label.TextColorProperty, "users_applied[0].statusColor");
            status.SetBinding(VisualElement.IsVisibleProperty, "isStatusVisible");

            var dateColumn = new StackLayout
            {
                Children =
                {
                    CreateCaption("Date"),
                    CreateValue("formattedDate")
                }
            };

            var timeColumn = new StackLayout
            {
                Margin = new Thickness(5, 0, 0, 0),
                Children =
                {
                    CreateCaption("Time"),
                    CreateValue("start_time")
                }
            };

            // Date and time sit side by side, each a caption over a bold bound value. The time
            // column's left margin of 5 keeps the two apart.
            var dateTimeRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0, 7, 0, 0),
                Children = { dateColumn, timeColumn }
            };

            // The badge text is fixed; only the frame's visibility is bound, to isGigTypeVisible.
            // The text is white in both themes, on the Accent background.
            var gigType = new Label
            {
                StyleId = "GigType",
                Text = "RenleLia Comedy Festival",
                FontSize = 11,
                HorizontalTextAlignment = TextAlignment.Center
            };
            gigType.SetAppThemeColor(Label.TextColorProperty, Color.FromHex("#FFFFFF"), Color.FromHex("#FFFFFF"));

            var gigTypeFrame = new Frame
            {
                Padding = new Thickness(5),
                HasShadow = false,
                Margin = new Thickness(0, 7, 0, 0),
                CornerRadius = 12,
                HorizontalOptions = LayoutOptions.Start,
                Content = gigType
            };
            gigTypeFrame.SetBinding(VisualElement.IsVisibleProperty, "isGigTypeVisible");
            gigTypeFrame.SetAppThemeColor(VisualElement.BackgroundColorProperty, Accent, Accent);

            var detailsColumn = new StackLayout
            {
                Spacing = 0,
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Padding = new Thickness(5, 0, 0, 0),
                Children = { name, status, dateTimeRow, gigTypeFrame }
            };
            // Details go to column 1, row 0, which takes whatever width is left after the 110-wide
            // image column.
            grid.Children.Add(detailsColumn, 1, 0);

            return new ViewCell
            {
                View = new StackLayout
                {
                    Children = { grid }
                }
            };
        }

        /// <summary>
        /// Makes a caption with fixed text and theme-dependent color. It pairs with CreateValue.
        /// </summary>
        private static Label CreateCaption(string text)
        {
            var caption = new Label
            {
                Text = text,
                FontSize = 13
            };
            caption.SetAppThemeColor(Label.TextColorProperty, TextLight, TextDark);
            return caption;
        }

        /// <summary>
        /// path is a binding path on the cell's context, such as "formattedDate" or "start_time"
        /// above.
        /// </summary>
        private static Label CreateValue(string path)
        {
            var value = new Label
            {
                FontSize = 14,
                FontAttributes = FontAttributes.Bold
            };
            value.SetBinding(Label.TextProperty, path);
            value.SetAppThemeColor(Label.TextColorProperty, TextLight, TextDark);
            return value;
        }
    }
}
