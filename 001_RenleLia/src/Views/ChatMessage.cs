/*
 * Simple name holders; a chat message adds its text to the member's name.
 */
namespace RenleLia.Views
{
    internal class ChatMember
    {
        public string Name { get; set; }
    }
    internal class ChatMessage : ChatMember
    {
        public string Message { get; set; }
    }
}
