// Stand-in for Android's app launcher and ActivityThread: sets up the device, starts the app's
// MainLauncher activity on the UI thread, and runs the text screen on stdin/stdout.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.App;
using Xamarin.Forms;

namespace Headless
{
    public sealed class LaunchOptions
    {
        /// <summary>Written into the Preferences store before launch.</summary>
        public Dictionary<string, string> Prefs { get; } = new Dictionary<string, string>();
        public string DataDir { get; set; }
        public string PicturesDir { get; set; }
        public string Camera { get; set; }
        public double? Latitude { get; set; }
        public double? Longitude { get; set; }
    }

    public static class Launcher
    {
        const string Usage = "Options: --pref key=value (repeatable), --data DIR, --pictures DIR, --camera TEXT, --location LAT,LNG";

        static Driver Current { get; set; }

        // The user's own HOME, before a start sets it to the app's data folder.
        static readonly string UserHome = Environment.GetEnvironmentVariable("HOME") ?? Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);

        /// <summary>The text screen: starts the app, prints the screen, then runs commands from stdin.</summary>
        public static int Run(string[] args, Assembly entry)
        {
            var options = new LaunchOptions();
            try
            {
                for (var i = 0; i < args.Length; i++)
                {
                    var value = i + 1 < args.Length ? args[++i] : throw new ArgumentException(args[i] + " needs a value.");
                    switch (args[i - 1])
                    {
                        case "--pref":
                            var eq = value.IndexOf('=');
                            options.Prefs[value.Substring(0, eq)] = value.Substring(eq + 1);
                            break;
                        case "--data": options.DataDir = value; break;
                        case "--pictures": options.PicturesDir = value; break;
                        case "--camera": options.Camera = value; break;
                        case "--location":
                            var at = value.Split(',');
                            options.Latitude = double.Parse(at[0], CultureInfo.InvariantCulture);
                            options.Longitude = double.Parse(at[1], CultureInfo.InvariantCulture);
                            break;
                        default: throw new ArgumentException("Unknown option " + args[i - 1] + ".");
                    }
                }
            }
            catch (Exception e) when (e is ArgumentException || e is FormatException || e is IndexOutOfRangeException)
            {
                Console.Error.WriteLine(e.Message);
                Console.Error.WriteLine(Usage);
                return 2;
            }

            Phone.Shown += Console.WriteLine;
            Driver driver;
            try
            {
                driver = Start(entry, options);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                return 1;
            }
            driver.ThrowOnCrash = false;
            Console.WriteLine(driver.Screen());
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                if (line.Trim().Length == 0)
                    continue;
                try
                {
                    driver.Execute(line);
                }
                catch (Exception e)
                {
                    Console.WriteLine("! " + (e is InvalidOperationException && e.InnerException != null ? e.InnerException : e).Message);
                }
                Console.WriteLine(driver.Screen());
            }
            Stop();
            return 0;
        }

        /// <summary>Starts the app fresh: the device as the options say, then the entry assembly's MainLauncher activity.</summary>
        public static Driver Start(Assembly entry, LaunchOptions options)
        {
            Stop();
            if (options.DataDir != null)
                Phone.DataDir = Path.GetFullPath(options.DataDir);
            Phone.PicturesDir = Path.GetFullPath(options.PicturesDir ?? Path.Combine(Phone.DataDir, "Pictures"));
            Directory.CreateDirectory(Phone.DataDir);
            Directory.CreateDirectory(Phone.PicturesDir);
            Environment.SetEnvironmentVariable("HOME", Phone.DataDir);
            // MyDocuments (Personal) is the app's data folder on Android too; .NET reads it from here.
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", Phone.DataDir);
            // The phone trusts what its user trusts: the user's trusted root certificates (the folder .NET
            // keeps them in on Linux) come along into the data folder's own store.
            var roots = Path.Combine(".dotnet", "corefx", "cryptography", "x509stores", "root");
            if (Directory.Exists(Path.Combine(UserHome, roots)))
            {
                Directory.CreateDirectory(Path.Combine(Phone.DataDir, roots));
                foreach (var file in Directory.GetFiles(Path.Combine(UserHome, roots)))
                    File.Copy(file, Path.Combine(Phone.DataDir, roots, Path.GetFileName(file)), true);
            }
            Phone.Package = entry;
            Phone.CameraPayload = options.Camera;
            Phone.Latitude = options.Latitude;
            Phone.Longitude = options.Longitude;
            if (options.Prefs.Count > 0)
            {
                var prefs = Phone.ReadStore("preferences");
                foreach (var pref in options.Prefs)
                    prefs[pref.Key] = pref.Value;
                Phone.WriteStore("preferences", prefs);
            }

            var type = entry.GetTypes().FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
                ?? throw new InvalidOperationException(entry.GetName().Name + " has no [Activity(MainLauncher = true)].");
            var loop = new UiLoop();
            Phone.UiContext = loop;
            var driver = new Driver(loop);
            Current = driver;
            try
            {
                loop.Send(_ =>
                {
                    driver.Activity = (Activity)Activator.CreateInstance(type);
                    driver.Activity.Create(null);
                }, null);
            }
            catch
            {
                Stop();
                throw;
            }
            loop.WaitIdle(driver.Timeout);
            return driver;
        }

        /// <summary>Closes the app: its UI thread ends and Xamarin.Forms forgets it.</summary>
        public static void Stop()
        {
            var driver = Current;
            if (driver == null)
                return;
            Current = null;
            driver.Detach();
            Renderer.Current?.Unload();
            driver.Loop.Stop();
            Phone.UiContext = null;
            Application.Current = null;
        }
    }
}
