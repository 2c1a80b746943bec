/*
 * Drives the app against the web service, checking the comedians tab, a comedian's profile with
 * its posts, gallery and gigs, following, liking, messaging and a club's reviews of its comedians.
 * Each test first makes other users and their data, either through Account calls or by adding
 * records straight to Service.Store, then signs in as the viewer and taps through the screens.
 * Comedian gives each comedian a first name with a random letter suffix, because OpenProfile and
 * other taps find tiles by that name. Assertions read both the rendered screen text and the store,
 * so each step is checked on both sides.
 */
using System;
using System.Linq;
using System.Net.Http;
using RenleLia.Views;
using Xamarin.Forms;
using Xunit;

namespace RenleLia.Tests
{
    /// <summary>Comedians: the list, a profile, follows, posts and media, messages and a club's reviews.</summary>
    public class ComediansTests : AppTest
    {
        public ComediansTests(ServiceFixture fixture) : base(fixture)
        {
        }

        // A comedian whose first name no other test's comedian has, so its tile can be tapped by name.
        Account Comedian(string name) => Account.Register(Service, name + new string(Guid.NewGuid().ToString("N").Where(char.IsLetter).Take(5).ToArray()));

        // A gig at the owner's new club on the given day, with one spot the comedian holds at this status
        // (2 accepted; the stand-in has no endpoint to accept an applicant).
        int Gig(Account owner, string name, DateTime date, Account comedian, int status = 2)
        {
            // The club is named after the gig and gets Account's default address; the gig runs
            // 19:30 to 22:00, and its null description is left out of the form.
            var gig = owner.NewGig(owner.NewClub(name + " Club"), name, date, "19:30", "22:00", null);
            var spot = owner.NewSpot(gig, 3);
            var store = Service.Store;
            // The application goes straight into the store with the store's next id, skipping the
            // apply endpoint, so its status can be any value, such as 1 for Cat in the review
            // test, whom the review list must then leave out.
            store.Applications.Add(new Server.Data.Application { Id = store.NextId("application"), UserId = comedian.Id, GigId = gig, SpotId = spot,
                DateApplied = DateTime.Now, Status = status });
            return gig;
        }

        void OpenProfile(Account comedian)
        {
            App.Tap("Comedians");
            App.Tap(comedian.FirstName);
        }

        [Fact]
        public void ComediansTabShowsEveryComedianAsATileThatOpensTheProfileAndSearchOpens()
        {
            var bob = Comedian("Bob");
            // The fan reuses Bob's random suffix, since Substring(3) drops "Bob": with Bob as
            // "Bobfacde", the fan is "Fanfacde". The list shows one and not the other, which shows
            // that only comedian accounts get tiles.
            var fan = Account.Register(Service, "Fan" + bob.FirstName.Substring(3), comedian: false);
            // A third, fresh user is the viewer, so neither listed account is looking at itself.
            SignIn(Account.Register(Service));

            App.Tap("Comedians");
            Assert.Contains("label: " + bob.FirstName, App.Screen());
            Assert.DoesNotContain("label: " + fan.FirstName, App.Screen());
            App.Tap(bob.FirstName);
            Assert.IsType<ComedianProfilePage>(App.CurrentPage);
            // The profile header shows first and last name, and every Account is registered with
            // the last name Tester.
            Assert.Contains("label ComediansName: " + bob.FirstName + " Tester", App.Screen());

            // Closing the profile comes back to the comedians tab, where the search icon opens
            // SearchPage.
            App.Tap("CloseButton");
            App.Tap("feather/search.png");
            Assert.IsType<SearchPage>(App.CurrentPage);
        }

