/*
 * Editor subclass with a bindable IsExpandable flag that switches AutoSize between TextChanges and
 * Disabled, so the box grows with its text only while the flag is true.
 */
using Xamarin.Forms;

namespace RenleLia.Controls
{
    /// <summary>
    /// An Editor that, when IsExpandable, grows with its text.
    /// </summary>
    public class ExtendedEditorControl : Editor
    {
        /// <summary>
        /// The change callback is the only link to AutoSize, and it runs only when the value
        /// changes, so AutoSize is untouched until IsExpandable is first set to true.
        /// </summary>
        public static readonly BindableProperty IsExpandableProperty =
            BindableProperty.Create(nameof(IsExpandable), typeof(bool), typeof(ExtendedEditorControl), false,
                propertyChanged: (b, o, n) => ((Editor)b).AutoSize = (bool)n ? EditorAutoSizeOption.TextChanges : EditorAutoSizeOption.Disabled);

        public bool IsExpandable
        {
            get => (bool)GetValue(IsExpandableProperty);
            set => SetValue(IsExpandableProperty, value);
        }
    }
}
