/*
 * Handles the user actions on a gig page: applying for, withdrawing from and confirming spots,
 * cancelling the gig, recording a bringer name, and opening related pages or a maps app. Applying
 * runs a chain of prompts (confirmation, login, club profile requirements, bringer and stayer
 * agreements) before the service call, while withdraw and confirm send form-encoded PUT requests
 * themselves. After a successful apply, withdraw or confirm, getGigHttp reloads the gig into the
 * shared _gig field and calls getSpots so the page shows the server's state. The outcome flags
 * _applied, _withdrawn and _confirmed and the cached _savedBringerName are page state kept between
 * calls.
 */
using System;
using System.Collections.Generic;
using RenleLia.Models;
using Xamarin.Forms;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using Xam.Plugin.TabView;
using System.Collections.ObjectModel;
using Xamarin.Essentials;
using RenleLia.Services;
using System.Threading.Tasks;
using System.Linq;

namespace RenleLia.Views
{
    public partial class GigPage : ContentPage
    {
        /// <summary>
        /// Each check returns early, so the service call is made only after the user passes every
        /// prompt and requirement, in this order: confirmation, login, club requirements, bringer,
        /// stayer.
        /// </summary>
        public async Task startApply(Spot spot)
        {
            bool answer = await Application.Current.MainPage.DisplayAlert("Are you sure?", "Do you want to apply for this gig?", "Yes", "No");
            if (answer == false) return;

            // The login check comes after the first confirmation, so a logged-out user answers
            // that prompt before being told to log in.
            if(string.IsNullOrEmpty(GlobalUser.Username))
            {
                await DisplayAlert("Oops!", "You must be logged in to apply for spots at gigs.", "Ok");
                return;
            }
            ApplyForSpotResponse response = new ApplyForSpotResponse();
            // The helper returns non-null only when the club exists and has at least one
            // requirement flag equal to 1, so the next line can read _gig.comedy_club without a
            // null check.
            if (getComedyClubApplicantRequirements() != null)
            {
                ComedyClubApplicantRequirement comedyClubRequirements = _gig.comedy_club.comedy_club_applicant_requirements;
                // Collects one missing item per line; for example, a club requiring a performance
                // link and a bio, for a user with neither, gives "Performance Link\nBio".
                string failedRequirementNames = "";
                //Check for picture if not android
                if (DeviceInfo.Platform != DevicePlatform.Android && comedyClubRequirements.ProfilePicture == 1)
                {
                    // Null and empty both count as missing, as in the other requirement checks
                    // below.
                    if (GlobalUser.ProfilePictureThumbnail == null || GlobalUser.ProfilePictureThumbnail.Length < 1)
                    {
                        failedRequirementNames += "Profile Picture\n";
                    }
                }
                if (comedyClubRequirements.PerformanceLink == 1)
                {
                    if (GlobalUser.PerformanceVideoLink == null || GlobalUser.PerformanceVideoLink.Length < 1)
                    {
                        failedRequirementNames += "Performance Link\n";
                    }
                }
                // Only emptiness is tested here; any non-empty NumberOfGigs value passes.
                if (comedyClubRequirements.NumberOfGigs == 1)
                {
                    if (GlobalUser.NumberOfGigs == null || GlobalUser.NumberOfGigs.Length < 1)
                    {
                        failedRequirementNames += "Number Of Gigs\n";
                    }
                }
                if (comedyClubRequirements.Bio == 1)
                {
                    if (GlobalUser.Bio == null || GlobalUser.Bio.Length < 1)
                    {
                        failedRequirementNames += "Bio";
                    }
                }
                // Any missing item stops the application here, whatever the user picks in the
                // alert.
                if(failedRequirementNames == null || failedRequirementNames.Length > 0)
                {
                    // DisplayAlert returns true for its accept button, which is "Cancel" here, so
                    // false means the user tapped "Fix Now" and is sent to the profile editor.
                    bool answer2 = await Application.Current.MainPage.DisplayAlert("Wait!", "This comedy club requires more info on your profile \n\n" + failedRequirementNames, "Cancel", "Fix Now");
                    if (answer2 == false)
                    {
                        await Navigation.PushAsync(new EditProfilePage());
                    }
                    return;
                }
            }
            // The bringer and stayer flags count as set only when equal to 1, and declining either
            // agreement ends the method without applying.
            if (spot.isBringer == 1)
            {
                bool answer2 = await Application.Current.MainPage.DisplayAlert("Just one thing", "This gig requires a bringer, do you agree to bring a +1 to the gig?", "Yes", "No");
                if (answer2 == false) return; ;
            }
            if (spot.isStayer == 1)
            {
                bool answer2 = await Application.Current.MainPage.DisplayAlert("Ok and another thing", "This gig requires you to say til the end, do you agree to stay to the end of the gig?", "Yes", "No");
                if (answer2 == false) return; ;
            }
            // Success is recognised only by this exact message text, so any other wording from the
            // server falls through to the status-code branches below.
            response = await _sdk.applyForSpot(_gig, spot);
            if (response.Message == "Applied for spot")
            {
                // The reload is started without being awaited, so the thank-you alert can appear
                // before the refreshed spots are shown.
                _applied = true;
                getGigHttp();
                await DisplayAlert("Thanks for applying!", "We have passed your spot application request to the promoter and we will notify you if you are accepted by the promoter.","I Understand!");
            } else if (response.Code == "400") {
                _applied = false;
                await DisplayAlert("400 Bad Request", "Please try again. If the issue continues please contact support support@comedy-app.example", "Ok");
            }
            else if (response.Code == "403")
            {
                _applied = false;
                await DisplayAlert("403 Forbidden", "You have been blocked from applying for gigs at this club.", "Ok");
            }
            else if (response.Code == "409")
            {
                _applied = false;
                await DisplayAlert("409 Conflict", "You have already applied for this spot", "Ok");
            }
            else
            {
                _applied = false;
                await DisplayAlert("Something Went Wrong", "Please try again. If the issue continues please contact support support@comedy-app.example", "Ok");
            }
        }

