/*
 * Fills the dashboard's "gig tonight" card from the page's shared `_gigs` and `_upcomingGigs`
 * lists, storing the chosen gig in `_gigTonight`. When `_gigs` has items, the placeholders are
 * swapped for real labels and a gig is picked; otherwise the placeholders come back and the image
 * is cleared.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using RenleLia.Models;
using Xamarin.Forms;

namespace RenleLia.Views
{
    public partial class DashboardPage : Xamarin.Forms.ContentPage
    {
        async Task LoadGigTonightValuesAsync()
        {
            try
            {
                // Each placeholder and its real label are always set to opposite visibility, so
                // only one of each pair is shown.
                if (_gigs.Count > 0)
                {
                    GigTonightDayPlaceholder.IsVisible = false;
                    GigTonightMonthPlaceholder.IsVisible = false;
                    GigTonightNamePlaceholder.IsVisible = false;
                    GigTonightTimePlaceholder.IsVisible = false;

                    GigTonightDay.IsVisible = true;
                    GigTonightMonth.IsVisible = true;
                    GigTonightName.IsVisible = true;
                    GigTonightTime.IsVisible = true;

                    // the first gig that is not created by user 220
                    string ignoreUserId = "220";
                    _gigTonight = _gigs.Where(x => x.comedy_club.created_user_id != ignoreUserId).FirstOrDefault();

                    // With no qualifying gig, the whole card is hidden before any label text is
                    // written.
                    if (_gigTonight == null)
                    {
                        GigTonight.IsVisible = false;
                        return;
                    }
                    else if (_gigTonight.date != DateTime.Now.ToString("yyyy-MM-dd"))
                    {
                        // Dates are compared as "yyyy-MM-dd" strings with local today. If the
                        // first qualifying gig in `_gigs` is not today, the pick falls back to the
                        // first qualifying gig in `_upcomingGigs`.
                        _gigTonight = _upcomingGigs.Where(x => x.comedy_club.created_user_id != ignoreUserId).FirstOrDefault();
                        if (_gigTonight == null)
                        {
                            GigTonight.IsVisible = false;
                            return;
                        }
                        if (_gigTonight.date != DateTime.Now.ToString("yyyy-MM-dd"))
                        {
                            // The heading changes only for a fallback gig that is not today.
                            // Matching month numbers give the weekday alone, such as "Friday";
                            // otherwise the day and month are added, such as "Friday 14 March".
                            if (Convert.ToDateTime(_gigTonight.date).ToString("MM") == DateTime.Now.ToString("MM"))
                            {
                                GigTonightLabel.Text = Convert.ToDateTime(_gigTonight.date).ToString("dddd");
                            }
                            else
                            {
                                GigTonightLabel.Text = Convert.ToDateTime(_gigTonight.date).ToString("dddd dd MMMM");
                            }
                        }
                    }

                    GigTonightImage.Source = _gigTonight.image_medium;
                    // A gig on the 7th of March shows "07" and "Mar".
                    GigTonightDay.Text = Convert.ToDateTime(_gigTonight.date).ToString("dd");
                    GigTonightMonth.Text = Convert.ToDateTime(_gigTonight.date).ToString("MMM");
                    GigTonightName.Text = _gigTonight.name;
                    GigTonightTime.Text = _gigTonight.start_time + " - " + _gigTonight.end_time;
                }
                else
                {
                    // Clearing the source stops an earlier gig's image from staying visible behind
                    // the placeholders.
                    GigTonightImage.Source = "";

                    GigTonightDayPlaceholder.IsVisible = true;
                    GigTonightMonthPlaceholder.IsVisible = true;
                    GigTonightNamePlaceholder.IsVisible = true;
                    GigTonightTimePlaceholder.IsVisible = true;

                    GigTonightDay.IsVisible = false;
                    GigTonightMonth.IsVisible = false;
                    GigTonightName.IsVisible = false;
                    GigTonightTime.IsVisible = false;
                }
            }
            catch (Exception)
            {

            }
        }
    }
}