        [Fact]
        public void AProfileShowsHeaderHtmlBioLinksTagsAndItsPostsMediaAndUpcomingGigs()
        {
            var bob = Comedian("Bob");
            // The bio holds markup and an entity, which the Bio label is expected to show as plain
            // "Loud & proud"; numberOfGigs 40 becomes GigsCountLabel, and the Instagram handle
            // feeds the link checked below.
            bob.Call(HttpMethod.Put, "user/update/{uid}", "bio", "<b>Loud</b> &amp; proud", "instagram", "@bobby", "numberOfGigs", "40");
            bob.Call(HttpMethod.Post, "tag/assign-to-user/{uid}", "tagId", "1");
            // One text post goes through the endpoint and one image post (TypeId 2) straight into
            // the store, so PostCountLabel counts 2 across both routes.
            bob.Call(HttpMethod.Post, "post/create/{uid}", "type_id", "1", "text", "First joke");
            var picture = Service.BaseUrl + "uploads/" + bob.FirstName + ".png";
            Service.Store.Posts.Add(new Server.Data.Post { Id = Service.Store.NextId("post"), UserId = bob.Id, TypeId = 2, Text = "Backstage", Image = picture, Timestamp = DateTime.Now });
            // Bob holds an accepted spot in two gigs, each at a new club of its own owner: one
            // three days ahead and one a week past, so the gigs tab can be checked to list only
            // the upcoming one.
            Gig(Account.Register(Service, "Owen"), "Friday Laughs", DateTime.Today.AddDays(3), bob);
            Gig(Account.Register(Service, "Owen"), "Last Week", DateTime.Today.AddDays(-7), bob);
            SignIn(Account.Register(Service));

            OpenProfile(bob);
            var screen = App.Screen();
            Assert.Contains("label PostCountLabel: 2", screen);
            Assert.Contains("label GigsCountLabel: 40", screen);
            Assert.Contains("label Bio: Loud & proud", screen);
            // The tag's name is read from the store rather than written out, so the check holds
            // whatever tag 1 is called.
            Assert.Contains("label: " + Service.Store.Tags.Single(t => t.TagId == 1).Name, screen);
            Assert.Contains("label: Backstage", screen);
            Assert.Contains("label: First joke", screen);
            App.Tap("InstagramStack");
            // The leading @ of "@bobby" is dropped to build the Instagram address that App.Shown
            // records.
            Assert.Contains(App.Shown, s => s.Contains("https://www.instagram.com/bobby/"));

            App.Tap("feather/imageTabIcon.png");
            // The gallery tab shows the image post as a tappable image keyed by its URL, and
            // tapping that URL opens the full view.
            Assert.Contains("image (tap): " + picture, App.Screen());
            App.Tap(picture);
            Assert.IsType<PostImageFullViewPage>(App.CurrentPage);
            // Splitting the screen on the tile text gives one piece more than there are copies, so
            // the 2 below means exactly one tile.
            App.Back();
            // The gallery is built again as the profile reappears, once.
            Assert.Equal(2, App.Screen().Split("image (tap): " + picture).Length);

            // The smile tab lists Bob's gigs: Friday Laughs, three days on, is shown, and Last
            // Week is not.
            App.Tap("feather/smile.png");
            Assert.Contains("Friday Laughs", App.Screen());
            Assert.DoesNotContain("Last Week", App.Screen());
        }

        [Fact]
        public void OnTheirOwnProfileAComedianCannotFollowThemselvesAndDeletesAPost()
        {
            var bob = Comedian("Bob");
            bob.Call(HttpMethod.Post, "post/create/{uid}", "type_id", "1", "text", "Old joke");
            bob.Call(HttpMethod.Post, "post/create/{uid}", "type_id", "1", "text", "New joke");
            SignIn(bob);
            OpenProfile(bob);
            // Signed in as Bob on his own profile, no follow button is drawn at all.
            Assert.DoesNotContain("ComedianFollowButton", App.Screen());

            // MoreButton#2 is the second post's menu. Old joke was made first yet is the one
            // deleted, so the profile lists posts newest first.
            App.Tap("MoreButton#2");
            App.Answer("Delete");
            App.Answer("Yes");
            // Deleting marks the post with DeletedAt rather than removing it from the store, and
            // the screen drops it while New joke stays.
            Assert.NotNull(Service.Store.Posts.Single(p => p.Text == "Old joke" && p.UserId == bob.Id).DeletedAt);
            Assert.DoesNotContain("Old joke", App.Screen());
            Assert.Contains("label: New joke", App.Screen());
        }

