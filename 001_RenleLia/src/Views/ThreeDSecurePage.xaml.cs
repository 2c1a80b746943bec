/*
 * Shows a 3-D Secure page in a web view, with back and forward buttons. On each property change it
 * reads the page body, strips tags and unescapes it, then tries to parse a JSON Response. When the
 * message reports success, it marks the checkout page's payment status and closes the modal, at
 * most once.
 */
using System;
using System.Text.RegularExpressions;
using RenleLia.Models;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenleLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ThreeDSecurePage : ContentPage
    {
        CheckoutPage _checkoutPage;
        /// <summary>
        /// Set on the first success so repeated property changes cannot pop the modal twice.
        /// </summary>
        bool _paymentHandled;

        public ThreeDSecurePage(string URL, CheckoutPage checkoutPage)
        {
            InitializeComponent ();

            webView.Source = URL;
            _checkoutPage = checkoutPage;
        }

        /// <summary>
        /// Steps back through web history first and only closes the modal once no history remains.
        /// </summary>
        async void OnBackButtonClicked(object sender, EventArgs e)
        {
            if (webView.CanGoBack)
            {
                webView.GoBack();
            }
            else
            {
                await Navigation.PopModalAsync();
            }
        }

        void OnForwardButtonClicked(object sender, EventArgs e)
        {
            if (webView.CanGoForward)
            {
                webView.GoForward();
            }
        }

        public async void changedEvent(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            string responseText = await webView.EvaluateJavaScriptAsync("document.body.innerHTML");
            string responseTextJSON = "";

            if (responseText != null && responseText != "")
            {
                responseTextJSON = Regex.Unescape(StripHTML(responseText));
            } 

            Response finalResponse;
            try
            {
                // Pages that are not JSON, such as the bank's form, throw here and count as no
                // result.
                finalResponse = JsonConvert.DeserializeObject<Response>(responseTextJSON);
            }
            catch (JsonException)
            {
                finalResponse = null;
            }

            await System.Threading.Tasks.Task.Delay(2000);

            if (finalResponse != null && finalResponse.Message != null)
            {
                // The flag is tested after the delay, so only the first of overlapping handler
                // calls acts.
                if (finalResponse.Message.Contains("Payment take successfully and tickets issued.") && !_paymentHandled)
                {
                    _paymentHandled = true;
                    _checkoutPage._3dsPaymentStatus = "Payment Success";
                    await Navigation.PopModalAsync();
                }
            }
        }

        private string StripHTML(string input)
        {
            if (input != null && input != "")
            {
                // The lazy pattern removes each tag on its own, so "<pre>{...}</pre>" leaves
                // "{...}".
                return Regex.Replace(input, "<.*?>", string.Empty);
            }

            return "";
        }
    }
}
