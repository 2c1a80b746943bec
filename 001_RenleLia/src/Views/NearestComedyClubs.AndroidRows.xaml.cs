using Xamarin.Forms;
using FFImageLoading.Forms;

namespace RenleLia.Views
{
	
	public partial class NearestComedyClubs : ContentPage
	{
		private sealed partial class ClubTemplate
		{
			internal object LoadDataTemplate()
			{
				// Each label gets black text in the light theme and this grey in the dark theme.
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

				var cachedImage = new CachedImage
				{
					Aspect = Aspect.AspectFit,
					WidthRequest = 110.0,
					HeightRequest = 80.0,
					Margin = new Thickness(0.0, -80.0, 0.0, 0.0),
					DownsampleToViewSize = true
				};
				// The logo comes from the row item's "logo" property; until it loads, or if it is
				// empty, only the placeholder shows.
				cachedImage.SetBinding(CachedImage.SourceProperty, new Binding("logo"));

				var stackLayout = new StackLayout { Spacing = 0.0 };
				stackLayout.Children.Add(image);
				// Added after the placeholder, so the logo sits on top of it; the -80 top margin
				// equals the placeholder's 80 height, pulling the logo up over the image rather
				// than below it.
				stackLayout.Children.Add(cachedImage);

				// Padding 0 and IsClippedToBounds make the 10-unit corner radius cut both stacked
				// images, which share the frame's 110x80 size.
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
					Content = stackLayout
				};

				var label = new Label
				{
					FontSize = 16.0,
					FontAttributes = FontAttributes.Bold,
					VerticalTextAlignment = TextAlignment.Start
				};
				label.SetBinding(Label.TextProperty, new Binding("name"));
				label.SetAppThemeColor(Label.TextColorProperty, lightText, darkText);

				var label1 = new Label { FontSize = 12.0 };
				// The comma after the first address line and the leading space in the second give,
				// for example, "12 Main St, Springfield" on one line.
				label1.SetBinding(Label.TextProperty, new Binding("sl1", stringFormat: "{0},"));
				label1.SetAppThemeColor(Label.TextColorProperty, lightText, darkText);

				var label2 = new Label { FontSize = 12.0 };
				label2.SetBinding(Label.TextProperty, new Binding("sl2", stringFormat: " {0}"));
				label2.SetAppThemeColor(Label.TextColorProperty, lightText, darkText);

				var stackLayout2 = new StackLayout
				{
					Spacing = 0.0,
					Orientation = StackOrientation.Horizontal,
					Margin = new Thickness(0.0, 10.0, 0.0, 10.0)
				};
				stackLayout2.Children.Add(label1);
				stackLayout2.Children.Add(label2);

				var label3 = new Label { FontSize = 12.0 };
				// No space before "mi", so a distance of 2.5 shows as "2.5mi".
				label3.SetBinding(Label.TextProperty, new Binding("distance", stringFormat: "{0}mi"));
				label3.SetAppThemeColor(Label.TextColorProperty, lightText, darkText);

				var stackLayout1 = new StackLayout
				{
					Spacing = 0.0,
					Orientation = StackOrientation.Vertical,
					VerticalOptions = LayoutOptions.Start,
					HorizontalOptions = LayoutOptions.StartAndExpand,
					Padding = new Thickness(5, 30, 0, 0)
				};
				stackLayout1.Children.Add(label);
				stackLayout1.Children.Add(stackLayout2);
				stackLayout1.Children.Add(label3);

				var stackLayout3 = new StackLayout
				{
					Orientation = StackOrientation.Horizontal,
					VerticalOptions = LayoutOptions.FillAndExpand
				};
				stackLayout3.Children.Add(frame);
				stackLayout3.Children.Add(stackLayout1);

				// The fixed 130 height keeps every row the same size whatever the text length.
				var stackLayout4 = new StackLayout
				{
					Spacing = 0.0,
					Padding = new Thickness(15, 0, 15, 0),
					HeightRequest = 130.0
				};
				stackLayout4.Children.Add(stackLayout3);

				var viewCell = new ViewCell();
				viewCell.View = stackLayout4;
				return viewCell;
			}
		}
	}
}
