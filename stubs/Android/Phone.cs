// Stand-in for the Android device itself: the app's data folder, the pictures folder, the camera,
// the location, the main (UI) thread's looper and the display, which here is the text screen.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Headless
{
    public static class Phone
    {
        /// <summary>The app's private data folder (HOME on Android).</summary>
        public static string DataDir { get; set; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RenleLia");

        /// <summary>The installed app (its head assembly): its name and version are the package's.</summary>
        public static System.Reflection.Assembly Package { get; set; }

        /// <summary>The device's pictures and videos (what a gallery or camera hands over).</summary>
        public static string PicturesDir { get; set; }

        /// <summary>What the camera sees: a QR payload a scanner reads.</summary>
        public static string CameraPayload { get; set; }

        public static double? Latitude { get; set; }
        public static double? Longitude { get; set; }

        /// <summary>The main (UI) thread's loop; null until the launcher starts it.</summary>
        public static System.Threading.SynchronizationContext UiContext { get; set; }

        /// <summary>Every line the display shows goes here (the text screen prints them).</summary>
        public static event Action<string> Shown;

        public static void Show(string line) => Shown?.Invoke(line);

        /// <summary>A key/value store kept as a JSON file in the data folder.</summary>
        public static Dictionary<string, object> ReadStore(string name)
        {
            var file = Path.Combine(DataDir, name + ".json");
            if (!File.Exists(file))
                return new Dictionary<string, object>();
            return JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(file)) ?? new Dictionary<string, object>();
        }

        public static void WriteStore(string name, Dictionary<string, object> values)
        {
            Directory.CreateDirectory(DataDir);
            File.WriteAllText(Path.Combine(DataDir, name + ".json"), JsonConvert.SerializeObject(values, Formatting.Indented));
        }
    }
}
