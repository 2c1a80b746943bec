using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Linq;
using RenleLia.Models;
using System.Collections.ObjectModel;
using RenleLia.Services;
using SQLite;
using Xamarin.Essentials;
using Octane.Xamarin.Forms.VideoPlayer;

namespace RenleLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatRooms : ContentPage
    {
        
        ISDKInterface _sdk = DependencyService.Get<ISDKInterface>();
        public ObservableCollection<ChatRoom> _chatRooms = new ObservableCollection<ChatRoom>(); //variable to store user chatrooms
        SQLiteAsyncConnection _localDBConnection = new SQLiteAsyncConnection(Global.localDBPath);//local DB connection for storing user chatrooms
        // The page loads its rooms twice when it opens (from the constructor and OnAppearing), so
        // one cache write waits for the other rather than dropping the table under it.
        System.Threading.SemaphoreSlim _storing = new System.Threading.SemaphoreSlim(1);
        //constructor for chatroom page
        public ChatRooms()
        {
            InitializeComponent();

            NavigationPage.SetBackButtonTitle(this, ""); //used to remove the title from back button at the ChatRooms navbar

            // The navigation bar colours are set once from the theme in effect when the page is
            // built; a theme change later does not update them.
            if (AppInfo.RequestedTheme == AppTheme.Dark) //checks if the requested theme is dark then set the colors accordingly
            {
                ((NavigationPage)Application.Current.MainPage).BarTextColor = Color.White;
                ((NavigationPage)Application.Current.MainPage).BarBackgroundColor = Color.FromHex("#282a2f");
            }
            else //if is light then set the colors to light mode 
            {
                ((NavigationPage)Application.Current.MainPage).BarTextColor = Color.Black;
                ((NavigationPage)Application.Current.MainPage).BarBackgroundColor = Color.White;
            }
            

            // MediaManager is initialised before the cached list loads.
            MediaManager.CrossMediaManager.Current.Init(); //initiates media manager for disabling video previews
            loadChatRoomsFromLocalStorage();//triggers the function to load the chatrooms from local storage

        }
        //function to get all rooms for user
        public async Task getAllRoomsForUser(bool showActivityIndicator)
        {
            try
            {

                if (showActivityIndicator) //if show activity indicator is true then update the ui to not displaying and displaying
                {
                    ChatRoomsActivityIndicatorStack.IsVisible = true;
                    AllChatRoomResults.IsVisible = false;
                }
                ObservableCollection<ChatRoom> chatRooms = await _sdk.allChatRoomsForUser(GlobalUser.Id);//calls the api to get chat rooms
                if (chatRooms != null) //if there is chatrooms
                {
                    // A null result leaves the previous rooms, and the current screen, unchanged;
                    // only a non-null empty list shows the "0 chats" state.
                    _chatRooms = chatRooms; //assign the new chatrooms from api to variable
                    if (_chatRooms.Count > 0) //if the variable have values then
                    {
                        // Sorting by LatestMessage.DateCreated throws if any room has a null
                        // LatestMessage; the catch below then shows the generic load error instead
                        // of the list.
                        AllChatRoomResults.ItemsSource = _chatRooms.OrderByDescending(cr => cr.LatestMessage.DateCreated); //assign the chatroom groups orderedby date to the list
                        ChatRoomsActivityIndicatorStack.IsVisible = false; //update visiblity of activity indicator
                        AllChatRoomResults.IsVisible = true; //update the visibility of all chatrooms
                        NoNotificationsStack.IsVisible = false;
                        subscribeToChatRoomSockets(); //subscribe to the pusher channels of the loaded chatrooms
                        // storeToDB is async void and not awaited, so the list is shown before the
                        // cache write finishes, and its errors show their own alert.
                        storeToDB(); //call the function to update the database
                    }
                    else
                    { //update the void state in its place
                        AllChatRoomResults.IsVisible = false; 
                        ChatRoomsActivityIndicatorStack.IsVisible = false;
                        NoNotificationsStack.IsVisible = true;
                    }
                }
            }
            catch (Exception e) //catches any errors
            {
                ChatRoomsActivityIndicatorStack.IsVisible = false;
                await DisplayAlert("Oops!", "There was a problem while loading your chat rooms. If this issue continues please contact support", "Ok");
            }
        }
        //function to navigate to chatroom message pages when a chat group is tapped
        public async void ChatRoomTapped(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                // Setting SelectedItem to null raises ItemSelected again with a null item; this
                // check ignores that event.
                if (e.SelectedItem != null) //check if the selected item is not null then
                {
                    ChatRoom _chatRoom = e.SelectedItem as ChatRoom; //casts the selected item as a chatroom
                    await Navigation.PushAsync(new ChatMessagePage(_chatRoom,false)); //navigate the user to the message page
                    ((ListView)sender).SelectedItem = null; //reset the selected item on list
                }

            }
            catch (Exception err)
            {
                await DisplayAlert("Exception", err.ToString(), "Ok");
            }
        }
        //function to search for comedians to start new chat with
        public async void submitSearch(object sender, TextChangedEventArgs e)
        {
            try
            {
                string searchKeyword = SearchBarEntry.Text; //gets the text from searchbar entry
                SearchingActivityIndicator.IsVisible = true; //update the visibility of the activity indicator to be searching
                // Clearing the entry restores the room list without a server call.
                if (searchKeyword != "") //if search keyword is not an empty string
                {
                    AllChatRoomResults.IsVisible = false; //update the all chatrooms window visibility to false
                    SearchResultsList.IsVisible = true; //update the searchResults window visibility to true
                 IsBusy = true; //assigns the IsBusy to true so that it will refresh all the visuals
                    // Debounce: each keystroke starts its own 2 second wait, and only the handler
                    // whose captured text still matches the entry runs the search. Typing "ab"
                    // quickly searches once, for "ab".
                    await Task.Delay(2000); //delay by 2 secs until the user stops typing
                    if (searchKeyword == SearchBarEntry.Text) //if the delay is for the last character in the search entry
                    {

                        // search is called synchronously here and blocks the UI thread while it
                        // runs.
                        ObservableListCollection<User> results = _sdk.search(searchKeyword).Comedians; //carries out the search
                        SearchResultsList.ItemsSource = results; //assigns the search results to the list to be viewed
                    }
                 // Every waiting handler, including the ones superseded by newer text, hides the
                 // indicator when its wait ends.
                 IsBusy = false; //assign Isbusy to false so that there won't be any more refresh
                    SearchingActivityIndicator.IsVisible = false; //updates the visiblity of the activity indicator to be hidden
                }
                else //if there is nothing on the search bar
                {
                    SearchResultsList.IsVisible = false; //update the search list to be hidden
                    SearchingActivityIndicator.IsVisible = false; //update the activity indicator to be hidden
                    AllChatRoomResults.IsVisible = true; //update all chatrooms list to be shown

                }

            }
            catch (Exception err){
                SearchingActivityIndicator.IsVisible = false;
                await DisplayAlert("Alert", err.ToString(), "Ok");
            }
        }
        //function to tap search results comedians
        public async void searchItemTapped(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {

                if (e.SelectedItem != null) //if the selected item is not null
                {
                    User tappedComedianDetails = e.SelectedItem as User; //cast the selected item as user

                    try
                    {

                        // Create-room failures are swallowed by the inner catch, so the user stays
                        // on the search results with no message.
                        CreateRoomResponse createChatRoomResponse = await _sdk.createChatRoom(1, tappedComedianDetails.Id); //call the api to create chatroom
                        if (createChatRoomResponse.Code == "200") //if the response is successful then
                        {
                            ObservableCollection<ChatRoom> list = new ObservableCollection<ChatRoom>(); //create a new collection of type chatroom
                            list.Add(createChatRoomResponse.ChatRoom); //add the new chatroom creaed into the list
                            // Only the new room is subscribed; the connection that held the
                            // existing rooms is replaced by this one.
                            await _sdk.pusherSubscribe(list); //subscribe to the pusher channel for the new chatrooms
                        }
                        SearchResultsList.IsVisible = false; //update the search list window shiftyto false
                        SearchBarEntry.Text = ""; //resets the searchbarentry
                        AllChatRoomResults.IsVisible = true; //update the all chatrooms list to be shown
                        // Navigation runs even when Code is not "200", using whatever ChatRoom the
                        // response carries.
                        await Navigation.PushAsync(new ChatMessagePage(createChatRoomResponse.ChatRoom,false)); //navigate the user to the new messages page
                    }
                    catch (Exception e1) //catch any errors
                    { 
                
                    }
                ((ListView)sender).SelectedItem = null; //reset the selected item of the searchresult list

                }
            }
            catch (Exception err)
            {
                await DisplayAlert("Alert", err.ToString(), "Ok");
            }
        }

        //function to store chatrooms to db
        private async void storeToDB()
        {
            await _storing.WaitAsync();
            try
            {
                // The table is dropped and recreated so the cache holds exactly the latest server
                // list; rooms that vanished on the server do not linger locally.
                await _localDBConnection.DropTableAsync<ChatRoomLocal>(); //delete the table if it already exists
                await _localDBConnection.CreateTableAsync<ChatRoomLocal>(); //create a new table
                // Loops over _chatRooms as it is at the moment each await resumes, so a later
                // assignment of _chatRooms during the inserts changes which rows get written.
                for (int i = 0; i < _chatRooms.Count; i++) //loops through the chatroomgroups collection
                {
                    //inserts the value
                    await _localDBConnection.InsertAsync(new ChatRoomLocal()
                    {
                        Id = _chatRooms[i].Id,
                        Name = _chatRooms[i].Name,
                        UserId = _chatRooms[i].UserId,
                        TypeId = _chatRooms[i].TypeId,
                        DateCreated = _chatRooms[i].DateCreated,
                        DeletedAt = _chatRooms[i].DeletedAt,
                        Members = Newtonsoft.Json.JsonConvert.SerializeObject(_chatRooms[i].Members),
                        LatestMessage = Newtonsoft.Json.JsonConvert.SerializeObject(_chatRooms[i].LatestMessage),
                        ChatImage = _chatRooms[i].ChatImage,
                        UnreadMessageCount = _chatRooms[i].UnreadMessageCount,
                    });
                }
            }
            catch (Exception err)
            {
                await DisplayAlert("Local DB Creation Error", err.ToString(), "Ok");
            }
            finally
            {
                _storing.Release();
            }
        }
        //function to load chat rooms locally
        private async void loadChatRoomsFromLocalStorage()
        {
            try
            {
                // ToListAsync is not awaited here; reading .Result blocks the calling thread until
                // the query finishes, and a failure surfaces wrapped in AggregateException, which
                // is why that type is caught below.
                var chatRooms = _localDBConnection.Table<ChatRoomLocal>().ToListAsync(); //fetches all the chat rooms
                // Any row in the cache skips the server fetch here; OnAppearing still refreshes
                // from the server without the loading indicator.
                if (chatRooms.Result.Count() > 0) //if the results is bigger than 0 then
                {

                    foreach (ChatRoomLocal chatRoom in chatRooms.Result) //loops through the resuls 
                    {
                        // Rows are appended to _chatRooms, so the cached list must be loaded only
                        // once per page instance, or rooms would repeat.
                        _chatRooms.Add(new ChatRoom() //adds a new chatroom into _chatrooms empty variable list
                        {
                            Id = chatRoom.Id,
                            Name = chatRoom.Name,
                            UserId = chatRoom.UserId,
                            TypeId = chatRoom.TypeId,
                            DateCreated = chatRoom.DateCreated,
                            DeletedAt = chatRoom.DeletedAt,
                            Members = Newtonsoft.Json.JsonConvert.DeserializeObject<List<User>>(chatRoom.Members),
                            LatestMessage = Newtonsoft.Json.JsonConvert.DeserializeObject<ChatMessage>(chatRoom.LatestMessage),//converts a stirng into valid message object
                            ChatImage = chatRoom.ChatImage,
                            UnreadMessageCount = chatRoom.UnreadMessageCount,
                        });
                    }  
                    AllChatRoomResults.ItemsSource = _chatRooms.OrderByDescending(cr => cr.LatestMessage.DateCreated); //assigns the values to the chatroom list
                    ChatRoomsActivityIndicatorStack.IsVisible = false; //update activity indicator visibility
                    AllChatRoomResults.IsVisible = true; //update all chatrooms listing visibiliy
          
                }
                else //if there are no results then calls the getAllRooms frunction to get it from the server
                {

                await getAllRoomsForUser(true);
                }
            }
            catch (SQLiteException e) //hanlde any errors
            { await getAllRoomsForUser(true); }
            catch (AggregateException e)
            { await getAllRoomsForUser(true); }
            catch (Exception err)
            {
                await DisplayAlert("Local DB Retrieval Error", err.ToString(), "Ok");
            }
        }

        //subscribes to pusher channel in the chatrooms
        public async void subscribeToChatRoomSockets()
        {
            try
            {
                // The subscription is marshalled to the main thread; exceptions thrown inside the
                // lambda are not caught by the surrounding try.
                Device.BeginInvokeOnMainThread(async () => //runs the subscription on the main thread
                {
                    await _sdk.pusherSubscribe(_chatRooms); //subscribe to the pusher channels
                });
            }
            catch (Exception e) //catches any exceptions
            {
             
            }
        }
        protected override async void OnAppearing() //mehtod that is triggered when the page appears
        {
            base.OnAppearing();
            // These Unsubscribe calls use the main page as subscriber, so they remove only
            // subscriptions registered with that same page object.
            MessagingCenter.Unsubscribe<Page, RenleLiaPusherChannel>(Application.Current.MainPage, "NewChatMessage"); //unsubscribe from new chat messages
            MessagingCenter.Unsubscribe<Page, ChatMessage>(Application.Current.MainPage, "NewMessageSent"); //unsubscribes from new message sent
            MessagingCenter.Unsubscribe<Page, RenleLiaPusherChannel>(Application.Current.MainPage, "TypingIndicator");//unsubscribes from typing indicator
            // Refreshes on every appearance, for example after returning from a chat, without
            // hiding the list behind the loading indicator.
            await getAllRoomsForUser(false); //gets all the rooms for the user
        }
    }
}
