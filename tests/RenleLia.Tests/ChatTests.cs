/*
 * Drives the app's chat screens on the headless phone (App) against the test web service
 * (Service). One user is signed in, and the other registered accounts act only through the
 * service's API. Each test checks what the lists show through Rows, which walks each row's logical
 * tree with Tree and keeps the labels that Shown finds visible. Messages and typing from another
 * user arrive on their own, so tests poll for them with Until. Service.Store shows the rooms and
 * messages the app wrote on the service.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using Headless;
using Newtonsoft.Json;
using RenleLia.Views;
using SQLite;
using Xamarin.Forms;
using Xunit;

namespace RenleLia.Tests
{
    /// <summary>Chat between two users: rooms, paged messages, read marks, text and GIF, live messages and typing.</summary>
    public class ChatTests : AppTest
    {
        public ChatTests(ServiceFixture fixture) : base(fixture)
        {
        }

        // The chat rooms, from the Upcoming Jokes tab's messages button.
        void OpenChats() => App.Tap("message_icon.png");

        // What a list's rows show, row 0 first: each visible label's text but times, joined by " | ".
        List<string> Rows(string list) => App.Run(async () => App.Find<ListView>(list).TemplatedItems
            .Select(cell => string.Join(" | ", Tree(((ViewCell)cell).View).OfType<Label>()
                .Where(l => Shown(l) && !string.IsNullOrEmpty(l.Text) && l.Text != "•" && !Regex.IsMatch(l.Text, @"^\d\d:\d\d$")).Select(l => l.Text)))
            .ToList());

        /// <summary>
        /// Depth-first: the element itself, then each logical child's subtree in order, so a row's
        /// name label comes before its message label and both end up joined in that order.
        /// </summary>
        static IEnumerable<Element> Tree(Element element) => new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(Tree));

        /// <summary>
        /// True only if the element and every VisualElement above it are visible. The walk ends
        /// true at the first parent that is not a VisualElement (null matches "is not" too).
        /// </summary>
        static bool Shown(Element element) => element is not VisualElement view || view.IsVisible && Shown(view.Parent);

        // Waits for what another user's phone or the web service does on its own (a pushed event).
        void Until(Func<bool> done)
        {
            // The deadline is set once, so all polls together get 15 seconds; on failure the
            // message carries the screen text.
            var end = DateTime.UtcNow.AddSeconds(15);
            while (!done())
            {
                Assert.True(DateTime.UtcNow < end, "Timed out: " + App.Screen());
                // The short sleep and WaitIdle let timers and posted UI-loop work, such as a
                // pushed message, run before done is asked again.
                Thread.Sleep(20);
                App.WaitIdle();
            }
        }

        [Fact]
        public void ChatRoomsShowNewestFirstWithUnreadCountsAndAChatStartsFromASearch()
        {
            var ann = Account.Register(Service);
            SignIn(ann);
            OpenChats();
            // With no rooms yet the list shows its empty text.
            Assert.Contains("You currently have 0 chats", App.Screen());

            var bob = Account.Register(Service, "Bob");
            var cy = Account.Register(Service, "Cy");
            // Bob's room has two unread messages for Ann and Cy's room has one. Cy's room is made
            // later, so it sorts above Bob's.
            var bobs = bob.NewRoom(ann, "Hi Ann", "Are you gigging?");
            var cys = cy.NewRoom(ann, "Newer news");
            var dee = Account.Register(Service, "Dee");
            App.Type("SearchBarEntry", dee.Username);
            // Choosing Dee from the search results makes a new room and opens it.
            App.Select("SearchResultsList", 0);
            Assert.IsType<ChatMessagePage>(App.CurrentPage);
            var dees = Service.Store.Rooms.Single(r => r.MemberIds.Contains(ann.Id) && r.MemberIds.Contains(dee.Id));
            // The room's UserId is Ann, the user who started it from the search.
            Assert.Equal(ann.Id, dees.UserId);

            App.Back();
            // Newest first: Dee's empty room, then Cy's (last message and an unread count of 1),
            // then Bob's (2 unread).
            Assert.Equal(new[] { "Dee Tester", "Cy Tester | Newer news | 1", "Bob Tester | Are you gigging? | 2" }, Rows("AllChatRoomResults"));
            Assert.DoesNotContain("You currently have 0 chats", App.Screen());

            // The page keeps the rooms in the app's own database, in the phone's data folder.
            using (var db = new SQLiteConnection(Path.Combine(Phone.DataDir, "RenleLiaLocalDB.db")))
                Assert.Equal(new[] { bobs, cys, dees.Id }.OrderBy(i => i), db.Table<Models.ChatRoomLocal>().ToList().Select(r => r.Id).OrderBy(i => i));
        }

        [Fact]
        public void OpeningARoomShowsItsMessagesPageByPageAndMarksThemRead()
        {
            var ann = Account.Register(Service);
            var bob = Account.Register(Service, "Bob");
            var lines = Enumerable.Range(1, 30).Select(i => "Line " + i).ToArray();
            var room = bob.NewRoom(ann, lines);
            SignIn(ann);
            // The main screen's badge counts all 30 unread messages.
            Assert.Contains("label UnreadMessagesCountLabel: 30", App.Screen());

            OpenChats();
            App.Select("AllChatRoomResults", 0);
            Assert.Equal(lines.Reverse(), Rows("AllChatMessageResults"));
            // Opening the room marks every one of its messages as read by Ann on the service.
            Assert.All(Service.Store.Messages.Where(m => m.RoomId == room), m => Assert.Contains(ann.Id, m.ReadBy));

            App.Back();
            // The room row no longer shows an unread count.
            Assert.Equal(new[] { "Bob Tester | Line 30" }, Rows("AllChatRoomResults"));
            App.Back();
            // With nothing unread the badge is gone.
            Assert.DoesNotContain("UnreadMessagesCountLabel", App.Screen());
        }

        [Fact]
        public void ASentMessageShowsInBothRoomsAndTakesTheReadMarkOff()
        {
            var ann = Account.Register(Service);
            var bob = Account.Register(Service, "Bob");
            var room = ann.NewRoom(bob, "Gig tonight?");
            // Bob reads Ann's message through the API, so it shows as "Read" on her side.
            bob.Call(HttpMethod.Put, "chat/room/" + room + "/mark-messages-as-read/{uid}");
            SignIn(ann);
            OpenChats();
            App.Select("AllChatRoomResults", 0);
            Assert.Equal(new[] { "Gig tonight? | Read" }, Rows("AllChatMessageResults"));

            App.Type("chatTextInput", "Tickets at www.example.com");
            App.Tap("Send");
            // The link is sent and stored already wrapped in an anchor tag.
            var sent = "Tickets at <a href=\"www.example.com\" target=\"_blank\" style=\"text-decoration:\">www.example.com</a>";
            // The new message takes row 0, and the older one no longer shows "Read".
            Assert.Equal(new[] { sent, "Gig tonight?" }, Rows("AllChatMessageResults"));
            Assert.Equal("", App.Find<Editor>("chatTextInput").Text);
            var stored = Service.Store.Messages.Last(m => m.RoomId == room);
            // Type 1 is a text message.
            Assert.Equal((ann.Id, sent, 1), (stored.UserId, stored.Message, stored.Type));
            // Bob gets the same text back as the first message of the room.
            Assert.Equal(sent, (string)bob.Call(HttpMethod.Get, "chat/room/" + room + "/get-messages/{uid}")[0]["message"]);
        }

        [Fact]
        public void AGifFromTrendingOrASearchIsSentAndTheRoomStaysLive()
        {
            var ann = Account.Register(Service);
            var bob = Account.Register(Service, "Bob");
            var room = bob.NewRoom(ann, "Show me a GIF");
            SignIn(ann);
            OpenChats();
            App.Select("AllChatRoomResults", 0);

            App.Tap("_gifButton");
            Assert.IsType<GifSelectorPage>(App.CurrentPage);
            // The GIF page opens with 12 trending images from the test service's giphy media path.
            Assert.Equal(12, App.Screen().Split('\n').Count(l => l.StartsWith("image (tap): " + Service.BaseUrl + "giphy/media/")));
            App.Type("SearchBarEntry", "applause");
            // Gifs gives the file name of each tappable image, in screen order.
            IEnumerable<string> Gifs() => App.Screen().Split('\n').Where(l => l.StartsWith("image (tap)")).Select(l => l.Trim().Substring(l.LastIndexOf('/') + 1));
            Assert.Equal(new[] { "rl03.gif", "rl10.gif" }, Gifs());
            // The second result, rl10.gif.
            App.Tap("image#2");

            Assert.IsType<ChatMessagePage>(App.CurrentPage);
            var gif = Service.BaseUrl + "giphy/media/rl10.gif";
            var stored = Service.Store.Messages.Last(m => m.RoomId == room);
            // Type 3 is a GIF message, and its text is the GIF's URL.
            Assert.Equal((ann.Id, gif, 3), (stored.UserId, stored.Message, stored.Type));
            Assert.Contains("image: " + gif, App.Screen());

            bob.Say(room, "Ha, nice");
            // Bob's message reaches the open room without a reload.
            Until(() => Rows("AllChatMessageResults").FirstOrDefault() == "Ha, nice");
            // The page is kept for the room: opened again, it shows each GIF once.
            App.Tap("_gifButton");
            // The search results again hold two GIFs, not each one twice.
            Assert.Equal(new[] { "rl03.gif", "rl10.gif" }, Gifs());
        }

        [Fact]
        public void AnotherUsersMessagesAndTypingReachTheOpenRoomLive()
        {
            var ann = Account.Register(Service);
            var bob = Account.Register(Service, "Bob");
            var room = bob.NewRoom(ann, "Hello");
            SignIn(ann);
            OpenChats();
            App.Select("AllChatRoomResults", 0);
            Assert.Equal(new[] { "Hello" }, Rows("AllChatMessageResults"));

            // Bob sends a typing signal for the room through the API.
            bob.Call(HttpMethod.Get, "chat/message/typing/" + room + "/1/{uid}");
            Until(() => App.Screen().Contains("label TypingIndicatorLabel: Typing..."));
            bob.Say(room, "Here is my news");
            Until(() => Rows("AllChatMessageResults").Count == 2);
            Assert.Equal(new[] { "Here is my news", "Hello" }, Rows("AllChatMessageResults"));
            // The arriving message also clears the typing indicator.
            Assert.DoesNotContain("Typing...", App.Screen());
        }

        [Fact]
        public void TypingInARoomTellsTheOtherMemberUntilItStops()
        {
            var ann = Account.Register(Service);
            var bob = Account.Register(Service, "Bob");
            var room = bob.NewRoom(ann, "Say something");
            // Bob's phone, listening on the room's channel.
            var typing = new List<bool>();
            // This connection stands in for Bob's phone. Its channel is authorized by the test
            // service's pusher-auth endpoint for Bob.
            var bobsPhone = new PusherClient.Pusher("key", new PusherClient.PusherOptions { Authorizer = new PusherClient.HttpAuthorizer(Service.ApiUrl + "pusher-auth/" + bob.Id) });
            bobsPhone.ConnectAsync().Wait();
            // Events arrive on the client's own thread, so the list is locked both here and where
            // it is read.
            bobsPhone.SubscribeAsync("private-chat-room-" + room).Result.Bind("typing-indicator", e =>
            {
                lock (typing)
                    typing.Add(JsonConvert.DeserializeObject<Models.RenleLiaPusherChannel>(e.Data).message.typingObjectParams.isTyping);
            });
            try
            {
                SignIn(ann);
                OpenChats();
                App.Select("AllChatRoomResults", 0);

                var text = "";
                // Types one more letter on each poll until the first typing event reaches Bob.
                Until(() =>
                {
                    App.Type("chatTextInput", text += "a");
                    lock (typing)
                        return typing.Count > 0;
                });
                // Typing then stops, so the next event should report that it ended.
                Until(() =>
                {
                    lock (typing)
                        return typing.Count > 1;
                });
                // Exactly one start, then one stop.
                Assert.Equal(new[] { true, false }, typing);
            }
            finally
            {
                // Disconnecting in finally closes the connection even when an assertion fails.
                bobsPhone.DisconnectAsync().Wait();
            }
        }

        [Fact]
        public void StartingAChatWithSomeoneAlreadyInARoomOpensThatRoom()
        {
            var ann = Account.Register(Service);
            var bob = Account.Register(Service, "Bob");
            var room = bob.NewRoom(ann, "We spoke before");
            SignIn(ann);
            OpenChats();

            App.Type("SearchBarEntry", bob.Username);
            App.Select("SearchResultsList", 0);
            // The existing room is reused: same Id.
            Assert.Equal(room, ((ChatMessagePage)App.CurrentPage)._chatRoom.Id);
            Assert.Equal(new[] { "We spoke before" }, Rows("AllChatMessageResults"));
            // No second room was made for Ann.
            Assert.Single(Service.Store.Rooms, r => r.MemberIds.Contains(ann.Id));
        }
    }
}
