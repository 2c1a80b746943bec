/*
 * Backs a form page that collects a comedy club's name, contact email, address and applicant
 * requirements, with an optional logo image, and sends them to the server. The constructor fills
 * the four region lists and the country picker. Picking a country puts the matching region list
 * into the county picker and relabels the region and postcode fields, and the picker handlers keep
 * the chosen values in Country and County. On submit, validateFormFields checks the fields in a
 * fixed order and the form is posted with the global bearer token. Only a reply whose Message
 * equals the expected text goes on to the image upload and the requirements call, both keyed by
 * the returned ClubId.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http.Headers;
using Plugin.Media;
using Plugin.Media.Abstractions;
using RenleLia.Models;
using RenleLia.Services;
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace RenleLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreateComedyClubPage : ContentPage
    {
        /// <summary>
        /// Photo picked from the library or taken with the camera; stays null until one of the
        /// photo handlers succeeds, and a cancelled pick leaves the earlier photo in place, so the
        /// latest successful choice is the one uploaded after the club is created.
        /// </summary>
        MediaFile _file;
        /// <summary>
        /// Service resolved through the Xamarin.Forms DependencyService when the page is built;
        /// createComedyClubApplicantRequirements uses it to send the requirement flags.
        /// </summary>
        ISDKInterface _sdk = DependencyService.Get<ISDKInterface>();
        /// <summary>
        /// Item lists for the pickers, filled once by the constructor. In every list built here,
        /// index 0 is a placeholder ("Select Country" or "Any") that validateFormFields refuses.
        /// </summary>
        private List<string> _countries = new List<string>();
        private List<string> _ukCounties = new List<string>();
        private List<string> _irelandCounties = new List<string>();
        private List<string> _italianProvinces = new List<string>();
        private List<string> _usaStates = new List<string>();
        /// <summary>
        /// Hold the picker selections as text. Both start null, and validation rejects null, so the
        /// form can't be sent until the picker handlers have stored a real choice.
        /// </summary>
        string Country = null;
        string County = null;
        public CreateComedyClubPage()
        {
            InitializeComponent();
            // Region lists are built before the country list so that they are already filled by
            // the time a country choice can put one of them into CountyPicker.
            buildCounties();
            buildCountries();
        }

        //--------------------------
        // Post form logic
        //--------------------------
        public async void startCreateComedyClub(object sender, EventArgs e)
        {
            // Validation shows its own alert for the first empty field, so a failed check simply
            // ends the handler without any request.
            if (validateFormFields())
            {
                using (var client = new HttpClient())
                {
                    try
                    {
                        // Hides the submit control and shows the progress frame while the request
                        // runs; every branch below sets them back the other way.
                        SumbitComedyClub.IsVisible = false;
                        CreatingComedyClubFrame.IsVisible = true;
                        // The relative path passed to PostAsync is resolved against this base
                        // address, so Global.baseDomain needs its trailing slash for the path to
                        // be appended rather than replacing its last segment.
                        client.BaseAddress = new Uri(RenleLia.Models.Global.baseDomain);
                        // Every request carries the global token as a Bearer credential.
                        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", RenleLia.Models.Global.token);

                        // Sent as application/x-www-form-urlencoded. County and Country come from
                        // the picker handlers, not from text boxes, and at this point validation
                        // has already ruled out their placeholder values.
                        var formcontent = new FormUrlEncodedContent(new[]
                        {
                            new KeyValuePair<string, string>("name", Name.Text),
                            new KeyValuePair<string, string>("email", Email.Text),
                            new KeyValuePair<string, string>("created_user_id", Models.GlobalUser.Id.ToString()),
                            new KeyValuePair<string, string>("sl1", Sl1.Text),
                            new KeyValuePair<string, string>("sl2", Sl2.Text),
                            new KeyValuePair<string, string>("town", Town.Text),
                            new KeyValuePair<string, string>("city", City.Text),
                            new KeyValuePair<string, string>("county", County),
                            new KeyValuePair<string, string>("country", Country),
                            new KeyValuePair<string, string>("postcode", Postcode.Text)
                        });


                        // The creating user's id appears twice: in the URL path and in the
                        // created_user_id form field.
                        var response = await client.PostAsync("comedyclub/create/" + Models.GlobalUser.Id.ToString(), formcontent);

                        if (response.IsSuccessStatusCode)
                        {
                            // Reads the whole body as text and maps it onto
                            // CreateComedyClubResponse; Message and ClubId from this object drive
                            // the rest of the flow.
                            CreateComedyClubResponse deserial = JsonConvert.DeserializeObject<CreateComedyClubResponse>(await response.Content.ReadAsStringAsync());

                           

                            // Success is decided by an exact, case-sensitive match on the reply
                            // text, not just the HTTP status. A 2xx reply with any other message
                            // takes the else branch, which restores the buttons without showing an
                            // alert.
                            if (deserial.Message == "New comedy club created")
                            {
                                SumbitComedyClub.IsVisible = true;
                                CreatingComedyClubFrame.IsVisible = false;
                                

                                try
                                {
                                    // The logo is optional; with no photo chosen, only the
                                    // requirements are sent.
                                    if (_file != null)
                                    {
                                        // Not awaited. The upload runs alongside the steps below
                                        // and reports its own errors through its own catch, so the
                                        // success alert and the page pop do not wait for it.
                                        postComedyClubImage(_file, deserial.ClubId);

                                    }
                                    // Also not awaited, so the requirement flags are still being
                                    // sent while the success alert is on screen.
                                    createComedyClubApplicantRequirements(deserial.ClubId);
                                    
                                    // The alert is awaited so the page is only popped after the
                                    // user dismisses it.
                                    await DisplayAlert("Success", "Your comedy club has been successfully created.", "Ok");

                                    // Returns to the previous page in the navigation stack once
                                    // the club has been created.
                                    await Navigation.PopAsync();
                                }
                                catch (Exception fail)
                                {
                                    await DisplayAlert("Oops!", "Something Went Wrong. Please try again or contact support.", "Ok");
                                }


                            }
                            else
                            {
                                // The server answered with a success status but a different
                                // message; the form is re-enabled so the user can try again.
                                SumbitComedyClub.IsVisible = true;
                                CreatingComedyClubFrame.IsVisible = false;
                            }
                            
                        }
                        else if(response.StatusCode == HttpStatusCode.BadRequest)
                        {
                            // A 400 gets a fixed message; any other failure status below shows the
                            // whole response object's text instead.
                            await DisplayAlert("400 Bad Request", "Something Went Wrong. Please try again or contact support.", "Ok");

                            SumbitComedyClub.IsVisible = true;
                            CreatingComedyClubFrame.IsVisible = false;
                        }
                        else
                        {
                            // HttpResponseMessage.ToString includes the status code, reason phrase
                            // and headers, which is what the user sees here.
                            await DisplayAlert("Something Went Wrong", response.ToString(), "Ok");
                            SumbitComedyClub.IsVisible = true;
                            CreatingComedyClubFrame.IsVisible = false;
                        }

                        // Runs after every branch of the status check above and makes sure the
                        // submit control is visible again.
                        SumbitComedyClub.IsVisible = true;

                    }
                    catch (Exception error2)
                    {
                        // Catches anything from building or sending the request, or from reading
                        // and deserialising the reply (for example no network, or JSON that does
                        // not match), and shows the exception text.
                        await DisplayAlert("Alert", error2.ToString(), "Ok");
                        SumbitComedyClub.IsVisible = true;
                        CreatingComedyClubFrame.IsVisible = false;
                    }
                }
            }
        }

        /// <summary>
        /// Checks the fields in a fixed order and stops at the first failure, so the user sees one
        /// alert per attempt. For example, with Name filled and Email empty, only the email alert
        /// appears. The alerts are not awaited, so the method returns false at once while the alert
        /// is showing.
        /// </summary>
        public bool validateFormFields()
        {
            // Only empty or null text counts as missing; a value of spaces passes.
            if(Name.Text == "" || Name.Text == null)
            {
                DisplayAlert("Oops", "Please enter the comedy club name", "Ok");
                return false;
            }
            else if (Email.Text == "" || Email.Text == null)
            {
                DisplayAlert("Oops", "Please enter your email address", "Ok");
                return false;
            }
            else if (Sl1.Text=="" || Sl1.Text == null)
            {
                DisplayAlert("Oops", "Please enter a value for Venue Name", "Ok");
                return false;
            }
            else if (Sl2.Text == "" || Sl2.Text == null)
            {
                DisplayAlert("Oops", "Please enter a value for Street Line 2", "Ok");
                return false;
            }
            else if (Town.Text == "" || Town.Text == null)
            {
                DisplayAlert("Oops", "Please enter the Town", "Ok");
                return false;
            }
            else if (City.Text == "" || City.Text == null)
            {
                DisplayAlert("Oops", "Please enter the City", "Ok");
                return false;
            }
            else if (County == "" || County == null || County == "Any")
            {
                // "Any" is index 0 of every region list and the only item shown while no country
                // is chosen, so picking a real region is required.
                DisplayAlert("Oops", "Please select the County", "Ok");
                return false;
            }
            else if (Country == "" || Country == null || Country == "Select Country")
            {
                // "Select Country" is the placeholder at index 0 of the country list set up in
                // buildCountries.
                DisplayAlert("Oops", "Please select the Country", "Ok");
                return false;
            }
            else if (Postcode.Text == "" || Postcode.Text == null)
            {
                DisplayAlert("Oops", "Please enter the Post Code", "Ok");
                return false;
            }

            // Reached only when all nine checks pass.
            return true;

        }


        //--------------------------
        // Event Image
        //--------------------------
        public async void AddComedyClubLogo(object sender, EventArgs e)
        {
            // DisplayActionSheet returns the text of the tapped button, and the switch below
            // matches on those exact strings.
            string action = await Application.Current.MainPage.DisplayActionSheet("Profile Picture", "Cancel", null, "Select a photo", "Take photo");
            // Any result not listed, including Cancel, leaves _file and the preview unchanged.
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

        //tapping an image prompts user to pic from local files
        public async void handleSelectPhoto()
        {
            try
            {
                // The media plugin is initialised before each pick.
                await CrossMedia.Current.Initialize();

                // A cancelled pick returns null and keeps any photo chosen earlier.
                var file = await CrossMedia.Current.PickPhotoAsync();



                // On a cancelled pick the method returns before touching _file or the preview.
                if (file == null)
                    return;
                _file = file;

                // The stream factory reads the _file field when the image source asks for a
                // stream, not a value copied at this point.
                EventImagePreview.Source = ImageSource.FromStream(() =>
                {
                    return _file.GetStream();
                });
                // Fills the preview area with the photo, cropping it if needed, instead of
                // letterboxing it.
                EventImagePreview.Aspect = Aspect.AspectFill;

            }
            catch (Exception error)
            {
                // Every failure during the pick, whatever its cause, is reported as a
                // photo-permission problem.
                await Application.Current.MainPage.DisplayAlert("Oops!", "Please allow this app to access your photos", "Ok");
            }
        }

        //tapping an image prompts user to take a pic with the camera
        public async void handleTakePhoto()
        {
            try
            {

                await CrossMedia.Current.Initialize();

                // Stops early with an alert when the device has no camera or can't take photos,
                // before any capture is attempted.
                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                {
                    await Application.Current.MainPage.DisplayAlert("No Camera", ":( No camera available.", "OK");
                    return;
                }else{

                    // As with picking, a cancelled capture keeps any earlier photo.
                    var file = await CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions
                    {
                        Directory = "Sample",
                        Name = "test1.jpeg",
                        AllowCropping = true,
                        DefaultCamera = Plugin.Media.Abstractions.CameraDevice.Rear,
                        SaveMetaData = false
                    });

                    // A cancelled capture returns here, before _file is replaced.
                    if (file == null)
                        return;
                    _file = file;

                    // Same preview set-up as for a picked photo, so both paths show the image the
                    // same way.
                    EventImagePreview.Source = ImageSource.FromStream(() =>
                    {
                        return _file.GetStream();
                    });
                    EventImagePreview.Aspect = Aspect.AspectFill;

                }



            }

            catch (FeatureNotSupportedException fnsEx)
            {
                // The Xamarin.Essentials exception types are caught first, each with its own
                // message; the general catch at the end handles everything else.
                await DisplayAlert("Camera Not Supported", "Your device appears not to have a camera.", "Ok");
                // Feature is not supported on the device
            }
            catch (FeatureNotEnabledException fnsEx)
            {
                await DisplayAlert("Camera Not Enabled", "Please enable your camera for RenleLia to take a photo", "Ok");
                // Feature is not enabled on the device
            }
            catch (PermissionException pEx)
            {
                await DisplayAlert("Not Supported Exception 3", "Enable camera settings for RenleLia to take a photo", "Ok");
                // Permissions not available
            }
            catch (Exception error)
            {
                // Any other error is reported as a camera-permission problem.
                await Application.Current.MainPage.DisplayAlert("Oops!", "Please allow this app use your camera to take a photo", "Ok");

            }
        }

        //--------------------------
        // Create Comedy Club Methods
        //--------------------------

        private async void postComedyClubImage(MediaFile file, String clubId)
        {
            try
            {

                // Uses its own client because it runs after the caller's client has been disposed;
                // the full URI is built by hand instead of using BaseAddress.
                var client = new HttpClient();
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Models.Global.token);
                // The user id goes in the URL, and the club id goes in a form field below.
                var uri = Models.Global.baseDomain + "comedyclub/new-image/" + Models.GlobalUser.Id + "";

                var content = new MultipartFormDataContent();
                // The part name and the file name (the photo's local path) are sent wrapped in
                // literal quote characters in the multipart headers.
                content.Add(new StreamContent(file.GetStream()), "\"comedy_club_image\"", "\"" + $"{file.Path}" + "\"");
                // Links the uploaded image to the club just created, using the ClubId string from
                // the create reply.
                content.Add(new StringContent(clubId), "comedy_club_id");

                // The reply status and body are not checked. Only an exception, such as a network
                // failure, leads to the alert below.
                HttpResponseMessage response = await client.PostAsync(uri, content);
                var responseString = await response.Content.ReadAsStringAsync();
            }
            catch (Exception error)
            {
                await DisplayAlert("Oops!", "Issue saving comedy club image", "Ok");
            }
        }

        /// <summary>
        /// Sends the four requirement switches for a new club through the dependency service. The
        /// club id arrives as the string from the create reply.
        /// </summary>
        private async void createComedyClubApplicantRequirements(string comedyClubId)
        {
            // Each switch becomes 1 when toggled and 0 when not; for example Profile Picture and
            // Bio on, the others off, gives 1, 0, 0, 1. The id is parsed as a long and then cast
            // to int, and this parse runs before the try below.
            ComedyClubApplicantRequirement req = new ComedyClubApplicantRequirement()
            {
                Id = 0,
                ComedyClubId = (int)long.Parse(comedyClubId),
                ProfilePicture = ProfilePictureRequirementSwitch.IsToggled ? 1 : 0,
                PerformanceLink = PerformanceLinkRequirementSwitch.IsToggled ? 1 : 0,
                NumberOfGigs = NumberOfGigsRequirementSwitch.IsToggled ? 1 : 0,
                Bio = BioRequirementSwitch.IsToggled ? 1 : 0

            };

            try
            {
                // Awaited inside its own try, so a failed call shows the exception text here
                // rather than in startCreateComedyClub.
                await _sdk.createComedyClubApplicantRequirements(req);
            }
            catch (Exception ex)
            {
                await DisplayAlert("Oops", ex.ToString(), "ok");
            }

        }

        //--------------------------
        // List Location Pickers
        //--------------------------

        private async void buildCountries()
        {
            // Fills the country list in a fixed order, with the placeholder first so it is what
            // the picker shows at the start.
            try
            {
                _countries.Add("Select Country");
                _countries.Add("Ireland");
                _countries.Add("Italy");
                _countries.Add("United Kingdom");
                _countries.Add("United States");

                // The picker shows the same List instance that the field holds.
                CountryPicker.ItemsSource = _countries;
                // Selects the placeholder, so Country is null or "Select Country" until the user
                // picks a real country, and validation fails either way.
                CountryPicker.SelectedIndex = 0;
            }
            catch(Exception e)
            {
            }


        }

        /// <summary>
        /// Picker selection handler: stores the chosen country and swaps the region list and the
        /// labels to match it.
        /// </summary>
        public async void setCountrySelected(object sender, System.EventArgs e)
        {
            var picker = (Picker)sender;
            int selectedIndex = picker.SelectedIndex;

            // -1 means the picker has no selection, and in that case nothing is changed.
            if (selectedIndex != -1)
            {
                // Reads the item straight from ItemsSource, so the string stored is exactly the
                // text shown in the list.
                Country = (string)picker.ItemsSource[selectedIndex];
                if(Country == "Select Country")
                {
                    // For the placeholder country, a list holding only "Any" is used, so no county
                    // can be chosen until a real country is.
                    List<string> item = new List<string>();
                    item.Add("Any");

                    CountyPicker.ItemsSource = item;
                    CountyPicker.SelectedIndex = 0;

                    CountyLabel.Text = "County";
                    PostcodeLabel.Text = "Post Code";
                    Postcode.Placeholder = "Post Code";
                }
                else if (Country == "Ireland")
                {
                    Country = "Ireland";
                    // Each country branch switches in its own region list and moves the selection
                    // to index 0, the "Any" entry, so a region picked under an earlier country is
                    // not kept when the country changes.
                    CountyPicker.ItemsSource = (System.Collections.IList) _irelandCounties;
                    CountyPicker.SelectedIndex = 0;

                    CountyLabel.Text = "County";
                    // Only the labels and the placeholder change; the value is still sent under
                    // the same "postcode" key.
                    PostcodeLabel.Text = "Eircode";
                    Postcode.Placeholder = "Eircode";
                }
                else if(Country == "Italy")
                {
                    Country = "Italy";
                    CountyPicker.ItemsSource = (System.Collections.IList) _italianProvinces;
                    CountyPicker.SelectedIndex = 0;

                    // For Italy the region picker is labelled Province; the chosen value is still
                    // sent as "county".
                    CountyLabel.Text = "Province";
                    PostcodeLabel.Text = "Postal Code";
                    Postcode.Placeholder = "Postal Code";
                }
                else if(Country == "United Kingdom")
                {
                    Country = "United Kingdom";
                    CountyPicker.ItemsSource = (System.Collections.IList) _ukCounties;
                    CountyPicker.SelectedIndex = 0;

                    CountyLabel.Text = "County";
                    PostcodeLabel.Text = "Post Code";
                    Postcode.Placeholder = "Post Code";
                }
                else if (Country == "United States")
                {
                    Country = "United States";
                    CountyPicker.ItemsSource = (System.Collections.IList) _usaStates;
                    CountyPicker.SelectedIndex = 0;

                    // For the United States the region picker is labelled State and the postcode
                    // field ZIP Code.
                    CountyLabel.Text = "State";
                    PostcodeLabel.Text = "ZIP Code";
                    Postcode.Placeholder = "ZIP Code";
                } 

            }
        }


        /// <summary>
        /// Fills all four region lists, each starting with "Any", and shows the UK list in
        /// CountyPicker until a country is chosen.
        /// </summary>
        private async void buildCounties()
        {
            try
            {
                // UK COUNTIES
                _ukCounties.Add("Any");
                // Entries are listed alphabetically after "Any". The county handler stores the
                // chosen text as it appears here and the form sends it unchanged.
                _ukCounties.Add("Aberdeenshire");
                _ukCounties.Add("Anglesey");
                _ukCounties.Add("Angus (Forfarshire)");
                _ukCounties.Add("Antrim");
                _ukCounties.Add("Argyllshire");
                _ukCounties.Add("Armagh");
                _ukCounties.Add("Ayrshire");
                _ukCounties.Add("Banffshire");
                _ukCounties.Add("Bedfordshire");
                _ukCounties.Add("Berkshire");
                _ukCounties.Add("Berwickshire");
                _ukCounties.Add("Breconshire");
                _ukCounties.Add("Buckinghamshire");
                _ukCounties.Add("Buteshire");
                _ukCounties.Add("Caernarvonshire");
                _ukCounties.Add("Caithness");
                _ukCounties.Add("Cambridgeshire");
                _ukCounties.Add("Cardiganshire");
                _ukCounties.Add("Carmarthenshire");
                _ukCounties.Add("Cheshire");
                _ukCounties.Add("Clackmannanshire");
                _ukCounties.Add("Cornwall");
                _ukCounties.Add("Cumbria");
                _ukCounties.Add("Denbighshire");
                _ukCounties.Add("Derbyshire");
                _ukCounties.Add("Derry / Londonderry");
                _ukCounties.Add("Devon");
                _ukCounties.Add("Dorset");
                _ukCounties.Add("Down");
                _ukCounties.Add("Dumfries-shire");
                _ukCounties.Add("Dunbartonshire");
                _ukCounties.Add("Durham");
                _ukCounties.Add("E. Riding of Yorkshire");
                _ukCounties.Add("East Lothian");
                _ukCounties.Add("East Sussex");
                _ukCounties.Add("Essex");
                _ukCounties.Add("Fermanagh");
                _ukCounties.Add("Fife");
                _ukCounties.Add("Flintshire");
                _ukCounties.Add("Glamorgan");
                _ukCounties.Add("Gloucestershire");
                _ukCounties.Add("Greater London");
                _ukCounties.Add("Greater Manchester");
                _ukCounties.Add("Hampshire");
                _ukCounties.Add("Herefordshire");
                _ukCounties.Add("Hertfordshire");
                _ukCounties.Add("Inverness-shire");
                _ukCounties.Add("Kent");
                _ukCounties.Add("Kincardineshire");
                _ukCounties.Add("Kinross-shire");
                _ukCounties.Add("Kirkcudbrightshire");
                _ukCounties.Add("Lanarkshire");
                _ukCounties.Add("Lancashire");
                _ukCounties.Add("Leicestershire");
                _ukCounties.Add("Lincolnshire");
                _ukCounties.Add("Merionethshire");
                _ukCounties.Add("Merseyside");
                _ukCounties.Add("Midlothian");
                _ukCounties.Add("Monmouthshire");
                _ukCounties.Add("Montgomeryshire");
                _ukCounties.Add("Morayshire");
                _ukCounties.Add("Nairnshire");
                _ukCounties.Add("Norfolk");
                _ukCounties.Add("North Yorkshire");
                _ukCounties.Add("Northamptonshire");
                _ukCounties.Add("Northumberland");
                _ukCounties.Add("Nottinghamshire");
                _ukCounties.Add("Orkney Islands");
                _ukCounties.Add("Oxfordshire");
                _ukCounties.Add("Peebles-shire");
                _ukCounties.Add("Pembrokeshire");
                _ukCounties.Add("Perthshire");
                _ukCounties.Add("Radnorshire");
                _ukCounties.Add("Renfrewshire");
                _ukCounties.Add("Ross & Cromarty");
                _ukCounties.Add("Roxburghshire");
                _ukCounties.Add("Rutland");
                _ukCounties.Add("S. Yorkshire");
                _ukCounties.Add("Selkirkshire");
                _ukCounties.Add("Shetland Islands");
                _ukCounties.Add("Shropshire");
                _ukCounties.Add("Somerset");
                _ukCounties.Add("Staffordshire");
                _ukCounties.Add("Stirlingshire");
                _ukCounties.Add("Suffolk");
                _ukCounties.Add("Surrey");
                _ukCounties.Add("Sutherland");
                _ukCounties.Add("Tyne & Wear");
                _ukCounties.Add("Tyrone");
                _ukCounties.Add("W. Yorkshire");
                _ukCounties.Add("Warwickshire");
                _ukCounties.Add("West Lothian");
                _ukCounties.Add("West Midlands");
                _ukCounties.Add("West Sussex");
                _ukCounties.Add("Wigtownshire");
                _ukCounties.Add("Wiltshire");
                _ukCounties.Add("Worcestershire");

                // ITALIAN PROVINCES
                _italianProvinces.Add("Any");
                // The Italian list fills the Province picker once Italy is chosen.
                _italianProvinces.Add("Agrigento");
                _italianProvinces.Add("Alessandria");
                _italianProvinces.Add("Ancona");
                _italianProvinces.Add("Aosta");
                _italianProvinces.Add("Arezzo");
                _italianProvinces.Add("Ascoli Piceno");
                _italianProvinces.Add("Asti");
                _italianProvinces.Add("Avellino");
                _italianProvinces.Add("Bari");
                _italianProvinces.Add("Barletta-Andria-Trani");
                _italianProvinces.Add("Belluno");
                _italianProvinces.Add("Benevento");
                _italianProvinces.Add("Bergamo");
                _italianProvinces.Add("Biella");
                _italianProvinces.Add("Bologna");
                _italianProvinces.Add("Bolzano");
                _italianProvinces.Add("Brescia");
                _italianProvinces.Add("Brindisi");
                _italianProvinces.Add("Cagliari");
                _italianProvinces.Add("Caltanissetta");
                _italianProvinces.Add("Campobasso");
                _italianProvinces.Add("Carbonia-Iglesias");
                _italianProvinces.Add("Caserta");
                _italianProvinces.Add("Catania");
                _italianProvinces.Add("Catanzaro");
                _italianProvinces.Add("Chieti");
                _italianProvinces.Add("Como");
                _italianProvinces.Add("Cosenza");
                _italianProvinces.Add("Cremona");
                _italianProvinces.Add("Crotone");
                _italianProvinces.Add("Cuneo");
                _italianProvinces.Add("Enna");
                _italianProvinces.Add("Fermo");
                _italianProvinces.Add("Ferrara");
                _italianProvinces.Add("Florence");
                _italianProvinces.Add("Foggia");
                _italianProvinces.Add("Forlì-Cesena");
                _italianProvinces.Add("Frosinone");
                _italianProvinces.Add("Genoa");
                _italianProvinces.Add("Gorizia");
                _italianProvinces.Add("Grosseto");
                _italianProvinces.Add("Imperia");
                _italianProvinces.Add("Isernia");
                _italianProvinces.Add("L'Aquila");
                _italianProvinces.Add("La Spezia");
                _italianProvinces.Add("Latina");
                _italianProvinces.Add("Lecce");
                _italianProvinces.Add("Lecco");
                _italianProvinces.Add("Livorno");
                _italianProvinces.Add("Lodi");
                _italianProvinces.Add("Lucca");
                _italianProvinces.Add("Macerata");
                _italianProvinces.Add("Mantua");
                _italianProvinces.Add("Massa-Carrara");
                _italianProvinces.Add("Matera");
                _italianProvinces.Add("Medio Campidano");
                _italianProvinces.Add("Messina");
                _italianProvinces.Add("Milan");
                _italianProvinces.Add("Modena");
                _italianProvinces.Add("Monza e Brianza");
                _italianProvinces.Add("Naples");
                _italianProvinces.Add("Novara");
                _italianProvinces.Add("Nuoro");
                _italianProvinces.Add("Ogliastra");
                _italianProvinces.Add("Olbia-Tempio");
                _italianProvinces.Add("Oristano");
                _italianProvinces.Add("Padua");
                _italianProvinces.Add("Palermo");
                _italianProvinces.Add("Parma");
                _italianProvinces.Add("Pavia");
                _italianProvinces.Add("Perugia");
                _italianProvinces.Add("Pesaro e Urbino");
                _italianProvinces.Add("Pescara");
                _italianProvinces.Add("Piacenza");
                _italianProvinces.Add("Pisa");
                _italianProvinces.Add("Pistoia");
                _italianProvinces.Add("Pordenone");
                _italianProvinces.Add("Potenza");
                _italianProvinces.Add("Prato");
                _italianProvinces.Add("Ragusa");
                _italianProvinces.Add("Ravenna");
                _italianProvinces.Add("Reggio di Calabria");
                _italianProvinces.Add("Reggio nell'Emilia");
                _italianProvinces.Add("Rieti");
                _italianProvinces.Add("Rimini");
                _italianProvinces.Add("Rome");
                _italianProvinces.Add("Rovigo");
                _italianProvinces.Add("Salerno");
                _italianProvinces.Add("Sassari");
                _italianProvinces.Add("Savona");
                _italianProvinces.Add("Siena");
                _italianProvinces.Add("Sondrio");
                _italianProvinces.Add("Syracuse");
                _italianProvinces.Add("Taranto");
                _italianProvinces.Add("Teramo");
                _italianProvinces.Add("Terni");
                _italianProvinces.Add("Trapani");
                _italianProvinces.Add("Trento");
                _italianProvinces.Add("Treviso");
                _italianProvinces.Add("Trieste");
                _italianProvinces.Add("Turin");
                _italianProvinces.Add("Udine");
                _italianProvinces.Add("Varese");
                _italianProvinces.Add("Venice");
                _italianProvinces.Add("Verbano-Cusio-Ossol");
                _italianProvinces.Add("Vercelli");
                _italianProvinces.Add("Verona");
                _italianProvinces.Add("Vibo Valentia");
                _italianProvinces.Add("Vicenza");
                _italianProvinces.Add("Viterbo");

                // IRELAND COUNTIES
                _irelandCounties.Add("Any");
                // The Ireland list is shown when Ireland is chosen and sets the postcode label to
                // Eircode.
                _irelandCounties.Add("Antrim");
                _irelandCounties.Add("Armagh");
                _irelandCounties.Add("Carlow");
                _irelandCounties.Add("Cavan");
                _irelandCounties.Add("Clare");
                _irelandCounties.Add("Cork");
                _irelandCounties.Add("Donegal");
                _irelandCounties.Add("Down");
                _irelandCounties.Add("Dublin");
                _irelandCounties.Add("Fermanagh");
                _irelandCounties.Add("Galway");
                _irelandCounties.Add("Kerry");
                _irelandCounties.Add("Kildare");
                _irelandCounties.Add("Kilkenny");
                _irelandCounties.Add("Laois");
                _irelandCounties.Add("Leitrim");
                _irelandCounties.Add("Limerick");
                _irelandCounties.Add("Londonderry");
                _irelandCounties.Add("Longford");
                _irelandCounties.Add("Louth");
                _irelandCounties.Add("Mayo");
                _irelandCounties.Add("Meath");
                _irelandCounties.Add("Monaghan");
                _irelandCounties.Add("Offaly");
                _irelandCounties.Add("Roscommon");
                _irelandCounties.Add("Sligo");
                _irelandCounties.Add("Tipperary");
                _irelandCounties.Add("Tyrone");
                _irelandCounties.Add("Waterford");
                _irelandCounties.Add("Westmeath");
                _irelandCounties.Add("Wexford");
                _irelandCounties.Add("Wicklow");

                // USA STATES
                _usaStates.Add("Any");
                // Shown when United States is chosen, with the region field labelled State.
                _usaStates.Add("Alabama");
                _usaStates.Add("Alaska");
                _usaStates.Add("Arizona");
                _usaStates.Add("Arkansas");
                _usaStates.Add("California");
                _usaStates.Add("Colorado");
                _usaStates.Add("Connecticut");
                _usaStates.Add("Delaware");
                _usaStates.Add("Florida");
                _usaStates.Add("Georgia");
                _usaStates.Add("Hawaii");
                _usaStates.Add("Idaho");
                _usaStates.Add("Illinois");
                _usaStates.Add("Indiana");
                _usaStates.Add("Iowa");
                _usaStates.Add("Kansas");
                _usaStates.Add("Kentucky");
                _usaStates.Add("Louisiana");
                _usaStates.Add("Maine");
                _usaStates.Add("Maryland");
                _usaStates.Add("Massachusetts");
                _usaStates.Add("Michigan");
                _usaStates.Add("Minnesota");
                _usaStates.Add("Mississippi");
                _usaStates.Add("Missouri");
                _usaStates.Add("Montana");
                _usaStates.Add("Nebraska");
                _usaStates.Add("Nevada");
                _usaStates.Add("New Hampshire");
                _usaStates.Add("New Jersey");
                _usaStates.Add("New Mexico");
                _usaStates.Add("New York");
                _usaStates.Add("North Carolina");
                _usaStates.Add("North Dakota");
                _usaStates.Add("Ohio");
                _usaStates.Add("Oklahoma");
                _usaStates.Add("Oregon");
                _usaStates.Add("Pennsylvania");
                _usaStates.Add("Rhode Island");
                _usaStates.Add("South Carolina");
                _usaStates.Add("South Dakota");
                _usaStates.Add("Tennessee");
                _usaStates.Add("Texas");
                _usaStates.Add("Utah");
                _usaStates.Add("Vermont");
                _usaStates.Add("Virginia");
                _usaStates.Add("Washington");
                _usaStates.Add("West Virginia");
                _usaStates.Add("Wisconsin");
                _usaStates.Add("Wyoming");
        

                //ADD INITIAL COUNTIES TO PICKER
                CountyPicker.ItemsSource = _ukCounties;
                // The initial county selection is the "Any" placeholder, which validation refuses.
                CountyPicker.SelectedIndex = 0;
            } catch(Exception ex)
            {
            }
        }

        /// <summary>
        /// Picker selection handler for the region picker: stores the chosen entry in County, which
        /// validateFormFields checks and the form sends as "county".
        /// </summary>
        public async void setCountySelected(object sender, System.EventArgs e)
        {
            var picker = (Picker)sender;
            int selectedIndex = picker.SelectedIndex;

            // Skips the no-selection state (-1), which leaves the previously stored County value
            // unchanged.
            if (selectedIndex != -1)
            {
                // Index 0 stores "Any", which validation rejects, so only a real region lets the
                // form be sent.
                County = (string)picker.ItemsSource[selectedIndex];
            }
        }


    }
}
