/*
 * Shows the terms. Its close handler pops the top modal page, so the page must be pushed with
 * PushModalAsync, not PushAsync.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenleLia.Views
{
    /// <summary>
    /// The app's terms, opened modally from RegisterPage.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TermsAndConditionsPage : ContentPage
    {
        public TermsAndConditionsPage()
        {
            InitializeComponent();
        }

        public async void ClosePage(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }
    }
}
