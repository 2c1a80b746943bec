// Stand-in for Xamarin.Essentials (its served build throws off-device): Preferences and
// SecureStorage kept in JSON files in the app's data folder, so a second start finds them.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Headless;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        const string Store = "preferences";
        static readonly object Gate = new object();

        public static bool ContainsKey(string key)
        {
            lock (Gate) return Phone.ReadStore(Store).ContainsKey(key);
        }

        public static string Get(string key, string defaultValue)
        {
            lock (Gate) return Phone.ReadStore(Store).TryGetValue(key, out var v) && v != null ? Convert.ToString(v) : defaultValue;
        }

        public static int Get(string key, int defaultValue)
        {
            lock (Gate) return Phone.ReadStore(Store).TryGetValue(key, out var v) && v != null ? Convert.ToInt32(v) : defaultValue;
        }

        public static void Set(string key, string value) => Put(key, value);

        public static void Set(string key, int value) => Put(key, value);

        static void Put(string key, object value)
        {
            lock (Gate)
            {
                var values = Phone.ReadStore(Store);
                if (value == null) values.Remove(key); else values[key] = value;
                Phone.WriteStore(Store, values);
            }
        }
    }

    public static class SecureStorage
    {
        const string Store = "securestorage";
        static readonly object Gate = new object();

        public static Task<string> GetAsync(string key)
        {
            lock (Gate) return Task.FromResult(Phone.ReadStore(Store).TryGetValue(key, out var v) ? Convert.ToString(v) : null);
        }

        public static Task SetAsync(string key, string value)
        {
            if (value == null) throw new ArgumentNullException(nameof(value));
            lock (Gate)
            {
                var values = Phone.ReadStore(Store);
                values[key] = value;
                // Kept as plain JSON, unlike Xamarin.Essentials, which encrypts secure storage
                // with the Android keystore.
                Phone.WriteStore(Store, values);
            }
            return Task.CompletedTask;
        }

        public static bool Remove(string key)
        {
            lock (Gate)
            {
                var values = Phone.ReadStore(Store);
                var removed = values.Remove(key);
                Phone.WriteStore(Store, values);
                return removed;
            }
        }
    }
}
