/*
 * Reads, creates, deletes, likes, unlikes and reports posts through the server's post routes, each
 * call acting as GlobalUser.Id with the bearer token from Global.token. Every method creates its
 * own HttpClient for one request and maps failures to a fallback value instead of throwing. The
 * fallbacks differ: the two list reads return an empty collection on a failed status but null on
 * an exception; createPost, deletePost and reportPost return a new empty response object; like and
 * unlike return false. The write calls count as successful only when the server's Message matches
 * one exact string, so any change in the server's wording reads as a failure.
 */
using System;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using RenleLia.Models;
using Newtonsoft.Json;
using Plugin.Media.Abstractions;

namespace RenleLia.SDK.Posts
{
    public class Posts
    {
        public Posts()
        {
        }




        public async static Task<ObservableCollection<Post>> getAllPostsForComedian(int comedianID)
        {
            using (HttpClient client = new HttpClient())
            {
                try
                {
                    // Lists the posts of one comedian as seen by the current user. Comedian 5 and
                    // user 7 give ".../post/all-for-comedian/5/7".
                    Uri u = new Uri(Global.baseDomain + "post/all-for-comedian/" + comedianID.ToString() + "/" + GlobalUser.Id.ToString());

                    // The request goes through this client, which carries the bearer header and
                    // sets no timeout, so the HttpClient default applies.
                    var headers = new HttpClient()
                    {
                        DefaultRequestHeaders =
                    {
                        Authorization = new AuthenticationHeaderValue("Bearer", Global.token)
                    }
                    };
                    HttpResponseMessage response = await headers.GetAsync(u).ConfigureAwait(false);

                    if (response.IsSuccessStatusCode)
                    {
                        string json = await response.Content.ReadAsStringAsync();
                        var comics = JsonConvert.DeserializeObject<ObservableCollection<Post>>(json);

                        return comics;
                    }
                    else
                    {
                        return new ObservableCollection<Post>();
                    }

                }
                catch (Exception e)
                {
                    // An exception, such as a network failure or a body that is not a JSON array,
                    // yields null rather than an empty collection. Callers must check for null as
                    // well as for an empty list.
                    return null;
                }
            }
        }


        public async static Task<ObservableCollection<Post>> getAllPosts(int page)
        {
            using (HttpClient client = new HttpClient())
            {
                try
                {
                    // The page is chosen in the query string. Page 3 for user 7 gives
                    // ".../post/all/7?page=3".
                    Uri u = new Uri(Global.baseDomain + "post/all/" + GlobalUser.Id.ToString() + "?page=" + page.ToString());

                    var headers = new HttpClient()
                    {
                        DefaultRequestHeaders =
                    {
                        Authorization = new AuthenticationHeaderValue("Bearer", Global.token)
                    }
                    };
                    HttpResponseMessage response = await headers.GetAsync(u).ConfigureAwait(false);


                    if (response.IsSuccessStatusCode)
                    {
                        string json = await response.Content.ReadAsStringAsync();
                        var comics = JsonConvert.DeserializeObject<ObservableCollection<Post>>(json);

                        return comics;
                    }
                    else
                    {
                        return new ObservableCollection<Post>();
                    }

                }
                catch (Exception e)
                {
                    // As in getAllPostsForComedian, a failed status gives an empty collection, but
                    // an exception gives null.
                    return null;
                }
            }
        }

        public async static Task<CreatePostResponse> createPost(int typeId, String text, MediaFile file = null, MediaFile videoFile = null)
        {
            using (HttpClient client = new HttpClient())
            {
                try
                {
                    client.BaseAddress = new Uri(Global.baseDomain);
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Global.token);


                    // The form always carries user_id, type_id and text. A type id of 2 adds an
                    // image part, 4 adds a video part, and any other id sends the text alone.
                    MultipartFormDataContent request = new MultipartFormDataContent();
                    request.Add(new StringContent(GlobalUser.Id.ToString()), "user_id");
                    request.Add(new StringContent(typeId.ToString()), "type_id");
                    // text must not be null, because StringContent needs a string. A null throws,
                    // and the catch returns an empty CreatePostResponse.
                    request.Add(new StringContent(text), "text");
                    if (typeId == 2)
                    {
                        // For type 2, file must be given; a null file throws here and the catch
                        // returns an empty response. The part name and the file name are wrapped
                        // in literal double quotes before they go into the part header.
                        request.Add(new StreamContent(file.GetStream()), "\"post_image\"", $"\"{file.Path}\"");
                    }
                    else if (typeId == 4)
                    {
                        // Type 4 reads videoFile instead, with the same rule on null and the same
                        // quoting.
                        request.Add(new StreamContent(videoFile.GetStream()), "\"post_video\"", $"\"{videoFile.Path}\"");
                    }




                    HttpResponseMessage response = await client.PostAsync("post/create/" + GlobalUser.Id.ToString(), request).ConfigureAwait(false);

                    if (response.IsSuccessStatusCode)
                    {
                        string json = await response.Content.ReadAsStringAsync();
                        var greeting = JsonConvert.DeserializeObject<CreatePostResponse>(json);

                        // Only this exact Message counts as success. Any other text, even with a
                        // successful status, returns an empty CreatePostResponse.
                        if (greeting.Message == "New post created")
                        {
                            try
                            {

                                return greeting;
                            }
                            catch (Exception exc)
                            {
                                return new CreatePostResponse();
                            }

                        }
                        else
                        {
                            return new CreatePostResponse();
                        }
                    }
                    else
                    {
                        return new CreatePostResponse();
                    }
                }
                catch (Exception e)
                {
                    return new CreatePostResponse();
                }
            }
        }