        /// <summary>
        /// Replaces the page's gig with the server's current copy and then rebuilds the spots from
        /// it; the apply, withdraw and confirm flows call it after a success.
        /// </summary>
        public async Task getGigHttp()
        {

            using (var client = new HttpClient())
            {
                try
                {
                    DateTime date = DateTime.Today;
                    // The path is gig/read/{gig id}/{user id} appended straight to
                    // Global.baseDomain; for gig 12 and user 5 it ends in "gig/read/12/5", so the
                    // base must end with a slash.
                    Uri url = new Uri(Global.baseDomain + "gig/read/" + _gig.id.ToString()+"/"+GlobalUser.Id);

                    HttpClient httpClient = new HttpClient
                    {
                        DefaultRequestHeaders = { Authorization = new AuthenticationHeaderValue("Bearer", Global.token) }
                    };

                    HttpResponseMessage response = await httpClient.GetAsync(url);

                    if (response.IsSuccessStatusCode)
                    {
                        string responseBody = await response.Content.ReadAsStringAsync();
                        // _gig is replaced wholesale, so code holding the previous Gig object
                        // keeps the old data; getSpots then rebuilds the spot list from the new
                        // one.
                        _gig = JsonConvert.DeserializeObject<Gig>(responseBody);
                        getSpots();
                    }
                    else
                    {
                        await DisplayAlert("Something Went Wrong", "Please try again. If the issue continues please contact support support@comedy-app.example", "Ok");
                    }
                }
                catch (Exception ex)
                {
                    // Network failures and JSON errors both land here and show a generic alert
                    // without the exception details.
                    await DisplayAlert("Gigs Error", "Please try again. If the issue continues please contact support support@comedy-app.example", "Ok");
                }

            }
        }

