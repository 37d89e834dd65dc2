// Stands in for the phone head's Forms.Init: sets up Xamarin.Forms without a platform and gives the host and
// the tests the UI thread (RunOnUi, WaitIdle, WaitUntil) and what the phone was asked to do (OpenedUris, Errors).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace DorveNo.Phone
{
    public static class DeviceSetup
    {
        static readonly object Gate = new object();
        static readonly List<Uri> OpenedUriList = new List<Uri>();
        static readonly List<Exception> ErrorList = new List<Exception>();
        internal static UiThread Ui;

        // Called before the App is created; later calls do nothing.
        public static void Init()
        {
            lock (Gate)
            {
                if (Ui != null)
                    return;
                var ui = new UiThread();
                Device.Info = new PhoneInfo();
                Device.PlatformServices = new PlatformServices(ui);
                Device.SetIdiom(TargetIdiom.Phone);
                Device.SetFlowDirection(FlowDirection.LeftToRight);
                Registrar.RegisterStylesheets(default(InitializationFlags));
                DependencyService.Register<ISystemResourcesProvider, SystemResources>();
                DependencyService.Register<IDeserializer, PropertiesStore>();
                Services.Registry.RegisterAll();
                Dialogs.Listen();
                Ui = ui;
            }
        }

        // What the phone head does with the app: shows its pages (Appearing/Disappearing from now on), then starts it.
        public static void LoadApplication(Application app)
        {
            Init();
            Ui.Send(_ =>
            {
                Application.Current = app;
                PhoneScreen.Attach(app);
                app.SendStart();
                PhoneScreen.Refresh(app);
            }, null);
        }

        public static void Sleep()
        {
            Init();
            Ui.Send(_ => Application.Current?.SendSleep(), null);
        }

        public static void Resume()
        {
            Init();
            Ui.Send(_ => Application.Current?.SendResume(), null);
        }

        // The Android back button: the top page handles it (NavigationPage pops), else the app is left.
        public static void PressBack()
        {
            Init();
            Ui.Send(_ =>
            {
                var main = Application.Current?.MainPage;
                var modal = main?.Navigation.ModalStack.LastOrDefault();
                if (modal != null)
                {
                    if (!modal.SendBackButtonPressed())
                        main.Navigation.PopModalAsync();
                }
                else if (main != null && !main.SendBackButtonPressed())
                    QuitRequested = true;
            }, null);
        }

        // Where the phone keeps its files: DORVENO_DATA_DIR, else <local app data or temp>/DorveNo.
        public static string DataDirectory
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("DORVENO_DATA_DIR");
                if (string.IsNullOrEmpty(dir))
                {
                    var root = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                    dir = Path.Combine(string.IsNullOrEmpty(root) ? Path.GetTempPath() : root, "DorveNo");
                }
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        public static bool IsUiThread => Ui != null && Ui.IsCurrent;

        // The UI queue is empty, no async void work started on it is running and no animation runs.
        public static bool IsIdle => Ui != null && Ui.IsIdle && !PlatformServices.UiTicker.Running;

        public static bool QuitRequested { get; internal set; }

        public static IReadOnlyList<Uri> OpenedUris { get { lock (OpenedUriList) return OpenedUriList.ToArray(); } }

        // Exceptions thrown on the UI thread (a phone would have crashed).
        public static IReadOnlyList<Exception> Errors { get { lock (ErrorList) return ErrorList.ToArray(); } }

        // Forgets what was recorded so far (opened URIs, errors, dialogs, quit).
        public static void Clear()
        {
            lock (OpenedUriList) OpenedUriList.Clear();
            lock (ErrorList) ErrorList.Clear();
            Dialogs.Clear();
            QuitRequested = false;
        }

        public static Task RunOnUi(Action action) => RunOnUi<bool>(() => { action(); return Task.FromResult(true); });

        public static Task<T> RunOnUi<T>(Func<T> func) => RunOnUi<T>(() => Task.FromResult(func()));

        public static Task RunOnUi(Func<Task> func) => RunOnUi<bool>(async () => { await func(); return true; });

        public static Task<T> RunOnUi<T>(Func<Task<T>> func)
        {
            Init();
            if (Ui.IsCurrent)
            {
                try { return func(); }
                catch (Exception e) { return Task.FromException<T>(e); }
            }
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Ui.Post(async _ =>
            {
                try { done.SetResult(await func()); }
                catch (Exception e) { done.SetException(e); }
            }, null);
            return done.Task;
        }

        // True once the UI queue is empty and no async void work started on it is running, for `quiet` in a row.
        public static bool WaitIdle(TimeSpan timeout, TimeSpan? quiet = null)
        {
            Init();
            if (Ui.IsCurrent)
                throw new InvalidOperationException("WaitIdle blocks the UI thread; call it from another thread.");
            var clock = Stopwatch.StartNew();
            var still = TimeSpan.FromMilliseconds(100);
            var idleSince = TimeSpan.MinValue;
            while (clock.Elapsed < timeout)
            {
                if (!Ui.IsIdle)
                    idleSince = TimeSpan.MinValue;
                else if (idleSince == TimeSpan.MinValue)
                    idleSince = clock.Elapsed;
                else if (clock.Elapsed - idleSince >= (quiet ?? still))
                    return true;
                Thread.Sleep(10);
            }
            return false;
        }

        // Waits until `condition`, checked on the UI thread, holds; false on timeout.
        public static bool WaitUntil(Func<bool> condition, TimeSpan timeout)
        {
            Init();
            if (Ui.IsCurrent)
                throw new InvalidOperationException("WaitUntil blocks the UI thread; call it from another thread.");
            var clock = Stopwatch.StartNew();
            do
            {
                if (RunOnUi(condition).GetAwaiter().GetResult())
                    return true;
                Thread.Sleep(20);
            }
            while (clock.Elapsed < timeout);
            return false;
        }

        internal static void Opened(Uri uri)
        {
            lock (OpenedUriList) OpenedUriList.Add(uri);
            Console.WriteLine("[phone] open " + uri);
        }

        internal static void Report(Exception e)
        {
            lock (ErrorList) ErrorList.Add(e);
            Console.Error.WriteLine("[phone] UI thread error: " + e);
        }
    }
}
