/*
 * Collects one or more spot definitions for a gig whose club, details, dates and image were
 * gathered earlier and are passed in through the constructor. Each submit validates the fee and
 * applicant limit, rejects a spot type already added, turns the form into a CreateSpotDetails with
 * toggles encoded as "1" or "0", and appends it to a list kept for the page's lifetime. The user
 * then either resets the form to add another spot or moves on to CreateTicketPage, which receives
 * the earlier inputs plus every spot collected. The fee entry and the paid switch keep each other
 * in step through their change handlers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RenleLia.Models;
using Plugin.Media.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace RenleLia.Views
{
    public partial class CreateSpotPage : ContentPage
    {

        ComedyClub _comedyClub;
        int _comedyClubId;
        CreateGigDetails _createGigDetails;
        ObservableCollection<GigDateTime> _gigDateTimes;
        /// <summary>
        /// Grows with every accepted submit and is never cleared, so the duplicate check in
        /// validateFormFields sees every spot added on this page.
        /// </summary>
        List<CreateSpotDetails> _generatedSpots = new List<CreateSpotDetails>();
        MediaFile _gigImage;

        public CreateSpotPage(ComedyClub comedyClub, int comedyClubId, CreateGigDetails createGigDetails, ObservableCollection<GigDateTime> gigDateTimes, MediaFile gigImage)
        {
            InitializeComponent();
            NavigationPage.SetBackButtonTitle(this, "");
            _comedyClub = comedyClub;
            _comedyClubId = comedyClubId;
            _createGigDetails = createGigDetails;
            _gigImage = gigImage;
            _gigDateTimes = gigDateTimes;

            // Starts on the first picker entry, which selectedSpotType maps to code 1.
            SpotTypePicker.SelectedIndex = 0;

        }

        //########## on click submit button ##########
        public async void startCreateSpot(object sender, EventArgs e)
        {
            if (validateFormFields())
            {
                CreateSpotDetails createSpotDetails = new CreateSpotDetails();
                // Stored as the numeric code string, for example picker index 6 gives "9".
                createSpotDetails.spotType = selectedSpotType().ToString();
                createSpotDetails.mustConfirm = MustConfirm.IsToggled ? "1" : "0";
                createSpotDetails.isPaid = IsPaid.IsToggled ? "1" : "0";
                createSpotDetails.fee = Fee.Text;
                createSpotDetails.isBringer = IsBringer.IsToggled ? "1" : "0";
                createSpotDetails.isStayer = IsStayer.IsToggled ? "1" : "0";
                createSpotDetails.comedyClubId = _comedyClubId.ToString();
                createSpotDetails.applicantLimit = ApplicantLimit.Text;
                _generatedSpots.Add(createSpotDetails);
                
                // Answering No hands everything collected so far to the ticket page; Yes keeps the
                // list and clears the form for the next spot.
                if (await DisplayAlert("Spot Created!", "Do you want to create another spot?", "Yes", "No") == false)
                {
                    await Navigation.PushAsync(new CreateTicketPage(_comedyClub, _comedyClubId, _createGigDetails, _gigDateTimes, _gigImage, _generatedSpots));
                }
                else
                {
                    resetForm();
                }
            }
        }

        /// <summary>
        /// Checks run in order and stop at the first failure, showing one alert each time; for fee
        /// and applicant limit only emptiness is checked. A spot type already in _generatedSpots is
        /// rejected, so each type appears at most once per gig.
        /// </summary>
        public bool validateFormFields()
        {
            if (Fee.Text == "" || Fee.Text == null)
            {
                DisplayAlert("Oops", "Please enter a fee, if unpaid put 0", "Ok");
                return false;
            }
            if (ApplicantLimit.Text == "" || ApplicantLimit.Text == null)
            {
                DisplayAlert("Oops", "Please enter an number of spots", "Ok");
                return false;
            }
            if (_generatedSpots.Count() > 0)
            {
                foreach (CreateSpotDetails createSpotDetails in _generatedSpots)
                {
                    if (createSpotDetails.spotType == selectedSpotType().ToString())
                    {
                        // The stored code is turned back into a length for the message, for
                        // example "3" gives "10 mins".
                        DisplayAlert("Oops", "You already have a spot of " + selectedSpotTypeInMins(createSpotDetails.spotType) + " for this gig", "Ok");
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Clears the entry fields for another spot while the list of created spots stays as it is.
        /// </summary>
        public void resetForm()
        {
            SpotTypePicker.SelectedIndex = 0;
            Fee.Text = "";
            IsPaid.IsToggled = false;
            IsBringer.IsToggled = false;
            IsStayer.IsToggled = false;
            ApplicantLimit.Text = "";
        }

        /// <summary>
        /// Maps the picker position to the spot type code: indexes 0 to 5 give 1 to 6, index 6
        /// gives 9, and anything else, including -1 when nothing is selected, gives 0.
        /// </summary>
        public int selectedSpotType()
        {
            var selectedValue = 0;

            switch (SpotTypePicker.SelectedIndex)
            {
                case 0:
                    selectedValue = 1;
                    break;
                case 1:
                    selectedValue = 2;
                    break;
                case 2:
                    selectedValue = 3;
                    break;
                case 3:
                    selectedValue = 4;
                    break;
                case 4:
                    selectedValue = 5;
                    break;
                case 5:
                    selectedValue = 6;
                    break;
                case 6:
                    selectedValue = 9;
                    break;
                default:
                    selectedValue = 0;
                    break;
            }

            return selectedValue;
        }

        /// <summary>
        /// Reverse lookup from a code string to a length label for alerts; codes outside the seven
        /// known ones yield an empty string.
        /// </summary>
        public string selectedSpotTypeInMins(string selectedSpotType)
        {
            var selectedValue = "";

            switch (selectedSpotType)
            {
                case "1":
                    selectedValue = "5 mins";
                    break;
                case "2":
                    selectedValue = "7 mins";
                    break;
                case "3":
                    selectedValue = "10 mins";
                    break;
                case "4":
                    selectedValue = "15 mins";
                    break;
                case "5":
                    selectedValue = "20 mins";
                    break;
                case "6":
                    selectedValue = "25 mins";
                    break;
                case "9":
                    selectedValue = "30 mins";
                    break;
                default:
                    selectedValue = "";
                    break;
            }

            return selectedValue;
        }

        /// <summary>
        /// Keeps the paid switch in line with the fee: empty or exactly "0" means unpaid, and any
        /// other text, such as "0.00", means paid.
        /// </summary>
        public async void Fee_TextChanged(object sender, TextChangedEventArgs e)
        {
            if(Fee.Text == "0" || Fee.Text == "")
            {
                IsPaid.IsToggled = false;
            }
            else
            {
                IsPaid.IsToggled = true;
            }
        }

        /// <summary>
        /// Turning paid off forces the fee to "0", which re-enters Fee_TextChanged and leaves the
        /// switch off; turning it on leaves the fee unchanged.
        /// </summary>
        public async void IsPaid_Toggled(object sender, ToggledEventArgs e)
        {
            if(IsPaid.IsToggled == false)
            {
                Fee.Text = "0";
            }
        }
    }
}
