// Stands in for the Android head's Xamarin.Forms platform services: main-thread dispatch, timers, the animation
// ticker, named sizes, hashes, the app's file store, URI opening, and a rough native size for views.
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace DorveNo.Phone
{
    sealed class PlatformServices : IPlatformServices
    {
        static readonly HttpClient Http = new HttpClient();
        readonly UiThread _ui;

        public PlatformServices(UiThread ui) { _ui = ui; }

        public bool IsInvokeRequired => !_ui.IsCurrent;

        // The phone is an Android one unless DORVENO_PLATFORM names another (iOS).
        public string RuntimePlatform => Services.Asked.Setting("DORVENO_PLATFORM", Device.Android);

        /// <summary>
        /// Always Light, where Android reports the phone's own light or dark setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => _ui.Post(_ => action(), null);

        public Ticker CreateTicker() => new UiTicker(_ui);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => Hex(SHA256.HashData(Encoding.UTF8.GetBytes(input)));

        public string GetMD5Hash(string input) => Hex(MD5.HashData(Encoding.UTF8.GetBytes(input)));

        static string Hex(byte[] bytes) => Convert.ToHexString(bytes).ToLowerInvariant();

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Title: return 24;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            var response = await Http.GetAsync(uri, cancellationToken).ConfigureAwait(false);
            return response.IsSuccessStatusCode ? await response.Content.ReadAsStreamAsync().ConfigureAwait(false) : null;
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new FolderStore(Path.Combine(DeviceSetup.DataDirectory, "IsolatedStorage"));

        /// <summary>
        /// Nothing is opened: the URI is only recorded for DeviceSetup.OpenedUris, where Android
        /// would start an app to view it.
        /// </summary>
        public void OpenUriAction(Uri uri) => DeviceSetup.Opened(uri);

        public void QuitApplication()
        {
            DeviceSetup.QuitRequested = true;
            Console.WriteLine("[phone] quit");
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => _ui.PostTick(() =>
            {
                var again = false;
                try { again = callback(); }
                finally
                {
                    if (again) timer.Change(interval, Timeout.InfiniteTimeSpan);
                    else timer.Dispose();
                }
            }), null, interval, Timeout.InfiniteTimeSpan);
        }

        /// <summary>
        /// A rough guess, where Android measures the native view: 8 units a character, at least 40
        /// wide, cut down to a finite width constraint, and always 40 high, with heightConstraint
        /// ignored. For example "Save" gives 40x40, and a 10-letter text gives 80x40, or 60x40 when
        /// the width constraint is 60.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            var text = (view as Label)?.Text ?? (view as Button)?.Text ?? (view as Entry)?.Text ?? (view as Entry)?.Placeholder ?? "";
            var width = Math.Max(40, text.Length * 8);
            if (!double.IsInfinity(widthConstraint) && widthConstraint < width)
                width = Math.Max(0, (int)widthConstraint);
            return new SizeRequest(new Size(width, 40));
        }

        internal sealed class UiTicker : Ticker
        {
            readonly UiThread _ui;
            Timer _timer;

            public UiTicker(UiThread ui) { _ui = ui; }

            // True while an animation runs.
            public static bool Running { get; private set; }

            protected override void EnableTimer()
            {
                Running = true;
                _timer = new Timer(_ => _ui.PostTick(() => SendSignals()), null, 16, 16);
            }

            protected override void DisableTimer()
            {
                _timer?.Dispose();
                _timer = null;
                Running = false;
            }
        }
    }

    // An Android phone's screen, or an iPhone's (375 units wide) when DORVENO_PLATFORM is iOS.
    sealed class PhoneInfo : DeviceInfo
    {
        static bool IPhone => Device.RuntimePlatform == Device.iOS;

        public override Size PixelScreenSize => IPhone ? new Size(750, 1334) : new Size(1080, 1920);

        public override Size ScaledScreenSize => IPhone ? new Size(375, 667) : new Size(360, 640);

        public override double ScalingFactor => IPhone ? 2 : 3;
    }

    // The app's own file store (IsolatedStorage on a phone), kept in a folder.
    sealed class FolderStore : IIsolatedStorageFile
    {
        readonly string _root;

        public FolderStore(string root)
        {
            _root = root;
            Directory.CreateDirectory(root);
        }

        string Full(string path) => Path.Combine(_root, path);

        public Task CreateDirectoryAsync(string path)
        {
            Directory.CreateDirectory(Full(path));
            return Task.CompletedTask;
        }

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
        {
            return Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
        }
    }
}
