/*
 * Shows one chat room's messages and keeps them live. The constructor subscribes the room to push
 * sockets and to MessagingCenter. OnAppearing loads page 1 and marks messages read. Scrolling near
 * the end of the list fetches older pages into a buffer, which is then moved into the bound
 * collection. The newest message sits at index 0, as the inserts and the read-receipt logic show.
 * GIF and image messages are posted as "NewMessageSent" and come back through the subscription
 * into sendMessage. Incoming messages and typing events arrive the same way, filtered by room and
 * sender.
 */
using RenleLia.Models;
using RenleLia.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenleLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatMessagePage : ContentPage
    {
        private ISDKInterface _sdk;
        private ObservableCollection<ChatRoom> _chatRooms;
        public ChatRoom _chatRoom;
        private ObservableCollection<ChatMessage> _chatMessages;
        /// <summary>
        /// Buffer for older pages fetched by the scroll handler; loadMore empties it into
        /// _chatMessages.
        /// </summary>
        private List<ChatMessage> _chatMessages2;
        /// <summary>
        /// Cell whose background ViewCellTapped resets on the next tap.
        /// </summary>
        private ViewCell lastCell;
        /// <summary>
        /// Next history page to request; page 1 comes from getAllMessagesForChatRoom, which resets
        /// this to 2.
        /// </summary>
        private int _nextPage = 2;
        private bool _isLoading = false;
        private bool _listAddStop = false;

        public ChatMessagePage(ChatRoom chatRoom, bool isModalView = false)
        {
            InitializeComponent();

            _sdk = DependencyService.Get<ISDKInterface>();
            _chatMessages = new ObservableCollection<ChatMessage>();
            _chatMessages2 = new List<ChatMessage>();
            _chatRooms = new ObservableCollection<ChatRoom>();
            _chatRoom = chatRoom;

            // The room is wrapped in a one-item collection because the socket subscribe and
            // unsubscribe calls take a collection of rooms; the same instance is used for both.
            _chatRooms.Add(chatRoom);

            // Marks this room as the one on screen; OnDisappearing resets it to null unless the
            // GIF picker caused the disappearance.
            Global.chatRoomInFocus = chatRoom;

            this.BindingContext = chatRoom;

            if (isModalView)
            {
                CloseModalButton.Text = "Close";
            }

            // Both branches cast MainPage to NavigationPage, so the application's main page must
            // be one or the cast throws.
            if (AppInfo.RequestedTheme == AppTheme.Dark)
            {
                ((NavigationPage)Application.Current.MainPage).BarTextColor = Color.White;
                ((NavigationPage)Application.Current.MainPage).BarBackgroundColor = Color.FromHex("#282a2f");
            }
            else
            {
                ((NavigationPage)Application.Current.MainPage).BarTextColor = Color.Black;
                ((NavigationPage)Application.Current.MainPage).BarBackgroundColor = Color.White;
            }

            subscribeToChatRoomSockets();
            subscribeToMessagingCenter();

            // Infinite scroll for older history: when the fifth item from the end comes into view,
            // the next page is fetched, buffered and moved into the bound list. With 30 messages
            // loaded, the item at index 25 triggers the fetch.
            AllChatMessageResults.ItemAppearing += async (sender, e) =>
            {
                try
                {
                    // _isLoading blocks a second fetch while one is in flight, and an empty list
                    // means page 1 has not arrived yet. With one to four messages the index below
                    // is negative, the access throws and the catch clears the flag.
                    if (_isLoading || _chatMessages.Count == 0)
                    {
                        return;
                    }

                    if (e.Item == _chatMessages[_chatMessages.Count - 5])
                    {
                        _isLoading = true;

                        // The continuation runs on the UI context, so the buffer and the spinner
                        // are touched from that thread; an empty page hides the top-of-list
                        // spinner. If the fetch faults, reading Result throws and the await
                        // rethrows into the catch.
                        await _sdk.allMessagesForChat(_chatRoom, GlobalUser.Id, _nextPage).ContinueWith(task =>
                        {
                            foreach (var item in task.Result)
                            {
                                _chatMessages2.Add(item);
                            }
                            if (task.Result.Count == 0)
                            {
                                topOfListActivity.IsVisible = false;
                            }
                        }, TaskScheduler.FromCurrentSynchronizationContext());
                        // Runs only after the awaited continuation has filled the buffer, so items
                        // enter the bound list in the order the page returned them.
                        loadMore();

                        // The counter advances even after an empty page, so later triggers ask for
                        // higher page numbers.
                        _nextPage = _nextPage + 1;
                        _isLoading = false;
                    }
                }
                catch (Exception)
                {
                    _isLoading = false;
                }
            };
        }

        /// <summary>
        /// Event-handler variant: empties the buffer into the bound list, or hides the top-of-list
        /// spinner when nothing is buffered.
        /// </summary>
        public async void loadMore(object sender, EventArgs e)
        {
            try
            {
                if (_chatMessages2.Count > 0)
                {
                    foreach (var item in _chatMessages2)
                    {
                        _chatMessages.Add(item);
                    }
                    _chatMessages2.Clear();
                }
                else
                {
                    topOfListActivity.IsVisible = false;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Variant used by the scroll handler; it moves whatever is buffered and leaves the spinner
        /// to the fetch continuation.
        /// </summary>
        public async void loadMore()
        {
            try
            {
                foreach (var item in _chatMessages2)
                {
                    _chatMessages.Add(item);
                }
                _chatMessages2.Clear();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Loads page 1 and replaces the bound collection with the result, resetting paging to page
        /// 2; a null result leaves the list and the loading spinner as they were. Fewer than 25
        /// results hides the top spinner.
        /// </summary>
        public async Task getAllMessagesForChatRoom()
        {
            try
            {
                var result = await _sdk.allMessagesForChat(_chatRoom, GlobalUser.Id, 1);
                // The GIF button is re-enabled on both the success and failure paths.
                chatInput._gifButton.IsEnabled = true;
                if (result != null)
                {
                    _chatMessages = result;
                    _nextPage = 2;

                    if (_chatMessages.Count < 25)
                    {
                        topOfListActivity.IsVisible = false;
                    }

                    AllChatMessageResults.ItemsSource = _chatMessages;
                    AllChatMessageResults.IsVisible = true;
                    LoadingMessagesActivity.IsVisible = false;

                    // Runs after the new list is in place, since it inspects index 0.
                    isReadIndicator();
                    ChatMessage2._previousMessageDate = "2000-01-01 00:00:00";
                }
            }
            catch (Exception)
            {
                chatInput._gifButton.IsEnabled = true;
                await DisplayAlert("Oops!", "There was a problem while loading your messages. If this issue continues please contact support", "Ok");
            }
        }

        /// <summary>
        /// Shows the read mark only on the newest message, only when the current user wrote it and
        /// IsRead equals 1; other cases leave ShowIsRead untouched.
        /// </summary>
        public async void isReadIndicator()
        {
            try
            {
                var message = _chatMessages.FirstOrDefault();
                if (message != null && message.UserId == GlobalUser.Id)
                {
                    if (message.IsRead == 1)
                    {
                        message.ShowIsRead = true;
                    }
                }
            }
            catch (Exception af)
            {
                Console.WriteLine(af);
            }
        }

        /// <summary>
        /// Clears the read mark from the newest message before a new one is inserted above it, so
        /// the mark does not stay on a message that is no longer newest.
        /// </summary>
        public async void hideReadIndicatorAfterSendingMessage()
        {
            try
            {
                var message = _chatMessages.FirstOrDefault();
                if (message != null && message.UserId == GlobalUser.Id)
                {
                    message.ShowIsRead = false;
                }
            }
            catch (Exception af)
            {
                Console.WriteLine(af);
            }
        }

        /// <summary>
        /// The message is shown at index 0 before the server call. If createChatMessage fails, it
        /// stays in the list and only the alert signals the failure.
        /// </summary>
        public async void sendMessage(ChatMessage message)
        {
            try
            {
                hideReadIndicatorAfterSendingMessage();
                _chatMessages.Insert(0, message);
                await _sdk.createChatMessage(message.Message, _chatRoom.Id, message.ChatMessageType);
            }
            catch (Exception)
            {
                await DisplayAlert("Oops!", "There was a problem while sending your message. If this issue continues please contact support", "Ok");
            }
        }

        /// <summary>
        /// Subscriptions use the application's MainPage as subscriber and accept any Page sender;
        /// each handler waits half a second before acting.
        /// </summary>
        public async void subscribeToMessagingCenter()
        {
            try
            {
                MessagingCenter.Subscribe<Page, RenleLiaPusherChannel>(Application.Current.MainPage, "NewChatMessage", onNewChatMessage);

                MessagingCenter.Subscribe<Page, ChatMessage>(Application.Current.MainPage, "NewMessageSent", onNewMessageSent);

                MessagingCenter.Subscribe<Page, RenleLiaPusherChannel>(Application.Current.MainPage, "TypingIndicator", onTypingIndicator);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Drops messages for other rooms and the current user's own messages, which sendMessage
        /// has already inserted. A message from someone else also slides the typing indicator away
        /// and hides it.
        /// </summary>
        public async void insertNewChatMessageToView(ChatMessage chatMessage)
        {
            try
            {
                if (chatMessage.ChatRoomId == _chatRoom.Id && chatMessage.UserId != GlobalUser.Id)
                {
                    _chatMessages.Insert(0, chatMessage);
                    await TypingIndicatorFrame.TranslateTo(0, -40, 100);
                    TypingIndicatorFrame.IsVisible = false;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Slides the typing frame down 40 units over 100 ms when another user starts typing in
        /// this room, and back up when they stop. It is made visible before sliding in and hidden
        /// after sliding out.
        /// </summary>
        public async void handleTypingIndicator(TypingIndicator typingIndicator)
        {
            try
            {
                if (typingIndicator.chatRoom.Id == _chatRoom.Id && typingIndicator.userTypingId != GlobalUser.Id)
                {
                    if (typingIndicator.isTyping)
                    {
                        TypingIndicatorFrame.IsVisible = true;
                        await TypingIndicatorFrame.TranslateTo(0, 40, 100);
                    }
                    else
                    {
                        await TypingIndicatorFrame.TranslateTo(0, -40, 100);
                        TypingIndicatorFrame.IsVisible = false;
                    }
                }
            }
            catch (Exception exc)
            {
                await DisplayAlert("Exception", exc.ToString(), "Ok");
            }
        }

        /// <summary>
        /// Only waits half a second; it changes no state.
        /// </summary>
        public async void onMessageEntryFocused(object sender, FocusEventArgs e)
        {
            await Task.Delay(500);
        }

        /// <summary>
        /// Pops this page off the modal stack, matching the Close label set when the page is opened
        /// modally.
        /// </summary>
        public async void closePage(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }

        /// <summary>
        /// Opens the first link in a tapped message's HTML if it starts with http, https, HTTP or
        /// HTTPS. The selection is then cleared so the same message can be tapped again.
        /// </summary>
        public async void MessageClicked(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem != null)
            {
                var message = e.SelectedItem as ChatMessage;

                try
                {
                    var links = FindHrefs(message.MessageWithHTML);

                    if (links != null && links != "" && links.Length > 0)
                    {
                        if (links.StartsWith("http") || links.StartsWith("https") || links.StartsWith("HTTP") || links.StartsWith("HTTPS"))
                        {
                            await Launcher.OpenAsync(new Uri(links));
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                }
                
                ((ListView)sender).SelectedItem = null;
            }
        }

        /// <summary>
        /// Resets the previously tapped cell's background, sets the tapped cell transparent and
        /// takes focus off the input; lastCell changes only when the tapped cell has a view.
        /// </summary>
        public void ViewCellTapped(object sender, EventArgs e)
        {
            if (lastCell != null)
                lastCell.View.BackgroundColor = Color.Transparent;

            var viewCell = (ViewCell)sender;

            if (viewCell.View != null)
            {
                viewCell.View.BackgroundColor = Color.Transparent;
                chatInput.UnFocusEntry();
                lastCell = viewCell;
            }
        }

        static string FindHrefs(string input)
        {
            string href_pattern = "href\\s*=\\s*(?:\"(?<1>[^\"]*)\"|(?<1>\\S+))";
            Regex myRegex = new Regex(href_pattern, RegexOptions.IgnoreCase);

            for (Match myMatch = myRegex.Match(input); myMatch.Success; myMatch = myMatch.NextMatch())
            {
                foreach (var href in myMatch.Groups)
                {
                    string s = href.ToString().Substring(6);
                    s = s.Remove((s).Length - 1, 1);
                    return s;
                }
            }
            return "";
        }

        /// <summary>
        /// Runs on each appearance. When the GIF picker has flagged a selection, it clears the flag
        /// and posts a type-3 message with the GIF's fixed-width URL and local HH:mm time, which
        /// reaches sendMessage through the NewMessageSent subscription.
        /// </summary>
        public async Task sendGifMessage()
        {
            if (chatInput._gifSelectorPage._gifSelected)
            {
                chatInput._gifSelectorPage._gifSelected = false;

                ChatMessage message = new ChatMessage()
                {
                    Message = chatInput._gifSelectorPage._selectedGiphy.Images.FixedWidthDownsampled.Url,
                    UserId = GlobalUser.Id,
                    ChatMessageType = 3,
                    FormattedTime = DateTime.Now.ToString("HH:mm")
                };
                MessagingCenter.Send(Application.Current.MainPage, "NewMessageSent", message);

                chatInput._gifSelectorPage._selectedGiphy = null;
            }
        }

        /// <summary>
        /// Same flow for a picked image, posted as type 2 after clearing the image flag. Its URL
        /// comes from the GIF picker's selection, and the stored image file is dropped afterwards.
        /// </summary>
        public async Task sendImageMessage()
        {
            if (chatInput._imageSelected)
            {
                chatInput._imageSelected = false;

                ChatMessage message = new ChatMessage()
                {
                    Message = chatInput._gifSelectorPage._selectedGiphy.Images.FixedWidthDownsampled.Url,
                    UserId = GlobalUser.Id,
                    ChatMessageType = 2,
                    FormattedTime = DateTime.Now.ToString("HH:mm")
                };
                MessagingCenter.Send(Application.Current.MainPage, "NewMessageSent", message);

                chatInput._imageFile = null;
            }
        }

        /// <summary>
        /// The subscribe is queued onto the main thread; the try block covers only the queuing, so
        /// errors from the awaited subscribe inside the lambda do not reach this catch.
        /// </summary>
        public async void subscribeToChatRoomSockets()
        {
            try
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await _sdk.pusherSubscribe(_chatRooms);
                });
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Mirror of subscribeToChatRoomSockets for the same one-room collection; called from
        /// OnDisappearing.
        /// </summary>
        public async void unsubscribeFromChatRoomSockets()
        {
            try
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await _sdk.pusherUnsubscribe(_chatRooms);
                });
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Output left by a picker is posted before any reload. A full reload is followed by
        /// marking the room's messages read on the server.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            await sendGifMessage();
            await sendImageMessage();

            // When returning from the GIF picker, the list is not reloaded, so the GIF just
            // inserted stays in the current list; later appearances reload again.
            if (!chatInput._cameFromGifSelectorPage)
            {
                await getAllMessagesForChatRoom();
                await _sdk.markMessagesAsRead(_chatRoom.Id);
            }
            chatInput._cameFromGifSelectorPage = false;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // The GIF picker only covers the page: the room stays open, in focus and live.
            if (chatInput._cameFromGifSelectorPage)
            {
                return;
            }

            // Clears room focus and any leftover GIF choice, so a stale choice is not posted on a
            // later appearance, then stops the room's live sockets.
            Global.chatRoomInFocus = null;
            chatInput._gifSelectorPage._gifSelected = false;
            chatInput._gifSelectorPage._selectedGiphy = null;
            unsubscribeFromChatRoomSockets();
        }

        /// <summary>
        /// Incoming messages are unwrapped from message.objectParams, and typing events from
        /// message.typingObjectParams in onTypingIndicator.
        /// </summary>
        private async void onNewChatMessage(Page sender, RenleLiaPusherChannel arg)
        {
            await Task.Delay(500);
            insertNewChatMessageToView(arg.message.objectParams);
        }

        private async void onNewMessageSent(Page sender, ChatMessage arg)
        {
            await Task.Delay(500);
            sendMessage(arg);
        }

        private async void onTypingIndicator(Page sender, RenleLiaPusherChannel arg)
        {
            await Task.Delay(500);
            handleTypingIndicator(arg.message.typingObjectParams);
        }
    }
}
