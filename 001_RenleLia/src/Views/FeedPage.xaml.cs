/*
 * Runs the main feed screen. Posts come page by page from the ISDKInterface service into an
 * ObservableCollection bound to the Feed list, and taps on each row become likes, comments,
 * reports, deletes, shares or moves to other pages. Page one loads on the first appearance and
 * again on pull to refresh; each time the collection is replaced and rebound. Later pages are
 * fetched when the third-to-last row scrolls into view, held in a second list and then appended.
 * Scrolling advances _nextPage and a refresh resets it. Each appearance also sends the OneSignal
 * player id again and updates the notification and message badges.
 */
namespace RenleLia.Views
{
using System.Collections.ObjectModel;
using RenleLia.Services;
using RenleLia.Models;
using System.Collections.Generic;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using Plugin.Media;
using System.Net.Http;
using Xamarin.Essentials;
using System.Net.Http.Headers;
using OneSignalSDK.Xamarin;

public partial class FeedPage : ContentPage
{
    ISDKInterface _sdk = DependencyService.Get<ISDKInterface>();
    /// <summary>
    /// The collection the Feed list is bound to; adding to it or removing from it updates the list
    /// on screen. Page-one loads replace this reference, so ItemsSource is set again after each of
    /// them.
    /// </summary>
    ObservableCollection<Post> _feed = new ObservableCollection<Post>();
    /// <summary>
    /// Holds each fetched later page until loadMore copies it into _feed and empties it.
    /// </summary>
    List<Post> _feed2 = new List<Post>();
    bool _isLoading;
    /// <summary>
    /// The next page to request when scrolling; page 1 always comes from loadPostsPageOne or
    /// refreshFeed.
    /// </summary>
    int _nextPage = 2;
    System.Timers.Timer managePhotoTimer;
    bool _isNotFirstView = false;
    public FeedPage()
    {
        InitializeComponent();
        // Each row is built by PostTemplate, which gets this page through root.
        Feed.ItemTemplate = new DataTemplate(() => new PostTemplate { root = this }.LoadDataTemplate());
        // Runs after InitializeComponent because the named layout elements it changes exist only
        // after that call.
        platformSpecificStyle();

        Feed.ItemAppearing += async (sender, e) => {
            try{
            // _isLoading keeps concurrent ItemAppearing events from fetching the same page twice;
            // it is cleared after loadMore and the page increment, or when the fetch fails.
            if (_isLoading)
            {
                return;
            }
            if (_feed.Count == 0)
            {
                return;
            }

            // Loading starts on the third-from-last row, not the last one. For example, with 20
            // posts it starts when index 17 appears. With fewer than three posts the index is
            // negative, the indexer throws and the catch below clears _isLoading, so nothing more
            // loads.
            if (e.Item == _feed[_feed.Count - 3])
            {
                _isLoading = true;
                // The continuation runs on the UI synchronization context because it may hide
                // bottomOfListActivity. An empty page hides that indicator, but _nextPage is still
                // increased below.
                await _sdk.getAllPosts(_nextPage).ContinueWith(task =>
                {
                    foreach (var x in task.Result)
                    {
                        _feed2.Add(x);
                    }
                    if (task.Result.Count == 0)
                    {
                            bottomOfListActivity.IsVisible = false;
                    }
                }, TaskScheduler.FromCurrentSynchronizationContext());

                    loadMore();
                _nextPage++;
                _isLoading = false;
            }
            }catch(Exception){
                _isLoading = false;
            }
        };
    }

    /// <summary>
    /// Moves the staged posts into the bound collection one by one, so each Add shows up in the
    /// list; the buffer is then cleared so the same posts are not added again on the next page.
    /// </summary>
    public async void loadMore()
    {
        foreach (var x in _feed2)
        {
            _feed.Add(x);
        }
        this._feed2.Clear();
    }

