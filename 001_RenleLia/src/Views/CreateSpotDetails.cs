/*
 * Carries the settings for creating a spot as public string properties, with no validation or
 * conversion.
 */
namespace RenleLia.Views
{
    public class CreateSpotDetails
    {
		public string spotType { get; set; }
		public string mustConfirm { get; set; }
		public string isPaid { get; set; }
		public string fee { get; set; }
		public string isBringer { get; set; }
		public string isStayer { get; set; }
		public string comedyClubId { get; set; }
		public string applicantLimit { get; set; }

		/// <summary>
		/// Leaves every property null until it is set.
		/// </summary>
		public CreateSpotDetails()
        {
        }
    }
}
