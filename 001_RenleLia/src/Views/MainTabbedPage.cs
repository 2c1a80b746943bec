using System;
using RenleLia.Models;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace RenleLia.Views
{
    /// <summary>
    /// The app's home once signed in (pushed by SplashScreenPage and LoginPage): a tab for each of
    /// the app's main pages. Each time it shows, a user with no bio, then one with no number of
    /// gigs, is asked for it, unless they chose "remind me later" less than a week ago.
    /// </summary>
    public class MainTabbedPage : TabbedPage
    {
        public MainTabbedPage()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);

            Children.Add(new UpcomingGigsPage());
            Children.Add(new DashboardPage { Title = "Dashboard" });
            Children.Add(new FeedPage());
            Children.Add(new ComediansPage { Title = "Comedians" });
            Children.Add(new NearestComedyClubs { Title = "Clubs" });
            Children.Add(new ProfilePage { Title = "Profile" });
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (GlobalUser.Id == 0)
            {
                return;
            }
            if (string.IsNullOrEmpty(GlobalUser.Bio) && isDue("adBioLastAsked"))
            {
                await Navigation.PushModalAsync(new AddBioPage());
            }
            else if ((string.IsNullOrEmpty(GlobalUser.NumberOfGigs) || GlobalUser.NumberOfGigs == "Not Set") && isDue("addNumberOfGigsLastAsked"))
            {
                await Navigation.PushModalAsync(new AddNumberOfGigsPage());
            }
        }

        /// <summary>
        /// True when the "remind me later" date kept under key has come, or was never set.
        /// </summary>
        private static bool isDue(string key)
        {
            return !Preferences.ContainsKey(key) || DateTime.Parse(Preferences.Get(key, null)) <= DateTime.Today;
        }
    }
}
