/*
 * Settings screen that shows or hides rows based on the user's push registration, Stripe Connect
 * accounts and role, and opens other pages from tap handlers. The constructor reads the push
 * registration state once and keeps the passed club collection for the ticket-selling setup page.
 * It then starts the notification check and the account fetch without awaiting them, so their
 * visibility changes may land after construction finishes.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using FFImageLoading.Forms;
using RenleLia.Helpers;
using RenleLia.Models;
using RenleLia.SDK.Settings;
using RenleLia.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenleLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : ContentPage
    {

private ISDKInterface _sdk      = DependencyService.Get<ISDKInterface>();
private bool          _isPushEnabled;
private ObservableCollection<ComedyClub> _comedyClubs = new ObservableCollection<ComedyClub>();
private ObservableCollection<StripeConnectAccount> _stripeConnectAccounts = new ObservableCollection<StripeConnectAccount>();

public SettingsPage(ObservableCollection<ComedyClub> comedyClubs)
{
    InitializeComponent();
    NavigationPage.SetBackButtonTitle(this, "");

    // Read once here; CheckNotificationsAndLocationIOS uses this cached value instead of asking
    // again.
    _isPushEnabled = DependencyService.Get<INotificationsInterface>().registeredForNotifications();

    // Replaces the field's initial empty collection, so the setup page receives the caller's
    // instance.
    _comedyClubs = comedyClubs;
    
    CheckNotificationsAndLocationIOS();
    getStripeConnectAccountsForUser();
   
    hideQRCodeScannerIfNotComedian();
}

        public async void gotToSetupAccountForSellingTickets(Object sender, EventArgs e)
    {
            
       await Navigation.PushAsync(new StripeConnectAccountSetupPage(_comedyClubs));

    }

        public async void gotToNotificationsSettings(Object sender, EventArgs e)
        {


         await Navigation.PushAsync(new NotificationsSettingsPage());
        
        }
        
        public async void gotToQRCodeTicketScanner(Object sender, EventArgs e)
        {

            await Navigation.PushAsync(new SelectGigToScanPage());
        
        }

    private async Task getStripeConnectAccountsForUser()
    {

        _stripeConnectAccounts = await Settings.GetStripeConnectAccountsForUser();
            
        // The setup row is only ever made visible here, when the fetch returns no accounts;
        // otherwise it keeps whatever visibility it already had.
        if (_stripeConnectAccounts.Count < 1)
        {         
            SetupAccountForSellingTicketsStack.IsVisible = true;    
        }

    }



        private async Task CheckNotificationsAndLocationIOS()
        {

             try
            {

                if (!_isPushEnabled)
                    {  
                
                        //Has not enabled push notifications
                        NotificationsWaringIcon.IsVisible = true;

                    }else{

                        NotificationsWaringIcon.IsVisible = false;

                    }
              
            }
            catch
            (Exception ex)
            {
                // Reached only if toggling the icon's visibility throws.
                await DisplayAlert("Alert", "Error checking whether push is allowed: " + ex.Message, "Ok");
            }



        }
        
        public async void hideQRCodeScannerIfNotComedian()
        {
            
            // Role id 3 hides the scanner row; for any other role the row keeps its existing
            // visibility.
            if(GlobalUser.RoleId == 3){
                QRCodeScannerForTicketsStack.IsVisible = false;
            }

        }
    }
}
