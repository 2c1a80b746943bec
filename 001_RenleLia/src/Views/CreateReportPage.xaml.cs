/*
 * Runs a modal page for reporting a post. Tapping one of seven reason buttons highlights it and
 * stores a numeric reason code in _reportType, and typing a description updates a
 * remaining-character counter. Submitting checks that a reason was picked, sends the post id,
 * reason code and description through the SDK service, then shows an alert and closes the modal on
 * success. _reportType starts at 0, and validation reads 0 as no reason chosen.
 */
using RenleLia.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RenleLia.Services;

namespace RenleLia.Views
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreateReportPage : ContentPage
    {

        Post _post;
        /// <summary>
        /// 0 means no reason picked yet; handleReportType sets 1 to 7 from the pressed button's
        /// text.
        /// </summary>
        int _reportType;
        /// <summary>
        /// Resolved through DependencyService once, when the page is constructed.
        /// </summary>
        ISDKInterface _sdk = DependencyService.Get<ISDKInterface>();

        public CreateReportPage(Post post)
        {
            InitializeComponent();
            _post = post;
            // The post becomes the binding context, so XAML bindings on this page read the post's
            // properties.
            BindingContext = _post;
        }

        public async void handleReportType(object sender, System.EventArgs e)
        {
            // Resetting every button first leaves only the pressed one filled, so a reason picked
            // earlier loses its highlight.
            resetReportButtons();
            Button buttonPressed = (Button)sender;
            buttonPressed.BackgroundColor = Color.FromHex("#ff7a1d");
            buttonPressed.BorderColor = Color.FromHex("#ff7a1d");
            buttonPressed.TextColor = Color.FromHex("#FFFFFF");

            // The code is chosen by exact button text, e.g. "Spam" gives 2; a text matching none
            // of these leaves _reportType at its previous value.
            if (buttonPressed.Text == "Offensive")
            {
                _reportType = 1;
            }
            if (buttonPressed.Text == "Spam")
            {
                _reportType = 2;
            }
            if (buttonPressed.Text == "Sexually Inappropriate")
            {
                _reportType = 3;
            }
            if (buttonPressed.Text == "Scam or Misleading")
            {
                _reportType = 4;
            }
            if (buttonPressed.Text == "Violent Content")
            {
                _reportType = 5;
            }
            if (buttonPressed.Text == "Political")
            {
                _reportType = 6;
            }
            if (buttonPressed.Text == "Violates my intellectual property rights")
            {
                _reportType = 7;
            }
        }

        /// <summary>
        /// Returns all seven reason buttons to the unselected look: transparent fill with orange
        /// border and text.
        /// </summary>
        public async void resetReportButtons()
        {
            Offensive.BackgroundColor = Color.Transparent;
            Offensive.BorderColor = Color.FromHex("#ff7a1d");
            Offensive.TextColor = Color.FromHex("#ff7a1d");

            Spam.BackgroundColor = Color.Transparent;
            Spam.BorderColor = Color.FromHex("#ff7a1d");
            Spam.TextColor = Color.FromHex("#ff7a1d");

            SexuallyInappropriate.BackgroundColor = Color.Transparent;
            SexuallyInappropriate.BorderColor = Color.FromHex("#ff7a1d");
            SexuallyInappropriate.TextColor = Color.FromHex("#ff7a1d");

            ScamOrMisleading.BackgroundColor = Color.Transparent;
            ScamOrMisleading.BorderColor = Color.FromHex("#ff7a1d");
            ScamOrMisleading.TextColor = Color.FromHex("#ff7a1d");

            ViolentContent.BackgroundColor = Color.Transparent;
            ViolentContent.BorderColor = Color.FromHex("#ff7a1d");
            ViolentContent.TextColor = Color.FromHex("#ff7a1d");

            Political.BackgroundColor = Color.Transparent;
            Political.BorderColor = Color.FromHex("#ff7a1d");
            Political.TextColor = Color.FromHex("#ff7a1d");

            ViolatesMyIntellectualPropertyRights.BackgroundColor = Color.Transparent;
            ViolatesMyIntellectualPropertyRights.BorderColor = Color.FromHex("#ff7a1d");
            ViolatesMyIntellectualPropertyRights.TextColor = Color.FromHex("#ff7a1d");

        }

        public async void updateCharacterCounter(object sender, TextChangedEventArgs e)
        {
            // The limit is 300, so 285 typed characters give 15 left.
            int charactersLeft = 300 - ReportDescriptionText.Text.Length;
            ReportDescriptionTextCharacterCount.Text = charactersLeft.ToString();

            // 1 to 20 left shows orange text, exactly 0 shows white text on a red frame, and
            // anything else, including more than 300 typed, uses the default dark text.
            if (charactersLeft <= 20 && charactersLeft > 0)
            {
                ReportDescriptionTextCharacterCount.TextColor = Color.FromHex("#e67e22");
                ReportDescriptionTextCharacterCountLeft.TextColor = Color.FromHex("#e67e22");
                ReportDescriptionTextCharacterCountFrame.BackgroundColor = Color.Transparent;
            }
            else if(charactersLeft == 0)
            {
                ReportDescriptionTextCharacterCount.TextColor = Color.FromHex("#FFFFFF");
                ReportDescriptionTextCharacterCountLeft.TextColor = Color.FromHex("#FFFFFF");
                ReportDescriptionTextCharacterCountFrame.BackgroundColor = Color.FromHex("#e74c3c");
            }
            else
            {
                ReportDescriptionTextCharacterCount.TextColor = Color.FromHex("#3C453F");
                ReportDescriptionTextCharacterCountLeft.TextColor = Color.FromHex("#3C453F");
                ReportDescriptionTextCharacterCountFrame.BackgroundColor = Color.Transparent;
            }
        }

        public async void submitReport(object sender, System.EventArgs e)
        {
            // validateFormFields shows its own alert, so this only has to stop.
            if (!validateFormFields())
            {
                return;
            }

            // The submit button is hidden and the progress frame shown while the report is sent.
            submitReportButton.IsVisible = false;
            reportingFrame.IsVisible = true;

            var reportResult = _sdk.reportPost(_post.Id, _reportType, ReportDescriptionText.Text);

            // Only this exact message counts as success; any other message goes to the failure
            // branch.
            if (reportResult.Result.Message == "New report created")
            {
                // Display the result
                submitReportButton.IsVisible = true;
                reportingFrame.IsVisible = false;

                await DisplayAlert("Reported", "Your report has been submitted to our team.", "Ok");
                // The page closes only after the user dismisses the alert.
                await Navigation.PopModalAsync();
            }
            else
            {
                // On failure the page stays open with the button back, so the user can submit
                // again.
                submitReportButton.IsVisible = true;
                reportingFrame.IsVisible = false;

                await DisplayAlert("Oops", "Something went wrong creating your report.", "Ok");
            }
        }

        public bool validateFormFields()
        {
            if (_reportType == 0)
            {
                // The alert is not awaited, so false is returned while it is still showing.
                DisplayAlert("Oops", "Please set a reason for your report.", "Ok");
                return false;
            }

            return true;
        }

        public async void handleCancel(object sender, System.EventArgs e)
        {
            // Closes the page without sending anything.
            await Navigation.PopModalAsync();
        }
    }
}
