// Stand-in for Xam.Plugin.Media (not served here). The phone's gallery and camera are the files in
// Headless.Phone.PicturesDir: a pick or a photo hands over the newest file of the kind asked for (none
// there: null, as when the user cancels), and the text screen says which file it was.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new DeviceMedia();
    }

    internal class DeviceMedia : IMedia
    {
        private static readonly string[] ImageTypes = { ".jpg", ".jpeg", ".png", ".gif" };
        private static readonly string[] VideoTypes = { ".mp4", ".mov" };

        public Task<bool> Initialize() => Task.FromResult(true);

        public bool IsCameraAvailable => true;
        public bool IsTakePhotoSupported => true;
        public bool IsPickPhotoSupported => true;

        public Task<MediaFile> PickPhotoAsync() => Task.FromResult(Newest(ImageTypes, "[gallery] picked "));

        public Task<MediaFile> PickVideoAsync() => Task.FromResult(Newest(VideoTypes, "[gallery] picked "));

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options) => Task.FromResult(Newest(ImageTypes, "[camera] took "));

        private static MediaFile Newest(string[] types, string shown)
        {
            var dir = Headless.Phone.PicturesDir;
            if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir))
                return null;
            var file = new DirectoryInfo(dir).GetFiles()
                .Where(f => types.Contains(f.Extension.ToLowerInvariant()))
                .OrderByDescending(f => f.LastWriteTimeUtc)
                .FirstOrDefault();
            if (file == null)
                return null;
            Headless.Phone.Show(shown + file.Name);
            return new MediaFile(file.FullName);
        }
    }
}

namespace Plugin.Media.Abstractions
{
    public interface IMedia
    {
        Task<bool> Initialize();
        bool IsCameraAvailable { get; }
        bool IsTakePhotoSupported { get; }
        bool IsPickPhotoSupported { get; }
        Task<MediaFile> PickPhotoAsync();
        Task<MediaFile> PickVideoAsync();
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
    }

    public class MediaFile
    {
        public MediaFile(string path)
        {
            Path = path;
        }

        /// <summary>Where the file is on the device.</summary>
        public string Path { get; }

        public Stream GetStream() => File.OpenRead(Path);
    }

    public enum CameraDevice
    {
        Rear,
        Front
    }

    /// <summary>The app names this type only.</summary>
    public class PickMediaOptions
    {
    }

    public class StoreCameraMediaOptions
    {
        public string Directory { get; set; }
        public string Name { get; set; }
        public bool? AllowCropping { get; set; }
        public CameraDevice DefaultCamera { get; set; }
        public bool SaveMetaData { get; set; } = true;
    }

    public class MediaPermissionException : Exception
    {
    }
}
