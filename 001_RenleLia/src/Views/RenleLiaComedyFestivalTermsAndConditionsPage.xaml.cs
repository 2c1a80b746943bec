/*
 * Code-behind for a XAML page, compiled ahead of time, whose ClosePage event handler dismisses it
 * from the modal stack.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenleLia.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class RenleLiaComedyFestivalTermsAndConditionsPage : ContentPage
    {

        public RenleLiaComedyFestivalTermsAndConditionsPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The handler is async void because XAML event handlers must have this signature.
        /// </summary>
        public async void ClosePage(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();

        }

    }


}
