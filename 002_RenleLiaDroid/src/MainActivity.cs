/*
 * The launcher activity initialises Xamarin.Essentials, then Xamarin.Forms, and only then creates
 * App, because Forms must be set up first. The listed configuration changes, such as rotation,
 * keep this activity running instead of recreating it.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;

namespace RenleLia.Droid
{
    [Activity(Label = "RenleLia", Icon = "@mipmap/icon", Theme = "@style/MainTheme", MainLauncher = true,
        ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);
            LoadApplication(new App());
        }
    }
}