        /// <summary>
        /// Sends PUT gig/withdraw/{user id} with gig_id and spot_id form fields, after the user
        /// confirms.
        /// </summary>
        public async Task startWithdraw(Spot spot)
        {
            bool promptDecision = await DisplayAlert("Are You Sure?", "Do you want to withdraw from " + _gig.name, "Yes", "No");
            if (promptDecision)
            {
                using (var client = new HttpClient())
                {
                    try
                    {
                        // BaseAddress lets the relative path in PutAsync resolve against
                        // Global.baseDomain.
                        client.BaseAddress = new Uri(Global.baseDomain);
                        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Global.token);

                        var values = new List<KeyValuePair<string, string>>{
                            new KeyValuePair<string, string>("gig_id", _gig.id.ToString()),
                            new KeyValuePair<string, string>("spot_id", spot.id.ToString())
                        };
                        FormUrlEncodedContent content = new FormUrlEncodedContent(values);
                        HttpResponseMessage response = await client.PutAsync("gig/withdraw/" + GlobalUser.Id.ToString(), content);
                        if (response.IsSuccessStatusCode)
                        {
                            string responseBody = await response.Content.ReadAsStringAsync();
                            CreateGigResponse post = JsonConvert.DeserializeObject<CreateGigResponse>(responseBody);
                            // The reload is awaited before the message check, so the page is
                            // current when the reason page opens.
                            await getGigHttp();
                            // Only this exact text opens the withdraw-reason page and sets
                            // _withdrawn; a success with other wording leaves _withdrawn
                            // unchanged.
                            if (post.Message == "You have withdrawn from the gig")
                            {
                                await Navigation.PushModalAsync(new NavigationPage(new EmailHostWithdrawReasonPage(_gig)));
                                _withdrawn = true;
                            }
                        }
                        else if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
                        {
                            await DisplayAlert("400 Bad Request", "Something Went Wrong. Please try again or contact support.", "Ok");
                            _withdrawn = false;
                        }
                        else if (response.StatusCode == System.Net.HttpStatusCode.MethodNotAllowed)
                        {
                            // A 405 response is read as an attempt to withdraw on the day of the
                            // gig.
                            await DisplayAlert("405 Not Allowed", "You are not allowed to withdraw on the day of the gig.", "Ok");
                            _withdrawn = false;
                        }
                        else
                        {
                            await DisplayAlert("Something Went Wrong", "Please try again. If the issue continues please contact support support@comedy-app.example", "Ok");
                            _withdrawn = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        await DisplayAlert("Something Went Wrong", "Please try again. If the issue continues please contact support support@comedy-app.example", "Ok");
                        _withdrawn = false;
                    }

                }

            }
        }

        /// <summary>
        /// Sends PUT gig/confirm/{user id} with gig_id and spot_id form fields, after the user
        /// confirms.
        /// </summary>
        public async Task startConfirm(Spot spot)
        {
            bool promptDecision = await DisplayAlert("Are You Sure?", "Do you want to confirm your spot at " + _gig.name, "Yes", "No");
            if (promptDecision)
            {
                using (var client = new HttpClient())
                {
                    try
                    {
                        client.BaseAddress = new Uri(Global.baseDomain);
                        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Global.token);

                        var values = new List<KeyValuePair<string, string>>{
                            new KeyValuePair<string, string>("gig_id", _gig.id.ToString()),
                            new KeyValuePair<string, string>("spot_id", spot.id.ToString())
                        };
                        FormUrlEncodedContent content = new FormUrlEncodedContent(values);
                        HttpResponseMessage response = await client.PutAsync("gig/confirm/" + GlobalUser.Id.ToString(), content);
                        if (response.IsSuccessStatusCode)
                        {
                            string responseBody = await response.Content.ReadAsStringAsync();
                            CreateGigResponse post = JsonConvert.DeserializeObject<CreateGigResponse>(responseBody);
                            await getGigHttp();
                            // The expected text is built from _gig.name after the reload, so it
                            // uses the name as the server now returns it.
                            if (post.Message == "You have confirmed your spot at " + _gig.name)
                            {
                                _confirmed = true;
                            }
                        }
                        else if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
                        {
                            await DisplayAlert("400 Bad Request", "Something Went Wrong. Please try again or contact support.", "Ok");
                            _confirmed = false;
                        }
                        else
                        {
                            // Any status other than success or 400 shows the raw response
                            // description.
                            await DisplayAlert("Something Went Wrong", response.ToString(), "Ok");
                            _confirmed = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        await DisplayAlert("Alert", ex.ToString(), "Ok");
                        _confirmed = false;
                    }

                }

            }
        }


