using Xamarin.Forms;

namespace RenleLia.Custom
{
    /// <summary>
    /// The banner ad's place on a page. No ad service is reached here: it is a plain, empty view
    /// that keeps its AdUnitId.
    /// </summary>
    public class AdMobView : View
    {
        public static readonly BindableProperty AdUnitIdProperty =
            BindableProperty.Create(nameof(AdUnitId), typeof(string), typeof(AdMobView), string.Empty);

        public string AdUnitId
        {
            get => (string)GetValue(AdUnitIdProperty);
            set => SetValue(AdUnitIdProperty, value);
        }
    }
}
