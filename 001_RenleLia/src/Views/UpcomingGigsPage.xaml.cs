/*
 * Fetches one page of upcoming gigs from an SDK service and shows them in a grouped list, one
 * group per calendar month. getGigs empties the shared _gigs collection, awaits the service task,
 * and hands the finished task to LoadGigsInGroupsByMonthAndYear, which appends month groups in
 * calendar order over a three-year window; the list is then bound to the collection. _isLoading
 * and _nextPage record the state of the most recent request, and the refresh indicator is switched
 * off whether the load succeeds or throws. The grouping reads tasks.Result, so it must only be
 * given a task that has already completed.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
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
        /// <summary>
        /// Resolved once, when the page instance is created, and shared by every getGigs call on
        /// that page.
        /// </summary>
        ISDKInterface _sdk = DependencyService.Get<ISDKInterface>();
        GigsFilter _gigsFilter;
        /// <summary>
        /// A single collection instance for the page's lifetime: each load clears and refills it
        /// rather than replacing it. Once ItemsSource points at it, groups added or removed on
        /// later loads reach the list as collection-change notifications.
        /// </summary>
        ObservableCollection<Grouping<string, Gig>> _gigs = new ObservableCollection<Grouping<string, Gig>>();
        bool _isNotFirstView;
        /// <summary>
        /// True only while getGigs is running, from its first statement until after the catch
        /// block, including when the request or grouping throws.
        /// </summary>
        bool _isLoading;
        /// <summary>
        /// Holds the page number of the latest getGigs call. It is 1 before any call.
        /// </summary>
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
            // Any exception from the service call, from awaiting it, or from date parsing in the
            // grouping is caught and discarded. In that case ItemsSource is not reassigned, but
            // any groups already appended to _gigs stay there.
            try
            {
                _isLoading = true;
                // Recorded before the request starts, so it holds the requested page even when
                // that request fails.
                _nextPage = page;
                // Cleared before the fetch, so a list already bound to _gigs shows as empty while
                // the request is in flight. Results are never appended to an earlier page's
                // groups.
                _gigs.Clear();
                // The task is kept rather than awaited into a value, because the grouping method
                // takes the task itself and reads its Result.
                var gigs = _sdk.getUpcomingGigs(fromDate, country, county, page);
                // Loaded first: the grouping reads the result straight away.
                await gigs;
                // The grouping method does not await anything, so it runs to completion
                // synchronously here. All groups are in _gigs before the next line binds them.
                await LoadGigsInGroupsByMonthAndYear(gigs);
                // On the first successful load this binds the list to _gigs. On later loads it
                // assigns the same instance again.
                UpcomingGigs.ItemsSource = _gigs;
            }
            catch (Exception)
            {
            }
            // Reached after both success and a swallowed exception, so the pull-to-refresh spinner
            // never stays on after a load attempt.
            UpcomingGigs.IsRefreshing = false;
            _isLoading = false;
        }

        /// <summary>
        /// Adds one Grouping to _gigs per calendar month from January of this year through December
        /// of the year after next,
        /// in that order, and only for months that have at least one gig. The order of the
        /// if-blocks is the display order; nothing here sorts groups afterwards, and gigs inside a
        /// group keep the order they have in tasks.Result.
        /// </summary>
        private async Task LoadGigsInGroupsByMonthAndYear(Task<ObservableCollection<Gig>> tasks)
        {




            // The blocks cover this year and the next two, as upcoming gigs do; the "MMM" month
            // name is the invariant culture's, so "Jan" and "Sep" match whatever the device's.
            string thisYear = DateTime.Today.Year.ToString(), nextYear = (DateTime.Today.Year + 1).ToString(), yearAfter = (DateTime.Today.Year + 2).ToString();
            // Each test formats the gig's parsed date as "MMM yyyy" and compares whole strings, so
            // the day and time are ignored. For example, a gig on the 20th of January this year at
            // 21:00 gives "Jan " + thisYear and joins this group. Every one of the 36 tests scans
            // the whole result with Count(), so each gig's date is parsed at least 36 times per
            // load.
            if (tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy", CultureInfo.InvariantCulture) == "Jan " + thisYear).Count() > 0)
            {

                // The group key is only the month name, so January of each of the three years
                // carries the key "January"; the year is told apart only by the group's
                // position in _gigs.
                _gigs.Add(new Grouping<string, Gig>("January",
             tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy", CultureInfo.InvariantCulture) == "Jan " + thisYear)));
            }

            if (tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy", CultureInfo.InvariantCulture) == "Feb " + thisYear).Count() > 0)
            {

                // The label is the full month name, while the match uses the three-letter "Feb".
                // Changing the format string means changing every comparison string and every
                // label together.
                _gigs.Add(new Grouping<string, Gig>("February",
             tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy", CultureInfo.InvariantCulture) == "Feb " + thisYear)));
            }


            // A month with no gigs adds no group at all. So if a result has gigs only in January
            // and March, _gigs holds exactly two groups, "January" then "March".
            if (tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy", CultureInfo.InvariantCulture) == "Mar " + thisYear).Count() > 0)
            {

                _gigs.Add(new Grouping<string, Gig>("March",
             tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy", CultureInfo.InvariantCulture) == "Mar " + thisYear)));
            }
            if (tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy", CultureInfo.InvariantCulture) == "Apr " + thisYear).Count() > 0)
            {

                _gigs.Add(new Grouping<string, Gig>("April",
             tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy", CultureInfo.InvariantCulture) == "Apr " + thisYear)));
            }
            if (tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy", CultureInfo.InvariantCulture) == "May " + thisYear).Count() > 0)
            {

                _gigs.Add(new Grouping<string, Gig>("May",
             tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy", CultureInfo.InvariantCulture) == "May " + thisYear)));
            }
            if (tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy", CultureInfo.InvariantCulture) == "Jun " + thisYear).Count() > 0)
            {

                _gigs.Add(new Grouping<string, Gig>("June",
             tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy", CultureInfo.InvariantCulture) == "Jun " + thisYear)));
            }
            if (tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy", CultureInfo.InvariantCulture) == "Jul " + thisYear).Count() > 0)
            {

                _gigs.Add(new Grouping<string, Gig>("July",
             tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy", CultureInfo.InvariantCulture) == "Jul " + thisYear)));
            }
            if (tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy", CultureInfo.InvariantCulture) == "Aug " + thisYear).Count() > 0)
            {

                _gigs.Add(new Grouping<string, Gig>("August",
             tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy", CultureInfo.InvariantCulture) == "Aug " + thisYear)));
            }
            // The group's items come from the same filter as the test above, run a second time
            // over tasks.Result. The test and the contents must stay identical, or a group could
            // be added with a different set of gigs than the one that triggered it.
            if (tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy", CultureInfo.InvariantCulture) == "Sep " + thisYear).Count() > 0)
            {

                _gigs.Add(new Grouping<string, Gig>("September",
             tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy", CultureInfo.InvariantCulture) == "Sep " + thisYear)));
            }
            if (tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy", CultureInfo.InvariantCulture) == "Oct " + thisYear).Count() > 0)
            {

                _gigs.Add(new Grouping<string, Gig>("October",
             tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy", CultureInfo.InvariantCulture) == "Oct " + thisYear)));
            }
            if (tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy", CultureInfo.InvariantCulture) == "Nov " + thisYear).Count() > 0)
            {

                _gigs.Add(new Grouping<string, Gig>("November",
             tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy", CultureInfo.InvariantCulture) == "Nov " + thisYear)));
            }
            // December of this year is the last block for thisYear. A gig in any year before
            // thisYear matches no block and is dropped, even if the service returned it.
            if (tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy", CultureInfo.InvariantCulture) == "Dec " + thisYear).Count() > 0)
            {

                // Groups for this year are complete at this point. Whatever is appended next
                // belongs to nextYear, which the list can tell only by position.
                _gigs.Add(new Grouping<string, Gig>("December",
             tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy", CultureInfo.InvariantCulture) == "Dec " + thisYear)));
            }



            // From here the blocks cover next year, with month names reused from this year, so a list
            // spanning both years shows two groups labelled, for example, "March".
            if (tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy", CultureInfo.InvariantCulture) == "Jan " + nextYear).Count() > 0)
            {

                // Chronological order across the year boundary relies only on these blocks
                // following the thisYear blocks. For example, a gig in November of this year and
                // one in January of next year give the groups "November" then "January".
                _gigs.Add(new Grouping<string, Gig>("January",
             tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy", CultureInfo.InvariantCulture) == "Jan " + nextYear)));
            }

            if (tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy", CultureInfo.InvariantCulture) == "Feb " + nextYear).Count() > 0)
            {

                _gigs.Add(new Grouping<string, Gig>("February",
             tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy", CultureInfo.InvariantCulture) == "Feb " + nextYear)));
            }


            if (tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy", CultureInfo.InvariantCulture) == "Mar " + nextYear).Count() > 0)
            {

                _gigs.Add(new Grouping<string, Gig>("March",
             tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy", CultureInfo.InvariantCulture) == "Mar " + nextYear)));
            }
            if (tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy", CultureInfo.InvariantCulture) == "Apr " + nextYear).Count() > 0)
            {

                _gigs.Add(new Grouping<string, Gig>("April",
             tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy", CultureInfo.InvariantCulture) == "Apr " + nextYear)));
            }
            if (tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy", CultureInfo.InvariantCulture) == "May " + nextYear).Count() > 0)
            {

                _gigs.Add(new Grouping<string, Gig>("May",
             tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy", CultureInfo.InvariantCulture) == "May " + nextYear)));
            }
            if (tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy", CultureInfo.InvariantCulture) == "Jun " + nextYear).Count() > 0)
            {

                _gigs.Add(new Grouping<string, Gig>("June",
             tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy", CultureInfo.InvariantCulture) == "Jun " + nextYear)));
            }
            if (tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy", CultureInfo.InvariantCulture) == "Jul " + nextYear).Count() > 0)
            {

                _gigs.Add(new Grouping<string, Gig>("July",
             tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy", CultureInfo.InvariantCulture) == "Jul " + nextYear)));
            }
            if (tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy", CultureInfo.InvariantCulture) == "Aug " + nextYear).Count() > 0)
            {

                _gigs.Add(new Grouping<string, Gig>("August",
             tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy", CultureInfo.InvariantCulture) == "Aug " + nextYear)));
            }
            if (tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy", CultureInfo.InvariantCulture) == "Sep " + nextYear).Count() > 0)
            {

                _gigs.Add(new Grouping<string, Gig>("September",
             tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy", CultureInfo.InvariantCulture) == "Sep " + nextYear)));
            }
            if (tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy", CultureInfo.InvariantCulture) == "Oct " + nextYear).Count() > 0)
            {

                _gigs.Add(new Grouping<string, Gig>("October",
             tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy", CultureInfo.InvariantCulture) == "Oct " + nextYear)));
            }
            if (tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy", CultureInfo.InvariantCulture) == "Nov " + nextYear).Count() > 0)
            {

                _gigs.Add(new Grouping<string, Gig>("November",
             tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy", CultureInfo.InvariantCulture) == "Nov " + nextYear)));
            }
            // December of next year closes the middle year. The yearAfter blocks follow with the
            // same labels and the same filter pattern, differing only in the year string.
            if (tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy", CultureInfo.InvariantCulture) == "Dec " + nextYear).Count() > 0)
            {

                _gigs.Add(new Grouping<string, Gig>("December",
             tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy", CultureInfo.InvariantCulture) == "Dec " + nextYear)));
            }


            // The year after next ends the range; a gig later than that is left out.
            if (tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy", CultureInfo.InvariantCulture) == "Jan " + yearAfter).Count() > 0)
            {

                // yearAfter is computed from DateTime.Today at the start of this method. A gig in
                // the year after next lands here, with the label "January" again.
                _gigs.Add(new Grouping<string, Gig>("January",
             tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy", CultureInfo.InvariantCulture) == "Jan " + yearAfter)));
            }

            if (tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy", CultureInfo.InvariantCulture) == "Feb " + yearAfter).Count() > 0)
            {

                _gigs.Add(new Grouping<string, Gig>("February",
             tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy", CultureInfo.InvariantCulture) == "Feb " + yearAfter)));
            }


            if (tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy", CultureInfo.InvariantCulture) == "Mar " + yearAfter).Count() > 0)
            {

                _gigs.Add(new Grouping<string, Gig>("March",
             tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy", CultureInfo.InvariantCulture) == "Mar " + yearAfter)));
            }
            if (tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy", CultureInfo.InvariantCulture) == "Apr " + yearAfter).Count() > 0)
            {

                _gigs.Add(new Grouping<string, Gig>("April",
             tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy", CultureInfo.InvariantCulture) == "Apr " + yearAfter)));
            }
            if (tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy", CultureInfo.InvariantCulture) == "May " + yearAfter).Count() > 0)
            {

                _gigs.Add(new Grouping<string, Gig>("May",
             tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy", CultureInfo.InvariantCulture) == "May " + yearAfter)));
            }
            if (tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy", CultureInfo.InvariantCulture) == "Jun " + yearAfter).Count() > 0)
            {

                _gigs.Add(new Grouping<string, Gig>("June",
             tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy", CultureInfo.InvariantCulture) == "Jun " + yearAfter)));
            }
            if (tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy", CultureInfo.InvariantCulture) == "Jul " + yearAfter).Count() > 0)
            {

                _gigs.Add(new Grouping<string, Gig>("July",
             tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy", CultureInfo.InvariantCulture) == "Jul " + yearAfter)));
            }
            if (tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy", CultureInfo.InvariantCulture) == "Aug " + yearAfter).Count() > 0)
            {

                _gigs.Add(new Grouping<string, Gig>("August",
             tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy", CultureInfo.InvariantCulture) == "Aug " + yearAfter)));
            }
            if (tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy", CultureInfo.InvariantCulture) == "Sep " + yearAfter).Count() > 0)
            {

                _gigs.Add(new Grouping<string, Gig>("September",
             tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy", CultureInfo.InvariantCulture) == "Sep " + yearAfter)));
            }
            if (tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy", CultureInfo.InvariantCulture) == "Oct " + yearAfter).Count() > 0)
            {

                _gigs.Add(new Grouping<string, Gig>("October",
             tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy", CultureInfo.InvariantCulture) == "Oct " + yearAfter)));
            }
            if (tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy", CultureInfo.InvariantCulture) == "Nov " + yearAfter).Count() > 0)
            {

                _gigs.Add(new Grouping<string, Gig>("November",
             tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy", CultureInfo.InvariantCulture) == "Nov " + yearAfter)));
            }
            // This is the last block and the latest month any gig can appear under. A gig three or
            // more years ahead of today passes none of the 36 tests and is not shown.
            if (tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy", CultureInfo.InvariantCulture) == "Dec " + yearAfter).Count() > 0)
            {

                // Three groups labelled "December" can exist at once, one per year. Only their
                // order in _gigs places them in the right year.
                _gigs.Add(new Grouping<string, Gig>("December",
             tasks.Result.Where(x => Convert.ToDateTime(x.date).ToString("MMM yyyy", CultureInfo.InvariantCulture) == "Dec " + yearAfter)));
            }
        }
    }
}
