using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using RenleLia.Models;
using RenleLia.Services;

namespace RenleLia.Views
{
    public partial class CreateComedianBanPage : ContentPage
    {
        /// <summary>
        /// Set once by the constructor, these two objects provide the ids sent to the SDK when the
        /// ban is submitted.
        /// </summary>
        private User _comedian;
        private ComedyClub _comedyClub;
        /// <summary>
        /// Both date properties hold dates as yyyy-MM-dd strings. FromDate starts as today, while
        /// ToDate stays unset until setToDate runs.
        /// </summary>
        public string ToDate { get; set; }
        public string FromDate { get; set; } = DateTime.Now.ToString("yyyy-MM-dd");
        /// <summary>
        /// Either date handler sets this to true; nothing in this page reads it.
        /// </summary>
        public bool HasFilterChanged { get; set; } = false;
        /// <summary>
        /// This flag is flipped on each toggle event rather than read from the switch, and it is
        /// sent to the SDK as the permanent-ban flag.
        /// </summary>
        private bool permanentToggled = false;
        ISDKInterface _sdk = DependencyService.Get<ISDKInterface>();

        public CreateComedianBanPage(User comedian, ComedyClub comedyClub)
        {
            InitializeComponent();
            _comedian = comedian;
            _comedyClub = comedyClub;
            BanSummary.Text = $"You are configuring a comedy club ban for {comedian.FirstName} {comedian.LastName}";
            // The pickers open on today and three months later, but the date strings only change
            // through the picker handlers.
            DateFromPicker.Date = DateTime.Now;
            DateToPicker.Date = DateTime.Now.AddMonths(3);
        }

        /// <summary>
        /// This button handler submits the page's current field state through addComedianBan.
        /// </summary>
        public async void startCreateComedianBan(object sender, EventArgs e)
        {
            await addComedianBan(_comedian, _comedyClub, FromDate, ToDate, permanentToggled, ReasonForBanEntry.Text);
        }

        public async Task addComedianBan(User comedian, ComedyClub comedyClub, string blockedFrom, string blockedTo, bool permanentBlock, string reasonForBlock)
        {
            try
            {
                // Validation runs first, so nothing is sent to the SDK when the reason is missing.
                if(validateFormFields())
                {
                    bool isSuccessfulBan = await _sdk.addComedianBan(comedian.Id.ToString(), comedyClub.id.ToString(), blockedFrom, blockedTo, permanentBlock, reasonForBlock);
                    if (isSuccessfulBan)
                    {
                        // On success, the page just below this one is removed and then this page
                        // is popped. With a stack [A, B, this], B is removed and the user lands on
                        // A.
                        Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                        await Navigation.PopAsync();
                    }
                    else
                    {
                        await DisplayAlert("Oops!", "Comedian could not be banned.", "Ok");
                    }
                }
            }
            catch (Exception error)
            {
                // Any exception, including one thrown by the SDK call, is shown to the user as the
                // full exception text.
                await DisplayAlert("Oops!", error.ToString(), "Ok");
            }
        }

        public bool validateFormFields()
        {
            // An empty or null reason blocks submission; whitespace-only text passes.
            if (ReasonForBanEntry.Text == "" || ReasonForBanEntry.Text == null)
            {
                DisplayAlert("Oops", "Please enter the reason for banning this comedian.", "Ok");
                return false;
            }
            else
            {
                return true;
            }
        }

        public async void setFromDate(object sender, DateChangedEventArgs e)
        {
            // The picker's date is stored in the same string format the SDK call receives.
            FromDate = DateFromPicker.Date.ToString("yyyy-MM-dd");
            HasFilterChanged = true;
        }

        public async void setToDate(object sender, DateChangedEventArgs e)
        {
            ToDate = DateToPicker.Date.ToString("yyyy-MM-dd");
            HasFilterChanged = true;
        }

        public async void togglePermanent(object sender, ToggledEventArgs e)
        {
            // Each event inverts the flag. When the ban is permanent, the date labels and pickers
            // are hidden, but FromDate and ToDate are still passed unchanged.
            if(permanentToggled == true)
            {
                permanentToggled = false;
                BannedFromLabel.IsVisible = true;
                DateFromPicker.IsVisible = true;
                BannedToLabel.IsVisible = true;
                DateToPicker.IsVisible = true;
            }
            else
            {
                permanentToggled = true;
                BannedFromLabel.IsVisible = false;
                DateFromPicker.IsVisible = false;
                BannedToLabel.IsVisible = false;
                DateToPicker.IsVisible = false;
            }
        }
        public async void updateCharacterCounter(object sender, TextChangedEventArgs e)
        {
            // This counts down from a 300-character limit. For example, 285 characters gives 15,
            // which falls in the warning range below.
            var counter = 300 - ReasonForBanEntry.Text.Length;
            BioCharacterCount.Text = counter.ToString();

            // With 1 to 20 characters left, the counter gets the warning colour. At exactly 0 the
            // frame is highlighted. Any other count, including a negative one, uses the default
            // style.
            if(counter <= 20 && counter > 0)
            {
                BioCharacterCount.TextColor = Color.FromHex("#e67e22");
                BioCharacterCountLeft.TextColor = Color.FromHex("#e67e22");
                BioCharacterCountFrame.BackgroundColor = Color.Transparent;
            }
            else if(counter == 0)
            {
                BioCharacterCount.TextColor = Color.FromHex("#FFFFFF");
                BioCharacterCountLeft.TextColor = Color.FromHex("#FFFFFF");
                BioCharacterCountFrame.BackgroundColor = Color.FromHex("#e74c3c");
            }
            else
            {
                BioCharacterCount.TextColor = Color.FromHex("#3C453F");
                BioCharacterCountLeft.TextColor = Color.FromHex("#3C453F");
                BioCharacterCountFrame.BackgroundColor = Color.Transparent;
            }
        }
    }
}