    // Grabs the first page of posts for the main feed
    public async Task loadPostsPageOne()
    {
        IsBusy = true;
        try
        {
                Feed.IsVisible = false;
                FeedActivityStack.IsVisible = true;
            // The old collection is cleared, then _feed points at the collection returned by the
            // service. The list still shows the old, now empty, object until ItemsSource is set
            // below.
            await _sdk.getAllPosts(1).ContinueWith(task =>
            {
                    _feed.Clear();
                    _feed = task.Result;
            }, TaskScheduler.FromCurrentSynchronizationContext());

            if (_feed.Count > 0)
            {
                Feed.ItemsSource = _feed;
                NoPosts.IsVisible = false;
                    FeedActivityStack.IsVisible = false;
                    Feed.IsVisible = true;
                    IsBusy = false;
            }
                else
            {
                Feed.ItemsSource = _feed;
                NoPosts.IsVisible = true;
                    FeedActivityStack.IsVisible = false;
                    IsBusy = false;
                }
        }
        catch (Exception e)
        {
            // If the fetch fails, the exception text is shown; Feed stays hidden and
            // FeedActivityStack stays visible, because only the success paths change them.
            await DisplayAlert("Oops", e.ToString(), "Ok");
        }
            IsBusy = false;
    }

    /// <summary>
    /// Clearing the selection lets the same row be tapped again. Setting it to null raises this
    /// event once more with a null item, which the check below ignores.
    /// </summary>
    public async void Feed_ItemSelected(object sender, SelectedItemChangedEventArgs e)
    {
        if (e.SelectedItem != null)
        {
            ((ListView)sender).SelectedItem = null; // de-select the row
        }
    }

    public async void showUserProfile(System.Object sender, System.EventArgs e)
    {
        try
        {
            // The sender is the tapped Frame in the row, whose BindingContext is that row's Post.
            var frame = sender as Frame;
            var post = frame.BindingContext as Post;

            if (post != null)
            {
                await Navigation.PushModalAsync(new ComedianProfilePage(post.User));
            }
        }
        catch (Exception e1){
            await DisplayAlert("Exception", e1.ToString(), "Ok");
        }
    }

    public async void likePost(System.Object sender, System.EventArgs e)
    {
        try
        {
            var button = sender as ImageButton;
            var post = button.BindingContext as Post;
            var stack = button.Parent as StackLayout;

            // The like is optimistic: the icon and count label change at once, and the Post model
            // changes only after the server confirms.
            if (post.HasUserLiked == false)
            {
                button.Source = "heartliked60.png";
                // The count label is taken to be the second child of the StackLayout that holds
                // the button.
                var label = (Label)stack.Children[1];
                // For example, a post with 4 likes shows "5" right away.
                label.Text = (post.LikesCount + 1).ToString();

                Vibration.Vibrate(TimeSpan.FromSeconds(0.05));
                // A quick pulse: scale up to 1.2 over 50 ms, then back to normal size.
                await button.ScaleTo(1.2, 50);
                await button.ScaleTo(1.0, 50);

                if (post != null)
                {
                    await Task.Delay(200);
                    var like = await _sdk.likePost(post.Id);
                    // On failure the method returns with the icon and label already changed but
                    // LikesCount and HasUserLiked left as they were, so the next tap reads the old
                    // state.
                    if (like == false)
                    {
                        await DisplayAlert("Oops!", "Something went wrong liking this post.", "Ok");
                        return;
                    }

                    post.LikesCount = post.LikesCount + 1;
                    post.HasUserLiked = true;
                }
            }
            else
            {
                if (Xamarin.Essentials.AppInfo.RequestedTheme == AppTheme.Dark)
                {
                    button.Source = "heart60DarkMode.png";
                }
                else
                {
                    button.Source = "heart60.png";
                }

                var label = (Label)stack.Children[1];
                // A count that would fall to zero shows as an empty label: 3 likes shows "2",
                // while 1 like shows "".
                label.Text = (post.LikesCount - 1) > 0 ? (post.LikesCount - 1).ToString() : "";

                if (post != null)
                {
                    await Task.Delay(200);
                    var like = await _sdk.unlikePost(post.Id);
                    if (like == false)
                    {
                        await DisplayAlert("Oops!", "Something went wrong liking this post.", "Ok");
                        return;
                    }
                    post.LikesCount = post.LikesCount - 1;
                    post.HasUserLiked = false;
                }
            }
        }
        catch (Exception e1)
        {
            await DisplayAlert("Exception", e1.ToString(), "Ok");
        }
    }

