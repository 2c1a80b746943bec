/*
 * Builds in code the list-row template for a page of nearby comedy clubs. Each row is a ViewCell
 * whose grid puts a rounded logo in a fixed 110-wide left column and the club's name, location and
 * distance in the remaining star-width column. Every view binds by property name to the row's
 * binding context, so rows show data only from properties named logo, name, sl1, sl2 and distance.
 */
using Xamarin.Forms;
using FFImageLoading.Forms;

namespace RenleLia.Views
{
    public partial class NearestComedyClubs : ContentPage
    {
        private static DataTemplate CreateClubItemTemplate()
        {
            // The factory lambda is invoked whenever the list needs a new cell, so each call
            // builds a fresh, unshared view tree.
            return new DataTemplate(() =>
            {
                var logoBackground = new Image
                {
                    Source = ImageSource.FromFile("renleliaBackgroundSmall.png"),
                    BackgroundColor = Color.FromHex("#F9F9F9"),
                    Aspect = Aspect.AspectFill,
                    WidthRequest = 110,
                    HeightRequest = 80
                };

                // The -80 top margin pulls the logo up by the full 80-unit height of the
                // background image stacked above it, so the logo draws over that placeholder
                // instead of below it; changing either height alone misaligns them.
                var logo = new CachedImage
                {
                    Aspect = Aspect.AspectFill,
                    HeightRequest = 80,
                    Margin = new Thickness(0, -80, 0, 0),
                    DownsampleToViewSize = true
                };
                logo.SetBinding(CachedImage.SourceProperty, "logo");

                var logoStack = new StackLayout { Spacing = 0 };
                logoStack.Children.Add(logoBackground);
                logoStack.Children.Add(logo);

                // Zero padding plus IsClippedToBounds lets the 10-unit corner radius clip both
                // overlapping images.
                var logoFrame = new Frame
                {
                    Padding = new Thickness(0),
                    HasShadow = false,
                    CornerRadius = 10,
                    IsClippedToBounds = true,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.Start,
                    Content = logoStack
                };
                Grid.SetColumn(logoFrame, 0);
                Grid.SetRow(logoFrame, 0);

                var nameLabel = new Label
                {
                    FontSize = 16,
                    FontAttributes = FontAttributes.Bold,
                    VerticalTextAlignment = TextAlignment.Start
                };
                nameLabel.SetBinding(Label.TextProperty, "name");
                // Black text for the light theme, light grey for the dark theme.
                nameLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromHex("#000000"), Color.FromHex("#c2c6cb"));

                var firstLocationLabel = new Label { FontSize = 12 };
                // The trailing comma here and the leading space on the next label, with zero stack
                // spacing, render sl1 "Austin" and sl2 "TX" as "Austin, TX".
                firstLocationLabel.SetBinding(Label.TextProperty, "sl1", stringFormat: "{0},");
                firstLocationLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromHex("#000000"), Color.FromHex("#c2c6cb"));

                var secondLocationLabel = new Label { FontSize = 12 };
                secondLocationLabel.SetBinding(Label.TextProperty, "sl2", stringFormat: " {0}");
                secondLocationLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromHex("#000000"), Color.FromHex("#c2c6cb"));

                var locationStack = new StackLayout
                {
                    Spacing = 0,
                    Orientation = StackOrientation.Horizontal,
                    Margin = new Thickness(0, 10, 0, 10)
                };
                locationStack.Children.Add(firstLocationLabel);
                locationStack.Children.Add(secondLocationLabel);

                var distanceLabel = new Label { FontSize = 12 };
                // No space is inserted, so a distance of 2.3 shows as "2.3mi".
                distanceLabel.SetBinding(Label.TextProperty, "distance", stringFormat: "{0}mi");
                distanceLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromHex("#000000"), Color.FromHex("#c2c6cb"));

                var detailsStack = new StackLayout
                {
                    Spacing = 0,
                    Margin = new Thickness(0, 23, 0, 0)
                };
                Grid.SetColumn(detailsStack, 1);
                Grid.SetRow(detailsStack, 0);
                detailsStack.Children.Add(nameLabel);
                detailsStack.Children.Add(locationStack);
                detailsStack.Children.Add(distanceLabel);

                var grid = new Grid();
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(110) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                // Row 0 is fixed at 130, taller than the 80-high logo frame, which CenterAndExpand
                // centres vertically; the star row holds no children.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(130) });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                grid.Children.Add(logoFrame);
                grid.Children.Add(detailsStack);

                var root = new StackLayout
                {
                    Spacing = 0,
                    Padding = new Thickness(10, 8, 0, 0)
                };
                root.Children.Add(grid);

                return new ViewCell { View = root };
            });
        }
    }
}
