/*
 * Drives the user's own pages through the UI of a freshly launched app and checks both the screen
 * and the web service's store. Each test registers accounts and seeds data through the service,
 * then signs in through the login page and taps, types, picks and answers alerts as a user would.
 * Assertions then read the rendered screen text, the controls found by name, the phone's
 * preference and secure stores, and the store's records. The helpers at the end open a page and
 * come back, read the tag labels, and make a gig at a new club.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using Headless;
using RenleLia.Models;
using RenleLia.Views;
using Server.Data;
using Xamarin.Forms;
using Xunit;

namespace RenleLia.Tests
{
    /// <summary>The user's own pages: profile, settings, notifications, search and dashboard.</summary>
    public class ProfileTests : AppTest
    {
        // A 1x1 PNG: what the phone's gallery holds.
        static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGP4z8AAAAMBAQDJ/pLvAAAAAElFTkSuQmCC");

        public ProfileTests(ServiceFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void ProfileShowsTheUserAndItsTilesOpenTheirPages()
        {
            // The Instagram handle is set straight in the store before sign-in, so the profile the
            // app loads already has it.
            var account = Account.Register(Service);
            Service.Store.User(account.Id).Instagram = "ann";
            account.NewClub("Tile Club");
            SignIn(account);
            App.Tap("Profile");

            var screen = App.Screen();
            Assert.Contains("label UsersName: Ann Tester", screen);
            // A default comedian account never sees the environment picker; the tester test below
            // changes the role to bring it up.
            Assert.Contains("Profile Completion 20%", screen);
            Assert.DoesNotContain("AppEnvironmentPicker", screen);
            // Each Opens call comes back to the profile, so the next tap starts from the same
            // page.
            Opens("MyProfileFrame", typeof(ComedianProfilePage));
            Opens("MyGigsFrame", typeof(UsersGigsPage));
            Opens("MyComedyClubFrame", typeof(UsersComedyClubsPage));
            Opens("CreateComedyClubFrame", typeof(CreateComedyClubPage));
            Opens("CreateGigFrame", typeof(CreateGigPage));
            Opens("SettingsFrame", typeof(SettingsPage));
            Opens("Edit", typeof(EditProfilePage));
        }

        [Fact]
        public void WithoutAClubCreateGigIsRefusedAndMyClubsIsOff()
        {
            SignIn(Account.Register(Service));
            App.Tap("Profile");

            // Tap throws when the frame can't be tapped, which is how the test sees that My Clubs
            // is off without a club.
            Assert.Throws<InvalidOperationException>(() => App.Tap("MyComedyClubFrame"));
            App.Tap("CreateGigFrame");
            Assert.Equal("You must create a comedy club before you can create gigs", App.Alerts.Single().Message);
        }

        [Fact]
        public void APictureFromTheGalleryOrTheCameraIsUploadedAndShown()
        {
            var account = Account.Register(Service);
            SignIn(account);
            // The gallery answer picks from Phone.PicturesDir, so the picture must be there before
            // the sheet is answered.
            Directory.CreateDirectory(Phone.PicturesDir);
            File.WriteAllBytes(Path.Combine(Phone.PicturesDir, "me.png"), Png);
            App.Tap("Profile");

            App.Tap("AndroidProfilePictureThumbnail");
            App.Answer("Select a photo");

            // The store keeps the uploaded bytes by URL, so the URL the user now has leads back to
            // the same PNG that was written.
            var url = Service.Store.User(account.Id).ProfilePicture;
            Assert.Equal(Png, Service.Store.Uploads.Single(u => u.Url == url).Bytes);
            // Right after the upload the thumbnail shows the picked stream; only after leaving for
            // Feed and coming back does it load from the URL.
            Assert.IsType<StreamImageSource>(App.Find<Image>("AndroidProfilePictureThumbnail").Source);
            App.Tap("Feed");
            App.Tap("Profile");
            Assert.Contains("image AndroidProfilePictureThumbnail: " + url, App.Screen());

            App.Tap("AndroidProfilePictureThumbnail");
            App.Answer("Take photo");
            Assert.Contains("[camera] took me.png", App.Shown);
            // The camera path uploads a second time, so the user's picture URL changes from the
            // gallery one.
            Assert.NotEqual(url, Service.Store.User(account.Id).ProfilePicture);
        }

        [Fact]
        public void LogoutForgetsTheTokenAndTheNextStartAsksForALogin()
        {
            SignIn(Account.Register(Service, comedian: false));
            App.Tap("Profile");
            App.Tap("Logout");
            App.Answer("Yes");

            Assert.IsType<LoginPage>(App.CurrentPage);
            // The token must be gone from secure storage, or the restart below would log straight
            // in.
            Assert.False(Phone.ReadStore("securestorage").ContainsKey("token"));
            // A second Launch restarts on the same phone, so only the stores left by the logout
            // decide the first page.
            Launcher.Stop();
            Launch();
            Assert.IsType<LoginPage>(App.CurrentPage);
        }

        [Fact]
        public void ALoginAfterALogoutFromASavedLoginShowsTheHomeTabsGigsAndAsksForABio()
        {
            var host = Account.Register(Service, "Olly");
            // The host gets a bio and a number of gigs, so signing in as the host skips both
            // questions.
            host.Call(HttpMethod.Put, "user/update/{uid}", "bio", "Dry wit", "numberOfGigs", "40");
            host.NewGig(host.NewClub("Again Club"), "Again Night", DateTime.Today.AddDays(1));
            var account = Account.Register(Service);
            SignIn(host);
            // The restart means the logout below comes from a saved login rather than from a fresh
            // one.
            Launcher.Stop();
            Launch();
            App.Tap("Profile");
            App.Tap("Logout");
            App.Answer("Yes");
            // The login page after a logout offers this link to log in as someone else.
            App.Tap("Not You? Tap Here");

            App.Type("Username", account.Username);
            App.Type("Password", account.Password);
            App.Tap("submitLogin");
            // The second account has no bio, so it is asked for one, unlike the host.
            Assert.IsType<AddBioPage>(App.CurrentPage);
            while (!(App.CurrentPage?.Parent is MainTabbedPage))
                App.Tap("Remind me later");
            // The host's gig tomorrow is what fills the home tab's upcoming gigs.
            Assert.NotEmpty((System.Collections.IEnumerable)App.Find<ListView>("UpcomingGigs").ItemsSource);
        }

        [Fact]
        public void EditProfileSavesAndTheProfileShowsTheNewValues()
        {
            var account = Account.Register(Service);
            SignIn(account);
            App.Tap("Profile");
            App.Tap("Edit");
            // The edit form starts from the email the account registered with.
            Assert.Equal(account.Email, App.Find<Entry>("EmailAddress").Text);

            var email = account.Username + "@mail.com";
            App.Type("FirstName", "Annie");
            App.Type("EmailAddress", email);
            App.Type("PhoneNumber", "+447700900123");
            App.Type("Bio", "Short and sharp");
            App.Tap("Save");
            Assert.Equal("Your account has been successfully updated.", App.Alerts.Single().Message);
            App.Answer("Ok");

            var user = Service.Store.User(account.Id);
            // All four typed values must reach the store in one save.
            Assert.Equal(("Annie", email, "+447700900123", "Short and sharp"), (user.FirstName, user.Email, user.PhoneNumber, user.Bio));
            Assert.IsType<ProfilePage>(App.CurrentPage);
            Assert.Contains("label UsersName: Annie Tester", App.Screen());
            // Filling the email, phone and bio raises the completion from the 20% seen on a new
            // account to 50%.
            Assert.Contains("Profile Completion 50%", App.Screen());
            App.Tap("Edit");
            Assert.Equal(email, App.Find<Entry>("EmailAddress").Text);
        }

        [Fact]
        public void EditProfileRefusesABadEmailOrPhoneAndAnEmailInUse()
        {
            var other = Account.Register(Service);
            // The other account's email is set in the store, so the third save below hits an
            // address already taken.
            Service.Store.User(other.Id).Email = other.Username + "@mail.com";
            var account = Account.Register(Service);
            SignIn(account);
            App.Tap("Profile");
            App.Tap("Edit");

            App.Type("EmailAddress", "not-an-email");
            App.Tap("Save");
            Assert.Equal("Please enter a valid email address", App.Alerts.Single().Message);
            App.Answer("Ok");
            // A valid email is typed before the bad phone, so the second alert can only come from
            // the phone check.
            App.Type("EmailAddress", account.Username + "@mail.com");
            App.Type("PhoneNumber", "12345");
            App.Tap("Save");
            Assert.StartsWith("Please enter a valid UK Phone Number", App.Alerts.Single().Message);
            App.Answer("Ok");
            // The phone is cleared, so the last refusal can only come from the email being in use.
            App.Type("PhoneNumber", "");
            App.Type("EmailAddress", other.Username + "@mail.com");
            App.Tap("Save");
            Assert.Equal("You cannot use the email address you have entered", App.Alerts.Single().Message);
            App.Answer("Ok");

            Assert.IsType<EditProfilePage>(App.CurrentPage);
            // None of the three refused saves changed the stored email.
            Assert.Equal(account.Email, Service.Store.User(account.Id).Email);
        }

        [Fact]
        public void ANewUserIsAskedForABioThenTheNumberOfGigs()
        {
            var account = Account.Register(Service);
            // Launch without SignIn, so the bio and gigs questions are answered here rather than
            // put off.
            Launch();
            App.Type("Username", account.Username);
            App.Type("Password", account.Password);
            App.Tap("submitLogin");

            Assert.IsType<AddBioPage>(App.CurrentPage);
            App.Type("Bio", "Dry wit");
            App.Tap("UpdateBioBtn");
            App.Answer("Ok");
            Assert.IsType<AddNumberOfGigsPage>(App.CurrentPage);
            App.Type("NumberOfGigs", "42");
            App.Tap("UpdateNumberOfGigsBtn");
            App.Answer("Ok");

            Assert.IsType<MainTabbedPage>(App.CurrentPage.Parent);
            var user = Service.Store.User(account.Id);
            // The number of gigs is stored as the text typed, "42".
            Assert.Equal(("Dry wit", "42"), (user.Bio, user.NumberOfGigs));
        }

        [Fact]
        public void RemindMeLaterPutsTheQuestionsOffForAWeek()
        {
            SignIn(Account.Register(Service, comedian: false));
            // SignIn tapped Remind me later on both questions, and each stores the day seven days
            // on, so for a test run on the 1st both keys hold the 8th.
            var prefs = Phone.ReadStore("preferences");
            Assert.Equal(DateTime.Today.AddDays(7).ToString("yyyy-MM-dd"), prefs["adBioLastAsked"].ToString());
            Assert.Equal(DateTime.Today.AddDays(7).ToString("yyyy-MM-dd"), prefs["addNumberOfGigsLastAsked"].ToString());

            Launcher.Stop();
            // Both dates are still in the future, so a restart goes straight to the tabs.
            Launch();
            Assert.IsType<MainTabbedPage>(App.CurrentPage.Parent);

            Launcher.Stop();
            prefs = Phone.ReadStore("preferences");
            // Only the bio date is moved back to today; with it no longer ahead, the next start
            // asks for the bio again.
            prefs["adBioLastAsked"] = DateTime.Today.ToString("yyyy-MM-dd");
            Phone.WriteStore("preferences", prefs);
            Launch();
            Assert.IsType<AddBioPage>(App.CurrentPage);
        }

        [Fact]
        public void TagsPickedAndDroppedAreSentAndShown()
        {
            var account = Account.Register(Service);
            // The account starts with tag 3, which the edit page shows as "Dark".
            account.Call(HttpMethod.Post, "tag/assign-to-user/{uid}", "tagId", "3");
            SignIn(account);
            App.Tap("Profile");
            App.Tap("Edit");
            Assert.Equal(new[] { "Dark" }, Tags());

            App.Tap("ManageTagsBtn");
            // Each tap toggles a tag: Clean once is picked, Dark once is dropped, Musical twice
            // ends off, Improv three times ends on.
            App.Tap("Clean");
            App.Tap("Dark");
            App.Tap("Musical");
            App.Tap("Musical");
            App.Tap("Improv");
            App.Tap("Improv");
            App.Tap("Improv");
            App.Tap("Done");

            // After Done the server holds just the two tags left on, and the page shows those same
            // two.
            Assert.Equal(new[] { 6, 7 }, Service.Store.User(account.Id).TagIds.OrderBy(id => id));
            Assert.Equal(new[] { "Clean", "Improv" }, Tags().OrderBy(name => name));
        }

        [Fact]
        public void DeletingTheAccountIsRecordedAndASecondAskShowsTheServersAnswer()
        {
            var account = Account.Register(Service);
            SignIn(account);
            App.Tap("Profile");
            App.Tap("Edit");

            App.Tap("Delete Account");
            App.Answer("Yes");
            // The first request is only recorded on the user as DeleteRequested, not carried out,
            // so the same user can ask again.
            Assert.Equal("Account Deleted", App.Alerts.Single().Title);
            App.Answer("Ok");
            Assert.NotNull(Service.Store.User(account.Id).DeleteRequested);
            App.Tap("Delete Account");
            App.Answer("Yes");
            // The second ask gets the server's refusal shown as the alert message.
            Assert.Equal("You have already requested for your account to be deleted", App.Alerts.Single().Message);
        }

        [Fact]
        public void SettingsFollowTheServerAreSavedAndTheRowsOpenTheirPages()
        {
            var account = Account.Register(Service);
            var user = Service.Store.User(account.Id);
            SignIn(account);
            App.Tap("Profile");
            App.Tap("SettingsFrame");
            // A comedian with no Stripe Connect account is offered the row to set one up.
            Assert.Contains("Setup Account To Sell Tickets", App.Screen());

            App.Tap("Notifications");
            Assert.Contains("switch PushNotificationsSwitch: on", App.Screen());
            Assert.Contains("switch EmailNotificationsSwitch: on", App.Screen());
            // Reading the settings writes nothing back, not even the half-set pair (1, 0).
            Assert.Equal((1, 1), (user.PushNotifications, user.EmailNotifications));
            // Email is switched off first and push second; both end at 0 in the store, each switch
            // sending its own change.
            App.Tap("EmailNotificationsSwitch");
            App.Tap("PushNotificationsSwitch");
            Assert.Equal((0, 0), (user.PushNotifications, user.EmailNotifications));

            App.Back();
            App.Tap("Ticket QR Scanner");
            // The scanner row opens the page for picking a gig to scan tickets at.
            Assert.IsType<SelectGigToScanPage>(App.CurrentPage);
        }

        [Fact]
        public void ANonComedianWithAStripeAccountSeesNeitherTicketRow()
        {
            var account = Account.Register(Service, comedian: false);
            // A Connect account is added straight to the store with a fresh id, so the setup row
            // has no reason to show.
            Service.Store.ConnectAccounts.Add(new StripeAccount { Id = Service.Store.NextId("connect"), UserId = account.Id });
            SignIn(account);
            App.Tap("Profile");
            App.Tap("SettingsFrame");

            Assert.DoesNotContain("Setup Account To Sell Tickets", App.Screen());
            Assert.DoesNotContain("Ticket QR Scanner", App.Screen());
        }

        [Fact]
        public void NotificationsShowWhatHappenedAreMarkedReadRefreshAndOpenTheSender()
        {
            var me = Account.Register(Service, "Nia");
            var fan = Account.Register(Service, "Fay");
            // The follow, the 21 comments, the chat message and the spot application below add up
            // to the 24 unread notifications.
            fan.Call(HttpMethod.Post, "comedian/follow/{uid}", "comedian_id", me.Id.ToString());
            var post = me.Call(HttpMethod.Post, "post/create/{uid}", "type_id", "1", "text", "Hello");
            // 21 comments: the notifications come in two pages.
            for (var i = 0; i < 21; i++)
                fan.Call(HttpMethod.Post, "post/comment/create/{uid}", "post_id", (string)post["Post"]["Id"], "text", "Nice");
            fan.NewRoom(me, "Hi");
            var gigId = MakeGig(me, "Nia Night", DateTime.Today.AddDays(1));
            // The fan applies for a spot of 5 that the host makes on the gig.
            fan.Apply(gigId, me.NewSpot(gigId, 5));
            SignIn(me);
            Assert.Contains("NotificationCountLabel: 24", App.Screen());

            App.Tap("notification_icon.png");
            var screen = App.Screen();
            foreach (var message in new[] { "Applied for a spot", "Sent you a message on chat", "Commented on your post", "Started following you" })
                Assert.Contains(message, screen);
            // Opening the list marks every one of the user's notifications read on the server.
            Assert.All(Service.Store.Notifications.Where(n => n.UserId == me.Id), n => Assert.True(n.IsRead));

            var gus = Account.Register(Service, "Gus");
            gus.Call(HttpMethod.Post, "comedian/follow/{uid}", "comedian_id", me.Id.ToString());
            // BeginRefresh is called on the UI thread through App.Run, as a pull-down on the list
            // would do.
            App.Run(async () => App.CurrentPage.FindByName<ListView>("AllNotificationsResults").BeginRefresh());
            // Gus's follow after the first load brings the list from 24 to 25 rows only after the
            // refresh.
            Assert.Contains("list AllNotificationsResults: 25 rows", App.Screen());
            // The test relies on this target being on the row of Gus's follow, since it must open
            // Gus's profile.
            App.Tap("tap#2");
            Assert.Equal("Gus Tester", App.Find<Label>("ComediansName").Text);
            App.Back();
            App.Back();
            // With all notifications read, the count label no longer shows once the user is back.
            Assert.DoesNotContain("NotificationCountLabel", App.Screen());
        }

        [Fact]
        public void ANotificationArchivedFromItsRowLeavesTheListAndTheStore()
        {
            var me = Account.Register(Service, "Nia");
            Account.Register(Service, "Fay").Call(HttpMethod.Post, "comedian/follow/{uid}", "comedian_id", me.Id.ToString());
            SignIn(me);
            App.Tap("notification_icon.png");
            // One follow gives exactly one row, so the Archive tap can only hit that one.
            Assert.Contains("list AllNotificationsResults: 1 rows", App.Screen());

            App.Tap("Archive");
            Assert.Contains("list AllNotificationsResults: 0 rows", App.Screen());
            // Archiving marks the notification in the store rather than removing it.
            Assert.True(Service.Store.Notifications.Single(n => n.UserId == me.Id).Archived);
            App.Back();
            App.Tap("notification_icon.png");
            // Opening the page again loads from the server, so the archived row stays away.
            Assert.DoesNotContain("Started following you", App.Screen());
        }

        [Fact]
        public void SearchFindsComediansGigsAndClubsAndOpensEach()
        {
            // A random name keeps the search from matching what other tests left in the shared
            // store.
            var name = "Zq" + Guid.NewGuid().ToString("N").Substring(0, 6);
            var host = Account.Register(Service, name);
            MakeGig(host, name + " Night", DateTime.Today.AddDays(2), name + " Club");
            // The stage name is set after the gig, and the second search below finds the comedian
            // by it.
            host.Call(HttpMethod.Put, "user/update/{uid}", "stageName", name + " Who?");
            SignIn(Account.Register(Service, comedian: false));
            App.Tap("Clubs");
            App.Tap("feather/search.png");

            App.Type("SearchBarEntry", name);
            var screen = App.Screen();
            foreach (var label in new[] { "label: Comedians", "label: " + name + " Tester", "label: Gigs", "label: " + name + " Night", "label: Comedy Clubs", "label: " + name + " Club" })
                Assert.Contains(label, screen);
            Opens(name + " Tester", typeof(ComedianProfilePage));
            Opens(name + " Night", typeof(GigPage));
            Opens(name + " Club", typeof(ComedyClubPage));

            App.Type("SearchBarEntry", name + " Who?");
            Assert.Contains("label: " + name + " Tester", App.Screen());
            App.Type("SearchBarEntry", name + "-none");
            Assert.Contains("label: No results.", App.Screen());
            // An empty query brings back the hint rather than "No results."
            App.Type("SearchBarEntry", "");
            Assert.Contains("label: Enter the name of a comedian, comedy club or gig.", App.Screen());
            App.Tap("Close");
            // Close goes back to the Clubs tab the search was opened from.
            Assert.IsType<NearestComedyClubs>(App.CurrentPage);
        }

        [Fact]
        public void DashboardFillsItsBadgesGreetingAndTonightsGigAndOpensItsPages()
        {
            var host = Account.Register(Service, "Hal");
            if (host.Id == 220)
                host = Account.Register(Service, "Hal"); // DashboardPage leaves out gigs at clubs made by user 220
            var gig = "Tonight " + Guid.NewGuid().ToString("N").Substring(0, 6);
            // The gig is dated today with a midnight start, so on whatever day the test runs its
            // start is already past.
            MakeGig(host, gig, DateTime.Today, startTime: "00:00:00");
            var me = Account.Register(Service, "Dot", comedian: false);
            // The host's follow and chat message make the two notifications and the one unread
            // message the badges show.
            host.Call(HttpMethod.Post, "comedian/follow/{uid}", "comedian_id", me.Id.ToString());
            host.NewRoom(me, "Hi");
            SignIn(me);
            App.Tap("Dashboard");

            var screen = App.Screen();
            foreach (var line in new[] { "label HelloLabel: Hello Dot", "label NotificationCountLabel: 2", "label UnreadMessagesCountLabel: 1", "label GigTonightName: " + gig })
                Assert.Contains(line, screen);
            Opens("GigTonight", typeof(GigPage));
            Opens("Register Your Show!", typeof(ComedyFestivalRegistrationPage));
            Opens("feather/search.png", typeof(SearchPage));
            Opens("NotificationBellStack", typeof(NotificationsPage));
            Opens("message.png", typeof(ChatRooms));
        }

        [Fact]
        public void ATesterSwitchesTheEnvironmentAndIsAskedToLogInAgain()
        {
            var account = Account.Register(Service, comedian: false);
            // The role is changed in the store before sign-in, so the app reads it at login and
            // shows the environment picker.
            Service.Store.User(account.Id).RoleId = 4;
            SignIn(account);
            App.Tap("Profile");

            App.Pick("AppEnvironmentPicker", "Staging");
            App.Tap("Apply");
            App.Answer("Yes");

            Assert.IsType<LoginPage>(App.CurrentPage);
            // Apply saves the staging domain as env_url and clears the global token, sending the
            // user back to login.
            Assert.Equal(Global.stagingDomain, Phone.ReadStore("preferences")["env_url"].ToString());
            Assert.Equal("", Global.token);
        }

        // Taps target, checks the page it opens and goes back.
        void Opens(string target, Type page)
        {
            // Target is found by name or shown text, the same as a user's tap.
            App.Tap(target);
            Assert.IsType(page, App.CurrentPage);
            App.Back();
        }

        /// <summary>
        /// Runs on the UI thread and reads the text of the label inside each Frame of the "tags"
        /// layout, in their order on screen.
        /// </summary>
        string[] Tags() => App.Run(async () => App.CurrentPage.FindByName<FlexLayout>("tags").Children.Select(c => ((Label)((Frame)c).Content).Text).ToArray());

        // A gig at a new club of host's, made through the web service.
        static int MakeGig(Account host, string name, DateTime date, string club = "Test Club", string startTime = "20:00:00") =>
            host.NewGig(host.NewClub(club), name, date, startTime, "23:59:00", null);
    }
}