        public async static Task<DeletePostResponse> deletePost(int postId)
        {
            using (HttpClient client = new HttpClient())
            {
                try
                {
                    client.BaseAddress = new Uri(Global.baseDomain);
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Global.token);


                    // The post id and the user id both go into the route, and no body is sent.
                    // Post 42 for user 7 is "post/delete/42/7".
                    HttpResponseMessage response = await client.DeleteAsync("post/delete/" + postId.ToString() + "/" + GlobalUser.Id.ToString()).ConfigureAwait(false);

                    if (response.IsSuccessStatusCode)
                    {
                        string json = await response.Content.ReadAsStringAsync();
                        var greeting = JsonConvert.DeserializeObject<DeletePostResponse>(json);

                        // Only the exact Message "Post deleted" returns the server's object; any
                        // other reply gives a new DeletePostResponse.
                        if (greeting.Message == "Post deleted")
                        {
                            try
                            {
                                return greeting;
                            }
                            catch (Exception exc)
                            {
                                return new DeletePostResponse();
                            }

                        }
                        else
                        {
                            return new DeletePostResponse();
                        }
                    }
                    else
                    {
                        return new DeletePostResponse();
                    }
                }
                catch (Exception e)
                {
                    return new DeletePostResponse();
                }
            }
        }

        public async static Task<bool> like(int postId)
        {
            using (HttpClient client = new HttpClient())
            {
                try
                {
                    client.BaseAddress = new Uri(Global.baseDomain);
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Global.token);


                    // The post id is sent as a multipart form field, while the user id travels in
                    // the route.
                    MultipartFormDataContent request = new MultipartFormDataContent();
                    request.Add(new StringContent(postId.ToString()), "post_id");

                    HttpResponseMessage response = await client.PostAsync("post/like/" + GlobalUser.Id.ToString(), request).ConfigureAwait(false);

                    if (response.IsSuccessStatusCode)
                    {
                        string json = await response.Content.ReadAsStringAsync();
                        // The reply is parsed as a CreatePostResponse only to read its Message.
                        // The method returns true only when the server answered exactly "Post
                        // liked".
                        var greeting = JsonConvert.DeserializeObject<CreatePostResponse>(json);

                        if (greeting.Message == "Post liked")
                        {
                            try
                            {
                                return true;
                            }
                            catch (Exception exc)
                            {
                                return false;
                            }

                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                catch (Exception e)
                {
                    return false;
                }
            }
        }

        public async static Task<bool> unlike(int postId)
        {
            using (HttpClient client = new HttpClient())
            {
                try
                {
                    client.BaseAddress = new Uri(Global.baseDomain);
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Global.token);


                    MultipartFormDataContent request = new MultipartFormDataContent();
                    request.Add(new StringContent(postId.ToString()), "post_id");

                    // Works like the like call but against the unlike route. It returns true only
                    // when the Message is exactly "Post unliked".
                    HttpResponseMessage response = await client.PostAsync("post/unlike/" + GlobalUser.Id.ToString(), request).ConfigureAwait(false);

                    if (response.IsSuccessStatusCode)
                    {
                        string json = await response.Content.ReadAsStringAsync();
                        var greeting = JsonConvert.DeserializeObject<CreatePostResponse>(json);

                        if (greeting.Message == "Post unliked")
                        {
                            try
                            {
                                return true;
                            }
                            catch (Exception exc)
                            {
                                return false;
                            }

                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                catch (Exception e)
                {
                    return false;
                }
            }
        }


        public async static Task<Response> reportPost(int postId, int reportReasonId, String body = null)
        {
            using (HttpClient client = new HttpClient())
            {
                try
                {
                    client.BaseAddress = new Uri(Global.baseDomain);
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Global.token);


                    MultipartFormDataContent request = new MultipartFormDataContent();
                    request.Add(new StringContent(postId.ToString()), "post_id");
                    request.Add(new StringContent(reportReasonId.ToString()), "report_reason_id");
                    // body is optional. When it is null, the field is left out of the form rather
                    // than sent empty, and the server receives only post_id and report_reason_id.
                    if (body != null)
                    {
                        request.Add(new StringContent(body), "body");
                    }

                    HttpResponseMessage response = await client.PostAsync("post/report/create/" + GlobalUser.Id.ToString(), request).ConfigureAwait(false);

                    if (response.IsSuccessStatusCode)
                    {
                        string json = await response.Content.ReadAsStringAsync();
                        var greeting = JsonConvert.DeserializeObject<Response>(json);

                        // Only "New report created" counts as success. Any other Message, a failed
                        // status or an exception gives a new Response with its default values.
                        if (greeting.Message == "New report created")
                        {
                            try
                            {
                                return greeting;
                            }
                            catch (Exception exc)
                            {
                                return new Response();
                            }

                        }
                        else
                        {
                            return new Response();
                        }
                    }
                    else
                    {
                        return new Response();
                    }
                }
                catch (Exception e)
                {
                    return new Response();
                }
            }
        }
    }
}
