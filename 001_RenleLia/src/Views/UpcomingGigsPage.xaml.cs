using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

using RenleLia.ViewModels;
using RenleLia.Models;
using MvvmHelpers;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.CommunityToolkit.UI.Views;
using Newtonsoft.Json;
using System.Net.Http;
using RenleLia.Services;
using Xamarin.Essentials;
using MediaManager.Player;
using MediaManager;
using FFImageLoading;
using FFImageLoading.Forms;

namespace RenleLia.Views
{
    public partial class UpcomingGigsPage : ContentPage
    {
        ISDKInterface _sdk = DependencyService.Get<ISDKInterface>();
        GigsFilter _gigsFilter;
        ObservableCollection<Grouping<string, Gig>> _gigs = new ObservableCollection<Grouping<string, Gig>>();
        bool _isNotFirstView;
        bool _isLoading;
        int _nextPage = 1;

        // This page has one layout for both platforms, so the Android names are the same controls.
        Frame AndroidNotificationCountFrame => NotificationCountFrame;
        Label AndroidNotificationCountLabel => NotificationCountLabel;
        Frame AndroidUnreadMessagesCountFrame => UnreadMessagesCountFrame;
        Label AndroidUnreadMessagesCountLabel => UnreadMessagesCountLabel;
        StackLayout AndroidCountryFilter => CountryFilter;
        Label AndroidCountrySet => CountrySet;
        StackLayout AndroidCountyFilter => CountyFilter;
        Label AndroidCountySet => CountySet;
        StackLayout AndroidFromDateFilter => FromDateFilter;
        Label AndroidFromDateSet => FromDateSet;

        /// <summary>
        /// Loads one page of upcoming gigs for the filter (null means any) and shows them grouped
        /// by month.
        /// </summary>
        private async Task getGigs(string fromDate, string country, string county, int page)
        {
            try
            {
                _isLoading = true;
                _nextPage = page;
                _gigs.Clear();
                var gigs = _sdk.getUpcomingGigs(fromDate, country, county, page);
                // Loaded first: the grouping reads the result straight away.
                await gigs;
                await LoadGigsInGroupsByMonthAndYear(gigs);
                UpcomingGigs.ItemsSource = _gigs;
            }
            catch (Exception)
            {
            }
            UpcomingGigs.IsRefreshing = false;
            _isLoading = false;
        }

