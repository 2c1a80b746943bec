/*
 * Lets a signed-in user complete a phone number and postal address, then enter bank details so
 * that chosen comedy clubs can sell tickets. The constructor reads the shared GlobalUser state to
 * decide which sections to show. If the phone or the address is missing or invalid, the edit form
 * is shown and saved through a PUT to the user update endpoint, which copies the values back into
 * GlobalUser and leaves the page. Only when both are already valid are the bank details, a
 * tappable club list and the terms tick shown. Submitting bank details validates the form and then
 * calls the SDK once per selected club, in the order they were selected.
 */
using RenleLia.Models;
using RenleLia.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenleLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StripeConnectAccountSetupPage : ContentPage
    {
        /// <summary>
        /// Matches an optional prefix of "+44" or "44" (either may be followed by one hyphen) or a
        /// single "0", then a non-zero digit and nine more digits. For example, "+447920112233",
        /// "07920112233" and "7920112233" all match, while "+4407920112233" fails because a 0
        /// follows the prefix.
        /// </summary>
        private const string motif = "^([\\+]?44[-]?|[0])?[1-9][0-9]{9}$";

        /// <summary>
        /// Set only by checkHasValidPhoneNumber during construction. Saving the form does not set
        /// it again on this page instance.
        /// </summary>
        private bool _hasValidPhoneNumber;
        /// <summary>
        /// Set only by checkHasValidAddress during construction. Together with
        /// _hasValidPhoneNumber, it decides whether the bank section appears.
        /// </summary>
        private bool _hasValidAddress;

       
        /// <summary>
        /// Resolved from DependencyService when the page is created. It is used only to create the
        /// connect account for each club.
        /// </summary>
        RenleLia.Services.ISDKInterface _sdk = DependencyService.Get<RenleLia.Services.ISDKInterface>();

        /// <summary>
        /// Replaced by the constructor argument. buildComedyClubs reads it once, so clubs added to
        /// the collection later get no row.
        /// </summary>
        ObservableCollection<ComedyClub> _comedyClubs = new ObservableCollection<ComedyClub>();
        /// <summary>
        /// Holds the clubs the user has tapped, in tap order, each at most once because a second
        /// tap removes it. Bank validation requires this list to be non-empty, and submission
        /// iterates it.
        /// </summary>
        List<ComedyClub> _selectedClubsForTicketing = new List<ComedyClub>();
        public StripeConnectAccountSetupPage(ObservableCollection<ComedyClub> comedyClubs)
        {
            _comedyClubs = comedyClubs;

            // InitializeComponent must run before the checks, because they read and change the
            // XAML controls. The checks are async void but contain no await, so they run
            // synchronously and set both flags before checkIfPhoneNumberAndAddressAreValid reads
            // them.
            InitializeComponent();
            checkHasValidPhoneNumber();
            checkHasValidAddress();
            checkIfPhoneNumberAndAddressAreValid();
            CreateTermsGestureRecognizers();
        }

        /// <summary>
        /// Shows the phone input and prefills it when the stored number does not match motif. It
        /// sets _hasValidPhoneNumber only for a non-empty number that matches.
        /// </summary>
        private async void checkHasValidPhoneNumber()
        {

            // An empty phone number opens the phone input, so _hasValidPhoneNumber stays false and
            // the bank details section stays hidden until a number is saved. A null number passes
            // this test and then fails IsPhoneNbr, which opens the phone input.
            if (GlobalUser.PhoneNumber != "")
            {
                    // user already has a phone number, if valid validate, if not force user to change..
                if(IsPhoneNbr( GlobalUser.PhoneNumber) == false)
                {
                    // phone number is invalid slow the user the input to update it
                    PhoneNumberStack.IsVisible = true;
                    PhoneNumber.Text = GlobalUser.PhoneNumber;
                }else
                {
                    _hasValidPhoneNumber = true;
                }

            }
            else
            {
                PhoneNumberStack.IsVisible = true;
            }
        }

        /// <summary>
        /// Null is treated as invalid rather than passed to Regex.IsMatch.
        /// </summary>
        private bool IsPhoneNbr(string number)
        {
            if (number != null) return Regex.IsMatch(number, motif);
            return false;
        }

        /// <summary>
        /// All six address fields must be non-null and non-empty for the address to count as valid.
        /// One missing field, such as an empty County, shows the address form. Both branches
        /// prefill the form so the user can edit whatever is already stored.
        /// </summary>
        private async void checkHasValidAddress()
        {
            if (
                        GlobalUser.Sl1 == "" || GlobalUser.Sl1 == null ||
                        GlobalUser.Sl2 == "" || GlobalUser.Sl2 == null ||
                        GlobalUser.City == "" || GlobalUser.City == null ||
                        GlobalUser.County == "" || GlobalUser.County == null ||
                        GlobalUser.Country == "" || GlobalUser.Country == null ||
                        GlobalUser.Postcode == "" || GlobalUser.Postcode == null)
            {
                AddressStack.IsVisible = true;
                buildAddressForm();
            }
            else
            {
                _hasValidAddress = true;
                buildAddressForm();
            }         
        }

        /// <summary>
        /// Copies the stored user values into the entries, including the phone number, so the edit
        /// form always starts from the current GlobalUser state.
        /// </summary>
        private void buildAddressForm()
        {
            PhoneNumber.Text = GlobalUser.PhoneNumber;
            Sl1.Text = GlobalUser.Sl1;
            Sl2.Text = GlobalUser.Sl2;
            City.Text = GlobalUser.City;
            County.Text = GlobalUser.County;
            Country.Text = GlobalUser.Country;
            Postcode.Text = GlobalUser.Postcode;
        }

        /// <summary>
        /// Handler for the user submit button. It sends the entries as form-encoded fields with the
        /// bearer token. The form's Id is appended to the path, and GlobalUser is updated only
        /// after a success status.
        /// </summary>
        public async void startEditUser(object sender, EventArgs e)
        {
            if (validateFormFields())
            {
                using (var client = new HttpClient())
                {
                    try
                    {
                        // Hides the submit button and shows the progress frame while the request
                        // is in flight. The branches below restore them.
                        SumbitUser.IsVisible = false;
                        CreatingGigFrame.IsVisible = true;

                        client.BaseAddress = new Uri(Global.baseDomain);
                        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Global.token);
                        var values = new[]
                        {
                            new KeyValuePair<string, string>("phoneNumber", PhoneNumber.Text),
                            new KeyValuePair<string, string>("sl1", Sl1.Text),
                            new KeyValuePair<string, string>("sl2", Sl2.Text),
                            new KeyValuePair<string, string>("city", City.Text),
                            new KeyValuePair<string, string>("county", County.Text),
                            new KeyValuePair<string, string>("country", Country.Text),
                            new KeyValuePair<string, string>("postcode", Postcode.Text),
                        };
                        var content = new FormUrlEncodedContent(values);

                        var response = await client.PutAsync("user/update/" + GlobalUser.Id, content);


                        // The body is parsed before the status is checked, so error bodies are
                        // parsed too. A body that cannot be parsed throws into the outer catch,
                        // which shows the exception text.
                        var createGigResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<CreateGigResponse>(await response.Content.ReadAsStringAsync());

                        if (response.IsSuccessStatusCode)
                        {
                            try
                            {
                                // Local state changes only after the server accepts the update.
                                // The page is then popped, so the bank section is not revealed on
                                // this instance.
                                updateGlobalUser();

                                await DisplayAlert("Success", "Your account has been successfully updated.", "Ok");
                                await Navigation.PopAsync();
                            }
                            catch (Exception ex)
                            {
                                await DisplayAlert("Oops!", "Something Went Wrong. Please try again or contact support.", "Ok");
                            }

                        }
                        else if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
                        {
                            // Only this exact server message gets its own alert. Any other 400
                            // shows the generic message.
                            if(createGigResponse.Message == "Invalid Phone Number Format")
                            {
                                await DisplayAlert("400 Bad Request", "Invalid Phone Number Format", "Ok");
                            } else
                            {
                                await DisplayAlert("400 Bad Request", "Something Went Wrong. Please try again or contact support.", "Ok");
                                SumbitUser.IsVisible = true;
                                CreatingGigFrame.IsVisible = false;
                            }
                        }
                        else
                        {
                            await DisplayAlert("Something Went Wrong", response.ToString(), "Ok");
                            SumbitUser.IsVisible = true;
                            CreatingGigFrame.IsVisible = false;
                        }

                        // Runs after every branch that did not throw, so the submit button is
                        // visible again whatever the status.
                        SumbitUser.IsVisible = true;
                    }
                    catch (Exception e2)
                    {
                        await DisplayAlert("Alert", e2.ToString(), "Ok");
                        SumbitUser.IsVisible = true;
                        CreatingGigFrame.IsVisible = false;
                    }

                }
            }
        }

        /// <summary>
        /// Checks the fields in order and stops at the first failure, showing one alert at a time.
        /// DisplayAlert is not awaited, so false is returned while the alert is still open. An
        /// empty phone number skips the format check, but a null one reaches IsPhoneNbr and fails.
        /// </summary>
        public bool validateFormFields()
        {
            if (PhoneNumber.Text != "" && IsPhoneNbr( PhoneNumber.Text) == false)
            {
                DisplayAlert("Oops", "Please enter a valid UK Phone Number following international format +44 followed by 10 digits  e.g. +447920112233", "Ok");
                return false;
            }

            if (Sl1.Text == "" || Sl1.Text == null)
            {
                DisplayAlert("Oops", "Please enter the first line of your address", "Ok");
                return false;
            }

            if (Sl2.Text == "" || Sl2.Text == null)
            {
                DisplayAlert("Oops", "Please enter the second line of your address", "Ok");
                return false;
            }

            if (City.Text == "" || City.Text == null)
            {
                DisplayAlert("Oops", "Please enter your address City", "Ok");
                return false;
            }

            if (County.Text == "" || County.Text == null)
            {
                DisplayAlert("Oops", "Please enter your address County", "Ok");
                return false;
            }

            if (Country.Text == "" || Country.Text == null)
            {
                DisplayAlert("Oops", "Please enter your address Country", "Ok");
                return false;
            }

            if (Postcode.Text == "" || Postcode.Text == null)
            {
                DisplayAlert("Oops", "Please enter your address Postcode", "Ok");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Mirrors the saved entries into GlobalUser so the rest of the app sees the server's
        /// accepted values without refetching them.
        /// </summary>
        public async void updateGlobalUser()
        {
            GlobalUser.PhoneNumber = PhoneNumber.Text;
            GlobalUser.Sl1 = Sl1.Text;
            GlobalUser.Sl2 = Sl2.Text;
            GlobalUser.City = City.Text;
            GlobalUser.County = County.Text;
            GlobalUser.Country = Country.Text;
            GlobalUser.Postcode = Postcode.Text;
        }

        /// <summary>
        /// Runs once from the constructor. When both flags are true, it swaps the user submit
        /// button for the bank-details, club and terms sections and builds the club rows.
        /// </summary>
        private async void checkIfPhoneNumberAndAddressAreValid()
        {
            if(_hasValidPhoneNumber && _hasValidAddress)
            {
                SumbitUser.IsVisible = false;
                BankAccountDetails.IsVisible = true;
                SumbitBankAccountDetails.IsVisible = true;

                ComedyClubs.IsVisible = true;

                AcceptTermsStack.IsVisible = true;

                buildComedyClubs();

            }
        }


        /// <summary>
        /// Adds one tappable card per club to ComedyClubsList. Each iteration captures its own
        /// isSelected flag, circleIcon and comedyClub, so a tap toggles only that card's icon and
        /// its membership in _selectedClubsForTicketing.
        /// </summary>
        private async void buildComedyClubs()
        {
            foreach(ComedyClub comedyClub in _comedyClubs)
            {
                bool isSelected = false;

                StackLayout clubLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Padding = new Thickness(5, 0, 5, 0)
                };

                Image circleIcon = new Image
                {
                    Source = "unselectedComedyClubCircle.png",
                    WidthRequest = 40,
                    HeightRequest = 40,
                    HorizontalOptions = LayoutOptions.End
                };

                // The card is added before clubLayout is filled. The children added below still
                // appear because the layout is referenced, not copied.
                ComedyClubsList.Children.Add(new Frame
                {
                    Content = clubLayout,
                    BackgroundColor = Color.White,
                    CornerRadius = 10,
                    IsClippedToBounds = true,
                    HasShadow = false,
                    Padding = new Thickness(10),

                    GestureRecognizers = {
                                            new TapGestureRecognizer
                                            {
                                                Command = new Command(async () => {

                                                    if (!isSelected)
                                                    {
                                                        circleIcon.Source = "selectedComedyClubCircle.png";
                                                        isSelected = true;

                                                        _selectedClubsForTicketing.Add(comedyClub);

                                                    }
                                                    else
                                                    {
                                                        circleIcon.Source = "unselectedComedyClubCircle.png";
                                                        isSelected = false;

                                                        // Remove uses the same object that was added, so a
                                                        // deselected club leaves the list even if another
                                                        // club has equal field values.
                                                        _selectedClubsForTicketing.Remove(comedyClub);

                                                    }

                                                })
                                            }
                                         }
                });

                clubLayout.Children.Add(new Frame
                {
                    CornerRadius = 15,
                    IsClippedToBounds = true,
                    HasShadow = false,
                    Padding = new Thickness(0),
                    WidthRequest = 110,
                    HeightRequest = 80,
                    HorizontalOptions = LayoutOptions.StartAndExpand,

                    Content = new Image
                    {
                        Source = comedyClub.logo,
                        WidthRequest = 110,
                        HeightRequest = 80,
                    },
                });

                clubLayout.Children.Add(new StackLayout
                {
                    Orientation = StackOrientation.Vertical,

                    Children =
                    {
                        new Label{ Text = comedyClub.name, Margin = new Thickness(0,10,0,0) },
                        circleIcon
                    }
                });
            }
        }

        /// <summary>
        /// Validation order is sort code, account number, club selection, then terms; the first
        /// failure returns false. The length check counts characters only, so "123456" passes and
        /// "12-34-56" (8 characters) fails. Digits are not otherwise checked.
        /// </summary>
        public bool validateBankAccountFormFields()
        {
            if (Sortcode.Text == "" || Sortcode.Text == null)
            {
                DisplayAlert("Oops", "Please enter your sortcode", "Ok");
                return false;
            }
            if(Sortcode.Text.Length != 6)
            {
                DisplayAlert("Oops", "Please enter a valid sortcode", "Ok");
                return false;
            }
            if (AccountNumber.Text == "" || AccountNumber.Text == null)
            {
                DisplayAlert("Oops", "Please enter your account number", "Ok");
                return false;
            }
            if (_selectedClubsForTicketing.Count == 0)
            {
                DisplayAlert("Oops", "Please select atleast one comedy club for ticket sales", "Ok");
                return false;
            }
            if(!validateTermsAccepted())
            {
                DisplayAlert("Oops", "Please accept the Stripe Connected Account Agreement", "Ok");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Handler for the bank details submit button. Each selected club gets its own account
        /// request using the same sort code and account number, and the outcome is reported per
        /// club by alert.
        /// </summary>
        private async void startCreateConnectAccount(object sender, EventArgs e)
        {
            if(validateBankAccountFormFields())
            {
                SumbitBankAccountDetails.IsVisible = false;
                SubmittingBankAccountDetailsFrame.IsVisible = true;
                await Task.Delay(500);

                // Each club's result overwrites this flag, so navigation depends on the last club
                // processed. For example, with clubs A then B, if A fails and B succeeds, the page
                // still navigates away.
                bool allCreatedSuccessfully = false;
    
                foreach(ComedyClub comedyClub in _selectedClubsForTicketing)
                {
                    try
                    {
                        SumbitBankAccountDetails.IsVisible = false;
                        SubmittingBankAccountDetailsFrame.IsVisible = true;

                        // Each request is awaited, so clubs are processed one at a time in the
                        // order they were selected.
                        Response createStripeConnectAccountResponse = await _sdk.createStripeConnectAccount(comedyClub.id, Sortcode.Text, AccountNumber.Text);

                        // The response code is compared as a string. Only "200" counts as success;
                        // "409" and "401" show the server's message, and anything else shows a
                        // generic message.
                        if (createStripeConnectAccountResponse.Code =="200")
                        {
                            SumbitBankAccountDetails.IsVisible = true;
                            SubmittingBankAccountDetailsFrame.IsVisible = false;

                            await DisplayAlert("Wehey", "Business account setup for " + comedyClub.name + ". You can now start selling tickets.", "Ok");
                            allCreatedSuccessfully = true;
                        }
                        else if (createStripeConnectAccountResponse.Code == "409")
                        {
                            SumbitBankAccountDetails.IsVisible = true;
                            SubmittingBankAccountDetailsFrame.IsVisible = false;

                            allCreatedSuccessfully = false;
                            await DisplayAlert("Oops!", createStripeConnectAccountResponse.Message, "Ok");
                        }
                        else if (createStripeConnectAccountResponse.Code == "401")
                        {
                            SumbitBankAccountDetails.IsVisible = true;
                            SubmittingBankAccountDetailsFrame.IsVisible = false;

                            allCreatedSuccessfully = false;
                            await DisplayAlert("Oops!", createStripeConnectAccountResponse.Message, "Ok");
                        }
                        else
                        {
                            SumbitBankAccountDetails.IsVisible = true;
                            SubmittingBankAccountDetailsFrame.IsVisible = false;

                            allCreatedSuccessfully = false;
                            await DisplayAlert("Oops!", "We encountered an unexpected issue while setting up your connect account. Please contact RenleLia support at support@helpdesk.example", "Ok");
                        }
                                                           
                    }catch(Exception ex)
                    {
                        SumbitBankAccountDetails.IsVisible = true;
                        SubmittingBankAccountDetailsFrame.IsVisible = false;

                        allCreatedSuccessfully = false;
                        await DisplayAlert("Oops!", "We encountered an unexpected issue while setting up your connect account. Please contact RenleLia support at support@helpdesk.example", "Ok");
                    }

                    
               }

                if (allCreatedSuccessfully)
                {
                    // Removes the page directly below this one and then pops, so the user returns
                    // two levels back. This needs at least two pages on the navigation stack.
                    this.Navigation.RemovePage(this.Navigation.NavigationStack[this.Navigation.NavigationStack.Count - 2]);
                    await Navigation.PopAsync();
                }

                       
            }
           

        }

        /// <summary>
        /// Returns the termsAccepted field, which only tickTerms changes.
        /// </summary>
        public bool validateTermsAccepted()
        {
            if (termsAccepted)
            {
                return true;
            }
            return false;
        }

        bool termsAccepted = false;
        /// <summary>
        /// Each tap flips termsAccepted and shows or hides the tick to match, so an even number of
        /// taps leaves the terms unaccepted.
        /// </summary>
        public async void tickTerms(object sender, EventArgs e)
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
        /// Makes TermsLabel open the agreement page modally, wrapped in a NavigationPage. Each tap
        /// pushes a new instance.
        /// </summary>
        private async void CreateTermsGestureRecognizers()
        {

            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += async (s, e) =>
            {
                await Navigation.PushModalAsync(new NavigationPage(new StripeFullServiceAgreement()));
            };
            TermsLabel.GestureRecognizers.Add(tapGestureRecognizer);
         
         }
    }

   
}