        [Fact]
        public void FollowAndUnfollowFollowTheServerAndTheListsShowTheUsers()
        {
            var bob = Comedian("Bob");
            var cat = Comedian("Cat");
            // Bob follows Cat so that Bob's Following list has someone in it; Ann follows Bob so
            // his profile opens already followed, with one follower.
            bob.Call(HttpMethod.Post, "comedian/follow/{uid}", "comedian_id", cat.Id.ToString());
            var ann = Account.Register(Service);
            ann.Call(HttpMethod.Post, "comedian/follow/{uid}", "comedian_id", bob.Id.ToString());
            SignIn(ann);

            OpenProfile(bob);
            Assert.Contains("button ComedianFollowButton: Following", App.Screen());
            Assert.Contains("label FollowersCountLabel: 1", App.Screen());
            // The Followers and Following lists open over the profile, and Close returns to it.
            App.Tap("Followers");
            Assert.Contains("label: Ann", App.Screen());
            App.Tap("Close");
            App.Tap("Following");
            Assert.Contains("label: " + cat.FirstName, App.Screen());
            App.Tap("Close");

            // Unfollowing needs two answers, the menu choice and a confirmation, and it removes
            // the follow row from the store; following again below takes one tap with no prompt.
            App.Tap("ComedianFollowButton");
            App.Answer("Unfollow");
            App.Answer("Yes");
            Assert.DoesNotContain(Service.Store.Follows, f => f.FollowerId == ann.Id && f.ComedianId == bob.Id);
            Assert.Contains("button ComedianFollowButton: Follow", App.Screen());
            Assert.Contains("label FollowersCountLabel: 0", App.Screen());

            App.Tap("ComedianFollowButton");
            Assert.Contains(Service.Store.Follows, f => f.FollowerId == ann.Id && f.ComedianId == bob.Id);
            Assert.Contains("button ComedianFollowButton: Following", App.Screen());
            Assert.Contains("label FollowersCountLabel: 1", App.Screen());
        }

        [Fact]
        public void AFollowTheServerRefusesIsShownAndTheButtonGoesBack()
        {
            var bob = Comedian("Bob");
            var ann = Account.Register(Service);
            SignIn(ann);
            OpenProfile(bob);

            // Followed from another phone after the profile was opened: the server answers 409.
            ann.Call(HttpMethod.Post, "comedian/follow/{uid}", "comedian_id", bob.Id.ToString());
            // The profile still shows Follow from when it opened. The refused follow brings an
            // Oops alert, and the button and count return to their state before the tap, not to
            // the server's.
            App.Tap("ComedianFollowButton");
            Assert.Equal("Oops", App.Alerts.Single().Title);
            App.Answer("Ok");
            Assert.Contains("button ComedianFollowButton: Follow", App.Screen());
            Assert.Contains("label FollowersCountLabel: 0", App.Screen());
        }

        [Fact]
        public void LikeAndUnlikeAPostOnTheProfileReachTheServer()
        {
            var bob = Comedian("Bob");
            bob.Call(HttpMethod.Post, "post/create/{uid}", "type_id", "1", "text", "Like me");
            // Bob's newest post in the store is the one just made, and its Likes list is read live
            // after each tap.
            var post = Service.Store.Posts.Last(p => p.UserId == bob.Id);
            var ann = Account.Register(Service);
            SignIn(ann);
            OpenProfile(bob);

            App.Tap("LikeButton");
            Assert.Contains(ann.Id, post.Likes);
            Assert.Equal("heartliked60.png", ((FileImageSource)App.Find<ImageButton>("LikeButton").Source).File);
            // The count label, reading 1, is drawn right after the liked button.
            Assert.Contains("imagebutton LikeButton: heartliked60.png" + Environment.NewLine + "    label: 1", App.Screen());

            App.Tap("LikeButton");
            Assert.DoesNotContain(ann.Id, post.Likes);
            // After unliking, CommentButton follows the heart directly, so no count label is shown
            // at zero likes.
            Assert.Contains("imagebutton LikeButton: heart60.png" + Environment.NewLine + "    imagebutton CommentButton", App.Screen());
        }

        [Fact]
        public void MessageTheComedianOpensTheirChatRoomOnceMade()
        {
            var bob = Comedian("Bob");
            var ann = Account.Register(Service);
            SignIn(ann);
            OpenProfile(bob);

            // The first tap makes a room holding both users and opens its chat page.
            App.Tap("ComedianMessageButton");
            Assert.IsType<ChatMessagePage>(App.CurrentPage);
            var room = Assert.Single(Service.Store.Rooms, r => r.MemberIds.Contains(ann.Id) && r.MemberIds.Contains(bob.Id));
            App.Tap("Close");

            // A second tap reopens the chat, and Assert.Single shows that no second room was made
            // for the pair.
            App.Tap("ComedianMessageButton");
            Assert.IsType<ChatMessagePage>(App.CurrentPage);
            Assert.Single(Service.Store.Rooms, r => r.MemberIds.Contains(ann.Id) && r.MemberIds.Contains(bob.Id));
        }

        // Profile > Review Comedians > the gig > its "Review Comics" tab.
        void OpenReviews(string gig)
        {
            App.Tap("Profile");
            App.Tap("Review Comedians");
            App.Tap(gig);
            Assert.IsType<GigPage>(App.CurrentPage);
            App.Tap("Review Comics");
        }

