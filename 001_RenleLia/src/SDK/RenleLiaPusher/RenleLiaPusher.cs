/*
 * Keeps one shared Pusher connection in the static _pusher field and uses it to receive chat
 * events for the user's chat rooms. pusherSubscribe replaces any earlier connection, connects, and
 * subscribes to one private channel per room, binding the new-message and typing-indicator events
 * to the two listeners. The listeners parse each event on the main thread and send it on through
 * MessagingCenter with Application.Current.MainPage as the sender, so pages get chat updates by
 * subscribing to "NewChatMessage" or "TypingIndicator". pusherUnsubscribe leaves those channels
 * and disconnects, and depends on pusherSubscribe having set _pusher first.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

using PusherClient;

using RenleLia.Models;

using Newtonsoft.Json;


namespace RenleLia.SDK.RenleLiaPusher
{
    public class RenleLiaPusher
    {

        public static PusherClient.Pusher _pusher;
        public RenleLiaPusher()
        {
        }


        public async static Task pusherSubscribe(ObservableCollection<ChatRoom> chatRooms)
        {
            try
            {
                // Subscribing to a private- channel makes the client ask this user-specific
                // endpoint for authorization.
                HttpAuthorizer authorizer = new HttpAuthorizer(Global.baseDomain + "pusher-auth/" + GlobalUser.Id.ToString());
                PusherOptions options = new PusherOptions
                {
                    Authorizer = authorizer,
                    Cluster = "eu",
                    Encrypted = true
                };

                // The earlier connection is closed before it is replaced, so its channels stop
                // delivering events twice.
                if (_pusher != null)
                {
                    await _pusher.DisconnectAsync().ConfigureAwait(false);
                }
                _pusher = new PusherClient.Pusher(Global.pusherAppKey, options);

                // Connection errors go to ErrorHandler, which only writes them to the console.
                _pusher.Error += ErrorHandler;

                await _pusher.ConnectAsync().ConfigureAwait(false);
                // Channel names are "private-chat-room-" plus the room id, so room 12 is
                // "private-chat-room-12". pusherUnsubscribe must build the same names to leave
                // these channels. If one subscription throws, the rooms after it are not
                // subscribed.
                foreach (ChatRoom cr in chatRooms)
                {
                    Channel channel1 = await _pusher.SubscribeAsync("private-chat-room-" + cr.Id.ToString()).ConfigureAwait(false);

                    channel1.Bind("new-message", new Action<PusherEvent>(NewChatMessageListener));
                    channel1.Bind("typing-indicator", new Action<PusherEvent>(TypingIndicatorListener));
                }
            }
            catch(ChannelUnauthorizedException e)
            {
                // Only an unauthorized channel is shown to the user. The alert is posted to the
                // main thread because, after ConfigureAwait(false), the code may resume on another
                // thread.
                MainThread.BeginInvokeOnMainThread(async () => await Application.Current.MainPage.DisplayAlert("Chat Error", "ChannelUnauthorizedException", "Ok"));
            }
            catch (ChannelAuthorizationFailureException e)
            {
                MainThread.BeginInvokeOnMainThread(async () => {

                    return;
                });
            }
            catch (Exception e)
            {
                MainThread.BeginInvokeOnMainThread(async () => {
                    return;
                });
            }
        }


        public async static Task pusherUnsubscribe(ObservableCollection<ChatRoom> chatRooms)
        {
            try
            {
                foreach (ChatRoom cr in chatRooms)
                {
                    // If pusherSubscribe never ran, _pusher is null, and the exception this raises
                    // is swallowed by the catch below.
                    await _pusher.UnsubscribeAsync("private-chat-room-" + cr.Id.ToString()).ConfigureAwait(false);
                }
                await _pusher.DisconnectAsync().ConfigureAwait(false);
            }
            catch (Exception e)
            {
                MainThread.BeginInvokeOnMainThread(async () => {

                    return;
                });
            }
        }

        public static void ErrorHandler(object sender, PusherClient.PusherException error)
        {
            try
            {
                Console.WriteLine("Pusher error: " + error.ToString());
            }
            catch (Exception ex)
            {
                Console.WriteLine("Pusher error: " + ex.ToString());
            }

        }

        public async void helloWOrld()
        {
        }

        public async static void NewChatMessageListener(PusherEvent eventData)
        {
            MainThread.BeginInvokeOnMainThread(async () => {
                try
                {
                    // A body that does not parse as RenleLiaPusherChannel is shown in an alert
                    // instead of being sent on.
                    RenleLiaPusherChannel renleLiaPusherChannel = JsonConvert.DeserializeObject<RenleLiaPusherChannel>(eventData.Data);

                    MessagingCenter.Send<Page, RenleLiaPusherChannel>(Application.Current.MainPage, "NewChatMessage", renleLiaPusherChannel);
                    
                }
                catch (Exception e)
                {
                    await Application.Current.MainPage.DisplayAlert("Pusher", e.ToString(), "Ok");

                }
            });

        }


        public async static void TypingIndicatorListener(PusherEvent eventData)
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    // A typing event that fails to parse is dropped without an alert, unlike a new
                    // message.
                    RenleLiaPusherChannel renleLiaPusherChannel = JsonConvert.DeserializeObject<RenleLiaPusherChannel>(eventData.Data);

                    MessagingCenter.Send<Page, RenleLiaPusherChannel>(Application.Current.MainPage, "TypingIndicator", renleLiaPusherChannel);
                }
                catch (Exception e)
                {
                }
            });

        }
    }
}
