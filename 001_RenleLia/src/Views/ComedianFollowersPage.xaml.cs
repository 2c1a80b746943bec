/*
 * Lists the followers of one comedian. The constructor keeps the comedian, picks a title, then
 * starts an unawaited async load through the SDK from DependencyService. When the load finishes,
 * the page hides the loading indicator and shows either the list or an empty-state stack.
 */
using RenleLia.Models;
using RenleLia.Services;
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenleLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ComedianFollowersPage : ContentPage
    {
        ISDKInterface _sdk = DependencyService.Get<ISDKInterface>();
        User _comedian;
        public ObservableCollection<User> _followers = new ObservableCollection<User>();
        public ComedianFollowersPage(User comedian)
        {
            InitializeComponent();
            _comedian = comedian;
            setTitle();
            getFollowers();
        }
        public void setTitle()
        {
            // Viewing your own followers gives "My Followers"; for another comedian named Ann the
            // title is "Ann Follows".
            if (_comedian.Id == GlobalUser.Id)
            {
                Title = "My Followers";
            }
            else
            {
                Title = _comedian.FirstName + " Follows";
            }
            
           
        }
        /// <summary>
        /// Runs as async void from the constructor, so the page appears before the data arrives and
        /// any exception must be handled inside this method.
        /// </summary>
        public async void getFollowers()
        {
            try
            {
                ObservableCollection<User> _follows = await _sdk.allFollowersForComedian(_comedian.Id);
                // A null result or a caught error changes no view, so the loading indicator stays
                // shown.
                if(_follows != null)
                {
                    _followers = _follows;
                    if(_followers.Count > 0)
                    {
                        AllFollowersList.ItemsSource = _followers;
                        FollowersActivityIndicatorStack.IsVisible = false;
                        AllFollowersList.IsVisible = true;
                    }
                    else
                    {
                        AllFollowersList.IsVisible = false;
                        FollowersActivityIndicatorStack.IsVisible = false;
                        NoFollowersStack.IsVisible = true;
                    }
                }
            }
            catch(Exception error)
            {
                await DisplayAlert("Oops!", "There was a problem while loading followers. If this issue continues please contact support", "Ok");
            }
        }
        /// <summary>
        /// Pops the top modal page, so this page is expected to have been shown modally.
        /// </summary>
        public async void closePage(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }


    }
}
