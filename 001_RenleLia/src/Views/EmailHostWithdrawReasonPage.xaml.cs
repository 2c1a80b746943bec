/*
 * Lets a user who is withdrawing from a gig write a reason and send it by SMTP, with a live count
 * of remaining characters. The constructor stores the gig, whose club email and name fill the
 * message. SendEmail runs only after validateFormFields accepts the text, and
 * updateCharacterCounter restyles the counter and the send button on each text change. The user's
 * details come from GlobalUser, and the SMTP host and port come from stored preferences with
 * fallback defaults.
 */
using System;
using RenleLia.Models;
using System.Net;
using System.Net.Mail;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using System.Threading.Tasks;


namespace RenleLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EmailHostWithdrawReasonPage : ContentPage
    {
        /// <summary>
        /// The gig being withdrawn from; SendEmail reads it for the addresses, the subject and the
        /// failure alert.
        /// </summary>
        Gig _gig;

        public EmailHostWithdrawReasonPage(Gig gig)
        {
            InitializeComponent();
            _gig = gig;
        }

        /// <summary>
        /// Button handler that does nothing beyond the validation alert when the text is rejected.
        /// After a send attempt, successful or not, it pops the modal page; any exception thrown
        /// while building the message is swallowed and the page stays open.
        /// </summary>
        async public void SendEmail(System.Object sender, System.EventArgs e)
        {
            if (validateFormFields()) 
            {
                SendEmailButton.Text = "Sending...";
                // Pauses half a second after relabelling the button, before the Send call, which
                // blocks until it completes.
                await Task.Delay(500);

                try 
                {
                    //Send email fo gig hosts
                    SmtpClient smtpClient = new SmtpClient(Preferences.Get("env_smtp_host", "smtp.mailhost.example"));
                    smtpClient.EnableSsl = true;
                    // Falls back to port 25 when no preference is stored.
                    smtpClient.Port = Preferences.Get("env_smtp_port", 25);

                    MailAddress to = new MailAddress(GlobalUser.Email, GlobalUser.FirstName + " " + GlobalUser.LastName);
                    MailAddress from = new MailAddress(_gig.comedy_club.email, _gig.name);
                    // MailMessage takes the sender first, so the user's address becomes the From
                    // and the club's email the To.
                    MailMessage message = new MailMessage(to, from);

                    message.Subject = GlobalUser.FirstName + " " + GlobalUser.LastName  + " Reason For Withdrawing From " + _gig.name + " on " + _gig.formattedDate;
                    message.Body = EmailBody.Text;

                    MailAddress devMail = new MailAddress("devteam@mailhost.example");
                    //Copy all support and complaints to Dev team
                    message.Bcc.Add(devMail);

                    smtpClient.Credentials = new NetworkCredential("noreply@mailhost.example", "SMTP_PASSWORD");
                    // A failed send only shows an alert, which says the user was withdrawn anyway,
                    // and then closes the page just as a successful send does.
                    try {
                        smtpClient.Send(message);
                        await Navigation.PopModalAsync();
                    }
                    catch (Exception error) {
                        await DisplayAlert("Oops", "We were unable to send you message to " + _gig.comedy_club.name + " but we have withdrawn you.", "Ok");
                        await Navigation.PopModalAsync(); 
                    }

                } 
                catch (FeatureNotSupportedException fbsEx) 
                {                  
                }
                catch (Exception ex) 
                {
                }
            }

            
        }


        public bool validateFormFields() 
        {
            if (EmailBody.Text == "" || EmailBody.Text == null) 
            {
                //Empty field, show error
                DisplayAlert("Oops", "Your message cannot be empty", "Ok");
                return false;
            }
            else 
            {
                if (EmailBody.Text.Length <= 8) 
                {
                    DisplayAlert("Oops", "You must write a valid message to the promoter.", "Ok");
                    return false;
                }
                return true;
            }
        }


        async public void updateCharacterCounter(System.Object sender, TextChangedEventArgs e)
        {
            // Remaining characters out of 500. For example, 490 typed gives 10, which falls in the
            // warning band of 1 to 20. A negative count takes the final branch with the normal
            // colours.
            int validCharacterCount = 500 - EmailBody.Text.Length;
            PostTextCharacterCount.Text = validCharacterCount.ToString();

            if (validCharacterCount <= 20 && validCharacterCount > 0) 
            {
                //User has nearly reached its character limit.
                PostTextCharacterCount.TextColor = Color.FromHex("#e67e22");
                PostTextCharacterCountLeft.TextColor = Color.FromHex("#e67e22");
                PostTextCharacterCountFrame.BackgroundColor = Color.Transparent;
            }
            else if (validCharacterCount == 0) 
            {
                //User has finished writing his/her post, limit reached.
                PostTextCharacterCount.TextColor = Color.FromHex("#FFFFFF");
                PostTextCharacterCountLeft.TextColor = Color.FromHex("#FFFFFF");
                PostTextCharacterCountFrame.BackgroundColor = Color.FromHex("#e74c3c");
            }
            else 
            {
                //User is normal state. Neither over the limit nor close.
                PostTextCharacterCount.TextColor = Color.FromHex("#3C453F");
                PostTextCharacterCountLeft.TextColor = Color.FromHex("#3C453F");
                PostTextCharacterCountFrame.BackgroundColor = Color.Transparent;
            }

            // Any typed text (a count below 500) shows the button fully opaque; an empty box dims
            // it.
            if (validCharacterCount < 500) 
            {
                SendEmailButton.Opacity = 1;
                SendEmailButton.BackgroundColor = Color.FromHex("#ff7a1d");
            }
            else
            {
                SendEmailButton.Opacity = 0.7;
                SendEmailButton.BackgroundColor = Color.FromHex("#faa569");
            }
        }
    }
}
