/*
 * Lets the user edit an existing gig and optionally replace its image. The constructor fills the
 * form from the given Gig. The submit handler validates the fields and sends them as a
 * form-encoded PUT with a bearer token. On success it starts the image upload if a photo was
 * picked, then leaves the page. The photo handlers store the picked or taken file in _file, which
 * the submit path and the preview share.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RenleLia.Models;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Collections.Generic;
using System;
using Newtonsoft.Json;
using System.IO;
using Plugin.Media;
using Plugin.Media.Abstractions;

namespace RenleLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditGigPage : ContentPage
    {

        /// <summary>
        /// The gig passed to the constructor; its id and comedy club id are reused in the update
        /// request, so the page never changes which club a gig belongs to.
        /// </summary>
        private Gig _gig;
        private ComedyClub _selectedComedyClub;
        /// <summary>
        /// Last photo picked or taken, or null if none; a later pick replaces it, and a cancelled
        /// pick leaves it as it was.
        /// </summary>
        private MediaFile _file;

        public EditGigPage(Gig gig)
        {
            InitializeComponent();

            _gig = gig;

            // Runs after InitializeComponent, because it writes into the named controls that the
            // XAML creates.
            buildGigForm();


        }

        /// <summary>
        /// Copies the gig's stored values into the controls; the fee goes from number to text here
        /// and is sent back as the raw text the user leaves in the field.
        /// </summary>
        public async void buildGigForm()
        {

            this.EventImagePreview.Source = _gig.image;
            Name.Text = _gig.name;
            Fee.Text = _gig.fee.ToString();

            GigDescription.Text = _gig.description;

            // Date and times are stored as strings on the gig and parsed with the device's current
            // culture; a value that does not parse throws FormatException.
            this.Date.Date = DateTime.Parse(_gig.date);
            this.StartTime.Time = TimeSpan.Parse(_gig.start_time);
            this.EndTime.Time = TimeSpan.Parse(_gig.end_time);

        }

        /// <summary>
        /// Bound to the submit button; nothing is sent unless validateFormFields returns true, and
        /// each outcome below restores the submit button so the user can retry.
        /// </summary>
        public async void startEditGig(object sender, EventArgs e)
        {

            if (validateFormFields())
            {
                using (var client = new HttpClient())
                {

                    try
                    {

                        // Hides the submit button while the request runs, which stops a second tap
                        // from sending a duplicate update.
                        SumbitGig.IsVisible = false;
                        CreatingGigFrame.IsVisible = true;


                        client.BaseAddress = new Uri(Global.baseDomain);
                        // Global.token must already hold a logged-in token; it is sent as a Bearer
                        // header on this request only.
                        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Global.token);

                        // The date goes as yyyy-MM-dd whatever the device culture, the times as
                        // TimeSpan ToString output (hh:mm:ss). The comedy club id comes from the
                        // gig loaded at start, not from the page.
                        var values = new[]
                        {
                            new KeyValuePair<string, string>("name", Name.Text),
                            new KeyValuePair<string, string>("comedy_club_id", _gig.comedy_club.id.ToString()),
                            new KeyValuePair<string, string>("fee", Fee.Text),
                            new KeyValuePair<string, string>("description", GigDescription.Text),
                            new KeyValuePair<string, string>("date", Date.Date.ToString("yyyy-MM-dd")),
                            new KeyValuePair<string, string>("start_time", StartTime.Time.ToString()),
                            new KeyValuePair<string, string>("end_time", EndTime.Time.ToString()),
                        };



                        var content = new FormUrlEncodedContent(values);

                        // The path is resolved against BaseAddress, so Global.baseDomain needs a
                        // trailing slash; for gig id 12 and user id 5 the path is gig/update/12/5.
                        var response = await client.PutAsync("gig/update/" + _gig.id.ToString() + "/" + GlobalUser.Id.ToString(), content);

                        if (response.IsSuccessStatusCode)
                        {
                            var details = await response.Content.ReadAsStringAsync();
                            var updatedGig = JsonConvert.DeserializeObject<CreateGigResponse>(details);



                            try
                            {
                                if (_file != null)
                                {
                                    // Starts the upload without awaiting it, so the success alert
                                    // and navigation can happen before the image is sent; upload
                                    // errors are reported by postGigImage itself.
                                    postGigImage(_file, _gig.id.ToString());
                                }

                                await DisplayAlert("Success", "Your gig has been successfully updated.", "Ok");
                                // Pops this page from the navigation stack once the alert is
                                // dismissed.
                                await Navigation.PopAsync();


                            } catch (Exception s)
                            {

                                await DisplayAlert("Oops!", "Something Went Wrong. Please try again or contact support.", "Ok");
                            }

                        }
                        else if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
                        {
                            // A 400 gets a fixed message rather than the response details.
                            await DisplayAlert("400 Bad Request", "Something Went Wrong. Please try again or contact support.", "Ok");
                            SumbitGig.IsVisible = true;
                            CreatingGigFrame.IsVisible = false;
                        }
                        else
                        {
                            // Any other non-success status shows the whole HttpResponseMessage
                            // text, including the status code and headers.
                            await DisplayAlert("Something Went Wrong", response.ToString(), "Ok");
                            SumbitGig.IsVisible = true;
                            CreatingGigFrame.IsVisible = false;
                        }




                        SumbitGig.IsVisible = true;

                    }
                    catch (Exception theError)
                    {
                        // Network or parsing errors land here with the full exception text, and
                        // the form is made submittable again.
                        await DisplayAlert("Alert", theError.ToString(), "Ok");
                        SumbitGig.IsVisible = true;
                        CreatingGigFrame.IsVisible = false;

                    }
                }//end client
            }//end validation

        }

        /// <summary>
        /// Checks the fields in order and stops at the first one that fails, so the user sees one
        /// alert at a time; the alert is not awaited, and the method returns straight away.
        /// </summary>
        public bool validateFormFields()
        {
            if (Name.Text == "" || Name.Text == null)
            {
                DisplayAlert("Oops", "Please enter the gig title", "Ok");
                return false;
            }
            else if (Fee.Text == "" || Fee.Text == null)
            {
                DisplayAlert("Oops", "Please set the fee, if this is unpaid then please put 0", "Ok");
                return false;
            }
            else if (GigDescription.Text == "" || GigDescription.Text == null)
            {
                DisplayAlert("Oops", "Please enter a gig description", "Ok");
                return false;
            }
            else if (Date.Date.ToString() == "" || Date.Date.ToString() == null)
            {
                DisplayAlert("Oops", "Please set a date for this gig", "Ok");
                return false;
            }
            else if (StartTime.Time.ToString() == "" || StartTime.Time.ToString() == null)
            {
                DisplayAlert("Oops", "Please set the start time for this gig", "Ok");
                return false;
            }
            else if (EndTime.Time.ToString() == "" || EndTime.Time.ToString() == null)
            {
                DisplayAlert("Oops", "Please set the end time for this gig", "Ok");
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Counts down from a 1500-character limit; for example, 1485 characters leaves 15, which
        /// falls in the warning branch.
        /// </summary>
        public async void updateCharacterCounter(object sender, TextChangedEventArgs e)
        {

            var charCount = 1500 - GigDescription.Text.Length;

            GigDescriptionCharacterCount.Text = charCount.ToString();

            // From 1 to 20 remaining gives warning colours, exactly 0 gives the highlighted frame,
            // and anything else, including a negative count, resets to the default colours.
            if (charCount <= 20 && charCount > 0)
            {
                GigDescriptionCharacterCount.TextColor = Color.FromHex("#e67e22");
                GigDescriptionCharacterCountLeft.TextColor = Color.FromHex("#e67e22");
                GigDescriptionCharacterCountFrame.BackgroundColor = Color.Transparent;
            }
            else if (charCount == 0)
            {
                GigDescriptionCharacterCount.TextColor = Color.FromHex("#FFFFFF");
                GigDescriptionCharacterCountLeft.TextColor = Color.FromHex("#FFFFFF");
                GigDescriptionCharacterCountFrame.BackgroundColor = Color.FromHex("#e74c3c");
            }
            else
            {
                GigDescriptionCharacterCount.TextColor = Color.FromHex("#3C453F");
                GigDescriptionCharacterCountLeft.TextColor = Color.FromHex("#3C453F");
                GigDescriptionCharacterCountFrame.BackgroundColor = Color.Transparent;
            }

        }

        /// <summary>
        /// A null button text or any other result matches no case, so nothing happens.
        /// </summary>
        public async void AddGigImage(object sender, EventArgs e)
        {

            switch (await Application.Current.MainPage.DisplayActionSheet("Profile Picture", "Cancel", null, "Select a photo", "Take photo"))
            {

                case "Select a photo":
                    // The photo handlers are async void and are not awaited, so this method
                    // returns before the picker closes.
                    handleSelectPhoto();
                    break;
                case "Take photo":
                    handleTakePhoto();
                    break;

                case "Cancel":
                    //    do nothing
                    break;

            }

        }
        public async void handleSelectPhoto()
        {

            try
            {

                await CrossMedia.Current.Initialize();

                // PickPhotoAsync returns null when the user backs out, leaving _file and the
                // preview as they were.
                var file = await CrossMedia.Current.PickPhotoAsync();

                if (file == null)
                    return;
                _file = file;

                // The lambda reads _file when the image loads, opening a fresh stream from the
                // stored file each time.
                this.EventImagePreview.Source = ImageSource.FromStream(() =>
                {
                    return _file.GetStream();
                });
                // AspectFill fills the preview box and crops the photo rather than letterboxing
                // it.
                this.EventImagePreview.Aspect = Aspect.AspectFill;



            }
            catch (Exception err)
            {
                await Application.Current.MainPage.DisplayAlert("Oops!", "Please allow this app to access your photos", "Ok");
            }

        }

        public async void handleTakePhoto()
        {
            try
            {
                await CrossMedia.Current.Initialize();

                // Initialize must finish before these flags are read; on devices without a usable
                // camera the method stops and _file keeps its previous value.
                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                {
                    await Application.Current.MainPage.DisplayAlert("No Camera", ":( No camera available.", "OK");
                    return;
                }

                // Uses the front camera, allows cropping and drops metadata; the photo is saved
                // under the given directory and name before being returned.
                var file = await CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions
                {
                    Directory = "Sample",
                    Name = "test1.jpeg",
                    AllowCropping = true,
                    DefaultCamera = CameraDevice.Front,
                    SaveMetaData = false
                });

                if (file == null)
                    return;
                // Only a taken photo replaces _file; a null result from cancelling returns above
                // and keeps the earlier choice.
                _file = file;


                this.EventImagePreview.Source = ImageSource.FromStream(() =>
                {
                    return _file.GetStream();
                });
                this.EventImagePreview.Aspect = Aspect.AspectFill;

            }
            catch (Exception err)
            {
                // Any exception from the camera path is shown here, with its text appended to the
                // permission message.
                await Application.Current.MainPage.DisplayAlert("Oops!", "Please allow this app use your camera " + err.ToString(), "Ok");
            }


        }




        /// <summary>
        /// Posts the picked image and the gig id as multipart form data to the image endpoint,
        /// using its own HttpClient with the same bearer token.
        /// </summary>
        private async void postGigImage(MediaFile file, string gigId)
        {
            try
            {
                var fileContent = new StreamContent(file.GetStream());
                MultipartFormDataContent form = new MultipartFormDataContent();
                // The part name and file name are wrapped in literal quotes, and the file name is
                // the full local path of the media file.
                form.Add(fileContent, "\"gig_image\"", "\"" + file.Path + "\"");
                form.Add(new StringContent(gigId), "gig_id");

                HttpClient client = new HttpClient
                {
                    DefaultRequestHeaders = { Authorization = new AuthenticationHeaderValue("Bearer", Global.token) },

                };

                // Built by string concatenation, not against a BaseAddress, so the gig id is sent
                // only in the form field and the user id goes in the path.
                var api = Global.baseDomain + "gig/new-image/" + GlobalUser.Id.ToString();

                var response = await client.PostAsync(api, form);

                var content = await response.Content.ReadAsStringAsync();

            }
            catch (Exception uploadProfileError)
            {

                // Shown from within the detached upload, so it can appear after the edit page has
                // already been popped.
                await DisplayAlert("Oops!", "Issue saving gig image " + uploadProfileError.ToString(), "Ok");



            }


        }




    }
}
