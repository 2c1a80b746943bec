/*
 * Event handlers and refresh logic for the upcoming gigs page. Selecting a list item opens a
 * GigPage, and toolbar taps open search, filter, map, notifications or chat pages. Each time the
 * page appears it refreshes the unread notification and message badges. On the first appearance it
 * loads unfiltered gigs. Later appearances reload only when the shared _gigsFilter page reports a
 * change, passing its values to getGigs and showing a chip for each non-default value.
 */
using RenleLia.Models;
using RenleLia.Services;
using System;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace RenleLia.Views
{
    public partial class UpcomingGigsPage : ContentPage
    {
        public async void GigsList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Setting SelectedItem back to null below raises ItemSelected again with a null item,
            // so this check stops that second event from opening another page.
            if (e.SelectedItem != null)
            {
                Gig g = e.SelectedItem as Gig;

                await Navigation.PushAsync(new GigPage(true, g, false));
                // Deselect ListView upon selection
                ((ListView)sender).SelectedItem = null;
            }
        }

        public async void RefreshGigs(object sender, EventArgs e)
        {
            
            // Passes nulls for the three filter values, so this reload ignores whatever is held in
            // _gigsFilter.
            getGigs(null, null, null, 1);
        }

        public async Task getUnreadNotificationCount() {
            try
            {
                // If the service returns null, both badges keep their current state. Any exception
                // hides both badges instead of alerting the user.
                NotificationCount nCount = await _sdk.undreadNotificationCountForUser(GlobalUser.Id); 
                if (nCount != null) {
                    if (nCount.notifications > 0)
                    {
                        // Both the Android and non-Android badge controls are updated, whichever
                        // platform is running.
                        NotificationCountFrame.IsVisible = true;
                        NotificationCountLabel.Text = nCount.notifications.ToString();
                        AndroidNotificationCountFrame.IsVisible = true;
                        AndroidNotificationCountLabel.Text = nCount.notifications.ToString();
                    }
                    else
                    {
                        // When the count is zero only the frames are hidden, and the labels keep
                        // their last text.
                        NotificationCountFrame.IsVisible = false;
                        AndroidNotificationCountFrame.IsVisible = false;
                    }
                }
            }
            catch (Exception e)
            {
                NotificationCountFrame.IsVisible = false;
                AndroidNotificationCountFrame.IsVisible = false;
            }
        }

        // New Navigation Bar Method
        public async void goToSearch(object sender, EventArgs e) {
            // Bar colours are chosen from the theme at the moment of the push, so a theme change
            // later does not recolour a page already shown.
            await Navigation.PushModalAsync(new NavigationPage(new SearchPage())
            {
                BarBackgroundColor = AppInfo.RequestedTheme == AppTheme.Dark ? Color.FromHex("282a2f") : Color.White,
                BarTextColor = AppInfo.RequestedTheme == AppTheme.Dark ? Color.FromHex("c2c6cb") : Color.Black
            });
        }
        /// <summary>
        /// Does the same thing as goToSearch, wired to the Android control.
        /// </summary>
        public async void goToSearchAndroid(object sender, EventArgs e) {
            await Navigation.PushModalAsync(new NavigationPage(new SearchPage()) 
            {
                BarBackgroundColor = AppInfo.RequestedTheme == AppTheme.Dark ? Color.FromHex("282a2f") : Color.White,
                BarTextColor = AppInfo.RequestedTheme == AppTheme.Dark ? Color.FromHex("c2c6cb") : Color.Black
            });
        }
        public async void LaunchNotificationsPage(object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(new NotificationsPage());
        }

        public async void goToGigsFilter(object sender, EventArgs e) {
            // The same _gigsFilter instance is pushed every time, so its selections and
            // HasFilterChanged survive between openings and can be read back in OnAppearing.
            await Navigation.PushModalAsync(new NavigationPage(_gigsFilter)
            {
                BarBackgroundColor = AppInfo.RequestedTheme == AppTheme.Dark ? Color.FromHex("282a2f") : Color.White,
                BarTextColor = AppInfo.RequestedTheme == AppTheme.Dark ? Color.FromHex("c2c6cb") : Color.Black
            });
        }

        public async void goToMapPage(object sender, EventArgs e) {
            await Navigation.PushModalAsync(new NavigationPage(new ComedyClubsMapPage()));
        }
        public async void goToMapPageAndroid(object sender, EventArgs e) {
            await Navigation.PushModalAsync(new NavigationPage(new ComedyClubsMapPage()));
        }

        public async Task unreadMessagesCountForUser() {
            try
            {
                // This path has no null check. A null result throws inside the try and ends up in
                // the alert below.
                UnreadMessagesCount unreadMessagesCount = await _sdk.getUnreadMessagesCountForUser(GlobalUser.Id);
                if (unreadMessagesCount.UnreadMessageCount > 0)
                {
                    UnreadMessagesCountFrame.IsVisible = true;
                    AndroidUnreadMessagesCountFrame.IsVisible = true;
                }
                else
                {
                    UnreadMessagesCountFrame.IsVisible = false;
                    AndroidUnreadMessagesCountFrame.IsVisible = false;
                }
                // Unlike the notification badge, the labels are written even when the count is
                // zero.
                UnreadMessagesCountLabel.Text = unreadMessagesCount.UnreadMessageCount.ToString();
                AndroidUnreadMessagesCountLabel.Text = unreadMessagesCount.UnreadMessageCount.ToString();
                    
            }
            catch (Exception e)
            {
                // Shows the full exception text to the user, which is different from the
                // notification badge's silent fallback.
                await this.DisplayAlert("Exception", e.ToString(), "Ok");
            }
        }

        public async void gotToMessagesPage(object sender, EventArgs e) {
            await Navigation.PushAsync(new ChatRooms());
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Badges are refreshed before the gig list on every appearance, including returns from
            // modal pages.
            await getUnreadNotificationCount();
            await unreadMessagesCountForUser();
            // The first appearance loads gigs with no filter and sets the flag, so later
            // appearances go through the filter branch.
            if (!_isNotFirstView)
            {
                await getGigs(null, null, null, 1);
                _isNotFirstView = true;
            }
            else
            {
                if (_gigsFilter.HasFilterChanged == true)
                {
                    // The flag is cleared before reloading so that later appearances without a new
                    // filter change skip the reload.
                    _gigsFilter.HasFilterChanged = false;
                    await getGigs(_gigsFilter.FromDate, _gigsFilter.Country, _gigsFilter.County, 1);
                    // A country of null, empty or "Any" counts as no filter and hides the chip.
                    if (_gigsFilter.Country != "" && _gigsFilter.Country != null && _gigsFilter.Country != "Any")
                    {
                        CountryFilter.IsVisible = true;
                        CountrySet.Text = _gigsFilter.Country;
                        AndroidCountryFilter.IsVisible = true;
                        AndroidCountrySet.Text = _gigsFilter.Country;
                    }
                    else
                    {
                        CountryFilter.IsVisible = false;
                        AndroidCountryFilter.IsVisible = false;
                    }
                    if (_gigsFilter.County != "" && _gigsFilter.County != null && _gigsFilter.County != "Any")
                    {
                        CountyFilter.IsVisible = true;
                        CountySet.Text = _gigsFilter.County;
                        AndroidCountyFilter.IsVisible = true;
                        AndroidCountySet.Text = _gigsFilter.County;
                    }
                    else
                    {
                        CountyFilter.IsVisible = false;
                        AndroidCountyFilter.IsVisible = false;
                    }
                    // The date is compared as text against today formatted dd/MM/yyyy. A FromDate
                    // equal to today's string counts as the default, so any other format would
                    // show the chip.
                    if (_gigsFilter.FromDate != DateTime.Today.ToString("dd/MM/yyyy") && _gigsFilter.FromDate != null)
                    {
                        FromDateFilter.IsVisible = true;
                        FromDateSet.Text = _gigsFilter.FromDate;
                        AndroidFromDateFilter.IsVisible = true;
                        AndroidFromDateSet.Text = _gigsFilter.FromDate;
                    }
                    else
                    {
                        FromDateFilter.IsVisible = false;
                        AndroidFromDateFilter.IsVisible = false;
                    }
                }
            }
        }

        private async void GigsList_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            try
            {
                // Returns early while _isLoading is set or when no gigs are loaded.
                if (_isLoading || _gigs.Count == 0)
                    return;

                // Compares by reference against the item third from the end. For example, with 20
                // gigs the trigger is index 17, and reaching it advances _nextPage by one.
                if (e.Item == _gigs[_gigs.Count - 3])
                {
                    _isLoading = true;
                    _nextPage = _nextPage + 1;
                    _isLoading = false;
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
