namespace RenleLia.Models
{
    /// <summary>
    /// The Stripe account a club's ticket sales are paid into.
    /// </summary>
    public class StripeConnectAccount
    {
        public int id { get; set; }
        public int user_id { get; set; }
        public int comedy_club_id { get; set; }
    }

    /// <summary>
    /// The Stripe customer a user pays a club's tickets as.
    /// </summary>
    public class StripeCustomerAccount
    {
        public int id { get; set; }
        public int user_id { get; set; }
        public int comedy_club_id { get; set; }
    }
}
