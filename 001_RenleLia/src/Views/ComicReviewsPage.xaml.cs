/*
 * Lists a gig's comedians who have status 2, grouped into those still waiting for a review from
 * the club and those already reviewed. The constructor binds the list to _comedians and groups the
 * comedians passed in. It also requests the applicants for this gig and the current user from the
 * server; a successful reply replaces _comediansApplied and the list is regrouped. Selecting an
 * unreviewed comedian opens the review page, tapping a profile picture opens that comedian's
 * profile, and pull-to-refresh repeats the request.
 */
using RenleLia.Models;
using MvvmHelpers;
using Newtonsoft.Json;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;

namespace RenleLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ComicReviewsPage : StackLayout
    {
        private Gig _gig;
        /// <summary>
        /// Flat applicant list that loadComediansToList groups; it is replaced wholesale, first by
        /// the constructor argument and then by each successful server response.
        /// </summary>
        public ObservableCollection<UsersApplied> _comediansApplied;
        /// <summary>
        /// Bound as the list's ItemsSource, so clearing and refilling it updates the screen through
        /// collection change notifications.
        /// </summary>
        public ObservableCollection<Grouping<string, UsersApplied>> _comedians;
        public ComicReviewsPage(Gig gig, ObservableCollection<UsersApplied> comedians)
        {
            InitializeComponent();
            _gig = gig;
            _comediansApplied = new ObservableCollection<UsersApplied>();
            _comedians = new ObservableCollection<Grouping<string, UsersApplied>>();
            ComediansList.ItemsSource = _comedians;
            _comediansApplied = comedians;
            // The method is async void and is not awaited, so the next line groups the passed-in
            // comedians while the request is still pending.
            getAppliedComedians();
            loadComediansToList();
        }

        public async void getAppliedComedians()
        {
            // With no logged-in username no request is sent, and the list keeps what was already
            // grouped.
            if (string.IsNullOrEmpty(GlobalUser.Username))
            {
                return;
            }

            using (var client = new HttpClient())
            {
                try
                {
                    var date = DateTime.Today;
                    // Gig id 7 and user id 3 give the path "gig/applied/7/3" under the base
                    // domain.
                    var uri = new Uri(Global.baseDomain + "gig/applied/" + _gig.id.ToString() + "/" + GlobalUser.Id.ToString());

                    HttpClient client2 = new HttpClient();
                    // The request carries the stored token as a Bearer authorization header.
                    client2.DefaultRequestHeaders.Authorization
                        = new AuthenticationHeaderValue("Bearer", Global.token);

                    var response = await client2.GetAsync(uri);

                    //If it returns a success status code (200) do this:
                    if (response.IsSuccessStatusCode)
                    {
                        //Get whatever the response is
                        var content = await response.Content.ReadAsStringAsync();

                        // The body must be a JSON array of UsersApplied.
                        _comediansApplied = JsonConvert.DeserializeObject<ObservableCollection<UsersApplied>>(content);

                        await loadComediansToList();
                    }
                    else
                    {
                        // On a non-success status the previously grouped list is left unchanged.
                        await Application.Current.MainPage.DisplayAlert("Oops!", "Something went wrong while getting applied comedians", "Ok");
                    }
                }
                catch (Exception ex)
                {
                    await Application.Current.MainPage.DisplayAlert("Gigs Error", ex.ToString(), "Ok");
                }

            }
        }

        private async Task loadComediansToList()
        {
            try
            {
                _comedians.Clear();
                // A review counts as missing when it is null or has no dateCreated. For example, a
                // status 2 applicant whose review has a null dateCreated lands in this group.
                if (_comediansApplied.ToList().Where(x => (x.comedianReviewFromClub == null || x.comedianReviewFromClub.dateCreated == null) && x.status == 2).Count() > 0)
                {
                    _comedians.Add(new Grouping<string, UsersApplied>("Waiting For Review", _comediansApplied.ToList().Where(x => (x.comedianReviewFromClub == null || x.comedianReviewFromClub.dateCreated == null) && x.status == 2)));
                }
                // This condition is the exact opposite of the first one, so each status 2
                // applicant falls into exactly one group. Other statuses appear in neither, and an
                // empty group is not added.
                if (_comediansApplied.ToList().Where(x => (x.comedianReviewFromClub != null && x.comedianReviewFromClub.dateCreated != null) && x.status == 2).Count() > 0)
                {
                    _comedians.Add(new Grouping<string, UsersApplied>("Reviewed", _comediansApplied.ToList().Where(x => (x.comedianReviewFromClub != null && x.comedianReviewFromClub.dateCreated != null) && x.status == 2)));
                }
            }
            catch (Exception)
            {
            }
        }


        public async void ComediansList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                if (e.SelectedItem != null)
                {
                    var applicant = e.SelectedItem as UsersApplied;
                    // Only unreviewed applicants open the review page; reviewed ones are just
                    // deselected, so tapping the same row again fires the event.
                    if (applicant.comedianReviewFromClub == null || applicant.comedianReviewFromClub.dateCreated == null)
                    {
                        await Navigation.PushAsync(new ComedianReviewFromClubPage(applicant, _gig.comedy_club, _gig));
                    }
                    ((ListView)sender).SelectedItem = null;
                }
            }
            catch (Exception ex)
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Oops!", ex.ToString(), "Ok");
            }
        }

        public async void OnComedianProfilePictureTapped(object sender, EventArgs e)
        {
            try
            {

                // The tapped StackLayout's BindingContext is the applicant for that row.
                var applicant = (sender as StackLayout).BindingContext as UsersApplied;
                if (applicant != null)
                {
                    await Navigation.PushModalAsync(new ComedianProfilePage(applicant.comedian));
                }
                else
                    await Application.Current.MainPage.DisplayAlert("Oops!", "Comedian is null", "Ok");

            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Oops!", ex.ToString(), "Ok");
            }
        }

        public async void RefreshComedians(object sender, EventArgs e)
        {
            // Because the call is not awaited, the refresh indicator clears as soon as the request
            // starts, not when it finishes.
            getAppliedComedians();
            ComediansList.IsRefreshing = false;

        }
    }
}
