// Stands in for FFImageLoading.Forms' CachedImage (Xamarin.FFImageLoading.Forms, not served). Nothing is drawn: setting
// Source reads the image's bytes (file, stream or URL); once they are read SuccessCommand runs, and GetImageAsJpgAsync
// gives those bytes back as they are (no re-encoding or downsampling here).
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace FFImageLoading
{
    // The app only imports this namespace.
    public static class ImageService
    {
    }
}

namespace FFImageLoading.Forms
{
    public class CachedImage : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(
            nameof(Source), typeof(ImageSource), typeof(CachedImage), null,
            propertyChanged: (b, o, n) => ((CachedImage)b).StartLoading((ImageSource)n));

        readonly object _gate = new object();
        Task<byte[]> _load;
        ICommand _successCommand;
        bool _succeeded;

        public ImageSource Source
        {
            get => (ImageSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        /// <summary>
        /// These settings, down to TransparencyEnabled, are only stored and loading never reads
        /// them, so nothing is cached, downsampled or retried here, whereas FFImageLoading's
        /// CachedImage applies them when it loads.
        /// </summary>
        public TimeSpan? CacheDuration { get; set; }
        public double DownsampleWidth { get; set; }
        public double DownsampleHeight { get; set; }
        public int RetryCount { get; set; }
        public int RetryDelay { get; set; }
        public bool? TransparencyEnabled { get; set; }
        public Aspect Aspect { get; set; }

        public ICommand SuccessCommand
        {
            get => _successCommand;
            set { _successCommand = value; NotifySuccess(); }
        }

        public async Task<byte[]> GetImageAsJpgAsync(int quality = 90, int desiredWidth = 0, int desiredHeight = 0)
        {
            var load = _load;
            if (load == null)
                return null;
            try { return await load; }
            catch (Exception) { return null; }
        }

        void StartLoading(ImageSource source)
        {
            var load = source == null ? null : ReadAsync(source);
            lock (_gate)
            {
                _succeeded = false;
                _load = load;
            }
            load?.ContinueWith(t => NotifySuccess());
        }

        void NotifySuccess()
        {
            ICommand command;
            lock (_gate)
            {
                if (_succeeded || _successCommand == null || _load == null || _load.Status != TaskStatus.RanToCompletion || _load.Result == null)
                    return;
                _succeeded = true;
                command = _successCommand;
            }
            // The command is run with null, whereas FFImageLoading passes success event arguments
            // as the parameter.
            command.Execute(null);
        }

        static async Task<byte[]> ReadAsync(ImageSource source)
        {
            switch (source)
            {
                case FileImageSource file:
                    return await File.ReadAllBytesAsync(file.File);
                case StreamImageSource stream:
                    using (var s = await stream.Stream(CancellationToken.None))
                    using (var copy = new MemoryStream())
                    {
                        await s.CopyToAsync(copy);
                        return copy.ToArray();
                    }
                case UriImageSource uri:
                    using (var client = new HttpClient())
                        return await client.GetByteArrayAsync(uri.Uri);
                default:
                    return null;
            }
        }
    }
}
