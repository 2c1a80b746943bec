/*
 * Gives the rest of the app one object through which to reach the backend SDK calls, each method
 * forwarding its arguments to a static method of an SDK class and returning its result. Three
 * styles are mixed: some await the call, some pass the task straight through, and some read
 * .Result to hand back a plain value, blocking the calling thread until the request finishes. The
 * class keeps no state of its own; the token and user id that the shown SDK calls use come from
 * Global and GlobalUser.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using RenleLia.Models;
using RenleLia.SDK.Auth;
using RenleLia.SDK.Chat;
using RenleLia.SDK.Comedian;
using RenleLia.SDK.ComedyClubApplicantRequirements;
using RenleLia.SDK.ComedyClubs;
using RenleLia.SDK.Comments;
using RenleLia.SDK.Gigs;
using RenleLia.SDK.RenleLiaComedyFestival;
using RenleLia.SDK.RenleLiaPusher;
using RenleLia.SDK.Notifications;
using RenleLia.SDK.Payment;
using RenleLia.SDK.Posts;
using RenleLia.SDK.RunningOrders;
using RenleLia.SDK.Searchs;
using RenleLia.SDK.Settings;
using RenleLia.SDK.Spots;
using RenleLia.SDK.StripeAccount;
using RenleLia.SDK.Tags;
using RenleLia.SDK.Ticket;
using Plugin.Media.Abstractions;

namespace RenleLia.Services
{
    public class ISDKInterface
    {
        public async Task<bool> startLogin(string username, string password)
        {
            return await Auth.startLogin(username, password);
        }

        /// <summary>
        /// Callers may omit the filters and the page, which then pass through as null and 1.
        /// </summary>
        public async Task<ObservableCollection<Gig>> getUpcomingGigs(string fromDate = null, string country = null, string county = null, int page = 1)
        {
            return await Gigs.upcomingGigs(fromDate, country, county, page);
        }

        public async Task<ObservableCollection<Gig>> getGigsForUser()
        {
            return await Gigs.getGigsForUser();
        }

        public async Task<ObservableCollection<Gig>> getUpcomingAcceptedAndCreatedGigs()
        {
            return await Gigs.getUpcomingAcceptedAndCreatedGigs();
        }

        public Task<ObservableCollection<ComedyClub>> getNearestComedyClubs(double lat, double lng)
        {
            return ComedyClubs.getNearestComedyClubs(lat, lng);
        }

        public Task<ObservableCollection<ComedyClub>> getAllComedyClubsInRandomOrder()
        {
            return ComedyClubs.getAllComedyClubsInRandomOrder();
        }


        public Task<ObservableCollection<ComedyClubAdmin>> getAllComedyClubAdmins(int comedyClubId)
        {
            return ComedyClubs.getAllComedyClubsAdmins(comedyClubId);
        }

        public Task<ObservableCollection<ComedianBan>> getAllComedianBans(int comedyClubId)
        {
            return ComedyClubs.getAllComedianBans(comedyClubId);
        }

        /// <summary>
        /// Follow and unfollow take the comedian id as a string while checkIfFollowingComedian
        /// takes an int, matching the SDK signatures each forwards to.
        /// </summary>
        public async Task<bool> followComedian(string comedianId)
        {
            return await Comedian.follow(comedianId);
        }

        public async Task<bool> unfollowComedian(string comedianId)
        {
            return await Comedian.unfollow(comedianId);
        }

        public Task<bool> checkIfFollowingComedian(int comedianId)
        {
            return Comedian.checkIfFollowingComedian(comedianId);
        }


        public Task<bool> followComedyClub(string comedyClubId)
        {
            return ComedyClubs.follow(comedyClubId);
        }

        public Task<bool> unfollowComedyClub(string comedyClubId)
        {
            return ComedyClubs.unfollow(comedyClubId);
        }

        public Task<bool> checkIfFollowingComedyClub(int comedyClubId)
        {
            return ComedyClubs.checkIfFollowingComedyClub(comedyClubId);
        }


        /// <summary>
        /// Reads .Result, so the caller's thread waits for the request to finish and any exception
        /// arrives wrapped in an AggregateException instead of being thrown directly.
        /// </summary>
        public ObservableCollection<Gig> allGigsForUserWhereAccepted(int comedianID)
        {
            return Comedian.allGigsForUserWhereAccepted(comedianID).Result;
        }


        public async Task<ObservableCollection<Models.Notification>> allNotificationsForUser(int userID, int page)
        {
            return await Notifications.allForUser(userID, page);
        }

        public async Task<NotificationCount> undreadNotificationCountForUser(int userID)
        {
            return await Notifications.unreadCountForUser(userID);
        }


        /// <summary>
        /// Blocks on .Result like allGigsForUserWhereAccepted and returns the running order for the
        /// gig from RunningOrders.createRunningOrder.
        /// </summary>
        public ObservableListCollection<RunningOrder> createRunningOrder(int gig)
        {
            return RunningOrders.createRunningOrder(gig).Result;
        }

        /// <summary>
        /// Despite sharing the createRunningOrder name, this overload calls
        /// RunningOrders.getFullRunningOrder with a section as well, so the argument count picks
        /// which backend call runs.
        /// </summary>
        public ObservableListCollection<RunningOrder> createRunningOrder(int gig, int section)
        {
            return RunningOrders.getFullRunningOrder(gig, section).Result;
        }

        /// <summary>
        /// Also blocks on .Result; the paged getAllPosts below stays asynchronous.
        /// </summary>
        public ObservableCollection<Post> getAllPostsForComedian(int comedianID)
        {
            return Posts.getAllPostsForComedian(comedianID).Result;
        }

        public async Task<ObservableCollection<Post>> getAllPosts(int page)
        {
            return await Posts.getAllPosts(page);
        }

        /// <summary>
        /// Both media files are optional and default to null, so a text-only post passes neither.
        /// </summary>
        public Task<CreatePostResponse> createPost(int typeId, string text, MediaFile file = null, MediaFile videoFile = null)
        {
            return Posts.createPost(typeId, text, file, videoFile);
        }

        public Task<DeletePostResponse> deletePost(int postId)
        {
            return Posts.deletePost(postId);
        }


        public async Task<bool> likePost(int postId)
        {
            return await Posts.like(postId);
        }

        public async Task<bool> unlikePost(int postId)
        {
            return await Posts.unlike(postId);
        }

        public Task<ObservableCollection<Comment>> getAllCommentsForPost(int postID)
        {
            return Comments.getAllCommentsForPost(postID);
        }

        public Task<bool> createComment(int postID, string text)
        {
            return Comments.createComment(postID, text);
        }


        public Task<bool> likeComment(int postId, int commentId)
        {
            return Comments.like(postId, commentId);
        }

        public Task<bool> unlikeComment(int postId, int commentId)
        {
            return Comments.unlike(postId, commentId);
        }


        /// <summary>
        /// Spots.apply catches exceptions itself and reports them as an ApplyForSpotResponse with
        /// Code "500" and the gig id, so callers check Code rather than wrap this in try/catch.
        /// </summary>
        public Task<ApplyForSpotResponse> applyForSpot(Gig gig, Spot spot)
        {
            return Spots.apply(gig, spot);
        }


        /// <summary>
        /// Blocks on .Result; see allGigsForUserWhereAccepted for how errors surface.
        /// </summary>
        public ObservableCollection<ComedianMedia> getMediaForComedian(int comedianID)
        {
            return Comedian.getMediaForComedian(comedianID).Result;
        }


        public Task<Response> reportPost(int postID, int reportReasonId, string body)
        {
            return Posts.reportPost(postID, reportReasonId, body);
        }

        /// <summary>
        /// Blocks on .Result and returns the Search directly.
        /// </summary>
        public Search search(string query)
        {
            return Searchs.search(query).Result;
        }

        public Task<ObservableCollection<ChatRoom>> allChatRoomsForUser(int userID)
        {
            return SDK.Chat.ChatRooms.allForUser(userID);
        }

        /// <summary>
        /// Takes the whole ChatRoom plus the user id and page, while createChatMessage below needs
        /// only the room id.
        /// </summary>
        public async Task<ObservableCollection<ChatMessage>> allMessagesForChat(ChatRoom chatRoom, int userID, int page)
        {
            return await ChatMessages.allMessagesForChat(chatRoom, userID, page);
        }

        public Task<CreateMessageResponse> createChatMessage(string messageText, int chatRoomId, int chatMessageType)
        {
            return ChatMessages.createChatMessage(messageText, chatRoomId, chatMessageType);
        }


        public Task<CreateRoomResponse> createChatRoom(int typeId, int recipientUserId)
        {
            return SDK.Chat.ChatRooms.createRoom(typeId, recipientUserId);
        }

        public Task<UnreadMessagesCount> getUnreadMessagesCountForUser(int comedianID)
        {
            return ChatMessages.unreadMessagesCountForUser(comedianID);
        }

        public Task<Response> markMessagesAsRead(int chatRoomId)
        {
            return SDK.Chat.ChatRooms.markMessagesAsRead(chatRoomId);
        }

        /// <summary>
        /// istyping is an int rather than a bool and is passed on unchanged with the chat room and
        /// user ids.
        /// </summary>
        public Task typingIndicator(int chatRoomId, int istyping, int userID)            
        {
            return ChatMessages.typingIndicator(chatRoomId, istyping, userID);
        }

        /// <summary>
        /// Subscribe and unsubscribe take the whole chat room collection at once rather than one
        /// room.
        /// </summary>
        public Task pusherSubscribe(ObservableCollection<ChatRoom> chatRooms)
        {
            return RenleLiaPusher.pusherSubscribe(chatRooms);
        }

        public Task pusherUnsubscribe(ObservableCollection<ChatRoom> chatRooms)
        {
            return RenleLiaPusher.pusherUnsubscribe(chatRooms);
        }
        
        /// <summary>
        /// Tags.assingToUser and removeFromUser turn exceptions into a Response with Code "500" and
        /// the exception text, and otherwise return the server's body whatever the HTTP status.
        /// </summary>
        public Task<Response> assingTagToUser(int tagId)
        {
            return Tags.assingToUser(tagId);
        }
        
        public Task<Response> removeTagFromUser(int tagId)
        {
            return Tags.removeFromUser(tagId);
        }
        
        /// <summary>
        /// The tag list comes back empty on a non-success status but null when an exception was
        /// caught, so callers need to handle both.
        /// </summary>
        public Task<System.Collections.Generic.List<UserTag>> getTagsForComedian(int comedianID)
        {
            return Tags.getTagsForComedian(comedianID);
        }
        
        /// <summary>
        /// Bank and card details are forwarded untouched to StripeAccount, which posts them as form
        /// fields with the signed-in user's id in the path; a failure returns Code "500".
        /// </summary>
        public Task<Response> createStripeConnectAccount(int comedyClubId, string sortcode, string accountnumber)
        {
            return StripeAccount.createConnectAccount(comedyClubId, sortcode, accountnumber);
        }
        
        public Task<Response> createStripeCustomerAccount(int comedyClubId, string cardNumber, string expMonth, string expYear, string cvc)
        {
            return StripeAccount.createCustomerAccount(comedyClubId, cardNumber, expMonth, expYear, cvc);
        }
        
        /// <summary>
        /// On failure this yields a default StripeCustomerAccount rather than null.
        /// </summary>
        public Task<StripeCustomerAccount> getStripeCustomerAccount(int comedyClubId)
        {
            return StripeAccount.getCustomerAccount(comedyClubId);
        }

        public async Task<ObservableCollection<StripeConnectAccount>> getStripeAccountsForUser()
        {
            return await Settings.GetStripeConnectAccountsForUser();
        }

        public async Task<UserSettings> readSettings()
        {
            return await Settings.readSettings();
        }

        public async Task<Response> updateSettings(UserSettings settings)
        {
            return await Settings.updateSettings(settings);
        }

        /// <summary>
        /// The two ticket reads fall back to an empty collection on error, so a bound list shows
        /// nothing instead of failing.
        /// </summary>
        public async Task<ObservableCollection<Ticket>> allTicketsForGig(int gigId)
        {
            return await Tickets.allTicketsForGig(gigId);
        }

        public async Task<ObservableCollection<TicketIssued>> allTicketsIssuedForGig(int gigId)
        {
            return await Tickets.allTicketsIssuedForGig(gigId);
        }

        /// <summary>
        /// The Response is the server's only when its message confirms the update; otherwise an
        /// empty Response comes back, so compare its Message rather than test for null.
        /// </summary>
        public async Task<Response> updateTicketIssued(int gigId, TicketIssued ticketIssued)
        {
            return await Tickets.updateTicketIssued(gigId, ticketIssued);
        }

        public async Task<ObservableCollection<User>> allFollowersForComedian(int comedianID)
        {
            return await SDK.Comedian.Comedian.getFollowers(comedianID);
        }

        public async Task<ObservableCollection<User>> allFollowingForComedian(int comedianID)
        {
            return await SDK.Comedian.Comedian.getFollowing(comedianID);
        }

        /// <summary>
        /// Awaits Payments.handlePayment and returns the Models.Charge it produces; the ticket
        /// count is passed separately from the list of tickets.
        /// </summary>
        public async Task<Models.Charge> handlePayment(Gig gig, System.Collections.Generic.List<Ticket> purchaseTickets, Card card, int ticketCount)
        {
            return await Payments.handlePayment(gig, purchaseTickets, card, ticketCount);
        }

        /// <summary>
        /// A repeat request comes back as Code "409" with a ready-made message; other failures give
        /// an empty Response.
        /// </summary>
        public async Task<Response> deleteUserRequest()
        {
            return await SDK.Users.Users.deleteUserRequest();
        }

        /// <summary>
        /// Forwards to Gigs.startCancelGig, so the method name differs between this class and the
        /// SDK.
        /// </summary>
        public async Task<CancelGigResponse> cancelGig(Gig gig)
        {
            return await Gigs.startCancelGig(gig);
        }

        public async Task<Response> addBringerName(Gig gig, string bringerName)
        {
            return await Gigs.addBringerName(gig, bringerName);
        }

        public Task<ComedyClubApplicantRequirement> getComedyClubApplicantRequirements(int comedyClubId)
        {
            return ComedyClubApplicantRequirements.getComedyClubApplicantRequirements(comedyClubId);
        }

        public Task<ComedyClubApplicantRequirement> createComedyClubApplicantRequirements(ComedyClubApplicantRequirement comedyClubApplicantRequirement)
        {
            return ComedyClubApplicantRequirements.createComedyClubApplicantRequirements(comedyClubApplicantRequirement);
        }

        public Task<ComedyClubApplicantRequirement> updateComedyClubApplicantRequirements(ComedyClubApplicantRequirement comedyClubApplicantRequirement)
        {
            return ComedyClubApplicantRequirements.updateComedyClubApplicantRequirements(comedyClubApplicantRequirement);
        }

        /// <summary>
        /// Models.RenleLiaComedyFestival is spelled out because the SDK class of the same name is
        /// also in scope through its using.
        /// </summary>
        public Task<RenleLiaComedyFestivalRegisterResponse> registerRenleLiaComedyFestivalShow(Models.RenleLiaComedyFestival renleLiaComedyFestival)
        {
            return SDK.RenleLiaComedyFestival.RenleLiaComedyFestival.handleSignup(renleLiaComedyFestival);
        }
        
        public Task<Response> paymentRenleLiaComedyFestivalShow(RenleLiaComedyFestivalPayment renleLiaComedyFestivalPayment)
        {
            return SDK.RenleLiaComedyFestival.RenleLiaComedyFestival.handlePayment(renleLiaComedyFestivalPayment);
        }

        /// <summary>
        /// The club admin and ban methods take every id as a string, and the ban adds a date range
        /// as strings plus a permanentBlock flag and a reason, all forwarded unchanged.
        /// </summary>
        public Task<bool> addComedianAsComedyClubAdmin(string comedianId, string comedyClubId)
        {
            return ComedyClubs.addComedianAsComedyClubAdmin(comedianId, comedyClubId);
        }

        public Task<bool> removeComedyClubAdmin(string comedianId, string comedyClubId)
        {
            return ComedyClubs.removeComedyClubAdmin(comedianId, comedyClubId);
        }

        public Task<bool> addComedianBan(string comedianId, string comedyClubId, string blockedFrom, string blockedTo, bool permanentBlock, string reasonForBlock)
        {
            return ComedyClubs.addComedianBan(comedianId, comedyClubId, blockedFrom, blockedTo, permanentBlock, reasonForBlock);
        }

        public Task<bool> removeComedianBan(string comedianId, string comedyClubId, string banId)
        {
            return ComedyClubs.removeComedianBan(comedianId, comedyClubId, banId);
        }
    }
}