        [Fact]
        public void AClubReviewsItsAcceptedComediansAfterTheGig()
        {
            // The owner is not a comedian. Bob is accepted, by Gig's default status 2, for a gig
            // two days past.
            var owner = Account.Register(Service, "Owen", comedian: false);
            var bob = Comedian("Bob");
            var gig = Gig(owner, "Past Laughs", DateTime.Today.AddDays(-2), bob);
            var cat = Comedian("Cat");
            var spot = Service.Store.Spots.Single(s => s.GigId == gig).Id;
            // Cat gets an application on the same spot with status 1, and the list below leaves
            // Cat out, so only accepted comedians wait for review.
            Service.Store.Applications.Add(new Server.Data.Application { Id = Service.Store.NextId("application"), UserId = cat.Id, GigId = gig, SpotId = spot, DateApplied = DateTime.Now, Status = 1 });
            SignIn(owner);

            OpenReviews("Past Laughs");
            var screen = App.Screen();
            Assert.Contains("group 0: Waiting For Review", screen);
            Assert.Contains("label: " + bob.FirstName, screen);
            Assert.DoesNotContain(cat.FirstName, screen);

            // Section 0, row 0 of the grouped list is Bob, the only one waiting.
            App.Select("ComediansList", 0, 0);
            Assert.IsType<ComedianReviewFromClubPage>(App.CurrentPage);
            // Each star's trailing digit is the rating given. The assertion below shows ATWW4
            // through D2 stored as 4, 5, 3, 4 and 2 in that order, with BroughtBringer 0 and
            // StayedToTheEnd 1.
            foreach (var star in new[] { "ATWW4", "P5", "SP3", "MQ4", "D2", "STTE2" })
                App.Tap(star);
            App.Tap("SubmitGigBtn");
            Assert.Equal("Success", App.Alerts.Single().Title);
            App.Answer("Ok");
            var review = Service.Store.Reviews.Single(r => r.GigId == gig);
            Assert.Equal((bob.Id, 4, 5, 3, 4, 2, 0, 1), (review.ComedianUserId, review.AbilityToWorkWith, review.Punctuation, review.StagePresence, review.MaterialQuality,
                review.Delivery, review.BroughtBringer, review.StayedToTheEnd));

            // After a pull to refresh, Bob moves to the Reviewed group, and choosing him then
            // opens the gig instead of the review form.
            App.Pull("ComediansList");
            Assert.Contains("group 0: Reviewed", App.Screen());
            App.Select("ComediansList", 0, 0);
            Assert.IsType<GigPage>(App.CurrentPage);
        }

        [Fact]
        public void AReviewNeedsEveryRatingAndTheServerRefusesASecondOne()
        {
            var owner = Account.Register(Service, "Owen", comedian: false);
            var bob = Comedian("Bob");
            // A gig one day past, with Bob accepted.
            var gig = Gig(owner, "Old Laughs", DateTime.Today.AddDays(-1), bob);
            SignIn(owner);
            OpenReviews("Old Laughs");
            App.Select("ComediansList", 0, 0);

            // With only the first rating given, the form refuses to submit, names Punctuation as
            // missing, and nothing reaches the store.
            App.Tap("ATWW3");
            App.Tap("SubmitGigBtn");
            Assert.Equal("Please give a rating for Punctuation from 1 - 5 stars", App.Alerts.Single().Message);
            App.Answer("Ok");
            Assert.DoesNotContain(Service.Store.Reviews, r => r.GigId == gig);

            // Another admin's review lands first.
            var club = Service.Store.Gig(gig).ClubId.ToString();
            // The owner's direct call sends just five ratings and lands a review for Bob at this
            // gig while the form is still open.
            owner.Call(HttpMethod.Post, "comedian/review/from-club/create/{uid}", "comedian_user_id", bob.Id.ToString(), "comedy_club_id", club, "gig_id", gig.ToString(),
                "ability_to_work_with", "1", "punctuation", "1", "stage_presence", "1", "material_quality", "1", "delivery", "1");
            // The missing ratings are filled in and ATWW3 from before stays set, so the form
            // passes its own check and the server's refusal is what shows.
            foreach (var star in new[] { "P5", "SP3", "MQ4", "D2" })
                App.Tap(star);
            App.Tap("SubmitGigBtn");
            // The server answers 403 with its reason; the form stays open, and the store still
            // holds only the first review.
            Assert.Equal(("403 Forbidden", "This comedian has already been reviewed for this gig"), (App.Alerts.Single().Title, App.Alerts.Single().Message));
            App.Answer("Ok");
            Assert.IsType<ComedianReviewFromClubPage>(App.CurrentPage);
            Assert.Single(Service.Store.Reviews, r => r.GigId == gig);
        }
    }
}