        /// <summary>
        /// Loads the comedians who applied to this gig into _comedians, doing nothing when no user
        /// is logged in.
        /// </summary>
        public async Task getAppliedComedians()
        {
            if (string.IsNullOrEmpty(GlobalUser.Username)) return;
            using (var client = new HttpClient())
            {
                try
                {
                    DateTime date = DateTime.Today;
                    Uri url = new Uri(Global.baseDomain + "gig/applied/" + _gig.id.ToString() + "/" + GlobalUser.Id.ToString());

                    HttpClient httpClient = new HttpClient
                    {
                        DefaultRequestHeaders = { Authorization = new AuthenticationHeaderValue("Bearer", Global.token) }
                    };

                    HttpResponseMessage response = await httpClient.GetAsync(url);

                    if (response.IsSuccessStatusCode)
                    {
                        string responseBody = await response.Content.ReadAsStringAsync();
                        // The collection is replaced, not updated, so tabs already built keep the
                        // collection they were given at construction.
                        _comedians = JsonConvert.DeserializeObject<ObservableCollection<UsersApplied>>(responseBody);
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert("Oops!", "Something went wrong while getting applied comedians", "Ok");
                    }
                }
                catch (Exception ex)
                {
                    await Application.Current.MainPage.DisplayAlert("Gigs Error", ex.ToString(), "Ok");
                }

            }
        }

        /// <summary>
        /// Does nothing when the gig has no comedy club.
        /// </summary>
        public async void goToComedyClub(object sender, System.EventArgs e)
        {
            if(_gig.comedy_club != null)
            {
                await Navigation.PushAsync(new ComedyClubPage(_gig.comedy_club));
            }
        }

        public async void goToEditSpot(Spot spot)
        {
            if (spot != null)
            {
                await Navigation.PushAsync(new EditSpotPage(spot));
            }
        }

        /// <summary>
        /// Opens ticket purchase in a modal navigation page, only for gigs whose is_ticketed is
        /// non-zero.
        /// </summary>
        public async void goToPurchaseTickets(object sender, System.EventArgs e)
        {
            if (_gig.is_ticketed != 0)
            {
                await Navigation.PushModalAsync(new NavigationPage(new PurchaseTicketPage(_gig)));
            }
        }

        /// <summary>
        /// Both tab pages receive the current _comedians when created, so getAppliedComedians needs
        /// to finish first for them to show applicants.
        /// </summary>
        private async void buildTabs()
        {
            TabItem applied = new TabItem
            {
                HeaderText = "Comedians",
                Content = new StackLayout {
                    Children =
                    {
                        new ComediansAppliedPage(_gig, _comedians)
                    }
                }
            };
            TabItem reviewComics = new TabItem
            {
                HeaderText = "Review Comics",
                Content = new StackLayout {
                    Children =
                    {
                        new ComicReviewsPage(_gig, _comedians)
                    }
                }
            };
            // Any of the three owner or admin checks is enough to show the applicant tab.
            if(_gig.user_id == GlobalUser.Id || _gig.user_is_comedy_club_admin || _gig.isGigOwnedByUserOrAdmin){
                TabView.ItemSource.Add(applied);
                // DateTime.Parse reads the gig's date string with the device culture and throws on
                // text it can't parse; the review tab appears only once that moment is earlier
                // than now, including the time of day.
                if(DateTime.Parse(_gig.date) < DateTime.Now)
                {
                    TabView.ItemSource.Add(reviewComics);
                }
            }
        }

        public async void editGig(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new EditGigPage(_gig));
        }

        /// <summary>
        /// Pops whichever stack the page was pushed on; _launchedAsModal has to match how the page
        /// was shown.
        /// </summary>
        public async void backButtonTappedd(object sender, EventArgs e)
        {
            if(_launchedAsModal == false)
            {
                await Navigation.PopAsync();
            }
            else
            {
                await Navigation.PopModalAsync();
            }
        }

        public async void showMcProfile(object sender, EventArgs e)
        {
            try
            {
                await Navigation.PushModalAsync(new ComedianProfilePage(_gig.user));
            }
            catch (Exception hEx)
            {
                await DisplayAlert("Exception", hEx.ToString(), "Ok");
            }
        }

