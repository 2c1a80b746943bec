/*
 * Lets the user write a bio of up to 300 characters and save it to their account. As the text
 * changes, a countdown label shows how many characters are left and changes colour as the limit
 * gets close. Saving checks that the field is not empty, then sends the text as the form field
 * "bio" in a PUT to "user/update/" plus the user id, using the bearer token from Global. While the
 * request runs, the button is swapped for a busy frame. On success the bio is copied into
 * GlobalUser and the modal closes. The remind-later action stores a date one week ahead in
 * Preferences and also closes the modal.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RenleLia.Models;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace RenleLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddBioPage : ContentPage
    {
        public AddBioPage()
        {
            InitializeComponent();
        }

        public async void updateCharacterCounter(object sender, TextChangedEventArgs e)
        {
            // Counts down from 300, so 280 typed characters leave 20. A longer text gives a
            // negative count, which falls through to the default styling.
            var characterCount = 300 - Bio.Text.Length;
            BioCharacterCount.Text = characterCount.ToString();

            // Remaining counts from 1 to 20 turn orange. Exactly 0 gets white text on a red frame.
            // Everything else, including negative counts, uses the default colours.
            if(characterCount <= 20 && characterCount > 0)
            {
                // Set orange if between 20 and 0
                BioCharacterCount.TextColor = Color.FromHex("#e67e22");
                BioCharacterCountLeft.TextColor = Color.FromHex("#e67e22");
                BioCharacterCountFrame.BackgroundColor = Color.Transparent;
            }
            else if (characterCount == 0)
            {
                // Set red if 0
                BioCharacterCount.TextColor = Color.FromHex("#FFFFFF");
                BioCharacterCountLeft.TextColor = Color.FromHex("#FFFFFF");
                BioCharacterCountFrame.BackgroundColor = Color.FromHex("#e74c3c");
                
            }
            else
            {
                // Set default
                BioCharacterCount.TextColor = Color.FromHex("#3C453F");
                BioCharacterCountLeft.TextColor = Color.FromHex("#3C453F");
                BioCharacterCountFrame.BackgroundColor = Color.Transparent;
            }
        }

        public async void updateBio(object sender, EventArgs e)
        {
            if (validateFormFields())
            {
                using (var client = new HttpClient())
                {
                    try
                    {
                        // Stays hidden until a failure branch, or the line after the status
                        // checks, shows it again.
                        UpdateBioBtn.IsVisible = false;
                        UpdateBioFrame.IsVisible = true;

                        client.BaseAddress = new Uri(Global.baseDomain);
                        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Global.token);

                        var keyValues = new List<KeyValuePair<string, string>>
                        {
                            new KeyValuePair<string, string>("bio",       Bio.Text)
                        };

                        // The body is form-url-encoded with the single field "bio".
                        var request = new FormUrlEncodedContent(keyValues);

                        var response = await client.PutAsync("user/update/" + GlobalUser.Id, request);

                        if (response.IsSuccessStatusCode)
                        {
                            var data = JsonConvert.DeserializeObject<CreateGigResponse>(await response.Content.ReadAsStringAsync());

                            try
                            {
                                await DisplayAlert("Success", "Your account has been successfully updated.", "Ok");

                                // The shared user copy changes only after the server accepted the
                                // update and the alert was dismissed.
                                GlobalUser.Bio = Bio.Text;

                                await Navigation.PopModalAsync();

                            }
                            catch (Exception ex)
                            {
                                await DisplayAlert("Oops!", "Something Went Wrong. Please try again or contact support.", "Ok");
                            }
                        }
                        else if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
                        {
                            await DisplayAlert("400 Bad Request", "Something Went Wrong. Please try again or contact support.", "Ok");
                            UpdateBioBtn.IsVisible = true;
                            UpdateBioFrame.IsVisible = false;
                        }
                        else
                        {
                            await DisplayAlert("Something Went Wrong", response.ToString(), "Ok");
                            UpdateBioBtn.IsVisible = true;
                            UpdateBioFrame.IsVisible = false;
                        }

                        // Runs after every status branch, including success. The busy frame is
                        // hidden only by the failure branches.
                        UpdateBioBtn.IsVisible = true;
                    }
                    catch (Exception ex)
                    {
                        // Any exception from sending or reading the response ends here, and its
                        // full text is shown to the user.
                        await DisplayAlert("Alert", ex.ToString(), "Ok");
                        UpdateBioBtn.IsVisible = true;
                        UpdateBioFrame.IsVisible = false;
                    }

                }
            }
        }

        public bool validateFormFields()
        {
            // Only null or empty text is rejected; whitespace-only text passes. The alert is not
            // awaited, so false is returned at once.
            if (Bio.Text == "" || Bio.Text == null)
            {
                DisplayAlert("Oops", "Please enter a short bio", "Ok");
                return false;
            }

            return true;
        }

        public async void remindMeLater(object sender, EventArgs e)
        {
            string key = "adBioLastAsked";
            DateTime todaysDateWeek = DateTime.Now;
            // The stored date is seven days from now, formatted year-month-day, under the key
            // "adBioLastAsked".
            todaysDateWeek = todaysDateWeek.AddDays(7);
            Preferences.Set(key, todaysDateWeek.ToString("yyyy-MM-dd"));

            await Navigation.PopModalAsync();
        }
    }
}
