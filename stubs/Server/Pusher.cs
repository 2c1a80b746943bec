// Stand-in for Pusher: the private-channel auth endpoint and a WebSocket under /pusher/ speaking a small
// Pusher-like protocol (connection_established, subscribe with auth, channel events).
using System.Collections.Concurrent;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace Server
{
    internal sealed class PusherHub
    {
        const string Key = "renlelia-stand-in";
        readonly byte[] secret = RandomNumberGenerator.GetBytes(32);
        readonly ConcurrentDictionary<string, Connection> connections = new ConcurrentDictionary<string, Connection>();
        readonly CancellationToken stopping;

        sealed class Connection
        {
            public WebSocket Socket;
            public readonly ConcurrentDictionary<string, bool> Channels = new ConcurrentDictionary<string, bool>();
            public readonly SemaphoreSlim Sending = new SemaphoreSlim(1, 1);
        }

        public PusherHub(CancellationToken stopping)
        {
            this.stopping = stopping;
        }

        public static void Map(WebApplication app, RouteGroupBuilder open, WebService web)
        {
            var store = web.Store;

            // Signs socket_id:channel_name for a member of the chat room; no Bearer comes with it.
            open.MapPost("pusher-auth/{uid}", async (HttpContext ctx, int uid) =>
            {
                var form = await Api.Form(ctx);
                string channel = form.Text("channel_name"), socketId = form.Text("socket_id");
                const string prefix = "private-chat-room-";
                int? roomId = channel != null && channel.StartsWith(prefix) ? Api.Int(channel.Substring(prefix.Length)) : null;
                if (string.IsNullOrEmpty(socketId) || roomId == null)
                {
                    return Api.Reply(400, "channel_name and socket_id are needed");
                }
                if (!store.Rooms.Any(r => r.Id == roomId && r.MemberIds.Contains(uid)))
                {
                    return Api.Reply(403, "Not a member of this chat room");
                }
                return Api.Json(new { auth = web.Pusher.Sign(socketId, channel) });
            }).DisableAntiforgery();

            // The {key} segment of the path is never read here, so a socket connects whatever app
            // key it names; Pusher itself refuses a connection whose app key it does not know.
            app.Map("/pusher/app/{key}", async (HttpContext ctx) =>
            {
                if (!ctx.WebSockets.IsWebSocketRequest)
                {
                    ctx.Response.StatusCode = 400;
                    return;
                }
                using var socket = await ctx.WebSockets.AcceptWebSocketAsync();
                await web.Pusher.RunAsync(socket, ctx.RequestAborted);
            });
        }

        string Sign(string socketId, string channel) =>
            Key + ":" + Convert.ToHexString(HMACSHA256.HashData(secret, Encoding.UTF8.GetBytes(socketId + ":" + channel))).ToLowerInvariant();

        async Task RunAsync(WebSocket socket, CancellationToken aborted)
        {
            using var cancel = CancellationTokenSource.CreateLinkedTokenSource(aborted, stopping);
            var connection = new Connection { Socket = socket };
            string socketId = RandomNumberGenerator.GetInt32(1, int.MaxValue) + "." + RandomNumberGenerator.GetInt32(1, int.MaxValue);
            connections[socketId] = connection;
            try
            {
                await SendAsync(connection, "pusher:connection_established", null, JsonSerializer.Serialize(new { socket_id = socketId, activity_timeout = 120 }));
                var buffer = new byte[16 * 1024];
                while (socket.State == WebSocketState.Open)
                {
                    using var message = new MemoryStream();
                    WebSocketReceiveResult result;
                    do
                    {
                        result = await socket.ReceiveAsync(buffer, cancel.Token);
                        message.Write(buffer, 0, result.Count);
                    }
                    while (!result.EndOfMessage);
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
                        break;
                    }
                    await HandleAsync(connection, socketId, message.ToArray());
                }
            }
            catch (Exception e) when (e is OperationCanceledException || e is WebSocketException)
            {
            }
            finally
            {
                connections.TryRemove(socketId, out _);
            }
        }

        async Task HandleAsync(Connection connection, string socketId, byte[] text)
        {
            string name, channel = null, auth = null;
            try
            {
                using var json = JsonDocument.Parse(text);
                name = json.RootElement.GetProperty("event").GetString();
                if (json.RootElement.TryGetProperty("data", out var data) && data.ValueKind == JsonValueKind.Object)
                {
                    channel = data.TryGetProperty("channel", out var c) ? c.GetString() : null;
                    auth = data.TryGetProperty("auth", out var a) ? a.GetString() : null;
                }
            }
            catch (Exception e) when (e is JsonException || e is KeyNotFoundException || e is InvalidOperationException)
            {
                await SendAsync(connection, "pusher:error", null, JsonSerializer.Serialize(new { code = 4000, message = "Malformed message" }));
                return;
            }
            // Only subscribe and unsubscribe are acted on, and any other event, pusher:ping
            // included, gets no reply in this stub, unlike Pusher, which answers each pusher:ping
            // with pusher:pong.
            switch (name)
            {
                case "pusher:subscribe":
                    if (channel != null && (!channel.StartsWith("private-") || auth == Sign(socketId, channel)))
                    {
                        connection.Channels[channel] = true;
                        await SendAsync(connection, "pusher_internal:subscription_succeeded", channel, "{}");
                    }
                    else
                    {
                        await SendAsync(connection, "pusher:subscription_error", channel, JsonSerializer.Serialize(new { type = "AuthError", error = "Invalid signature", status = 403 }));
                    }
                    break;
                case "pusher:unsubscribe":
                    if (channel != null)
                    {
                        connection.Channels.TryRemove(channel, out _);
                    }
                    break;
            }
        }

        // An event to every socket subscribed to the channel; data travels as a JSON string, as Pusher sends it.
        public async Task PublishAsync(string channel, string name, object data)
        {
            string payload = JsonSerializer.Serialize(data, Api.JsonOptions);
            foreach (var connection in connections.Values.Where(c => c.Channels.ContainsKey(channel)).ToList())
            {
                await SendAsync(connection, name, channel, payload);
            }
        }

        static async Task SendAsync(Connection connection, string name, string channel, string data)
        {
            var bytes = JsonSerializer.SerializeToUtf8Bytes(new Dictionary<string, string> { ["event"] = name, ["channel"] = channel, ["data"] = data });
            await connection.Sending.WaitAsync();
            try
            {
                await connection.Socket.SendAsync(bytes, WebSocketMessageType.Text, true, CancellationToken.None);
            }
            catch (Exception e) when (e is WebSocketException || e is ObjectDisposedException)
            {
            }
            finally
            {
                connection.Sending.Release();
            }
        }
    }
}
