namespace RenleLia.Models
{
    /// <summary>
    /// A comedy-style tag on a user. Direction is kept on the device only: "Add", "Remove" or
    /// "Ignore", the change TagsPage asks EditProfilePage to send.
    /// </summary>
    public class UserTag
    {
        public int TagId { get; set; }
        public string Name { get; set; }
        public string Direction { get; set; }
    }
}
