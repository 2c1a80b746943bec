/*
 * Shows the administrators of one comedy club, fetched through the DependencyService SDK, and lets
 * the user add or remove them. Each time the page appears it reloads the list and switches between
 * the loading stack, the results list and the empty-state label. Adding pushes a comedian search
 * page for this club, and removing asks for confirmation, calls the SDK, then drops the row from
 * the collection bound to the list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using RenleLia.Services;
using RenleLia.Models;
using Xamarin.Forms;
using System.Threading.Tasks;
using MvvmHelpers;
using Xamarin.Forms.Xaml;


namespace RenleLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ComedyClubsAdminsPage : ContentPage
    {
        /// <summary>
        /// Resolved once, when the page is constructed.
        /// </summary>
        private ISDKInterface _sdk = DependencyService.Get<ISDKInterface>();

        ComedyClub _comedyClub;

        ObservableCollection<ComedyClubAdmin> _comedyClubAdmins = new ObservableCollection<ComedyClubAdmin>();

        public ComedyClubsAdminsPage(ComedyClub comedyClub)
        {
            InitializeComponent();

            _comedyClub = comedyClub;
        }

        /// <summary>
        /// When the search page is popped, OnAppearing reloads the list, so a newly added admin
        /// shows up without further work here.
        /// </summary>
        public async void addComedyClubAdmin(object sender, EventArgs e)
        {
            ComediansSearchPage comediansSearchPage = new ComediansSearchPage(_comedyClub, "comedy club admin");

            await Navigation.PushAsync(comediansSearchPage);
        }

        /// <summary>
        /// Passing false keeps the current view on screen during a refresh. If the SDK returns
        /// null, no visibility is changed.
        /// </summary>
        public async Task getAllComedyClubAdmins(bool showActivityIndicator)
        {
            try
            {
                if (showActivityIndicator)
                {
                    AdminsActivityStack.IsVisible = true;
                    AllChatRoomResults.IsVisible = false;
                }
                ObservableCollection<ComedyClubAdmin> _br = await _sdk.getAllComedyClubAdmins(_comedyClub.id);

                if (_br != null)
                {
                    _comedyClubAdmins = _br;

                    if(_comedyClubAdmins.Count > 0)
                    {
                        // Binding this same collection lets removeAdmin's Remove update the list
                        // view directly.
                        AllChatRoomResults.ItemsSource = _comedyClubAdmins;

                        AdminsActivityStack.IsVisible = false;
                        AllChatRoomResults.IsVisible = true;
                        NoAdmins.IsVisible = false;
                    }
                    else
                    {
                        AllChatRoomResults.IsVisible = false;
                        AdminsActivityStack.IsVisible = false;
                        NoAdmins.IsVisible = true;
                    }
                }
            }
            catch(Exception ex)
            {
                // Only the loading stack is hidden here, so the list stays hidden after a failure.
                AdminsActivityStack.IsVisible = false;
                await DisplayAlert("Oops!", "There was a problem while loading the club admins. If this issue continues please contact support", "Ok");
            }
            
        }

        public async void removeAdmin(object sender, EventArgs e)
        {
            try
            {
                MenuItem mi = sender as MenuItem;
                // The sender is the row's context-menu item, and its CommandParameter carries that
                // row's admin.
                ComedyClubAdmin cca = mi.CommandParameter as ComedyClubAdmin;

                if (cca != null)
                {
                    var confirmation = await DisplayAlert("Are you sure?", "Do you want to remove this admin?", "Yes", "No");

                    if (confirmation)
                    {
                        await _sdk.removeComedyClubAdmin(cca.User.Id.ToString(), _comedyClub.id.ToString());
                        // Runs only after the SDK call completes, so a thrown error leaves the row
                        // in place.
                        _comedyClubAdmins.Remove(cca);
                    }
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("VM Delete Error", ex.ToString(), "Ok");
            }
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            await getAllComedyClubAdmins(true);
        }

    }
}
