// Stand-in for the web service's account endpoints: register, login, session, app version, password reset,
// profile updates, settings, tags and search.
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using Server.Data;

namespace Server
{
    internal static class Users
    {
        // The same UK/IE pattern the app's profile form checks.
        const string PhonePattern = @"^([\+]?44[-]?|[\+]?353)?[1-9][0-9]{9}$";

        public static void Map(RouteGroupBuilder open, RouteGroupBuilder api, WebService web)
        {
            var store = web.Store;

            open.MapPost("register", async (HttpContext ctx) =>
            {
                var form = await Api.Form(ctx);
                string username = form.Text("username")?.Trim(), email = form.Text("email")?.Trim(), password = form.Text("password");
                int? role = form.Int("accountType");
                if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password)
                    || password != form.Text("password2") || role == null || string.IsNullOrEmpty(form.Text("firstName")))
                {
                    return Api.Reply(400, "Please fill in every field");
                }
                if (store.Users.Any(u => Same(u.Username, username) || Same(u.Email, email)))
                {
                    return Api.Reply(401, "An account with this username or email address already exists");
                }
                var user = new User
                {
                    Id = store.NextId("user"),
                    FirstName = form.Text("firstName"),
                    LastName = form.Text("lastName"),
                    Username = username,
                    Email = email,
                    RoleId = role.Value,
                    Dob = form.Text("dob"),
                    MarketingOptIn = form.Text("marketingOptIn") == "true",
                    RegisterDate = DateTime.Now,
                    PasswordSalt = RandomNumberGenerator.GetBytes(16),
                };
                user.PasswordHash = Hash(password, user.PasswordSalt);
                store.Users.Add(user);
                return Api.Json(new { Message = "true" });
            });

            open.MapPost("login", async (HttpContext ctx) =>
            {
                var form = await Api.Form(ctx);
                string name = form.Text("username")?.Trim(), password = form.Text("password") ?? "";
                var user = store.Users.FirstOrDefault(u => Same(u.Username, name) || Same(u.Email, name));
                if (user == null || !CryptographicOperations.FixedTimeEquals(Hash(password, user.PasswordSalt), user.PasswordHash))
                {
                    return Api.Json(new { message = "Incorrect username or password" }, 401);
                }
                string token = Api.RandomHex(32);
                store.Tokens[token] = user.Id;
                return Api.Json(new { message = "true", token, user = Shapes.User(store, user) });
            });

            api.MapGet("is-user-logged-in/{uid}", (HttpContext ctx) =>
            {
                string token = ctx.Request.Headers.Authorization.ToString().Substring(7).Trim();
                return Api.Json(new { message = "true", token, user = Shapes.User(store, Api.Me(ctx)) });
            });

            open.MapGet("app-version/{platform}", (string platform) =>
            {
                var version = store.AppVersions.Where(v => Same(v.Platform, platform)).OrderByDescending(v => v.Id).FirstOrDefault();
                if (version == null)
                {
                    return Api.Reply(404, "No version for this platform");
                }
                return Api.Json(new { id = version.Id, version_number = version.VersionNumber, date_released = Api.Date(version.DateReleased), platform = version.Platform });
            });

            open.MapPost("forgot-password", async (HttpContext ctx) =>
            {
                var form = await Api.Form(ctx);
                string email = form.Text("email")?.Trim();
                if (string.IsNullOrEmpty(email))
                {
                    return Api.Reply(400, "Please enter your e-mail address");
                }
                var user = store.Users.FirstOrDefault(u => Same(u.Email, email));
                store.PasswordResets.Add(new PasswordReset
                {
                    Email = email,
                    UserId = user?.Id,
                    Token = user == null ? null : Api.RandomHex(16),
                    Requested = DateTime.Now,
                });
                return Api.Ok("If an account exists for that e-mail address, a password reset link has been sent.");
            });

            // Partial update: only the fields the form carries change.
            api.MapPut("user/update/{uid}", async (HttpContext ctx) =>
            {
                var form = await Api.Form(ctx);
                var me = Api.Me(ctx);
                string email = form.Text("email")?.Trim();
                if (email != null && (email.Length == 0 || store.Users.Any(u => u.Id != me.Id && Same(u.Email, email))))
                {
                    return Api.Reply(400, "You cannot use the email address you have entered");
                }
                string phone = form.Text("phoneNumber")?.Replace(" ", "");
                if (!string.IsNullOrEmpty(phone) && !Regex.IsMatch(phone, PhonePattern))
                {
                    return Api.Reply(400, "Invalid Phone Number Format");
                }
                void Set(string key, Action<string> set)
                {
                    if (form.ContainsKey(key))
                    {
                        set(form.Text(key));
                    }
                }
                Set("firstName", v => me.FirstName = v);
                Set("lastName", v => me.LastName = v);
                Set("stageName", v => me.StageName = v);
                Set("email", v => me.Email = v.Trim());
                Set("phoneNumber", v => me.PhoneNumber = v);
                Set("bio", v => me.Bio = v);
                Set("performanceVideoLink", v => me.PerformanceVideoLink = v);
                Set("instagram", v => me.Instagram = v);
                Set("twitter", v => me.Twitter = v);
                Set("facebook", v => me.Facebook = v);
                Set("numberOfGigs", v => me.NumberOfGigs = string.IsNullOrEmpty(v) ? "Not Set" : v);
                Set("sl1", v => me.Sl1 = v);
                Set("sl2", v => me.Sl2 = v);
                Set("city", v => me.City = v);
                Set("county", v => me.County = v);
                Set("country", v => me.Country = v);
                Set("postcode", v => me.Postcode = v);
                return Api.Ok("User updated");
            });

