using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using MvvmHelpers;
using RenleLia.Models;
using RenleLia.Services;
using Xamarin.Forms;

namespace RenleLia.ViewModels
{
    /// <summary>
    /// The user's gigs and which of them the page shows: "Upcoming" or "Past". OnChange is told
    /// whenever that choice changes.
    /// </summary>
    public class UsersGigsViewModel : BaseViewModel
    {
        ISDKInterface _sdk = DependencyService.Get<ISDKInterface>();
        string _status = "Upcoming";

        public Action<string> OnChange { get; set; }

        public ObservableCollection<Gig> Gigs { get; set; } = new ObservableCollection<Gig>();

        public string Status
        {
            get => _status;
            set
            {
                if (SetProperty(ref _status, value))
                {
                    OnChange?.Invoke(value);
                }
            }
        }

        /// <summary>
        /// Loads the user's gigs when none are held yet.
        /// </summary>
        public async Task OnAppearing()
        {
            if (Gigs.Count == 0)
            {
                await Reload();
            }
        }

        public async Task Reload()
        {
            Gigs = await _sdk.getGigsForUser();
            OnChange?.Invoke(Status);
        }
    }
}
