// Stand-in for Xamanimation (not served here): the one animation the app plays, a shake, done with
// Xamarin.Forms' own TranslateTo.
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Xamanimation
{
    public abstract class AnimationBase
    {
        internal abstract Task Begin(VisualElement target);
    }

    /// <summary>Moves the element left and right a few times and back to where it was.</summary>
    public class ShakeAnimation : AnimationBase
    {
        internal override async Task Begin(VisualElement target)
        {
            foreach (var x in new double[] { -15, 15, -10, 10, -5, 5 })
            {
                await target.TranslateTo(x, 0, 50);
            }
            await target.TranslateTo(0, 0, 50);
        }
    }

    public static class AnimationExtension
    {
        public static Task Animate(this VisualElement visualElement, AnimationBase animation) => animation.Begin(visualElement);
    }
}