            api.MapPost("user/new-profile-picture/{uid}", async (HttpContext ctx) =>
            {
                var file = (await Api.Form(ctx)).File("profile-picture");
                if (file == null)
                {
                    return Api.Reply(400, "No picture sent");
                }
                Api.Me(ctx).ProfilePicture = await Api.SaveUpload(web, file);
                return Api.Json(new { Code = "200", Message = "Profile picture updated", ProfilePicture = Api.Me(ctx).ProfilePicture });
            });

            api.MapPost("user/create-onesignal-player-id/{uid}", async (HttpContext ctx) =>
            {
                var form = await Api.Form(ctx);
                var me = Api.Me(ctx);
                me.PlayerId = form.Text("playerId");
                me.DeviceType = form.Text("deviceType");
                me.DevicePlatform = form.Text("devicePlatform");
                return Api.Ok("Player id saved");
            });

            api.MapDelete("user/delete-user-request/{uid}", (HttpContext ctx) =>
            {
                var me = Api.Me(ctx);
                if (me.DeleteRequested != null)
                {
                    return Api.Reply(409, "You have already requested for your account to be deleted");
                }
                me.DeleteRequested = DateTime.Now;
                return Api.Ok("Your request to delete your account has been received");
            });

            api.MapGet("settings/read/{uid}", (HttpContext ctx) =>
                Api.Json(new { PushNotifcationsEnabled = Api.Me(ctx).PushNotifications, EmailNotifcationsEnabled = Api.Me(ctx).EmailNotifications }));

            api.MapPut("settings/update/{uid}", async (HttpContext ctx) =>
            {
                var form = await Api.Form(ctx);
                var me = Api.Me(ctx);
                if (form.ContainsKey("push_notifcations_enabled"))
                {
                    me.PushNotifications = form.Flag("push_notifcations_enabled");
                }
                if (form.ContainsKey("email_notifcations_enabled"))
                {
                    me.EmailNotifications = form.Flag("email_notifcations_enabled");
                }
                return Api.Ok("Settings updated");
            });

            api.MapGet("tag/get-tags-for-user/{userId}", (int userId) =>
            {
                var user = store.User(userId);
                if (user == null)
                {
                    return Api.Reply(404, "User not found");
                }
                return Api.Json(user.TagIds.Select(id => store.Tags.First(t => t.TagId == id)).Select(t => new { t.TagId, t.Name }).ToList());
            });

            api.MapPost("tag/assign-to-user/{uid}", async (HttpContext ctx) =>
            {
                int? tagId = (await Api.Form(ctx)).Int("tagId");
                var me = Api.Me(ctx);
                if (tagId == null || !store.Tags.Any(t => t.TagId == tagId))
                {
                    return Api.Reply(400, "Unknown tag");
                }
                if (me.TagIds.Contains(tagId.Value))
                {
                    return Api.Reply(409, "Tag already assigned");
                }
                me.TagIds.Add(tagId.Value);
                return Api.Ok("Tag assigned");
            });

            api.MapDelete("tag/remove-from-user/{tagId}/{uid}", (HttpContext ctx, int tagId) =>
            {
                if (!Api.Me(ctx).TagIds.Remove(tagId))
                {
                    return Api.Reply(404, "Tag not assigned");
                }
                return Api.Ok("Tag removed");
            });

            // Comedians, upcoming gigs and clubs whose names hold the query.
            api.MapGet("search/{query}/{uid}", (HttpContext ctx, string query) =>
            {
                bool Has(string s) => s != null && s.Contains(query.Trim(), StringComparison.OrdinalIgnoreCase);
                var me = Api.Me(ctx);
                return Api.Json(new
                {
                    Comedians = store.Users.Where(u => u.RoleId == 2 && (Has(u.FullName) || Has(u.StageName) || Has(u.Username))).Select(u => Shapes.User(store, u)).ToList(),
                    Gigs = Shapes.Gigs(store, store.Gigs.Where(g => g.DeletedAt == null && g.DateCancelled == null && g.Date >= DateTime.Today && Has(g.Name)).OrderBy(g => g.Date), me),
                    ComedyClubs = store.Clubs.Where(c => c.DeletedAt == null && Has(c.Name)).Select(c => Shapes.Club(store, c)).ToList(),
                });
            });
        }

        static bool Same(string a, string b) => a != null && b != null && string.Equals(a.Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase);

        static byte[] Hash(string password, byte[] salt) => Rfc2898DeriveBytes.Pbkdf2(password, salt, 10000, HashAlgorithmName.SHA256, 32);
    }
}
