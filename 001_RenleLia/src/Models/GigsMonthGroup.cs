/*
 * Pairs a month label with the observable list of gigs shown under it.
 */
using System.Collections.ObjectModel;

namespace RenleLia.Models
{
    public class GigsMonthGroup
    {
        public string Month { get; set; }
        public ObservableCollection<Gig> Gigs { get; set; }
    }
}
