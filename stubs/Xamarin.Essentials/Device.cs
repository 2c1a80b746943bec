// Stand-in for Xamarin.Essentials' device features: the main thread is the headless UI loop;
// Launcher, Browser, Share, Clipboard and Vibration show what they would do on the text screen;
// VersionTracking, AppInfo and DeviceInfo answer from the app's assembly and "Android".
using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Headless;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        /// <summary>
        /// Does nothing here. Xamarin.Essentials' Init records the activity so its Android features
        /// can use it.
        /// </summary>
        public static void Init(Android.App.Activity activity, Android.OS.Bundle bundle)
        {
        }
    }

    public static class MainThread
    {
        // Once the app is closed its late work has no main thread left to run on.
        public static void BeginInvokeOnMainThread(Action action)
        {
            if (Phone.UiContext != null && SynchronizationContext.Current == Phone.UiContext) action();
            else Phone.UiContext?.Post(_ => action(), null);
        }

        // Xamarin.Forms' Device does the same on the same UI loop.
        public static Task InvokeOnMainThreadAsync(Func<Task> funcTask) => Xamarin.Forms.Device.InvokeOnMainThreadAsync(funcTask);
    }

    public enum BrowserLaunchMode { SystemPreferred, External }

    public static class Launcher
    {
        public static Task OpenAsync(string uri) => OpenAsync(new Uri(uri));

        public static Task OpenAsync(Uri uri)
        {
            Phone.Show("[opens] " + uri);
            return Task.CompletedTask;
        }
    }

    public static class Browser
    {
        public static Task OpenAsync(Uri uri) => OpenAsync(uri.ToString(), BrowserLaunchMode.SystemPreferred);

        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode)
        {
            Phone.Show("[browser] " + uri);
            return Task.CompletedTask;
        }
    }

    public class ShareTextRequest
    {
        public string Title { get; set; }
        public string Text { get; set; }
        public string Uri { get; set; }
    }

    public static class Share
    {
        public static Task RequestAsync(ShareTextRequest request)
        {
            Phone.Show("[share] " + request.Title + " " + request.Text + " " + request.Uri);
            return Task.CompletedTask;
        }
    }

    public static class Clipboard
    {
        public static Task SetTextAsync(string text)
        {
            Phone.Show("[clipboard] " + text);
            return Task.CompletedTask;
        }
    }

    public static class Vibration
    {
        public static void Vibrate() => Vibrate(TimeSpan.FromMilliseconds(500));

        /// <summary>
        /// The duration is ignored here; the real call vibrates for that long.
        /// </summary>
        public static void Vibrate(TimeSpan duration) => Phone.Show("[vibrates]");
    }

    public static class VersionTracking
    {
        public static void Track()
        {
        }

        // The installed app's version: its head assembly's.
        public static string CurrentVersion => (Phone.Package ?? Assembly.GetEntryAssembly() ?? typeof(VersionTracking).Assembly).GetName().Version.ToString(3);
    }

    public enum AppTheme { Unspecified, Light, Dark }

    public static class AppInfo
    {
        /// <summary>
        /// Always Light here, whereas Xamarin.Essentials reads the phone's current theme.
        /// </summary>
        public static AppTheme RequestedTheme => AppTheme.Light;
    }

    public struct DevicePlatform : IEquatable<DevicePlatform>
    {
        readonly string name;

        DevicePlatform(string name) => this.name = name;

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");
        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");

        public bool Equals(DevicePlatform other) => name == other.name;
        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);
        public override int GetHashCode() => name == null ? 0 : name.GetHashCode();
        public override string ToString() => name ?? string.Empty;
        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);
        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);
    }

    public static class DeviceInfo
    {
        /// <summary>
        /// Fixed values here, unlike Xamarin.Essentials, which reports the real device.
        /// </summary>
        public static DevicePlatform Platform => DevicePlatform.Android;
        public static string Model => "Headless";
        public static string VersionString => "11";
    }
}
