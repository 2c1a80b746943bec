/*
 * Shows the current user's comedy clubs in a list, starting from a collection the caller passes
 * in. It reloads from the server when that collection is empty as the page appears, or when the
 * user pulls to refresh. getComedyClubs is the only fetch path: it swaps both the field and the
 * list source to the result and reports failures as alerts instead of throwing. Selecting a club
 * opens its edit page.
 */
using System;
using System.Net.Http;
using System.Collections.ObjectModel;
using System.Net;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using RenleLia.Models;
using Xamarin.Forms;
using Newtonsoft.Json;

namespace RenleLia.Views
{
    public partial class UsersComedyClubsPage : ContentPage
    {
        public ObservableCollection<ComedyClub> _comedyClubs = new ObservableCollection<ComedyClub>();

        public UsersComedyClubsPage(ObservableCollection<ComedyClub> comedyClubs)
        {
            InitializeComponent();
            NavigationPage.SetBackButtonTitle(this, "");

            // The list is bound to the caller's own collection until a successful fetch replaces
            // it with a new one, after which changes to the caller's collection no longer show
            // here.
            _comedyClubs = comedyClubs;
            ComedyClubsList.ItemsSource = _comedyClubs;
        }

        private async Task getComedyClubs()
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    try
                    {
                        // The request goes to the base domain plus "comedyclub/for-user/" plus the
                        // user's Id, sent with the global token as a bearer credential.
                        var url = Global.baseDomain + "comedyclub/for-user/" + GlobalUser.Id;
                        var uri = new Uri(url);
                        var newClient = new HttpClient();
                        newClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Global.token);
                        HttpResponseMessage response = await newClient.GetAsync(uri);

                        if (response.IsSuccessStatusCode)
                        {
                            this._comedyClubs = JsonConvert.DeserializeObject<ObservableCollection<ComedyClub>>(await response.Content.ReadAsStringAsync());

                            // An empty result empties the list; only a null body leaves the
                            // previous items displayed.
                            if (_comedyClubs != null)
                            {    
                                this.ComedyClubsList.ItemsSource = this._comedyClubs;
                            }
                        }
                        else if (response.StatusCode == HttpStatusCode.BadRequest)
                        {
                            await DisplayAlert("Bad Request", "There was an issue getting your comedy club near you", "Ok");
                        }
                        else
                        {
                            await DisplayAlert("Error", "There was an error getting your comedy clubs", "Ok");
                        }
                    }
                    catch (HttpRequestException)
                    {
                        await DisplayAlert("Oops!", "We don't seem to be get your comedy clubs. Please make sure you are connected to the internet", "Ok");
                        return;
                    }
                    catch (Exception e)
                    {
                        await DisplayAlert("Alert", e.ToString(), "Ok");
                        return;
                    }
                }
            }
            catch (Exception e)
            {
                await DisplayAlert("Not Supported Exception 4", e.ToString(), "Ok");
            }
        }


        public async void ComedyClubsList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem != null)
            {
                var item = e.SelectedItem as ComedyClub;
                // Clearing the selection afterwards lets the same row be tapped again; that
                // clearing raises this handler with a null item, which the check above ignores.
                await Navigation.PushAsync(new EditComedyClubPage(item));
                ((ListView)sender).SelectedItem = null;
            }
        }

        public async void refreshComedyClubs(System.Object sender, System.EventArgs e)
        {
            // getComedyClubs catches its own errors, so the spinner is stopped even after a failed
            // fetch.
            await getComedyClubs();
            
            // Refresh is done
            ComedyClubsList.IsRefreshing = false;
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();

            // A non-empty collection from the caller skips the fetch, so fresh server data then
            // comes only from pull-to-refresh.
            if (_comedyClubs.Count == 0)
            {
                await getComedyClubs();
            }
        }
    }
}
