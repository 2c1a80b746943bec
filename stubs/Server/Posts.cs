// Stand-in for the web service's feed: posts with their picture or video, likes, reports and comments.
using Server.Data;

namespace Server
{
    internal static class Posts
    {
        const int PageSize = 10;

        public static void Map(RouteGroupBuilder api, WebService web)
        {
            var store = web.Store;

            IEnumerable<Post> Live() => store.Posts.Where(p => p.DeletedAt == null);
            Post Find(IFormCollection form) => Live().FirstOrDefault(p => p.Id == form.Int("post_id"));

            // Newest first, 10 a page.
            api.MapGet("post/all/{uid}", (HttpContext ctx, int? page) =>
            {
                int n = Math.Max(page ?? 1, 1);
                return Api.Json(Live().OrderByDescending(p => p.Id).Skip((n - 1) * PageSize).Take(PageSize).Select(p => Shapes.Post(store, p, Api.Me(ctx))).ToList());
            });

            api.MapGet("post/all-for-comedian/{comedianId}/{uid}", (HttpContext ctx, int comedianId) =>
                Api.Json(Live().Where(p => p.UserId == comedianId).OrderByDescending(p => p.Id).Select(p => Shapes.Post(store, p, Api.Me(ctx))).ToList()));

            // type_id 1 text, 2 with a post_image file part, 4 with a post_video file part.
            api.MapPost("post/create/{uid}", async (HttpContext ctx) =>
            {
                var form = await Api.Form(ctx);
                var me = Api.Me(ctx);
                int type = form.Int("type_id") ?? 0;
                var file = type == 2 ? form.File("post_image") : type == 4 ? form.File("post_video") : null;
                string text = form.Text("text") ?? "";
                if ((type != 1 && type != 2 && type != 4) || (type != 1 && file == null) || (type == 1 && string.IsNullOrWhiteSpace(text)))
                {
                    return Api.Reply(400, "A post needs text, a picture or a video");
                }
                var post = new Post { Id = store.NextId("post"), UserId = me.Id, Text = text, TypeId = type, Timestamp = DateTime.Now };
                if (type == 2)
                {
                    post.Image = await Api.SaveUpload(web, file);
                }
                else if (type == 4)
                {
                    post.Video = await Api.SaveUpload(web, file);
                }
                store.Posts.Add(post);
                return Api.Json(new { Code = "200", Message = "New post created", Post = Shapes.Post(store, post, me) });
            });

            api.MapDelete("post/delete/{postId}/{uid}", (HttpContext ctx, int postId) =>
            {
                var post = Live().FirstOrDefault(p => p.Id == postId);
                if (post == null)
                {
                    return Api.Reply(404, "Post not found");
                }
                if (post.UserId != Api.Me(ctx).Id)
                {
                    return Api.Reply(403, "You can only delete your own posts");
                }
                post.DeletedAt = DateTime.Now;
                return Api.Ok("Post deleted");
            });

            api.MapPost("post/like/{uid}", async (HttpContext ctx) =>
            {
                var post = Find(await Api.Form(ctx));
                var me = Api.Me(ctx);
                if (post == null)
                {
                    return Api.Reply(404, "Post not found");
                }
                if (!post.Likes.Add(me.Id))
                {
                    return Api.Reply(409, "Post already liked");
                }
                Notifications.Notify(store, post.UserId, "new-post-like", me.Id);
                return Api.Ok("Post liked");
            });

            api.MapPost("post/unlike/{uid}", async (HttpContext ctx) =>
            {
                var post = Find(await Api.Form(ctx));
                if (post == null || !post.Likes.Remove(Api.Me(ctx).Id))
                {
                    return Api.Reply(400, "Post not liked");
                }
                return Api.Ok("Post unliked");
            });

            api.MapPost("post/report/create/{uid}", async (HttpContext ctx) =>
            {
                var form = await Api.Form(ctx);
                var post = Find(form);
                int? reason = form.Int("report_reason_id");
                if (post == null || reason == null)
                {
                    return Api.Reply(400, "Please choose a post and a reason");
                }
                store.Reports.Add(new Report { Id = store.NextId("report"), UserId = Api.Me(ctx).Id, PostId = post.Id, ReasonId = reason.Value, Body = form.Text("body") });
                return Api.Ok("New report created");
            });

            api.MapGet("post/comment/all/{postId}/{uid}", (HttpContext ctx, int postId) =>
                Api.Json(store.Comments.Where(c => c.PostId == postId).OrderByDescending(c => c.Id).Select(c => Shapes.Comment(store, c, Api.Me(ctx))).ToList()));

            api.MapPost("post/comment/create/{uid}", async (HttpContext ctx) =>
            {
                var form = await Api.Form(ctx);
                var post = Find(form);
                var me = Api.Me(ctx);
                string text = form.Text("text");
                if (post == null || string.IsNullOrWhiteSpace(text))
                {
                    return Api.Reply(400, "A comment needs a post and some text");
                }
                store.Comments.Add(new Comment { Id = store.NextId("comment"), UserId = me.Id, PostId = post.Id, Text = text, Timestamp = DateTime.Now });
                Notifications.Notify(store, post.UserId, "new-post-comment", me.Id);
                return Api.Ok("New comment created");
            });

            Comment FindComment(IFormCollection form) => store.Comments.FirstOrDefault(c => c.Id == form.Int("comment_id") && c.PostId == form.Int("post_id"));

            api.MapPost("post/comment/like/{uid}", async (HttpContext ctx) =>
            {
                var comment = FindComment(await Api.Form(ctx));
                var me = Api.Me(ctx);
                if (comment == null)
                {
                    return Api.Reply(404, "Comment not found");
                }
                if (!comment.Likes.Add(me.Id))
                {
                    return Api.Reply(409, "Comment already liked");
                }
                Notifications.Notify(store, comment.UserId, "new-comment-like", me.Id);
                return Api.Ok("Comment liked");
            });

            api.MapPost("post/comment/unlike/{uid}", async (HttpContext ctx) =>
            {
                var comment = FindComment(await Api.Form(ctx));
                if (comment == null || !comment.Likes.Remove(Api.Me(ctx).Id))
                {
                    return Api.Reply(400, "Comment not liked");
                }
                return Api.Ok("Comment unliked");
            });
        }
    }
}
