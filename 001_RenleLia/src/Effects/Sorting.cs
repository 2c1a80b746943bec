using Xamarin.Forms;

namespace RenleLia.Effects
{
    /// <summary>
    /// Marks a ListView whose rows the user may drag into a new order (the running order, while it
    /// is being edited). The platform effect does the dragging.
    /// </summary>
    public static class Sorting
    {
        public static readonly BindableProperty IsSortableProperty =
            BindableProperty.CreateAttached("IsSortable", typeof(bool), typeof(Sorting), false);

        public static bool GetIsSortable(BindableObject view) => (bool)view.GetValue(IsSortableProperty);

        public static void SetIsSortable(BindableObject view, bool value) => view.SetValue(IsSortableProperty, value);
    }
}
