using Xamarin.Forms;

namespace RenleLia.CustomControls
{
    /// <summary>
    /// A list row whose tap the page handles itself (Tapped). The platform renderer keeps the row
    /// from highlighting; in shared code it is a ViewCell.
    /// </summary>
    public class CustomViewCell : ViewCell
    {
    }
}
