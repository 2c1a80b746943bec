/*
 * Collects card details for a gig on a Xamarin.Forms page, shows the card brand as the number is
 * typed, and sends the payment through the SDK resolved from the DependencyService. Convert reacts
 * to text changes in the card number entry and swaps the brand image. handlePayment strips dashes,
 * splits the expiry date, checks field lengths, and builds a payment payload with the gig id given
 * to the constructor. It then awaits the SDK call and, on code "200", shows a success state and
 * leaves the page. Missing entries surface as a NullReferenceException and get their own prompt.
 */
using RenleLia.Models;
using RenleLia.Services;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using System.Text.RegularExpressions;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;

namespace RenleLia.Views
{ 
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ComedyFestivalPaymentPage : ContentPage
    {
        /// <summary>
        /// Set once by the constructor and copied into the payment payload as GigId.
        /// </summary>
        private int _gigId;
        /// <summary>
        /// Resolved when the page is constructed, so a platform implementation must be registered
        /// before the page is created.
        /// </summary>
        private ISDKInterface _sdk = DependencyService.Get<ISDKInterface>();
        private StripeCustomerAccount _stripeCustomerAccount;
        private float _total;
        private List<Ticket> _purchaseTickets = new List<Ticket>();
        private int _ticketCount;

        //Regexs to match card number to card type
        public static Regex visaRegex    = new Regex(@"^4[0-9]{6,}$");
        /// <summary>
        /// This check runs after Visa and Amex, so a match here replaces their image.
        /// </summary>
        public static Regex masterRegex  = new Regex(@"^(?:5[1-5][0-9]{5,}|222[1-9][0-9]{3,}|22[3-9][0-9]{4,}|2[3-6][0-9]{5,}|27[01][0-9]{4,}|2720[0-9]{3,})$");
        /// <summary>
        /// Prefixes 300–305, 36 or 38, then at least four more digits.
        /// </summary>
        public static Regex dinnersRegex = new Regex(@"^3(?:0[0-5]|[68][0-9])[0-9]{4,}$");
        /// <summary>
        /// Prefixes 6011 or 65 plus two digits, then at least three more digits.
        /// </summary>
        public static Regex discoverRegex = new Regex(@"^6(?:011|5[0-9]{2})[0-9]{3,}$");
        /// <summary>
        /// Prefixes 2131, 1800 or 35 plus three digits, then at least three more digits.
        /// </summary>
        public static Regex jcbRegex     = new Regex(@"^(?:2131|1800|35[0-9]{3})[0-9]{3,}$");
        /// <summary>
        /// A 34 or 37 prefix with at least five more digits; handlePayment also uses it to allow
        /// 15-digit numbers and 4-digit CVCs.
        /// </summary>
        public static Regex amexRegex    = new Regex(@"^3[47][0-9]{5,}$");

        public ComedyFestivalPaymentPage(int gigId)
        {
            InitializeComponent();

            _gigId = gigId;
           
        }

        /// <summary>
        /// The checks are not exclusive: each match overwrites the image, so JCB, checked last,
        /// wins over any earlier match. A number that matches none leaves the previous image in
        /// place.
        /// </summary>
        async public void Convert(object sender, TextChangedEventArgs e) 
        {
            if (CardNumberEntry.Text == null)
            {
                return;
            }

            // Dashes are removed first, so "4111-111" is tested as "4111111" and matches Visa.
            string cardNumber = CardNumberEntry.Text.ToString().Replace("-", string.Empty);

            if (visaRegex.IsMatch(cardNumber))
            {
                CardNumberImage.Source = "ic_visa.png";
            }

            if (amexRegex.IsMatch(cardNumber))
            {
                CardNumberImage.Source = "ic_amex.png";
            }

            if (masterRegex.IsMatch(cardNumber))
            {
                CardNumberImage.Source = "ic_mastercard.png";
            }

            if (dinnersRegex.IsMatch(cardNumber))
            {
                CardNumberImage.Source = "ic_dinersclub.png";
            }

            if (discoverRegex.IsMatch(cardNumber))
            {
                CardNumberImage.Source = "ic_discover.png";
            }

            if (jcbRegex.IsMatch(cardNumber))
            {
                CardNumberImage.Source = "ic_jcb.png";
            }

        }

        async public void setPaymentButtonText()
        {
            // Uses the default float formatting, so a total of 12.5 shows as "Pay £12.5".
            ProcessPaymentButton.Text = "Pay £" + _total.ToString();
        }

        async public void handlePayment(object sender, EventArgs e)
        {
            try
            {
                string formatedCard = "";

                Card cardDetails = new Card();

                // Removes every dash from the card number in one Replace call.
                foreach (string item in new string[] { "-" })
                {
                    formatedCard = this.CardNumberEntry.Text.Replace(item, string.Empty);
                }

                //Split expiry date
                string[] list = this.ExpriyDateEntry.Text.Split('/');

                List<string> ExpiryDateList = new List<string>();

                foreach (string item in list)
                {
                    ExpiryDateList.Add(item);
                }

                // For "08/27" this gives month "08" and year "2027"; without a slash, index 1 is
                // out of range and the general catch shows the exception text.
                string expiryMonth = ExpiryDateList[0];
                string expiryYear = "20" + ExpiryDateList[1];

                //Additional Checks
                // 15-digit Amex and 14-digit Diners numbers pass as well as 16-digit ones, and Amex
                // takes a 4-digit CVC.
                if (formatedCard.Length != 16 && !(formatedCard.Length == 15 && amexRegex.IsMatch(formatedCard)) && !(formatedCard.Length == 14 && dinnersRegex.IsMatch(formatedCard)))
                {
                    await DisplayAlert("Card Number Too Short", "Card number must be 16 characters long.", "Ok");
                    return;
                }

                // Five characters fits the MM/YY form, such as "08/27".
                if (this.ExpriyDateEntry.Text.Length != 5)
                {
                    await DisplayAlert("Expiry Date Too Short", "Expiry Date must be 4 characters long.", "Ok");
                    return;
                }

                if (this.CVCEntry.Text.Length != 3 && !(this.CVCEntry.Text.Length == 4 && amexRegex.IsMatch(formatedCard)))
                {
                    await DisplayAlert("CVC Too Short", "CVC must be 3 characters long.", "Ok");
                    return;
                }

                cardDetails.cardNumber = formatedCard;
                cardDetails.expMonth = expiryMonth;
                cardDetails.expYear = expiryYear;
                cardDetails.cvc = this.CVCEntry.Text;

                //Create Payment Action Payload

                this.ProcessPaymentButton.IsVisible = false;
                this.ProcessPaymentActivity.IsVisible = true;

                // Waits half a second with the activity indicator visible before sending the
                // request.
                await Task.Delay(500);

                RenleLiaComedyFestivalPayment ggcfp = new RenleLiaComedyFestivalPayment();

                ggcfp.GigId = _gigId;
                ggcfp.CardNumber = cardDetails.cardNumber;
                ggcfp.ExpMonth = cardDetails.expMonth;
                ggcfp.ExpYear = cardDetails.expYear;
                ggcfp.Cvc = cardDetails.cvc;              

                Response responseMessage = await _sdk.paymentRenleLiaComedyFestivalShow(ggcfp);

                this.ProcessPaymentButton.IsVisible = true;
                this.ProcessPaymentActivity.IsVisible = false;

                // The response code is compared as the string "200"; any other code shows the
                // server's message and leaves the page open.
                if (responseMessage.Code != "200")
                {
                    //Payment Error
                    await DisplayAlert("Payment", responseMessage.Message, "Ok");
                }
                else
                {
                    this.ProcessPaymentButton.Text = "✓ Payment Complete";
                    this.ProcessPaymentButton.BackgroundColor = Color.FromHex("#2ecc71");

                    //Delay for 1.5s and return to event page
                    await Task.Delay(1500);

                    //Remove previous page from Navigation Stack
                    Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
                    // After the previous page is removed, this pop returns two levels, which needs
                    // at least two pages below this one on the stack.
                    await Navigation.PopAsync();

                    return;
                }
            }
            catch (NullReferenceException ex)
            {
                //Payment Error
                await DisplayAlert("Oops!", "Please enter your card details", "Ok");
            }
            catch (Exception ex)
            {
                //Payment Error
                await DisplayAlert("Oops!", ex.ToString(), "Ok");
            }
        }
    }
}