        /// <summary>
        /// Adds one Grouping to _gigs per calendar month from January 2024 through December 2026,
        /// in that order, and only for months that have at least one gig. The order of the
        /// if-blocks is the display order; nothing here sorts groups afterwards, and gigs inside a
        /// group keep the order they have in tasks.Result.
        /// </summary>
        private async Task LoadGigsInGroupsByMonthAndYear(Task<ObservableCollection<Gig>> tasks)
        {




            // The "MMM" month name comes from the current culture, so the comparison to "Jan 2024"
            // only matches under a culture whose abbreviated January is "Jan". Under another
            // culture every test is false and _gigs gets no groups.
            if (tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy") == "Jan 2024").Count() > 0)
            {

                // The group key is only the month name, so January 2024, January 2025 and January
                // 2026 all carry the key "January"; the year is told apart only by the group's
                // position in _gigs.
                _gigs.Add(new Grouping<string, Gig>("January",
             tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy") == "Jan 2024")));
            }

            // Each later block repeats the same test with the next month; a gig lands in exactly
            // one group because a date has one month and year.
            if (tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy") == "Feb 2024").Count() > 0)
            {

                _gigs.Add(new Grouping<string, Gig>("February",
             tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy") == "Feb 2024")));
            }


            if (tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy") == "Mar 2024").Count() > 0)
            {

                _gigs.Add(new Grouping<string, Gig>("March",
             tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy") == "Mar 2024")));
            }
            if (tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy") == "Apr 2024").Count() > 0)
            {

                _gigs.Add(new Grouping<string, Gig>("April",
             tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy") == "Apr 2024")));
            }
            if (tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy") == "May 2024").Count() > 0)
            {

                _gigs.Add(new Grouping<string, Gig>("May",
             tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy") == "May 2024")));
            }
            if (tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy") == "Jun 2024").Count() > 0)
            {

                _gigs.Add(new Grouping<string, Gig>("June",
             tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy") == "Jun 2024")));
            }
            if (tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy") == "Jul 2024").Count() > 0)
            {

                _gigs.Add(new Grouping<string, Gig>("July",
             tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy") == "Jul 2024")));
            }
            if (tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy") == "Aug 2024").Count() > 0)
            {

                _gigs.Add(new Grouping<string, Gig>("August",
             tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy") == "Aug 2024")));
            }
            if (tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy") == "Sep 2024").Count() > 0)
            {

                _gigs.Add(new Grouping<string, Gig>("September",
             tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy") == "Sep 2024")));
            }
            if (tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy") == "Oct 2024").Count() > 0)
            {

                _gigs.Add(new Grouping<string, Gig>("October",
             tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy") == "Oct 2024")));
            }
            if (tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy") == "Nov 2024").Count() > 0)
            {

                _gigs.Add(new Grouping<string, Gig>("November",
             tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy") == "Nov 2024")));
            }
            if (tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy") == "Dec 2024").Count() > 0)
            {

                _gigs.Add(new Grouping<string, Gig>("December",
             tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy") == "Dec 2024")));
            }



            // From here the blocks cover 2025, with month names reused from 2024, so a list
            // spanning both years shows two groups labelled, for example, "March".
            if (tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy") == "Jan 2025").Count() > 0)
            {

                _gigs.Add(new Grouping<string, Gig>("January",
             tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy") == "Jan 2025")));
            }

            if (tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy") == "Feb 2025").Count() > 0)
            {

                _gigs.Add(new Grouping<string, Gig>("February",
             tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy") == "Feb 2025")));
            }


            if (tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy") == "Mar 2025").Count() > 0)
            {

                _gigs.Add(new Grouping<string, Gig>("March",
             tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy") == "Mar 2025")));
            }
            if (tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy") == "Apr 2025").Count() > 0)
            {

                _gigs.Add(new Grouping<string, Gig>("April",
             tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy") == "Apr 2025")));
            }
            if (tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy") == "May 2025").Count() > 0)
            {

                _gigs.Add(new Grouping<string, Gig>("May",
             tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy") == "May 2025")));
            }
            if (tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy") == "Jun 2025").Count() > 0)
            {

                _gigs.Add(new Grouping<string, Gig>("June",
             tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy") == "Jun 2025")));
            }
            if (tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy") == "Jul 2025").Count() > 0)
            {

                _gigs.Add(new Grouping<string, Gig>("July",
             tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy") == "Jul 2025")));
            }
            if (tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy") == "Aug 2025").Count() > 0)
            {

                _gigs.Add(new Grouping<string, Gig>("August",
             tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy") == "Aug 2025")));
            }
            if (tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy") == "Sep 2025").Count() > 0)
            {

                _gigs.Add(new Grouping<string, Gig>("September",
             tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy") == "Sep 2025")));
            }
            if (tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy") == "Oct 2025").Count() > 0)
            {

                _gigs.Add(new Grouping<string, Gig>("October",
             tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy") == "Oct 2025")));
            }
            if (tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy") == "Nov 2025").Count() > 0)
            {

                _gigs.Add(new Grouping<string, Gig>("November",
             tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy") == "Nov 2025")));
            }
            if (tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy") == "Dec 2025").Count() > 0)
            {

                _gigs.Add(new Grouping<string, Gig>("December",
             tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy") == "Dec 2025")));
            }


            // The 2026 blocks end the range; a gig in January 2027 or later is left out until a
            // block for it is added after December 2026.
            if (tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy") == "Jan 2026").Count() > 0)
            {

                _gigs.Add(new Grouping<string, Gig>("January",
             tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy") == "Jan 2026")));
            }

            if (tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy") == "Feb 2026").Count() > 0)
            {

                _gigs.Add(new Grouping<string, Gig>("February",
             tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy") == "Feb 2026")));
            }


            if (tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy") == "Mar 2026").Count() > 0)
            {

                _gigs.Add(new Grouping<string, Gig>("March",
             tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy") == "Mar 2026")));
            }
            if (tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy") == "Apr 2026").Count() > 0)
            {

                _gigs.Add(new Grouping<string, Gig>("April",
             tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy") == "Apr 2026")));
            }
            if (tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy") == "May 2026").Count() > 0)
            {

                _gigs.Add(new Grouping<string, Gig>("May",
             tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy") == "May 2026")));
            }
            if (tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy") == "Jun 2026").Count() > 0)
            {

                _gigs.Add(new Grouping<string, Gig>("June",
             tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy") == "Jun 2026")));
            }
            if (tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy") == "Jul 2026").Count() > 0)
            {

                _gigs.Add(new Grouping<string, Gig>("July",
             tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy") == "Jul 2026")));
            }
            if (tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy") == "Aug 2026").Count() > 0)
            {

                _gigs.Add(new Grouping<string, Gig>("August",
             tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy") == "Aug 2026")));
            }
            if (tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy") == "Sep 2026").Count() > 0)
            {

                _gigs.Add(new Grouping<string, Gig>("September",
             tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy") == "Sep 2026")));
            }
            if (tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy") == "Oct 2026").Count() > 0)
            {

                _gigs.Add(new Grouping<string, Gig>("October",
             tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy") == "Oct 2026")));
            }
            if (tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy") == "Nov 2026").Count() > 0)
            {

                _gigs.Add(new Grouping<string, Gig>("November",
             tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy") == "Nov 2026")));
            }
            if (tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy") == "Dec 2026").Count() > 0)
            {

                // _gigs is appended to and never cleared here, so calling this method twice adds
                // each month's group a second time.
                _gigs.Add(new Grouping<string, Gig>("December",
             tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy") == "Dec 2026")));
            }
        }
    }
}
