/*
 * Shows the comedian bans of one comedy club and lets the user add or remove them. Each time the
 * page appears, it fetches the bans through the dependency-injected SDK service and shows one of
 * three panels: the activity stack, the list, or the "no comedians" stack. Adding a ban opens a
 * search page. Removing one asks for confirmation, calls the service, then drops the item from the
 * same collection the list is bound to.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using RenleLia.Models;
using RenleLia.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenleLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ComedianBansPage : ContentPage
    {
        ISDKInterface _sdk = DependencyService.Get<ISDKInterface>();
        /// <summary>
        /// Holds the instance most recently returned by the service, which is also the list's
        /// ItemsSource, so removals made here update the list on screen.
        /// </summary>
        ObservableCollection<ComedianBan> _comedianBans = new ObservableCollection<ComedianBan>();
        ComedyClub _comedyClub;
        public ComedianBansPage(ComedyClub comedyClub)
        {
            InitializeComponent();
            _comedyClub = comedyClub;
        }

        public async void addComedianBan(object sender, EventArgs e)
        {
            // The search page receives this page's club and a mode string; this page is pushed
            // back on the stack, so OnAppearing reloads the bans when the user returns.
            await Navigation.PushAsync(new ComediansSearchPage(_comedyClub, "comedian ban"));
        }

        public async Task getAllComedianBans(bool showActivityIndicator)
        {
            try
            {
                // When false, the panels keep their current visibility during the fetch, so a
                // refresh happens without flashing the spinner.
                if(showActivityIndicator == true)
                {
                    BannedComediansActivityStack.IsVisible = true;
                    AllChatRoomResults.IsVisible = false;
                }

                ObservableCollection<ComedianBan> cb = await _sdk.getAllComedianBans(_comedyClub.id);
                if (cb != null)
                {
                    // Replacing the reference here means removeBan later removes items from this
                    // fetched collection.
                    _comedianBans = cb;

                    // An empty result switches to the "no comedians" panel instead of showing an
                    // empty list.
                    if (_comedianBans.Count > 0)
                    {
                        //set the source of list view
                        AllChatRoomResults.ItemsSource = _comedianBans;

                        //hide activity
                        BannedComediansActivityStack.IsVisible = false;

                        //show list
                        AllChatRoomResults.IsVisible = true;

                        //hide no comedians stack
                        NoComedians.IsVisible = false;
                    }
                    else
                    {
                        //hide list
                        AllChatRoomResults.IsVisible = false;

                        //hide activity
                        BannedComediansActivityStack.IsVisible = false;

                        //show no comedians stack
                        NoComedians.IsVisible = true;
                    }
                }

            }
            catch (Exception ex) 
            {
                // Only the spinner is hidden on failure; the list and empty panels keep whatever
                // state they had.
                BannedComediansActivityStack.IsVisible = false;
                await DisplayAlert("Oops!", @"There was a problem while loading the banned comedians. If this issue continues please contact support", "Ok");
                return;
            }
        }

        public async void removeBan(object sender, EventArgs e)
        {
            try
            {
                MenuItem mi = sender as MenuItem;
                // The menu item must carry the row's ComedianBan as its CommandParameter; any
                // other parameter gives null and nothing happens.
                ComedianBan cb = mi.CommandParameter as ComedianBan;
   
                if(cb != null)
                {
                    if(await DisplayAlert("Are you sure?", "Do you want to remove this ban?", "Yes", "No"))
                    {
                        // The local item is removed only after this call returns; if the call
                        // throws, the row stays and the catch block shows the error.
                        await _sdk.removeComedianBan(cb.User.Id.ToString(), cb.club_id.ToString(), cb.id.ToString());

                        //remove from the list
                        _comedianBans.Remove(cb);

                        // When the last ban is removed, the page switches to the empty panel;
                        // otherwise the list stays visible.
                        if (_comedianBans.Count <= 0)
                        {
                            //hide list
                            AllChatRoomResults.IsVisible = false;

                            //hide activity
                            BannedComediansActivityStack.IsVisible = false;

                            //show no comedians stack
                            NoComedians.IsVisible = true;
                        }
                    }
                }

            }
            catch(Exception ex)
            {
                await DisplayAlert("VM Delete Error", ex.ToString(), "Ok");
                return;
            }
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();

            // Shows the spinner on every appearance, not only the first one.
            await getAllComedianBans(true);
        }

    }
}
