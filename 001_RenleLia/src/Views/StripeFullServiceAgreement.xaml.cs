/*
 * Backs a compiled XAML page that is dismissed through its ClosePage handler.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenleLia.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class StripeFullServiceAgreement : ContentPage
    {

        public StripeFullServiceAgreement()
        {
            // Loads the layout declared in the XAML file.
            InitializeComponent();
        }

        public async void ClosePage(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();

        }

    }


}
