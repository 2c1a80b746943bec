using RenleLia.Helpers;
using Xamarin.Forms;

[assembly: Dependency(typeof(RenleLia.Droid.NotificationsInterface))]
namespace RenleLia.Droid
{
    /// <summary>
    /// Whether the app may show push notifications. This device has no push service (see the
    /// OneSignal stand-in, whose permission prompt answers no), so they are off.
    /// </summary>
    public class NotificationsInterface : INotificationsInterface
    {
        public bool registeredForNotifications() => false;
    }
}
