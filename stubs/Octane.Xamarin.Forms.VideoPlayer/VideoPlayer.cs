// Stand-in for Octane.Xamarin.Forms.VideoPlayer (not served here): a View holding the video's source
// and its play settings. No video decoding: the text screen shows the source it would play.
namespace Octane.Xamarin.Forms.VideoPlayer
{
    public class VideoPlayer : global::Xamarin.Forms.View
    {
        public static readonly global::Xamarin.Forms.BindableProperty SourceProperty =
            global::Xamarin.Forms.BindableProperty.Create(nameof(Source), typeof(string), typeof(VideoPlayer), null);

        public static readonly global::Xamarin.Forms.BindableProperty AutoPlayProperty =
            global::Xamarin.Forms.BindableProperty.Create(nameof(AutoPlay), typeof(bool), typeof(VideoPlayer), true);

        public static readonly global::Xamarin.Forms.BindableProperty DisplayControlsProperty =
            global::Xamarin.Forms.BindableProperty.Create(nameof(DisplayControls), typeof(bool), typeof(VideoPlayer), true);

        public static readonly global::Xamarin.Forms.BindableProperty FillModeProperty =
            global::Xamarin.Forms.BindableProperty.Create(nameof(FillMode), typeof(Constants.FillMode), typeof(VideoPlayer), Constants.FillMode.ResizeAspect);

        /// <summary>The video's path or URL.</summary>
        public string Source
        {
            get => (string)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public bool AutoPlay
        {
            get => (bool)GetValue(AutoPlayProperty);
            set => SetValue(AutoPlayProperty, value);
        }

        public bool DisplayControls
        {
            get => (bool)GetValue(DisplayControlsProperty);
            set => SetValue(DisplayControlsProperty, value);
        }

        public Constants.FillMode FillMode
        {
            get => (Constants.FillMode)GetValue(FillModeProperty);
            set => SetValue(FillModeProperty, value);
        }
    }
}

namespace Octane.Xamarin.Forms.VideoPlayer.Constants
{
    public enum FillMode
    {
        ResizeAspect,
        ResizeAspectFill,
        Resize
    }
}
