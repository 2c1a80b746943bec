// Stand-in for the web service's notifications: what happens to a user (a follow, an application, a like, a
// comment, a chat message...) is recorded for them; list with paging, unread count, mark read, archive.
using Server.Data;

namespace Server
{
    internal static class Notifications
    {
        const int PageSize = 20;

        // Types as the app's Notification model shows them; nobody is notified of their own doings.
        public static void Notify(Store store, int userId, string type, int fromUserId)
        {
            if (userId == fromUserId || store.User(userId) == null)
            {
                return;
            }
            store.Notifications.Add(new Notification { Id = store.NextId("notification"), UserId = userId, Type = type, FromUserId = fromUserId, Timestamp = DateTime.Now });
        }

        public static void Map(RouteGroupBuilder api, WebService web)
        {
            var store = web.Store;

            api.MapGet("notification/get-all-for-user/{userId}/{uid}", (HttpContext ctx, int? page) =>
            {
                int n = Math.Max(page ?? 1, 1);
                var me = Api.Me(ctx);
                return Api.Json(store.Notifications.Where(x => x.UserId == me.Id && !x.Archived).OrderByDescending(x => x.Id)
                    .Skip((n - 1) * PageSize).Take(PageSize).Select(x => Shapes.Notification(store, x)).ToList());
            });

            api.MapGet("notification/get-user-notification-count/{uid}", (HttpContext ctx) =>
                Api.Json(new { notifications = store.Notifications.Count(x => x.UserId == Api.Me(ctx).Id && !x.Archived && !x.IsRead) }));

            api.MapPut("notification/mark-as-read-for-user/{uid}", (HttpContext ctx) =>
            {
                foreach (var x in store.Notifications.Where(x => x.UserId == Api.Me(ctx).Id))
                {
                    x.IsRead = true;
                }
                return Api.Ok("Notifications marked as read");
            });

            api.MapDelete("archive-notification/{notificationId}/{uid}", (HttpContext ctx, int notificationId) =>
            {
                var x = store.Notifications.FirstOrDefault(x => x.Id == notificationId && x.UserId == Api.Me(ctx).Id && !x.Archived);
                if (x == null)
                {
                    return Api.Reply(404, "Notification not found");
                }
                x.Archived = true;
                return Api.Ok("Notification archived");
            });
        }
    }
}
