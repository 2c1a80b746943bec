// Stand-in host for the app's web service, Pusher, Giphy and SMTP: Kestrel on 127.0.0.1 with data in memory.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.StaticFiles;

namespace Server
{
    public sealed class WebService : IAsyncDisposable
    {
        WebApplication app;
        Smtp smtp;

        WebService()
        {
        }

        public string BaseUrl { get; private set; }
        public string ApiUrl => BaseUrl + "v2.4/";
        public Store Store { get; } = new Store();
        public Billing Billing { get; } = new Billing();
        public int SmtpPort => smtp.Port;
        internal PusherHub Pusher { get; private set; }

        // urls e.g. "http://127.0.0.1:0" (tests: any free port, SMTP too) or "http://127.0.0.1:5080" (SMTP on 2525).
        public static async Task<WebService> StartAsync(string urls = "http://127.0.0.1:0")
        {
            var web = new WebService();
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            builder.WebHost.UseUrls(urls);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            var app = builder.Build();
            app.UseWebSockets();
            web.app = app;
            web.Pusher = new PusherHub(app.Lifetime.ApplicationStopping);

            var open = app.MapGroup("/v2.4").DisableAntiforgery();
            open.AddEndpointFilter((context, next) => Api.Serialise(web.Store, context, next));
            var api = app.MapGroup("/v2.4").DisableAntiforgery();
            api.AddEndpointFilter((context, next) => Api.Serialise(web.Store, context, next));
            api.AddEndpointFilter((context, next) => Api.Authorise(web.Store, context, next));
            var site = app.MapGroup("");
            site.AddEndpointFilter((context, next) => Api.Serialise(web.Store, context, next));

            Users.Map(open, api, web);
            Chat.Map(api, web);
            Comedians.Map(api, web);
            Clubs.Map(api, web);
            Gigs.Map(api, web);
            Posts.Map(api, web);
            Notifications.Map(api, web);
            Payments.Map(site, api, web);
            Festival.Map(api, web);
            PusherHub.Map(app, open, web);
            Giphy.Map(app, web);
            site.MapGet("/uploads/{id:int}/{name}", (int id) =>
            {
                var upload = web.Store.Uploads.FirstOrDefault(u => u.Id == id);
                if (upload == null)
                {
                    return Results.NotFound();
                }
                string type = upload.ContentType;
                if (string.IsNullOrEmpty(type) && !new FileExtensionContentTypeProvider().TryGetContentType(upload.Name, out type))
                {
                    type = "application/octet-stream";
                }
                return Results.Bytes(upload.Bytes, type);
            });

            await app.StartAsync();
            var addresses = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses;
            web.BaseUrl = addresses.First().TrimEnd('/') + "/";
            web.smtp = await Smtp.StartAsync(web.Store, new Uri(web.BaseUrl).Port == new Uri(urls.Split(';')[0]).Port ? 2525 : 0);
            return web;
        }

        internal Task WaitForShutdownAsync() => app.WaitForShutdownAsync();

        public async ValueTask DisposeAsync()
        {
            if (smtp != null)
            {
                smtp.Dispose();
            }
            await app.StopAsync();
            await app.DisposeAsync();
        }
    }

    // Stand-in for the payment processor (Stripe): every charge is declined unless a test's own call sets
    // Pay (the card is charged) or AskFor3DSecure (the bank asks for 3-D Secure first). Nothing else sets them.
    public sealed class Billing
    {
        public bool Pay { get; set; }
        public bool AskFor3DSecure { get; set; }
    }
}
