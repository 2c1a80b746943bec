/*
 * Builds the visual tree for one row of a club list and returns it as a ViewCell. A rounded frame
 * stacks a placeholder image and a bound logo in the same 110x80 area. Beside the frame sit the
 * name, a two-part address and the distance. Text comes from the "name", "sl1", "sl2" and
 * "distance" paths on each row's binding context, and text colours follow the app theme.
 */
using Xamarin.Forms;
using FFImageLoading.Forms;

namespace RenleLia.Views
{
	
	public partial class NearestComedyClubs : ContentPage
	{
		private sealed partial class ClubTemplate
		{
			/// <summary>
			/// Each call constructs new views and bindings, so no view instance is shared between
			/// the cells it returns.
			/// </summary>
			internal object LoadDataTemplate()
			{
				// SetAppThemeColor uses lightText in the light theme and darkText in the dark
				// theme.
				Color lightText = Color.FromHex("#000000");
				Color darkText = Color.FromHex("#c2c6cb");

				var image = new Image
				{
					Source = ImageSource.FromFile("iconBackgroundBlue.png"),
					BackgroundColor = new Color(0.9764705896377563, 0.9764705896377563, 0.9764705896377563, 1.0),
					Aspect = Aspect.AspectFit,
					WidthRequest = 110.0,
					HeightRequest = 80.0
				};

				// The -80 top margin equals the placeholder's height, so the logo is drawn on top
				// of the placeholder rather than below it. Changing either height means changing
				// this margin too.
				var logoImage = new CachedImage
				{
					Aspect = Aspect.AspectFit,
					WidthRequest = 110.0,
					HeightRequest = 80.0,
					Margin = new Thickness(0.0, -80.0, 0.0, 0.0),
					DownsampleToViewSize = true
				};
				logoImage.SetBinding(CachedImage.SourceProperty, new Binding("logo"));

				var imageStack = new StackLayout { Spacing = 0.0 };
				imageStack.Children.Add(image);
				imageStack.Children.Add(logoImage);

				// Clipping together with CornerRadius rounds the corners of both stacked images.
				var frame = new Frame
				{
					Padding = new Thickness(0),
					HasShadow = false,
					WidthRequest = 110.0,
					HeightRequest = 80.0,
					CornerRadius = 10f,
					IsClippedToBounds = true,
					VerticalOptions = LayoutOptions.CenterAndExpand,
					HorizontalOptions = LayoutOptions.Start,
					Content = imageStack
				};

				var nameLabel = new Label
				{
					FontSize = 16.0,
					FontAttributes = FontAttributes.Bold,
					VerticalTextAlignment = TextAlignment.Start
				};
				nameLabel.SetBinding(Label.TextProperty, new Binding("name"));
				nameLabel.SetAppThemeColor(Label.TextColorProperty, lightText, darkText);

				var sl1Label = new Label { FontSize = 12.0 };
				// The comma comes from this format and the leading space from sl2's format, and
				// the stack's zero spacing adds no gap. For example, "Main St" and "Springfield"
				// show as "Main St, Springfield".
				sl1Label.SetBinding(Label.TextProperty, new Binding("sl1", stringFormat: "{0},"));
				sl1Label.SetAppThemeColor(Label.TextColorProperty, lightText, darkText);

				var sl2Label = new Label { FontSize = 12.0 };
				sl2Label.SetBinding(Label.TextProperty, new Binding("sl2", stringFormat: " {0}"));
				sl2Label.SetAppThemeColor(Label.TextColorProperty, lightText, darkText);

				var addressStack = new StackLayout
				{
					Spacing = 0.0,
					Orientation = StackOrientation.Horizontal,
					Margin = new Thickness(0.0, 10.0, 0.0, 10.0)
				};
				addressStack.Children.Add(sl1Label);
				addressStack.Children.Add(sl2Label);

				var distanceLabel = new Label { FontSize = 12.0 };
				// A distance of 2.5 renders as "2.5mi", with no space.
				distanceLabel.SetBinding(Label.TextProperty, new Binding("distance", stringFormat: "{0}mi"));
				distanceLabel.SetAppThemeColor(Label.TextColorProperty, lightText, darkText);

				var detailsStack = new StackLayout
				{
					Spacing = 0.0,
					Orientation = StackOrientation.Vertical,
					VerticalOptions = LayoutOptions.Start,
					HorizontalOptions = LayoutOptions.StartAndExpand,
					Padding = new Thickness(5, 30, 0, 0)
				};
				detailsStack.Children.Add(nameLabel);
				detailsStack.Children.Add(addressStack);
				detailsStack.Children.Add(distanceLabel);

				var rowStack = new StackLayout
				{
					Orientation = StackOrientation.Horizontal,
					VerticalOptions = LayoutOptions.FillAndExpand
				};
				rowStack.Children.Add(frame);
				rowStack.Children.Add(detailsStack);

				// The 130 height request fixes the row height, and the 80-high frame is vertically
				// centred within it.
				var paddedRow = new StackLayout
				{
					Spacing = 0.0,
					Padding = new Thickness(15, 0, 15, 0),
					HeightRequest = 130.0
				};
				paddedRow.Children.Add(rowStack);

				var viewCell = new ViewCell();
				viewCell.View = paddedRow;
				return viewCell;
			}
		}
	}
}
