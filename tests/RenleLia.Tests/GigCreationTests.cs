/*
 * Drives the multi-step gig creation flow (details and dates, then spots, then a ticket) and the
 * gig and spot edit pages, checking the results in the service's Store. NewClub creates a club in
 * an Italian province through the API. FillOneEveningGig fills the details step and moves on to
 * spots. OpenMyGig finds a gig in My Gigs by the names GigNames reads from the ListView on the UI
 * thread. Some tests change spots through the Store or the API between page steps to check what
 * the pages do when the server refuses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using Headless;
using MvvmHelpers;
using RenleLia.Views;
using Xamarin.Forms;
using Xunit;
using Gig = RenleLia.Models.Gig;

namespace RenleLia.Tests
{
    /// <summary>Creating a gig with its spots and ticket, editing a gig and its image, editing a spot.</summary>
    public class GigCreationTests : AppTest
    {
        /// <summary>
        /// A small PNG image, written to the pictures folder so the gig image picker has a file to
        /// choose.
        /// </summary>
        static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg==");

        public GigCreationTests(ServiceFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void ANewGigOnTwoDatesGetsItsSpotsTicketAndImageAndIsListed()
        {
            var host = Account.Register(Service, "Hal");
            var club = NewClub(host, "Bergamo");
            // The club gets a Stripe account, so a priced ticket is accepted here. In the next
            // test, with no such account, the page allows only free tickets.
            host.NewStripeAccount(club, "10-20-30");
            var first = DateTime.Today.AddDays(3);
            SignIn(host);
            File.WriteAllBytes(Path.Combine(Phone.PicturesDir, "poster.png"), Png);
            App.Tap("Profile");

            App.Tap("CreateGigFrame");
            App.Type("Name", "Two Night Stand " + host.Id);
            App.Type("GigDescription", "Jokes twice");
            App.Pick("Date", first.ToString("yyyy-MM-dd"));
            App.Pick("StartTime", "19:30");
            App.Pick("EndTime", "22:00");
            // Each "Add Date" adds the picked date, so two gigs are made, a week apart.
            App.Tap("Add Date");
            App.Pick("Date", first.AddDays(7).ToString("yyyy-MM-dd"));
            App.Tap("Add Date");
            App.Tap("Choose Image");
            App.Tap("Next");
            App.Pick("SpotTypePicker", "10 Mins");
            App.Type("Fee", "20");
            App.Type("ApplicantLimit", "3");
            App.Tap("MustConfirm");
            App.Tap("IsBringer");
            App.Tap("Create Spot");
            // "Yes" stays on the spot step for another spot; the "No" below moves on to the ticket
            // step.
            App.Answer("Yes");
            App.Pick("SpotTypePicker", "30 Mins");
            App.Type("Fee", "0");
            App.Type("ApplicantLimit", "2");
            App.Tap("Create Spot");
            App.Answer("No");
            App.Type("Quantity", "50");
            App.Type("Price", "12.50");
            App.Tap("Create Ticket");

            Assert.IsType<ProfilePage>(App.CurrentPage);
            var gigs = Service.Store.Gigs.Where(g => g.ClubId == club).OrderBy(g => g.Date).ToList();
            // Both gigs are found by the club's id and ordered by date.
            Assert.Equal(new[] { first, first.AddDays(7) }, gigs.Select(g => g.Date));
            Assert.All(gigs, gig =>
            {
                // StartTime and EndTime are formatted with hh\:mm, for example "19:30-22:00".
                Assert.Equal(("Two Night Stand " + host.Id, "Jokes twice", host.Id, "19:30-22:00"), (gig.Name, gig.Description, gig.UserId, gig.StartTime.ToString(@"hh\:mm") + "-" + gig.EndTime.ToString(@"hh\:mm")));
                Assert.EndsWith("/poster.png", gig.Image);
                // The tuples are (Length, Fee, ApplicantLimit, MustConfirm, IsPaid, IsBringer).
                // IsPaid follows the fee: 1 for the £20 spot and 0 for the free one.
                Assert.Equal(new[] { (10, 20.0, 3, 1, 1, 1), (30, 0.0, 2, 1, 0, 0) },
                    Service.Store.Spots.Where(s => s.GigId == gig.Id).OrderBy(s => s.Length).Select(s => (s.Length, s.Fee, s.ApplicantLimit, s.MustConfirm, s.IsPaid, s.IsBringer)));
                var ticket = Service.Store.Tickets.Single(t => t.GigId == gig.Id);
                // The ticket is stored with the title General Admission, which was never typed.
                Assert.Equal(("General Admission", 50, 12.5), (ticket.Title, ticket.Quantity, ticket.Price));
            });

            App.Tap("MyGigsFrame");
            Assert.Equal(2, GigNames("GigsList").Count(name => name == "Two Night Stand " + host.Id));
            App.Back();
            App.Tap("Upcoming Jokes");
            App.Tap("Filter");
            App.Pick("CountryPicker", "🇮🇹 Italy");
            App.Pick("CountyPicker", "Any");
            App.Pick("CountyPicker", "Bergamo");
            App.Tap("Done");
            var upcoming = App.Find<ListView>("UpcomingGigs");
            // Upcoming gigs are grouped, so the groups are flattened to gig names.
            Assert.Contains("Two Night Stand " + host.Id, App.Run(async () => ((IEnumerable<Grouping<string, Gig>>)upcoming.ItemsSource).SelectMany(g => g.Select(x => x.name)).ToList()));
        }

        [Fact]
        public void EachStepRefusesWhatItsChecksDoNotAllowAndSkippedTicketsMakeNone()
        {
            var host = Account.Register(Service, "Ivy");
            var club = NewClub(host, "Biella");
            SignIn(host);
            App.Tap("Profile");
            App.Tap("CreateGigFrame");

            // Next with no name entered is refused before anything else is checked.
            App.Tap("Next");
            Assert.Equal("Please enter the name of your gig", App.Alerts.Single().Message);
            App.Answer("Ok");
            FillOneEveningGig("Careful Night", "Checked twice");
            // An empty fee is refused.
            App.Tap("Create Spot");
            Assert.Equal("Please enter a fee, if unpaid put 0", App.Alerts.Single().Message);
            App.Answer("Ok");
            App.Type("Fee", "0");
            App.Type("ApplicantLimit", "4");
            App.Tap("Create Spot");
            App.Answer("Yes");
            App.Type("Fee", "5");
            App.Type("ApplicantLimit", "1");
            // The spot type is still on its first choice, which the alert names as 5 mins, so a
            // second spot of that length is refused.
            App.Tap("Create Spot");
            Assert.Equal("You already have a spot of 5 mins for this gig", App.Alerts.Single().Message);
            App.Answer("Ok");
            App.Pick("SpotTypePicker", "7 Mins");
            App.Tap("Create Spot");
            App.Answer("No");
            App.Type("Quantity", "20");
            App.Type("Price", "8");
            App.Tap("Create Ticket");
            // This club has no Stripe account, so the £8 ticket is refused.
            Assert.StartsWith("You can only sell free tickets", App.Alerts.Single().Message);
            App.Answer("Ok");
            // Skip ends the flow without a ticket.
            App.Tap("Skip");

            Assert.IsType<ProfilePage>(App.CurrentPage);
            var gig = Service.Store.Gigs.Single(g => g.ClubId == club);
            // The stored spots are the 5-minute free spot for 4 applicants and the 7-minute £5
            // spot for 1.
            Assert.Equal(new[] { (5, 0.0, 4), (7, 5.0, 1) }, Service.Store.Spots.Where(s => s.GigId == gig.Id).OrderBy(s => s.Length).Select(s => (s.Length, s.Fee, s.ApplicantLimit)));
            Assert.DoesNotContain(Service.Store.Tickets, t => t.GigId == gig.Id);
        }

        [Fact]
        public void ASpotTheServerRefusesLeavesTheDoneButtonWhenTicketsAreSkipped()
        {
            var host = Account.Register(Service, "Jo");
            NewClub(host, "Brindisi");
            SignIn(host);
            App.Tap("Profile");
            App.Tap("CreateGigFrame");
            FillOneEveningGig("Refused Night", "No spots");
            App.Type("Fee", "0");
            App.Type("ApplicantLimit", "2");
            App.Tap("Create Spot");
            App.Answer("No");
            // The gig about to be made already has a 5 minute spot in the service, which refuses the page's.
            Service.Store.Spots.Add(new Server.Data.Spot { Id = Service.Store.NextId("spot"), GigId = Service.Store.NextId("gig") + 1, Length = 5 });
            // On Skip the gig is made and its spot sent. The spot meets the 5-minute spot already
            // in the Store and is refused.
            App.Tap("Skip");

            // The alert's title carries the HTTP status.
            Assert.Equal("403 Forbidden", App.Alerts.Single().Title);
            App.Answer("Ok");
            Assert.Contains("label CreatingSpotsLabel: Issue Creating Spots", App.Screen());
            // After the failure the page shows a Done button, which returns to the Profile page.
            App.Tap("Done");
            Assert.IsType<ProfilePage>(App.CurrentPage);
        }

        [Fact]
        public void EditingAGigSavesItsNewDetailsDateAndImage()
        {
            var host = Account.Register(Service, "Jo");
            var gig = host.NewGig(NewClub(host, "Bologna"), "Old Name", DateTime.Today.AddDays(6));
            // March 5 of next year: day 5 and month 3 are both valid months, so a day and month
            // swapped by culture would give a different, still valid, date that the asserts would
            // catch.
            var day = new DateTime(DateTime.Today.Year + 1, 3, 5);
            SignIn(host);
            File.WriteAllBytes(Path.Combine(Phone.PicturesDir, "fresh.png"), Png);
            OpenMyGig("Old Name");

            App.Tap("EditGigButton");
            App.Type("Name", "New Name");
            // The gig's fee is edited here too and must be stored as 15.
            App.Type("Fee", "15");
            App.Type("GigDescription", "Even more jokes");
            App.Pick("Date", day.ToString("yyyy-MM-dd"));
            App.Pick("StartTime", "20:15");
            App.Pick("EndTime", "23:00");
            // Tapping the image preview opens the photo choice.
            App.Tap("EventImagePreview");
            App.Answer("Select a photo");
            // On a phone set to US English, whose own dates put the month first.
            InCulture("en-US", App.Find<Button>("Submit").SendClicked);
            Assert.Equal("Your gig has been successfully updated.", App.Alerts.Single().Message);
            App.Answer("Ok");

            Assert.IsType<GigPage>(App.CurrentPage);
            App.Back();
            // Two Backs leave the gig, and reopening it reads the saved details from the server.
            App.Back();
            OpenMyGig("New Name");
            // The page shows the date as "ddd, MMM dd, yyyy" and the times with seconds.
            Assert.Equal(("New Name", day.ToString("ddd, MMM dd, yyyy"), "20:15:00 - 23:00:00", "Even more jokes"),
                (App.Find<Label>("TitleLabel").Text, App.Find<Label>("DateLabel").Text, App.Find<Label>("TimeLabel").Text, App.Find<Label>("DescriptionLabel").Text));
            Assert.EndsWith("/fresh.png", Service.Store.Gig(gig).Image);
            Assert.Contains("image EventImage: " + Service.Store.Gig(gig).Image, App.Screen());
            Assert.Equal(15, Service.Store.Gig(gig).Fee);
        }

        [Fact]
        public void EditingASpotSavesItsFeeLimitAndFlagsAndClosesApplications()
        {
            var host = Account.Register(Service, "Kit");
            var gig = host.NewGig(NewClub(host, "Bolzano"), "Spot Night", DateTime.Today.AddDays(6));
            // Spot type 3, which the page and the Store are expected to show as 10 minutes.
            var spot = host.NewSpot(gig, 3);
            SignIn(host);
            OpenMyGig("Spot Night");

            App.Tap("Edit#2");
            Assert.IsType<EditSpotPage>(App.CurrentPage);
            App.Type("Fee", "25");
            App.Type("ApplicantLimit", "4");
            App.Tap("IsStayer");
            App.Tap("ApplicationsClosed");
            App.Tap("Update Spot");

            Assert.IsType<GigPage>(App.CurrentPage);
            App.Back();
            App.Back();
            OpenMyGig("Spot Night");
            var screen = App.Screen();
            Assert.Contains("label: 10 minutes", screen);
            Assert.Contains("label: Spots: 4", screen);
            Assert.Contains("label: , £25", screen);
            Assert.Contains("label: , Stayer", screen);
            var saved = Service.Store.Spots.Single(s => s.Id == spot);
            // IsPaid turns to 1 with the £25 fee, and both toggled flags are saved.
            Assert.Equal((10, 25.0, 4, 1, 1, 1), (saved.Length, saved.Fee, saved.ApplicantLimit, saved.IsPaid, saved.IsStayer, saved.ApplicationsClosed));
        }

        [Fact]
        public void EditsRefusedByThePageOrByTheServerChangeNothing()
        {
            var host = Account.Register(Service, "Lou");
            var gig = host.NewGig(NewClub(host, "Brescia"), "Busy Night", DateTime.Today.AddDays(6));
            var five = host.NewSpot(gig, 1);
            var ten = host.NewSpot(gig, 3);
            SignIn(host);
            OpenMyGig("Busy Night");

            App.Tap("EditGigButton");
            // Clearing the name makes the page refuse the form, and the stored name stays.
            App.Type("Name", "");
            App.Tap("Submit");
            Assert.Equal("Please enter the gig title", App.Alerts.Single().Message);
            App.Answer("Ok");
            Assert.Equal("Busy Night", Service.Store.Gig(gig).Name);
            App.Back();

            // Meanwhile, on another phone, the 5 minute spot becomes 7 minutes and the 10 minute one 5 minutes.
            host.Call(HttpMethod.Put, "spot/update/" + five + "/{uid}", "spotType", "2", "applicantLimit", "3");
            host.Call(HttpMethod.Put, "spot/update/" + ten + "/{uid}", "spotType", "1", "applicantLimit", "3");
            App.Tap("Edit#2");
            App.Type("Fee", "9");
            // The gig page still holds the spot lengths it loaded before the API changes. The
            // update clashes with the spot now at 5 minutes, and the server refuses it.
            App.Tap("Update Spot");

            Assert.Equal(("403 Forbidden", "You already have a spot of 5mins for this gig"), (App.Alerts.Single().Title, App.Alerts.Single().Message));
            App.Answer("Ok");
            Assert.IsType<EditSpotPage>(App.CurrentPage);
            // The refused update leaves the first spot at 7 minutes with no fee.
            Assert.Equal((7, 0.0), Service.Store.Spots.Where(s => s.Id == five).Select(s => (s.Length, s.Fee)).Single());
        }

        /// <summary>On CreateGigPage: the gig's name and description, one date two days on from 20:00 to 21:00, then Next.</summary>
        void FillOneEveningGig(string name, string description)
        {
            App.Type("Name", name);
            App.Type("GigDescription", description);
            App.Pick("Date", DateTime.Today.AddDays(2).ToString("yyyy-MM-dd"));
            App.Pick("StartTime", "20:00");
            App.Pick("EndTime", "21:00");
            App.Tap("Add Date");
            App.Tap("Next");
        }

        // A club of host's in that Italian province.
        static int NewClub(Account host, string province) =>
            host.NewClub(province + " Club " + host.Id, "club" + host.Id + "@club.example", "1 Via Roma", null, null, province, province, "Italy", "24100");

        /// <summary>Opens the gig of that name from the Profile tab's My Gigs.</summary>
        void OpenMyGig(string name)
        {
            App.Tap("Profile");
            App.Tap("MyGigsFrame");
            // The list index of the gig is found by its name among the names GigNames reads.
            App.Select("GigsList", GigNames("GigsList").IndexOf(name));
        }

        List<string> GigNames(string list)
        {
            var view = App.Find<ListView>(list);
            // ItemsSource is read on the UI thread through App.Run, and each name comes from the
            // gig model's name field.
            return App.Run(async () => ((IEnumerable<Gig>)view.ItemsSource).Select(g => g.name).ToList());
        }
    }
}