        public async void openMap(object sender, EventArgs e)
        {
            // Platforms other than iOS and Android get no choice and nothing opens.
            if(Device.RuntimePlatform == "iOS")
            {
                // The iOS sheet offers one more option than the Android sheet below.
                string action = await DisplayActionSheet("Which maps app would you like us to open?", "Cancel", null, "Google Maps", "Apple Maps", "City Mapper", "Waze");
                if (action == "Apple Maps")
                {
                    // The address lines, city and postcode are joined with "+" and not
                    // URL-encoded, so any spaces or symbols inside a field are passed as they are.
                    await Launcher.OpenAsync("http://maps.apple.com/?daddr=" + _gig.comedy_club.sl1 + "+" + _gig.comedy_club.sl2 + "+" + _gig.comedy_club.city + "+" + _gig.comedy_club.postcode);
                } else if (action == "Google Maps")
                {
                    await Launcher.OpenAsync("http://maps.google.com/?daddr=" + _gig.comedy_club.sl1 + "+" + _gig.comedy_club.sl2 + "+" + _gig.comedy_club.city + "+" + _gig.comedy_club.postcode);
                } else if (action == "City Mapper")
                {
                    // This option and the next navigate by latitude and longitude, with %2C as the
                    // encoded comma between them.
                    await Launcher.OpenAsync("https://citymapper.com/directions?endcoord="+_gig.comedy_club.lat+"%2C"+_gig.comedy_club.lng+"&endname="+_gig.comedy_club.name+"&endaddress="+ _gig.comedy_club.sl1 + " + " +  _gig.comedy_club.sl2 + " + " +_gig.comedy_club.city + " + " + _gig.comedy_club.postcode);
                } else if (action == "Waze")
                {
                    await Launcher.OpenAsync("https://www.waze.com/en-GB/live-map/directions?navigate=yes&to=ll." + _gig.comedy_club.lat + "%2C" + _gig.comedy_club.lng);
                } else
                {
                    // Reached on Cancel or when the sheet is dismissed, as the action is then not
                    // one of the options.
                    return;
                }
            }
            else if (Device.RuntimePlatform == "Android")
            {
                string action = await DisplayActionSheet("Which maps app would you like us to open?", "Cancel", null, "Google Maps", "City Mapper", "Waze");
                if (action == "Google Maps")
                {
                    await Launcher.OpenAsync("http://maps.google.com/?daddr=" + _gig.comedy_club.sl1 + "+" + _gig.comedy_club.sl2 + "+" + _gig.comedy_club.city + "+" + _gig.comedy_club.postcode);
                }
                else if (action == "City Mapper")
                {
                    await Launcher.OpenAsync("https://citymapper.com/directions?endcoord=" + _gig.comedy_club.lat + "%2C" + _gig.comedy_club.lng + "&endname=" + _gig.comedy_club.name + "&endaddress=" + _gig.comedy_club.sl1 + " + " + _gig.comedy_club.sl2 + " + " + _gig.comedy_club.city + " + " + _gig.comedy_club.postcode);
                }
                else if (action == "Waze")
                {
                    await Launcher.OpenAsync("https://www.waze.com/en-GB/live-map/directions?navigate=yes&to=ll." + _gig.comedy_club.lat + "%2C" + _gig.comedy_club.lng);
                }
            }
        }

        /// <summary>
        /// Only a "200" code counts as cancelled; any other code shows the server's message and
        /// leaves the page as it was.
        /// </summary>
        public async void cancelGig(object sender, EventArgs e)
        {
            if (_gig != null)
            {
                bool answer = await Application.Current.MainPage.DisplayAlert("Are you sure?", "Do you want to cancel " + _gig.name, "Yes", "No");
                if (answer == false) return;
                CancelGigResponse response = await _sdk.cancelGig(_gig);
                if(response.Code == "200")
                {
                    // The cancel button and spot list are hidden and the cancelled label shown,
                    // then the method waits 500 ms before the confirmation alert.
                    CancelGigButton.IsVisible = false;
                    Spots.IsVisible = false;
                    GigCancelledLabel.IsVisible = true;
                    await Task.Delay(500);
                    await Application.Current.MainPage.DisplayAlert("Gig Cancelled", "Your gig " + _gig.name + " has been cancelled.", "Ok");
                } else
                {
                    await Application.Current.MainPage.DisplayAlert("Oops! Something went wrong", response.Message, "Ok");
                }
            }
        }

