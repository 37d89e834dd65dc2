// Stands in for Xam.Plugin.Media (not served). There is no camera or gallery: the photo or video "taken" or "picked"
// is the file a run names in DORVENO_MEDIA_PHOTO / DORVENO_MEDIA_VIDEO (none named: the user cancelled, null).
// Taking copies that file to a new temporary file, as a camera writes a new one; picking hands the file itself.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
    public enum VideoQuality
    {
        Low,
        Medium,
        High
    }

    public class StoreCameraMediaOptions
    {
        public bool SaveToAlbum { get; set; }
    }

    public class StoreVideoOptions : StoreCameraMediaOptions
    {
        public VideoQuality Quality { get; set; }
    }

    public class PickMediaOptions
    {
    }

    public sealed class MediaFile : IDisposable
    {
        public MediaFile(string path) { Path = path; }

        public string Path { get; }

        public Stream GetStream() => File.OpenRead(Path);

        public void Dispose()
        {
        }
    }

    public interface IMedia
    {
        Task<bool> Initialize();
        bool IsCameraAvailable { get; }
        bool IsTakePhotoSupported { get; }
        bool IsPickPhotoSupported { get; }
        bool IsTakeVideoSupported { get; }
        bool IsPickVideoSupported { get; }
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
        Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null, CancellationToken token = default);
        Task<MediaFile> TakeVideoAsync(StoreVideoOptions options);
        Task<MediaFile> PickVideoAsync();
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; set; } = new MediaImplementation();
    }

    class MediaImplementation : IMedia
    {
        public Task<bool> Initialize() => Task.FromResult(true);
        /// <summary>
        /// Every capability is fixed true here, whatever the machine, where the plugin reports what
        /// the device supports.
        /// </summary>
        public bool IsCameraAvailable => true;
        public bool IsTakePhotoSupported => true;
        public bool IsPickPhotoSupported => true;
        public bool IsTakeVideoSupported => true;
        public bool IsPickVideoSupported => true;

        /// <summary>
        /// The options are ignored, so SaveToAlbum stores nothing, unlike the plugin.
        /// </summary>
        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options) => Task.FromResult(Take("DORVENO_MEDIA_PHOTO"));

        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null, CancellationToken token = default) =>
            Task.FromResult(Pick("DORVENO_MEDIA_PHOTO"));

        /// <summary>
        /// Quality and SaveToAlbum are ignored, and the copied file is returned as it is.
        /// </summary>
        public Task<MediaFile> TakeVideoAsync(StoreVideoOptions options) => Task.FromResult(Take("DORVENO_MEDIA_VIDEO"));

        public Task<MediaFile> PickVideoAsync() => Task.FromResult(Pick("DORVENO_MEDIA_VIDEO"));

        static MediaFile Pick(string variable)
        {
            var path = Environment.GetEnvironmentVariable(variable);
            return string.IsNullOrEmpty(path) ? null : new MediaFile(Path.GetFullPath(path));
        }

        static MediaFile Take(string variable)
        {
            var picked = Pick(variable);
            if (picked == null)
                return null;
            var taken = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + Path.GetExtension(picked.Path));
            File.Copy(picked.Path, taken);
            return new MediaFile(taken);
        }
    }
}
