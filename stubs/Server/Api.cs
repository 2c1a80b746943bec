// Shared helpers of the web-service stand-in: replies, the Bearer check, form values, dates and uploads.
using System.Globalization;
using System.Security.Cryptography;
using System.Text.Json;
using Microsoft.AspNetCore.Http;
using Server.Data;

namespace Server
{
    internal static class Api
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        static readonly CultureInfo GB = CultureInfo.GetCultureInfo("en-GB");
        static readonly string[] DateFormats = { "yyyy-MM-dd", "yyyy-MM-dd HH:mm:ss", "dd-MM-yyyy", "dd/MM/yyyy", "dd/MM/yyyy HH:mm:ss", "d/M/yyyy", "d/M/yyyy HH:mm:ss" };

        public static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { PropertyNamingPolicy = null };

        public static IResult Json(object body, int status = 200) => Results.Json(body, JsonOptions, statusCode: status);

        // The app's plain reply: {Code, Message}, Code being the status as text.
        public static IResult Reply(int status, string message) => Json(new { Code = status.ToString(), Message = message }, status);

        public static IResult Ok(string message) => Reply(200, message);

        public static User Me(HttpContext ctx) => (User)ctx.Items["me"];

        // Every endpoint of the authorised group: a Bearer token that login issued, and, where the path has
        // a {uid}, one that belongs to that user.
        public static async ValueTask<object> Authorise(Store store, EndpointFilterInvocationContext context, EndpointFilterDelegate next)
        {
            var http = context.HttpContext;
            string header = http.Request.Headers.Authorization;
            int userId = 0;
            bool known = header != null && header.StartsWith("Bearer ") && store.Tokens.TryGetValue(header.Substring(7).Trim(), out userId);
            if (!known || (http.Request.RouteValues.TryGetValue("uid", out var uid) && uid?.ToString() != userId.ToString()))
            {
                return Reply(401, "Unauthorised");
            }
            http.Items["me"] = store.User(userId);
            return await next(context);
        }

        // One request at a time works on the store.
        public static async ValueTask<object> Serialise(Store store, EndpointFilterInvocationContext context, EndpointFilterDelegate next)
        {
            await store.Gate.WaitAsync();
            try
            {
                return await next(context);
            }
            finally
            {
                store.Gate.Release();
            }
        }

        public static async Task<IFormCollection> Form(HttpContext ctx)
        {
            if (!ctx.Request.HasFormContentType)
            {
                return FormCollection.Empty;
            }
            return await ctx.Request.ReadFormAsync();
        }

        public static string Text(this IFormCollection form, string key) => form.TryGetValue(key, out var v) ? v.ToString() : null;

        public static int? Int(this IFormCollection form, string key) => Int(form.Text(key));

        public static int? Int(string s) => int.TryParse(s?.Trim(), NumberStyles.Integer, Inv, out int i) ? i : null;

        public static double? Number(string s)
        {
            if (s != null && !s.Contains('.'))
            {
                s = s.Replace(',', '.');
            }
            if (double.TryParse(s?.Trim(), NumberStyles.Float, Inv, out double d) || double.TryParse(s?.Trim(), NumberStyles.Float, GB, out d))
            {
                return d;
            }
            return null;
        }

        // Switches arrive as "1"/"0" or "True"/"False".
        public static int Flag(this IFormCollection form, string key)
        {
            string s = form.Text(key)?.Trim();
            return s == "1" || string.Equals(s, "true", StringComparison.OrdinalIgnoreCase) ? 1 : 0;
        }

        // The app sends dates as ISO, dd-MM-yyyy, or DateTime.ToString() under en-GB.
        public static DateTime? ParseDate(string s)
        {
            if (string.IsNullOrWhiteSpace(s))
            {
                return null;
            }
            if (DateTime.TryParseExact(s.Trim(), DateFormats, Inv, DateTimeStyles.None, out var d) || DateTime.TryParse(s, GB, DateTimeStyles.None, out d))
            {
                return d;
            }
            return null;
        }

        public static TimeSpan? ParseTime(string s)
        {
            if (string.IsNullOrWhiteSpace(s))
            {
                return null;
            }
            if (TimeSpan.TryParse(s.Trim(), Inv, out var t) && t >= TimeSpan.Zero && t < TimeSpan.FromDays(1))
            {
                return t;
            }
            return DateTime.TryParse(s, GB, DateTimeStyles.None, out var d) ? d.TimeOfDay : null;
        }

        public static string Date(DateTime d) => d.ToString("yyyy-MM-dd", Inv);

        public static string Stamp(DateTime d) => d.ToString("yyyy-MM-dd HH:mm:ss", Inv);

        public static string Stamp(DateTime? d) => d == null ? null : Stamp(d.Value);

        public static string Time(TimeSpan t) => t.ToString(@"hh\:mm\:ss", Inv);

        // Tokens, ids and secrets: that many random bytes, in lower-case hex.
        public static string RandomHex(int bytes) => Convert.ToHexString(RandomNumberGenerator.GetBytes(bytes)).ToLowerInvariant();

        // Keeps an uploaded file's bytes and gives the URL this server serves them back on.
        public static async Task<string> SaveUpload(WebService web, IFormFile file)
        {
            using var memory = new MemoryStream();
            await file.CopyToAsync(memory);
            string name = Path.GetFileName(file.FileName.Trim('"').Replace('\\', '/'));
            if (string.IsNullOrEmpty(name))
            {
                name = "file";
            }
            var upload = new Upload { Id = web.Store.NextId("upload"), Name = name, ContentType = file.ContentType, Bytes = memory.ToArray() };
            upload.Url = web.BaseUrl + "uploads/" + upload.Id + "/" + Uri.EscapeDataString(name);
            web.Store.Uploads.Add(upload);
            return upload.Url;
        }

        public static IFormFile File(this IFormCollection form, string name) => form.Files.FirstOrDefault(f => f.Name.Trim('"') == name);
    }
}
