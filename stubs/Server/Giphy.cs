// Stand-in for Giphy's trending and search API over the GIF records in giphy.json; each GIF is a blank placeholder.
using System.Text.Json;

namespace Server
{
    internal static class Giphy
    {
        // A 1x1 transparent GIF: the placeholder every record points to.
        static readonly byte[] Blank = Convert.FromBase64String("R0lGODlhAQABAIAAAAAAAP///yH5BAEAAAAALAAAAAABAAEAAAIBRAA7");

        sealed record Gif(string id, string title, int width, int height);

        public static void Map(WebApplication app, WebService web)
        {
            List<Gif> gifs;
            using (var file = typeof(Giphy).Assembly.GetManifestResourceStream("Server.giphy.json"))
            {
                gifs = JsonSerializer.Deserialize<List<Gif>>(file);
            }

            // Unlike Giphy's API, which requires an api_key and wraps data with pagination and
            // meta objects, these routes read no key and answer with data alone; a negative offset
            // counts as 0, and limit defaults to 25, clamped to 1..50.
            object Page(IEnumerable<Gif> found, int? limit, int? offset) => new
            {
                data = found.Skip(Math.Max(offset ?? 0, 0)).Take(Math.Clamp(limit ?? 25, 1, 50)).Select(g => Record(web.BaseUrl, g)).ToList(),
            };

            app.MapGet("/giphy/v1/gifs/trending", (int? limit, int? offset) => Results.Json(Page(gifs, limit, offset), Api.JsonOptions));

            // A GIF matches when every word of the query starts one of its title's words.
            app.MapGet("/giphy/v1/gifs/search", (string q, int? limit, int? offset) =>
            {
                var words = (q ?? "").ToLowerInvariant().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                var found = gifs.Where(g => words.Length > 0 && words.All(w => g.title.ToLowerInvariant().Split(' ').Any(t => t.StartsWith(w))));
                return Results.Json(Page(found, limit, offset), Api.JsonOptions);
            });

            app.MapGet("/giphy/media/{id}.gif", (string id) => gifs.Any(g => g.id == id) ? Results.Bytes(Blank, "image/gif") : Results.NotFound());
        }

        static object Record(string baseUrl, Gif g)
        {
            string url = baseUrl + "giphy/media/" + g.id + ".gif";
            var image = new { url, width = g.width.ToString(), height = g.height.ToString(), size = Blank.Length.ToString() };
            return new
            {
                type = "gif",
                g.id,
                g.title,
                embed_url = url,
                images = new { fixed_width = image, fixed_width_downsampled = image, fixed_width_still = image, fixed_height_downsampled = image, fixed_height_small = image },
            };
        }
    }
}
