using System.Collections.ObjectModel;

namespace RenleLia.Models
{
    /// <summary>
    /// What a search finds, in three sections. None of them is ever null, so an empty Search is
    /// "nothing found".
    /// </summary>
    public class Search
    {
        public ObservableListCollection<User> Comedians { get; set; } = new ObservableListCollection<User>();
        public ObservableCollection<Gig> Gigs { get; set; } = new ObservableCollection<Gig>();
        public ObservableCollection<ComedyClub> ComedyClubs { get; set; } = new ObservableCollection<ComedyClub>();
    }
}
