using Xamarin.Forms;

namespace RenleLia.CustomControls
{
    /// <summary>
    /// A Label whose text the user can select and copy. The platform renderer makes it selectable;
    /// in shared code it is a Label.
    /// </summary>
    public class SelectableLabel : Label
    {
    }
}
