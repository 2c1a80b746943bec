/*
 * Handles taps on two date tiles of the registration page, each tap toggling one fixed date string
 * in the page's shared _selectedDates collection. Both handlers follow the same pattern: if the
 * date is not yet selected, it is added and its frame and two labels are highlighted. Otherwise
 * the date is removed and the tile's colours are reset according to the device theme. Any
 * exception in a handler is caught and ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using RenleLia.Models;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using RenleLia.RestApi;
using System.Net.Http;
using RenleLia.ContainerHelper;
using RenleLia.ViewModels;

namespace RenleLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ComedyFestivalRegistrationPage : ContentPage
    {
        /// <summary>
        /// Toggles the first date: a tap on an unselected tile selects it, and a tap on a selected
        /// tile deselects it.
        /// </summary>
        private async void OnWed12TapGestureRecognizerTapped(object sender, EventArgs e)
        {
            try
            {
                // A match count below one means the date is absent, so this tap selects it.
                if (_selectedDates.Where(x => x == "12/07/2023").Count() < 1)
                {
                    Wed12Frame.BackgroundColor = Color.FromHex("#ff7a1d");
                    Wed12Label1.TextColor = Color.FromHex("#ffffff");
                    Wed12Label2.TextColor = Color.FromHex("#ffffff");
                    _selectedDates.Add("12/07/2023");
                }
                else
                {
                    // The unselected look depends on the theme: dark grey with white text in dark
                    // mode, and white with black text otherwise.
                    if (AppInfo.RequestedTheme == AppTheme.Dark)
                    {
                        Wed12Frame.BackgroundColor = Color.FromHex("#303236");
                        Wed12Label1.TextColor = Color.FromHex("#ffffff");
                        Wed12Label2.TextColor = Color.FromHex("#ffffff");
                    }
                    else
                    {
                        Wed12Frame.BackgroundColor = Color.FromHex("#ffffff");
                        Wed12Label1.TextColor = Color.FromHex("#000000");
                        Wed12Label2.TextColor = Color.FromHex("#000000");
                    }
                    // Find returns the matching string, so Remove deletes one occurrence of this
                    // date.
                    _selectedDates.Remove(_selectedDates.Find(x => x == "12/07/2023"));
                }
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Same toggle as the first handler, applied to the second date and its own frame and
        /// labels.
        /// </summary>
        private async void OnWed19TapGestureRecognizerTapped(object sender, EventArgs e)
        {
            try
            {
                if (_selectedDates.Where(x => x == "19/07/2023").Count() < 1)
                {
                    Wed19Frame.BackgroundColor = Color.FromHex("#ff7a1d");
                    Wed19Label1.TextColor = Color.FromHex("#ffffff");
                    Wed19Label2.TextColor = Color.FromHex("#ffffff");
                    _selectedDates.Add("19/07/2023");
                }
                else
                {
                    if (AppInfo.RequestedTheme == AppTheme.Dark)
                    {
                        Wed19Frame.BackgroundColor = Color.FromHex("#303236");
                        Wed19Label1.TextColor = Color.FromHex("#ffffff");
                        Wed19Label2.TextColor = Color.FromHex("#ffffff");
                    }
                    else
                    {
                        Wed19Frame.BackgroundColor = Color.FromHex("#ffffff");
                        Wed19Label1.TextColor = Color.FromHex("#000000");
                        Wed19Label2.TextColor = Color.FromHex("#000000");
                    }
                    _selectedDates.Remove(_selectedDates.Find(x => x == "19/07/2023"));
                }
            }
            catch (Exception) { }
        }
    }
}
