namespace RenleLia.Models
{
    /// <summary>
    /// A ticket sold to someone. Its QR code is Base64 of this object's UTF-8 JSON, and the door
    /// scanner checks the token; isScanned is 0/1.
    /// </summary>
    public class TicketIssued
    {
        public int id { get; set; }
        public string token { get; set; }
        public int isScanned { get; set; }
    }
}
