// Stand-in for Plugin.MediaManager (not served here): no speaker here, so playing a sound or a URL
// shows "[plays] x" on the text screen.
using System.Threading.Tasks;

namespace MediaManager
{
    public static class CrossMediaManager
    {
        public static IMediaManager Current { get; } = new DeviceMediaManager();
    }

    public interface IMediaManager
    {
        void Init();
        Task Play(string uri);
        Task PlayFromResource(string resourceName);
    }

    internal class DeviceMediaManager : IMediaManager
    {
        public void Init()
        {
        }

        public Task Play(string uri)
        {
            Headless.Phone.Show("[plays] " + uri);
            return Task.CompletedTask;
        }

        public Task PlayFromResource(string resourceName)
        {
            Headless.Phone.Show("[plays] " + resourceName);
            return Task.CompletedTask;
        }
    }
}

namespace MediaManager.Player
{
    /// <summary>What the player is doing; the app imports this namespace only.</summary>
    public enum MediaPlayerState
    {
        Stopped,
        Playing
    }
}
