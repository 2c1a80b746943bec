// Stand-in for OneSignalSDK.Xamarin (not served here). There is no push service here: Initialize and
// the permission prompt do nothing, and the device has no push subscription (userId, pushToken null).
using System.Threading.Tasks;

namespace OneSignalSDK.Xamarin
{
    public class OneSignal
    {
        public static OneSignal Default { get; } = new OneSignal();

        public PushSubscriptionState PushSubscriptionState { get; } = new PushSubscriptionState();

        public void Initialize(string appId)
        {
        }

        /// <summary>The user is never asked here, so the answer is no.</summary>
        public Task<bool> PromptForPushNotificationsWithUserResponse() => Task.FromResult(false);
    }

    public class PushSubscriptionState
    {
        public string userId { get; set; }
        public string pushToken { get; set; }
    }
}
