// Starts the web-service stand-in: dotnet run --project stubs/Server -- --urls http://127.0.0.1:5080
namespace Server
{
    public static class Program
    {
        public static async Task Main(string[] args)
        {
            int i = Array.IndexOf(args, "--urls");
            string urls = i >= 0 && i + 1 < args.Length ? args[i + 1] : "http://127.0.0.1:5080";
            await using var web = await WebService.StartAsync(urls);
            Console.WriteLine("RenleLia web-service stand-in");
            Console.WriteLine("API (env_url):  " + web.ApiUrl);
            Console.WriteLine("Pusher socket:  " + web.BaseUrl.Replace("http://", "ws://") + "pusher/app/{key}");
            Console.WriteLine("Giphy:          " + web.BaseUrl + "giphy/v1/gifs/");
            Console.WriteLine("SMTP:           127.0.0.1:" + web.SmtpPort + " (STARTTLS)");
            await web.WaitForShutdownAsync();
        }
    }
}
