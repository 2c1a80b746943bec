using System;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using Headless;
using Server;
using Xunit;

namespace RenleLia.Tests
{
    /// <summary>
    /// The web-service stand-in, started once in-process for all app tests: the app reads its
    /// address (Global.baseDomain) only once per process.
    /// </summary>
    public sealed class ServiceFixture : IAsyncLifetime
    {
        public WebService Service { get; private set; }

        public async Task InitializeAsync() => Service = await WebService.StartAsync("http://127.0.0.1:0");

        public async Task DisposeAsync() => await Service.DisposeAsync();
    }

    [CollectionDefinition("App")]
    public class AppCollection : ICollectionFixture<ServiceFixture>
    {
    }

    /// <summary>A test that drives the app as a user would, started fresh through MainActivity.</summary>
    [Collection("App")]
    public abstract class AppTest : IDisposable
    {
        readonly string dataDir = Path.Combine(Path.GetTempPath(), "renlelia-test-" + Guid.NewGuid().ToString("N"));

        protected AppTest(ServiceFixture fixture)
        {
            Service = fixture.Service;
        }

        protected WebService Service { get; }

        /// <summary>The running app, after Launch.</summary>
        protected Driver App { get; private set; }

        /// <summary>Starts the app on a new phone (a second call in one test restarts it on the same phone).</summary>
        protected Driver Launch(Action<LaunchOptions> configure = null)
        {
            var options = new LaunchOptions { DataDir = dataDir };
            options.Prefs["env_url"] = Service.ApiUrl;
            options.Prefs["env_giphy_url"] = Service.BaseUrl + "giphy/v1/gifs/";
            options.Prefs["env_smtp_host"] = "127.0.0.1";
            options.Prefs["env_smtp_port"] = Service.SmtpPort.ToString();
            configure?.Invoke(options);
            App = Launcher.Start(typeof(Droid.MainActivity).Assembly, options);
            // Statics the app sets once per process (on a phone each start is a new process): the
            // database path, and the typing interval a closed app leaves running.
            Models.Global.localDBPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "RenleLiaLocalDB.db");
            Views.Partials.Chat.Interval.Stop(Views.Partials.Chat.Interval._timer);
            return App;
        }

        /// <summary>Starts the app and logs in on LoginPage as a user would, putting off the bio and gigs questions.</summary>
        protected Driver SignIn(Account account, Action<LaunchOptions> configure = null)
        {
            Launch(configure);
            App.Type("Username", account.Username);
            App.Type("Password", account.Password);
            App.Tap("submitLogin");
            while (!(App.CurrentPage is Views.MainTabbedPage || App.CurrentPage?.Parent is Views.MainTabbedPage))
                App.Tap("Remind me later");
            return App;
        }

        /// <summary>Does a step on the UI thread as a phone set to that culture would.</summary>
        protected void InCulture(string culture, Action step) => App.Run(() =>
        {
            var current = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo(culture);
            try
            {
                step();
            }
            finally
            {
                CultureInfo.CurrentCulture = current;
            }
            return Task.CompletedTask;
        });

        public void Dispose()
        {
            Launcher.Stop();
            try
            {
                Directory.Delete(dataDir, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
