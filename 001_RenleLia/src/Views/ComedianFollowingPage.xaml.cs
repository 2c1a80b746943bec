/*
 * Shows the users that a given user follows, loaded once through the platform SDK service. The
 * constructor sets the title and then starts the load without waiting for it. The load result
 * decides which of the list, the loading indicator and the empty-state panel is visible.
 */
using RenleLia.Services;
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RenleLia.Models;

namespace RenleLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ComedianFollowingPage : ContentPage
    {

        User _comedian;
        ISDKInterface _sdk = DependencyService.Get<ISDKInterface>();
        public ObservableCollection<User> _followers = new ObservableCollection<User>();
        public ComedianFollowingPage(User comedian)
        {
            InitializeComponent();
            _comedian = comedian;

            // Compares against the signed-in user, so opening your own list gives the plain
            // "Following" title.
            setTitle();

            // This method is async void, so the constructor returns before the data arrives, and
            // failures are handled inside it.
            getFollowing();
        }

        public void setTitle()
        {
            if (_comedian.Id == GlobalUser.Id)
            {
                Title = "Following";
            }
            else
            {
                Title = _comedian.FirstName + " Follows";
            }
        }

        public async void getFollowing()
        {
            try
            {

                var following = await _sdk.allFollowingForComedian(_comedian.Id);

                // A null result changes no visibility, so the loading indicator stays on screen.
                if (following != null)
                {
                    _followers = following;
                    if (_followers.Count > 0)
                    {
                        AllFollowingList.ItemsSource = _followers;
                        FollowingActivityIndicatorStack.IsVisible = false;
                        AllFollowingList.IsVisible = true;
                    }
                    else
                    {
                        AllFollowingList.IsVisible = false;
                        FollowingActivityIndicatorStack.IsVisible = false;
                        NoFollowingStack.IsVisible = true;
                    }

                }

            }
            catch (Exception)
            {
                await DisplayAlert("Oops!",
                    "There was a problem while loading following. If this issue continues please contact support"
                    , "Ok");
            }
        }

        public async void closePage(object sender, EventArgs e)
        {
            // Popping a modal means this page must have been pushed with PushModalAsync.
            await Navigation.PopModalAsync();
        }

    }
}
