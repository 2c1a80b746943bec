/*
 * Shows one comedy club's details, its location on a map and an ad banner, and lets the user
 * follow, unfollow or delete the club. The constructor fills the labels from the ComedyClub it is
 * given, asks the injected SDK service whether the user already follows it, and centres the map,
 * which OnAppearing repeats. Follow state is shown by toggling visibility between the subscribe
 * button and the subscribing, subscribed and unsubscribing frames. Deletion bypasses the SDK and
 * calls the backend over HTTP with the global bearer token, then leaves the page on success.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using RenleLia.Models;
using RenleLia.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;

namespace RenleLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ComedyClubPage : ContentPage
    {
        /// <summary>
        /// Resolved once per page instance; all follow, unfollow and follow-check calls go through
        /// it.
        /// </summary>
        private ISDKInterface _sdk = DependencyService.Get<ISDKInterface>();
        /// <summary>
        /// Club shown by this page, set in the constructor and read by every handler below.
        /// </summary>
        ComedyClub _comedyClub;
        bool _isUserSubscribed;
        public ComedyClubPage(ComedyClub comedyClub)
        {
            InitializeComponent();
            _comedyClub = comedyClub;

            // The ad unit id is chosen per platform; on any other platform the ad view keeps
            // whatever the XAML set.
            if(Device.RuntimePlatform == Device.iOS) {
                adSection.AdUnitId = Global.iosAdId;
            }
            else if(Device.RuntimePlatform == Device.Android) {
                adSection.AdUnitId = Global.androidAdId;
            }

            buildComedyClub(_comedyClub);
            // This is async void, so the constructor returns before the follow check finishes and
            // the buttons may change after the page is already visible.
            checkIfFollowingComedyClub();
            centerMap(_comedyClub.lat,_comedyClub.lng);
        }

        async void buildComedyClub(ComedyClub comedyClub) {
            ComedyClubImage.Source = comedyClub.logo;
            TitleLabel.Text = comedyClub.name;
            Email.Text = "Email: "+comedyClub.email;
            Sl1Label.Text = comedyClub.sl1 ?? "";
            AddressLabel.Text = comedyClub.sl1+", "+comedyClub.sl2+", "+comedyClub.town+", "+comedyClub.city+", "+comedyClub.county;
            // The delete button appears only when the signed-in user's id, as a string, exactly
            // matches the club's creator id.
            if(GlobalUser.Id.ToString()==comedyClub.created_user_id) {
                DeleteClubButton.IsVisible = true;
            }
        }

        public async void centerMap(float lat, float lng) {
            Mapp.MapType = MapType.Street;
            // Centres on the club with a 0.444 km radius, so roughly a street-level view.
            Mapp.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(lat,lng),Distance.FromKilometers(0.444)));

            //Add Pin
            Pin pin = new Pin
            {
                Label = _comedyClub.name,
                Address = _comedyClub.sl1+", "+_comedyClub.city,
                Type = PinType.Place,
                Position = new Position(lat,lng)
                
            };
            Mapp.Pins.Add(pin);
        }

        public async void deleteClub(object sender, EventArgs e) {
            // The confirmation is shown on the app's main page rather than on this page; answering
            // No just returns.
            bool answer = await Application.Current.MainPage.DisplayAlert("Are you sure?", "Do you want to delete "+_comedyClub.name, "Yes", "No");
            if(answer) {
                // The button is swapped for a spinner while the request runs, and every failure
                // branch below swaps them back.
                DeleteClubButton.IsVisible = false;
                DeleteClubButtonActivityIndicator.IsVisible = true;
                using (HttpClient client = new HttpClient()) {
                    try {
                        client.BaseAddress = new Uri(Global.baseDomain);
                        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Global.token);
                        // Builds a path of the form comedyclub/delete/{club id}/{user id} relative
                        // to Global.baseDomain; the client is disposed when the using block ends.
                        HttpResponseMessage response = await client.DeleteAsync("comedyclub/delete/"+_comedyClub.id+"/"+GlobalUser.Id);
                        if(response.IsSuccessStatusCode) {
                            await DisplayAlert("Success", "This club has been deleted", "Ok");
                            // On success the page pops back because the club it shows no longer
                            // exists.
                            await Navigation.PopAsync();
                        }
                        else if(response.StatusCode == HttpStatusCode.BadRequest) {
                            await DisplayAlert("400 Bad Request", "Something Went Wrong. Please try again or contact support.", "Ok");
                            DeleteClubButton.IsVisible = true;
                            DeleteClubButtonActivityIndicator.IsVisible = false;
                        }
                        else {
                            // Any non-success status other than 400 shows the full response text
                            // to the user.
                            await DisplayAlert("Something Went Wrong", response.ToString(), "Ok");
                            DeleteClubButton.IsVisible = true;
                            DeleteClubButtonActivityIndicator.IsVisible = false;
                        }
                    } catch(Exception err) {
                        // Exceptions from the request, such as a network failure or an invalid
                        // base address, are shown as text instead of propagating.
                        await DisplayAlert("Alert",err.ToString(),"Ok");
                        DeleteClubButton.IsVisible = true;
                        DeleteClubButtonActivityIndicator.IsVisible = false;
                    }
                }
            }
            else {
                return;
            }
        }

        public async void followClub(object sender, EventArgs e) {
            SumbitSubscribe.IsVisible = false;
            SubscribingFrame.IsVisible = true;

            // The SDK reports success as true; the club id is passed as a string here.
            if(await _sdk.followComedyClub(_comedyClub.id.ToString())) {
                SubscribingFrame.IsVisible = false;
                SubscribedFrame.IsVisible = true;
            }
            else {
                SubscribingFrame.IsVisible = false;
                SumbitSubscribe.IsVisible = true;
                // On failure the subscribe button is restored before the alert, so the user can
                // try again.
                await DisplayAlert("Oops!", "We could not subscribe you to "+_comedyClub.name+" at this time.","Ok");
            }
        }

        public async void unfollowClub(object sender, EventArgs e) {
            // Unfollowing needs confirmation; on No nothing on screen changes.
            bool askUser = await DisplayAlert("Are You Sure?", "Are you sure you want to unsubscribe from "+_comedyClub.name, "Yes", "No");

            if(askUser) {
                SubscribedFrame.IsVisible = false;
                UnsubscribingFrame.IsVisible = true;
                bool response = await _sdk.unfollowComedyClub(_comedyClub.id.ToString());
                if(response) {
                    UnsubscribingFrame.IsVisible = false;
                    SumbitSubscribe.IsVisible = true;
                }
                else {
                    // On failure the subscribed frame is shown again, with no alert, unlike
                    // followClub.
                    UnsubscribingFrame.IsVisible = false;
                    SubscribedFrame.IsVisible = true;
                }
            }
        }

        public async void checkIfFollowingComedyClub() {
            // The raw id is passed here, while follow and unfollow pass it as a string.
            bool response = await _sdk.checkIfFollowingComedyClub(_comedyClub.id);
            // Only a true result changes the UI; otherwise the XAML's initial visibility stays.
            if(response) {
                SumbitSubscribe.IsVisible = false;
                SubscribedFrame.IsVisible = true;
            }
        }

        public async void backButtonTappedd(object sender, EventArgs e) {
            await Navigation.PopAsync();
        }

        public async void openMap(object sender, EventArgs e) {
            if(Device.RuntimePlatform == Device.iOS){
                // Cancelling or dismissing the sheet falls through to the final else and opens
                // nothing.
                string answer = await DisplayActionSheet("Which maps app would you like us to open?", "Cancel", null, "Google Maps", "Apple Maps");
                if(answer == "Apple Maps") {
                    // The address parts are joined with '+' and passed as daddr, the destination
                    // for directions.
                    await Launcher.OpenAsync("http://maps.apple.com/?daddr="+_comedyClub.sl1+"+"+_comedyClub.sl2+"+"+_comedyClub.city+"+"+_comedyClub.postcode);
                }
                else if(answer == "Google Maps") {
                    await Launcher.OpenAsync("http://maps.google.com/?daddr="+_comedyClub.sl1+"+"+_comedyClub.sl2+"+"+_comedyClub.city+"+"+_comedyClub.postcode);
                    
                }
                else {
                    return;
                }
            }
            else if(Device.RuntimePlatform == Device.Android) {
                // Android skips the choice and always opens the Google Maps link.
                await Launcher.OpenAsync("http://maps.google.com/?daddr="+_comedyClub.sl1+"+"+_comedyClub.sl2+"+"+_comedyClub.city+"+"+_comedyClub.postcode);
            }
        }
        protected override async void OnAppearing() {
            base.OnAppearing();
            // Centres the map again each time the page becomes visible, for example after
            // returning from another page.
            centerMap(_comedyClub.lat,_comedyClub.lng);
        }
    }
}
