/*
 * Collects a comedy festival show registration from form controls, validates it, and submits it
 * through the ISDKInterface service resolved from DependencyService. Date tiles add and remove
 * entries in _selectedDates, and the terms tick or switch flips termsAccepted. validateFormFields
 * reads both of these, and startCreateShow joins the dates into one string before building the
 * RenleLiaComedyFestival object. On a non-null response the page pushes ComedyFestivalPaymentPage
 * with the new show's Id; on a null response or any exception it alerts the user and shows the
 * submit button again. The constructor styles the app's navigation bar for the current light or
 * dark theme and resets the three pickers to index 0.
 */
using RenleLia.Models;
using RenleLia.Services;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenleLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ComedyFestivalRegistrationPage : ContentPage
    {
        /// <summary>
        /// Resolved once, when the page is constructed, from whatever implementation is registered
        /// with Xamarin.Forms DependencyService; startCreateShow uses it for the registration call.
        /// </summary>
        ISDKInterface _sdk = DependencyService.Get<ISDKInterface>();

        /// <summary>
        /// Holds the display strings of the tapped date tiles in tap order, not calendar order.
        /// Each tile handler adds its date only when the tile was unhighlighted, so a date appears
        /// at most once.
        /// </summary>
        List<string> _selectedDates = new List<string>();

        /// <summary>
        /// Requires Application.Current.MainPage to be a NavigationPage, because the casts below
        /// throw InvalidCastException for any other page type.
        /// </summary>
        public ComedyFestivalRegistrationPage() 
        {
            InitializeComponent();

            // Reads the device theme once, at construction; a theme change while the page is open
            // does not recolour the bar.
            if (AppInfo.RequestedTheme == AppTheme.Dark)
            {
                ((NavigationPage)Application.Current.MainPage).BarTextColor = Color.White;
                ((NavigationPage)Application.Current.MainPage).BarBackgroundColor = Color.FromHex("#282a2f");
            }
            else
            {
                ((NavigationPage)Application.Current.MainPage).BarTextColor = Color.Black;
                ((NavigationPage)Application.Current.MainPage).BarBackgroundColor = Color.White;
            }

            // Index 0 of the show type picker serves as the "nothing chosen" entry, because
            // validateFormFields rejects SelectedIndex 0.
            ShowTypePicker.SelectedIndex = 0;

            // The submitted VenueCity and VenueCountry are fixed strings in startCreateShow, so
            // these two picker positions do not reach the request.
            CityPicker.SelectedIndex = 0;

            CountryPicker.SelectedIndex = 0;
        }

        /// <summary>
        /// Runs validation first; when it fails, the method returns without touching the button or
        /// frame, and validateFormFields has already shown the reason.
        /// </summary>
        public async void startCreateShow(Object sender, EventArgs e)
        {
            try
            {
                if (validateFormFields())
                {
                    // The submit button is hidden while the request runs, so it cannot be pressed
                    // again during the await. It is shown again when the response is null or the
                    // request fails.
                    SumbitShow.IsVisible = false;
                    // CreatingShowFrame stays visible on success, because the page navigates away
                    // instead of restoring the form.
                    CreatingShowFrame.IsVisible = true;

                    // Each date is followed by ", ", so the string keeps a trailing separator. For
                    // example, tapping Tue11 then Mon10 gives "Tuesday 11th January, Monday 10th
                    // January, ".
                    string festivalShowDates = "";
                    _selectedDates.ForEach(x => festivalShowDates += $"{x}, ");

                    // Text values are copied as the Entry controls hold them, with no trimming.
                    // Validation has already ensured that each field used here is neither null nor
                    // "".
                    RenleLiaComedyFestival festivalShow = new RenleLiaComedyFestival
                    {
                        ShowName = ShowName.Text,
                        ShowType = ShowTypePicker.SelectedItem.ToString(),
                        ActsAppearing = ActsAppearing.Text,
                        Dates = festivalShowDates,
                        Description = ShowDescription.Text,
                        TicketPrices = TicketPrices.Text,
                        VenueCapacity = VenueCapacity.Text,
                        VenueName = VenueName.Text,
                        VenueSl1 = Sl1.Text,
                        VenueSl2 = Sl2.Text,
                        VenueTown = Town.Text,
                        VenueCity = "London",
                        VenuePostcode = PostCode.Text,
                        VenueCountry = "United Kingdom",
                    };

                    // Any exception from this call, or from building the object above, is handled
                    // by the catch block, which shows the same alert as a null response.
                    var response = await _sdk.registerRenleLiaComedyFestivalShow(festivalShow);

                    if (response != null)
                    {
                        // Uses response.Show.Id to tell the payment page which registered show to
                        // charge for.
                        await Navigation.PushAsync(new ComedyFestivalPaymentPage(response.Show.Id));
                    }
                    else
                    {
                        await DisplayAlert("Oops!", "Something went wrong while registering your show", "Ok");
                        
                        // Restores the form so the user can correct input and submit again.
                        SumbitShow.IsVisible = true;
                        CreatingShowFrame.IsVisible = false;
                    }
                }
            }
            catch (Exception)
            {
                // Catches every exception type, so the user sees one generic message whatever
                // failed.
                await DisplayAlert("Oops!", "Something went wrong while registering your show", "Ok");

                SumbitShow.IsVisible = true;
                CreatingShowFrame.IsVisible = false;
            }
        }

        /// <summary>
        /// Checks fields in a fixed order and stops at the first failure, so only one alert appears
        /// per attempt. Returns true only when every check passes, including the terms flag.
        /// </summary>
        public bool validateFormFields()
        {
            // Only null and "" count as empty; a value of spaces alone passes this check and the
            // others below.
            if (ShowName.Text == "" || ShowName.Text == null)
            {
                // The alert is started but not awaited, so the method returns false while the
                // dialog is still on screen.
                DisplayAlert("Oops", "Please enter the name of your show", "Ok");
                return false;
            }
            else if (ShowTypePicker.SelectedIndex == 0)
            {
                DisplayAlert("Oops", "Please select your show type", "Ok");
                return false;
            }
            else if (ActsAppearing.Text == "" || ActsAppearing.Text == null)
            {
                DisplayAlert("Oops", "Please enter the name(s) of the acts appearing. If your show is an open mic, gong show or clap off, just enter your name.", "Ok");
                return false;
            }
            else if (_selectedDates.Count < 1)
            {
                DisplayAlert("Oops", "Please select the date(s) of your show", "Ok");
                return false;
            }
            else if (ShowDescription.Text == "" || ShowDescription.Text == null)
            {
                DisplayAlert("Oops", "Please enter the description of your show", "Ok");
                return false;
            }
            else if (TicketPrices.Text == "" || TicketPrices.Text == null)
            {
                DisplayAlert("Oops", "Please enter the ticket price(s) of your show", "Ok");
                return false;
            }
            else if (VenueCapacity.Text == "" || VenueCapacity.Text == null)
            {
                DisplayAlert("Oops", "Please enter the venue capacity", "Ok");
                return false;
            }
            else if (VenueName.Text == "" || VenueName.Text == null)
            {
                DisplayAlert("Oops", "Please enter the venue name", "Ok");
                return false;
            }
            else if (Sl1.Text == "" || Sl1.Text == null)
            {
                DisplayAlert("Oops", "Please enter the venue street line 1", "Ok");
                return false;
            }
            else if (Sl2.Text == "" || Sl2.Text == null)
            {
                DisplayAlert("Oops", "Please enter the venue street line 2", "Ok");
                return false;
            }
            else if (Town.Text == "" || Town.Text == null)
            {
                DisplayAlert("Oops", "Please enter the venue town", "Ok");
                return false;
            }
            else if (PostCode.Text == "" || PostCode.Text == null)
            {
                DisplayAlert("Oops", "Please enter venue postcode", "Ok");
                return false;
            }
            else if (validateTermsAccepted() == false)
            {
                DisplayAlert("Oops", "Please accept the RenleLia comedy festival terms and conditions", "Ok");
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Recomputes the remaining count from the full description length on every text change.
        /// For example, 485 characters leaves 15, which lands in the orange branch.
        /// </summary>
        public async void updateCharacterCounter(Object sender, TextChangedEventArgs e)
        {
            int ShowDescriptionCharCount = 500 - ShowDescription.Text.Length;

            ShowDescriptionCharacterCount.Text = $"{ShowDescriptionCharCount}";

            // The range 1 to 20 is orange. Exactly 0 turns the frame red with white text. Anything
            // else, including values above 20 and any below zero, uses the default grey.
            if ((ShowDescriptionCharCount <= 20) && (ShowDescriptionCharCount > 0))
            {
                ShowDescriptionCharacterCount.TextColor = Color.FromHex("#e67e22");
                ShowDescriptionCharacterCountLeft.TextColor = Color.FromHex("#e67e22");
                ShowDescriptionCharacterCountFrame.BackgroundColor = Color.Transparent;
            }
            else if (ShowDescriptionCharCount == 0)
            {
                ShowDescriptionCharacterCount.TextColor = Color.FromHex("#FFFFFF");
                ShowDescriptionCharacterCountLeft.TextColor = Color.FromHex("#FFFFFF");
                ShowDescriptionCharacterCountFrame.BackgroundColor = Color.FromHex("#e74c3c");
            }
            else
            {
                ShowDescriptionCharacterCount.TextColor = Color.FromHex("#3C453F");
                ShowDescriptionCharacterCountLeft.TextColor = Color.FromHex("#3C453F");
                ShowDescriptionCharacterCountFrame.BackgroundColor = Color.Transparent;
            }
        }

        /// <summary>
        /// The highlight colour #ac92ec on the frame border is the only record of whether this tile
        /// is selected. The check here and the colour set in the else branch must stay identical,
        /// or the tile cannot be turned off and the list gets duplicates.
        /// </summary>
        public async void Mon10Tapped(Object sender, EventArgs e)
        {
            if (Mon10Frame.BorderColor == Color.FromHex("#ac92ec"))
            {
                Mon10Frame.BackgroundColor = Color.Transparent;
                Mon10Frame.BorderColor = Color.Transparent;
                Mon10Label1.TextColor = Color.FromHex("#3C453F");
                Mon10Label2.TextColor = Color.FromHex("#3C453F");

                // The string removed here must match the one added below exactly, or removal finds
                // nothing and the date is still submitted.
                _selectedDates.Remove("Monday 10th January");
            }
            else
            {
                Mon10Frame.BackgroundColor = Color.FromHex("#ac92ec");
                Mon10Frame.BorderColor = Color.FromHex("#ac92ec");
                Mon10Label1.TextColor = Color.FromHex("#FFFFFF");
                Mon10Label2.TextColor = Color.FromHex("#FFFFFF");

                _selectedDates.Add("Monday 10th January");
            }
        }

        /// <summary>
        /// Same toggle as Mon10Tapped: the border colour decides whether this tile's date is
        /// removed from or added to _selectedDates.
        /// </summary>
        public async void Tue11Tapped(Object sender, EventArgs e)
        {
            if (Tue11Frame.BorderColor == Color.FromHex("#ac92ec"))
            {
                Tue11Frame.BackgroundColor = Color.Transparent;
                Tue11Frame.BorderColor = Color.Transparent;
                Tue11Label1.TextColor = Color.FromHex("#3C453F");
                Tue11Label2.TextColor = Color.FromHex("#3C453F");

                _selectedDates.Remove("Tuesday 11th January");
            }
            else
            {
                Tue11Frame.BackgroundColor = Color.FromHex("#ac92ec");
                Tue11Frame.BorderColor = Color.FromHex("#ac92ec");
                Tue11Label1.TextColor = Color.FromHex("#FFFFFF");
                Tue11Label2.TextColor = Color.FromHex("#FFFFFF");

                _selectedDates.Add("Tuesday 11th January");
            }
        }

        /// <summary>
        /// Same toggle pattern as Mon10Tapped, for its own frame, labels and date string.
        /// </summary>
        public async void Wed12Tapped(Object sender, EventArgs e)
        {
            if (Wed12Frame.BorderColor == Color.FromHex("#ac92ec"))
            {
                Wed12Frame.BackgroundColor = Color.Transparent;
                Wed12Frame.BorderColor = Color.Transparent;
                Wed12Label1.TextColor = Color.FromHex("#3C453F");
                Wed12Label2.TextColor = Color.FromHex("#3C453F");

                _selectedDates.Remove("Wednesday 12th January");
            }
            else
            {
                Wed12Frame.BackgroundColor = Color.FromHex("#ac92ec");
                Wed12Frame.BorderColor = Color.FromHex("#ac92ec");
                Wed12Label1.TextColor = Color.FromHex("#FFFFFF");
                Wed12Label2.TextColor = Color.FromHex("#FFFFFF");

                _selectedDates.Add("Wednesday 12th January");
            }
        }

        /// <summary>
        /// Same toggle pattern as Mon10Tapped; the text passed to Remove and to Add must stay the
        /// same.
        /// </summary>
        public async void Thu13Tapped(Object sender, EventArgs e)
        {
            if (Thu13Frame.BorderColor == Color.FromHex("#ac92ec"))
            {
                Thu13Frame.BackgroundColor = Color.Transparent;
                Thu13Frame.BorderColor = Color.Transparent;
                Thu13Label1.TextColor = Color.FromHex("#3C453F");
                Thu13Label2.TextColor = Color.FromHex("#3C453F");

                _selectedDates.Remove("Thursday 13th January");
            }
            else
            {
                Thu13Frame.BackgroundColor = Color.FromHex("#ac92ec");
                Thu13Frame.BorderColor = Color.FromHex("#ac92ec");
                Thu13Label1.TextColor = Color.FromHex("#FFFFFF");
                Thu13Label2.TextColor = Color.FromHex("#FFFFFF");

                _selectedDates.Add("Thursday 13th January");
            }
        }

        /// <summary>
        /// Same toggle pattern as Mon10Tapped, keyed on Fri14Frame's border colour.
        /// </summary>
        public async void Fri14Tapped(Object sender, EventArgs e)
        {
            if (Fri14Frame.BorderColor == Color.FromHex("#ac92ec"))
            {
                Fri14Frame.BackgroundColor = Color.Transparent;
                Fri14Frame.BorderColor = Color.Transparent;
                Fri14Label1.TextColor = Color.FromHex("#3C453F");
                Fri14Label2.TextColor = Color.FromHex("#3C453F");

                _selectedDates.Remove("Friday 14th January");
            }
            else
            {
                Fri14Frame.BackgroundColor = Color.FromHex("#ac92ec");
                Fri14Frame.BorderColor = Color.FromHex("#ac92ec");
                Fri14Label1.TextColor = Color.FromHex("#FFFFFF");
                Fri14Label2.TextColor = Color.FromHex("#FFFFFF");

                _selectedDates.Add("Friday 14th January");
            }
        }

        /// <summary>
        /// Same toggle pattern as Mon10Tapped, keyed on Sat15Frame's border colour.
        /// </summary>
        public async void Sat15Tapped(Object sender, EventArgs e)
        {
            if (Sat15Frame.BorderColor == Color.FromHex("#ac92ec"))
            {
                Sat15Frame.BackgroundColor = Color.Transparent;
                Sat15Frame.BorderColor = Color.Transparent;
                Sat15Label1.TextColor = Color.FromHex("#3C453F");
                Sat15Label2.TextColor = Color.FromHex("#3C453F");
                _selectedDates.Remove("Saturday 15th January");
            }
            else
            {
                Sat15Frame.BackgroundColor = Color.FromHex("#ac92ec");
                Sat15Frame.BorderColor = Color.FromHex("#ac92ec");
                Sat15Label1.TextColor = Color.FromHex("#FFFFFF");
                Sat15Label2.TextColor = Color.FromHex("#FFFFFF");
                _selectedDates.Add("Saturday 15th January");
            }
        }

        /// <summary>
        /// Same toggle pattern as Mon10Tapped, keyed on Sun16Frame's border colour.
        /// </summary>
        public async void Sun16Tapped(Object sender, EventArgs e)
        {
            if (Sun16Frame.BorderColor == Color.FromHex("#ac92ec"))
            {
                Sun16Frame.BackgroundColor = Color.Transparent;
                Sun16Frame.BorderColor = Color.Transparent;
                Sun16Label1.TextColor = Color.FromHex("#3C453F");
                Sun16Label2.TextColor = Color.FromHex("#3C453F");
                _selectedDates.Remove("Sunday 16th January");
            }
            else
            {
                Sun16Frame.BackgroundColor = Color.FromHex("#ac92ec");
                Sun16Frame.BorderColor = Color.FromHex("#ac92ec");
                Sun16Label1.TextColor = Color.FromHex("#FFFFFF");
                Sun16Label2.TextColor = Color.FromHex("#FFFFFF");
                _selectedDates.Add("Sunday 16th January");
            }
        }

        /// <summary>
        /// Same toggle pattern as Mon10Tapped, keyed on Mon17Frame's border colour.
        /// </summary>
        public async void Mon17Tapped(Object sender, EventArgs e)
        {
            if (Mon17Frame.BorderColor == Color.FromHex("#ac92ec"))
            {
                Mon17Frame.BackgroundColor = Color.Transparent;
                Mon17Frame.BorderColor = Color.Transparent;
                Mon17Label1.TextColor = Color.FromHex("#3C453F");
                Mon17Label2.TextColor = Color.FromHex("#3C453F");
                _selectedDates.Remove("Monday 17th January");
            }
            else
            {
                Mon17Frame.BackgroundColor = Color.FromHex("#ac92ec");
                Mon17Frame.BorderColor = Color.FromHex("#ac92ec");
                Mon17Label1.TextColor = Color.FromHex("#FFFFFF");
                Mon17Label2.TextColor = Color.FromHex("#FFFFFF");
                _selectedDates.Add("Monday 17th January");
            }
        }

        /// <summary>
        /// Same toggle pattern as Mon10Tapped, keyed on Tue18Frame's border colour.
        /// </summary>
        public async void Tue18Tapped(Object sender, EventArgs e)
        {
            if (Tue18Frame.BorderColor == Color.FromHex("#ac92ec"))
            {
                Tue18Frame.BackgroundColor = Color.Transparent;
                Tue18Frame.BorderColor = Color.Transparent;
                Tue18Label1.TextColor = Color.FromHex("#3C453F");
                Tue18Label2.TextColor = Color.FromHex("#3C453F");
                _selectedDates.Remove("Tuesday 18th January");
            }
            else
            {
                Tue18Frame.BackgroundColor = Color.FromHex("#ac92ec");
                Tue18Frame.BorderColor = Color.FromHex("#ac92ec");
                Tue18Label1.TextColor = Color.FromHex("#FFFFFF");
                Tue18Label2.TextColor = Color.FromHex("#FFFFFF");
                _selectedDates.Add("Tuesday 18th January");
            }
        }

        /// <summary>
        /// Same toggle pattern as Mon10Tapped, keyed on Wed19Frame's border colour.
        /// </summary>
        public async void Wed19Tapped(Object sender, EventArgs e)
        {
            if (Wed19Frame.BorderColor == Color.FromHex("#ac92ec"))
            {
                Wed19Frame.BackgroundColor = Color.Transparent;
                Wed19Frame.BorderColor = Color.Transparent;
                Wed19Label1.TextColor = Color.FromHex("#3C453F");
                Wed19Label2.TextColor = Color.FromHex("#3C453F");
                _selectedDates.Remove("Wednesday 19th January");
            }
            else
            {
                Wed19Frame.BackgroundColor = Color.FromHex("#ac92ec");
                Wed19Frame.BorderColor = Color.FromHex("#ac92ec");
                Wed19Label1.TextColor = Color.FromHex("#FFFFFF");
                Wed19Label2.TextColor = Color.FromHex("#FFFFFF");
                _selectedDates.Add("Wednesday 19th January");
            }
        }

        /// <summary>
        /// Starts false, so a fresh page fails validation until the user ticks or toggles the terms
        /// once. tickTerms and toggleTerms both flip it.
        /// </summary>
        private bool termsAccepted = false;

        /// <summary>
        /// Returns the current value of termsAccepted; validateFormFields calls it as its last
        /// check.
        /// </summary>
        public bool validateTermsAccepted()
        {
            if (termsAccepted)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Keeps the tick image's visibility in step with the flag: both turn on together and off
        /// together.
        /// </summary>
        public async void tickTerms(Object sender, EventArgs e)
        {
            if (termsAccepted)
            {
                AcceptTermsTick.IsVisible = false;
                termsAccepted = false;
            }
            else
            {
                AcceptTermsTick.IsVisible = true;
                termsAccepted = true;
            }
        }

        /// <summary>
        /// Flips the flag on each toggle event without reading the event's value and without
        /// changing AcceptTermsTick.
        /// </summary>
        public async void toggleTerms(Object sender, ToggledEventArgs e)
        {
            if (termsAccepted)
            {
                termsAccepted = false;
            }
            else
            {
                termsAccepted = true;
            }
        }

        /// <summary>
        /// Wraps the terms page in a NavigationPage before pushing it modally, so the modal page
        /// gets its own navigation bar.
        /// </summary>
        public async void LaunchRenleLiaComedyFestivalTerms(Object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(new NavigationPage(new RenleLiaComedyFestivalTermsAndConditionsPage()));
        }
    }
}
