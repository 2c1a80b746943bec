/*
 * Fills a profile form from the shared GlobalUser values, validates the edits and sends them to
 * the server as a form-encoded PUT, then copies them back into GlobalUser on success. It also
 * shows the user's tags and sends tag changes collected by a TagsPage instance. That instance is
 * shared: getUsersTags seeds its _tags list, and OnAppearing sends any changes, clears the list
 * and reloads. The page also asks for confirmation before sending an account-deletion request
 * through the SDK.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using RenleLia.Models;
using RenleLia.Services;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenleLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditProfilePage : ContentPage
    {

        /// <summary>
        /// One TagsPage is created per edit page and reused for every modal push, so its _tags list
        /// lasts between visits and is the only channel for tag changes.
        /// </summary>
        private TagsPage _manageTags;
        /// <summary>
        /// Resolved once when the page is constructed; all tag and delete-account calls go through
        /// it.
        /// </summary>
        ISDKInterface _sdk = DependencyService.Get<ISDKInterface>();

        // Validation Regex Options
        const string motif = @"^([\+]?44[-]?|[\+]?353)?[1-9][0-9]{9}$";
        /// <summary>
        /// Matches only http or https links with a host part and an optional path limited to word
        /// characters, hyphens, spaces, dots, slashes and the characters ?%&amp;=.
        /// </summary>
        const string motif2 = @"^https?:\/\/(?:[\w-]+.)+[\w-]+(?:\/[\w\- .\/?%&=]*)?$";
        const string motif3 = @"^[\w-\.]+@([\w-]+\.)+[\w-]{2,4}$";

        /// <summary>
        /// InitializeComponent must run first because buildForm writes to the named controls it
        /// creates.
        /// </summary>
        public EditProfilePage()
        {
            InitializeComponent();
            _manageTags = new TagsPage(this);
            buildForm();
        }

        #region Profile
        /// <summary>
        /// Runs only from the constructor, so the fields show GlobalUser as it was when the page
        /// was built.
        /// </summary>
        public async void buildForm()
        {
            // The username gets an "@" prefix for display only; it is not part of the submitted
            // form.
            Username.Text = "@" + GlobalUser.Username;
            FirstName.Text = GlobalUser.FirstName;
            LastName.Text = GlobalUser.LastName;
            StageName.Text = GlobalUser.StageName;
            EmailAddress.Text = GlobalUser.Email;
            PhoneNumber.Text = GlobalUser.PhoneNumber;
            Bio.Text = GlobalUser.Bio;
            Instagram.Text = GlobalUser.Instagram;
            Facebook.Text = GlobalUser.Facebook;
            Twitter.Text = GlobalUser.Twitter;
            NumberOfGigs.Text = GlobalUser.NumberOfGigs;
            PerformanceVideoLink.Text = GlobalUser.PerformanceVideoLink;
            Sl1.Text = GlobalUser.Sl1;
            Sl2.Text = GlobalUser.Sl2;
            City.Text = GlobalUser.City;
            County.Text = GlobalUser.County;
            Country.Text = GlobalUser.Country;
            Postcode.Text = GlobalUser.Postcode;
        }

        /// <summary>
        /// Recomputes the remaining bio allowance on each text change and switches between three
        /// styles.
        /// </summary>
        public async void updateCharacterCounter(object sender, TextChangedEventArgs e)
        {
            // Example: a 285-character bio gives 15, which falls in the 1–20 warning branch; a
            // 300-character bio gives 0.
            int charCountLeft = 300 - Bio.Text.Length;
            BioCharacterCount.Text = charCountLeft.ToString();

            if (charCountLeft <= 20 && charCountLeft > 0)
            {
                BioCharacterCount.TextColor = Color.FromHex("#e67e22");
                BioCharacterCountLeft.TextColor = Color.FromHex("#e67e22");
                BioCharacterCountFrame.BackgroundColor = Color.Transparent;
            } else if (charCountLeft == 0)
            {
                // Only exactly zero gets the filled frame background.
                BioCharacterCount.TextColor = Color.FromHex("#FFFFFF");
                BioCharacterCountLeft.TextColor = Color.FromHex("#FFFFFF");
                BioCharacterCountFrame.BackgroundColor = Color.FromHex("#e74c3c");
            } else
            {
                // Values above 20, and negative values from a bio longer than 300 characters, use
                // this default style.
                BioCharacterCount.TextColor = Color.FromHex("#3C453F");
                BioCharacterCountLeft.TextColor = Color.FromHex("#3C453F");
                BioCharacterCountFrame.BackgroundColor = Color.Transparent;
            }
        }

        /// <summary>
        /// Does nothing unless validation passes; otherwise it swaps the submit button for the
        /// progress frame while the request runs and restores it on every failure path.
        /// </summary>
        public async void startEditUser(object sender, EventArgs e)
        {
            bool validationPassed = validateFormFields();

            if (validationPassed)
            {
                using (var client = new HttpClient())
                {
                    try
                    {
                        // Hiding the button first keeps the user from submitting again while the
                        // request is in flight.
                        SumbitUser.IsVisible = false;
                        CreatingGigFrame.IsVisible = true;

                        // The relative "user/update/{Id}" path is resolved against this base, and
                        // the bearer token authorises the request.
                        client.BaseAddress = new Uri(Global.baseDomain);
                        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Global.token);

                        // Every field is sent, including empty optional ones, so the server
                        // receives the whole profile each time.
                        var data = new FormUrlEncodedContent(new[]
                        {
                            new KeyValuePair<string, string>("firstName", FirstName.Text),
                            new KeyValuePair<string, string>("lastName", LastName.Text),
                            new KeyValuePair<string, string>("stageName", StageName.Text),
                            new KeyValuePair<string, string>("email", EmailAddress.Text),
                            new KeyValuePair<string, string>("phoneNumber", PhoneNumber.Text),
                            new KeyValuePair<string, string>("bio", Bio.Text),
                            new KeyValuePair<string, string>("performanceVideoLink", PerformanceVideoLink.Text),
                            new KeyValuePair<string, string>("instagram", Instagram.Text),
                            new KeyValuePair<string, string>("twitter", Twitter.Text),
                            new KeyValuePair<string, string>("facebook", Facebook.Text),
                            new KeyValuePair<string, string>("numberOfGigs", NumberOfGigs.Text),
                            new KeyValuePair<string, string>("sl1", Sl1.Text),
                            new KeyValuePair<string, string>("sl2", Sl2.Text),
                            new KeyValuePair<string, string>("city", City.Text),
                            new KeyValuePair<string, string>("county", County.Text),
                            new KeyValuePair<string, string>("country", Country.Text),
                            new KeyValuePair<string, string>("postcode", Postcode.Text)
                        });

                        HttpResponseMessage result = await client.PutAsync("user/update/" + GlobalUser.Id, data);

                        // The body is parsed before the status is checked so that the message is
                        // available in the 400 branch; a body the deserializer rejects sends
                        // control to the outer catch instead.
                        CreateGigResponse _result = JsonConvert.DeserializeObject<CreateGigResponse>(await result.Content.ReadAsStringAsync());

                        if (result.IsSuccessStatusCode)
                        {
                            try
                            {
                                // GlobalUser is updated only after a success status, so a failed
                                // request leaves the shared values unchanged.
                                updateGlobalUser();
                                await DisplayAlert("Success", "Your account has been successfully updated.", "Ok");
                                // Popping returns to the previous page; if anything in this block
                                // throws, the user stays on the page with a generic alert.
                                await Navigation.PopAsync();
                            }
                            catch (Exception)
                            {
                                await DisplayAlert("Oops!", "Something Went Wrong. Please try again or contact support.", "Ok");
                            }
                        } else if (result.StatusCode == HttpStatusCode.BadRequest)
                        {
                            // The server message is compared exactly, so any change in its wording
                            // sends this case to the generic 400 alert.
                            if (_result.Message == "You cannot use the email address you have entered")
                            {
                                await DisplayAlert("400 Bad Request", "You cannot use the email address you have entered", "Ok");
                                SumbitUser.IsVisible = true;
                                CreatingGigFrame.IsVisible = false;
                            }
                            else
                            {
                                await DisplayAlert("400 Bad Request", "Something Went Wrong. Please try again or contact support.", "Ok");
                                SumbitUser.IsVisible = true;
                                CreatingGigFrame.IsVisible = false;
                            }
                        } else
                        {
                            // Any other non-success status shows the response's ToString text.
                            await DisplayAlert("Something Went Wrong", result.ToString(), "Ok");
                            SumbitUser.IsVisible = true;
                            CreatingGigFrame.IsVisible = false;
                        }
                        
                        // Runs after every non-throwing branch, including success.
                        SumbitUser.IsVisible = true;
                    } 
                    catch (Exception ex)
                    {
                        // Network errors and deserialization failures land here and show the
                        // exception text.
                        await DisplayAlert("Alert", ex.ToString(), "Ok");
                        SumbitUser.IsVisible = true;
                        CreatingGigFrame.IsVisible = false;
                    }
                }
            }
        }

        /// <summary>
        /// Checks fields in a fixed order and stops at the first failure, so only one alert appears
        /// at a time.
        /// </summary>
        public bool validateFormFields()
        {
            // Validate First Name
            if (FirstName.Text == "" || FirstName.Text == null)
            {
                // The alert is started without awaiting, so the method returns false right away
                // and the caller stops.
                DisplayAlert("Oops", "Please enter your First Name", "Ok");
                return false;
            }

            // Validate Last Name
            if (LastName.Text == "" || LastName.Text == null)
            {
                DisplayAlert("Oops", "Please enter your Last Name", "Ok");
                return false;
            }

            // Validate Email
            if (EmailAddress.Text == "" || EmailAddress.Text == null)
            {
                DisplayAlert("Oops", "Please enter your Email Address", "Ok");
                return false;
            }

            if (EmailAddress.Text != "" && EmailAddress.Text != null && !IsValidEmail(EmailAddress.Text))
            {
                DisplayAlert("Oops", "Please enter a valid email address", "Ok");
                return false;
            }

            // Validate Phone Number
            if (PhoneNumber.Text != "" && PhoneNumber.Text != null && !IsPhoneNbr(PhoneNumber.Text))
            {
                // The phone number is optional; it is checked only when it has text.
                DisplayAlert("Oops", "Please enter a valid UK Phone Number following international format +44 followed by 10 digits  e.g. +447700900123", "Ok");
                return false;
            }

            // Validate Performance Video Link
            if (PerformanceVideoLink.Text != "" && PerformanceVideoLink.Text != null && !IsValidURL(PerformanceVideoLink.Text))
            {
                // The video link is optional too, and is checked only when it has text.
                DisplayAlert("Oops", "Please enter a valid link to a video of you performing for promoters to review", "Ok");
                return false;
            }

            // Stage name, bio, social handles, gig count, address lines, city, county, country and
            // postcode are not checked.
            return true;
        }

        // Validate Email Address
        bool IsValidEmail(string email)
        {
            if (email != null)
                return Regex.IsMatch(email, @"^[\w-\.]+@([\w-]+\.)+[\w-]{2,4}$");

            return false;
        }

        // Validate Phone Number
        bool IsPhoneNbr(string number)
        {
            // Example: "+447700900123" matches (prefix "+44", then "7700900123", ten digits
            // starting non-zero); "07700900123" fails because the number after the optional prefix
            // cannot start with 0.
            if (number != null) return Regex.IsMatch(number, motif);
            return false;
        }

        // Validate Valid Video URL
        bool IsValidURL(string url)
        {
            // A null input returns false without calling the regex.
            if (url != null) return Regex.IsMatch(url, motif2);
            return false;
        }
        #endregion

        #region Manage Tags
        /// <summary>
        /// Shows a loading state, clears the tag chips, fetches the user's tags and builds one chip
        /// per tag, while also seeding TagsPage's list with those tags.
        /// </summary>
        public async void getUsersTags()
        {
            ManageTagsBtn.IsVisible = false;
            tagsLoading.IsVisible = true;
            // The chip container is cleared so repeated calls from OnAppearing do not show the
            // same tags twice.
            tags.Children.Clear();
            try
            {
                List<UserTag> _tags = await _sdk.getTagsForComedian(GlobalUser.Id);
                foreach (UserTag tag in _tags)
                {
                    Frame f = new Frame
                    {
                        Padding = new Thickness(7),
                        Margin = new Thickness(0, 0, 5, 5),
                        HasShadow = false,
                        BackgroundColor = Color.FromHex("#fddec9"),
                        CornerRadius = 5
                    };
                    Label l = new Label
                    {
                        Text = tag.Name,
                        HorizontalTextAlignment = TextAlignment.Start,
                        TextColor = Color.FromHex("#ff7a1d"),
                        FontSize = 14
                    };
                    f.Content = l;
                    tags.Children.Add(f);

                    // Each current tag is recorded with Direction "Ignore", which updateTags
                    // skips; only entries whose Direction is "Add" or "Remove" when OnAppearing
                    // runs produce SDK calls.
                    _manageTags._tags.Add(new UserTag()
                    {
                        TagId = tag.TagId,
                        Direction = "Ignore"
                    });
                }
                // These two lines run only if the fetch and the loop finish without throwing.
                tagsLoading.IsVisible = false;
                ManageTagsBtn.IsVisible = true;
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Pushes the same shared TagsPage instance each time, so entries it holds carry over.
        /// </summary>
        public async void gotToManageTags(object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(_manageTags);
        }
        /// <summary>
        /// Sends each tag change in turn, one SDK call per entry, and awaits each call before
        /// starting the next.
        /// </summary>
        private async Task updateTags(List<UserTag> tags)
        {
            foreach (UserTag tag in tags.ToList())
            {
                // A failure on one tag is caught per entry, so the remaining changes are still
                // sent.
                try
                {
                    if (tag.Direction == "Add")
                    {
                        await _sdk.assingTagToUser(tag.TagId);
                    } else if (tag.Direction == "Remove")
                    {
                        await _sdk.removeTagFromUser(tag.TagId);
                    }
                } catch (Exception)
                {
                }
            }
        }
        #endregion

        // Update the Global User
        public async void updateGlobalUser() {
            // Copies the submitted form values into GlobalUser so that later pages and the next
            // buildForm see the saved profile.
            GlobalUser.FirstName = FirstName.Text;
            GlobalUser.LastName = LastName.Text;
            GlobalUser.StageName = StageName.Text;
            GlobalUser.Email = EmailAddress.Text;
            GlobalUser.PhoneNumber = PhoneNumber.Text;
            GlobalUser.Bio = Bio.Text;
            GlobalUser.PerformanceVideoLink = PerformanceVideoLink.Text;
            GlobalUser.Instagram = Instagram.Text;
            GlobalUser.Facebook = Facebook.Text;
            GlobalUser.Twitter = Twitter.Text;
            GlobalUser.NumberOfGigs = NumberOfGigs.Text;
            GlobalUser.Sl1 = Sl1.Text;
            GlobalUser.Sl2 = Sl2.Text;
            GlobalUser.City = City.Text;
            GlobalUser.County = County.Text;
            GlobalUser.Country = Country.Text;
            GlobalUser.Postcode = Postcode.Text;
        }

        /* Delete Account Logic */
        public async void handleDeleteAccount(object sender, EventArgs e)
        {
            try
            {
                // Nothing is sent unless the user picks "Yes".
                var answer = await DisplayAlert("Are You Sure?", "Are you sure you want to delete your RenleLia account?", "Yes", "No");
                if (answer)
                {
                    var response = await _sdk.deleteUserRequest();

                    // Success is judged by the Code string being exactly "200"; any other code
                    // shows the server's message.
                    if (response.Code == "200")
                    {
                        await DisplayAlert("Account Deleted", "A request to delete your account has been sent to us, we will delete your account within 24 hours.", "Ok");
                    } 
                    else
                    {
                        await DisplayAlert("Oops!", response.Message, "Ok");
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from the confirmation or the SDK call, ends here
                // with a generic message.
                await DisplayAlert("Oops!", "Something went wrong while trying to send your delete user request. Please contact support.", "Ok");
            }
        }

        /// <summary>
        /// Sends any pending tag changes before reloading the tags, so the reload reflects them.
        /// </summary>
        protected async override void OnAppearing()
        {
            base.OnAppearing();   
            // When the list is empty there is nothing to send, and the method goes straight to the
            // reload.
            if (_manageTags._tags.Count() > 0)
            {
                // It is safe to clear the list before the changes are sent because updateTags
                // iterates a ToList() snapshot taken before its first await.
                Task update = updateTags(_manageTags._tags);
                // The list must be empty before getUsersTags re-seeds it; otherwise old entries
                // would pile up next to the new "Ignore" ones and be sent again on the next
                // appearance.
                _manageTags._tags.Clear();
                // Waiting here makes the reload fetch tags after every add and remove call has
                // finished.
                await update;
            }
            // Rebuilds the chips and re-seeds TagsPage's list on every appearance.
            getUsersTags();
        }

    }
}
