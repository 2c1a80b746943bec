/*
 * Tracks which festival dates the user picks by letting them tap date tiles on and off. Each tap
 * handler passes its own frame, two labels and a fixed date string to ToggleDate. ToggleDate
 * checks the shared _selectedDates collection: an absent date is added and its tile recoloured as
 * selected, while a present date is removed and its tile given the unselected colours for the
 * device's light or dark theme. The constructor builds the XAML controls the handlers refer to and
 * binds a new view model as the page's binding context.
 */
using RenleLia.Custom;
using RenleLia.Data;
using RenleLia.Enums;
using RenleLia.Exceptions;
using RenleLia.Models;
using RenleLia.ViewModels.ComedyFestival;
using Octane.Xamarin.Forms.VideoPlayer;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenleLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [XamlFilePath("Views/ComedyFestival/ComedyFestivalRegistrationPage.xaml")]
    public partial class ComedyFestivalRegistrationPage : ContentPage
    {
        /// <summary>
        /// Created once in the constructor and never reassigned, since the property has only a
        /// getter.
        /// </summary>
        public ComedyFestivalRegistrationViewModel Model { get; }

        public ComedyFestivalRegistrationPage()
        {
            // Must run first so that named controls such as Fri14Frame exist before any tap
            // handler touches them.
            InitializeComponent();

            Model = new ComedyFestivalRegistrationViewModel();
            BindingContext = Model;
        }

        /// <summary>
        /// Whether the date is already in _selectedDates decides which way it toggles, so tile
        /// colours and the collection stay in step. For example, tapping the Mon 10 tile twice adds
        /// "10/07/2023" and then removes it, leaving the tile in its unselected colours.
        /// </summary>
        private void ToggleDate(Frame frame, Label label1, Label label2, string date)
        {
            if (!_selectedDates.Contains(date))
            {
                frame.BackgroundColor = Color.FromHex("#ff7a1d");
                label1.TextColor = Color.FromHex("#ffffff");
                label2.TextColor = Color.FromHex("#ffffff");
                _selectedDates.Add(date);
            }
            else
            {
                // The unselected colours follow the theme in effect at the moment of the tap.
                if (AppInfo.RequestedTheme == AppTheme.Dark)
                {
                    frame.BackgroundColor = Color.FromHex("#303236");
                    label1.TextColor = Color.FromHex("#ffffff");
                    label2.TextColor = Color.FromHex("#ffffff");
                }
                else
                {
                    frame.BackgroundColor = Color.FromHex("#ffffff");
                    label1.TextColor = Color.FromHex("#000000");
                    label2.TextColor = Color.FromHex("#000000");
                }
                _selectedDates.Remove(date);
            }
        }

        private async void Fri14Tapped(object sender, EventArgs e)
        {
            try
            {
                // The date text itself is the key in _selectedDates, so every handler must write
                // its date in the same day/month/year form to be matched on a second tap.
                ToggleDate(Fri14Frame, Fri14Label1, Fri14Label2, "14/07/2023");
            }
            catch (Exception)
            {
            }
        }

        private async void Mon10Tapped(object sender, EventArgs e)
        {
            try
            {
                ToggleDate(Mon10Frame, Mon10Label1, Mon10Label2, "10/07/2023");
            }
            catch (Exception)
            {
            }
        }

        private async void Mon17Tapped(object sender, EventArgs e)
        {
            try
            {
                ToggleDate(Mon17Frame, Mon17Label1, Mon17Label2, "17/07/2023");
            }
            catch (Exception)
            {
            }
        }

        private async void Sat15Tapped(object sender, EventArgs e)
        {
            try
            {
                ToggleDate(Sat15Frame, Sat15Label1, Sat15Label2, "15/07/2023");
            }
            catch (Exception)
            {
            }
        }

        private async void Sun16Tapped(object sender, EventArgs e)
        {
            try
            {
                ToggleDate(Sun16Frame, Sun16Label1, Sun16Label2, "16/07/2023");
            }
            catch (Exception)
            {
            }
        }

        private async void Thu13Tapped(object sender, EventArgs e)
        {
            try
            {
                // Handlers sit out of calendar order, and no 12/07 tile is handled here.
                ToggleDate(Thu13Frame, Thu13Label1, Thu13Label2, "13/07/2023");
            }
            catch (Exception)
            {
            }
        }

        private async void Tue11Tapped(object sender, EventArgs e)
        {
            try
            {
                ToggleDate(Tue11Frame, Tue11Label1, Tue11Label2, "11/07/2023");
            }
            catch (Exception)
            {
            }
        }

        private async void Tue18Tapped(object sender, EventArgs e)
        {
            try
            {
                ToggleDate(Tue18Frame, Tue18Label1, Tue18Label2, "18/07/2023");
            }
            catch (Exception)
            {
            }
        }
    }
}
