/*
 * Lets a user edit an existing comedy club: the constructor fills the form from the passed club
 * and fetches the club's applicant requirements to set four switches. On save, the fields are
 * checked, then sent as a form-encoded PUT. If that succeeds, the page uploads any newly chosen
 * logo and creates or updates the requirements, depending on whether the earlier fetch produced a
 * record. The photo handlers set the _file that the save step later reads. An options sheet opens
 * the admins or bans pages for the same club.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using RenleLia.Models;
using RenleLia.Services;
using Newtonsoft.Json;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenleLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditComedyClubPage : ContentPage
    {
        /// <summary>
        /// Only the photo handlers set this, after a successful pick or capture. While it stays
        /// null, saving skips the logo upload.
        /// </summary>
        MediaFile _file;
        ComedyClub _comedyClub;
        /// <summary>
        /// Stays null until the fetch in getComedyClubApplicantRequirements returns a record. On
        /// save, its null or non-null state decides between creating and updating the requirements.
        /// </summary>
        ComedyClubApplicantRequirement _comedyClubApplicantRequirements;

        /// <summary>
        /// Resolved through DependencyService when the field is initialised, so it is ready before
        /// the constructor body calls getComedyClubApplicantRequirements.
        /// </summary>
        ISDKInterface _sdk = DependencyService.Get<ISDKInterface>();
        public EditComedyClubPage(ComedyClub comedyClub)
        {
            InitializeComponent();
            NavigationPage.SetBackButtonTitle(this, "");
            _comedyClub = comedyClub;
            // Neither call is awaited. The text fields are filled straight away, while the
            // switches change only once the requirements request returns, so a quick save can
            // still see the default switch states.
            buildComedyClubForm();
            getComedyClubApplicantRequirements();
        }

        async public void buildComedyClubForm()
        {
            // Only copies the club's current values into the controls. Nothing is sent to the
            // server until startEditComedyClub runs.
            EventImagePreview.Source = _comedyClub.logo;
            Name.Text = _comedyClub.name;
            Email.Text = _comedyClub.email;
            Sl1.Text = _comedyClub.sl1;
            Sl2.Text = _comedyClub.sl2;
            Town.Text = _comedyClub.town;
            City.Text = _comedyClub.city;
            County.Text = _comedyClub.county;
            Country.Text = _comedyClub.country;
            Postcode.Text = _comedyClub.postcode;

        }

        //edit an existing comedy club
        async public void startEditComedyClub(object sender, EventArgs e)
        {
            // If validation fails, nothing is sent and the submit button is left as it was.
            if (validateFormFields())
            {
                using (var client = new HttpClient())
                {
                    try
                    {
                        // The submit button is hidden and the progress frame shown while the
                        // request runs. Each branch below restores them.
                        SumbitComedyClub.IsVisible = false;

                        CreatingComedyClubFrame.IsVisible = true;

                        client.BaseAddress = new Uri(Global.baseDomain);
                        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Global.token);


                        // All fields are sent every time, with created_user_id taken from the
                        // signed-in user rather than from the club record.
                        var keyValues = new List<KeyValuePair<string, string>>{
                               new KeyValuePair<string, string>("name", Name.Text),
                               new KeyValuePair<string, string>("email", Email.Text),
                               new KeyValuePair<string, string>("created_user_id", GlobalUser.Id.ToString()),
                               new KeyValuePair<string, string>("sl1", Sl1.Text),
                               new KeyValuePair<string, string>("sl2", Sl2.Text),
                               new KeyValuePair<string, string>("town", Town.Text),
                                new KeyValuePair<string, string>("city", City.Text),
                              new KeyValuePair<string, string>("county", County.Text),
                              new KeyValuePair<string, string>("country", Country.Text),
                              new KeyValuePair<string, string>("postcode", Postcode.Text),
                            };

                        var content = new FormUrlEncodedContent(keyValues);



                        // This relative path is resolved against BaseAddress. For a club with id 7
                        // and user id 3, it becomes comedyclub/update/7/3.
                        var response = await client.PutAsync("comedyclub/update/" + _comedyClub.id.ToString() + "/" + GlobalUser.Id.ToString(), content);

                        if (response.IsSuccessStatusCode == true)
                        {
                            var responseContent = await response.Content.ReadAsStringAsync();

                            var responseContentDeserialize = JsonConvert.DeserializeObject<CreateComedyClubResponse>(responseContent);

                            SumbitComedyClub.IsVisible = true;
                            CreatingComedyClubFrame.IsVisible = false;

                            // These follow-ups run only after the club update itself succeeds, so
                            // a failed PUT never uploads a logo or changes the requirements.
                            try
                            {
                                // Because postComedyClubImage and the requirement methods are
                                // async void, they are started without being awaited. The success
                                // alert and the navigation back can therefore happen before they
                                // finish, and their own errors are reported inside them rather
                                // than by the catch below.
                                if (_file != null)
                                {
                                    postComedyClubImage(_file, _comedyClub.id.ToString());
                                }

                                // A record fetched at construction means one already exists on the
                                // server. Otherwise a new one is created from the current switch
                                // states.
                                if (_comedyClubApplicantRequirements != null)
                                {
                                    updateComedyClubApplicantRequirements();
                                }
                                else
                                {
                                    createComedyClubApplicantRequirements();
                                }

                                await DisplayAlert("Success", "Your comedy club has been successfully updated.", "Ok");
                                // Popping the page returns the user to wherever this page was
                                // pushed from.
                                await Navigation.PopAsync();
                            }
                            catch (Exception ex)
                            {
                                await DisplayAlert("Oops!", ex.ToString(), "Ok");
                            }


                        }
                        else if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
                        {
                            await DisplayAlert("400 Bad Request", "Something Went Wrong. Please try again or contact support.", "Ok");
                            SumbitComedyClub.IsVisible = true;
                            CreatingComedyClubFrame.IsVisible = false;
                        }
                        else
                        {
                            //display alert
                            await DisplayAlert("Something Went Wrong", response.ToString(), "Ok");
                            SumbitComedyClub.IsVisible = true;
                            CreatingComedyClubFrame.IsVisible = false;
                        }

                        // Runs after whichever branch above finished, so the submit button is
                        // visible again no matter how the request ended.
                        SumbitComedyClub.IsVisible = true;
                    }
                    catch (Exception ex)
                    {
                        await DisplayAlert("Alert", ex.ToString(), "Ok");
                        SumbitComedyClub.IsVisible = true;
                        CreatingComedyClubFrame.IsVisible = false;
                    }
                }
            }
        }

        /// <summary>
        /// Fields are checked in form order and the first empty one stops the check. For example, a
        /// filled Name with an empty Email shows only the email alert and returns false. A value of
        /// only spaces counts as filled. The alerts are not awaited, so the method returns while
        /// the alert is still showing.
        /// </summary>
        public bool validateFormFields()
        {
            if (Name.Text == "" || Name.Text == null)
            {
                DisplayAlert("Oops", "Please enter the comedy club name", "Ok");
                return false;
            }

            if (Email.Text == "" || Email.Text == null)
            {
                DisplayAlert("Oops", "Please enter your email address", "Ok");
                return false;
            }

            if (Sl1.Text == "" || Sl1.Text == null)
            {
                DisplayAlert("Oops", "Please enter a value for Street Line 1", "Ok");
                return false;
            }

            if (Sl2.Text == "" || Sl2.Text == null)
            {
                DisplayAlert("Oops", "Please enter a value for Street Line 2", "Ok");
                return false;
            }

            if (Town.Text == "" || Town.Text == null)
            {
                DisplayAlert("Oops", "Please enter the Town", "Ok");
                return false;
            }

            if (City.Text == "" || City.Text == null)
            {
                DisplayAlert("Oops", "Please enter the City", "Ok");
                return false;
            }

            if (County.Text == "" || County.Text == null)
            {
                DisplayAlert("Oops", "Please enter the County", "Ok");
                return false;
            }

            if (Country.Text == "" || Country.Text == null)
            {
                DisplayAlert("Oops", "Please enter the Country", "Ok");
                return false;
            }

            if (Postcode.Text == "" || Postcode.Text == null)
            {
                DisplayAlert("Oops", "Please enter the Post Code", "Ok");
                return false;
            }

            return true;
        }

        public async void AddComedyClubLogo(object sender, EventArgs e)
        {
            // The returned string is the label of the chosen button. Any result that matches no
            // case leaves the current logo unchanged.
            string action = await Application.Current.MainPage.DisplayActionSheet("Profile Picture", "Cancel", null, "Select a photo", "Take photo");

            switch (action)
            {
                case "Select a photo":
                    handleSelectPhoto();
                    break;
                case "Take photo":
                    handleTakePhoto();
                    break;
                case "Cancel":
                    break;
            }
        }

        public async void handleSelectPhoto()
        {
            try
            {
                // The media plugin must be initialised before it is asked to pick or take a photo.
                await CrossMedia.Current.Initialize();
                var file = await CrossMedia.Current.PickPhotoAsync();

                // A cancelled pick returns null, leaving the preview and _file unchanged.
                if (file == null)
                    return;
                // The file is kept so the next save can upload it, and it replaces any photo
                // chosen earlier.
                _file = file;

                // The lambda reads _file each time the image asks for a stream, so it always opens
                // the most recently stored file rather than the local variable.
                EventImagePreview.Source = ImageSource.FromStream(() =>
                {
                    return _file.GetStream();
                });
                EventImagePreview.Aspect = Aspect.AspectFill;
            }
            catch(Exception e)
            {
                // Any exception here, whatever its cause, is shown as a photo-permission message.
                await Application.Current.MainPage.DisplayAlert("Oops!", "Please allow this app to access your photos", "Ok");
            }
        }

        public async void handleTakePhoto()
        {

            try
            {
                await CrossMedia.Current.Initialize();

                // When the device has no usable camera, the handler stops before any capture
                // attempt and _file is left unchanged.
                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                {
                    await Application.Current.MainPage.DisplayAlert("No Camera", ":( No camera available.", "OK");
                    return;
                }

                // The front camera is selected and cropping allowed. The capture is saved without
                // metadata under a fixed directory and file name.
                var file = await CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions
                {
                    Directory = "Sample",
                    Name = "test1.jpeg",
                    AllowCropping = true,
                    DefaultCamera = CameraDevice.Front,
                    SaveMetaData = false,
                });

                // A cancelled capture returns null and leaves the current preview and _file in
                // place.
                if (file == null)
                    return;
                _file = file;

                EventImagePreview.Source = ImageSource.FromStream(() =>
                {
                    return _file.GetStream();
                });
                EventImagePreview.Aspect = Aspect.AspectFill;
            }
            catch (Exception ex)
            {
                // The text of the exception is added to the camera-permission message, so the user
                // sees the underlying error too.
                await Application.Current.MainPage.DisplayAlert("Oops!", "Please allow this app use your camera " + ex.ToString(), "Ok");
            }
        }

        async private void postComedyClubImage(MediaFile file, string clubId)
        {
            try
            {
                var content = new MultipartFormDataContent();
                // The part name and file name are wrapped in literal double quotes so the
                // Content-Disposition header carries them quoted. The stream is opened fresh from
                // the media file for this upload.
                content.Add(new StreamContent(file.GetStream()), "\"" + "comedy_club_image" + "\"", "\"" + file.Path + "\"");
                content.Add(new StringContent(clubId), "comedy_club_id");

                // This client has no BaseAddress, so the full URL is built by joining
                // Global.baseDomain and the path as strings.
                using (var clientUpdateComedyClubImage = new HttpClient() { DefaultRequestHeaders = { Authorization = new AuthenticationHeaderValue("Bearer", Global.token) } })
                {
                    var response = await clientUpdateComedyClubImage.PostAsync(Global.baseDomain + "comedyclub/new-image/" + GlobalUser.Id.ToString(), content);
                    // The response body is read but never checked, so a failed upload status
                    // produces no alert. Only thrown exceptions reach the catch.
                    var _strResponse = await response.Content.ReadAsStringAsync();
                }
            }
            catch(Exception e)
            {
                await DisplayAlert("Oops!", "Issue saving comedy club image", "Ok");
            }
        }

        async public void getComedyClubApplicantRequirements()
        {
            try
            {

                // If this call throws, the field stays null. If it returns null, the next line
                // throws. In both cases the catch below hides the error and the switches keep
                // their defaults, so the next save takes the create path.
                _comedyClubApplicantRequirements = await _sdk.getComedyClubApplicantRequirements(_comedyClub.id);

                // A stored value of 1 turns a switch on and any other value turns it off. The
                // create and update methods map the switches back to 1 or 0.
                if (_comedyClubApplicantRequirements.ProfilePicture == 1)
                {
                    ProfilePictureRequirementSwitch.IsToggled = true;
                }
                else
                {
                    ProfilePictureRequirementSwitch.IsToggled = false;
                }

                if (_comedyClubApplicantRequirements.PerformanceLink == 1)
                {
                    PerformanceLinkRequirementSwitch.IsToggled = true;
                }
                else
                {
                    PerformanceLinkRequirementSwitch.IsToggled = false;
                }

                if (_comedyClubApplicantRequirements.NumberOfGigs == 1)
                {
                    NumberOfGigsRequirementSwitch.IsToggled = true;
                }
                else
                {
                    NumberOfGigsRequirementSwitch.IsToggled = false;
                }

                if (_comedyClubApplicantRequirements.Bio == 1)
                {
                    BioRequirementSwitch.IsToggled = true;
                }
                else
                {
                    BioRequirementSwitch.IsToggled = false;
                }

            }
            catch (Exception e)
            {

            }
        }

        async public void createComedyClubApplicantRequirements()
        {
            // The record is built from the switch states at save time, so edits made on this page
            // are what get stored.
            var newApplicantRequirements = new ComedyClubApplicantRequirement()
            {
                Id = 0,
                ComedyClubId = _comedyClub.id,
                ProfilePicture = (ProfilePictureRequirementSwitch.IsToggled) ? 1 : 0,
                PerformanceLink = (PerformanceLinkRequirementSwitch.IsToggled) ? 1 : 0,
                NumberOfGigs = (NumberOfGigsRequirementSwitch.IsToggled) ? 1 : 0,
                Bio = (BioRequirementSwitch.IsToggled) ? 1 : 0,
            };
            try
            {
                await _sdk.createComedyClubApplicantRequirements(newApplicantRequirements);
            }
            catch (Exception e)
            {
                await DisplayAlert("Oops", e.ToString(), "ok");
            }
        }


        async public void updateComedyClubApplicantRequirements()
        {
            // Built the same way as in createComedyClubApplicantRequirements, with Id set to 0 and
            // the club id identifying the record. Only the SDK call differs.
            var newApplicantRequirements = new ComedyClubApplicantRequirement()
            {
                Id = 0,
                ComedyClubId = _comedyClub.id,
                ProfilePicture = (ProfilePictureRequirementSwitch.IsToggled) ? 1 : 0,
                PerformanceLink = (PerformanceLinkRequirementSwitch.IsToggled) ? 1 : 0,
                NumberOfGigs = (NumberOfGigsRequirementSwitch.IsToggled) ? 1 : 0,
                Bio = (BioRequirementSwitch.IsToggled) ? 1 : 0,
            };
            try
            {
                await _sdk.updateComedyClubApplicantRequirements(newApplicantRequirements);
            }
            catch (Exception e)
            {
                await DisplayAlert("Oops", e.ToString(), "ok");
            }
        }

        /// <summary>
        /// Errors from the action sheet are caught and ignored. A result matching no case does
        /// nothing.
        /// </summary>
        async public void options(object sender, EventArgs e)
        {
            try
            {
                string action = await Application.Current.MainPage.DisplayActionSheet("Options", "Cancel", null, "Admins", "Comedian Bans");

                switch (action)
                {
                    case "Admins":
                        // The same club object that this page edits is passed on, so the pushed
                        // page works on the same club.
                        goToAdminsPage(_comedyClub);
                        break;
                    case "Comedian Bans":
                        goToComedianBansPage(_comedyClub);
                        break;
                    case "Cancel":
                        break;
                }
            }
            catch(Exception ex)
            {

            }
        }

        async public void goToAdminsPage(ComedyClub comedyClub)
        {
            // The push is awaited only inside this async void method, so the caller in options
            // continues without waiting for it.
            await Navigation.PushAsync(new ComedyClubsAdminsPage(comedyClub));
        }

        async public void goToComedianBansPage(ComedyClub comedyClub)
        {
            await Navigation.PushAsync(new ComedianBansPage(comedyClub));
        }
    }
}