        /// <summary>
        /// Prompts for the bringer's name and hands a non-empty answer to submitBringerName.
        /// </summary>
        public async void addBringerName(object sender, EventArgs e)
        {
            try
            {
                if (_gig != null)
                {
                    string bringerName = "";
                    // Every spot the user applied to gets its own prompt, and bringerName keeps
                    // only the last answer, so that answer alone is submitted.
                    foreach (Spot spot in _gig.spots)
                    {
                        if (spot.users_applied.Count(x => x.user_id == GlobalUser.Id) > 0)
                        {
                            UsersApplied app = spot.users_applied.Find(x => x.user_id == GlobalUser.Id);
                            // Prefill order is the name saved in this session, then the name
                            // stored on the application, then an empty field.
                            if ((app.bringer_name == "" || app.bringer_name == null) && (_savedBringerName == "" || _savedBringerName == null))
                            {
                                bringerName = await DisplayPromptAsync("Bringer Name", "What is your bringer's name?", "Submit", "Cancel", null, -1, Keyboard.Text, "");
                            }
                            else
                            {
                                if (_savedBringerName != "" && _savedBringerName != null)
                                {
                                    bringerName = await DisplayPromptAsync("Bringer Name", "What is your bringer's name?", "Submit", "Cancel", null, -1, Keyboard.Text, _savedBringerName);
                                }
                                else
                                {
                                    bringerName = await DisplayPromptAsync("Bringer Name", "What is your bringer's name?", "Submit", "Cancel", null, -1, Keyboard.Text, app.bringer_name);
                                }
                            }
                        }

                    }
                    // DisplayPromptAsync returns null on Cancel, so cancelling the last prompt
                    // submits nothing.
                    if (bringerName != "" && bringerName != null)
                    {
                        // submitBringerName is async void and not awaited, so its failures surface
                        // only through its own catch.
                        submitBringerName(bringerName);
                    }
                }
            }
            catch(Exception hEx)
            {
                await Application.Current.MainPage.DisplayAlert("Oops!!", hEx.ToString(), "Ok");
            }
        }

        /// <summary>
        /// Sends the name through the service and, on a "200" code, updates the label and button
        /// after a 500 ms wait.
        /// </summary>
        public async void submitBringerName(string bringerName)
        {
            try
            {
                if (_gig != null)
                {
                    Response response = await _sdk.addBringerName(_gig, bringerName);
                    if (response.Code == "200")
                    {
                        await Task.Delay(500);
                        BringerNameLabel.Text = bringerName;
                        AddBringNameButton.Text = "Update Bringer Name";
                        // Caching the name makes the next addBringerName prompt prefill with it
                        // before the stored application value.
                        _savedBringerName = bringerName;
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert("Oops! Something went wrong", response.Message, "Ok");
                    }
                }
            }
            catch(Exception hEx)
            {
                await Application.Current.MainPage.DisplayAlert("Oops!", hEx.ToString(), "Ok");
            }
        }

        /// <summary>
        /// Returns the club's requirements only when at least one flag equals 1, and null
        /// otherwise, so callers test for null to decide whether to check the profile.
        /// </summary>
        public ComedyClubApplicantRequirement getComedyClubApplicantRequirements()
        {
            // A gig without a club, or a club without requirements, requires nothing.
            ComedyClubApplicantRequirement comedyClubRequirements = _gig.comedy_club?.comedy_club_applicant_requirements;
            if(comedyClubRequirements?.ProfilePicture == 1||
                comedyClubRequirements?.PerformanceLink == 1||
                comedyClubRequirements?.NumberOfGigs == 1||
                comedyClubRequirements?.Bio == 1)
            {
                return comedyClubRequirements;
            }
            return null;
        }

		/// <summary>
		/// OnAppearing also runs when the user comes back from pages pushed from here, so
		/// _isNotFirstView limits buildPubTile to the first appearance of this page instance.
		/// </summary>
		protected override async void OnAppearing()
		{
            base.OnAppearing();
            if(_isNotFirstView == false)
            {
                await buildPubTile(_gig);
                _isNotFirstView = true;
            }
		}
	}
}
