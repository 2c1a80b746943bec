/*
 * Exercises the feed and its posts through the headless App against the web service, checking
 * Store records and the dumped screen. Most posts are made through the API by Post, which returns
 * the text so that tests can find the post again by it. Stored looks a record up by that exact
 * text, so each text must be unique among the Store's posts. Feed reads the feed ListView's item
 * source on the UI thread via App.Run. Row splits the screen dump at its row headers to find a
 * post's lines and its 1-based position, and tests use that position to tap per-row buttons such
 * as "LikeButton#n".
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using Headless;
using RenleLia.Views;
using Xamarin.Forms;
using Xunit;

namespace RenleLia.Tests
{
    /// <summary>The feed and its posts: browse, create, like, comment, delete, report, share, full view.</summary>
    public class FeedTests : AppTest
    {
        /// <summary>
        /// A small PNG image. It is written to the phone's pictures folder for photo posts and
        /// compared with what the server later serves back.
        /// </summary>
        static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg==");

        public FeedTests(ServiceFixture fixture) : base(fixture)
        {
        }

        string Post(Account author, string text)
        {
            // A type_id of 1 marks a text-only post. Photo and video posts made through the app
            // are expected to store 2 and 4.
            author.Call(HttpMethod.Post, "post/create/{uid}", "type_id", "1", "text", text);
            return text;
        }

        /// <summary>
        /// Downloads an uploaded file synchronously so its bytes can be compared with the ones
        /// written on the phone.
        /// </summary>
        static byte[] Served(string url) => new HttpClient().GetByteArrayAsync(url).GetAwaiter().GetResult();

        /// <summary>
        /// Single throws when no post, or more than one, has this text.
        /// </summary>
        Server.Data.Post Stored(string text) => Service.Store.Posts.Single(p => p.Text == text);

        // The texts of the feed's posts, top first.
        List<string> Feed() => App.Run(async () => ((IEnumerable<Models.Post>)App.Find<ListView>("Feed").ItemsSource).Select(p => p.Text).ToList());

        // The screen lines of the feed row showing this post's text, and the row's number (1 = top).
        (string Lines, int Number) Row(string text)
        {
            // The pattern matches the two-space-indented "row N" header lines, with or without a
            // trailing \r. Piece 0 is the text before the first header, so row 0's lines land at
            // index 1. For example, the top post is returned with Number 1.
            var rows = Regex.Split(App.Screen(), @"(?m)^  row \d+\r?$");
            // The newline after the text keeps a text from matching a longer one that starts with
            // it.
            var at = Array.FindIndex(rows, r => r.Contains("label: " + text + Environment.NewLine));
            return (rows[at], at);
        }

        [Fact]
        public void FeedShowsEveryonesPostsNewestFirstPageByPageAndRefreshes()
        {
            var bob = Account.Register(Service, "Bob");
            // The tag keeps these texts apart from posts left in the shared Store by other tests.
            var tag = Guid.NewGuid().ToString("N").Substring(0, 6);
            var posts = Enumerable.Range(1, 12).Select(i => Post(bob, "Joke " + i + " " + tag)).ToList();
            var ann = Account.Register(Service);
            var own = Post(ann, "Mine " + tag);
            SignIn(ann);

            App.Tap("Feed");
            var feed = Feed();
            // The user's own post was made last, so it comes first, followed by Bob's twelve
            // newest-first. Only the first 13 are compared because the feed may also hold older
            // posts.
            Assert.Equal(new[] { own }.Concat(Enumerable.Reverse(posts)), feed.Take(13));

            var fresh = Post(bob, "Fresh " + tag);
            // After the pull the new post is on top, and the oldest of the twelve is still loaded.
            App.Pull("Feed");
            feed = Feed();
            Assert.Equal(fresh, feed[0]);
            Assert.Contains(posts[0], feed);
        }

        [Fact]
        public void FeedBadgesShowUnreadMessagesAndNotifications()
        {
            var ann = Account.Register(Service);
            var text = Post(ann, "Badge me");
            SignIn(ann);
            App.Tap("Feed");
            // Both badges are left out of the screen while their counts are zero.
            Assert.DoesNotContain("UnreadMessagesCountLabel", App.Screen());
            Assert.DoesNotContain("NotificationCountLabel", App.Screen());

            var bob = Account.Register(Service, "Bob");
            // A like on ann's post and a new room with a message from Bob. The test expects one
            // unread message and two notifications.
            bob.Call(HttpMethod.Post, "post/like/{uid}", "post_id", Stored(text).Id.ToString());
            bob.NewRoom(ann, "hi");
            // Switching tabs away and back reloads the badge counts.
            App.Tap("Dashboard");
            App.Tap("Feed");

            Assert.Contains("label UnreadMessagesCountLabel: 1", App.Screen());
            Assert.Contains("label NotificationCountLabel: 2", App.Screen());
        }

        [Fact]
        public void CreateAPostWithTextAPhotoOrAVideo()
        {
            SignIn(Account.Register(Service));
            App.Tap("Feed");
            App.Tap("New Post");
            // The first composer is cancelled, so only the second one posts.
            App.Tap("Cancel");

            App.Tap("New Post");
            App.Type("PostText", "Just words");
            App.Tap("CreatePostButton");
            Assert.IsType<FeedPage>(App.CurrentPage);
            Assert.Equal("Just words", Feed()[0]);
            // The text-only post must appear exactly once.
            Assert.Single(Feed(), text => text == "Just words");

            File.WriteAllBytes(Path.Combine(Phone.PicturesDir, "stage.png"), Png);
            App.Tap("New Post");
            App.Type("PostText", "Look at this");
            App.Tap("ImageButton");
            // Choosing an image disables the video button.
            Assert.False(App.Find<ImageButton>("VideoButton").IsEnabled);
            App.Tap("CreatePostButton");
            var photo = Stored("Look at this");
            Assert.Equal(2, photo.TypeId);
            Assert.Equal(Png, Served(photo.Image));
            Assert.Equal(1, Row("Look at this").Number);
            // The row shows the stored image URL.
            Assert.Contains("image: " + photo.Image, Row("Look at this").Lines);

            // A few bytes written as an .mp4, later compared with what the server serves back for
            // the video.
            var clip = new byte[] { 0, 0, 0, 24, 102, 116, 121, 112, 109, 112, 52, 50 };
            File.WriteAllBytes(Path.Combine(Phone.PicturesDir, "set.mp4"), clip);
            App.Tap("New Post");
            App.Type("PostText", "My set");
            App.Tap("VideoButton");
            App.Tap("CreatePostButton");
            var video = Stored("My set");
            // A video post is stored as type 4 with no image.
            Assert.Equal((4, (string)null), (video.TypeId, video.Image));
            Assert.Equal(clip, Served(video.Video));
            Assert.Equal(1, Row("My set").Number);
            Assert.Contains("video: " + video.Video, Row("My set").Lines);
        }

        [Fact]
        public void LikeAndUnlikeAPost()
        {
            var text = Post(Account.Register(Service, "Bob"), "Like me");
            var ann = Account.Register(Service);
            SignIn(ann);
            App.Tap("Feed");

            // The row number from Row picks this post's like button among all rows.
            App.Tap("LikeButton#" + Row(text).Number);
            Assert.Equal(new[] { ann.Id }, Stored(text).Likes);
            // The liked icon and the count of 1 must be on consecutive screen lines.
            Assert.Contains("imagebutton LikeButton: heartliked60.png" + Environment.NewLine + "    label: 1", Row(text).Lines);
            // App.Shown records the vibration that goes with a like.
            Assert.Contains("[vibrates]", App.Shown);

            App.Tap("LikeButton#" + Row(text).Number);
            Assert.Empty(Stored(text).Likes);
            // With no likes left the count label is not shown.
            Assert.DoesNotContain("label: 1", Row(text).Lines);
        }

        [Fact]
        public void ALikeTheServerRefusesIsShown()
        {
            var text = Post(Account.Register(Service, "Bob"), "Liked elsewhere");
            var ann = Account.Register(Service);
            SignIn(ann);
            App.Tap("Feed");
            // The like is made through the API after the feed loaded. The page still shows the
            // post as unliked, and its own like request is refused.
            ann.Call(HttpMethod.Post, "post/like/{uid}", "post_id", Stored(text).Id.ToString());

            App.Tap("LikeButton#" + Row(text).Number);

            Assert.Equal("Something went wrong liking this post.", App.Alerts.Single().Message);
            // The refused tap must not add a second like.
            Assert.Equal(new[] { ann.Id }, Stored(text).Likes);
        }

        [Fact]
        public void CommentsListAddAndLike()
        {
            var bob = Account.Register(Service, "Bob");
            var text = Post(bob, "Comment on me");
            bob.Call(HttpMethod.Post, "post/comment/create/{uid}", "post_id", Stored(text).Id.ToString(), "text", "First!");
            bob.Call(HttpMethod.Post, "post/comment/create/{uid}", "post_id", Stored(text).Id.ToString(), "text", "Second!");
            var ann = Account.Register(Service);
            SignIn(ann);
            App.Tap("Feed");

            App.Tap("CommentButton#" + Row(text).Number);
            Assert.IsType<CommentOnPostPage>(App.CurrentPage);
            // Row 0 shows at the bottom, next to the composer: the newest.
            Assert.Contains("label: Second!", App.Screen().Split("row 1")[0]);
            // Tapped without a row number, so this acts on the first comment row; the test expects
            // that to be Second!.
            App.Tap("LikeButton");
            var second = Service.Store.Comments.Single(c => c.Text == "Second!");
            Assert.Equal(new[] { ann.Id }, second.Likes);
            App.Tap("LikeButton");
            Assert.Empty(second.Likes);

            var reply = new string('a', 120);
            // 120 characters are typed, but only the first 100 stay. The counter then reads 0, and
            // only those 100 characters are stored and shown.
            App.Type("CommentText", reply);
            Assert.Equal("0", App.Find<Label>("CommentTextCharacterCount").Text);
            App.Tap("CreateCommentButton");
            Assert.Equal(reply.Substring(0, 100), Service.Store.Comments.Last(c => c.PostId == second.PostId && c.UserId == ann.Id).Text);
            Assert.Contains("label: " + reply.Substring(0, 100) + Environment.NewLine, App.Screen().Split("row 1")[0]);

            App.Tap("Cancel");
            App.Pull("Feed");
            // Bob's two comments plus ann's reply make the count of 3.
            Assert.Contains("imagebutton CommentButton: comment60.png" + Environment.NewLine + "    label: 3", Row(text).Lines);
        }

        [Fact]
        public void EmptyPostsAndCommentsAndReasonlessReportsAreRefused()
        {
            var text = Post(Account.Register(Service, "Bob"), "Refuse me");
            var ann = Account.Register(Service);
            SignIn(ann);
            App.Tap("Feed");
            // The post count is kept so the test can check below that no empty post was sent.
            var count = Service.Store.Posts.Count;

            App.Tap("New Post");
            App.Tap("CreatePostButton");
            Assert.Equal("Post text must not be empty", App.Alerts.Single().Message);
            App.Answer("Ok");
            App.Tap("Cancel");

            App.Tap("CommentButton#" + Row(text).Number);
            App.Tap("CreateCommentButton");
            Assert.Equal("Comment text must not be empty", App.Alerts.Single().Message);
            App.Answer("Ok");
            App.Tap("Cancel");

            // MoreButton opens the post's action sheet.
            App.Tap("MoreButton#" + Row(text).Number);
            App.Answer("Report");
            App.Tap("submitReportButton");
            Assert.Equal("Please set a reason for your report.", App.Alerts.Single().Message);

            Assert.Equal(count, Service.Store.Posts.Count);
            Assert.DoesNotContain(Service.Store.Comments, c => c.UserId == ann.Id);
            Assert.DoesNotContain(Service.Store.Reports, r => r.UserId == ann.Id);
        }

        [Fact]
        public void DeleteYourOwnPostAndReportAnothers()
        {
            var bob = Account.Register(Service, "Bob");
            var theirs = Post(bob, "Rude joke");
            var ann = Account.Register(Service);
            var mine = Post(ann, "Regret this");
            SignIn(ann);
            App.Tap("Feed");

            App.Tap("MoreButton#" + Row(mine).Number);
            // On the user's own post the sheet offers Delete rather than Report.
            Assert.Equal(new[] { "Delete", "Cancel" }, App.Alerts.Single().Choices);
            App.Answer("Delete");
            App.Answer("Yes");
            // Deleting sets DeletedAt on the record instead of removing it, and the feed leaves
            // the post out.
            Assert.NotNull(Stored(mine).DeletedAt);
            Assert.DoesNotContain(mine, Feed());

            App.Tap("MoreButton#" + Row(theirs).Number);
            Assert.Equal(new[] { "Report", "Cancel" }, App.Alerts.Single().Choices);
            App.Answer("Report");
            // The Spam reason is expected to be stored as ReasonId 2.
            App.Tap("Spam");
            App.Type("ReportDescriptionText", "Same joke every night");
            App.Tap("submitReportButton");
            Assert.Equal("Reported", App.Alerts.Single().Title);
            App.Answer("Ok");
            Assert.IsType<FeedPage>(App.CurrentPage);
            var report = Service.Store.Reports.Single(r => r.UserId == ann.Id);
            Assert.Equal((Stored(theirs).Id, 2, "Same joke every night"), (report.PostId, report.ReasonId, report.Body));
        }

        [Fact]
        public void ShareAPostAndOpenItsImageOrVideoFullScreen()
        {
            var bob = Account.Register(Service, "Bob");
            // The two posts are added straight to the Store, bypassing the API. Their image and
            // video URLs end in a random name.
            var url = Service.BaseUrl + "uploads/" + Guid.NewGuid().ToString("N");
            Service.Store.Posts.Add(new Server.Data.Post { Id = Service.Store.NextId("post"), UserId = bob.Id, TypeId = 2, Text = "Full house tonight", Image = url + ".png", Timestamp = DateTime.Now });
            Service.Store.Posts.Add(new Server.Data.Post { Id = Service.Store.NextId("post"), UserId = bob.Id, TypeId = 4, Text = "Watch my set", Video = url + ".mp4", Timestamp = DateTime.Now });
            SignIn(Account.Register(Service));
            App.Tap("Feed");

            App.Tap("ShareButton#" + Row("Full house tonight").Number);
            // The share text carries the post id followed by the text lowercased and joined with
            // hyphens. For example, "Full house tonight" becomes full-house-tonight.
            Assert.Contains("[share] Share RenleLia Post  https://sharelinks.example/post/" + Stored("Full house tonight").Id + "-full-house-tonight", App.Shown);

            // The image is tapped by its URL, which opens it full screen.
            App.Tap(url + ".png");
            Assert.IsType<PostImageFullViewPage>(App.CurrentPage);
            Assert.Contains("image: " + url + ".png", App.Screen());
            App.Tap("Close");

            App.Tap(url + ".mp4");
            Assert.IsType<PostVideoFullViewPage>(App.CurrentPage);
            Assert.Contains("video: " + url + ".mp4", App.Screen());
            // The video page is left with Back, while the image page was left with its Close
            // button.
            App.Back();
            Assert.IsType<FeedPage>(App.CurrentPage);
        }
    }
}
