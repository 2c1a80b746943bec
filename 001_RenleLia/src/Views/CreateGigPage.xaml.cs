/*
 * Collects the gig's club, name, description, dates and optional image. Each date is checked and
 * formatted as it is added. Next validates the fields in a fixed order, showing the first problem
 * only. It then hands the details, the date list and the image to CreateSpotPage.
 */
using System;
using System.Collections.ObjectModel;
using RenleLia.Models;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenleLia.Views
{
    /// <summary>
    /// The first step of creating a gig: the club, name, description, one or more dates and an
    /// optional image. Next goes on to the spots (CreateSpotPage), then tickets and the summary,
    /// which creates one gig per date.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreateGigPage : ContentPage
    {
        /// <summary>
        /// Shared with GigDates through its BindingContext, so each addDate shows up in the list as
        /// it is made. The same collection is passed on to the next step.
        /// </summary>
        ObservableCollection<GigDateTime> _gigDateTimes = new ObservableCollection<GigDateTime>();
        /// <summary>
        /// Null until a photo is picked; it is passed on even when null, since the image is
        /// optional.
        /// </summary>
        MediaFile _gigImage;

        public CreateGigPage(ObservableCollection<ComedyClub> comedyClubs)
        {
            InitializeComponent();
            ComedyClubPicker.ItemsSource = comedyClubs;
            // Preselects the first club; with no clubs the picker stays empty and Next reports it.
            if (comedyClubs.Count > 0)
            {
                ComedyClubPicker.SelectedIndex = 0;
            }
            GigDates.BindingContext = _gigDateTimes;
        }

        public async void addDate(object sender, EventArgs e)
        {
            // Only times are compared, so a gig cannot run past midnight: 22:00 to 01:00 fails
            // because 01:00 <= 22:00.
            if (EndTime.Time <= StartTime.Time)
            {
                await DisplayAlert("Oops", "The gig must end after it starts", "Ok");
                return;
            }
            // Stored as text for the API: for example 14 March 2025, 19:30 to 21:00 becomes
            // "2025-03-14", "19:30:00" and "21:00:00".
            _gigDateTimes.Add(new GigDateTime
            {
                GigDate = Date.Date.ToString("yyyy-MM-dd"),
                StartTime = StartTime.Time.ToString(@"hh\:mm\:ss"),
                EndTime = EndTime.Time.ToString(@"hh\:mm\:ss")
            });
        }

        public async void AddGigImage(object sender, EventArgs e)
        {
            // The media plugin must be initialised before PickPhotoAsync.
            await CrossMedia.Current.Initialize();
            var file = await CrossMedia.Current.PickPhotoAsync();
            // A cancelled pick keeps any earlier image and preview.
            if (file == null)
                return;
            _gigImage = file;
            // The lambda reopens the file's stream each time the image source asks for it.
            GigImagePreview.Source = ImageSource.FromStream(() => _gigImage.GetStream());
            GigImagePreview.IsVisible = true;
        }

        public async void goToCreateSpots(object sender, EventArgs e)
        {
            var comedyClub = ComedyClubPicker.SelectedItem as ComedyClub;
            // Checks run in this order, and only the first failing one is shown.
            if (comedyClub == null)
            {
                await DisplayAlert("Oops", "Please choose a comedy club", "Ok");
            }
            else if (string.IsNullOrWhiteSpace(Name.Text))
            {
                await DisplayAlert("Oops", "Please enter the name of your gig", "Ok");
            }
            else if (string.IsNullOrWhiteSpace(GigDescription.Text))
            {
                await DisplayAlert("Oops", "Please enter a description of your gig", "Ok");
            }
            else if (_gigDateTimes.Count == 0)
            {
                await DisplayAlert("Oops", "Please add at least one date", "Ok");
            }
            else
            {
                var createGigDetails = new CreateGigDetails
                {
                    name = Name.Text,
                    comedy_club_id = comedyClub.id.ToString(),
                    description = GigDescription.Text
                };
                // The club id goes both as an int and as text inside createGigDetails.
                await Navigation.PushAsync(new CreateSpotPage(comedyClub, comedyClub.id, createGigDetails, _gigDateTimes, _gigImage));
            }
        }
    }
}
