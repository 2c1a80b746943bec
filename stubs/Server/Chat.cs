// Stand-in for the web service's chat: rooms, members, messages with paging, read marks, unread counts and
// typing; new messages and typing are pushed to the room's Pusher channel.
using Server.Data;

namespace Server
{
    internal static class Chat
    {
        const int PageSize = 25;

        public static void Map(RouteGroupBuilder api, WebService web)
        {
            var store = web.Store;

            ChatRoom Room(int roomId, User me) => store.Rooms.FirstOrDefault(r => r.Id == roomId && r.MemberIds.Contains(me.Id));

            api.MapGet("chat/room/get-rooms-for-user/{uid}", (HttpContext ctx) =>
            {
                var me = Api.Me(ctx);
                return Api.Json(store.Rooms.Where(r => r.MemberIds.Contains(me.Id))
                    .OrderByDescending(r => store.Messages.Where(m => m.RoomId == r.Id).Select(m => m.DateCreated).DefaultIfEmpty(r.DateCreated).Max())
                    .Select(r => Shapes.Room(store, r, me)).ToList());
            });

            api.MapPost("chat/room/create/{uid}", async (HttpContext ctx) =>
            {
                var form = await Api.Form(ctx);
                var me = Api.Me(ctx);
                int? recipientId = form.Int("recipient_user_id");
                var recipient = recipientId == null ? null : store.User(recipientId.Value);
                if (recipient == null || recipient.Id == me.Id)
                {
                    return Api.Reply(400, "Please choose someone to chat with");
                }
                var existing = store.Rooms.FirstOrDefault(r => r.MemberIds.Count == 2 && r.MemberIds.Contains(me.Id) && r.MemberIds.Contains(recipient.Id));
                if (existing != null)
                {
                    return Api.Json(new { Code = "409", Message = "Chat room already exists for these users", ChatRoom = Shapes.Room(store, existing, me) }, 409);
                }
                var room = new ChatRoom { Id = store.NextId("room"), UserId = me.Id, TypeId = form.Int("type_id") ?? 1, DateCreated = DateTime.Now };
                room.MemberIds.Add(me.Id);
                room.MemberIds.Add(recipient.Id);
                store.Rooms.Add(room);
                return Api.Json(new { Code = "200", Message = "New chat room created", ChatRoom = Shapes.Room(store, room, me) });
            });

            // Newest first, 25 a page.
            api.MapGet("chat/room/{roomId}/get-messages/{uid}", (HttpContext ctx, int roomId, int? page) =>
            {
                var room = Room(roomId, Api.Me(ctx));
                if (room == null)
                {
                    return Api.Reply(403, "You are not a member of this chat room");
                }
                int n = Math.Max(page ?? 1, 1);
                return Api.Json(store.Messages.Where(m => m.RoomId == room.Id).OrderByDescending(m => m.Id)
                    .Skip((n - 1) * PageSize).Take(PageSize).Select(m => Shapes.Message(store, m, Api.Me(ctx))).ToList());
            });

            api.MapPost("chat/message/create/{uid}", async (HttpContext ctx) =>
            {
                var form = await Api.Form(ctx);
                var me = Api.Me(ctx);
                var room = Room(form.Int("chat_room_id") ?? 0, me);
                if (room == null)
                {
                    return Api.Reply(403, "You are not a member of this chat room");
                }
                string text = form.Text("message");
                if (string.IsNullOrWhiteSpace(text))
                {
                    return Api.Reply(400, "A message cannot be empty");
                }
                var message = new ChatMessage { Id = store.NextId("message"), UserId = me.Id, RoomId = room.Id, Message = text, Type = form.Int("chat_message_type") ?? 1, DateCreated = DateTime.Now };
                message.ReadBy.Add(me.Id);
                store.Messages.Add(message);
                foreach (int member in room.MemberIds)
                {
                    Notifications.Notify(store, member, "new-chat-message", me.Id);
                }
                await web.Pusher.PublishAsync("private-chat-room-" + room.Id, "new-message",
                    new { message = new { type = "new-message", @object = Shapes.Message(store, message, null) } });
                return Api.Ok("New chat message created");
            });

            api.MapGet("chat/unread-messages-count-for-user/{uid}", (HttpContext ctx) =>
            {
                var me = Api.Me(ctx);
                var rooms = store.Rooms.Where(r => r.MemberIds.Contains(me.Id)).Select(r => r.Id).ToHashSet();
                return Api.Json(new { Code = "200", UnreadMessageCount = store.Messages.Count(m => rooms.Contains(m.RoomId) && m.UserId != me.Id && !m.ReadBy.Contains(me.Id)) });
            });

            api.MapPut("chat/room/{roomId}/mark-messages-as-read/{uid}", (HttpContext ctx, int roomId) =>
            {
                var me = Api.Me(ctx);
                var room = Room(roomId, me);
                if (room == null)
                {
                    return Api.Reply(403, "You are not a member of this chat room");
                }
                foreach (var m in store.Messages.Where(m => m.RoomId == room.Id))
                {
                    m.ReadBy.Add(me.Id);
                }
                return Api.Ok("Messages marked as read");
            });

            api.MapGet("chat/message/typing/{roomId}/{typing}/{uid}", async (HttpContext ctx, int roomId, int typing) =>
            {
                var me = Api.Me(ctx);
                var room = Room(roomId, me);
                if (room == null)
                {
                    return Api.Reply(403, "You are not a member of this chat room");
                }
                await web.Pusher.PublishAsync("private-chat-room-" + room.Id, "typing-indicator",
                    new { message = new { type = "typing-indicator", typing_object = new { chat_room = Shapes.Room(store, room, null), user_typing_id = me.Id, typing = typing == 1 } } });
                return Api.Ok("Typing indicator sent");
            });
        }
    }
}
