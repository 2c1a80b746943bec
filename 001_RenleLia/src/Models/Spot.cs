using System.Collections.Generic;

namespace RenleLia.Models
{
    /// <summary>
    /// A length of spot on a gig's bill. The flags are 0/1 ints as the API sends them.
    /// </summary>
    public class Spot
    {
        public int id { get; set; }
        public SpotType spotType { get; set; }
        public int spotsLeft { get; set; }
        public double fee { get; set; }
        public int isBringer { get; set; }
        public int isStayer { get; set; }
        public int isPaid { get; set; }
        public int mustConfirm { get; set; }
        public int applicationsClosed { get; set; }
        public int applicantLimit { get; set; }
        public List<UsersApplied> users_applied { get; set; }
    }

    public class SpotType
    {
        /// <summary>
        /// Minutes.
        /// </summary>
        public int length { get; set; }
    }
}
