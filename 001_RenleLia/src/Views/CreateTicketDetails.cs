/*
 * Holds ticket details as settable properties; every value except the skip flag is a string.
 */
namespace RenleLia.Views
{
    public class CreateTicketDetails
    {
        public string title { get; set; }
        public string quantity { get; set; }
        public string price { get; set; }
        public string absorbFee { get; set; }
        public bool skip { get; set; }
    }
}
