/*
 * Builds, in code, a list cell for one gig: a rounded image on the left, with the gig's name,
 * application status, date and start time on the right. Each label binds to a property path on the
 * cell's binding context, so the cell shows data only once a list item is assigned to it. Text
 * colours come from dynamic resources, so they follow the resource keys in scope rather than fixed
 * values. The status label is registered under "iOSStatus" in a name scope attached to the cell,
 * so it can be looked up by that name from the cell.
 */
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace RenleLia.Views
{
    public partial class ComedianProfilePage : ContentPage
    {
        static ViewCell CreateGigCell()
        {
            // Each call makes a new scope for its new cell, so registering "iOSStatus" in many
            // cells gives no duplicate-name clash.
            INameScope nameScope = new NameScope();

            // A fixed placeholder with an orange fill that sits beneath the gig image and shows
            // wherever that image has no picture.
            var backgroundImage = new Image
            {
                Source = "renleliaBackgroundSmall.png",
                BackgroundColor = Color.FromRgb(255, 122, 29),
                Aspect = Aspect.AspectFill,
                WidthRequest = 110,
                HeightRequest = 80
            };

            // The top margin of -80 equals the height of the background image. In the zero-spacing
            // stack, the gig image would start at y=80, and the margin pulls it back to y=0 so it
            // covers the placeholder.
            var gigImage = new CachedImage
            {
                Aspect = Aspect.AspectFill,
                WidthRequest = 110,
                HeightRequest = 80,
                Margin = new Thickness(0, -80, 0, 0),
                DownsampleToViewSize = true
            };
            // DownsampleToViewSize makes the loader decode the bound "image" at about the 110x80
            // view size.
            gigImage.SetBinding(CachedImage.SourceProperty, new Binding { Path = "image" });

            // Zero padding lets both images fill the frame, and clipping to the 10-unit corner
            // radius rounds their corners together.
            var imageFrame = new Frame
            {
                Padding = new Thickness(0),
                HasShadow = false,
                WidthRequest = 110,
                HeightRequest = 80,
                CornerRadius = 10,
                IsClippedToBounds = true,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.Start,
                Content = new StackLayout
                {
                    Spacing = 0,
                    Children = { backgroundImage, gigImage }
                }
            };

            var nameLabel = new Label
            {
                FontSize = 16,
                FontAttributes = FontAttributes.Bold,
                VerticalTextAlignment = TextAlignment.Start
            };
            nameLabel.SetBinding(Label.TextProperty, new Binding { Path = "formattedName" });
            nameLabel.SetDynamicResource(Label.TextColorProperty, "SecondaryColor");

            var statusLabel = new Label
            {
                StyleId = "iOSStatus",
                FontSize = 12,
                Margin = new Thickness(0, 2, 0, 0),
                HeightRequest = 13
            };
            // The path indexes the first entry of users_applied, so only that entry's statusString
            // is shown.
            statusLabel.SetBinding(Label.TextProperty, new Binding { Path = "users_applied[0].statusString" });
            statusLabel.SetDynamicResource(Label.TextColorProperty, "Primary");
            // Visibility is bound separately from the text. The fixed HeightRequest of 13 keeps
            // the label's space constant whenever it is visible.
            statusLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding { Path = "isStatusVisible" });
            nameScope.RegisterName("iOSStatus", statusLabel);

            var dateCaptionLabel = new Label { Text = "Date", FontSize = 13 };
            dateCaptionLabel.SetDynamicResource(Label.TextColorProperty, "Grey");

            var dateLabel = new Label { FontSize = 14, FontAttributes = FontAttributes.Bold };
            dateLabel.SetBinding(Label.TextProperty, new Binding { Path = "formattedDate" });
            dateLabel.SetDynamicResource(Label.TextColorProperty, "SecondaryColor");

            var timeCaptionLabel = new Label { Text = "Time", FontSize = 13 };
            timeCaptionLabel.SetDynamicResource(Label.TextColorProperty, "Grey");

            var timeLabel = new Label { FontSize = 14, FontAttributes = FontAttributes.Bold };
            timeLabel.SetBinding(Label.TextProperty, new Binding { Path = "start_time" });
            timeLabel.SetDynamicResource(Label.TextColorProperty, "SecondaryColor");

            // The top padding of 25 drops the text block below the image's top edge. The fixed
            // width keeps long names from pushing the row wider.
            var detailsLayout = new StackLayout
            {
                Spacing = 0,
                WidthRequest = 225,
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Padding = new Thickness(5, 25, 0, 0),
                Children =
                {
                    nameLabel,
                    statusLabel,
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Margin = new Thickness(0, 7, 0, 0),
                        Children =
                        {
                            new StackLayout
                            {
                                Children = { dateCaptionLabel, dateLabel }
                            },
                            new StackLayout
                            {
                                Margin = new Thickness(5, 0, 0, 0),
                                Children = { timeCaptionLabel, timeLabel }
                            }
                        }
                    }
                }
            };

            // The 130-unit height with clipping bounds the whole row, so oversized content is cut
            // off rather than stretching the cell.
            var cell = new ViewCell
            {
                View = new StackLayout
                {
                    Spacing = 0,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(15, 0, 15, 0),
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HeightRequest = 130,
                    IsClippedToBounds = true,
                    Children =
                    {
                        new StackLayout
                        {
                            Orientation = StackOrientation.Horizontal,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            Children = { imageFrame, detailsLayout }
                        }
                    }
                }
            };
            // Attaching the scope makes the name registered above resolvable from the cell itself.
            NameScope.SetNameScope(cell, nameScope);

            return cell;
        }
    }
}
