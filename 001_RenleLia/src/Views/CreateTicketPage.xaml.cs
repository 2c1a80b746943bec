/*
 * Collects ticket settings as the step before the gig-creation summary, carrying forward the club,
 * gig details, date-times, image and spot details passed in from earlier steps. Continuing
 * validates the form, packs the entered values into a CreateTicketDetails and pushes
 * CreatingSummaryPage with everything. Skipping pushes the same page with a details object flagged
 * as skipped.
 */
using RenleLia.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenleLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreateTicketPage : ContentPage
    {
        /// <summary>
        /// Apart from _comedyClub's can_sell_tickets check in validation, these values are only
        /// handed on unchanged to the summary page.
        /// </summary>
        ComedyClub _comedyClub;
        int _comedyClubId;
        CreateGigDetails _createGigDetails;
        ObservableCollection<GigDateTime> _gigDateTimes;
        Plugin.Media.Abstractions.MediaFile _gigImage;
        List<CreateSpotDetails> _createSpotDetails;

        public CreateTicketPage(ComedyClub comedyClub, int comedyClubId, CreateGigDetails createGigDetails, ObservableCollection<GigDateTime> gigDateTimes, Plugin.Media.Abstractions.MediaFile gigImage, List<CreateSpotDetails> createSpotDetails)
        {
            InitializeComponent();
            // An empty title makes the back button on the next page show no text.
            NavigationPage.SetBackButtonTitle(this, "");

            _comedyClub = comedyClub;
            _comedyClubId = comedyClubId;
            _createGigDetails = createGigDetails;
            _gigDateTimes = gigDateTimes;
            _gigImage = gigImage;
            _createSpotDetails = createSpotDetails;
        }

        public async void startCreateTicket(object sender, EventArgs e)
        {

            // When validation fails nothing is pushed; the alert shown inside validation tells the
            // user why.
            if (validateFormFields())
            {
                CreateTicketDetails _createTicketDetails = new CreateTicketDetails();
                _createTicketDetails.title = Title.Text;
                _createTicketDetails.quantity = Quantity.Text;
                // The toggle is sent as the string "1" or "0", not as a bool.
                _createTicketDetails.absorbFee = AbsorbFee.IsToggled ? "1" : "0";
                _createTicketDetails.price = Price.Text;

                await Navigation.PushAsync(new CreatingSummaryPage(_comedyClub, _comedyClubId, _createGigDetails, _gigDateTimes, _gigImage, _createSpotDetails, _createTicketDetails));
            }
        }

        /// <summary>
        /// Checks run in order and stop at the first failure, showing a single alert. Quantity is
        /// only checked for being non-empty, not for being a number.
        /// </summary>
        public bool validateFormFields()
        {
            if (Title.Text == "" || Title.Text == null)
            {
                DisplayAlert("Oops", "Please enter an ticket title", "Ok");
                return false;
            }

            if (Quantity.Text == "" || Quantity.Text == null)
            {
                DisplayAlert("Oops", "Please enter a quantity", "Ok");
                return false;
            }

            if (Price.Text == "" || Price.Text == null)
            {
                DisplayAlert("Oops", "Please enter a price", "Ok");
                return false;
            }

            // float.TryParse rejects text like "abc" or "1,5" under an invariant-style culture,
            // since the numeric keyboard does not guarantee a parsable number.
            float price;
            if (!float.TryParse(Price.Text, out price))
            {
                DisplayAlert("Oops", "Please enter a valid price", "Ok");
                return false;
            }

            // A price of "5" with can_sell_tickets equal to 0 is rejected, while "0" passes, so
            // free tickets are allowed either way.
            if (price > 0 && _comedyClub.can_sell_tickets == 0)
            {
                DisplayAlert("Oops", "You can only sell free tickets until you setup your account to accept payment. \n \n Please go to settings to set this up.", "Ok");
                return false;
            }

            return true;
        }

        public void resetForm()
        {
            Title.Text = "";
            Quantity.Text = "";
            Price.Text = "";
        }

        public async void skipTickets(object sender, EventArgs e)
        {
            CreateTicketDetails _createTicketDetails = new CreateTicketDetails();
            // No validation runs here, and title, quantity and price stay unset.
            _createTicketDetails.skip = true;
            await Navigation.PushAsync(new CreatingSummaryPage(_comedyClub, _comedyClubId, _createGigDetails, _gigDateTimes, _gigImage, _createSpotDetails, _createTicketDetails));
        }
    }
}
