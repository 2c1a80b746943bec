using System.Threading.Tasks;
using Xamarin.Forms;

namespace RenleLia.Views.Partials.Chat
{
    public static class ExtraAnimations
    {
        /// <summary>
        /// Grows or shrinks the element's height to the given height over length milliseconds.
        /// </summary>
        public static Task<bool> HeightTo(VisualElement view, double height, uint length, Easing easing)
        {
            var done = new TaskCompletionSource<bool>();
            var from = view.HeightRequest >= 0 ? view.HeightRequest : view.Height;
            new Animation(h => view.HeightRequest = h, from, height)
                .Commit(view, nameof(HeightTo), 16, length, easing, (h, cancelled) => done.SetResult(cancelled));
            return done.Task;
        }
    }
}
