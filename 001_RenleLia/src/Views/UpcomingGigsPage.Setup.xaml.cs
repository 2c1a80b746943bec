/*
 * Sets up the upcoming-gigs list to show grouped rows, with group headers built in code and the
 * row template chosen by platform when the page is constructed.
 */
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenleLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UpcomingGigsPage : ContentPage
    {
        public UpcomingGigsPage()
        {
            InitializeComponent();
            // The filter gets the page itself and is created after InitializeComponent, so the
            // XAML-named elements already exist when it receives the page.
            _gigsFilter = new GigsFilter(this);
            UpcomingGigs.IsGroupingEnabled = true;
            // Headers only appear because grouping is enabled on the line above.
            UpcomingGigs.GroupHeaderTemplate = CreateGroupHeaderTemplate();
            // iOS builds rows from LoadDataTemplate, and every other platform builds them from
            // CreateGigCell.
            UpcomingGigs.ItemTemplate = Device.RuntimePlatform == Device.iOS ? new DataTemplate(LoadDataTemplate) : new DataTemplate(CreateGigCell);
        }

        private static DataTemplate CreateGroupHeaderTemplate()
        {
            return new DataTemplate(() =>
            {
                var headerLabel = new Label();
                // Each header shows the Key property of its group object.
                headerLabel.SetBinding(Label.TextProperty, "Key");
                // The first color is used in the light theme and the second in the dark theme.
                headerLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromHex("#000000"), Color.FromHex("#c2c6cb"));

                var headerLayout = new StackLayout
                {
                    Spacing = 0,
                    Padding = new Thickness(10, 12, 0, 0)
                };
                headerLayout.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex("#f2f2f6"), Color.FromHex("#303236"));
                headerLayout.Children.Add(headerLabel);

                // Header rows have a fixed height of 45.
                return new ViewCell
                {
                    Height = 45,
                    View = headerLayout
                };
            });
        }
    }
}