    public async void comment(System.Object sender, System.EventArgs e)
    {
        try
        {
            var button = sender as ImageButton;
            var post = button.BindingContext as Post;
            await Navigation.PushModalAsync(new CommentOnPostPage(post));
        }
        catch (Exception e1)
        {
            await DisplayAlert("Exception", e1.ToString(), "Ok");
        }
    }

    public async void more(System.Object sender, System.EventArgs e)
    {
        try
        {
            var button = sender as ImageButton;
            var post = button.BindingContext as Post;
            
            var action = "";
            // Other users' posts offer only Report, and the user's own posts offer only Delete.
            if (post.User.Id != GlobalUser.Id)
            {
                action = await DisplayActionSheet("Options", "Cancel", "Report");
            }
            else
            {
                action = await DisplayActionSheet("Options", "Cancel", "Delete");
            }

            // DisplayActionSheet returns the text of the tapped button; "Cancel" matches neither
            // case and does nothing.
            if (action != "")
            {
                switch (action)
                {
                    case "Report":
                        // Wrapped in a NavigationPage so the modal report page has its own
                        // navigation bar.
                        await Navigation.PushModalAsync(new NavigationPage(new CreateReportPage(post)));
                        break;

                    case "Delete":
                        var confirm = await DisplayAlert("Wait!", "Are you sure you want to delete this post?", "Yes", "No");
                        if (confirm)
                        {
                            var response = await _sdk.deletePost(post.Id);
                            // The response code is compared as a string; the post leaves the bound
                            // collection, and so the list, only when it is "200".
                            if (response.Code == "200")
                            {
                                    this._feed.Remove(post);
                            }
                        }
                        break;
                }
            }
        }
        catch (Exception e1)
        {
            await DisplayAlert("Exception", e1.ToString(), "Ok");
        }
    }

    public async void share(System.Object sender, System.EventArgs e)
    {
        try
        {
            var button = sender as ImageButton;
            var post = button.BindingContext as Post;

            // The shared link is made from the post's FriendlyUrl. Any failure, such as a share
            // sheet that can't open, is ignored with no message.
            await Share.RequestAsync(new ShareTextRequest
            {
                Uri = "https://sharelinks.example/post/" + post.FriendlyUrl,
                Title = "Share RenleLia Post"
            });
        }
        catch (Exception)
        {
        }
    }

    public async Task getUnreadNotificationCount()
    {
        try
        {
            var count = await _sdk.undreadNotificationCountForUser(GlobalUser.Id);
            // A null result leaves the badge as it was; a positive count shows it with the number,
            // and zero hides it.
            if (count != null)
            {
                if (count.notifications > 0)
                {
                    NotificationCountFrame.IsVisible = true;
                    NotificationCountLabel.Text = count.notifications.ToString();
                }
                else
                {
                    NotificationCountFrame.IsVisible = false;
                }
            }
        }
        catch (Exception)
        {
                // Unlike the message badge, a failure here hides the badge without telling the
                // user.
                NotificationCountFrame.IsVisible = false;
        }
    }

    public async void launchFullImageView(object sender, EventArgs e)
    {
        // There is no try block here, so a sender that is not a Frame makes the next line throw.
        var frame = sender as Frame;
        var post = frame.BindingContext as Post;

        if (post != null)
        {
            await Navigation.PushModalAsync(new PostImageFullViewPage(post.PostImage));
        }
    }
    public async void launchFullVideoView(object sender, EventArgs e)
    {
        // Video rows raise this from a StackLayout rather than a Frame.
        var stackLayout = sender as StackLayout;
        var post = stackLayout.BindingContext as Post;

            if (post != null)
        {
                await Navigation.PushModalAsync(new PostVideoFullViewPage(post.PostVideo));
        }
    }

        /// <summary>
        /// These four media event handlers only write a line to the console.
        /// </summary>
        public void OnMediaOpened(System.Object sender, System.EventArgs e)
        {
            System.Console.WriteLine("Media opened.");
        }

