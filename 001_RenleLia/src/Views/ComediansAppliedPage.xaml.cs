using System;
using System.Collections.ObjectModel;
using RenleLia.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenleLia.Views
{
    /// <summary>
    /// The organiser's list of the comedians who applied for a gig, with where each application
    /// stands. Tapping one opens their profile.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ComediansAppliedPage : StackLayout
    {
        public ComediansAppliedPage(Gig gig, ObservableCollection<UsersApplied> comedians)
        {
            InitializeComponent();
            ComediansList.ItemsSource = comedians;
            NoComedians.IsVisible = comedians == null || comedians.Count == 0;
        }

        public async void ComediansList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem is UsersApplied applicant)
            {
                ComediansList.SelectedItem = null;
                await Navigation.PushModalAsync(new ComedianProfilePage(applicant.comedian));
            }
        }
    }
}
