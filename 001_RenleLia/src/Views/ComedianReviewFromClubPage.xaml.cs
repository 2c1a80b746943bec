/*
 * Lets a comedy club rate a comedian after a gig and posts the review to the server. The
 * constructor shows the comedian's picture and name. Tapping stars in five rows stores a score of
 * 1 to 5 for each row, and two pairs of buttons store yes/no answers, all in fields of the page.
 * On submit, validateFormFields runs first and stops at the first unrated row. Otherwise every
 * stored value is sent as form-encoded fields with a bearer token, and the page closes on success
 * or restores the submit button on any failure.
 */
using RenleLia.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenleLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ComedianReviewFromClubPage : ContentPage
    {
        private ComedyClub _comedyClub;
        /// <summary>
        /// The gig supplies both gig_id and, through its comedy_club, the comedy_club_id that is
        /// posted.
        /// </summary>
        private Gig _gig;
        /// <summary>
        /// The applicant record for the reviewed comedian: user_id is posted as comedian_user_id,
        /// and its nested comedian provides the picture and the name.
        /// </summary>
        public UsersApplied _comedian;
        /// <summary>
        /// Star scores: 0 means not yet rated, and the star handlers set only 1 to 5.
        /// validateFormFields refuses to submit while any of these five is 0. Each maps to one form
        /// field, for example _ATWW to ability_to_work_with and _P to punctuation.
        /// </summary>
        private int _ATWW = 0;
        private int _P = 0;
        private int _SP = 0;
        private int _MQ = 0;
        private int _D = 0;
        /// <summary>
        /// Yes/no answers from the two button pairs, posted as "1" when true and "0" otherwise, so
        /// an untouched pair is sent as "0". In each pair the second button sets true. The IsSet
        /// flags become true on the first tap of either button of their pair.
        /// </summary>
        private bool _BB = false;
        private bool _BBIsSet = false;
        private bool _STTE = false;
        private bool _STTEIsSet = false;
        /// <summary>
        /// All parameters default to null, but comedian is dereferenced right away, so it must be
        /// passed. A gig must also be passed before submitting, because submission reads its id and
        /// comedy_club.
        /// </summary>
        public ComedianReviewFromClubPage(UsersApplied comedian = null, ComedyClub comedyClub = null, Gig gig = null)
        {
            // Must run first: it creates the named XAML elements (ComedianImage, ComedianName, the
            // star images and the buttons) that the next lines and every handler use.
            InitializeComponent();

            _comedian = comedian;
            _comedyClub = comedyClub;
            _gig = gig;

            ComedianImage.Source = _comedian.comedian.ProfilePictureThumbnail;
            ComedianName.Text = _comedian.comedian.FirstName + " " + _comedian.comedian.LastName;
        }
        /// <summary>
        /// Declared async void because it is a XAML event handler. Any exception inside the try
        /// ends in the catch, which shows the exception text and re-enables submitting. That
        /// includes network failures and a response body that Json.NET cannot parse.
        /// </summary>
        public async void submitComedianReview(object sender, EventArgs e)
        {
            // A new HttpClient is made for each submission and disposed when the handler finishes.
            using (var client = new HttpClient())
            {
                try {
                    // Validation shows its own alert when it fails, so the else branch below only
                    // resets the controls.
                    if (validateFormFields() == true)
                    {
                        // Hides the submit button while the request runs so it cannot be tapped
                        // again, and shows the progress frame. Every path below except success
                        // flips both back.
                        SubmitGigBtn.IsVisible = false;
                        CreatingGigFrame.IsVisible = true;


                        client.BaseAddress = new Uri(Global.baseDomain);
                        // The request path below is relative to Global.baseDomain, and the bearer
                        // token is read from Global.token each time a review is sent.
                        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Global.token);

                        // Ids are sent as their ToString text, star scores as 1 to 5, and the two
                        // yes/no answers as "1" or "0". For example, tapping SP3 and then STTE2
                        // before submitting sends stage_presence=3 and stayed_to_the_end=1.
                        var formUrlEncodedContent = new FormUrlEncodedContent(new[]
                        {
                            new KeyValuePair<string, string>("comedian_user_id", _comedian.user_id.ToString()),
                            new KeyValuePair<string, string>("comedy_club_id", _gig.comedy_club.id.ToString()),
                            new KeyValuePair<string, string>("gig_id", _gig.id.ToString()),
                            new KeyValuePair<string, string>("ability_to_work_with", _ATWW.ToString()),
                            new KeyValuePair<string, string>("punctuation", _P.ToString()),
                            new KeyValuePair<string, string>("brought_bringer", _BB == true ? "1" : "0"),
                            new KeyValuePair<string, string>("stayed_to_the_end", _STTE == true ? "1" : "0"),
                            new KeyValuePair<string, string>("stage_presence", _SP.ToString()),
                            new KeyValuePair<string, string>("material_quality", _MQ.ToString()),
                            new KeyValuePair<string, string>("delivery", _D.ToString())
                        });


                        // The signed-in user's id from GlobalUser is appended to the path.
                        HttpResponseMessage gigResponse = await client.PostAsync("comedian/review/from-club/create/" + GlobalUser.Id.ToString(), formUrlEncodedContent);
                        string content = await gigResponse.Content.ReadAsStringAsync();
                        // The body is parsed before the status is checked, so a failure response
                        // must also be valid JSON or the catch takes over. Only the 403 branch
                        // reads the parsed Message.
                        Response gigContent = JsonConvert.DeserializeObject<Response>(content);

                        // Any 2xx status counts as success: once the user dismisses the alert,
                        // this page is popped off the navigation stack, so the controls are not
                        // restored.
                        if (gigResponse.IsSuccessStatusCode)
                        {
                            await DisplayAlert("Success", "Review for comedian created","Ok");
                            await Navigation.PopAsync();
                        }
                        else if (gigResponse.StatusCode == HttpStatusCode.BadRequest)
                        {
                            // 400 and 403 get their own alert titles. Any other status falls to
                            // the last branch, which shows the response's ToString text, including
                            // its status code.
                            await Application.Current.MainPage.DisplayAlert("400 Bad Request", "Something Went Wrong. Please try again or contact support. support@comedyapp.example", "Ok");
                            SubmitGigBtn.IsVisible = true;
                            CreatingGigFrame.IsVisible = false;
                        }
                        else if (gigResponse.StatusCode == HttpStatusCode.Forbidden)
                        {
                            // The reason shown is the Message text that the server returned in the
                            // parsed Response.
                            await Application.Current.MainPage.DisplayAlert("403 Forbidden", gigContent.Message, "Ok");
                            SubmitGigBtn.IsVisible = true;
                            CreatingGigFrame.IsVisible = false;
                        }
                        else
                        {
                            await Application.Current.MainPage.DisplayAlert("Something Went Wrong", gigResponse.ToString(), "Ok");
                            SubmitGigBtn.IsVisible = true;
                            CreatingGigFrame.IsVisible = false;
                        }
                    }
                    else
                    {
                        //no alert, the others will cover it.
                        SubmitGigBtn.IsVisible = true;
                        CreatingGigFrame.IsVisible = false;
                    }
                }
                catch (Exception eee) {
                    await Application.Current.MainPage.DisplayAlert("Alert", eee.ToString(), "Ok");
                    SubmitGigBtn.IsVisible = true;
                    CreatingGigFrame.IsVisible = false;
                }
            }
        }


        /// <summary>
        /// Every star handler in the five rows follows one pattern. Tapping star n paints stars 1
        /// to n with the orange image, resets the rest to the plain image and stores n. Tapping a
        /// lower star therefore also lowers the score. For example, ATWW3 after ATWW5 leaves three
        /// orange stars and sets _ATWW to 3.
        /// </summary>
        public async void ATWW1Clicked(object sender, EventArgs e)
        {
            ATWW1.Source = "feather/star_orange.png";
            ATWW2.Source = "feather/star.png";
            ATWW3.Source = "feather/star.png";
            ATWW4.Source = "feather/star.png";
            ATWW5.Source = "feather/star.png";
            _ATWW = 1;

        }
        /// <summary>
        /// Two orange stars, score 2.
        /// </summary>
        public async void ATWW2Clicked(object sender, EventArgs e)
        {
            ATWW1.Source = "feather/star_orange.png";
            ATWW2.Source = "feather/star_orange.png";
            ATWW3.Source = "feather/star.png";
            ATWW4.Source = "feather/star.png";
            ATWW5.Source = "feather/star.png";
            _ATWW = 2;
        }
        public async void ATWW3Clicked(object sender, EventArgs e)
        {
            ATWW1.Source = "feather/star_orange.png";
            ATWW2.Source = "feather/star_orange.png";
            ATWW3.Source = "feather/star_orange.png";
            ATWW4.Source = "feather/star.png";
            ATWW5.Source = "feather/star.png";
            _ATWW = 3;
        }
        /// <summary>
        /// Four orange stars and the fifth plain, score 4.
        /// </summary>
        public async void ATWW4Clicked(object sender, EventArgs e)
        {
            ATWW1.Source = "feather/star_orange.png";
            ATWW2.Source = "feather/star_orange.png";
            ATWW3.Source = "feather/star_orange.png";
            ATWW4.Source = "feather/star_orange.png";
            ATWW5.Source = "feather/star.png";
            _ATWW = 4;
        }
        public async void ATWW5Clicked(object sender, EventArgs e)
        {
            ATWW1.Source = "feather/star_orange.png";
            ATWW2.Source = "feather/star_orange.png";
            ATWW3.Source = "feather/star_orange.png";
            ATWW4.Source = "feather/star_orange.png";
            ATWW5.Source = "feather/star_orange.png";
            _ATWW = 5;
        }

        /// <summary>
        /// The row whose score is posted as punctuation; it uses the same pattern as the first row.
        /// </summary>
        public async void P1Clicked(object sender, EventArgs e)
        {
            P1.Source = "feather/star_orange.png";
            P2.Source = "feather/star.png";
            P3.Source = "feather/star.png";
            P4.Source = "feather/star.png";
            P5.Source = "feather/star.png";
            _P = 1;
        }

        public async void P2Clicked(object sender, EventArgs e)
        {
            P1.Source = "feather/star_orange.png";
            P2.Source = "feather/star_orange.png";
            P3.Source = "feather/star.png";
            P4.Source = "feather/star.png";
            P5.Source = "feather/star.png";
            _P = 2;
        }

        public async void P3Clicked(object sender, EventArgs e)
        {
            P1.Source = "feather/star_orange.png";
            P2.Source = "feather/star_orange.png";
            P3.Source = "feather/star_orange.png";
            P4.Source = "feather/star.png";
            P5.Source = "feather/star.png";
            _P = 3;
        }

        public async void P4Clicked(object sender, EventArgs e)
        {
            P1.Source = "feather/star_orange.png";
            P2.Source = "feather/star_orange.png";
            P3.Source = "feather/star_orange.png";
            P4.Source = "feather/star_orange.png";
            P5.Source = "feather/star.png";
            _P = 4;
        }

        /// <summary>
        /// All five stars orange, the highest punctuation score.
        /// </summary>
        public async void P5Clicked(object sender, EventArgs e)
        {
            P1.Source = "feather/star_orange.png";
            P2.Source = "feather/star_orange.png";
            P3.Source = "feather/star_orange.png";
            P4.Source = "feather/star_orange.png";
            P5.Source = "feather/star_orange.png";
            _P = 5;
        }

        /// <summary>
        /// The row whose score is posted as stage_presence.
        /// </summary>
        public async void SP1Clicked(object sender, EventArgs e)
        {
            SP1.Source = "feather/star_orange.png";
            SP2.Source = "feather/star.png";
            SP3.Source = "feather/star.png";
            SP4.Source = "feather/star.png";
            SP5.Source = "feather/star.png";
            _SP = 1;
        }

        public async void SP2Clicked(object sender, EventArgs e)
        {
            SP1.Source = "feather/star_orange.png";
            SP2.Source = "feather/star_orange.png";
            SP3.Source = "feather/star.png";
            SP4.Source = "feather/star.png";
            SP5.Source = "feather/star.png";
            _SP = 2;
        }

        public async void SP3Clicked(object sender, EventArgs e)
        {
            SP1.Source = "feather/star_orange.png";
            SP2.Source = "feather/star_orange.png";
            SP3.Source = "feather/star_orange.png";
            SP4.Source = "feather/star.png";
            SP5.Source = "feather/star.png";
            _SP = 3;
        }

        public async void SP4Clicked(object sender, EventArgs e)
        {
            SP1.Source = "feather/star_orange.png";
            SP2.Source = "feather/star_orange.png";
            SP3.Source = "feather/star_orange.png";
            SP4.Source = "feather/star_orange.png";
            SP5.Source = "feather/star.png";
            _SP = 4;
        }

        public async void SP5Clicked(object sender, EventArgs e)
        {
            SP1.Source = "feather/star_orange.png";
            SP2.Source = "feather/star_orange.png";
            SP3.Source = "feather/star_orange.png";
            SP4.Source = "feather/star_orange.png";
            SP5.Source = "feather/star_orange.png";
            _SP = 5;
        }

        /// <summary>
        /// The row whose score is posted as material_quality.
        /// </summary>
        public async void MQ1Clicked(object sender, EventArgs e)
        {
            MQ1.Source = "feather/star_orange.png";
            MQ2.Source = "feather/star.png";
            MQ3.Source = "feather/star.png";
            MQ4.Source = "feather/star.png";
            MQ5.Source = "feather/star.png";
            _MQ = 1;
        }

        public async void MQ2Clicked(object sender, EventArgs e)
        {
            MQ1.Source = "feather/star_orange.png";
            MQ2.Source = "feather/star_orange.png";
            MQ3.Source = "feather/star.png";
            MQ4.Source = "feather/star.png";
            MQ5.Source = "feather/star.png";
            _MQ = 2;
        }

        public async void MQ3Clicked(object sender, EventArgs e)
        {
            MQ1.Source = "feather/star_orange.png";
            MQ2.Source = "feather/star_orange.png";
            MQ3.Source = "feather/star_orange.png";
            MQ4.Source = "feather/star.png";
            MQ5.Source = "feather/star.png";
            _MQ = 3;
        }
        public async void MQ4Clicked(object sender, EventArgs e)
        {
            MQ1.Source = "feather/star_orange.png";
            MQ2.Source = "feather/star_orange.png";
            MQ3.Source = "feather/star_orange.png";
            MQ4.Source = "feather/star_orange.png";
            MQ5.Source = "feather/star.png";
            _MQ = 4;
        }

        public async void MQ5Clicked(object sender, EventArgs e)
        {
            MQ1.Source = "feather/star_orange.png";
            MQ2.Source = "feather/star_orange.png";
            MQ3.Source = "feather/star_orange.png";
            MQ4.Source = "feather/star_orange.png";
            MQ5.Source = "feather/star_orange.png";
            _MQ = 5;
        }

        /// <summary>
        /// The row whose score is posted as delivery; D5 below paints all five stars.
        /// </summary>
        public async void D1Clicked(object sender, EventArgs e)
        {
            D1.Source = "feather/star_orange.png";
            D2.Source = "feather/star.png";
            D3.Source = "feather/star.png";
            D4.Source = "feather/star.png";
            D5.Source = "feather/star.png";
            _D = 1;
        }

        public async void D2Clicked(object sender, EventArgs e)
        {
            D1.Source = "feather/star_orange.png";
            D2.Source = "feather/star_orange.png";
            D3.Source = "feather/star.png";
            D4.Source = "feather/star.png";
            D5.Source = "feather/star.png";
            _D = 2;
        }

        public async void D3Clicked(object sender, EventArgs e)
        {
            D1.Source = "feather/star_orange.png";
            D2.Source = "feather/star_orange.png";
            D3.Source = "feather/star_orange.png";
            D4.Source = "feather/star.png";
            D5.Source = "feather/star.png";
            _D = 3;
        }
        public async void D4Clicked(object sender, EventArgs e)
        {
            D1.Source = "feather/star_orange.png";
            D2.Source = "feather/star_orange.png";
            D3.Source = "feather/star_orange.png";
            D4.Source = "feather/star_orange.png";
            D5.Source = "feather/star.png";
            _D = 4;
        }

        public async void D5Clicked(object sender, EventArgs e)
        {
            D1.Source = "feather/star_orange.png";
            D2.Source = "feather/star_orange.png";
            D3.Source = "feather/star_orange.png";
            D4.Source = "feather/star_orange.png";
            D5.Source = "feather/star_orange.png";
            _D = 5;
        }
        /// <summary>
        /// First button of the pair: it fills itself with the accent hex colour and white text,
        /// returns the other button to a transparent fill with black text and a dark border, and
        /// stores false. That posts brought_bringer=0.
        /// </summary>
        public async void BB1Clicked(object sender, EventArgs e)
        {
            BB1.BackgroundColor = Color.FromHex("#ff7a1d");
            BB2.BackgroundColor = Color.Transparent;
            BB1.TextColor = Color.White;
            BB2.TextColor = Color.Black;
            BB1.BorderColor = Color.FromHex("#ff7a1d");
            BB2.BorderColor = Color.FromHex("#323232");
            _BB = false;
            _BBIsSet = true;
        }

        /// <summary>
        /// Mirror of BB1Clicked that stores true, so brought_bringer=1 is posted. Tapping either
        /// button again just reapplies its own state, so the last tap decides the answer.
        /// </summary>
        public async void BB2Clicked(object sender, EventArgs e)
        {
            BB1.BackgroundColor = Color.Transparent;
            BB2.BackgroundColor = Color.FromHex("#ff7a1d");
            BB1.TextColor = Color.Black;
            BB2.TextColor = Color.White;
            BB1.BorderColor = Color.FromHex("#323232");
            BB2.BorderColor = Color.FromHex("#ff7a1d");
            _BB = true;
            _BBIsSet = true;
        }

        /// <summary>
        /// The same pair logic for stayed_to_the_end: this first button stores false, so "0" is
        /// sent.
        /// </summary>
        public async void STTE1Clicked(object sender, EventArgs e)
        {
            STTE1.BackgroundColor = Color.FromHex("#ff7a1d");
            STTE2.BackgroundColor = Color.Transparent;
            STTE1.TextColor = Color.White;
            STTE2.TextColor = Color.Black;
            STTE1.BorderColor = Color.FromHex("#ff7a1d");
            STTE2.BorderColor = Color.FromHex("#323232");
            _STTE = false;
            _STTEIsSet = true;
        }

        /// <summary>
        /// Stores true, so stayed_to_the_end is posted as "1".
        /// </summary>
        public async void STTE2Clicked(object sender, EventArgs e)
        {
            STTE1.BackgroundColor = Color.Transparent;
            STTE2.BackgroundColor = Color.FromHex("#ff7a1d");
            STTE1.TextColor = Color.Black;
            STTE2.TextColor = Color.White;
            STTE1.BorderColor = Color.FromHex("#323232");
            STTE2.BorderColor = Color.FromHex("#ff7a1d");
            _STTE = true;
            _STTEIsSet = true;
        }

        /// <summary>
        /// Checks the five star rows in form order and returns false at the first one still at 0,
        /// so each attempt shows one alert, naming that row. It returns true only when every score
        /// is between 1 and 5, because the handlers never set any other value.
        /// </summary>
        public bool validateFormFields()
        {
            if(_ATWW == 0)
            {
                DisplayAlert("Oops", "Please give a rating for Ability To Work With from 1 - 5 stars", "Ok");
                return false;
            }
            if (_P == 0)
            {
                DisplayAlert("Oops", "Please give a rating for Punctuation from 1 - 5 stars", "Ok");
                return false;
            }
            if (_SP == 0)
            {
                DisplayAlert("Oops", "Please give a rating for Stage Presence from 1 - 5 stars", "Ok");
                return false;
            }
            if (_MQ == 0)
            {
                DisplayAlert("Oops", "Please give a rating for Material Quality from 1 - 5 stars", "Ok");
                return false;
            }
            if (_D == 0)
            {
                DisplayAlert("Oops", "Please give a rating for Delivery from 1 - 5 stars", "Ok");
                return false;
            }
            // Reached only after every row has been rated by a star tap.
            return true;
        }
    }
}
