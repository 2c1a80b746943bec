/*
 * Holds one static date-time string shared by every caller; the constructor does nothing.
 */
using Newtonsoft.Json;

namespace RenleLia.Models
{
    public class ChatMessage2
    {
        public ChatMessage2()
        {

        }

        public static string _previousMessageDate = "2000-01-01 00:00:00";
    }
}
