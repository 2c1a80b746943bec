/*
 * Shows a comedian's profile from the User passed in and lets the viewer act on it. The
 * constructor binds that User, fills the labels, tags and bio, and hides social, bio and video
 * sections that have no value. It also starts a follow-state check without waiting for it.
 * _isFollowing is shared by checkIfFollowingComedian, followComedian and unfollowComedian, and
 * together they keep the follow button and follower count in step with the server. Other handlers
 * open social links, start a chat, like or unlike posts, and push gig, image or video pages
 * modally.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RenleLia.Custom;
using RenleLia.Services;
using RenleLia.Models;
using Newtonsoft.Json;

namespace RenleLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ComedianProfilePage : ContentPage
    {
        /// <summary>
        /// The profile on screen, also used as the BindingContext; launchInstagram writes back a
        /// filtered handle and follow/unfollow change FollowerCount.
        /// </summary>
        User _comedian;
        /// <summary>
        /// Picks the branch in followComedian: true leads to the unfollow sheet, false to a follow
        /// call; set by checkIfFollowingComedian or a successful follow and cleared by a successful
        /// unfollow.
        /// </summary>
        bool _isFollowing = false;
        /// <summary>
        /// Replaced as a whole by getGigsForUserWhereAccepted, not refilled in place.
        /// </summary>
        public ObservableCollection<Gig> _gigs = new ObservableCollection<Gig>();
        public ObservableCollection<ComedianMedia> _medias = new ObservableCollection<ComedianMedia>();
        ObservableCollection<Post> _posts = new ObservableCollection<Post>();

        /// <summary>
        /// Resolved once when the page is created; every server call on this page goes through it.
        /// </summary>
        ISDKInterface _sdk = DependencyService.Get<ISDKInterface>();
        double _widthDevidedByThree = 110;
        public ComedianProfilePage(User comedian)
        {
            InitializeComponent();
            _comedian = comedian;
            this.BindingContext = _comedian;
            platformSpecificStyle();
            // This is async void, so the constructor does not wait for it; the button switches to
            // "Following" only when the check returns, and until then _isFollowing stays false.
            checkIfFollowingComedian();
            buildProfile();
            // On the viewer's own profile the follow controls are hidden, so followComedian cannot
            // target the current user.
            if (comedian.Id == GlobalUser.Id)
            {
                ComedianFollowStack.IsVisible = false;
            }
        }

        public async void buildProfile()
        {
            ComedianImage.Source = _comedian.ProfilePictureThumbnail;
            ComediansName.Text = _comedian.FirstName + " " + _comedian.LastName;
            FollowersCountLabel.Text = _comedian.FollowerCount.ToString();
            FollowingCountLabel.Text = _comedian.FollowingCount.ToString();
            PostCountLabel.Text = _comedian.PostCount.ToString();
            // NumberOfGigs is a string; "Not Set" is shown as 0 and any other value is shown as
            // is.
            GigsCountLabel.Text = _comedian.NumberOfGigs == "Not Set" ? "0" : _comedian.NumberOfGigs;
            // Newlines become spaces before the value is passed to Truncate with 25, and a null
            // link gives empty text.
            PerformanceVideoLinkLabel.Text = _comedian.PerformanceVideoLink == null ? "" : Truncate(_comedian.PerformanceVideoLink.Replace(Environment.NewLine, " "), 25);
            // The line is only turned on here; with a count of zero it keeps the visibility set in
            // XAML.
            if (_comedian.RenleLiaGigsCount > 0)
            {
                GigsWithRenleLia.IsVisible = true;
                GigsWithRenleLia.Text = _comedian.FirstName + " has done " + _comedian.RenleLiaGigsCount.ToString() + " gigs through RenleLia.";
            }
            buildBio(_comedian.Bio);
            getUsersTags(_comedian.Tags);
            // Each social stack is hidden when its handle is null or empty, so its launch handler
            // is not offered for an empty handle.
            if (_comedian.Instagram == "" || _comedian.Instagram == null)
            {
                InstagramStack.IsVisible = false;
            }
            if (_comedian.Twitter == "" || _comedian.Twitter == null)
            {
                TwitterStack.IsVisible = false;
            }
            if (_comedian.Facebook == "" || _comedian.Facebook == null)
            {
                FacebookStack.IsVisible = false;
            }
            if (_comedian.Bio == "" || _comedian.Bio == null)
            {
                Bio.IsVisible = false;
            }
            if (_comedian.PerformanceVideoLink == "" || _comedian.PerformanceVideoLink == null)
            {
                PerformanceVideoLinkStack.IsVisible = false;
            }
        }

        public async void buildBio(string bioText)
        {
            // Skips null, empty and single-space bios; other blank text such as two spaces still
            // goes through.
            if (bioText != null && bioText.Length > 0 && bioText != " ")
            {
                System.Text.RegularExpressions.Regex regx = new System.Text.RegularExpressions.Regex("(https?://[^\\s]+)");
                var formatedText = regx.Replace(_comedian.Bio, "<a href=\"$1\" style='text-decoration:none;color:#ff7a1d;'>$1</a>");
                // Both branches set the same text; on platforms other than iOS and Android,
                // Bio.Text is left untouched.
                if (DeviceInfo.Platform == DevicePlatform.iOS)
                {
                    Bio.Text = formatedText;
                }
                else if (DeviceInfo.Platform == DevicePlatform.Android)
                {
                    Bio.Text = formatedText;
                }
                // Length counts the added anchor markup, so a short bio with links can pass 200
                // and get the 180-high scroll area.
                if (formatedText.Length > 200)
                {
                    BioScrollView.HeightRequest = 180;
                }
            }
        }
        public async void getUsersTags(List<UserTag> tagsList)
        {
            // Cleared first so that a repeat call does not add the tag frames twice.
            tags.Children.Clear();
            try
            {
                // A null list throws here; the empty catch swallows it and leaves TagsStack as it
                // was.
                foreach (UserTag list in tagsList)
                {
                    Frame tagFrame = new Frame();
                    tagFrame.Padding = new Thickness(7);
                    tagFrame.Margin = new Thickness(0, 0, 5, 5);
                    tagFrame.HasShadow = false;
                    tagFrame.BackgroundColor = Color.FromHex("#fddec9");
                    tagFrame.CornerRadius = 5;

                    Label tagText = new Label()
                    {
                        Text = list.Name,
                        HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Start,
                        TextColor = Color.FromHex("#ff7a1d"),
                        FontSize = 14
                    };

                    tagFrame.Content = tagText;
                    tags.Children.Add(tagFrame);
                }
                // Visibility follows _comedian.Tags rather than the parameter; buildProfile passes
                // that same list.
                if (_comedian.Tags.Count > 0)
                {
                    TagsStack.IsVisible = true;
                }
                else
                {
                    TagsStack.IsVisible = false;
                }

            }
            catch (Exception)
            {

            }
        }
        
        public async void launchInstagram(object sender, EventArgs e)
        {
            try
            {
                // Only '@' is passed to FilterAtSymbol, and the result is stored back on
                // _comedian, so later taps reuse the filtered handle.
                List<char> things = new List<char> { '@' };
                _comedian.Instagram = _comedian.Instagram.FilterAtSymbol(things);
                // A bad Uri or launcher failure is swallowed, so the tap does nothing visible.
                await Launcher.OpenAsync(new Uri("https://www.instagram.com/" + _comedian.Instagram + "/"));
            }
            catch (Exception) { }
        }

        public async void launchTwitter(object sender, EventArgs e)
        {
            try
            {
                // Twitter and Facebook handles are added to the URL as stored, with no character
                // filtering.
                await Launcher.OpenAsync(new Uri("https://www.twitter.com/" + _comedian.Twitter));
            }
            catch (Exception) { }
        }
        public async void launchFacebook(object sender, EventArgs e)
        {
            try
            {
                await Launcher.OpenAsync(new Uri("https://www.facebook.com/" + _comedian.Facebook));
            }
            catch (Exception) { }

        }

        public async void closePage(object sender, EventArgs e)
        {
            // Closes the page by popping the modal stack, so it assumes the page was pushed
            // modally.
            await Navigation.PopModalAsync();
        }
        public async void followComedian(object sender, EventArgs e)
        {
            // When already following, the sheet offers only Unfollow, and unfollowComedian asks a
            // second time before calling the server.
            if (_isFollowing)
            {
                string action = await this.DisplayActionSheet(_comedian.FirstName + " " + _comedian.LastName, "Cancel", "Unfollow");
                if (action != "Cancel")
                {
                    switch (action)
                    {
                        case "Unfollow":
                            unfollowComedian();
                            break;
                    }
                }
            }
            else
            {
                /// send call to sdk to follow user.
                ComedianFollowButton.Text = "Following...";
                // The button shows "Following..." while the call runs; on failure it goes back to
                // "Follow" and _isFollowing stays false.
                if (await _sdk.followComedian(_comedian.Id.ToString()))
                {
                    ComedianFollowButton.Text = "Following";
                    ComedianFollowButton.BackgroundColor = Color.FromHex("#EFEFEF");
                    ComedianFollowButton.TextColor = Color.FromHex("#000000");
                    // FollowerCount keeps step with the server, so following again after an
                    // unfollow shows 10 -> 11 -> 10 -> 11 for a loaded count of 10.
                    FollowersCountLabel.Text = (++_comedian.FollowerCount).ToString();
                    _isFollowing = true;
                }
                else
                {
                    await this.DisplayAlert("Oops", "Something wen wrong trying to follow " + _comedian.FirstName, "Ok");
                    ComedianFollowButton.Text = "Follow";
                }
            }
        }

        private async void unfollowComedian()
        {
            // The server is called only if the user taps "Yes".
            if (await this.DisplayAlert("Are You Sure?", "Do you want to unfollow " + _comedian.FirstName, "Yes", "No"))
            {
                ComedianFollowButton.Text = "Unfollowing...";
                if (await _sdk.unfollowComedian(_comedian.Id.ToString()))
                {
                    ComedianFollowButton.Text = "Follow";
                    ComedianFollowButton.BackgroundColor = Color.FromHex("#ff7a1d");
                    ComedianFollowButton.TextColor = Color.FromHex("#FFFFFF");
                    // The border width is set to zero only on this path; following does not
                    // restore it.
                    ComedianFollowButton.BorderWidth = 0;
                    // Undoes the increment from followComedian, so the label tracks FollowerCount
                    // after each successful call.
                    FollowersCountLabel.Text = (--_comedian.FollowerCount).ToString();
                    _isFollowing = false;
                }
                else
                {
                    await this.DisplayAlert("Oops", "Something went wong", "Ok");
                }
            }
        }

        public async void messageComedian(object sender, EventArgs e)
        {
            try
            {
                try
                {
                    // The chat page opens whatever the returned Code is, but only a "200" response
                    // subscribes the room through pusherSubscribe; a null response throws when its
                    // Code is read and ends in the inner catch.
                    CreateRoomResponse chatRoom = await _sdk.createChatRoom(1, _comedian.Id);

                    if (chatRoom.Code == "200")
                    {
                        ObservableCollection<ChatRoom> subscribeChatRoom = new ObservableCollection<ChatRoom>();
                        subscribeChatRoom.Add(chatRoom.ChatRoom);
                        await _sdk.pusherSubscribe(subscribeChatRoom);
                    }

                    // Bar colours follow the system theme: dark theme gets the dark pair, any
                    // other theme the light pair.
                    await Navigation.PushModalAsync(new NavigationPage(new ChatMessagePage(chatRoom.ChatRoom, true))
                    { BarBackgroundColor = AppInfo.RequestedTheme == AppTheme.Dark ? Color.FromHex("282a2f") : Color.White, BarTextColor = AppInfo.RequestedTheme == AppTheme.Dark ? Color.FromHex("c2c6cb") : Color.Black });
                }
                catch (Exception ex)
                {
                    // The inner catch handles every failure in the block above, so the outer catch
                    // only sees an exception thrown by this alert.
                    await this.DisplayAlert("Alert", ex.ToString(), "Ok");
                }
            }
            catch (Exception exception)
            {
                await this.DisplayAlert("Alert", exception.ToString(), "Ok");
            }
        }

        public async void checkIfFollowingComedian()
        {
            // Only a true result changes the button; false leaves the default "Follow" look from
            // XAML.
            if (await _sdk.checkIfFollowingComedian(_comedian.Id))
            {
                ComedianFollowButton.Text = "Following";
                ComedianFollowButton.BackgroundColor = Color.FromHex("#EFEFEF");
                ComedianFollowButton.TextColor = Color.FromHex("#000000");
                _isFollowing = true;
            }
        }

        public async void getGigsForUserWhereAccepted()
        {
            IsBusy = true;
            try
            {
                // The call is synchronous, and ItemsSource is set only when gigs come back; with
                // none, NoGigs shows and GigsList keeps its earlier visibility.
                _gigs = _sdk.allGigsForUserWhereAccepted(_comedian.Id);
                if (_gigs.Count > 0)
                {
                    GigsList.ItemsSource = _gigs;
                    NoGigs.IsVisible = false;
                    ActivityStack.IsVisible = false;
                    GigsList.IsVisible = true;
                }
                else
                {
                    _gigs.Clear();
                    NoGigs.IsVisible = true;
                    ActivityStack.IsVisible = false;
                }
            }
            catch (Exception exception)
            {
                await this.DisplayAlert("Oops", exception.ToString(), "Ok");
            }
            IsBusy = false;
        }
        public async void goToGig(object sender, EventArgs e)
        {
            try
            {
                // If the sender is not a Frame, reading BindingContext throws and the exception
                // text is shown; the post's own Gig opens with the same GigPage arguments as a
                // list selection.
                Post post = (sender as Frame).BindingContext as Post;
                if (post != null)
                {
                    await Navigation.PushModalAsync(new GigPage(false, post.Gig, true));
                }
            }
            catch (Exception exception)
            {
                await this.DisplayAlert("Exception", exception.ToString(), "Ok");
            }
        }
        public async void getPostsForComedian()
        {
            IsBusy = true;
            try
            {
                // Follows the same steps as getGigsForUserWhereAccepted, for posts and their own
                // empty and activity views.
                _posts = _sdk.getAllPostsForComedian(_comedian.Id);
                if (_posts.Count > 0)
                {
                    ComediansPosts.ItemsSource = _posts;
                    NoPosts.IsVisible = false;
                    PostsActivityStack.IsVisible = false;
                    ComediansPosts.IsVisible = true;
                }
                else
                {
                    _posts.Clear();
                    NoPosts.IsVisible = true;
                    PostsActivityStack.IsVisible = false;
                }
            }
            catch (Exception exception)
            {
                await this.DisplayAlert("Oops", exception.ToString(), "Ok");
            }
            IsBusy = false;

        }
        public async void GigsList_ItemSelected(object sender,
            SelectedItemChangedEventArgs e)
        {

            // Clearing the selection after the push lets the same gig be chosen again; clearing
            // raises this event with null, which this check ignores.
            if (e.SelectedItem != null)
            {
                Gig claimedGig = e.SelectedItem as Gig;
                await Navigation.PushModalAsync(new GigPage(false, claimedGig, true));
                ((ListView)sender).SelectedItem = null;
            }


        }
        public async void ComediansPosts_ItemSelected(object sender,
            SelectedItemChangedEventArgs e)
        {

            // Selection is only cleared, and the null check ignores the event that the clearing
            // raises.
            if (e.SelectedItem != null)
            {
                var post = e.SelectedItem;
                ((ListView)sender).SelectedItem = null;
            }


        }
        public async void RefreshGigs(object sender, EventArgs e)
        {
        }

        public async void likePost(object sender, EventArgs e)
        {
            try
            {
                // The likes label is taken as the second child of the button's parent StackLayout,
                // so the item template must keep that order.
                ImageButton button = sender as ImageButton;
                Post post = button.BindingContext as Post;
                StackLayout stackLayout = button.Parent as StackLayout;
                // The screen changes before the server call: icon and label update at once, and
                // the Post is changed only after the server succeeds; if it fails, an alert shows
                // and the screen keeps the new state.
                if (post.HasUserLiked == false)
                {
                    button.Source = "heartliked60.png";
                    Label label = (Label)stackLayout.Children[1];
                    label.Text = (post.LikesCount + 1).ToString();
                    // A 50 ms vibration, then a scale to 1.2 and back at 50 ms each, then a 200 ms
                    // pause before the request.
                    Vibration.Vibrate(TimeSpan.FromSeconds(0.05));
                    await button.ScaleTo(1.2, 50);
                    await button.ScaleTo(1, 50);
                    if (post != null)
                    {
                        await Task.Delay(200);
                        if (await _sdk.likePost(post.Id) == false)
                        {
                            await this.DisplayAlert("Oops!", "Something went wrong liking this post.", "Ok");
                            return;
                        }
                        else
                        {
                            post.LikesCount = post.LikesCount + 1;
                            post.HasUserLiked = true;
                        }
                    }
                }
                else
                {
                    button.Source = "heart60.png";
                    Label label = (Label)stackLayout.Children[1];
                    // A count that would fall to zero shows as blank: LikesCount 3 shows "2",
                    // LikesCount 1 shows "".
                    label.Text = post.LikesCount - 1 > 0 ? (post.LikesCount - 1).ToString() : "";
                    if (post != null)
                    {
                        await Task.Delay(200);
                        if (await _sdk.unlikePost(post.Id) == false)
                        {
                            await this.DisplayAlert("Oops!", "Something went wrong liking this post.", "Ok");
                            return;
                        }
                        else
                        {
                            post.LikesCount = post.LikesCount - 1;
                            post.HasUserLiked = false;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                await this.DisplayAlert("Exception", exception.ToString(), "Ok");
            }
        }

        public async void launchFullImageView(object sender, EventArgs e)
        {
            // Images are opened from a Frame sender and videos from a StackLayout sender; each
            // takes the Post from that control's BindingContext.
            Post post = (sender as Frame).BindingContext as Post;
            if (post != null)
            {
                await Navigation.PushModalAsync(new PostImageFullViewPage(post.PostImage));
            }
        }

        public async void launchFullVideoView(object sender, EventArgs e)
        {
            Post post = (sender as StackLayout).BindingContext as Post;
            if (post != null)
            {
                await Navigation.PushModalAsync(new PostVideoFullViewPage(post.PostVideo));
            }
        }

        /// <summary>
        /// Media events are only written to the console.
        /// </summary>
        public void OnMediaOpened(object sender, EventArgs e)
        {
            Console.WriteLine("Media opened.");
        }

        public void OnMediaFailed(object sender, EventArgs e)
        {
            Console.WriteLine("Media failed.");
        }

        public void OnMediaEnded(object sender, EventArgs e)
        {
            Console.WriteLine("Media ended.");
        }

        public void OnSeekCompleted(object sender, EventArgs e)
        {
            Console.WriteLine("Seek completed.");
        }
    }

}
