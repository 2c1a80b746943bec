using System;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace RenleLia.Views
{
    public partial class UpcomingGigsPage : ContentPage
    {
        public UpcomingGigsPage()
        {
            __InitComponentRuntime();
        }

        private async void GigsList_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            try
            {
                // Items appearing while a page is loading, or before any gigs exist, are ignored
                // so paging cannot advance twice or index an empty list.
                if (_isLoading || _gigs.Count == 0)
                    return;

                // Paging is triggered by the third-to-last item, so the next page starts before
                // the user reaches the end. With fewer than three gigs the index is negative, and
                // the resulting exception is swallowed below.
                if (e.Item == _gigs[_gigs.Count - 3])
                {
                    _isLoading = true;
                    _nextPage = _nextPage + 1;
                    _isLoading = false;
                }
            }
            catch (Exception)
            {
            }
        }

        private static DataTemplate CreateGroupHeaderTemplate()
        {
            // Each group header shows the group's Key, with text and background colours for both
            // light and dark themes.
            return new DataTemplate(() =>
            {
                var label = new Label();
                label.SetBinding(Label.TextProperty, "Key");
                label.SetAppThemeColor(Label.TextColorProperty, Color.FromHex("#000000"), Color.FromHex("#c2c6cb"));

                var stack = new StackLayout
                {
                    Spacing = 0,
                    Padding = new Thickness(10, 12, 0, 0)
                };
                stack.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex("#f2f2f6"), Color.FromHex("#303236"));
                stack.Children.Add(label);

                return new ViewCell
                {
                    Height = 45,
                    View = stack
                };
            });
        }
    }
}
