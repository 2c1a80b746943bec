/*
 * Payment has no members, and Card carries entered card details as plain strings.
 */
namespace RenleLia.Models
{
    public class Payment
    {
    }

    public class Card
    {
        public string cardNumber { get; set; }
        public string expMonth { get; set; }
        public string expYear { get; set; }
        public string cvc { get; set; }
    }
}
