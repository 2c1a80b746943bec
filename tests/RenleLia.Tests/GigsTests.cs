/*
 * Drives the app's gig screens: the upcoming list grouped by month with its badges and refresh,
 * the place-and-date filter, and a gig's details. It also covers applying with its conditions and
 * the server's refusals, withdrawing with an email to the host, naming a bringer and confirming,
 * cancelling, the organiser's own gigs and the running order. Each test registers its own host and
 * makes clubs and gigs through AddGig, mostly in a county used by that test alone, then narrows
 * the list to that county with ShowOnly so other tests' gigs stay out of view. Upcoming, MyGigs
 * and Comedians read a ListView's ItemsSource inside App.Run, and assertions compare those items,
 * label texts from Text, alerts and the records in Service.Store.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using MvvmHelpers;
using RenleLia.Views;
using Xamarin.Forms;
using Xunit;
using Gig = RenleLia.Models.Gig;

namespace RenleLia.Tests
{
    /// <summary>Upcoming gigs, the filter, a gig's page, applying, withdrawing, confirming, cancelling, my gigs and the running order.</summary>
    public class GigsTests : AppTest
    {
        public GigsTests(ServiceFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void UpcomingGigsComeByMonthWithTheBadgesAndRefresh()
        {
            // The host is a comedian and Uma is not; the host's room with Uma carries one message.
            var host = Account.Register(Service, "Olly");
            var uma = Account.Register(Service, "Uma", comedian: false);
            // Today at midnight: before any other test's gig on the first page.
            AddGig(host, "Italy", "Agrigento", DateTime.Today, "Early Laughs " + host.Id, "00:00:00");
            host.NewRoom(uma, "Fancy a gig?");

            SignIn(uma);

            // Both badges show 1 right after sign-in.
            Assert.Equal("1", App.Find<Label>("UnreadMessagesCountLabel").Text);
            Assert.Equal("1", App.Find<Label>("NotificationCountLabel").Text);
            // Month headers are matched by their English month name, taken from the invariant
            // culture.
            var month = CultureInfo.InvariantCulture.DateTimeFormat.GetMonthName(DateTime.Today.Month);
            Assert.Contains("Early Laughs " + host.Id, Upcoming().First(g => g.Month == month).Gigs);

            // A gig added after the list loaded is missing until the refresh below.
            AddGig(host, "Italy", "Agrigento", DateTime.Today, "Late Addition " + host.Id, "00:00:00");
            var list = App.Find<ListView>("UpcomingGigs");
            // BeginRefresh starts the list's refresh as a pull would, and it has ended by the next
            // check, since IsRefreshing is then false.
            App.Run(async () => list.BeginRefresh());

            Assert.Contains("Late Addition " + host.Id, Upcoming().First(g => g.Month == month).Gigs);
            Assert.False(list.IsRefreshing);
            // Early Laughs appears once, so the refresh replaces the list rather than adding to
            // it.
            Assert.Single(Upcoming().SelectMany(g => g.Gigs), name => name == "Early Laughs " + host.Id);
        }

        [Fact]
        public void FilterByPlaceAndDateShowsChipsAndMatchingGigsThenAnyClearsIt()
        {
            var host = Account.Register(Service, "Olly");
            int year = DateTime.Today.Year;
            // Four gigs: two in Alessandria after the from date, one tomorrow before it, and one
            // after it in Asti.
            AddGig(host, "Italy", "Alessandria", new DateTime(year + 1, 9, 3), "September Show");
            AddGig(host, "Italy", "Alessandria", new DateTime(year + 2, 1, 15), "New Year Show");
            AddGig(host, "Italy", "Alessandria", DateTime.Today.AddDays(1), "Too Soon Show");
            AddGig(host, "Italy", "Asti", new DateTime(year + 1, 9, 4), "Elsewhere Show");
            SignIn(host);

            // The from date, 1 August next year, is picked as yyyy-MM-dd and shown as dd/MM/yyyy,
            // so the chip reads 01/08/ followed by year + 1.
            ShowOnly("🇮🇹 Italy", "Alessandria", new DateTime(year + 1, 8, 1));

            Assert.Equal(("Italy", "Alessandria", "01/08/" + (year + 1)),
                (App.Find<Label>("CountrySet").Text, App.Find<Label>("CountySet").Text, App.Find<Label>("FromDateSet").Text));
            // Only the two later Alessandria gigs are left, September's header before January's of
            // the year after, so months come in date order across years.
            Assert.Equal(new[] { ("September", "September Show"), ("January", "New Year Show") },
                Upcoming().SelectMany(g => g.Gigs.Select(name => (g.Month, name))));

            App.Tap("Filter");
            // Setting the country to Any clears both place chips but keeps the date. Elsewhere
            // Show now appears, and Too Soon Show stays out because of the date alone.
            App.Pick("CountryPicker", "Any");
            App.Tap("Done");

            Assert.DoesNotContain("CountrySet", App.Screen());
            Assert.DoesNotContain("CountySet", App.Screen());
            Assert.Contains("FromDateSet", App.Screen());
            Assert.Contains("Elsewhere Show", Upcoming().SelectMany(g => g.Gigs));
            Assert.DoesNotContain("Too Soon Show", Upcoming().SelectMany(g => g.Gigs));
        }

        [Fact]
        public void AGigShowsItsDetailsAndTheOrganiserSeesWhoApplied()
        {
            var host = Account.Register(Service, "Olly");
            var cal = Account.Register(Service, "Cal");
            var gig = AddGig(host, "Italy", "Aosta", DateTime.Today.AddDays(4), "Aosta Night");
            // A seven-minute spot (type 2) with the bringer flag, which the page shows as "7
            // minutes" and ", Bringer".
            var spot = host.NewSpot(gig, 2, "b");
            // A ticket priced at 7.5 is shown as £7.50.
            host.NewTicket(gig, "Early Bird", 20, 7.5);
            // The MC is set straight on the stored gig rather than through a call.
            Service.Store.Gig(gig).Mc = "Mo Mic";
            cal.Apply(gig, spot);
            SignIn(host);
            ShowOnly("🇮🇹 Italy", "Aosta");

            App.Tap("Aosta Night");

            Assert.IsType<GigPage>(App.CurrentPage);
            // The times come from AddGig's defaults, and the club's city is the county plus "
            // Town".
            Assert.Equal(("Aosta Night", "19:30:00 - 22:00:00", "MC: Mo Mic", "Early Bird", "£7.50", "Aosta Night Club", "Aosta Town"),
                (Text("TitleLabel"), Text("TimeLabel"), Text("MCLabel"), Text("FirstTicketTitle"), Text("FirstTicketPrice"), Text("ComedyClubName"), Text("ComedyClubCity")));
            Assert.Contains("label: 7 minutes", App.Screen());
            Assert.Contains("label: , Bringer", App.Screen());

            // The organiser's Comedians tab lists Cal with the status of the application made
            // above.
            App.Tap("Comedians");

            Assert.Contains("label: Cal", App.Screen());
            Assert.Contains("label: Applied", App.Screen());
        }

        [Fact]
        public void ApplyingAgreesToTheSpotsConditionsAndIsRecorded()
        {
            var host = Account.Register(Service, "Olly");
            var ann = Account.Register(Service, "Ann");
            var gig = AddGig(host, "Italy", "Arezzo", DateTime.Today.AddDays(5), "Arezzo Night");
            // On a bringer and stayer spot, the apply confirmation is followed by one more Yes for
            // each condition: "Just one thing", then "Ok and another thing".
            var spot = host.NewSpot(gig, 3, "bs");
            SignIn(ann);
            ShowOnly("🇮🇹 Italy", "Arezzo");
            App.Tap("Arezzo Night");

            App.Tap("Apply");
            App.Answer("Yes");
            Assert.Equal("Just one thing", App.Alerts.Single().Title);
            App.Answer("Yes");
            Assert.Equal("Ok and another thing", App.Alerts.Single().Title);
            App.Answer("Yes");

            Assert.Equal("Thanks for applying!", App.Alerts.Single().Title);
            App.Answer("I Understand!");
            // The store holds status 1 once the application is made, and the page then offers
            // Withdraw.
            Assert.Equal(1, Service.Store.Applications.Single(a => a.UserId == ann.Id && a.SpotId == spot).Status);
            Assert.Equal("You have applied, we will notify you if accepted", Text("StatusLabel"));
            Assert.Contains("label: Withdraw", App.Screen());
        }

        [Fact]
        public void AClubsProfileRequirementOrADeclinedConditionStopsTheApplication()
        {
            var host = Account.Register(Service, "Olly");
            var ann = Account.Register(Service, "Ann");
            var strict = AddGig(host, "Italy", "Ascoli Piceno", DateTime.Today.AddDays(5), "Strict Night");
            host.NewSpot(strict, 1);
            // Strict Night's club requires a bio only, with the other requirement fields sent
            // empty, and Ann is registered with no bio.
            host.Call(HttpMethod.Post, "comedyclub/applicant-requirements/create/{uid}", "comedy_club_id", Service.Store.Gig(strict).ClubId.ToString(),
                "profile_picture", "", "performance_link", "", "number_of_gigs", "", "bio", "1");
            var bringer = AddGig(host, "Italy", "Ascoli Piceno", DateTime.Today.AddDays(6), "Bringer Night");
            host.NewSpot(bringer, 1, "b");
            SignIn(ann);
            ShowOnly("🇮🇹 Italy", "Ascoli Piceno");

            // Answering No to the bringer condition ends the application before it is sent.
            App.Tap("Bringer Night");
            App.Tap("Apply");
            App.Answer("Yes");
            App.Answer("No");
            App.Back();
            App.Tap("Strict Night");
            App.Tap("Apply");
            App.Answer("Yes");

            // The requirement check names the missing Bio at the end of its message, and Fix Now
            // opens the profile editor; neither gig gets an application from Ann.
            Assert.Equal("Wait!", App.Alerts.Single().Title);
            Assert.EndsWith("Bio", App.Alerts.Single().Message);
            App.Answer("Fix Now");
            Assert.IsType<EditProfilePage>(App.CurrentPage);
            Assert.DoesNotContain(Service.Store.Applications, a => a.UserId == ann.Id);
        }

        [Fact]
        public void TheServersRefusalsAreShown()
        {
            var host = Account.Register(Service, "Olly");
            var ann = Account.Register(Service, "Ann");
            var banned = AddGig(host, "Italy", "Asti", DateTime.Today.AddDays(3), "Banned Night");
            host.NewSpot(banned, 1);
            // A 30-day, non-permanent ban from today keeps Ann out of this club, so the server
            // refuses her with 403.
            host.Call(HttpMethod.Post, "comedyclub/comedian-bans/create/{uid}", "comedy_club_id", Service.Store.Gig(banned).ClubId.ToString(), "comedian_id", ann.Id.ToString(),
                "blocked_from", DateTime.Today.ToString("yyyy-MM-dd"), "blocked_to", DateTime.Today.AddDays(30).ToString("yyyy-MM-dd"), "permanent_block", "0", "reason_for_block", "Heckling");
            var twice = AddGig(host, "Italy", "Asti", DateTime.Today.AddDays(4), "Twice Night");
            var twiceSpot = host.NewSpot(twice, 1);
            var today = AddGig(host, "Italy", "Asti", DateTime.Today, "Tonight Night");
            var todaySpot = host.NewSpot(today, 1);
            // Ann applies for tonight's gig before signing in, so the gig opens with Withdraw.
            ann.Apply(today, todaySpot);
            SignIn(ann);
            ShowOnly("🇮🇹 Italy", "Asti");

            App.Tap("Banned Night");
            App.Tap("Apply");
            App.Answer("Yes");
            Assert.Equal("403 Forbidden", App.Alerts.Single().Title);
            App.Answer("Ok");
            App.Back();

            App.Tap("Twice Night");
            // Ann applies while the page is already open, so the app's own apply meets the
            // server's 409.
            ann.Apply(twice, twiceSpot);
            App.Tap("Apply");
            App.Answer("Yes");
            Assert.Equal("409 Conflict", App.Alerts.Single().Title);
            App.Answer("Ok");
            App.Back();

            App.Tap("Tonight Night");
            // Withdrawing on the gig's day is refused with a message, and the status stays 1.
            App.Tap("Withdraw");
            App.Answer("Yes");
            Assert.Equal("You are not allowed to withdraw on the day of the gig.", App.Alerts.Single().Message);
            Assert.Equal(1, Service.Store.Applications.Single(a => a.UserId == ann.Id && a.SpotId == todaySpot).Status);
        }

        [Fact]
        public void WithdrawThenEmailTheHostWhy()
        {
            var host = Account.Register(Service, "Olly");
            var ann = Account.Register(Service, "Ann");
            // The gig is eight days ahead, so the withdrawal is allowed.
            var gig = AddGig(host, "Italy", "Avellino", DateTime.Today.AddDays(8), "Avellino Night");
            var spot = host.NewSpot(gig, 1);
            ann.Apply(gig, spot);
            SignIn(ann);
            ShowOnly("🇮🇹 Italy", "Avellino");
            App.Tap("Avellino Night");

            App.Tap("Withdraw");
            // Withdrawing sets status 4 before any email is sent, then opens the page for the
            // reason.
            App.Answer("Yes");

            Assert.IsType<EmailHostWithdrawReasonPage>(App.CurrentPage);
            Assert.Equal(4, Service.Store.Applications.Single(a => a.UserId == ann.Id && a.SpotId == spot).Status);
            // A reason this short is refused with an alert, and no mail is sent.
            App.Type("EmailBody", "Ill.");
            App.Tap("SendEmailButton");
            Assert.Equal("You must write a valid message to the promoter.", App.Alerts.Single().Message);
            App.Answer("Ok");
            App.Type("EmailBody", "Sorry, I have the flu that night.");
            App.Tap("SendEmailButton");

            Assert.IsType<GigPage>(App.CurrentPage);
            Assert.Empty(App.Alerts);
            // Exactly one mail from Ann goes to the club's email from AddGig and a second address;
            // its subject opens with her full name and the gig's name, and its body is the text
            // typed.
            var mail = Service.Store.Mail.Single(m => m.From == ann.Email);
            Assert.Equal(new[] { "host" + host.Id + "@club.example", "devteam@mailhost.example" }, mail.To);
            Assert.StartsWith("Ann Tester Reason For Withdrawing From Avellino Night on ", mail.Subject);
            Assert.Equal("Sorry, I have the flu that night.", mail.Body.Trim());
            Assert.Equal("You have withdrawn", Text("StatusLabel"));
        }

        [Fact]
        public void NameTheBringerThenConfirmAnAcceptedSpot()
        {
            var host = Account.Register(Service, "Olly");
            var ann = Account.Register(Service, "Ann");
            var gig = AddGig(host, "Italy", "Bari", DateTime.Today.AddDays(9), "Bari Night");
            // A bringer spot that must be confirmed. The application is accepted (status 2) by
            // editing the store record, and the page shows it as needing confirmation.
            var spot = host.NewSpot(gig, 1, "bc");
            ann.Apply(gig, spot);
            var application = Service.Store.Applications.Single(a => a.UserId == ann.Id && a.SpotId == spot);
            application.Status = 2;
            SignIn(ann);
            ShowOnly("🇮🇹 Italy", "Bari");
            App.Tap("Bari Night");
            Assert.Equal("You must confirm your spot", Text("StatusLabel"));

            // The prompt shows its title, question and buttons; the answer is saved on the
            // application, and the button turns into Update Bringer Name.
            App.Tap("AddBringNameButton");
            Assert.Equal("prompt \"Bringer Name\": What is your bringer's name? [Submit] [Cancel]", App.Alerts.Single().ToString());
            App.Answer("Bea");
            Assert.Equal(("Bea", "Bea", "Update Bringer Name"), (application.BringerName, Text("BringerNameLabel"), Text("AddBringNameButton")));
            // The second prompt opens holding the saved name, and the new answer replaces it.
            App.Tap("AddBringNameButton");
            Assert.Equal("Bea", App.Alerts.Single().Value);
            App.Answer("Bo");
            Assert.Equal("Bo", application.BringerName);

            // Confirming sets status 6, and the page stays a GigPage showing the confirmed status.
            App.Tap("Confirm");
            App.Answer("Yes");

            Assert.Equal(6, application.Status);
            Assert.IsType<GigPage>(App.CurrentPage);
            Assert.Equal("You have confirmed your spot", Text("StatusLabel"));
        }

        [Fact]
        public void TheOrganiserCancelsAGigAndItLeavesTheList()
        {
            var host = Account.Register(Service, "Olly");
            var gig = AddGig(host, "Italy", "Barletta-Andria-Trani", DateTime.Today.AddDays(10), "Doomed Night");
            AddGig(host, "Italy", "Barletta-Andria-Trani", DateTime.Today.AddDays(11), "Safe Night");
            SignIn(host);
            ShowOnly("🇮🇹 Italy", "Barletta-Andria-Trani");
            App.Tap("Doomed Night");

            // Cancelling asks once, then an alert names the gig; the stored gig gets a
            // DateCancelled, and the page shows Gig Cancelled!
            App.Tap("CancelGigButton");
            App.Answer("Yes");

            Assert.Equal("Your gig Doomed Night has been cancelled.", App.Alerts.Single().Message);
            App.Answer("Ok");
            Assert.NotNull(Service.Store.Gig(gig).DateCancelled);
            Assert.Equal("Gig Cancelled!", Text("GigCancelledLabel"));
            App.Back();
            // Filtering again after going back reloads the list, which then holds only Safe Night.
            ShowOnly("🇮🇹 Italy", "Barletta-Andria-Trani");
            Assert.Equal(new[] { "Safe Night" }, Upcoming().SelectMany(g => g.Gigs));
        }

        [Fact]
        public void MyGigsUpcomingOrPastRefreshAndOpen()
        {
            var host = Account.Register(Service, "Olly");
            AddGig(host, "Italy", "Belluno", DateTime.Today.AddDays(2), "Coming Night");
            AddGig(host, "Italy", "Belluno", DateTime.Today.AddDays(-2), "Gone Night");
            SignIn(host);
            // My Gigs sits under Profile and lists the host's own gigs.
            App.Tap("Profile");

            App.Tap("My Gigs");
            Assert.Equal(new[] { "Coming Night" }, MyGigs());
            App.Tap("Past Gigs");
            // Past Gigs shows the gig two days back, and Upcoming the one two days ahead.
            Assert.Equal(new[] { "Gone Night" }, MyGigs());
            App.Tap("Upcoming");
            AddGig(host, "Italy", "Belluno", DateTime.Today.AddDays(1), "Sooner Night");
            var list = App.Find<ListView>("GigsList");
            App.Run(async () => list.BeginRefresh());
            // After the refresh, the new gig one day ahead comes before the one two days ahead, so
            // upcoming gigs run soonest first.
            Assert.Equal(new[] { "Sooner Night", "Coming Night" }, MyGigs());
            App.Tap("Coming Night");

            Assert.Equal("Coming Night", Text("TitleLabel"));
        }

        [Fact]
        public void TheRunningOrderShowsBothSections()
        {
            var host = Account.Register(Service, "Olly");
            var gig = AddGig(host, "Italy", "Benevento", DateTime.Today.AddDays(12), "Benevento Night");
            // A ten-minute spot that takes 3 applicants.
            var spot = host.NewSpot(gig, 3);
            // Four comedians apply for the spot, and each status is then overwritten in the store:
            // Ava 2, Ben 6, Cat 2, Dan 1.
            var acts = new[] { ("Ava", 2), ("Ben", 6), ("Cat", 2), ("Dan", 1) }.Select(a =>
            {
                var comedian = Account.Register(Service, a.Item1);
                comedian.Apply(gig, spot);
                Service.Store.Applications.Single(x => x.UserId == comedian.Id).Status = a.Item2;
                return comedian;
            }).ToList();
            SignIn(host);
            ShowOnly("🇮🇹 Italy", "Benevento");
            App.Tap("Benevento Night");

            // After opening, the store holds 3 running-order rows for the gig, as many as the
            // comedians listed across both sections; Dan, left at status 1, is in neither.
            App.Tap("RunningOrderButton");

            Assert.IsType<RunningOrderPage>(App.CurrentPage);
            Assert.Equal(new[] { "Ava", "Ben" }, Comedians("FirstSectionResults"));
            App.Tap("2nd Section");
            Assert.Equal(new[] { "Cat" }, Comedians("SecondSectionResults"));
            Assert.Equal(3, Service.Store.RunningOrders.Count(r => r.GigId == gig));
        }

        /// <summary>Makes host's club at that place, a gig there on that day, and returns the gig's id.</summary>
        static int AddGig(Account host, string country, string county, DateTime date, string name, string start = "19:30:00") =>
            host.NewGig(host.NewClub(name + " Club", "host" + host.Id + "@club.example", "1 High St", null, null, county + " Town", county, country, "AB1"),
                name, date, start, "22:00:00", "A night of jokes");

        /// <summary>Filters the upcoming list to one place (and from a day), as a user would.</summary>
        void ShowOnly(string country, string county, DateTime? from = null)
        {
            App.Tap("Filter");
            App.Pick("CountryPicker", country);
            // Picking Any before the county means the county is always picked anew, whatever the
            // filter held before; the cancel test calls this twice with the same county.
            App.Pick("CountyPicker", "Any");
            App.Pick("CountyPicker", county);
            if (from != null)
                App.Pick("DateFromPicker", from.Value.ToString("yyyy-MM-dd"));
            App.Tap("Done");
        }

        string Text(string name)
        {
            var element = App.Find<Element>(name);
            // Returns a Label's text, or else a Button's; any other element throws on the cast.
            return (element as Label)?.Text ?? ((Button)element).Text;
        }

        /// <summary>The upcoming list: each month's header with its gigs' names.</summary>
        List<(string Month, List<string> Gigs)> Upcoming()
        {
            var list = App.Find<ListView>("UpcomingGigs");
            // Each group's key is the month header and its items are Gig models, of which only the
            // name is kept.
            return App.Run(async () => ((IEnumerable<Grouping<string, Gig>>)list.ItemsSource).Select(g => (g.Key, g.Select(x => x.name).ToList())).ToList());
        }

        List<string> MyGigs()
        {
            var list = App.Find<ListView>("GigsList");
            // My Gigs binds a flat list of Gig models, not groups.
            return App.Run(async () => ((IEnumerable<Gig>)list.ItemsSource).Select(g => g.name).ToList());
        }

        List<string> Comedians(string section)
        {
            var list = App.Find<ListView>(section);
            // Each running-order row names its comedian by first name.
            return App.Run(async () => ((IEnumerable<RenleLia.Models.RunningOrder>)list.ItemsSource).Select(r => r.comedian.FirstName).ToList());
        }
    }
}
