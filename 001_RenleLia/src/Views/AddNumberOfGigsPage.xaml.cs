using RenleLia.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenleLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddNumberOfGigsPage : ContentPage
    {
        public AddNumberOfGigsPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Handles the update tap: checks the field, sends the entered count to the user's record
        /// on the server and, once the server accepts it, stores the count locally and closes this
        /// modal page.
        /// </summary>
        public async void updateNumberOfGigs(System.Object sender, System.EventArgs e)
        {
            // When the field is empty, validateFormFields has already shown its own alert, so
            // nothing more happens here.
            bool validated = validateFormFields();

            if (validated == true)
            {
                using (HttpClient client = new HttpClient())
                {
                    try
                    {
                        // Swaps the button for the progress frame while the request runs; the
                        // failure branches and the catch swap them back.
                        UpdateNumberOfGigsBtn.IsVisible = false;
                        UpdatingNumberOfGigsFrame.IsVisible = true;

                        client.BaseAddress = new Uri(Models.Global.baseDomain);
                        // The bearer token and base address come from the shared Global model, so
                        // both must be set before this page is used.
                        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Models.Global.token);

                        var values = new Dictionary<string, string>
                        {
                            { "numberOfGigs", NumberOfGigs.Text},
                        };

                        var content = new FormUrlEncodedContent(values);
                        // The body is form-encoded as numberOfGigs=<field text>, and the user's id
                        // is appended to the path, so GlobalUser.Id must be set.
                        var response = await client.PutAsync("user/update/" + GlobalUser.Id, content);

                        if (response.IsSuccessStatusCode)
                        {
                            var json = await response.Content.ReadAsStringAsync();

                            var results = JsonConvert.DeserializeObject<CreateGigResponse>(json);

                            try
                            {
                                await DisplayAlert("Success", "Your account has been successfully updated.", "Ok");

                                // The local copy changes only after a success status, once the
                                // alert has been dismissed.
                                GlobalUser.NumberOfGigs = NumberOfGigs.Text;

                                await Navigation.PopModalAsync();

                            }catch(Exception ex)
                            {
                                await DisplayAlert("Oops!", "Something Went Wrong. Please try again or contact support.", "Ok");
                            }
                           
                        }
                        else if (response.StatusCode == HttpStatusCode.BadRequest)
                        {
                            await DisplayAlert("400 Bad Request", "Something Went Wrong. Please try again or contact support.", "Ok");
                            UpdateNumberOfGigsBtn.IsVisible = true;
                            UpdatingNumberOfGigsFrame.IsVisible = false;
                        }
                        else
                        {
                            await DisplayAlert("Something Went Wrong", response.ToString(), "Ok");
                            UpdateNumberOfGigsBtn.IsVisible = true;
                            UpdatingNumberOfGigsFrame.IsVisible = false;
                        }

                        // Runs after every branch that did not throw; on success the page has
                        // already been popped by then.
                        UpdateNumberOfGigsBtn.IsVisible = true;
                    }
                    catch (Exception ex)
                    {
                        // Any exception from the request or the alerts ends here and shows the
                        // full exception text.
                        await DisplayAlert("Alert", ex.ToString(), "Ok");

                        UpdateNumberOfGigsBtn.IsVisible = true;
                        UpdatingNumberOfGigsFrame.IsVisible = false;
                    }
                }
            }
        }

        public bool validateFormFields()
        {
            // Only null or empty text is rejected; whitespace or non-numeric text passes and is
            // sent unchanged.
            if (NumberOfGigs.Text == "" || NumberOfGigs.Text == null)
            {
                // The alert is not awaited, so false is returned while it is still on screen.
                DisplayAlert("Oops", "Please enter the number of gigs you have done", "Ok");
                return false;
            }

            return true;
        }

        public async void remindMeLater(System.Object sender, System.EventArgs e)
        {
            // Saves a date seven days after today's local date, with the time dropped, as a
            // yyyy-MM-dd string under the addNumberOfGigsLastAsked key, then closes the page.
            Preferences.Set("addNumberOfGigsLastAsked", System.DateTime.Now.Date.AddDays(7).ToString("yyyy-MM-dd"));
            await Navigation.PopModalAsync();
        }
    }
}
