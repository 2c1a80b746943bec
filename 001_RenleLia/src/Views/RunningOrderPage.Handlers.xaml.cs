using System;
using RenleLia.Effects;
using RenleLia.Models;
using RenleLia.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenleLia.Views
{
    public partial class RunningOrderPage
    {
        private ISDKInterface _sdk = DependencyService.Get<ISDKInterface>();
        private Gig _gig;

        /// <summary>
        /// The running order of a gig, section by section. Opened modally from GigPage.
        /// </summary>
        public RunningOrderPage(Gig gig) : this()
        {
            _gig = gig;
            loadRunningOrder();
        }

        private void loadRunningOrder()
        {
            var firstSection = _sdk.createRunningOrder(_gig.id, 1);
            // The organiser's first look makes the order from the comedians on the bill.
            if (_gig.isGigOwnedByUserOrAdmin && firstSection.Count == 0)
            {
                _sdk.createRunningOrder(_gig.id);
                firstSection = _sdk.createRunningOrder(_gig.id, 1);
            }
            FirstSectionResults.ItemsSource = firstSection;
            var secondSection = _sdk.createRunningOrder(_gig.id, 2);
            SecondSectionResults.ItemsSource = secondSection;
            // The second section's list, hidden as built, shows once it has comedians.
            SecondSectionResults.IsVisible = secondSection.Count > 0;
        }

        /// <summary>
        /// Edit lets the rows be dragged into a new order; tapping again (Done) ends it.
        /// </summary>
        public void editButtonClicked(object sender, EventArgs e)
        {
            bool sortable = !Sorting.GetIsSortable(FirstSectionResults);
            Sorting.SetIsSortable(FirstSectionResults, sortable);
            Sorting.SetIsSortable(SecondSectionResults, sortable);
            EditButton.Text = sortable ? "Done" : "Edit";
        }

        public async void CloseRunningOrder(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }

        public void RunningOrderList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }

        public void RefreshNotifications(object sender, EventArgs e)
        {
            loadRunningOrder();
            ((ListView)sender).IsRefreshing = false;
        }
    }
}
