/*
 * Code-behind for a page that shows one comedian's profile, built from the "activeProfile" JSON
 * that the calling page left in Preferences. OnAppearing reads that profile, fills the named
 * controls directly, calls connectToPusher, and passes the comedian's ProfileId to several Global
 * methods for follow state, gallery and posts. Handlers that leave the page write the profile back
 * to Preferences, set PreviousPage and ForwardingPage, start a Shell route and disconnect the
 * shared Pusher instance, so the next page can read the same profile. Following toggles on
 * followRequestSent, and further posts load from CpList_Scrolled, gated by the loading, refreshing
 * and loadwait fields.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http.Headers;
using System.Net.Http;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Essentials;


using Octane.Xamarin.Forms.VideoPlayer;
using Octane.Xamarin.Forms.VideoPlayer.Events;

using Xamarin.CommunityToolkit.Core;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.CommunityToolkit.Extensions;

using FFImageLoading.Forms;

using Newtonsoft.Json;
using PusherClient;

using Plugin.Media;
using Plugin.Media.Abstractions;
using Com.OneSignal;

using Xam.Plugin.TabView;

using RenleLia.Models;
using RenleLia.Modules;
using RenleLia.Models.Requests;
using RenleLia.Models.Inbox;
using RenleLia.Models.PortfolioElements;
using RenleLia.CustomControls;
using System.IO.Compression;

namespace RenleLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ComedianProfilePage : ContentPage
    {
        /// <summary>
        /// Set true and back to false within OnAppearing, and set true by CpList_Scrolled when it
        /// starts a post load; while true, the scroll handler starts no other load.
        /// </summary>
        public bool loading;
        /// <summary>
        /// Set by RefreshGigs so that the next scroll event skips its load check; CpList_Scrolled
        /// clears it at the end of every event.
        /// </summary>
        bool refreshing = false;
        /// <summary>
        /// Compared against 3 in CpList_Scrolled, reset to 0 when a load starts and raised by 3 on
        /// each scroll event.
        /// </summary>
        int loadwait = 30;
        /// <summary>
        /// Chooses the branch in followComedian: false sends a follow, true removes the active
        /// request; OnAppearing resets it to false.
        /// </summary>
        bool followRequestSent = false;
        Gig_Post selectedGigPost;

        /// <summary>
        /// The profile shown on this page, deserialised from Preferences in OnAppearing and
        /// serialised back before each navigation away.
        /// </summary>
        Profile activeProfile;
        BlackParade _pusher = new BlackParade();
        string globalChannelUserID;

        public ComedianProfilePage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Unsubscribes from MessagingCenter and disconnects the Pusher singleton before going up
        /// one level of the Shell route with "..".
        /// </summary>
        public void closePage(object sender, EventArgs e)
        {
            removeEventHandler();
            Pusher.Instance.Disconnect();
            _ = Shell.Current.GoToAsync("..");
        }

        /// <summary>
        /// The profile is stored before navigating so the messaging page can read it back from
        /// "activeProfile"; GoToAsync is not awaited, so Disconnect runs as soon as navigation has
        /// started.
        /// </summary>
        public void message(object sender, EventArgs e)
        {
            var json = JsonConvert.SerializeObject(activeProfile);
            Preferences.Set("activeProfile", json);
            PreviousPage = "comedianProfile";
            ForwardingPage = "message";
            _ = Shell.Current.GoToAsync($"//messaging");
            Pusher.Instance.Disconnect();

        }

        /// <summary>
        /// new Uri throws if the stored link is null or not an absolute URI; the returned task is
        /// not awaited.
        /// </summary>
        public void launchPerformaceVideoLink(object sender, EventArgs e)
        {
            Launcher.OpenAsync(new Uri(activeProfile.Comedian.PerformanceVideoLink));
        }

        public void launchInstagram(object sender, EventArgs e)
        {
            Launcher.OpenAsync(new Uri("https://instagram.com/" + activeProfile.Comedian.InstagramHandle));
        }

        public void launchTwitter(object sender, EventArgs e)
        {
            Launcher.OpenAsync(new Uri("https://twitter.com/" + activeProfile.Comedian.TwitterHandle));
        }

        public void launchFacebook(object sender, EventArgs e)
        {
            Launcher.OpenAsync(new Uri("https://facebook.com/" + activeProfile.Comedian.FacebookHandle));
        }

        public void showFollowing(object sender, EventArgs e)
        {
            var json = JsonConvert.SerializeObject(activeProfile);
            Preferences.Set("activeProfile", json);
            PreviousPage = "comedianProfile";
            ForwardingPage = "following";
            _ = Shell.Current.GoToAsync($"//following");
            Pusher.Instance.Disconnect();
        }

        public void showFollowers(object sender, EventArgs e)
        {
            var json = JsonConvert.SerializeObject(activeProfile);
            Preferences.Set("activeProfile", json);
            PreviousPage = "comedianProfile";
            ForwardingPage = "followers";
            _ = Shell.Current.GoToAsync($"//followers");
            Pusher.Instance.Disconnect();
        }


        /// <summary>
        /// BindingContext is reset to an empty Profile; the visible data is written straight onto
        /// named controls rather than through bindings.
        /// </summary>
        protected override void OnAppearing()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            BindingContext = new Profile();
            loading = true;


            ActivityStack.IsVisible = true;
            activeProfile = JsonConvert.DeserializeObject<Profile>((string)Preferences.Get("activeProfile", null));

            followRequestSent = false;


            Global.getComedianById(activeProfile.Comedian.ProfileId);


            // The follow button takes the app's "Primary" colour resource only when it exists and
            // is not null.
            if ((Xamarin.Forms.Application.Current.Resources.TryGetValue("Primary", out var primaryTransparent) && primaryTransparent != null))
            {
                System.Diagnostics.Debug.WriteLine("SAVED COLOR >" + primaryTransparent.ToString());
                ComedianFollowButton.BackgroundColor = (Color)primaryTransparent;

            }

            NoPosts.IsVisible = false;
            NoImages.IsVisible = false;
            NoGigs.IsVisible = false;


            connectToPusher();
            checkFollowRequest(activeProfile.Comedian.ProfileId);
            getComediansGallery();


            // Comparing the stored followerId with the comedian's ProfileId hides the follow
            // controls when the signed-in user is viewing their own profile.
            if (activeProfile != null)
            {

                if ((string)Preferences.Get("followerId", null) == activeProfile.Comedian.ProfileId)
                {
                    ComedianFollowStack.IsVisible = false;

                }
                else
                {
                    ComedianFollowStack.IsVisible = true;
                    getFollowers();
                    checkIfFollowing(activeProfile.Comedian.ProfileId);
                }

            }

            loading = false;


            if (true)
            {
                Global.createGigPostGallery(ComedianImageGalleryGrid, activeProfile.Comedian.ProfileId);

                ComedianImage.Source = Global.loadComedianProfileImage("profileCircleLarge.jpg", activeProfile);
                ComediansName.Text = activeProfile.Comedian.Name;

                Bio.Text = activeProfile.Comedian.Bio;
                Bio.TextColor = (Color)Xamarin.Forms.Application.Current.Resources["PrimaryText"];

                // Each link row is made visible only for a value longer than three characters:
                // "abc" leaves it hidden, "abcd" shows it.
                if (activeProfile.Comedian.PerformanceVideoLink != null && activeProfile.Comedian.PerformanceVideoLink.Length > 3)
                {
                    PerformanceVideoLinkStack.IsVisible = true;
                }
                if (activeProfile.Comedian.InstagramHandle != null && activeProfile.Comedian.InstagramHandle.Length > 3)
                {
                    InstagramStack.IsVisible = true;
                }
                if (activeProfile.Comedian.TwitterHandle != null && activeProfile.Comedian.TwitterHandle.Length > 3)
                {
                    TwitterStack.IsVisible = true;
                }
                if (activeProfile.Comedian.FacebookHandle != null && activeProfile.Comedian.FacebookHandle.Length > 3)
                {
                    FacebookStack.IsVisible = true;

                }

                // Existing tag buttons are cleared first, so each OnAppearing shows the tags once.
                tags.Children.Clear();
                if (activeProfile.Tags.Count > 0)
                {
                    TagsStack.IsVisible = true;
                    foreach (Tag tag in activeProfile.Tags)
                    {
                        System.Diagnostics.Debug.WriteLine("BYEEEEEE> " + tag);
                        // Tags show upper-cased with a trailing space, so "improv" becomes "IMPROV
                        // ".
                        string fullString = ((tag.Value).ToUpper());

                        Button button = new Button
                        {
                            Text = fullString + " ",
                            FontSize = 11,
                            TextColor = Color.DarkSlateGray,
                            BackgroundColor = Color.WhiteSmoke,
                            Padding = new Thickness(10, 3, 10, 3),
                            Margin = 3,
                            HeightRequest = 30
                        };

                        // In the dark theme the tag gets a pale turquoise background and bold
                        // text; padding and margin are set to the same values as in light mode.
                        if (Xamarin.Forms.Application.Current.RequestedTheme == OSAppTheme.Dark)
                        {
                            button.Padding = new Thickness(10, 3, 10, 3);
                            button.Margin = 3;
                            button.BackgroundColor = Color.PaleTurquoise;
                            button.FontAttributes = FontAttributes.Bold;

                        }

                        // Each lambda captures its own tag from the foreach loop, so a tap stores
                        // that tag as "ActiveTag" and opens the explore route with PreviousPage
                        // set to "home".
                        button.GestureRecognizers.Add(new TapGestureRecognizer((view) =>
                        {
                            var json = JsonConvert.SerializeObject(tag);
                            Preferences.Set("ActiveTag", json);
                            PreviousPage = "home";
                            ForwardingPage = "explore";
                            _ = Shell.Current.GoToAsync("//explore");
                        }));
                        tags.Children.Add(button);
                    }


                }
                else
                {
                    TagsStack.IsVisible = false;
                }
            }

        }

        /// <summary>
        /// Disables the button at once, then either sends a follow or removes the request held in
        /// Global.activeRequest, flipping followRequestSent each time.
        /// </summary>
        public void followComedian(object sender, EventArgs e)
        {
            ComedianFollowButton.IsEnabled = false;

            if (followRequestSent == false)
            {
                System.Diagnostics.Debug.WriteLine("already following");
                followRequestSent = true;
                // The Followers record pairs the comedian's ProfileId with the stored followerId;
                // its two flags are passed as true and false.
                Followers followers = new Followers(activeProfile.Comedian.ProfileId, (string)Preferences.Get("followerId", null), true, false);
                Global.followComedian(followers);
            }
            else
            {
                Followers activeRequest = Global.activeRequest;
                followRequestSent = false;
                // The request is marked not accepted before it is handed to Global.removeFollower.
                activeRequest.accepted = false;
                Global.removeFollower(activeRequest);

            }
        }

        public void checkIfFollowing(string followerId)
        {
            System.Diagnostics.Debug.WriteLine("check if following with id:" + followerId);
            Global.checkIfFollowing(followerId);
        }

        /// <summary>
        /// After Global.checkFollowRequest runs, the profile is written back to "activeProfile" in
        /// Preferences.
        /// </summary>
        public void checkFollowRequest(string followerId)
        {
            Global.checkFollowRequest(followerId);
            var json = JsonConvert.SerializeObject(activeProfile);
            Preferences.Set("activeProfile", json);
        }

        public void donePlaying(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Clears the stored paging position (last date, last id, position 0) so the next
        /// Global.getComediansPosts call starts again, and sets refreshing so the next scroll event
        /// does not load as well.
        /// </summary>
        private void RefreshGigs(object sender, EventArgs e)
        {
            refreshing = true;
            Preferences.Set("ComediansPostsLastDate", "");
            Preferences.Set("ComediansPostsLastId", "");
            Preferences.Set("ComediansPostsLastPosition", 0);

            Global.getComediansPosts(activeProfile.Comedian.ProfileId);
        }

        public void messageComedian(object sender, EventArgs e)
        {
            message(sender, e);
        }

        /// <summary>
        /// Loads more posts when the scroll ratio passes two bounds; the ratio is
        /// FirstVisibleItemIndex divided by VerticalDelta, computed as a double.
        /// </summary>
        private void CpList_Scrolled(object sender, ItemsViewScrolledEventArgs e)
        {
            if (refreshing == false)
            {
                double draglimit = .3;
                System.Diagnostics.Debug.WriteLine("background" + ((e.FirstVisibleItemIndex / e.VerticalDelta)));

                loadwait = loadwait + 3;
                System.Diagnostics.Debug.WriteLine("firstvi " + e.FirstVisibleItemIndex + " | " + e.VerticalDelta);
                // Example: index 6 with delta 10 gives 0.6, above the 0.3 limit. A zero delta
                // yields infinity or NaN; neither passes both bounds, so nothing loads.
                if ((e.FirstVisibleItemIndex / e.VerticalDelta > draglimit) && loading == false && loadwait >= 3)
                {
                    // The upper bound is the stored post count minus 5; with the default "3" it is
                    // -2, so no positive ratio passes. With a count of 20 the ratio must stay
                    // below 15.
                    if ((e.FirstVisibleItemIndex / e.VerticalDelta) < (Int32.Parse(Preferences.Get("ComediansPostsCount", "3")) - 5))
                    {
                        loading = true;
                        loadwait = 0;
                        Global.getComediansPosts(activeProfile.Comedian.ProfileId);
                    }
                }
            }



            // Cleared on every event, so a refresh suppresses the load check for one scroll event
            // only.
            refreshing = false;
        }

        /// <summary>
        /// MessagingCenter matches unsubscriptions on both sender type and message name, which is
        /// why "newGalleryImage" is removed for both GalleryImage_Model and Profile senders.
        /// </summary>
        public void removeEventHandler()
        {
            MessagingCenter.Unsubscribe<object>(this, "newPost");
            MessagingCenter.Unsubscribe<object>(this, "callBackComedianPostsDataFromDataCloud");
            MessagingCenter.Unsubscribe<object>(this, "callBackComedianGigDataFromDataCloud");
            MessagingCenter.Unsubscribe<GalleryImage_Model>(this, "newGalleryImage");
            MessagingCenter.Unsubscribe<Followers>(this, "newFollower");
            MessagingCenter.Unsubscribe<Followers>(this, "removeFollower");
            MessagingCenter.Unsubscribe<Profile>(this, "newGigPost");
            MessagingCenter.Unsubscribe<Profile>(this, "newGalleryImage");
            MessagingCenter.Unsubscribe<Profile>(this, "editComedianProfile");
            MessagingCenter.Unsubscribe<Profile>(this, "editRenleLiaPost");
            MessagingCenter.Unsubscribe<Profile>(this, "deleteRenleLiaPost");
            MessagingCenter.Unsubscribe<Profile>(this, "deleteComedianProfile");
            MessagingCenter.Unsubscribe<Profile>(this, "deleteGalleryImage");
            MessagingCenter.Unsubscribe<UpcomingGigPost_Model>(this, "newRENLELIAPost");
            MessagingCenter.Unsubscribe<Gig_Post>(this, "editRENLELIAPost");
            MessagingCenter.Unsubscribe<Gig_Post>(this, "deleteRENLELIAPost");
            MessagingCenter.Unsubscribe<Gig_Post>(this, "dissableBannerAds");
        }
    }
}
