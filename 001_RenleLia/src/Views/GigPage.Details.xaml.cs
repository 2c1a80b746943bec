/*
 * Fills the gig details page from the Gig passed to the constructor. The constructor sets the ad
 * unit, then calls each setup step in turn without awaiting it. GetGig, CheckComedyClub and
 * CheckTickets contain no await, so they finish before the constructor returns. Every step wraps
 * its work in a catch-all, so a missing nested object stops that step partway and leaves its later
 * fields unset. Owner controls follow the gig's ownership flag, and only owners go on to load
 * applicants and build tabs.
 */
using RenleLia.Models;
using System;
using System.Collections.ObjectModel;
using RenleLia.Services;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace RenleLia.Views
{
    public partial class GigPage : ContentPage
    {
        private Gig _gig;
        private ISDKInterface _sdk = DependencyService.Get<ISDKInterface>();
        private ObservableCollection<UsersApplied> _comedians = new ObservableCollection<UsersApplied>();
        private bool _applied;
        private bool _withdrawn;
        private bool _confirmed;
        private bool _launchedAsModal;
        private bool _isNotFirstView;
        private string _savedBringerName;

        /// <summary>
        /// Shows the gig. No caller's first argument is read here; launchedAsModal says whether
        /// the page was pushed modally, so the back button closes it the same way.
        /// </summary>
        public GigPage(bool fromList, Gig gig, bool launchedAsModal = false)
        {
            InitializeComponent();
            _gig = gig;
            _launchedAsModal = launchedAsModal;

            // Any platform other than iOS or Android leaves AdUnitId as it was.
            if (Device.RuntimePlatform == Device.iOS)
            {
                adSection.AdUnitId = Global.iosAdId;
            }
            else if (Device.RuntimePlatform == Device.Android)
            {
                adSection.AdUnitId = Global.androidAdId;
            }

            GetGig(_gig);
            CheckComedyClub(_gig);
            CheckTickets();
            getSpots();
            showOwnerTools();
        }

        /// <summary>
        /// The organiser (the gig's creator or a club admin) can edit and cancel the gig and sees
        /// who applied.
        /// </summary>
        private async void showOwnerTools()
        {
            bool isOwner = false;
            try
            {
                // If reading the flag throws, isOwner stays false and every owner control stays
                // hidden.
                isOwner = _gig.isGigOwnedByUserOrAdmin;
            }
            catch (Exception)
            {
            }
            EditGigButton.IsVisible = isOwner;
            // An owner of a gig that is already cancelled keeps the edit button but loses the
            // cancel button.
            CancelGigButton.IsVisible = isOwner && !_gig.isGigCancelled;
            if (isOwner)
            {
                // buildTabs is called only after getAppliedComedians has completed.
                await getAppliedComedians();
                buildTabs();
            }
        }

        /// <summary>
        /// The club tile of the details tab.
        /// </summary>
        private Task buildPubTile(Gig gig)
        {
            // Returns the club step's task directly, so a caller can await the same fill.
            return GetComedyClub(gig);
        }

        public async void goToRunningOrder(object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(new RunningOrderPage(_gig));
        }

        private async Task GetGig(Gig gig)
        {
            #region try
            try
            {
                EventImage.Source = gig.image_medium;
                TitleLabel.Text = gig.name;
                DateLabel.Text = gig.formattedDate;
                TimeLabel.Text = gig.start_time + " - " + gig.end_time;
                // If comedy_club is null this line throws, so title, date and time are already set
                // but address, description and MC stay unset.
                Sl1Label.Text = gig.comedy_club.sl1 ?? "";
                AddressLabel.Text = gig.comedy_club.sl2 + ", " + gig.comedy_club.city + ", " + gig.comedy_club.county;
                DescriptionLabel.Text = gig.description;
                MCLabel.Text = "MC: " + gig.mc;
            }
            #endregion
            #region catch
            catch (Exception ex)
            {

            }
            #endregion
        }

        private async Task GetComedyClub(Gig gig)
        {
            #region try
            try
            {
                ComedyClubName.Text = gig.comedy_club.name;
                ComedyClubCover.Source = gig.comedy_club.logo;
                ComedyClubCity.Text = gig.comedy_club.city;
            }
            #endregion
            #region catch
            catch (Exception ex)
            {

            }
            #endregion
        }

        private async void CheckComedyClub(Gig gig)
        {
            #region try
            try
            {
                // A null comedy_club throws here before any stack is changed.
                if (String.IsNullOrEmpty(gig.comedy_club.sl1))
                {
                    AddressStack.IsVisible = false;
                }
                if (String.IsNullOrEmpty(gig.date))
                {
                    DateTimeStack.IsVisible = false;
                }
                // A non-empty cancellation date swaps the spots view for the cancelled label, and
                // the else branch sets the reverse, so the two never show together.
                if (!String.IsNullOrEmpty(gig.date_cancelled))
                {
                    Spots.IsVisible = false;
                    GigCancelledLabel.IsVisible = true;
                }
                else
                {
                    Spots.IsVisible = true;
                    GigCancelledLabel.IsVisible = false;
                }

            }
            #endregion
            #region catch
            catch (Exception ex)
            {

            }
            #endregion
        }

        private async Task CheckTickets()
        {
            #region try
            try
            {
                // FirstOrDefault gives null on an empty list, so the next line throws and the
                // ticket stack is never shown; a null tickets list throws here as well.
                var firstTicket = _gig.tickets.FirstOrDefault();

                // The 0.00 format always prints two decimals, so a price of 7.5 shows as £7.50,
                // with the decimal separator taken from the current culture.
                FirstTicketPrice.Text = "£" + String.Format("{0:0.00}", firstTicket.Price);
                FirstTicketTitle.Text = firstTicket.TicketTitle;

                TicketButtonStack.IsVisible = true;
            }
            #endregion
            #region catch
            catch (Exception ex)
            {

            }
            #endregion
        }
    }
}
