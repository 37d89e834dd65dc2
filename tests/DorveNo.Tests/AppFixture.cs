using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using DorveNo.Backend;
using DorveNo.Common.Enums;
using DorveNo.Onboarding.ViewModels;
using DorveNo.Phone;
using DorveNo.ViewModels;
using MobileFabric.Infrastructure.Classes;
using MobileFabric.Infrastructure.Interfaces;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DorveNo.Tests
{
    /// <summary>
    /// What the host does at start (the phone stand-in, the real App), against the backend replacement started in-process
    /// and reached through the proxy and the local test CA (SSL_CERT_FILE comes from DorveNo.Tests.runsettings).
    /// </summary>
    public sealed class AppFixture : IDisposable
    {
        public BackendServer Server { get; }

        public AppFixture()
        {
            DeviceSetup.Init();
            Server = BackendServer.Start(0);
            HttpClient.DefaultProxy = new WebProxy(Server.ProxyUrl);
        }

        /// <summary>Starts the app as the host does; a new user gets an empty data folder.</summary>
        public App Start(int edition = 0, WhiteLabelIdentifiers whiteLabel = WhiteLabelIdentifiers.Touring, bool newUser = true)
        {
            if (newUser)
                Environment.SetEnvironmentVariable("DORVENO_DATA_DIR", Directory.CreateTempSubdirectory("dorveno").FullName);
            DeviceSetup.Clear();
            Dialogs.Clear();
            var app = DeviceSetup.RunOnUi(() => new App(edition, null, whiteLabel)).GetAwaiter().GetResult();
            DeviceSetup.LoadApplication(app);
            Settle();
            return app;
        }

        public void Settle(int seconds = 60) => DeviceSetup.WaitIdle(TimeSpan.FromSeconds(seconds), TimeSpan.FromMilliseconds(300));

        /// <summary>Runs an action on the UI thread (a command, a field set), then waits until the app settles.</summary>
        public void Do(Action action)
        {
            DeviceSetup.RunOnUi(action).GetAwaiter().GetResult();
            Settle();
        }

        /// <summary>From the language page of a new phone: English, the carousel paged through, then the Login page.</summary>
        public LoginViewModel ToLogin()
        {
            var language = ViewModel<LanguageViewModel>();
            Do(() => language.ChooseLanguageCommand.Execute(language.Languages.First(l => l.Label == "English")));
            while (ViewModel<CarouselPageViewModel>() is CarouselPageViewModel carousel)
                Do(() => carousel.NextScreen.Execute(null));
            return ViewModel<LoginViewModel>();
        }

        /// <summary>The sliding menu of the home page shown now.</summary>
        public SlidingMenuViewModel Menu => (SlidingMenuViewModel)Shell.PagesManager.MasterDetailPage.Master.BindingContext;

        /// <summary>Picks a module's entry in the sliding menu, as a finger does.</summary>
        public void OpenMenuEntry(string module) => Do(() => Menu.MenuSelected = Menu.MenuList.First(m => m.Module?.Title == module));

        public bool WaitFor(Func<bool> condition, int seconds = 60) => DeviceSetup.WaitUntil(condition, TimeSpan.FromSeconds(seconds));

        public Page Page => ScreenReader.VisiblePage();

        public T ViewModel<T>() where T : class => (Page as IView)?.ViewModel as T ?? Page?.BindingContext as T;

        public ShellViewModel Shell => (ShellViewModel)MobileFabricApplication.ShellViewModel;

        /// <summary>The messages the shell and the pages showed, oldest first.</summary>
        public string[] Messages => Shell.Dialogs.Select(d => d.Message).Concat(Dialogs.Shown.Select(d => d.Message)).ToArray();

        public void Dispose() => Server.Dispose();
    }

    [CollectionDefinition("App")]
    public class AppCollection : ICollectionFixture<AppFixture> { }
}
