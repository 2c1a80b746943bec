/*
 * Drives the app end to end against a running service for ticket buying, card checks, setting up
 * an account to sell tickets, festival show registration and scanning tickets at the door. Helpers
 * build a club with a selling account and a gig tomorrow, buy tickets through the charge endpoint
 * and encode a ticket's QR payload. The billing flags Pay and AskFor3DSecure are switched on only
 * around the single tap or call that should be approved, and are reset in finally so that a failed
 * step cannot leave later payments approved. Each test then checks the text screen, the alerts and
 * the service's store.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Headless;
using Newtonsoft.Json;
using RenleLia.Views;
using Xamarin.Forms;
using Xunit;

namespace RenleLia.Tests
{
    /// <summary>Tickets, payments, selling accounts, door scanning and the comedy festival.</summary>
    public class TicketsTests : AppTest
    {
        public TicketsTests(ServiceFixture fixture) : base(fixture)
        {
        }

        // A club that sells tickets (its owner's business account set up) and a gig of it tomorrow with one ticket type.
        int NewTicketedGig(Account owner, string name, double price = 10, bool absorbFee = false, int quantity = 50)
        {
            // The full Vermont address lets OpenTickets find the gig by filtering on United States
            // and then Vermont.
            var club = owner.NewClub(name + " Club", sl1: "The Barn", sl2: "1 Main St", town: "Burlington", city: "Burlington", county: "Vermont",
                country: "United States", postcode: "05401");
            owner.NewStripeAccount(club);
            // Tomorrow's date keeps the gig among the upcoming gigs that OpenTickets lists.
            var gig = owner.NewGig(club, name, DateTime.Today.AddDays(1));
            owner.NewTicket(gig, "Standard", quantity, price, absorbFee);
            return gig;
        }

        // What another user bought, through the charge endpoint with the billing stand-in set to pay.
        void Buy(Account buyer, int gigId, int count)
        {
            // Takes the gig's first ticket type; NewTicketedGig adds exactly one, so this is the
            // Standard type.
            var ticketId = Service.Store.Tickets.First(t => t.GigId == gigId).Id;
            // While Pay is on, the charge goes through; the finally block turns it off again even
            // if the call throws.
            Service.Billing.Pay = true;
            try
            {
                buyer.Call(HttpMethod.Post, "payments/ticket-sale/charge/{uid}", "gig_id", gigId.ToString(), "ticket_id", ticketId.ToString(), "ticket_count", count.ToString(),
                    "card_number", "4242424242424242", "exp_month", "12", "exp_year", "2030", "cvc", "123");
            }
            finally
            {
                Service.Billing.Pay = false;
            }
        }

        // The QR code of an issued ticket: Base64 of its JSON.
        string QrOf(Server.Data.TicketIssued ticket, string token = null) =>
            Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { id = ticket.Id, token = token ?? ticket.Token, isScanned = 0 })));

        // The buyer finds the gig among the upcoming gigs in Vermont and opens its tickets.
        void OpenTickets(Account buyer, string gig)
        {
            SignIn(buyer);
            App.Tap("Filter");
            App.Pick("CountryPicker", "🇺🇸 United States");
            App.Pick("CountyPicker", "Vermont");
            App.Tap("Done");
            App.Tap(gig);
            App.Tap("Tickets");
        }

        // A tap whose payment the bank takes: the billing stand-in is set to pay for this tap only.
        void TapPaid(string target)
        {
            // Pay is reset in finally even if the tap throws, so every later tap in the test is
            // declined unless it is wrapped again.
            Service.Billing.Pay = true;
            try
            {
                App.Tap(target);
            }
            finally
            {
                Service.Billing.Pay = false;
            }
        }

        void TypeCard(string number, string expiry, string cvc)
        {
            App.Type("CardNumberEntry", number);
            App.Type("ExpriyDateEntry", expiry);
            App.Type("CVCEntry", cvc);
        }

        // The card brand's picture beside the card number (an icon the text screen leaves out).
        string CardPicture() => App.Run(() => Task.FromResult(((FileImageSource)App.CurrentPage.FindByName<Image>("CardNumberImage").Source).File));

        [Fact]
        public void BuyTwoTicketsPaidByCardThenTheyAreIssuedAndThePageCloses()
        {
            // The price defaults to 10, so picking 2 tickets gives 2 × £10 = £20.00 subtotal, and
            // the £1.00 booking fee makes £21.00.
            var gigId = NewTicketedGig(Account.Register(Service, "Owen"), "Paid Night");
            var buyer = Account.Register(Service, comedian: false);
            OpenTickets(buyer, "Paid Night");

            App.Pick("picker", "2");
            var screen = App.Screen();
            Assert.Contains("label SubTotal: £20.00", screen);
            Assert.Contains("label BookingFee: £1.00", screen);
            Assert.Contains("label RunningTotal: £21.00", screen);
            App.Tap("Go to checkout");
            Assert.Contains("label RunningTotal: £21.00", App.Screen());
            // After four digits the picture name has no extension (ic_visa); once the full number
            // is typed it becomes ic_visa.png, so both stages are checked.
            App.Type("CardNumberEntry", "4242");
            Assert.Equal("ic_visa", CardPicture());
            TypeCard("4242424242424242", "1229", "123");
            Assert.Equal("ic_visa.png", CardPicture());
            // Sixteen digits are shown in groups of four joined by dashes.
            Assert.Equal("4242-4242-4242-4242", App.Find<Entry>("CardNumberEntry").Text);

            TapPaid("Pay");

            Assert.Contains("[button] Payment Complete", App.Shown);
            Assert.IsType<GigPage>(App.CurrentPage);
            Assert.Equal(2, Service.Store.TicketsIssued.Count(t => t.GigId == gigId && t.UserId == buyer.Id));
            // The stored amount is 20, the subtotal, not the £21 total shown on the page.
            Assert.Equal(20, Service.Store.Charges.Single(c => c.UserId == buyer.Id).Amount);
        }

        [Fact]
        public void ThePageRefusesAShortCardExpiryOrCvcAndTheBankDeclinesTheCard()
        {
            var gigId = NewTicketedGig(Account.Register(Service, "Owen"), "Declined Night");
            var buyer = Account.Register(Service, comedian: false);
            OpenTickets(buyer, "Declined Night");
            App.Tap("Go to checkout");

            // Fifteen digits starting 4242 are refused on the page, yet the fifteen-digit
            // 378282246310005 later gets past this check, so the length rule is not a fixed 16.
            TypeCard("424242424242424", "1229", "123");
            App.Tap("Pay");
            Assert.Equal("Card Number Too Short", App.Alerts.Single().Title);
            App.Answer("Ok");
            // A three-digit expiry (122) is refused; the four-digit 1229 passes.
            TypeCard("5555555555554444", "122", "123");
            Assert.Equal("ic_mastercard.png", CardPicture());
            App.Tap("Pay");
            Assert.Equal("Expiry Date Too Short", App.Alerts.Single().Title);
            App.Answer("Ok");
            // A two-digit CVC is refused; the later four-digit 1234 passes.
            TypeCard("5555555555554444", "1229", "12");
            App.Tap("Pay");
            Assert.Equal("CVC Too Short", App.Alerts.Single().Title);
            App.Answer("Ok");
            // None of the three refusals reaches the service, so no charge is stored.
            Assert.DoesNotContain(Service.Store.Charges, c => c.UserId == buyer.Id);

            TypeCard("378282246310005", "1229", "1234");
            // Pay is off, so the service declines; the page stays on checkout with its Pay button
            // back.
            App.Tap("Pay");
            Assert.Contains("[button] Card Declined!", App.Shown);
            Assert.IsType<CheckoutPage>(App.CurrentPage);
            Assert.Contains("button ProcessPaymentButton: Pay", App.Screen());
            // The declined attempt is still stored, with status declined, and no tickets are
            // issued.
            Assert.Equal("declined", Service.Store.Charges.Single(c => c.UserId == buyer.Id).Status);
            Assert.DoesNotContain(Service.Store.TicketsIssued, t => t.GigId == gigId);
        }

        [Fact]
        public void APaymentThatAsksFor3DSecureIsAuthorisedOnTheBanksPage()
        {
            var gigId = NewTicketedGig(Account.Register(Service, "Owen"), "Secure Night");
            var buyer = Account.Register(Service, comedian: false);
            OpenTickets(buyer, "Secure Night");
            App.Tap("Go to checkout");
            TypeCard("4000002760003184", "1229", "123");

            // Pay is never set here, yet the charge ends paid, so approval comes through the 3D
            // Secure path and the Redirecting... step.
            Service.Billing.AskFor3DSecure = true;
            try
            {
                App.Tap("Pay");
            }
            finally
            {
                Service.Billing.AskFor3DSecure = false;
            }

            Assert.Contains("[button] Redirecting...", App.Shown);
            Assert.IsType<GigPage>(App.CurrentPage);
            Assert.Equal("paid", Service.Store.Charges.Single(c => c.UserId == buyer.Id).Status);
            Assert.Single(Service.Store.TicketsIssued, t => t.GigId == gigId && t.UserId == buyer.Id);
        }

        [Fact]
        public void AnAbsorbedFeeIsLeftOutNoTicketsAreRefusedAndMoreThanAreLeftIsNotSold()
        {
            // A price of 12.5 with the fee absorbed: one ticket shows £12.50 and no booking fee
            // line; four tickets show 4 × 12.50 = £50.00.
            var gigId = NewTicketedGig(Account.Register(Service, "Owen"), "Small Night", 12.5, absorbFee: true, quantity: 3);
            var buyer = Account.Register(Service, comedian: false);
            OpenTickets(buyer, "Small Night");
            Assert.Contains("label RunningTotal: £12.50", App.Screen());
            Assert.DoesNotContain("BookingFee", App.Screen());

            // Zero tickets is refused on the page before checkout opens.
            App.Pick("picker", "0");
            App.Tap("Go to checkout");
            Assert.Equal("You must select at least 1 ticket to go to the checkout.", App.Alerts.Single().Message);
            App.Answer("Ok");

            // Only 3 tickets exist, so asking for 4 gets past the page, but the service refuses it
            // even with Pay on and issues nothing.
            App.Pick("picker", "4");
            Assert.Contains("label RunningTotal: £50.00", App.Screen());
            App.Tap("Go to checkout");
            TypeCard("4242424242424242", "1229", "123");
            TapPaid("Pay");
            Assert.Equal("Something went wrong", App.Alerts.Single().Message);
            Assert.DoesNotContain(Service.Store.TicketsIssued, t => t.GigId == gigId);
        }

        [Fact]
        public void SetUpAnAccountToSellTicketsAfterGivingAPhoneNumberAndAddressThenTheRowHides()
        {
            var owner = Account.Register(Service, "Sally");
            var clubId = owner.NewClub("Sally's Cellar");
            // Part of an address and a cleared phone number: the page asks for the rest.
            owner.Call(HttpMethod.Put, "user/update/{uid}", "sl1", "1 High St", "phoneNumber", "");
            SignIn(owner);
            App.Tap("Profile");
            App.Tap("SettingsFrame");
            App.Tap("Setup Account To Sell Tickets");
            Assert.Contains("entry Sl1: \"1 High St\"", App.Screen());
            Assert.Contains("entry PhoneNumber", App.Screen());
            // The bank fields stay hidden while the phone number or address is incomplete.
            Assert.DoesNotContain("Sortcode", App.Screen());

            App.Type("PhoneNumber", "07920112233");
            App.Type("Sl2", "Headingley");
            App.Type("City", "Leeds");
            App.Type("County", "West Yorkshire");
            App.Type("Country", "United Kingdom");
            App.Type("Postcode", "LS6 1AA");
            // The page takes a national number; the service wants the international form.
            App.Tap("Update");
            // The national form 07920112233 is refused; only the +44 form is accepted and saved.
            Assert.Equal("Invalid Phone Number Format", App.Alerts.Single().Message);
            App.Answer("Ok");
            App.Type("PhoneNumber", "+447920112233");
            App.Tap("Update");
            // The success alert is answered without checking its text; the saved user is checked
            // instead.
            App.Answer("Ok");
            var user = Service.Store.User(owner.Id);
            Assert.Equal(("+447920112233", "Headingley", "LS6 1AA"), (user.PhoneNumber, user.Sl2, user.Postcode));

            // With the phone number and address saved, reopening the row now shows the bank
            // fields.
            App.Tap("Setup Account To Sell Tickets");
            App.Type("Sortcode", "123456");
            App.Type("AccountNumber", "12345678");
            // Tapping the club selects it as the club that will sell tickets.
            App.Tap("Sally's Cellar");
            App.Tap("TermsLabel");
            Assert.IsType<StripeFullServiceAgreement>(App.CurrentPage);
            App.Tap("Close");
            App.Tap("tap#2");
            App.Tap("Submit");
            Assert.Equal("Business account setup for Sally's Cellar. You can now start selling tickets.", App.Alerts.Single().Message);
            App.Answer("Ok");

            var account = Service.Store.ConnectAccounts.Single(a => a.UserId == owner.Id);
            // Last4 keeps the last four digits of account number 12345678, that is 5678.
            Assert.Equal((clubId, "5678"), (account.ClubId, account.Last4));
            // CanSellTickets is an int flag, set to 1 once the club's account exists.
            Assert.Equal(1, Service.Store.Club(clubId).CanSellTickets);
            Assert.IsType<ProfilePage>(App.CurrentPage);
            App.Tap("SettingsFrame");
            // Once the account exists, the settings row is hidden.
            Assert.DoesNotContain("Setup Account To Sell Tickets", App.Screen());
        }

        [Fact]
        public void TheBankFormRefusesAShortSortcodeOrNoClubAndTheServerRefusesAClubThatSellsAlready()
        {
            var owner = Account.Register(Service, "Ada");
            var clubId = owner.NewClub("Busy Cellar");
            owner.Call(HttpMethod.Put, "user/update/{uid}", "phoneNumber", "+447920112233", "sl1", "1 High St", "sl2", "Headingley", "city", "Leeds",
                "county", "West Yorkshire", "country", "United Kingdom", "postcode", "LS6 1AA");
            var coAdmin = Account.Register(Service, "Cy");
            owner.Call(HttpMethod.Post, "comedyclub/admin/create/{uid}", "comedy_club_id", clubId.ToString(), "comedian_id", coAdmin.Id.ToString());
            // The co-admin's account for the same club is what makes the owner's later submit fail
            // on the server.
            coAdmin.NewStripeAccount(clubId, "654321", "87654321");
            SignIn(owner);
            App.Tap("Profile");
            App.Tap("SettingsFrame");
            App.Tap("Setup Account To Sell Tickets");
            App.Tap("tap#2");

            // Five digits are refused as a sortcode; six pass.
            App.Type("Sortcode", "12345");
            App.Type("AccountNumber", "12345678");
            App.Tap("Submit");
            Assert.Equal("Please enter a valid sortcode", App.Alerts.Single().Message);
            App.Answer("Ok");
            App.Type("Sortcode", "123456");
            App.Tap("Submit");
            // With a valid sortcode but no club picked, the next refusal is about the club, so the
            // sortcode is checked first.
            Assert.Equal("Please select atleast one comedy club for ticket sales", App.Alerts.Single().Message);
            App.Answer("Ok");

            App.Tap("Busy Cellar");
            App.Tap("Submit");
            // The server refuses because the club already has an account; the page stays on setup
            // and nothing is stored for the owner.
            Assert.Equal("Busy Cellar already has a business account set up", App.Alerts.Single().Message);
            App.Answer("Ok");
            Assert.IsType<StripeConnectAccountSetupPage>(App.CurrentPage);
            Assert.DoesNotContain(Service.Store.ConnectAccounts, a => a.UserId == owner.Id);
        }

        [Fact]
        public void RegisterAFestivalShowAcceptingTheTermsThenPayItsFee()
        {
            var comic = Account.Register(Service, "Fern");
            SignIn(comic);
            App.Tap("Dashboard");
            App.Tap("Register Your Show!");
            App.Type("ShowName", "Laugh Riot");
            App.Pick("ShowTypePicker", "Stand Up Show");
            App.Type("ActsAppearing", "Fern Tester");
            // Taps in order Wed 12, Mon 10, then Tue 11 twice; the second Tue tap deselects it, so
            // Dates holds Wednesday then Monday in tap order.
            App.Tap("Wed12Frame");
            App.Tap("Mon10Frame");
            App.Tap("Tue11Frame");
            App.Tap("Tue11Frame");
            App.Type("ShowDescription", "An hour of jokes");
            App.Type("TicketPrices", "£5");
            App.Type("VenueCapacity", "80");
            App.Type("VenueName", "The Attic");
            App.Type("Sl1", "2 Low St");
            App.Type("Sl2", "Soho");
            App.Type("Town", "Westminster");
            App.Type("PostCode", "W1 1AA");
            App.Tap("Register Show");
            Assert.Equal("Please accept the RenleLia comedy festival terms and conditions", App.Alerts.Single().Message);
            App.Answer("Ok");
            App.Tap("Read the terms and conditions");
            Assert.IsType<RenleLiaComedyFestivalTermsAndConditionsPage>(App.CurrentPage);
            App.Tap("Close");
            App.Tap("I accept the RenleLia Comedy Festival terms and conditions");
            App.Tap("Register Show");

            Assert.IsType<ComedyFestivalPaymentPage>(App.CurrentPage);
            var show = Service.Store.FestivalShows.Single(s => s.UserId == comic.Id);
            // The town Westminster with postcode W1 1AA is stored as venue city London.
            Assert.Equal(("Laugh Riot", "Stand Up Show", "Wednesday 12th January, Monday 10th January, ", "The Attic", "London"),
                (show.ShowName, show.ShowType, show.Dates, show.VenueName, show.VenueCity));
            TypeCard("4242424242424242", "1229", "123");
            // Pay is off, so this first attempt is declined and the show stays unpaid.
            App.Tap("ProcessPaymentButton");
            Assert.Equal("Your card was declined.", App.Alerts.Single().Message);
            App.Answer("Ok");
            Assert.False(show.Paid);

            TypeCard("378282246310005", "1229", "1234");
            // The second card is approved because Pay is on for this tap only; the show is then
            // marked paid and the app returns to the dashboard.
            TapPaid("ProcessPaymentButton");
            Assert.Contains("[button] ✓ Payment Complete", App.Shown);
            Assert.True(show.Paid);
            Assert.IsType<DashboardPage>(App.CurrentPage);
        }

        [Fact]
        public void AValidTicketIsMarkedScannedAtTheDoorOnceOnlyAndAForgedOrAnotherGigsTicketIsRefused()
        {
            var owner = Account.Register(Service, "Dora");
            var gigId = NewTicketedGig(owner, "Door Night");
            // A second owner's gig, used to check that the scanner lists only the signed-in
            // owner's gigs and refuses that gig's ticket.
            var otherGigId = NewTicketedGig(Account.Register(Service, "Otto"), "Other Night");
            var buyer = Account.Register(Service, comedian: false);
            // Each ticket is bought through the service, not through the app.
            Buy(buyer, gigId, 1);
            Buy(buyer, otherGigId, 1);
            var ticket = Service.Store.TicketsIssued.Single(t => t.GigId == gigId);
            // The camera first returns this ticket's id with a wrong token.
            SignIn(owner, o => o.Camera = QrOf(ticket, "forged"));
            App.Tap("Profile");
            App.Tap("SettingsFrame");
            App.Tap("Ticket QR Scanner");
            Assert.Contains("label: Door Night", App.Screen());
            Assert.DoesNotContain("label: Other Night", App.Screen());

            App.Tap("Door Night");
            Assert.Equal("Ticket not valid", App.Alerts.Single().Message);
            App.Answer("Ok");
            // A refused scan leaves IsScanned at 0.
            Assert.Equal(0, ticket.IsScanned);

            App.Back();
            // The real token now; CameraPayload sets what the camera returns for the next scans.
            Phone.CameraPayload = QrOf(ticket);
            App.Tap("Door Night");
            // A good scan plays the success sound, raises no alert and sets IsScanned to 1.
            Assert.Contains("[plays] https://media.example/sounds/ticketScannedSuccess.mp3", App.Shown);
            Assert.Empty(App.Alerts);
            Assert.Equal(1, ticket.IsScanned);

            App.Back();
            // Scanning the same payload again is refused.
            App.Tap("Door Night");
            Assert.Equal("Ticket has already been scanned", App.Alerts.Single().Message);
            App.Answer("Ok");

            App.Back();
            // A valid ticket of the other gig, scanned at Door Night.
            Phone.CameraPayload = QrOf(Service.Store.TicketsIssued.Single(t => t.GigId == otherGigId));
            App.Tap("Door Night");
            Assert.Equal("Ticket scanned does not exist for this gig", App.Alerts.Single().Message);
            // The refused ticket of the other gig is not marked as scanned.
            Assert.Equal(0, Service.Store.TicketsIssued.Single(t => t.GigId == otherGigId).IsScanned);
        }
    }
}
