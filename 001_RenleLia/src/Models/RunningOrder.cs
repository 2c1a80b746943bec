namespace RenleLia.Models
{
    /// <summary>
    /// One comedian's place in a gig's running order, with how their night is going.
    /// </summary>
    public class RunningOrder
    {
        public int Position { get; set; }
        public string TimeString { get; set; }
        public User comedian { get; set; }
        public bool ShowIsHere { get; set; }
        public bool ShowIsDone { get; set; }
        public bool ShowIsNoShow { get; set; }
    }
}
