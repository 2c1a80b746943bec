/*
 * Shows a purchase page for one gig and works out ticket totals. The constructor fills the header
 * labels and starts an async load of the gig's tickets through the SDK service. When the load
 * finishes, one row with a quantity picker is built per ticket, and the totals are set for a
 * default quantity of one. Each picker change recomputes the subtotal, booking fee and total, and
 * updates a purchase list keyed by ticket id. These calculations read the first loaded ticket,
 * whichever picker raised the event. The checkout button passes the list and the totals to
 * CheckoutPage.
 */
using System.Collections.ObjectModel;
using RenleLia.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using RenleLia.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;

namespace RenleLia.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PurchaseTicketPage : ContentPage
	{
		Gig _gig;
		CheckoutPage _checkoutPage;
		/// <summary>
		/// Public and read in OnAppearing: when it is true as the page reappears, the page pops its
		/// modal.
		/// </summary>
		public bool _checkoutSuccessful = false;
		float _total;
		float _subTotal;
		int _ticketCount;
		ISDKInterface _sdk = DependencyService.Get<ISDKInterface>();
		ObservableCollection<Ticket> _tickets = new ObservableCollection<Ticket>();
		/// <summary>
		/// Holds at most one entry per ticket id, with Qty equal to the picker's selected index.
		/// </summary>
		List<Ticket> _purchaseTickets = new List<Ticket>();


		public PurchaseTicketPage(Gig gig)
		{
			InitializeComponent();

			NavigationPage.SetBackButtonTitle(this, "");
			_gig = gig;

			EventImage.Source = gig.image_medium;
			GigName.Text = _gig.name;
			GigDate.Text = _gig.formattedDate + ", " + _gig.start_time + "-" + _gig.end_time;

			// getTicketsForGig is async void, so the constructor returns before the tickets
			// arrive, and any exception is caught inside it.
			getTicketsForGig();
		}

		public async void getTicketsForGig()
		{
			try
            {
				_tickets = await _sdk.allTicketsForGig(_gig.id);

				// If the list is empty, FirstOrDefault returns null and the Price access throws,
				// so the catch leaves the page without rows or totals.
				buildTickets();

				setRunningTotalStart();

				calculateTotalsForOneTicket();
            }
			catch(Exception e)
            {

            }
		}

		private async void buildTickets()
		{
			// Items run from "0" to "10", so a picker's SelectedIndex is the quantity itself.
			List<string> qtyList = new List<string>();

			qtyList.Add("0");
			qtyList.Add("1");
			qtyList.Add("2");
			qtyList.Add("3");
			qtyList.Add("4");
			qtyList.Add("5");
			qtyList.Add("6");
			qtyList.Add("7");
			qtyList.Add("8");
			qtyList.Add("9");
			qtyList.Add("10");

			foreach (Ticket ticket in _tickets)
			{

				StackLayout outerStack = new StackLayout
				{
					Orientation = StackOrientation.Horizontal,
					Padding = new Thickness(5, 0, 5, 0),
				};

				StackLayout innerStackLeft = new StackLayout
				{
					Orientation = StackOrientation.Vertical,
					Padding = new Thickness(5, 0, 5, 0),
					HorizontalOptions = LayoutOptions.StartAndExpand,
				};

				StackLayout innerStackRight = new StackLayout
				{
					Orientation = StackOrientation.Horizontal,
					Padding = new Thickness(5, 0, 5, 0),
					HorizontalOptions = LayoutOptions.End,
				};


				Label TicketName = new Label
				{
					Text = ticket.TicketTitle,
					FontAttributes = FontAttributes.Bold,
					FontSize = 16
				};

				Label TicketCost = new Label
				{
					Text = "£" + string.Format("{0:0.00}", ticket.Price),
					FontAttributes = FontAttributes.Bold,
					FontSize = 14
				};

				Label qtyLabel = new Label
				{
					Text = "Qty",
					WidthRequest = 30,
					FontSize = 14,
					VerticalOptions = LayoutOptions.Center,
					VerticalTextAlignment = TextAlignment.Center

				};

				Picker qtyPicker = new Picker
				{
					ItemsSource = qtyList,
					VerticalOptions = LayoutOptions.Center,
					SelectedIndex = 1,
					HorizontalTextAlignment = TextAlignment.Center
				};

				qtyPicker.SelectedIndexChanged += QtyPicker_SelectedIndexChanged;


				TicketsList.Children.Add(outerStack);
				outerStack.Children.Add(innerStackLeft);
				outerStack.Children.Add(innerStackRight);
				innerStackLeft.Children.Add(TicketName);
				innerStackLeft.Children.Add(TicketCost);
				innerStackRight.Children.Add(qtyLabel);
				innerStackRight.Children.Add(qtyPicker);
			}
		}

		public async void setRunningTotalStart()
        {
			RunningTotal.Text = "£" + string.Format("{0:0.00}", _tickets.FirstOrDefault().Price);
		}

		public async void QtyPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
			Picker picker = sender as Picker;
			calculateTotals(picker);

			// Adds an entry when none exists for the first ticket's id; otherwise updates Qty and
			// drops the entry at zero. For example, choosing 3 sets Qty to 3, and later choosing 0
			// removes the entry.
			if(_purchaseTickets.Where(x =>x.id == _tickets.FirstOrDefault().id).Count() < 1)
            {
				var ticket = new Ticket()
				{
					id = _tickets.FirstOrDefault().id,
					TicketTitle = _tickets.FirstOrDefault().TicketTitle,
					Qty = picker.SelectedIndex
				};
				_purchaseTickets.Add(ticket);
			}
            else
            {
				var ticket = _purchaseTickets.Where(x => x.id == _tickets.FirstOrDefault().id).FirstOrDefault();
				ticket.Qty = picker.SelectedIndex;

				if (picker.SelectedIndex == 0)
					_purchaseTickets.Remove(ticket);

			}
		}


		public async void calculateTotals(Picker picker)
        {
			_ticketCount = picker.SelectedIndex;

			// The fee is 3 percent of the subtotal plus 0.40: two tickets at 10.00 give 0.60 +
			// 0.40 = 1.00.
			double bookingFee = ((_tickets.FirstOrDefault().Price * _ticketCount) * 3) / 100 + 0.40;

			double total = 0;

			// With AbsorbFee equal to 1 the total is just the subtotal, and the booking fee labels
			// are left as they were.
			if (_tickets.FirstOrDefault().AbsorbFee == 1)
            {
				total = _tickets.FirstOrDefault().Price * _ticketCount;
			}
            else
            {
				 // The fee is rounded to three places and then shown to two by the format string.
				 total = (_tickets.FirstOrDefault().Price * _ticketCount) + Math.Round(bookingFee, 3, MidpointRounding.AwayFromZero);
				 BookingFee.Text = "£" + string.Format("{0:0.00}", (Math.Round(bookingFee, 3, MidpointRounding.AwayFromZero)));
				 BookingFeeStack.IsVisible = true;
			}

			SubTotal.Text = "£" + string.Format("{0:0.00}", (_tickets.FirstOrDefault().Price * _ticketCount));
			RunningTotal.Text = "£" + string.Format("{0:0.00}", total);

			// Stored as floats because that is what CheckoutPage takes.
			_total = (float)total;
			_subTotal = (float)(_tickets.FirstOrDefault().Price * _ticketCount);
		}

		public async void calculateTotalsForOneTicket()
        {
			double bookingFee = ((_tickets.FirstOrDefault().Price * 1) * 3) / 100 + 0.40;

			double total = 0;

			// Matches the picker's default index of 1 so that checkout gets the right count before
			// any change.
			_ticketCount = 1;

			if (_tickets.FirstOrDefault().AbsorbFee == 1)
			{
				total = _tickets.FirstOrDefault().Price * 1;
			}
			else
			{
				total = (_tickets.FirstOrDefault().Price * 1) + Math.Round(bookingFee, 3, MidpointRounding.AwayFromZero);
				BookingFee.Text = "£" + string.Format("{0:0.00}", (Math.Round(bookingFee, 3, MidpointRounding.AwayFromZero)));
				BookingFeeStack.IsVisible = true;
			}

			SubTotal.Text = "£" + string.Format("{0:0.00}", (_tickets.FirstOrDefault().Price * 1));
			RunningTotal.Text = "£" + string.Format("{0:0.00}", total);

			_total = (float)total;
			_subTotal = (float)(_tickets.FirstOrDefault().Price * _ticketCount);


			var ticket = new Ticket()
			{
				id = _tickets.FirstOrDefault().id,
				TicketTitle = _tickets.FirstOrDefault().TicketTitle,
				Qty = 1
			};
			// Seeds the purchase list so that checkout works without touching a picker.
			_purchaseTickets.Add(ticket);
		}

		public async void goToCheckoutPage(object sender, EventArgs e)
		{
			// An empty or null username counts as not logged in.
			if(GlobalUser.Username == "" || GlobalUser.Username == null)
            {
				await DisplayAlert("Login", "You must be logged in to purchase tickets.", "Ok");
			}
            else
            {
				if(_purchaseTickets.Count > 0)
                {
					// Recomputed from _ticketCount, without the rounding or the AbsorbFee check
					// used for the displayed total.
					double bookingFee = ((_tickets.FirstOrDefault().Price * _ticketCount) * 3) / 100 + 0.40;
					await Navigation.PushAsync(new CheckoutPage(_gig, _purchaseTickets, this, _total, _subTotal, (float)bookingFee, _ticketCount));
				}
                else
                {
					await DisplayAlert("Oops!", "You must select at least 1 ticket to go to the checkout.", "Ok");
				}
			}
		}

		public async void closePage(object sender, EventArgs e)
		{
			// Pops the modal navigation stack this page sits in.
			await Navigation.PopModalAsync();
		}


		protected override async void OnAppearing()
		{
			base.OnAppearing();

			if(_checkoutSuccessful == true)
            {
				await Navigation.PopModalAsync();
			}

		}
	}
}
