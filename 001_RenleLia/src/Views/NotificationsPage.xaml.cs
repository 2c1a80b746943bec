/*
 * Shows the signed-in user's notifications in a paged list, loading page 1 each time the page
 * appears and then telling the server to mark them all read. When the last row scrolls into view,
 * the next page is fetched and appended, with _isLoading keeping fetches from overlapping and
 * _nextPage holding the page to ask for. Pull-to-refresh reloads page 1, which replaces the
 * collection and resets paging. Archiving sends a DELETE and drops the row locally on success, and
 * tapping a sender's frame opens that user's profile as a modal page.
 */
using System;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
using RenleLia.Services;
using RenleLia.Models;

namespace RenleLia.Views
{
    public partial class NotificationsPage : ContentPage
    {
        ISDKInterface _sdk = DependencyService.Get<ISDKInterface>();
        public ObservableCollection<Notification> _notifications = new ObservableCollection<Notification>();

        /// <summary>
        /// ItemAppearing can fire several times for the same last row, so this flag lets only one
        /// next-page fetch run at a time.
        /// </summary>
        private bool _isLoading = false;
        /// <summary>
        /// Starts at 2 because the first load fetches page 1; getAllNotifications later resets it
        /// to page + 1.
        /// </summary>
        int _nextPage = 2;

        public NotificationsPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            platformSpecificStyle();


            AllNotificationsResults.ItemAppearing += async (sender, e) =>
            {
                // The Count check also keeps the index below from becoming -1 on an empty list.
                if (_isLoading || _notifications.Count == 0)
                {
                    return;
                }

                // Compares by reference with the last element, so with 20 rows loaded, row 20
                // appearing triggers a request for page _nextPage.
                if (e.Item == _notifications[_notifications.Count - 1])
                {
                    // We are at the last item in the collection. Load more items if there are any
                    _isLoading = true;

                    try
                    {
                        // The continuation runs on the UI synchronization context, so rows are
                        // added on the UI thread and the bound ListView updates. If the SDK call
                        // faults, reading Result throws, the awaited continuation rethrows, and
                        // control drops to the catch.
                        await _sdk.allNotificationsForUser(GlobalUser.Id, _nextPage).ContinueWith(task =>
                        {
                            foreach (Notification n in task.Result)
                            {
                                _notifications.Add(n);
                            }
                        }, TaskScheduler.FromCurrentSynchronizationContext());

                        // Advanced only after a page was appended, so a failed page is asked for
                        // again the next time the last row appears.
                        _nextPage++;
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        // Clearing the flag in finally keeps paging working after a failure.
                        _isLoading = false;
                    }
                }
            }; 
        }

        /// <summary>
        /// Replaces the whole collection with the requested page and shows either the list or the
        /// empty-state stack. A null result changes nothing, and any exception shows an alert
        /// instead.
        /// </summary>
        public async Task getAllNotifications(int notificationTypeGroup, int page)
        {
            try
            {
                ObservableCollection<Notification> list = await _sdk.allNotificationsForUser(GlobalUser.Id, page);
                if (list != null)
                {
                    _notifications = list;
                    // For example, loading page 1 sets _nextPage to 2.
                    _nextPage = page + 1;
                    if (_notifications.Count > 0)
                    {
                        // _notifications now points to a new object, so ItemsSource must be
                        // rebound for later appends and removals to show.
                        AllNotificationsResults.ItemsSource = _notifications;
                        NotificationsActivityIndicatorStack.IsVisible = false;
                        AllNotificationsResults.IsVisible = true;
                    }
                    else
                    {
                        AllNotificationsResults.IsVisible = false;
                        NotificationsActivityIndicatorStack.IsVisible = false;
                        NoNotificationsStack.IsVisible = true;
                    }
                }
            }
            catch(Exception er)
            {
                await DisplayAlert("Oops!", "There was a problem while loading your notifications. If this issue continues please contact support", "Ok");
            }
        }

        /// <summary>
        /// Clearing the selection leaves no row highlighted and lets the same row be tapped again;
        /// that clear raises this event again with null, which the check below ignores.
        /// </summary>
        public async void NotificationTapped(Object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                if (e.SelectedItem != null)
                {
                    ((ListView)sender).SelectedItem = null;

                }
            }
            catch (Exception x)
            {
                await DisplayAlert("Exception", x.ToString(), "Ok");
            }
        }

        public async void showUserProfile(System.Object sender, EventArgs e)
        {
            try
            {
                // The Frame's BindingContext is the Notification of the row it sits in.
                Notification notification = (sender as Frame).BindingContext as Notification;
                if (notification != null)
                {

                    await Navigation.PushModalAsync(new ComedianProfilePage(notification.fromUser));
                }
            }
            catch (Exception er)
            {
                await DisplayAlert("Exception", er.ToString(), "Ok");
            }
        }


        /// <summary>
        /// Sends a bodiless PUT with the bearer token. The response is parsed and discarded, and
        /// any error is swallowed.
        /// </summary>
        public async Task markNotificationsAsRead()
        {
            using (var client = new HttpClient())
            {
                try
                {
                    client.BaseAddress = new Uri(Global.baseDomain);
                    client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", Global.token);
                    var result = await client.PutAsync("notification/mark-as-read-for-user/" + GlobalUser.Id, null);
                    string content = await result.Content.ReadAsStringAsync();
                    JsonConvert.DeserializeObject<RootLogin>(content);
                }
                catch (Exception er)
                {

                }
            }
        }

        public async void archiveNotification(object sender, EventArgs e)
        {
            try
            {
                // The context-menu item inherits its row's Notification as BindingContext.
                Notification notification = ((MenuItem)sender).BindingContext as Notification;

                using (var client = new HttpClient())
                {
                    try
                    {
                        client.BaseAddress = new Uri(Global.baseDomain);
                        client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", Global.token);
                        var result = await client.DeleteAsync("archive-notification/" + notification.id + "/" + GlobalUser.Id);
                        string content = await result.Content.ReadAsStringAsync();
                        JsonConvert.DeserializeObject<Notification>(content);
                        // Removing from the bound ObservableCollection updates the list without a
                        // reload.
                        if (result.IsSuccessStatusCode)
                        {
                            _notifications.Remove(notification);
                        }
                    }
                    catch (Exception er)
                    {

                    }
                }
            }
            catch (Exception er)
            {
                await DisplayAlert("Exception", er.ToString(), "Ok");
            }
        }

        public async void RefreshNotifications(System.Object sender, EventArgs e)
        {
            // Pull-to-refresh loads page 1 again and sets _nextPage back, so scrolling
            // goes on from page 2.
            await getAllNotifications(0, 1);
            // Runs even when the reload fails, since getAllNotifications handles its own errors,
            // so the spinner always stops.
            AllNotificationsResults.IsRefreshing = false;
        }

        public async void CloseNotifications(Object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }

        public void platformSpecificStyle()
        {
            // Other platforms keep the margin set in the markup.
            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                MainStack.Margin = new Thickness(0, 47, 0, 0);
            }
            else if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                MainStack.Margin = new Thickness(0, 30, 0, 0);
            }
        }


        protected async override void OnAppearing()
        {
            base.OnAppearing();
            ((NavigationPage)Application.Current.MainPage).BarTextColor = Color.Black;

            // Runs on every appearance, so coming back to this page reloads page 1 and resets
            // paging; marking as read waits until loading is done.
            await getAllNotifications(0, 1);
            await markNotificationsAsRead();
        }
    }
}
