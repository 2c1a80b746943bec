using Xamarin.Forms;

namespace RenleLia.Custom
{
    /// <summary>
    /// Lets the user show or hide what they typed in a password Entry. The platform head supplies
    /// the effect under this id; where it has none, the Entry stays as it is.
    /// </summary>
    public class ShowHidePassEffect : RoutingEffect
    {
        public ShowHidePassEffect() : base("RenleLia.ShowHidePassEffect")
        {
        }
    }
}
