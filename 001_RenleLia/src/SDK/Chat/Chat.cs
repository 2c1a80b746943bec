/*
 * Wraps the chat endpoints of the API as static methods. Each one builds and disposes its own
 * HttpClient, sends Models.Global.token as a Bearer header and puts GlobalUser.Id into the path,
 * so Auth.startLogin must have filled both first. Replies are parsed with Newtonsoft.Json. Every
 * failure, whether a bad status, an unexpected body or an exception, collapses into an empty
 * collection, a freshly constructed response object or false, so callers cannot tell an error from
 * an empty result.
 */
using RenleLia.Models;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace RenleLia.SDK.Chat
{
    public class ChatMessages
    {
        //Get the messages of a chat room
        public static async Task<ObservableCollection<ChatMessage>> allMessagesForChat(ChatRoom chatRoom, int userID, int page)
        {
            using (var client = new HttpClient())
            {
                try 
                {
                    // The URL is built by concatenation: room 12, user 7 and page 2 give
                    // baseDomain + "chat/room/12/get-messages/7?page=2". A null chatRoom throws
                    // here and comes back as an empty collection.
                    Uri apiUrl = new Uri(Models.Global.baseDomain + "chat/room/"+chatRoom.Id+"/get-messages/"+GlobalUser.Id+"?page="+page);
                    // Only this timeout bounds the call, because the token source below is never
                    // cancelled.
                    client.Timeout = TimeSpan.FromSeconds(10d);
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Models.Global.token);
                    var cancellationTokenSource = new CancellationTokenSource();
                    HttpResponseMessage loginResult = await client.GetAsync(apiUrl, cancellationTokenSource.Token).ConfigureAwait(false);

                    if (loginResult.IsSuccessStatusCode)
                    {
                        // A body of JSON null parses to null and is returned as is, so callers may
                        // receive null as well as an empty collection.
                        var result = JsonConvert.DeserializeObject<ObservableCollection<ChatMessage>>(await loginResult.Content.ReadAsStringAsync());
                        return result;
                    }
                    else
                    {
                        // A non-2xx reply returns an empty collection, the same result as a room
                        // with no messages on that page.
                        return new ObservableCollection<ChatMessage>();
                    }
                }

                catch (Exception ex)
                {
                    return new ObservableCollection<ChatMessage>();
                }
            }
        }


        //Create chat message
        public static async Task<CreateMessageResponse> createChatMessage(string messageText, int chatRoomId, int chatMessageType)
        {
            using (var client = new HttpClient())
            {
                try 
                {
                    // No Timeout is set here, so HttpClient's default of 100 seconds applies.
                    client.BaseAddress = new System.Uri(Models.Global.baseDomain);
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Models.Global.token);

                    // Fields go as multipart form parts. The integers become text by concatenation
                    // with an empty string, so type 1 is sent as "1".
                    var content = new MultipartFormDataContent();
                    content.Add(new StringContent(chatMessageType+""), "chat_message_type");
                    content.Add(new StringContent(chatRoomId+""), "chat_room_id");
                    // A null messageText makes StringContent throw, and the outer catch turns that
                    // into an empty response.
                    content.Add(new StringContent(messageText), "message");

                    HttpResponseMessage loginResult = await client.PostAsync("chat/message/create/" + GlobalUser.Id, content).ConfigureAwait(false);

                    if (loginResult.IsSuccessStatusCode)
                    {
                        var loginResponse = JsonConvert.DeserializeObject<CreateMessageResponse>(await loginResult.Content.ReadAsStringAsync());

                        // Only this exact server message counts as success. Any other text, even
                        // with a 2xx status, yields a new CreateMessageResponse from its
                        // parameterless constructor.
                        if (loginResponse.Message == "New chat message created")
                        {
                            try
                            {
                                return loginResponse;
                            }
                            catch (Exception ex)
                            {
                                return new CreateMessageResponse();
                            }
                        }

                        else
                            return new CreateMessageResponse();
                    }
                    else
                    {
                        return new CreateMessageResponse();
                    }
                }

                catch (Exception ex)
                {
                    return new CreateMessageResponse();
                }
            }
        }


        //Unread messages count
        public static async Task<UnreadMessagesCount> unreadMessagesCountForUser(int userID)
        {
            using (var client = new HttpClient())
            {
                try
                {
                    // Follows the same pattern as the other GETs: the path ends in GlobalUser.Id,
                    // with a 10-second timeout and the Bearer token.
                    Uri apiUrl = new Uri(Models.Global.baseDomain + "chat/unread-messages-count-for-user/"+ GlobalUser.Id);
                    client.Timeout = TimeSpan.FromSeconds(10d);
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Models.Global.token);
                    var cancellationTokenSource = new CancellationTokenSource();
                    HttpResponseMessage loginResult = await client.GetAsync(apiUrl, cancellationTokenSource.Token).ConfigureAwait(false);

                    if (loginResult.IsSuccessStatusCode)
                    {
                        var result = JsonConvert.DeserializeObject<Models.UnreadMessagesCount>(await loginResult.Content.ReadAsStringAsync());
                        return result;
                    }
                    else
                    {
                        // On failure the caller gets Code null and UnreadMessageCount 0, which
                        // reads the same as having nothing unread unless Code is checked.
                        return new Models.UnreadMessagesCount();
                    }
                }

                catch (Exception ex)
                {
                    return new Models.UnreadMessagesCount();
                }
            }
        }


        //Type indicator
        public static async Task<bool> typingIndicator(int chatRoomId, int isTyping, int userID)
        {
            using (var client = new HttpClient())
            {
                try
                {
                    // The flag is carried in the path: room 12, isTyping 1 and user 7 give
                    // "chat/message/typing/12/1/7".
                    Uri apiUrl = new Uri(Models.Global.baseDomain + "chat/message/typing/" + chatRoomId + "/" +isTyping+"/"+ GlobalUser.Id);
                    client.Timeout = TimeSpan.FromSeconds(10d);
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Models.Global.token);
                    var cancellationTokenSource = new CancellationTokenSource();
                    HttpResponseMessage loginResult = await client.GetAsync(apiUrl, cancellationTokenSource.Token).ConfigureAwait(false);

                    // Only the status matters and the body is never read, so true means just that
                    // the server accepted the request.
                    if (loginResult.IsSuccessStatusCode)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }

                catch (Exception ex)
                {
                    return false;
                }
            }
        }

    }


    public class ChatRooms
    {
        //Get all chat rooms for a given user
        public static async Task<ObservableCollection<ChatRoom>> allForUser(int userID)
        {
            using (var client = new HttpClient())
            {
                try
                {
                    // Asks for the rooms of the signed-in user, taken from GlobalUser.Id.
                    Uri apiUrl = new Uri(Models.Global.baseDomain + "chat/room/get-rooms-for-user/" + GlobalUser.Id);
                    client.Timeout = TimeSpan.FromSeconds(10d);
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Models.Global.token);
                    var cancellationTokenSource = new CancellationTokenSource();
                    HttpResponseMessage loginResult = await client.GetAsync(apiUrl, cancellationTokenSource.Token).ConfigureAwait(false);

                    if (loginResult.IsSuccessStatusCode)
                    {
                        var result = JsonConvert.DeserializeObject<ObservableCollection<ChatRoom>>(await loginResult.Content.ReadAsStringAsync());
                        return result;
                    }
                    else
                    {
                        // As in allMessagesForChat, a failure gives an empty collection.
                        return new ObservableCollection<ChatRoom>();
                    }
                }

                catch (Exception ex)
                {
                    return new ObservableCollection<ChatRoom>();
                }
            }
        }


        //Create chat room
        public static async Task<CreateRoomResponse> createRoom(int typeId, int recipientUserId)
        {
            using (var client = new HttpClient())
            {
                try
                {
                    client.BaseAddress = new System.Uri(Models.Global.baseDomain);
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Models.Global.token);

                    // Sends type_id and recipient_user_id as multipart text parts; the sender is
                    // the user id in the path.
                    var content = new MultipartFormDataContent();
                    content.Add(new StringContent(typeId+""), "type_id");
                    content.Add(new StringContent(recipientUserId + ""), "recipient_user_id");


                    HttpResponseMessage createRoomResult = await client.PostAsync("chat/room/create/" + GlobalUser.Id, content).ConfigureAwait(false);
                    // The body is parsed before the status is checked, so both the success branch
                    // and the 409 branch can read Message. A body that is not JSON throws and ends
                    // in the outer catch.
                    var createRoomResponse = JsonConvert.DeserializeObject<CreateRoomResponse>(await createRoomResult.Content.ReadAsStringAsync());

                    if (createRoomResult.IsSuccessStatusCode)
                    {
                        // A 2xx reply counts only with this exact message.
                        if (createRoomResponse.Message == "New chat room created")
                        {
                            try
                            {
                                return createRoomResponse;
                            }
                            catch (Exception ex)
                            {
                                return new CreateRoomResponse();
                            }
                        }

                        else
                            return new CreateRoomResponse();
                    }
                    else if (createRoomResult.StatusCode == System.Net.HttpStatusCode.BadRequest)
                    {
                        // A 400 reply discards the parsed body and returns an empty response.
                        return new CreateRoomResponse();
                    }
                    else if (createRoomResult.StatusCode == System.Net.HttpStatusCode.Conflict)      //Existing chat room for these users found
                    {
                        // On 409 the existing room comes back in the same response type as a new
                        // one, so callers can open it either way, provided the message matches
                        // exactly.
                        if (createRoomResponse.Message == "Chat room already exists for these users")
                        {
                            try
                            {
                                return createRoomResponse;
                            }
                            catch (Exception ex)
                            {
                                return new CreateRoomResponse();
                            }
                        }

                        else
                            return new CreateRoomResponse();
                    }
                    else
                    {
                        // Any other status, such as 401 or 500, yields an empty response.
                        return new CreateRoomResponse();
                    }
                }

                catch (Exception ex)
                {
                    return new CreateRoomResponse();
                }
            }
        }


        /*         Mark all messages as read         */
        public static async Task<Response> markMessagesAsRead(int chatRoomId)
        {
            using (var client = new HttpClient())
            {
                try
                {
                    // No timeout is set, so the 100-second default applies.
                    client.BaseAddress = new System.Uri(Models.Global.baseDomain);
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Models.Global.token);

                    // This is a PUT with no body, so the room id and user id in the path are all
                    // the server receives. Room 12 and user 7 give
                    // "chat/room/12/mark-messages-as-read/7".
                    HttpResponseMessage createRoomResult = await client.PutAsync("chat/room/"+chatRoomId+"/mark-messages-as-read/"+ GlobalUser.Id, null).ConfigureAwait(false);

                    if (createRoomResult.IsSuccessStatusCode)
                    {
                        var createRoomResponse = JsonConvert.DeserializeObject<Response>(await createRoomResult.Content.ReadAsStringAsync());

                        // A parsed reply to a successful request is passed back as the server sent
                        // it.
                        if (createRoomResponse != null)
                        {
                            try
                            {
                                return createRoomResponse;
                            }
                            catch (Exception ex)
                            {
                                return new Response();
                            }
                        }

                        else
                            return new Response();
                    }
                    else
                    {
                        // A non-2xx status gives a new Response from its parameterless
                        // constructor.
                        return new Response();
                    }
                }

                catch (Exception ex)
                {
                    return new Response();
                }
            }
        }



    }

}
