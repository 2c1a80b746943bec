// Stand-in for Mono.Android's Activity, ActivityAttribute, Bundle, ResourceIdManager and the manifest
// enums: an activity is created and its OnCreate run by the launcher, as Android's ActivityThread would.
using System;

namespace Android.OS
{
    public class Bundle
    {
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        // Resource ids are the generated constants themselves: there is no library to renumber.
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 128, ScreenLayout = 256, UiMode = 512, ScreenSize = 1024, SmallestScreenSize = 2048
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
    }

    public class Activity
    {
        /// <summary>Android's Back key: the launcher calls it for the text screen's "back".</summary>
        public virtual void OnBackPressed()
        {
            Headless.Phone.Show("[app closed]");
        }

        protected virtual void OnCreate(Android.OS.Bundle savedInstanceState)
        {
        }

        internal void Create(Android.OS.Bundle savedInstanceState) => OnCreate(savedInstanceState);
    }
}
