/*
 * Backs a compiled XAML page that closes itself by popping the modal navigation stack.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenleLia.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PrivacyPolicyPage : ContentPage
    {

        public PrivacyPolicyPage()
        {
            InitializeComponent();
        }

        public async void ClosePage(object sender, EventArgs e)
        {
            // Pops the topmost modal page, which is expected to be this one.
            await Navigation.PopModalAsync();

        }

    }
}