        public void OnMediaFailed(System.Object sender, System.EventArgs e)
        {
            System.Console.WriteLine("Media failed.");
        }

        public void OnMediaEnded(System.Object sender, System.EventArgs e)
        {
            System.Console.WriteLine("Media ended.");
        }

        public void OnSeekCompleted(System.Object sender, System.EventArgs e)
        {
            System.Console.WriteLine("Seek completed.");
        }

    public async void launchCreatePostPage(object sender, EventArgs e)
    {
            // One-shot subscription: the new post is inserted at the top of the feed and the
            // handler then unsubscribes itself. The short delay gives the modal time to close
            // before the list changes. One left by an earlier visit that made no post is dropped
            // first, so the post is inserted once.
            MessagingCenter.Unsubscribe<Page, Post>(this, "CreatePostPageClosed");
            MessagingCenter.Subscribe<Page, Post>(this, "CreatePostPageClosed", async (Page sender2, Post arg) =>
            {
                await Task.Delay(500);
                _feed.Insert(0, arg);
                MessagingCenter.Unsubscribe<Page, Post>(this, "CreatePostPageClosed");
            });

        await Navigation.PushModalAsync(new CreatePostPage());
    }

        public async void gotToMessagesPage(object sender, EventArgs e)
        {
            // Sets up the same one-shot CreatePostPageClosed handler as launchCreatePostPage
            // before opening the chat rooms, so a post created from there is inserted at the top
            // of the feed.
            MessagingCenter.Unsubscribe<Page, Post>(this, "CreatePostPageClosed");
            MessagingCenter.Subscribe<Page, Post>(this, "CreatePostPageClosed", async (Page sender2, Post arg) =>
            {
                await Task.Delay(500);
                _feed.Insert(0, arg);
                MessagingCenter.Unsubscribe<Page, Post>(this, "CreatePostPageClosed");
            });

            // Pushed onto the navigation stack, not shown as a modal.
            await Navigation.PushAsync(new ChatRooms());
        }

        public async void LaunchNotificationsPage(object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(new NotificationsPage());
        }

     public async void refreshFeed(object sender, EventArgs e){
        IsBusy = true;
        try
        {
            // Pull to refresh reloads page 1, so later scrolling goes on from page 2.
            _nextPage = 2;
            // Same load as loadPostsPageOne, but the list stays visible while the pull-to-refresh
            // spinner shows instead of FeedActivityStack.
            await _sdk.getAllPosts(1).ContinueWith(task =>
            {
                    _feed.Clear();
                    _feed = task.Result;
            }, TaskScheduler.FromCurrentSynchronizationContext());

            if (_feed.Count > 0)
            {
                Feed.ItemsSource = _feed;
                NoPosts.IsVisible = false;
                    FeedActivityStack.IsVisible = false;
                    Feed.IsVisible = true;
                }
                else
            {
                Feed.ItemsSource = _feed;
                NoPosts.IsVisible = true;
                    FeedActivityStack.IsVisible = false;
                }
        }
        catch (Exception e1)
        {
            await DisplayAlert("Oops", e1.ToString(), "Ok");
        }
            IsBusy = false;
            // Set after the try/catch so the refresh spinner stops even when the reload fails.
            Feed.IsRefreshing = false;
    }

    public async void goToGig(System.Object sender, System.EventArgs e)
    {
        try
        {
            var frame = sender as Frame;
            var post = frame.BindingContext as Post;
                
            if (post != null)
            {
                // Pushed onto the navigation stack rather than shown modally, unlike the profile
                // and image views.
                await Navigation.PushAsync(new GigPage(true, post.Gig));
            }
        }
        catch (Exception e1){
            await DisplayAlert("Exception", e1.ToString(), "Ok");
        }
    }

