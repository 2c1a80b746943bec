/*
 * Builds a page whose grouped-list header cells show each group's Key in a padded label, with text
 * and background colors that switch between the light and dark app themes.
 */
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

        private static DataTemplate CreateGroupHeaderTemplate()
        {
            return new DataTemplate(() =>
            {
                var label = new Label();
                // Text comes from the Key property of whatever object the header cell is bound to.
                label.SetBinding(Label.TextProperty, "Key");
                // The first color applies in the light theme, the second in dark.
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
