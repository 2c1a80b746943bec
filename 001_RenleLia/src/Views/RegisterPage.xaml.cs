/*
 * Runs the sign-up screen. The constructor limits the birth-date picker and wires tap gestures,
 * and the tick and switch handlers flip the terms and marketing flags. startRegistration calls
 * validateFormFields first, which stops at the first empty or unset field and shows one alert for
 * it. A valid form is posted as URL-encoded fields to the register endpoint, with the submit
 * button swapped for a progress frame while the request runs. Both are put back on every outcome
 * of the request. The terms flag gates submission, while the marketing flag is only forwarded to
 * the server.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Collections.Generic;
using Xamarin.Forms;
using RenleLia.Views;
using Newtonsoft.Json;
using RenleLia.Models;

namespace RenleLia.Views
{
    public partial class RegisterPage : ContentPage
    {
        /// <summary>
        /// Holds the platform name read from Device.RuntimePlatform in the constructor.
        /// </summary>
        public string _device;
        /// <summary>
        /// Starts false and is flipped only by tickTerms and toggleTerms; validateTermsAccepted
        /// reads it to block submission until it is true.
        /// </summary>
        bool termsAccepted;
        /// <summary>
        /// Starts false and is flipped by tickMarketing and toggleMarketing; it is sent as the text
        /// "true" or "false" and never blocks submission.
        /// </summary>
        bool marketingOptIn;

        public RegisterPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            _device = Device.RuntimePlatform;
            // The latest selectable birth date is thirteen years before today, so a user cannot
            // pick a date that makes them younger than thirteen.
            Age.MaximumDate = DateTime.Today.AddYears(-13);
            SetAccountTypePicker();
            CreateTermsGestureRecognizers();
        }

        async void SetAccountTypePicker()
        {
            // Index 0 is what validateFormFields treats as no account type chosen, so the form
            // starts in that state.
            AccountTypePicker.SelectedIndex = 0;
        }

        public async void startRegistration(object sender, EventArgs e)
        {
            // Nothing is shown or sent unless every field check passes; the failing check has
            // already raised its own alert.
            if(validateFormFields() == true)
            {
                using (HttpClient client = new HttpClient())
                {
                    try
                    {
                        
                        // The button is hidden and the progress frame shown before the request;
                        // every branch below puts them back so the user can retry.
                        SumbitRegistration.IsVisible = false;
                        RegisteringFrame.IsVisible = true;
                        
                        // The relative path "register" below is resolved against this base
                        // address.
                        client.BaseAddress = new Uri(Models.Global.baseDomain);

                        // accountType is sent as the picker index plus one, so index 2 goes out as
                        // "3". The dob custom format writes day and month without padding, so 5
                        // March 2001 becomes "5/3/2001", with "/" replaced by the current
                        // culture's date separator.
                        FormUrlEncodedContent arguements = new FormUrlEncodedContent(new[]
                            {
                            new KeyValuePair<string, string>("firstName", FirstName.Text),
                            new KeyValuePair<string, string>("lastName", LastName.Text),
                            new KeyValuePair<string, string>("username", Username.Text),
                            new KeyValuePair<string, string>("email", Email.Text),
                            new KeyValuePair<string, string>("password", Password.Text),
                            new KeyValuePair<string, string>("password2", Password2.Text),
                            new KeyValuePair<string, string>("accountType", (AccountTypePicker.SelectedIndex + 1).ToString()),
                            new KeyValuePair<string, string>("dob", Age.Date.ToString("d/M/yyyy")),
                            new KeyValuePair<string, string>("marketingOptIn", marketingOptIn == true ? "true" : "false")
                            });
                        // Any network failure thrown here, or a JSON error during reading below,
                        // lands in the outer catch.
                        HttpResponseMessage response = await client.PostAsync("register", arguements);

                        if (response.IsSuccessStatusCode)
                        {
                            var response_content = await response.Content.ReadAsStringAsync();
                            // The body is parsed as JSON into RootRegister, and only its Message
                            // text decides whether the account was created.
                            RootRegister reg_response = JsonConvert.DeserializeObject<RootRegister>(response_content);

                            // Success is the exact string "true"; any other Message value takes
                            // the else branch.
                            if (reg_response.Message == "true")
                            {
                                SumbitRegistration.IsVisible = true;
                                RegisteringFrame.IsVisible = false;
                                try
                                {
                                    await DisplayAlert("Success", "Your account has been successfully created. Please check your email for the activation link we sent you.", "Ok");
                                    // The page is popped only after the user dismisses the success
                                    // alert, returning them to the previous page.
                                    await Navigation.PopAsync();
                                }
                                catch (Exception ex)
                                {
                                    await DisplayAlert("Oops!", "Something Went Wrong. Please try again or contact support.", "Ok");
                                }
                            }
                            else
                            {
                                // A 2xx reply whose Message is not "true" only restores the form,
                                // with no alert.
                                SumbitRegistration.IsVisible = true;
                                RegisteringFrame.IsVisible = false;
                            }
                        }
                        else if (response.StatusCode == HttpStatusCode.BadRequest)
                        {
                            // A 400 status gets a generic message, while 401 below is read as a
                            // duplicate username or email.
                            await DisplayAlert("400 Bad Request", "Something Went Wrong. Please try again or contact support.", "Ok");
                            SumbitRegistration.IsVisible = true;
                            RegisteringFrame.IsVisible = false;
                        }
                        else if(response.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            await DisplayAlert("401 Unauthorized", "An account with this username or email address already exists", "Ok");
                            SumbitRegistration.IsVisible = true;
                            RegisteringFrame.IsVisible = false;
                        }
                        else
                        {
                            // For any other status the alert shows the response's own text form.
                            await DisplayAlert("Something Went Wrong", response.ToString(), "Ok");
                            SumbitRegistration.IsVisible = true;
                            RegisteringFrame.IsVisible = false;
                        }
                        SumbitRegistration.IsVisible = true;
                    }
                    catch (Exception ex)
                    {
                        // Exceptions from the request or JSON parsing are shown as their full
                        // text, and the form is restored.
                        await DisplayAlert("Alert", ex.ToString(), "Ok");
                        SumbitRegistration.IsVisible = true;
                        RegisteringFrame.IsVisible = false;
                    }
                }
            }
        }

        public bool validateFormFields()
        {
            // Checks run in a fixed order and return at the first failure, so the user sees only
            // one alert at a time.
            if(AccountTypePicker.SelectedIndex == 0)
            {
                DisplayAlert("Oops", "Please select an account type", "Ok");
                return false;
            }
            // Null and empty text both count as missing; whitespace-only text passes.
            if (FirstName.Text == "" || FirstName.Text == null)
            {
                DisplayAlert("Oops", "Please enter your first name", "Ok");
                return false;
            }
            if (LastName.Text == "" || LastName.Text == null)
            {
                DisplayAlert("Oops", "Please enter your last name", "Ok");
                return false;
            }
            if (Username.Text == "" || Username.Text == null)
            {
                DisplayAlert("Oops", "Please enter a username", "Ok");
                return false;
            }
            if (Email.Text == "" || Email.Text == null)
            {
                DisplayAlert("Oops", "Please enter your email address", "Ok");
                return false;
            }
            if (Password.Text == "" || Password.Text == null)
            {
                DisplayAlert("Oops", "Please enter a password", "Ok");
                return false;
            }
            if (Password2.Text == "" || Password2.Text == null)
            {
                DisplayAlert("Oops", "Please confirm your password", "Ok");
                return false;
            }
            // A date still equal to the picker's maximum is treated as not set, so a user born
            // exactly on that day cannot pass this check.
            if (Age.MaximumDate == Age.Date)
            {
                DisplayAlert("Oops", "Please set your date of birth", "Ok");
                return false;
            }
            // Only reached once every text field and the date are filled, so the terms alert shows
            // last.
            if(validateTermsAccepted() == false)
            {
                DisplayAlert("Oops", "Please accept our terms and privacy policy", "Ok");
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Returns the terms flag as it stands; tickTerms and toggleTerms are the only code that
        /// changes it.
        /// </summary>
        public bool validateTermsAccepted()
        {
            
            if(termsAccepted == true)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public async void backButtonTappedd(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        //marketing terms tick controls
        public async void tickMarketing(object sender, EventArgs e)
        {
            // The tick image's visibility is kept in step with the flag, so a second tap clears
            // both.
            if (marketingOptIn == true)
            {
                MarketingOptInTick.IsVisible = false;
                marketingOptIn = false;
            }
            else
            {
                MarketingOptInTick.IsVisible = true;
                marketingOptIn = true;
            }
        }

        /// <summary>
        /// Unlike tickMarketing this flips only the flag. The switch's new value in e is not read,
        /// so the flag relies on each toggle arriving exactly once.
        /// </summary>
        public async void toggleMarketing(object sender, ToggledEventArgs e)
        {
            if (marketingOptIn == true)
            {
                marketingOptIn = false;
            }
            else
            {
                marketingOptIn = true;
            }
        }

        //RenleLia terms tick controls
        public async void tickTerms(object sender, EventArgs e)
        {
            // Same pattern as tickMarketing, driving the terms tick image and the flag that gates
            // submission.
            if(termsAccepted == true)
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
        /// Flips the terms flag without reading e.Value, so it stays correct only while every
        /// switch change reaches this handler.
        /// </summary>
        public async void toggleTerms(object sender, ToggledEventArgs e)
        {
            if(termsAccepted == true)
            {
                termsAccepted = false;
            }
            else
            {
                termsAccepted = true;
            }
        }

        /// <summary>
        /// The same tap handlers serve the iOS spans and their Android copies.
        /// </summary>
        public async void CreateTermsGestureRecognizers()
        {
            //show Terms & Conditions
            TapGestureRecognizer termsTaps = new TapGestureRecognizer();
            // The handler starts the modal push without awaiting it. The page is wrapped in a
            // NavigationPage so it has its own navigation stack.
            termsTaps.Tapped += (s, e) =>
            {
                Navigation.PushModalAsync(new NavigationPage(new TermsAndConditionsPage()));
            };
            // One recognizer instance is attached to both labels, so a tap on either opens the
            // same page.
            TermsLabel.GestureRecognizers.Add(termsTaps);
            AndroidTermsLabel.GestureRecognizers.Add(termsTaps);

            //show Privacy Policy
            TapGestureRecognizer privacyPolicyTaps = new TapGestureRecognizer();
            // Works like the terms recognizer above, but opens the privacy policy page.
            privacyPolicyTaps.Tapped += (s, e) =>
            {
                Navigation.PushModalAsync(new NavigationPage(new PrivacyPolicyPage()));
            };
            PrivacyPolicyLabel.GestureRecognizers.Add(privacyPolicyTaps);
            AndridPrivacyPolicyLabel.GestureRecognizers.Add(privacyPolicyTaps);
        }
    }
}
