/*
 * Drives the app's comedy-club screens through the headless App and checks two things after each
 * step: the dumped screen text and the web service's Store. Tests register accounts and create
 * clubs through the service with NewClub, which also places each club at chosen coordinates.
 * SignInAt signs in with a phone location, so the nearest-clubs list has distances to order by.
 * OpenClubOption and PickComedian replay fixed tap sequences, so they assume the signed-in owner
 * has exactly one club and that the comedian search page is open. Some tests change server state
 * partway through, such as deleting the club, to see how the pages report what the server refuses.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using Headless;
using RenleLia.Views;
using Xamarin.Forms;
using Xunit;

namespace RenleLia.Tests
{
    /// <summary>Comedy clubs: nearest clubs, the club page, create, edit, admins, bans and my clubs.</summary>
    public class ClubsTests : AppTest
    {
        public ClubsTests(ServiceFixture fixture) : base(fixture)
        {
        }

        // A club made through the web service, placed where a test wants it (the stand-in has no geocoder).
        int NewClub(Account owner, string name, double lat, double lng)
        {
            // NewClub on the account returns the new id. The coordinates are then written straight
            // into the Store record, so the test alone decides which club is nearer.
            var id = owner.NewClub(name);
            Service.Store.Club(id).Lat = lat;
            Service.Store.Club(id).Lng = lng;
            return id;
        }

        /// <summary>
        /// The sign-in options carry the phone's location, and the nearest-clubs list measures its
        /// distances from these coordinates.
        /// </summary>
        Driver SignInAt(Account account, double lat, double lng) => SignIn(account, o =>
        {
            o.Latitude = lat;
            o.Longitude = lng;
        });

        // The club pages of the owner's only club: Profile > My Comedy Clubs > the club > "..." > choice.
        void OpenClubOption(string choice)
        {
            App.Tap("Profile");
            App.Tap("MyComedyClubFrame");
            // Index 0 is taken as the owner's club, so the helper relies on the owner having
            // exactly one.
            App.Select("ComedyClubsList", 0);
            App.Tap("...");
            // Answer picks this choice from the action sheet that "..." opens, for example
            // "Admins" or "Comedian Bans".
            App.Answer(choice);
        }

        // Finds a comedian by username on ComediansSearchPage and taps them.
        void PickComedian(Account comedian)
        {
            App.Type("SearchBarEntry", comedian.Username);
            // The result is tapped by the display name the search list is expected to show: the
            // first name followed by " Tester".
            App.Tap(comedian.FirstName + " Tester");
        }

        [Fact]
        public void NearestClubsAreListedByDistanceRefreshedUnderAnyCultureAndMapped()
        {
            var owner = Account.Register(Service, "Nora");
            // The user signs in at (10.25, 20.25). Far Cellar is half a degree of latitude away,
            // about 34.5 miles. Near Cellar is a tenth of a degree of longitude away, about 69.17
            // × cos(10.25°) × 0.1 ≈ 6.8 miles, which is the distance the first row must show.
            NewClub(owner, "Far Cellar", 10.75, 20.25);
            NewClub(owner, "Near Cellar", 10.25, 20.35);
            SignInAt(Account.Register(Service, comedian: false), 10.25, 20.25);

            App.Tap("Clubs");
            var screen = App.Screen();
            // Carriage returns are stripped so this multi-line expectation matches whichever line
            // ending the screen dump uses. The club's address is shown across two labels.
            Assert.Contains("row 0\n    label: Near Cellar\n    label: The Cellar,\n    label:  1 High St\n    label: 6.8mi", screen.Replace("\r", ""));
            Assert.Contains("row 1\n    label: Far Cellar", screen.Replace("\r", ""));

            // Under a culture with a decimal comma the list still loads.
            NewClub(owner, "Next Door", 10.25, 20.25);
            var list = App.Find<ListView>("AndroidComedyClubsList");
            // BeginRefresh runs under German culture, which writes decimals with a comma. The list
            // must still reload and put the club at the user's own position on top, at 0.0mi.
            InCulture("de-DE", list.BeginRefresh);
            Assert.Contains("row 0\n    label: Next Door\n    label: The Cellar,\n    label:  1 High St\n    label: 0.0mi", App.Screen().Replace("\r", ""));
            // The refresh must have finished, not been left spinning.
            Assert.False(list.IsRefreshing);

            // After the refresh Next Door is row 0, so index 1 opens Near Cellar.
            App.Select("AndroidComedyClubsList", 1);
            Assert.IsType<ComedyClubPage>(App.CurrentPage);
            Assert.Contains("label TitleLabel: Near Cellar", App.Screen());
            App.Back();

            // The map button is found by its icon's file name.
            App.Tap("feather/map.png");
            Assert.IsType<ComedyClubsMapPage>(App.CurrentPage);
            Assert.Contains("pin Near Cellar (The Cellar, Leeds)", App.Screen());
        }

        [Fact]
        public void WithLocationOffNoClubsAreNear()
        {
            // No coordinates are given at sign-in, so no club may count as near.
            SignIn(Account.Register(Service, comedian: false));

            App.Tap("Clubs");

            Assert.Contains("label: 0 Comedy Clubs Near You", App.Screen());
        }

        [Fact]
        public void ClubPageShowsTheClubAndFollowsAndUnfollowsItAsTheServerReadsBack()
        {
            var owner = Account.Register(Service, "Olga");
            var clubId = NewClub(owner, "Follow Cellar", 20, 30);
            var fan = Account.Register(Service, comedian: false);
            SignInAt(fan, 20, 30);
            App.Tap("Clubs");
            App.Select("AndroidComedyClubsList", 0);

            var screen = App.Screen();
            Assert.Contains("label TitleLabel: Follow Cellar", screen);
            Assert.Contains("label Email: Email: club@mail.example", screen);
            Assert.Contains("label AddressLabel: The Cellar, 1 High St, Leeds, Leeds, W. Yorkshire", screen);
            Assert.Contains("map Mapp: pin Follow Cellar (The Cellar, Leeds)", screen);
            // The fan did not create the club, so the page must not offer to delete it.
            Assert.DoesNotContain("DeleteClubButton", screen);

            App.Tap("Subscribe");
            Assert.Contains(Service.Store.ClubFollows, f => f.UserId == fan.Id && f.ClubId == clubId);
            App.Back();
            // The page is reopened so that the Subscribed state comes from the server reading the
            // follow back, not from what the page remembered.
            App.Select("AndroidComedyClubsList", 0);
            Assert.Contains("tap SubscribedFrame", App.Screen());
            Assert.DoesNotContain("button: Subscribe", App.Screen());

            App.Tap("SubscribedFrame");
            // Unsubscribing asks for confirmation first; only after "Yes" is the follow removed
            // from the Store.
            App.Answer("Yes");
            Assert.Contains("button: Subscribe", App.Screen());
            Assert.DoesNotContain(Service.Store.ClubFollows, f => f.UserId == fan.Id && f.ClubId == clubId);

            // The club is deleted meanwhile: the server refuses the follow and the page says so.
            owner.Call(HttpMethod.Delete, "comedyclub/delete/" + clubId + "/{uid}");
            // The page still shows the club, but the follow now points at a club id the server no
            // longer has.
            App.Tap("Subscribe");
            // Alerts.Single also checks that exactly one alert is open.
            Assert.Equal("We could not subscribe you to Follow Cellar at this time.", App.Alerts.Single().Message);
            App.Answer("Ok");
            // After the refusal the page goes back to offering Subscribe.
            Assert.Contains("button: Subscribe", App.Screen());
        }

        [Fact]
        public void TheCreatorDeletesTheClub()
        {
            var owner = Account.Register(Service, "Dora");
            var clubId = NewClub(owner, "Doomed Cellar", 30, 40);
            SignInAt(owner, 30, 40);
            App.Tap("Clubs");
            App.Select("AndroidComedyClubsList", 0);

            App.Tap("DeleteClubButton");
            Assert.Equal("Do you want to delete Doomed Cellar", App.Alerts.Single().Message);
            // Two dialogs follow: the delete confirmation, then an acknowledgement. After both the
            // app is back on the nearest-clubs page.
            App.Answer("Yes");
            App.Answer("Ok");

            Assert.IsType<NearestComedyClubs>(App.CurrentPage);
            Assert.Null(Service.Store.Club(clubId));
        }

        [Fact]
        public void CreateAClubWithLogoAndRequirementsThenItIsInMyClubs()
        {
            var owner = Account.Register(Service, "Cara");
            SignIn(owner);
            // The pictures folder needs a file so the photo picker has something to choose.
            File.WriteAllBytes(Path.Combine(Phone.PicturesDir, "logo.png"), new byte[] { 0x89, 0x50, 0x4E, 0x47 });
            App.Tap("Profile");
            App.Tap("CreateComedyClubFrame");

            // "tap" is the logo picker's tap target on the create page.
            App.Tap("tap");
            App.Answer("Select a photo");
            // A second pick, cancelled (no pictures to pick from), keeps the first.
            var logo = Path.Combine(Phone.PicturesDir, "logo.png");
            // With the only picture moved away the folder is empty, so this second pick is
            // cancelled. The test then checks that the stored logo is still logo.png.
            File.Move(logo, logo + ".away");
            App.Tap("tap");
            App.Answer("Select a photo");
            // The picture is put back before submitting.
            File.Move(logo + ".away", logo);
            App.Type("Name", "Cara's Cellar");
            App.Type("Email", "cara@mail.example");
            App.Type("Sl1", "The Vaults");
            App.Type("Sl2", "2 Low St");
            App.Type("Town", "Leeds");
            App.Type("City", "Leeds");
            App.Pick("CountryPicker", "United Kingdom");
            App.Type("Postcode", "LS2 2BB");
            // Only the bio switch is turned on, which gives the {0, 0, 0, 1} requirement checked
            // below.
            App.Tap("BioRequirementSwitch");
            App.Tap("Submit");
            // The county is still unset, so the page refuses the form. The Store check that
            // follows shows no club was sent.
            Assert.Equal("Please select the County", App.Alerts.Single().Message);
            App.Answer("Ok");
            Assert.DoesNotContain(Service.Store.Clubs, c => c.Name == "Cara's Cellar");

            App.Pick("CountyPicker", "W. Yorkshire");
            App.Tap("Submit");
            Assert.Equal("Your comedy club has been successfully created.", App.Alerts.Single().Message);
            App.Answer("Ok");

            var club = Service.Store.Clubs.Single(c => c.Name == "Cara's Cellar");
            Assert.Equal(owner.Id, club.CreatedUserId);
            Assert.Equal(("W. Yorkshire", "United Kingdom"), (club.County, club.Country));
            Assert.EndsWith("/logo.png", club.Logo);
            var requirement = Service.Store.Requirements.Single(r => r.ClubId == club.Id);
            // The values are ordered profile picture, performance link, number of gigs, bio; only
            // bio is required.
            Assert.Equal(new int?[] { 0, 0, 0, 1 }, new[] { requirement.ProfilePicture, requirement.PerformanceLink, requirement.NumberOfGigs, requirement.Bio });

            // The tile is tapped right after the success alert, so the test expects the app to be
            // back on the Profile page.
            App.Tap("MyComedyClubFrame");
            Assert.IsType<UsersComedyClubsPage>(App.CurrentPage);
            Assert.Contains("label: Cara's Cellar", App.Screen());

            // Deleted meanwhile: a refresh empties the list.
            owner.Call(HttpMethod.Delete, "comedyclub/delete/" + club.Id + "/{uid}");
            // Pull-to-refresh reloads the list from the service, which no longer holds the club.
            App.Pull("ComedyClubsList");
            Assert.DoesNotContain("label: Cara's Cellar", App.Screen());
        }

        [Fact]
        public void EditAClubAndItsRequirementsThenTheClubPageShowsTheChange()
        {
            var owner = Account.Register(Service, "Edna");
            var clubId = NewClub(owner, "Old Cellar", 40, 50);
            // The requirement is created through the API, with only bio set.
            owner.Call(HttpMethod.Post, "comedyclub/applicant-requirements/create/{uid}", "comedy_club_id", clubId.ToString(),
                "profile_picture", "0", "performance_link", "0", "number_of_gigs", "0", "bio", "1");
            SignInAt(owner, 40, 50);
            App.Tap("Profile");
            App.Tap("MyComedyClubFrame");
            App.Select("ComedyClubsList", 0);

            // The edit page loads the club's saved requirement, so the bio switch starts on.
            Assert.True(App.Find<Switch>("BioRequirementSwitch").IsToggled);
            App.Type("Name", "New Cellar");
            App.Type("Sl1", "The Attic");
            // Turning on the performance-link switch gives {0, 1, 0, 1}.
            App.Tap("PerformanceLinkRequirementSwitch");
            App.Tap("Submit");
            Assert.Equal("Your comedy club has been successfully updated.", App.Alerts.Single().Message);
            App.Answer("Ok");

            var requirement = Service.Store.Requirements.Single(r => r.ClubId == clubId);
            Assert.Equal(new int?[] { 0, 1, 0, 1 }, new[] { requirement.ProfilePicture, requirement.PerformanceLink, requirement.NumberOfGigs, requirement.Bio });
            App.Back();
            // The club page is reached again through the nearest-clubs list, so the new name and
            // first address line come from the server.
            App.Tap("Clubs");
            App.Select("AndroidComedyClubsList", 0);
            Assert.Contains("label TitleLabel: New Cellar", App.Screen());
            Assert.Contains("label Sl1Label: The Attic", App.Screen());
        }

        [Fact]
        public void AnAdminIsAddedThroughSearchOnceOnlyAndRemoved()
        {
            var owner = Account.Register(Service, "Abby");
            var clubId = NewClub(owner, "Admin Cellar", 50, 60);
            var helper = Account.Register(Service, "Hal");
            SignIn(owner);
            OpenClubOption("Admins");
            Assert.Contains("label: No Admins", App.Screen());

            App.Tap("Add");
            // Picking a comedian adds them at once and returns to the admins page.
            PickComedian(helper);
            Assert.IsType<ComedyClubsAdminsPage>(App.CurrentPage);
            Assert.Contains("label: Hal", App.Screen());
            Assert.Contains(Service.Store.ClubAdmins, a => a.ClubId == clubId && a.UserId == helper.Id);

            App.Tap("Add");
            // Adding the same comedian again is refused with an alert. Back then leaves the search
            // page that is still open.
            PickComedian(helper);
            Assert.Equal("Comedian could not be assigned as a comedy club admin.", App.Alerts.Single().Message);
            App.Answer("Ok");
            App.Back();

            App.Tap("Remove");
            // Removal asks for confirmation; after "Yes" the club has no admins in the Store.
            App.Answer("Yes");
            Assert.DoesNotContain("label: Hal", App.Screen());
            Assert.DoesNotContain(Service.Store.ClubAdmins, a => a.ClubId == clubId);
        }

        [Fact]
        public void ABanForADateRangeRefusesTheComediansApplicationUntilItIsRemoved()
        {
            var owner = Account.Register(Service, "Bea");
            var clubId = NewClub(owner, "Ban Cellar", 60, 70);
            // A gig a week ahead, with one spot, lets the test check how the ban affects applying.
            var gigId = owner.NewGig(clubId, "Ban Night", DateTime.Today.AddDays(7));
            var spotId = owner.NewSpot(gigId, 5);
            var comic = Account.Register(Service, "Rex");
            SignIn(owner);
            OpenClubOption("Comedian Bans");
            Assert.Contains("label: No Comedians", App.Screen());

            App.Tap("Add");
            PickComedian(comic);
            // The picker takes the date as yyyy-MM-dd, while the bans list must show it as
            // dd/MM/yyyy.
            App.Pick("DateToPicker", DateTime.Today.AddDays(30).ToString("yyyy-MM-dd"));
            App.Type("ReasonForBanEntry", "Ran over time");
            App.Tap("Ban!");

            Assert.IsType<ComedianBansPage>(App.CurrentPage);
            Assert.Contains("label: " + DateTime.Today.AddDays(30).ToString("dd/MM/yyyy"), App.Screen());
            var ban = Service.Store.Bans.Single(b => b.ClubId == clubId);
            // The ban must start today, end on the picked day, and not be permanent.
            Assert.Equal((comic.Id, DateTime.Today, DateTime.Today.AddDays(30), 0, "Ran over time"), (ban.UserId, ban.BlockedFrom, ban.BlockedTo, ban.PermanentBlock, ban.ReasonForBlock));
            // Apply throws when the server refuses, and its message holds the status code, here
            // 403.
            var refused = Assert.Throws<InvalidOperationException>(() => comic.Apply(gigId, spotId));
            Assert.Contains(": 403 ", refused.Message);

            App.Tap("Remove");
            App.Answer("Yes");
            Assert.Contains("label: No Comedians", App.Screen());
            // Once the ban is removed, the same application goes through.
            Assert.Equal("Applied for spot", (string)comic.Apply(gigId, spotId)["Message"]);
        }

        [Fact]
        public void APermanentBanNeedsAReasonAndIsListedAsPermanent()
        {
            var owner = Account.Register(Service, "Pam");
            var clubId = NewClub(owner, "Strict Cellar", 70, 80);
            var comic = Account.Register(Service, "Pip");
            SignIn(owner);
            OpenClubOption("Comedian Bans");
            App.Tap("Add");
            PickComedian(comic);

            // The permanent switch hides the end-date picker.
            App.Tap("PermanentBanSwitch");
            Assert.DoesNotContain("DateToPicker", App.Screen());
            // With no reason entered the page refuses the ban, and no ban reaches the Store.
            App.Tap("Ban!");
            Assert.Equal("Please enter the reason for banning this comedian.", App.Alerts.Single().Message);
            App.Answer("Ok");
            Assert.DoesNotContain(Service.Store.Bans, b => b.ClubId == clubId);

            App.Type("ReasonForBanEntry", "Heckled the MC");
            App.Tap("Ban!");
            Assert.Contains("label: Permanently Banned", App.Screen());
            var ban = Service.Store.Bans.Single(b => b.ClubId == clubId);
            // A permanent ban is stored with its flag set to 1 and with the fixed end date that
            // this test expects.
            Assert.Equal((1, new DateTime(3023, 1, 1)), (ban.PermanentBlock, ban.BlockedTo));
        }
    }
}
