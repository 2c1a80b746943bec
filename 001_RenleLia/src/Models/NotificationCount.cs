/*
 * Holds a single notification count number from a server response.
 */
namespace RenleLia.Models
{
    public class NotificationCount
    {
        public int notifications { get; set; }
    }
}
