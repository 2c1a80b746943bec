/*
 * Runs a ticket checkout screen. The constructor fills the event and price labels from the values
 * it is given, then starts a customer-account lookup without waiting for it. As the card number is
 * typed, Convert sets a brand icon from prefix patterns. handlePayment checks the card, expiry and
 * CVC text, builds a Card and sends it with the gig and tickets through ISDKInterface. It then
 * chooses button feedback by matching substrings in Charge.Message, and any message it does not
 * recognise opens a modal ThreeDSecurePage. When the page reappears with _3dsPaymentStatus set,
 * OnAppearing finishes the same way as a direct success: it flags the PurchaseTicketPage and pops
 * this page.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using RenleLia.Models;
using RenleLia.Services;
using RenleLia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenleLia.Views
{
    [DesignTimeVisible(false)]
    public partial class CheckoutPage : ContentPage
    {
        /// <summary>
        /// Resolved once per page instance through DependencyService, and both the account lookup
        /// and the payment go through it.
        /// </summary>
        ISDKInterface _sdk = DependencyService.Get<ISDKInterface>();

        Gig _gig;
        /// <summary>
        /// Set asynchronously by getCustomerAccount, so it stays null until that call completes,
        /// and also if the call throws.
        /// </summary>
        StripeCustomerAccount _stripeCustomerAccount;
        /// <summary>
        /// Each pattern tests the dash-free number for a prefix and a minimum length: visaRegex
        /// needs a 4 followed by at least six digits, so "4111111" (seven digits) matches but
        /// "411111" does not.
        /// </summary>
        public static Regex visaRegex = new Regex("^4[0-9]{6,}$");
        public static Regex masterRegex =
            new Regex("^(?:5[1-5][0-9]{5,}|222[1-9][0-9]{3,}|22[3-9][0-9]{4,}|2[3-6][0-9]{5,}|27[01][0-9]{4,}|2720[0-9]{3,})$");
        public static Regex dinnersRegex = new Regex("^3(?:0[0-5]|[68][0-9])[0-9]{4,}$");
        public static Regex discoverRegex = new Regex("^6(?:011|5[0-9]{2})[0-9]{3,}$");
        public static Regex jcbRegex = new Regex("^(?:2131|1800|35[0-9]{3})[0-9]{3,}$");
        public static Regex amexRegex = new Regex("^3[47][0-9]{5,}$");
        float _total;
        int _ticketCount;
        List<Ticket> _purchaseTickets = new List<Ticket>();
        ThreeDSecurePage _threeDSecurePage;

        /// <summary>
        /// Public so that code outside this class can set it, and OnAppearing treats any non-empty
        /// value as a completed payment.
        /// </summary>
        public string _3dsPaymentStatus;
        PurchaseTicketPage _purchaseTicketsPage;

        public CheckoutPage(Gig gig, List<Ticket> purchaseTickets, PurchaseTicketPage purchaseTicketsPage,  float total, float subtotal, float fee, int ticketCount)
        {
            InitializeComponent();
            BindingContext = new CreditCardPageViewModel();
            _gig = gig;
            EventImage.Source = gig.image_medium;
            GigName.Text = _gig.name;
            // For example, it produces "formattedDate, start_time-end_time" from the three gig
            // fields.
            GigDate.Text = _gig.formattedDate + ", " + _gig.start_time + "-" +_gig.end_time;
            _purchaseTickets = purchaseTickets;
            _purchaseTicketsPage = purchaseTicketsPage;
            _ticketCount = ticketCount;
            _total = total;
            // The "{0:0.00}" format always gives two decimals: a subtotal of 12.5 shows as
            // "£12.50" and 7 shows as "£7.00".
            SubTotal.Text = "£" + string.Format("{0:0.00}", subtotal);
            BookingFee.Text = "£" + string.Format("{0:0.00}", fee);
            RunningTotal.Text = "£" + string.Format("{0:0.00}", total);

            // getCustomerAccount is async void, so the constructor carries on before the account
            // arrives.
            getCustomerAccount();
            setPaymentButtonText();

        }

        public async void getCustomerAccount()
        {
            try
            {
                // Looked up by the gig's comedy club id, and an exception leaves the field as it
                // was.
                _stripeCustomerAccount = await _sdk.getStripeCustomerAccount(_gig.comedy_club.id);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Text-changed handler that returns at once on null text. When no pattern matches, the
        /// icon is left as it was, so deleting digits keeps the last brand shown.
        /// </summary>
        public async void Convert(object sender, TextChangedEventArgs e)
        {
            if (CardNumberEntry.Text == null) { return; }
            // Dashes are removed so that typed groups such as "4111-111" are tested as "4111111".
            var cardNumber = CardNumberEntry.Text.ToString().Replace("-", string.Empty);
            if (visaRegex.IsMatch(cardNumber)) { CardNumberImage.Source = "ic_visa.png"; }
            if (amexRegex.IsMatch(cardNumber)) { CardNumberImage.Source = "ic_amex.png"; }
            if (masterRegex.IsMatch(cardNumber)) { CardNumberImage.Source = "ic_mastercard.png"; }
            if (dinnersRegex.IsMatch(cardNumber)) { CardNumberImage.Source = "ic_dinersclub.png"; }
            if (discoverRegex.IsMatch(cardNumber)) { CardNumberImage.Source = "ic_discover.png"; }
            if (jcbRegex.IsMatch(cardNumber)) { CardNumberImage.Source = "ic_jcb.png"; }
        }

        /// <summary>
        /// This method and showPaymentActivityIndicator toggle between the two controls, so only
        /// one of them is visible at a time.
        /// </summary>
        public async void showPaymentButton()
        {
            ProcessPaymentButton.IsVisible = true;
            ProcessPaymentActivity.IsVisible = false;
        }
        public async void showPaymentActivityIndicator()
        {
            ProcessPaymentButton.IsVisible = false;
            ProcessPaymentActivity.IsVisible = true;
        }

        public async void setPaymentButtonText()
        {
            ProcessPaymentButton.Text = "Pay";
        }

        public async void setPaymentButtonBackgroundColor()
        {
            ProcessPaymentButton.BackgroundColor = Color.FromHex("#75849D");
        }
        public async void setPaymentFailedButtonStyle()
        {
            ProcessPaymentButton.BackgroundColor = Color.FromHex("#E74C3C");
        }
        public async void setPaymentSucceededButtonStyle()
        {
            ProcessPaymentButton.BackgroundColor = Color.FromHex("#2ECC71");
        }


        /// <summary>
        /// Shows the text in the failure style for 1.5 s, then restores "Pay" and the default
        /// background. Because it is async void, callers go on without waiting for the reset.
        /// </summary>
        public async void showPaymentButtonAsCardDeclined(string buttonText)
        {
            showPaymentButton();
            setPaymentFailedButtonStyle();
            ProcessPaymentButton.Text = buttonText;
            await Task.Delay(1500);
            setPaymentButtonText();
            setPaymentButtonBackgroundColor();
        }
        public async void showPaymentButtonAsCardSuccess(string buttonText)
        {
            showPaymentButton();
            setPaymentSucceededButtonStyle();
            ProcessPaymentButton.Text = buttonText;
            await Task.Delay(1500);
            setPaymentButtonText();
            setPaymentButtonBackgroundColor();
        }

        public async void handlePayment(object sender, EventArgs e)
        {
            try
            {
                var cardNumber = "";
                Card card = new Card();
                // The loop has one element, so it does one Replace. Null entry text throws here
                // and lands in the NullReferenceException handler.
                foreach (var c in new string[] {"-" }) cardNumber = CardNumberEntry.Text.Replace(c, string.Empty);
                // For example, "08/27" gives month "08" and year "2027", while text with no slash
                // leaves the year as just "20".
                string[] split = ExpriyDateEntry.Text.Split(new Char[] { '/' });
                List<string> splitList = new List<string> { };
                foreach (var s in split) splitList.Add(s);
                var month = splitList[0];
                var year = "20" + (splitList.Count > 1 ? splitList[1] : string.Empty);

                // 16-digit numbers pass, as do 15-digit Amex and 14-digit Diners numbers, and
                // Amex takes a 4-digit CVC. Empty entries have null Text and fall to the
                // NullReferenceException handler.
                if (cardNumber.Length != 16 && !(cardNumber.Length == 15 && amexRegex.IsMatch(cardNumber)) && !(cardNumber.Length == 14 && dinnersRegex.IsMatch(cardNumber))) { await DisplayAlert("Card Number Too Short", "Card number must be 16 characters long.", "Ok"); return; }
                // A length of 5 fits "MM/YY" because the slash is counted.
                if (ExpriyDateEntry.Text.Length != 5) { await DisplayAlert("Expiry Date Too Short", "Expiry Date must be 4 characters long.", "Ok"); return; }
                // A 4-digit CVC is accepted only when the number matches amexRegex.
                if (CVCEntry.Text.Length != 3 && !(CVCEntry.Text.Length == 4 && amexRegex.IsMatch(cardNumber))) { await DisplayAlert("CVC Too Short", "CVC must be 3 characters long.", "Ok"); return; }

                card.cardNumber = cardNumber;
                card.expMonth = month;
                card.expYear = year;
                card.cvc = CVCEntry.Text;

                // Swaps the button for the spinner and waits 500 ms before sending the request.
                showPaymentActivityIndicator();
                await Task.Delay(500);

                // The branches below test the message in order, and the first substring found
                // decides the outcome.
                Charge charge = await _sdk.handlePayment(_gig, _purchaseTickets, card, _ticketCount);

                // Every decline branch returns the button to "Pay" after 1.5 s, so the user can
                // retry with new details.
                if (charge.Message.Contains("Your card has insufficient funds.")) { showPaymentButtonAsCardDeclined("Insufficient Funds!"); }
                else if (charge.Message.Contains("Your card was declined.")) { showPaymentButtonAsCardDeclined("Card Declined!"); }
                else if (charge.Message.Contains("Your card has expired.")) { showPaymentButtonAsCardDeclined("Card Expired!"); }
                else if (charge.Message.Contains("Your card's security code is incorrect.")) { showPaymentButtonAsCardDeclined("Incorrect CVV"); }
                else if (charge.Message.Contains("An error occurred while processing your card. Try again in a little bit.")) { showPaymentButtonAsCardDeclined("Processing Error"); }
                else if (charge.Message.Contains("Your card was declined for making repeated attempts too frequently or exceeding its amount limit.")) { showPaymentButtonAsCardDeclined("Too Many Attempts"); }
                else if (charge.Message.Contains("Your card number is incorrect.")) { showPaymentButtonAsCardDeclined("Card Number Incorrect"); }
                else if (charge.Message.Contains("Payment Complete and Tickets Issued"))
                {
                    // Shows success, sets the calling PurchaseTicketPage's _checkoutSuccessful,
                    // then pauses 1 s before popping so the success style stays on screen.
                    showPaymentButtonAsCardSuccess("Payment Complete");  
                    _purchaseTicketsPage._checkoutSuccessful = true;
                    await Task.Delay(1000);
                    await Navigation.PopAsync();
                }
                else if (charge.Message.Contains("Payment Complete but there was a problem issuing your tickets")) { showPaymentButtonAsCardDeclined("Payment Complete"); await DisplayAlert("OOPS!", charge.Message, "Ok"); }
                else
                {
                    // Any other message is treated as needing a redirect. The URL in
                    // stripeChargeDetails.nextAction.redirectToUrl goes to a modal
                    // ThreeDSecurePage along with this page, and a null anywhere in that chain
                    // ends in the NullReferenceException handler.
                    showPaymentButton();
                    ProcessPaymentButton.Text = "Redirecting...";
                    await Task.Delay(1500);
                    _threeDSecurePage = new ThreeDSecurePage(charge.stripeChargeDetails.nextAction.redirectToUrl.Url, this);
                    await Navigation.PushModalAsync(_threeDSecurePage);
                }
            }
            catch (NullReferenceException ex) { await DisplayAlert("Oops!", "Something went wrong", "Ok"); }
            catch (Exception ex) { await DisplayAlert("Oops!", ex.ToString(), "Ok"); }

        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, including the first, when the status is still null and
            // nothing happens. After the modal closes with a non-empty status, it repeats the
            // direct-success steps.
            if (_3dsPaymentStatus != null && _3dsPaymentStatus != "")
            {
                showPaymentButtonAsCardSuccess("Payment Complete");
                _purchaseTicketsPage._checkoutSuccessful = true;
                await Task.Delay(1000);
                await Navigation.PopAsync();
            }
        }
    }
}
