using Xamarin.Forms;

namespace RenleLia.Custom
{
    /// <summary>
    /// The login form's Entry. Its look is the platform renderer's; in shared code it is an Entry.
    /// </summary>
    public class CustomEntry : Entry
    {
    }
}
