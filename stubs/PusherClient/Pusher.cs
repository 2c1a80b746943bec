// Stand-in for the PusherClient package (Pusher's WebSocket client); only the members the app uses.
// It speaks to the web-service stand-in's Pusher socket, found at the host of the HttpAuthorizer's URL
// (ws://host:port/pusher/app/{key}); on this machine that is plain ws on loopback, whatever Encrypted says.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PusherClient
{
    public class PusherException : Exception
    {
        public PusherException(string message) : base(message) { }
    }

    public class ChannelUnauthorizedException : PusherException
    {
        public ChannelUnauthorizedException(string message) : base(message) { }
    }

    public class ChannelAuthorizationFailureException : PusherException
    {
        public ChannelAuthorizationFailureException(string message) : base(message) { }
    }

    public class PusherEvent
    {
        public string Data { get; set; }
    }

    public class HttpAuthorizer
    {
        public HttpAuthorizer(string authEndpoint)
        {
            AuthEndpoint = new Uri(authEndpoint);
        }

        public Uri AuthEndpoint { get; }
    }

    public class PusherOptions
    {
        public HttpAuthorizer Authorizer { get; set; }
        /// <summary>
        /// Cluster is never read in this stub, whereas PusherClient uses it to choose the Pusher
        /// host it connects to.
        /// </summary>
        public string Cluster { get; set; }
        public bool Encrypted { get; set; }
    }

    public class Channel
    {
        readonly ConcurrentDictionary<string, List<Action<PusherEvent>>> listeners = new ConcurrentDictionary<string, List<Action<PusherEvent>>>();

        public void Bind(string eventName, Action<PusherEvent> listener)
        {
            var list = listeners.GetOrAdd(eventName, _ => new List<Action<PusherEvent>>());
            lock (list)
            {
                list.Add(listener);
            }
        }

        internal IEnumerable<Action<PusherEvent>> ListenersFor(string eventName)
        {
            if (!listeners.TryGetValue(eventName, out var list))
            {
                return new Action<PusherEvent>[0];
            }
            lock (list)
            {
                return list.ToArray();
            }
        }
    }

    public class Pusher
    {
        static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);
        readonly ConcurrentDictionary<string, Channel> channels = new ConcurrentDictionary<string, Channel>();
        readonly ConcurrentDictionary<string, TaskCompletionSource<bool>> subscribing = new ConcurrentDictionary<string, TaskCompletionSource<bool>>();
        readonly SemaphoreSlim sending = new SemaphoreSlim(1, 1);
        ClientWebSocket socket;
        CancellationTokenSource stop;
        TaskCompletionSource<string> established;
        string socketId;

        public Pusher(string applicationKey, PusherOptions options)
        {
            ApplicationKey = applicationKey;
            Options = options;
        }

        public string ApplicationKey { get; }
        public PusherOptions Options { get; }

        public event Action<object, PusherException> Error;

        public async Task ConnectAsync()
        {
            var server = Options.Authorizer.AuthEndpoint;
            var uri = new Uri("ws://" + server.Authority + "/pusher/app/" + Uri.EscapeDataString(ApplicationKey ?? "") + "?protocol=7");
            var current = socket = new ClientWebSocket();
            stop = new CancellationTokenSource();
            established = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            try
            {
                await current.ConnectAsync(uri, stop.Token).ConfigureAwait(false);
            }
            catch (Exception e) when (e is WebSocketException || e is HttpRequestException || e is OperationCanceledException)
            {
                throw Fail(new PusherException("Could not connect to " + uri + ": " + e.Message));
            }
            _ = Task.Run(() => ReceiveAsync(current));
            if (await Task.WhenAny(established.Task, Task.Delay(Wait)).ConfigureAwait(false) != established.Task)
            {
                throw Fail(new PusherException("The connection was not established"));
            }
            socketId = await established.Task.ConfigureAwait(false);
        }

        // Private channels are authorised by POSTing channel_name and socket_id to the authorizer's URL.
        public async Task<Channel> SubscribeAsync(string channelName)
        {
            if (socketId == null)
            {
                throw Fail(new PusherException("Not connected"));
            }
            string auth = null;
            if (channelName.StartsWith("private-"))
            {
                using (var http = new HttpClient())
                {
                    var form = new FormUrlEncodedContent(new[]
                    {
                        new KeyValuePair<string, string>("channel_name", channelName),
                        new KeyValuePair<string, string>("socket_id", socketId),
                    });
                    var response = await http.PostAsync(Options.Authorizer.AuthEndpoint, form).ConfigureAwait(false);
                    string body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    if (response.StatusCode == HttpStatusCode.Unauthorized || response.StatusCode == HttpStatusCode.Forbidden)
                    {
                        throw Fail(new ChannelUnauthorizedException("Not authorised to subscribe to " + channelName));
                    }
                    try
                    {
                        auth = response.IsSuccessStatusCode ? (string)JObject.Parse(body)["auth"] : null;
                    }
                    catch (JsonException)
                    {
                    }
                    if (auth == null)
                    {
                        throw Fail(new ChannelAuthorizationFailureException("Authorisation of " + channelName + " failed: " + (int)response.StatusCode));
                    }
                }
            }
            var channel = channels.GetOrAdd(channelName, _ => new Channel());
            var acknowledged = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            subscribing[channelName] = acknowledged;
            await SendAsync("pusher:subscribe", new JObject { ["channel"] = channelName, ["auth"] = auth }).ConfigureAwait(false);
            bool answered = await Task.WhenAny(acknowledged.Task, Task.Delay(Wait)).ConfigureAwait(false) == acknowledged.Task;
            subscribing.TryRemove(channelName, out _);
            if (!answered || !acknowledged.Task.Result)
            {
                channels.TryRemove(channelName, out _);
                throw Fail(new ChannelAuthorizationFailureException("Subscription to " + channelName + " was refused"));
            }
            return channel;
        }

        public async Task UnsubscribeAsync(string channelName)
        {
            if (channels.TryRemove(channelName, out _) && socket?.State == WebSocketState.Open)
            {
                await SendAsync("pusher:unsubscribe", new JObject { ["channel"] = channelName }).ConfigureAwait(false);
            }
        }

        // Another disconnect may come while this one closes the socket (the first one takes it), or
        // while ConnectAsync still waits for the socket: that connect fails at once.
        public async Task DisconnectAsync()
        {
            var current = socket;
            if (current == null)
            {
                return;
            }
            socket = null;
            socketId = null;
            channels.Clear();
            established?.TrySetCanceled();
            try
            {
                if (current.State == WebSocketState.Open)
                {
                    await current.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None).ConfigureAwait(false);
                }
            }
            catch (Exception e) when (e is WebSocketException || e is InvalidOperationException || e is ObjectDisposedException)
            {
            }
            stop.Cancel();
            current.Dispose();
        }

        async Task SendAsync(string eventName, JObject data)
        {
            var bytes = Encoding.UTF8.GetBytes(new JObject { ["event"] = eventName, ["data"] = data }.ToString(Formatting.None));
            await sending.WaitAsync().ConfigureAwait(false);
            try
            {
                await socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, stop.Token).ConfigureAwait(false);
            }
            catch (Exception e) when (e is WebSocketException || e is ObjectDisposedException)
            {
                throw Fail(new PusherException("Could not send " + eventName + ": " + e.Message));
            }
            finally
            {
                sending.Release();
            }
        }

        async Task ReceiveAsync(ClientWebSocket current)
        {
            var buffer = new byte[16 * 1024];
            try
            {
                while (current.State == WebSocketState.Open)
                {
                    using (var message = new MemoryStream())
                    {
                        WebSocketReceiveResult result;
                        do
                        {
                            result = await current.ReceiveAsync(new ArraySegment<byte>(buffer), stop.Token).ConfigureAwait(false);
                            message.Write(buffer, 0, result.Count);
                        }
                        while (!result.EndOfMessage);
                        if (result.MessageType == WebSocketMessageType.Close)
                        {
                            return;
                        }
                        Dispatch(Encoding.UTF8.GetString(message.ToArray()));
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception e) when (e is WebSocketException || e is ObjectDisposedException)
            {
                if (!stop.IsCancellationRequested)
                {
                    // A lost connection is only reported here and the socket is not opened again,
                    // whereas PusherClient tries to reconnect on its own.
                    Fail(new PusherException("The connection was lost: " + e.Message));
                }
            }
        }

        void Dispatch(string text)
        {
            JObject message;
            try
            {
                message = JObject.Parse(text);
            }
            catch (JsonException)
            {
                Fail(new PusherException("Malformed message: " + text));
                return;
            }
            string eventName = (string)message["event"], channelName = (string)message["channel"];
            var data = message["data"];
            string dataText = data == null || data.Type == JTokenType.Null ? null : data.Type == JTokenType.String ? (string)data : data.ToString(Formatting.None);
            switch (eventName)
            {
                case "pusher:connection_established":
                    established.TrySetResult((string)JObject.Parse(dataText)["socket_id"]);
                    return;
                case "pusher_internal:subscription_succeeded":
                case "pusher:subscription_error":
                    if (channelName != null && subscribing.TryGetValue(channelName, out var acknowledged))
                    {
                        acknowledged.TrySetResult(eventName == "pusher_internal:subscription_succeeded");
                    }
                    return;
                case "pusher:error":
                    Fail(new PusherException("Pusher error: " + dataText));
                    return;
            }
            if (channelName == null || !channels.TryGetValue(channelName, out var channel))
            {
                return;
            }
            var pusherEvent = new PusherEvent { Data = dataText };
            foreach (var listener in channel.ListenersFor(eventName))
            {
                try
                {
                    listener(pusherEvent);
                }
                catch (Exception e)
                {
                    Fail(new PusherException("A listener of " + eventName + " failed: " + e.Message));
                }
            }
        }

        // Raises Error and hands the exception back for throwing.
        PusherException Fail(PusherException error)
        {
            Error?.Invoke(this, error);
            return error;
        }
    }
}
