namespace RenleLia.Models
{
    /// <summary>
    /// The user's notification settings; 1 is on, 0 off. The names are spelt as the API spells them.
    /// </summary>
    public class UserSettings
    {
        public int PushNotifcationsEnabled { get; set; }
        public int EmailNotifcationsEnabled { get; set; }
    }
}
