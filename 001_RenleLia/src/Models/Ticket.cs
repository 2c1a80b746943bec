namespace RenleLia.Models
{
    /// <summary>
    /// A kind of ticket on sale for a gig. Qty is the count the buyer picks on the device.
    /// </summary>
    public class Ticket
    {
        public int id { get; set; }
        public string TicketTitle { get; set; }
        public double Price { get; set; }
        /// <summary>
        /// 1 when the club pays the booking fee.
        /// </summary>
        public int AbsorbFee { get; set; }
        public int Qty { get; set; }
    }
}
