/*
 * Wraps the server's comment endpoints for a post: fetching every comment, adding one, and liking
 * or unliking one. Each static method opens its own HttpClient, sends Global.token as a bearer
 * token, and uses GlobalUser.Id as the final path segment, so those globals must be set before any
 * call. Failures come back as plain values instead of exceptions. The fetch returns the parsed
 * list, an empty list or null. The three write calls return true only when the JSON reply's
 * Message exactly matches the text that endpoint expects.
 */
using RenleLia.Models;
using System;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Net;
namespace RenleLia.SDK.Comments
{
    public class Comments
    {
        public Comments()
        {
        }

        /// <summary>
        /// Sends a GET to post/comment/all/{postID}/{user id}; with postID 42 and user id 7 the
        /// path ends in ".../post/comment/all/42/7". There are three outcomes: the parsed list on a
        /// 2xx reply, an empty list on any other status, and null if anything throws (a bad URI, a
        /// network failure or malformed JSON). Callers must handle null separately from an empty
        /// list.
        /// </summary>
        public static async Task<ObservableCollection<Comment>> getAllCommentsForPost(int postID)
        {
            using (var client = new HttpClient())
            {
                try
                {

                    DateTime date = DateTime.Today;

                    // The path is joined onto Global.baseDomain by plain concatenation, so
                    // baseDomain must end with "/" for the URL to be well formed.
                    var uri = new Uri(Global.baseDomain+"post/comment/all/" + postID + "/" + GlobalUser.Id);
                    // The GET goes out through this client, whose default Authorization header
                    // carries the bearer token.
                    var httpClient = new HttpClient
                    {
                        DefaultRequestHeaders = { Authorization = new AuthenticationHeaderValue("Bearer", Global.token) }
                    };
                    // ConfigureAwait(false) lets the rest of the method, including
                    // deserialization, run off the caller's synchronization context.
                    HttpResponseMessage result = await httpClient.GetAsync(uri).ConfigureAwait(false);
                    if (result.IsSuccessStatusCode == true)
                    {
                        // The body must be a JSON array of comments; a body of JSON null gives
                        // back null rather than an empty list.
                        var res = JsonConvert.DeserializeObject<ObservableCollection<Comment>>(await result.Content.ReadAsStringAsync());
                        return res;
                    }
                    else
                    {
                        var statusCode = result.StatusCode;
                        // A server error looks the same as "no comments" to the caller here.
                        return new ObservableCollection<Comment>();
                    }
                }
                catch (Exception ex)
                {
                    // Any exception surfaces as null, so a caller that binds the result without a
                    // null check will fail.
                    return null;
                }

            }
        }

        /// <summary>
        /// POSTs post_id and text as a multipart form to post/comment/create/{user id}. It returns
        /// true only for a 2xx reply whose Message equals "New comment created", compared with
        /// exact case. Any other message, a non-2xx status, a null text (which StringContent
        /// rejects) or a network error gives false.
        /// </summary>
        public static async Task<bool> createComment(int postId, string text)
        {
            using (var client = new HttpClient())
            {
                try
                {
                    // Relative paths resolve against BaseAddress, so baseDomain needs a trailing
                    // "/" or its last segment is replaced by the request path.
                    client.BaseAddress = new Uri(Global.baseDomain);
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Global.token);
                    var form = new MultipartFormDataContent();
                    form.Add(new StringContent(postId.ToString()), "post_id");
                    form.Add(new StringContent(text), "text");
                    HttpResponseMessage result = await client.PostAsync("post/comment/create/" + GlobalUser.Id, form).ConfigureAwait(false);
                    if (result.IsSuccessStatusCode == true)
                    {
                        // If the body deserializes to null, reading Message throws and the outer
                        // catch turns that into false.
                        var res = JsonConvert.DeserializeObject<CreateCommentResponse>(await result.Content.ReadAsStringAsync());
                        if (res.Message == "New comment created")
                        {
                            try
                            {
                                return true;
                            }
                            catch (Exception ex)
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
                        var statusCode = result.StatusCode;
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Same pattern as createComment, but it sends post_id and comment_id to
        /// post/comment/like/{user id}. It returns true only when Message is exactly "Comment
        /// liked".
        /// </summary>
        public static async Task<bool> like(int postId, int commentId)
        {
            using (var client = new HttpClient())
            {
                try
                {
                    client.BaseAddress = new Uri(Global.baseDomain);
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Global.token);
                    var form = new MultipartFormDataContent();
                    form.Add(new StringContent(postId.ToString()), "post_id");
                    form.Add(new StringContent(commentId.ToString()), "comment_id");
                    HttpResponseMessage result = await client.PostAsync("post/comment/like/" + GlobalUser.Id, form).ConfigureAwait(false);
                    if (result.IsSuccessStatusCode == true)
                    {
                        // The like reply is read with the same CreateCommentResponse shape as
                        // comment creation; only Message is inspected.
                        var res = JsonConvert.DeserializeObject<CreateCommentResponse>(await result.Content.ReadAsStringAsync());
                        if (res.Message == "Comment liked")
                        {
                            try
                            {
                                return true;
                            }
                            catch (Exception ex)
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
                        var statusCode = result.StatusCode;
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Mirror of like: it posts the same two fields to post/comment/unlike/{user id} and
        /// succeeds only on the exact Message "Comment unliked".
        /// </summary>
        public static async Task<bool> unlike(int postId, int commentId)
        {
            using (var client = new HttpClient())
            {
                try
                {
                    client.BaseAddress = new Uri(Global.baseDomain);
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Global.token);
                    var form = new MultipartFormDataContent();
                    form.Add(new StringContent(postId.ToString()), "post_id");
                    form.Add(new StringContent(commentId.ToString()), "comment_id");
                    HttpResponseMessage result = await client.PostAsync("post/comment/unlike/" + GlobalUser.Id, form).ConfigureAwait(false);
                    if (result.IsSuccessStatusCode == true)
                    {
                        var res = JsonConvert.DeserializeObject<CreateCommentResponse>(await result.Content.ReadAsStringAsync());
                        // A reply with another message, such as one reporting that the comment was
                        // not liked, gives false just as a network failure does.
                        if (res.Message == "Comment unliked")
                        {
                            try
                            {
                                return true;
                            }
                            catch (Exception ex)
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
                        var statusCode = result.StatusCode;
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
}