    public async Task unreadMessagesCountForUser()
    {
        try
        {
            var count = await _sdk.getUnreadMessagesCountForUser(GlobalUser.Id);

            // The badge frame shows only for a positive count; the label is set in every case, so
            // zero writes "0" into a hidden frame.
            if(count.UnreadMessageCount > 0){
                    UnreadMessagesCountFrame.IsVisible = true;
            }
            else{
                    UnreadMessagesCountFrame.IsVisible = false;
            }

            UnreadMessagesCountLabel.Text = count.UnreadMessageCount.ToString();
        }
        catch (Exception e1)
        {
            // Failures here show an alert, unlike getUnreadNotificationCount, which hides its
            // badge silently.
            await DisplayAlert("Exception", e1.ToString(), "Ok");
        }
    }

    public void onesignal()
    {
        // Reads the OneSignal push subscription state at the moment of the call; OnAppearing calls
        // this on every appearance, so the id is sent again each time.
        string playerID = OneSignal.Default.PushSubscriptionState.userId;
        string pushToken = OneSignal.Default.PushSubscriptionState.pushToken;

        IdsAvailable(playerID, pushToken);
    }
    async void IdsAvailable(string playerID, string pushToken)
    {
        // Nothing is sent until OneSignal has given a non-empty player id.
        if (playerID != "" && playerID != null)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    try
                    {
                        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Global.token);
                        client.BaseAddress = new Uri(Global.baseDomain);

                        // The form sends the player id, the device model and the platform name;
                        // the user id goes in the URL path under Global.baseDomain, with the
                        // bearer token in Global.token.
                        var values = new Dictionary<string, string>
                            {
                                { "playerId", playerID },
                                    { "deviceType", DeviceInfo.Model },
                                    { "devicePlatform", DeviceInfo.Platform.ToString() },
                            };

                        var content = new FormUrlEncodedContent(values);
                        // The continuation is an async lambda, so the await here finishes once the
                        // continuation reaches its first await, not after the body is read. Errors
                        // from either the request or the continuation are swallowed by the empty
                        // catches.
                        await client.PostAsync("user/create-onesignal-player-id/" + GlobalUser.Id.ToString(), content).ContinueWith(async tasks =>
                        {

                            if (tasks.Result.IsSuccessStatusCode)
                            {
                                var resultContent = await tasks.Result.Content.ReadAsStringAsync();
                                JsonConvert.DeserializeObject<Response>(resultContent);
                            }
                        });
                    }
                    catch(Exception)
                    {
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }

        public async void goToSearch(object sender, EventArgs e)
        {
            // The bar colours follow the system theme: dark grey background with light grey text
            // in dark mode, white with black text otherwise.
            await Navigation.PushModalAsync(new NavigationPage(new SearchPage()) { BarBackgroundColor = Xamarin.Essentials.AppInfo.RequestedTheme == AppTheme.Dark ? Xamarin.Forms.Color.FromHex("282a2f") : Color.White, BarTextColor = Xamarin.Essentials.AppInfo.RequestedTheme == AppTheme.Dark ? Xamarin.Forms.Color.FromHex("c2c6cb") : Color.Black });
        }

        public void platformSpecificStyle()
        {
            // Only iOS and Android get header spacing changed here; any other platform keeps the
            // values set in XAML.
            if (Xamarin.Essentials.DeviceInfo.Platform == DevicePlatform.iOS)
            {
                MainStack.Margin = new Thickness(0, 47, 0, 0);
                NotificationBellStack.Margin = new Thickness(0, -5, 21, -6);
            }
            else if (Xamarin.Essentials.DeviceInfo.Platform == DevicePlatform.Android)
            {
                MainStack.Padding = new Thickness(0, 10, 0, 0);
                NotificationBellStack.Margin = new Thickness(0, 0, 21, -6);
                GotToMessagesStack.Margin = new Thickness(0, 2.5, 0, 0);
            }
        }

    protected override async void OnAppearing()
    {
        base.OnAppearing();

        onesignal();

        // The first page loads only on the first appearance. Coming back from modal pages keeps
        // the loaded pages and scroll position; pull to refresh reloads page one.
        if (_isNotFirstView == false)
        {
            await loadPostsPageOne();
                _isNotFirstView = true;
        }

        // The badges update on every appearance, after the feed load has finished.
        await getUnreadNotificationCount();
        await unreadMessagesCountForUser();
    }
}
}
