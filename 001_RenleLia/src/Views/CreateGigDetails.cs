namespace RenleLia.Views
{
    /// <summary>
    /// What CreateGigPage collects about a new gig, passed on through the spot and ticket steps to
    /// CreatingSummaryPage, which sends it. Every field is a string, sent as a form value.
    /// </summary>
    public class CreateGigDetails
    {
        public string name { get; set; }
        public string comedy_club_id { get; set; }
        public string description { get; set; }
    }
}
