namespace RenleLia.Helpers
{
    /// <summary>
    /// Asks the platform whether the user lets the app show push notifications. The platform head
    /// implements it and registers it with DependencyService.
    /// </summary>
    public interface INotificationsInterface
    {
        bool registeredForNotifications();
    }
}
