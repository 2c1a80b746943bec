/*
 * Scans QR codes at a gig and checks each one against the collection of issued tickets handed in
 * by the caller. A scan result stops the scanner, then the text is read as Base64-encoded UTF-8
 * JSON for a TicketIssued, decoded on the main thread, and looked up by id. A ticket with a known
 * id, not yet scanned and with a matching token, is marked scanned and sent through the SDK
 * service. Success shows an image, vibrates and plays a sound, while failure shows an alert. On
 * every path through the decoding step the scanner is turned back on afterwards.
 */
using RenleLia.Models;
using RenleLia.Services;
using MediaManager;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using ZXing.Net.Mobile.Forms;


namespace RenleLia.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class QRCodeTicketScannerPage : ContentPage
	{
        /// <summary>
        /// Resolved through DependencyService when the page is created; used only to send a ticket
        /// once it has been marked scanned.
        /// </summary>
        private ISDKInterface _sdk = DependencyService.Get<ISDKInterface>();
        private ObservableCollection<TicketIssued> _ticketsIssued = new ObservableCollection<TicketIssued>();
        private Gig _gig;
		public QRCodeTicketScannerPage (ObservableCollection<TicketIssued> ticketsIssued, Gig gig)
		{
			InitializeComponent ();

            // The caller's collection reference is kept, so lookups see the tickets the caller
            // supplied.
            _ticketsIssued = ticketsIssued;
            _gig = gig;

            
            // Initialises the media player once, before any success sound is played in
            // checkQRCode.
            MediaManager.CrossMediaManager.Current.Init();

        }

        public async void Handle_OnScanResult(ZXing.Result result)
        {
            try
            {
                // Scanning stops so one code is handled at a time; checkQRCode turns it back on
                // when it finishes handling the code.
                ScanView.IsScanning = false;

                if (result != null)
                {
                    // Not awaited: checkQRCode returns as soon as its work is queued on the main
                    // thread, and that work catches its own exceptions.
                    checkQRCode(result.Text);
                }


            }
            catch (System.Exception exx)
            {
                await DisplayAlert("Oops", exx.ToString(), "Ok");
                ScanView.IsScanning = true;
            }

        }

        public async void checkQRCode(string qrCodeResult)
        {
            // The image, the alerts and the scanner flag are all UI state, so the whole check runs
            // on the main thread.
            Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    // Text that is not valid Base64 throws here, and the catch below shows a retry
                    // alert.
                    var base64EncodedBytes = System.Convert.FromBase64String(qrCodeResult);
                    string jsonString = System.Text.Encoding.UTF8.GetString(base64EncodedBytes);

                    TicketIssued ticketScanned = JsonConvert.DeserializeObject<TicketIssued>(jsonString);

                    var response = await checkIfTicketExists(ticketScanned);

                    // Only checkIfTokenIsValid sets Code to "200". An unknown id leaves Code
                    // unset, so it falls into the error branch.
                    if (response.Code == "200")
                    {
                        CenterImage.Source = "scanTicketSuccess.png";
                        Vibration.Vibrate();

                        if (Xamarin.Essentials.DeviceInfo.Platform == Xamarin.Essentials.DevicePlatform.iOS)
                        {
                            await MediaManager.CrossMediaManager.Current.PlayFromResource("ticketScannedSuccess.mp3");
                        }
                        else if (Xamarin.Essentials.DeviceInfo.Platform == Xamarin.Essentials.DevicePlatform.Android)
                        {
                            await MediaManager.CrossMediaManager.Current.Play("https://media.example/sounds/ticketScannedSuccess.mp3");
                        }

                        // The success image stays for 1.5 s while scanning is still off, then the
                        // reset below runs.
                        await Task.Delay(1500);
                    }
                    else
                    {
                        CenterImage.Source = "scanTicketError.png";
                        Vibration.Vibrate();
                        await DisplayAlert("Wait!", response.Message, "Ok");
                    }

                    // Reached after both branches, so the centre image and scanning are restored
                    // either way.
                    CenterImage.Source = "scannerCenter.png";
                    ScanView.IsScanning = true;

                }
                catch (Exception exc)
                {
                    // if it can't decode the qrCodeResult, error
                    await DisplayAlert("Uh Oh!", "Try scanning again", "Ok");
                    ScanView.IsScanning = true;
                }

            });

            
            
            
        }


        private async Task<Response> checkIfTicketExists(TicketIssued ticketScanned)
        {
            try
            {
                // Only the id is matched here; the token is compared afterwards.
                if (_ticketsIssued.Where(t => t.id == ticketScanned.id).Count() > 0)
                {
                    // it exists, so cross-check the token of the ticket
                    var response = await checkIfTokenIsValid(ticketScanned);

                    return response;

                }
                else
                {
                    return new Response { Message = "Ticket scanned does not exist for this gig" };
                }
            }
            catch (Exception exc)
            {
                // Any exception from the token check, including a failed update call, ends up as
                // this generic message with no Code.
                return new Response { Message = "Something went wrong checking this ticket" };
            }
        }

        private async Task<Response> checkIfTokenIsValid(TicketIssued ticketScanned)
        {
            TicketIssued ticketIssuedSelected = _ticketsIssued.Where(t => t.id == ticketScanned.id).FirstOrDefault();

            // if the ticket has not been scanned:
            if (ticketIssuedSelected.isScanned == 0)
            {
                if (ticketIssuedSelected.token == ticketScanned.token)
                {
                    // The flag is set before the update call. After this, a second scan of the
                    // same ticket reports it as already scanned.
                    ticketIssuedSelected.isScanned = 1;
                    await _sdk.updateTicketIssued(_gig.id, ticketIssuedSelected);

                    return new Response { Code = "200", Message = "Ticket scanned successfully" };
                }
                else
                {
                    return new Response { Code = "400", Message = "Ticket not valid" };
                }
            } else
            {
                // Any nonzero isScanned value counts as already scanned.
                return new Response { Code = "400", Message = "Ticket has already been scanned" };
            }
                

            
        }

    }
}
