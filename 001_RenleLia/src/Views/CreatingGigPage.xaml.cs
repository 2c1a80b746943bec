/*
 * Runs the last step of creating gigs. For each chosen date it posts a gig to the server, then
 * that gig's spots, then optionally one ticket type, and updates a checklist on the page as it
 * goes. The constructor stores its inputs and starts startCreatingMultipleGigs at once, which
 * awaits startCreating for one date at a time. Each run calls startCreateGig, which stores the new
 * id in _gigId and starts the optional image upload; startCreateSpot and startCreateTicket then
 * post against that id. The three request helpers report failure by showing an alert and returning
 * false. Only the last date's run sets the final screen: a success animation or a red row, then
 * either automatic navigation back past the wizard pages or the Done button.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using RenleLia.Models;
using Newtonsoft.Json;
using Plugin.Media.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenleLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreatingSummaryPage : ContentPage
    {
        /// <summary>
        /// Overwritten by startCreateGig on each successful date and read by the spot and ticket
        /// requests of the same run. Spots are only requested after a successful gig, so they never
        /// see an id left over from a failed date.
        /// </summary>
        string _gigId;
        ComedyClub _comedyClub;
        int _comedyClubId;
        CreateGigDetails _createGigDetails;
        /// <summary>
        /// One gig is created per entry, in collection order. Its Count marks which run is the last
        /// one.
        /// </summary>
        System.Collections.ObjectModel.ObservableCollection<GigDateTime> _gigDateTimes;
        /// <summary>
        /// May be null. When set, the same file is uploaded again for every gig created.
        /// </summary>
        MediaFile _gigImage;
        /// <summary>
        /// Every entry is posted once for each created gig, so two dates with three spots each
        /// means six spot requests.
        /// </summary>
        List<CreateSpotDetails> _createSpotDetails;
        /// <summary>
        /// Never null after the constructor, because a missing value is replaced with a skip
        /// marker.
        /// </summary>
        CreateTicketDetails _createTicketDetails;
        public CreatingSummaryPage(ComedyClub comedyClub, int comedyClubId, CreateGigDetails createGigDetails, System.Collections.ObjectModel.ObservableCollection<GigDateTime> gigDateTimes, MediaFile gigImage, List<CreateSpotDetails> createSpotDetails, CreateTicketDetails createTicketDetails = null)
        {
            // Must run before startCreatingMultipleGigs is called below. The runs write to the
            // named checklist elements that this call creates.
            InitializeComponent();
            _comedyClub = comedyClub;
            _comedyClubId = comedyClubId;
            _createGigDetails = createGigDetails;
            _gigImage = gigImage;
            _createSpotDetails = createSpotDetails;
            // Without ticket details the ticket step is skipped.
            _createTicketDetails = createTicketDetails ?? new CreateTicketDetails { skip = true };
            _gigDateTimes = gigDateTimes;
            // Not awaited, because the method is async void. The constructor returns while the
            // requests are still in flight, and the runs then continue from each await.
            startCreatingMultipleGigs();
        }

        /// <summary>
        /// Each date's run is awaited before the next starts, as spots and tickets go to the gig in
        /// _gigId that its run created. index is 1-based so that the run for the last date has index
        /// equal to _gigDateTimes.Count; only that run changes the final state of the page.
        /// </summary>
        public async void startCreatingMultipleGigs()
        {
            int index = 1;
            foreach( GigDateTime gigDateTime in _gigDateTimes )
            {
                // A failed run does not end the loop. The helpers return false instead of
                // throwing, so the next date is still tried.
                await startCreating( index, gigDateTime.GigDate, gigDateTime.StartTime, gigDateTime.EndTime );
                index += 1;
            }
        }

        /// <summary>
        /// The gig, spot and ticket steps run strictly in that order, each only after the one
        /// before it returns. Spot and ticket failures are shown whichever date they happen on, but
        /// ticket success and the final navigation are applied only when index equals
        /// _gigDateTimes.Count.
        /// </summary>
        public async Task startCreating(int index, string date, string start_time, string end_time)
        {
            // Checked on every run, so the ticket row stays hidden for the whole page whenever
            // tickets are skipped.
            if (_createTicketDetails.skip == true)
            {
                CreatingTicketsStack.IsVisible = false;
            }

            bool success = await startCreateGig(date, start_time, end_time);
            if( success == true )
            {
                // Applied on every successful run, not only the last one. With several dates, the
                // row simply shows "Gig Created" again.
                CreatingGigActivity.IsVisible = false;
                CreatingGigFrame.IsVisible = true;
                CreatingGigLabel.Text = "Gig Created";
                // Spots are only attempted once a gig exists, because each spot request sends
                // _gigId.
                if (await startCreateSpot() == true)
                {
                    CreatingSpotsActivity.IsVisible = false;
                    CreatingSpotsFrame.IsVisible = true;
                    CreatingSpotsLabel.Text = "Spots Created";

                    if (_createTicketDetails.skip == false) 
                    {
                        if (await startCreateTicket() == true)
                        {
                            // Ticket success on earlier dates changes nothing on screen. Only the
                            // last run marks the row done and moves on.
                            if( _gigDateTimes.Count == index )
                            {
                                CreatingTicketsActivity.IsVisible = false;
                                CreatingTicketsFrame.IsVisible = true;
                                CreatingTicketsLabel.Text = "Tickets Created";

                                // The checklist stays up for one second and the animation plays
                                // for three. The page then leaves by itself, about four seconds
                                // after the last ticket request succeeds.
                                await Task.Delay(1000);
                                CheckList.IsVisible = false;
                                SuccessAnimation.IsVisible = true;
                                SuccessAnimationGif.IsAnimationPlaying = true;

                                await Task.Delay(3000);
                                finishedAuto();
                            }
                        }
                        else
                        {
                            // If the last date's ticket request fails, the row turns red and the
                            // checklist is hidden. No success animation is shown, but the page
                            // still navigates away on its own after three seconds.
                            if (_gigDateTimes.Count == index)
                            {
                                CreatingTicketsActivity.IsVisible = false;
                                CreatingTicketsFrame.IsVisible = true;
                                CreatingTicketsFrame.BackgroundColor = Color.Red;
                                CreatingTicketsLabel.Text = "Issue Creating Tickets";
                                CheckList.IsVisible = false;

                                await Task.Delay(3000);
                                finishedAuto();
                            }
                        }
                    }
                    else
                    {
                        // Tickets skipped and spots created: the same one-second pause, success
                        // animation and automatic exit as the ticket success path, with no ticket
                        // row involved.
                        if (_gigDateTimes.Count == index)
                        {
                            await Task.Delay(1000);
                            CheckList.IsVisible = false;
                            SuccessAnimation.IsVisible = true;
                            SuccessAnimationGif.IsAnimationPlaying = true;
                            await Task.Delay(3000);
                            finishedAuto();
                        }
                    }
                }
                else
                {
                    // Runs on any date whose spots fail, not just the last. A later date whose
                    // spots succeed turns the frame back to a plain "Spots Created" label text but
                    // keeps the red background.
                    CreatingSpotsActivity.IsVisible = false;
                    CreatingSpotsFrame.IsVisible = true;
                    CreatingSpotsFrame.BackgroundColor = Color.Red;
                    CreatingSpotsLabel.Text = "Issue Creating Spots";

                    // Ticket creation is still tried even though spots failed. On this path the
                    // page never navigates by itself; the Done button is shown instead, also when
                    // tickets are skipped.
                    if (_createTicketDetails.skip == false)
                    {
                        if (await startCreateTicket() == true)
                        {
                            if (_gigDateTimes.Count == index)
                            {
                                CreatingTicketsActivity.IsVisible = false;
                                CreatingTicketsFrame.IsVisible = true;
                                CreatingTicketsLabel.Text = "Tickets Created";

                                await Task.Delay(1000);
                                CheckList.IsVisible = false;
                                SuccessAnimation.IsVisible = true;
                                SuccessAnimationGif.IsAnimationPlaying = true;
                                FinishedStack.IsVisible = true;
                            }
                        }
                        else
                        {
                            if (_gigDateTimes.Count == index)
                            {
                                CreatingTicketsActivity.IsVisible = false;
                                CreatingTicketsFrame.IsVisible = true;
                                CreatingTicketsFrame.BackgroundColor = Color.Red;
                                CreatingTicketsLabel.Text = "Issue Creating Tickets";
                                CheckList.IsVisible = false;
                                FinishedStack.IsVisible = true;
                            }
                        }
                    }
                    else if (_gigDateTimes.Count == index)
                    {
                        FinishedStack.IsVisible = true;
                    }
                }
            }
            else
            {
                // A failed gig changes the page only on the last run. For example, with dates [d1,
                // d2] where d1 fails (its alert is shown) and d2 succeeds, the page ends on the
                // success animation. If d2 fails instead, the red gig row and Done button appear,
                // even though d1's gig exists.
                if( _gigDateTimes.Count == index )
                {
                    CreatingGigActivity.IsVisible = false;
                    CreatingGigFrame.IsVisible = true;
                    CreatingGigFrame.BackgroundColor = Color.Red;
                    CreatingGigLabel.Text = "Issue Creating Gig";

                    // The spot and ticket rows are hidden because neither step ran for this date.
                    CreatingSpotsStack.IsVisible = false;
                    CreatingTicketsStack.IsVisible = false;
                    FinishedStack.IsVisible = true;
                }
            }
        }

        /// <summary>
        /// Posts one gig for the given date and times, using the name, club and description shared
        /// by every date. It returns true only for a success status whose parsed Message is exactly
        /// "New gig created". Any other message returns false without an alert, so the caller's red
        /// row is the only sign.
        /// </summary>
        public async Task<bool> startCreateGig(string date, string start_time, string end_time)
        {
            using (HttpClient httpClient = new HttpClient())
            {
                try
                {
                    // Each helper builds and disposes its own client. Request paths are relative
                    // to this base address, and the same bearer token goes on every request.
                    httpClient.BaseAddress = new Uri(Global.baseDomain);
                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Global.token);

                    // The user id is sent both as a form field and in the request path.
                    var content = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("name", this._createGigDetails.name),
                        new KeyValuePair<string, string>("user_id", GlobalUser.Id.ToString()),
                        new KeyValuePair<string, string>("comedy_club_id", this._createGigDetails.comedy_club_id),
                        new KeyValuePair<string, string>("description", this._createGigDetails.description),
                        new KeyValuePair<string, string>("date", date),
                        new KeyValuePair<string, string>("start_time", start_time),
                        new KeyValuePair<string, string>("end_time", end_time),
                    });

                    // Resolved against BaseAddress, which gives the base domain followed by
                    // gig/create/ and the user's id.
                    HttpResponseMessage responseMessage = await httpClient.PostAsync("gig/create/" + GlobalUser.Id.ToString(), content);

                    //Checking the response message is successful or not.
                    if (responseMessage.IsSuccessStatusCode)
                    {

                        //Storing the response.
                        var JsonResult = await responseMessage.Content.ReadAsStringAsync();

                        var result = JsonConvert.DeserializeObject<CreateGigResponse>(JsonResult);

                        if (result.Message == "New gig created")
                        {
                            try
                            {
                                // Must be stored before returning true. startCreating's spot and
                                // ticket calls read it right after.
                                _gigId = result.GigId;

                                if (_gigImage != null)
                                {
                                    // Not awaited, so this method returns true while the upload is
                                    // still running. Upload errors surface later through
                                    // postGigImage's own alert and do not change this result.
                                    postGigImage(_gigImage, result.GigId);
                                }

                                return true;
                            }
                            catch (Exception e)
                            {
                                await DisplayAlert("Oops!", "Something Went Wrong. Please try again or contact support.", "Ok");
                                return false;
                            }
                        }
                        else
                        {
                            return false;
                        }

                    }
                    else if (responseMessage.StatusCode == System.Net.HttpStatusCode.BadRequest)
                    {
                        // A 400 gets a fixed message. Other failure statuses fall through to the
                        // alert below, which shows the response's string form (status code, reason
                        // and headers).
                        await DisplayAlert("400 Bad Request", "Something Went Wrong. Please try again or contact support.", "Ok");
                        return false;
                    }
                    else
                    {
                        await DisplayAlert("Something Went Wrong", responseMessage.ToString(), "Ok");
                        return false;
                    }
                }
                catch (HttpRequestException exception)
                {
                    // Raised when the request cannot be sent or no response arrives, such as when
                    // there is no connection. Anything else, including a body that deserializes to
                    // null, lands in the general catch.
                    await DisplayAlert("Oops!", "Looks like we can't reach the RenleLia server to create your gig. Please check your internet connection", "Ok");
                    return false;
                }
                catch (Exception ex)
                {
                    await DisplayAlert("Alert", ex.ToString(), "Ok");
                    return false;
                }
            }
        }

        /// <summary>
        /// Uploads the image as multipart form data alongside the gig id. Nothing returns to the
        /// caller, which has already moved on to spots.
        /// </summary>
        private async void postGigImage(MediaFile file, string gigId)
        {
            try
            {
                var httpClient = new HttpClient
                {
                    DefaultRequestHeaders = { Authorization = new AuthenticationHeaderValue("Bearer", Global.token) }
                };

                var content = new MultipartFormDataContent();
                // The field name and the file name, which is the file's path, are wrapped in
                // literal quotes in the multipart headers.
                content.Add(new StreamContent(file.GetStream()), "\"gig_image\"", "\"" + file.Path + "\"");
                content.Add(new StringContent(gigId), "gig_id");

                // Builds an absolute URL by string concatenation instead of using a base address.
                // The response is read but its status is not checked, so a rejected upload raises
                // no alert; only an exception does.
                var response = await httpClient.PostAsync(Global.baseDomain + "gig/new-image/" + GlobalUser.Id.ToString(), content);
                var responseString = await response.Content.ReadAsStringAsync();
            }
            catch (Exception ex)
            {
                await DisplayAlert("Oops!", "Issue saving gig image " + ex.ToString(), "Ok");
            }
        }

        /// <summary>
        /// Posts the spots one at a time with a single client. It stops at the first failure status
        /// and returns false, and spots posted before that one stay created. An empty list returns
        /// true without any request.
        /// </summary>
        public async Task<bool> startCreateSpot()
        {
            using (HttpClient httpClient = new HttpClient())
            {
                try
                {
                    httpClient.BaseAddress = new Uri(Global.baseDomain);
                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Global.token);

                    foreach (CreateSpotDetails createSpotDetail in _createSpotDetails)
                    {
                        // Spot fields come from each entry as given, except gigId, which always
                        // comes from the gig created in this run.
                        var content = new FormUrlEncodedContent(new[]
                        {
                        new KeyValuePair<string, string>("spotType", createSpotDetail.spotType),
                        new KeyValuePair<string, string>("mustConfirm", createSpotDetail.mustConfirm),
                        new KeyValuePair<string, string>("isPaid", createSpotDetail.isPaid),
                        new KeyValuePair<string, string>("fee", createSpotDetail.fee),
                        new KeyValuePair<string, string>("isBringer", createSpotDetail.isBringer),
                        new KeyValuePair<string, string>("isStayer", createSpotDetail.isStayer),
                        new KeyValuePair<string, string>("gigId", this._gigId),
                        new KeyValuePair<string, string>("comedyClubId", createSpotDetail.comedyClubId),
                        new KeyValuePair<string, string>("applicantLimit", createSpotDetail.applicantLimit),
                });

                        HttpResponseMessage responseMessage = await httpClient.PostAsync("spot/create/" + GlobalUser.Id.ToString(), content);

                        //Checking the response message is successful or not.
                        if (responseMessage.IsSuccessStatusCode)
                        {

                            //Storing the response.
                            var JsonResult = await responseMessage.Content.ReadAsStringAsync();

                            // A spot counts as created on any success status. The parsed body is
                            // not examined.
                            var result = JsonConvert.DeserializeObject<CreateGigResponse>(JsonResult);
                        }
                        else if (responseMessage.StatusCode == HttpStatusCode.BadRequest)
                        {
                            await DisplayAlert("400 Bad Request", "Something Went Wrong. Please try again or contact support.", "Ok");
                            return false;
                        }
                        else if (responseMessage.StatusCode == HttpStatusCode.Forbidden)
                        {
                            // A 403 is reported as a duplicate spot length for this gig, with
                            // spotType shown as a number of minutes.
                            await DisplayAlert("403 Forbidden", "You already have a spot of " + createSpotDetail.spotType + "mins for this gig", "Ok");
                            return false;
                        }
                        else
                        {
                            await DisplayAlert("Something Went Wrong", responseMessage.ToString(), "Ok");
                            return false;
                        }
                    }

                    return true;
                }
                catch (HttpRequestException exception)
                {
                    await DisplayAlert("Oops!", "Looks like we can't reach the RenleLia server to create your spots. Please check your internet connection", "Ok");
                    return false;
                }
                catch (Exception ex)
                {
                    await DisplayAlert("Alert", ex.ToString(), "Ok");
                    return false;
                }
            }
        }

        /// <summary>
        /// Posts a single ticket type for the current gig from _createTicketDetails. Success is
        /// judged only by the status code; any success status returns true, whatever the body
        /// holds.
        /// </summary>
        public async Task<bool> startCreateTicket()
        {
            using (HttpClient httpClient = new HttpClient())
            {
                try
                {
                    httpClient.BaseAddress = new Uri(Global.baseDomain);
                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Global.token);

                    // Uses the same ticket details for every date, so each gig gets an identical
                    // ticket type.
                    var content = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("ticket_title", _createTicketDetails.title),
                        new KeyValuePair<string, string>("gig_id", _gigId),
                        new KeyValuePair<string, string>("quantity", _createTicketDetails.quantity),
                        new KeyValuePair<string, string>("absorb_fee", _createTicketDetails.absorbFee),
                        new KeyValuePair<string, string>("price", _createTicketDetails.price),
                    });

                    // Relative to BaseAddress, like the gig and spot requests.
                    HttpResponseMessage responseMessage = await httpClient.PostAsync("ticket/create/" + GlobalUser.Id.ToString(), content);

                    //Checking the response message is successful or not.
                    if (responseMessage.IsSuccessStatusCode)
                    {

                        //Storing the response.
                        var JsonResult = await responseMessage.Content.ReadAsStringAsync();
                        var result = JsonConvert.DeserializeObject<CreateGigResponse>(JsonResult);
                        try
                        {
                            return true;
                        }
                        catch (Exception e)
                        {
                            await DisplayAlert("Oops!", "Something Went Wrong. Please try again or contact support.", "Ok");
                            return false;
                        }

                    }
                    else if (responseMessage.StatusCode == System.Net.HttpStatusCode.BadRequest)
                    {
                        // Only 400 gets a fixed message here. Unlike the spot helper, 403 has no
                        // case of its own and falls through to the generic alert.
                        await DisplayAlert("400 Bad Request", "Something Went Wrong. Please try again or contact support.", "Ok");
                        return false;
                    }
                    else
                    {
                        await DisplayAlert("Something Went Wrong", responseMessage.ToString(), "Ok");
                        return false;
                    }
                }
                catch (HttpRequestException exception)
                {
                    // Same split as the other helpers: connection problems get a fixed message,
                    // and any other exception shows its full text.
                    await DisplayAlert("Oops!", "Looks like we can't reach the RenleLia server to create your tickets. Please check your internet connection", "Ok");
                    return false;
                }
                catch (Exception ex)
                {
                    await DisplayAlert("Alert", ex.ToString(), "Ok");
                    return false;
                }
            }
        }

        /// <summary>
        /// Handler for the Done button. Each removal at Count - 2 takes the page directly under
        /// this one. For example, with [A, B, C, D, this], D, C and B (the ticket, spot and gig
        /// pages, which every club goes through) are removed, and PopAsync returns to A. With
        /// fewer pages below, the index goes out of range.
        /// </summary>
        public async void finished(object sender, EventArgs e)
        {
            this.Navigation.RemovePage(this.Navigation.NavigationStack[this.Navigation.NavigationStack.Count - 2]);
            this.Navigation.RemovePage(this.Navigation.NavigationStack[this.Navigation.NavigationStack.Count - 2]);
            this.Navigation.RemovePage(this.Navigation.NavigationStack[this.Navigation.NavigationStack.Count - 2]);
            await this.Navigation.PopAsync();
        }

        /// <summary>
        /// Called by startCreating at the end of the success paths and the last-date ticket-failure
        /// path, without being awaited. It rewinds the stack exactly as finished does, so it needs
        /// the same three pages below this one.
        /// </summary>
        public async void finishedAuto()
        {
            this.Navigation.RemovePage(this.Navigation.NavigationStack[this.Navigation.NavigationStack.Count - 2]);
            this.Navigation.RemovePage(this.Navigation.NavigationStack[this.Navigation.NavigationStack.Count - 2]);
            this.Navigation.RemovePage(this.Navigation.NavigationStack[this.Navigation.NavigationStack.Count - 2]);
            await this.Navigation.PopAsync();
        }
    }
}
