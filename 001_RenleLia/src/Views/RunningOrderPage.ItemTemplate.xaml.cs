/*
 * Builds the row template for the running-order list. Each time the list needs a cell, the factory
 * lambda builds a new horizontal row of controls and wraps it in a ViewCell. Each binding reads
 * from the item assigned to that cell: its Position, a nested comedian object for the picture and
 * names, and three flags that toggle status badges. CreateStatusBadge builds the badges, so all
 * three share one look and differ only in text, color and bound flag.
 */
using Xamarin.Forms;

namespace RenleLia.Views
{
    public partial class RunningOrderPage : ContentPage
    {
        private DataTemplate CreateRunningOrderItemTemplate()
        {
            // The lambda runs once per created cell, not once per template, so no control instance
            // is shared between two rows.
            return new DataTemplate(() =>
            {
                var row = new StackLayout
                {
                    Padding = new Thickness(20),
                    Margin = new Thickness(0, 0, 0, 5),
                    Orientation = StackOrientation.Horizontal
                };
                // The first color applies under the light app theme and the second under dark; the
                // value switches when the theme changes at run time.
                row.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex("#F9F9F9"), Color.FromHex("#303236"));

                var positionAndPicture = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal
                };

                var positionLabel = new Label
                {
                    FontSize = 24,
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                positionLabel.SetBinding(Label.TextProperty, "Position");
                // The color is looked up by key in the resource dictionaries rather than fixed
                // here, so the label follows any later change to the Primary resource.
                positionLabel.SetDynamicResource(Label.TextColorProperty, "Primary");
                positionAndPicture.Children.Add(positionLabel);

                // CornerRadius 24 is half of the 48 by 48 size, so with clipping on, the frame
                // renders as a circle; zero padding lets the image fill it edge to edge.
                var pictureFrame = new Frame
                {
                    Padding = new Thickness(0),
                    HasShadow = false,
                    IsClippedToBounds = true,
                    WidthRequest = 48,
                    HeightRequest = 48,
                    CornerRadius = 24,
                    BorderColor = Color.FromRgb(216, 218, 217),
                    VerticalOptions = LayoutOptions.Center
                };

                // The image matches the frame's 48 size, and AspectFill crops non-square pictures
                // to fill the circle instead of leaving empty bands.
                var profilePicturePreview = new Image
                {
                    StyleId = "profilePicturePreview",
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 48,
                    HeightRequest = 48,
                    Aspect = Aspect.AspectFill,
                    IsOpaque = true
                };
                // The dotted path walks from the item into its comedian property; the first and
                // last name labels below use the same path.
                profilePicturePreview.SetBinding(Image.SourceProperty, "comedian.ProfilePictureThumbnail");
                pictureFrame.Content = profilePicturePreview;
                positionAndPicture.Children.Add(pictureFrame);
                row.Children.Add(positionAndPicture);

                // FillAndExpand makes this container take the leftover width, which pushes the
                // status column to the row's right edge.
                var nameContainer = new StackLayout
                {
                    Spacing = 0,
                    Orientation = StackOrientation.Horizontal,
                    Margin = new Thickness(10, 3, 0, 0),
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };

                var nameRow = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };

                var fromUserName = new Label
                {
                    StyleId = "FromUserName",
                    FontSize = 15,
                    FontAttributes = FontAttributes.Bold
                };
                fromUserName.SetBinding(Label.TextProperty, "comedian.FirstName");
                fromUserName.SetAppThemeColor(Label.TextColorProperty, Color.FromHex("#3C453F"), Color.FromHex("#c2c6cb"));
                nameRow.Children.Add(fromUserName);

                var fromUserLastName = new Label
                {
                    StyleId = "FromUserLastName",
                    FontSize = 15,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.StartAndExpand
                };
                fromUserLastName.SetBinding(Label.TextProperty, "comedian.LastName");
                fromUserLastName.SetAppThemeColor(Label.TextColorProperty, Color.FromHex("#3C453F"), Color.FromHex("#c2c6cb"));
                nameRow.Children.Add(fromUserLastName);

                nameContainer.Children.Add(nameRow);
                row.Children.Add(nameContainer);

                // The badges stack vertically and each badge's visibility is bound on its own, so
                // none, one or several can show at once, depending on the item's flags.
                var statusContainer = new StackLayout
                {
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                statusContainer.Children.Add(CreateStatusBadge("Here", Color.FromRgb(54, 122, 246), "ShowIsHere"));
                statusContainer.Children.Add(CreateStatusBadge("Done", Color.FromRgb(46, 204, 113), "ShowIsDone"));
                statusContainer.Children.Add(CreateStatusBadge("No Show", Color.FromRgb(231, 76, 60), "ShowIsNoShow"));
                row.Children.Add(statusContainer);

                return new ViewCell { View = row };
            });
        }

        /// <summary>
        /// Builds one badge with fixed white text. visibilityPath is resolved against the badge's
        /// inherited binding context, which is the row's item, so the badge shows while that flag
        /// is true and hides while it is false.
        /// </summary>
        private static Frame CreateStatusBadge(string text, Color backgroundColor, string visibilityPath)
        {
            var badge = new Frame
            {
                HasShadow = false,
                BackgroundColor = backgroundColor,
                Padding = new Thickness(5, 2, 5, 2),
                CornerRadius = 8,
                HorizontalOptions = LayoutOptions.End,
                Content = new Label
                {
                    Text = text,
                    TextColor = Color.White,
                    HorizontalTextAlignment = TextAlignment.Center,
                    FontSize = 10
                }
            };
            badge.SetBinding(VisualElement.IsVisibleProperty, visibilityPath);
            return badge;
        }
    }
}
