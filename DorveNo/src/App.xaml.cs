/*
 * The App class starts the application and routes outside entry points into the shell view model.
 * The constructor stores push parameters and a white-label identifier, and the overridden hooks
 * read them when they register services in the Unity container, build the shell view model and
 * pick the modules for the current application identifier. Push notifications can open a report,
 * jump to a trip that starts soon, or show a dialog, and deep-link URLs pass a code on to the
 * shell. Notification tokens are kept as a persistent property under one key and sent to the
 * profile service only for a logged-in user on a connected device.
 */
using MobileFabric.Infrastructure.Classes;
using MobileFabric.UI;
using Plugin.LocalNotifications;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using DorveNo.Common.Classes;
using DorveNo.Common.Enums;
using DorveNo.Common.Helpers;
using DorveNo.Common.Interfaces;
using DorveNo.Common.Managers;
using DorveNo.DataTransferObjects.DTO;
using DorveNo.DataTransferObjects.DTO.Travel.Hozint;
using DorveNo.MyApps.Views;
using DorveNo.Operations.Hozint;
using DorveNo.Operations.Profile;
using DorveNo.Operations.Vehicles;
using DorveNo.Profile.Views;
using DorveNo.TrackAndTrace.Views;
using DorveNo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveNo
{
    public partial class App : MobileFabricApplication, IApp, IPushNotificationApplication
    {

        /*
           PUBLIC PROPERTIES 
        */

        #region Public Properties

        public event EventHandler MasterDetailReady;
        public event EventHandler TripStartsSoonGoToTrip;
        public event EventHandler PushNotificationSubscriptionRequested;
        #endregion Public Properties

        #region Private Attributes

        /// <summary>
        /// Push parameters from the constructor, passed on to the Bootstrapper in InitializeShell.
        /// </summary>
        private PushNotificationParameters _parameters;
        /// <summary>
        /// Passed to the shell view model as a constructor override and to the bootstrapper's Run.
        /// </summary>
        private WhiteLabelIdentifiers _whiteLabelIdentifier;

        #endregion Private Attributes

        /*
            PUBLIC METHODS 
        */

        #region Public Methods

        public App(int applicationIdentifier, PushNotificationParameters parameters = null, WhiteLabelIdentifiers whiteLabelIdentifier = WhiteLabelIdentifiers.Touring) : base(applicationIdentifier, ((ApplicationIdentifiers)applicationIdentifier).ToString())
        {
            // Both fields are read by RegisterShellViewModel and InitializeShell, so they are
            // assigned before anything else in the constructor.
            _parameters = parameters;
            _whiteLabelIdentifier = whiteLabelIdentifier;
            InitializeComponent();
            TranslatorManager.Init();
            Run();
            XForms.Init();
        }

        #region Overidden Methods

        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
        }

        protected override void OnResume()
        {
            // Handle when your app resumes


            if (ShellViewModel.GetApplicationIdentifier() == (int)ApplicationIdentifiers.Handle)
            {
                // The call is not awaited (async void), so base.OnResume runs while the travel
                // content may still be loading.
                LoadReportTravelContentAsync();
            }
            base.OnResume();
        }

        private async void LoadReportTravelContentAsync()
        {
            // Any stored bool, even false, triggers the reload. The reload is skipped only when
            // the property is absent or is not a bool.
            var htzFromNotif = ShellViewModel.GetApplicationProperty("MustCallHozintWebServicesOnResume") as bool?;

            if (htzFromNotif != null)
                await (ShellViewModel as MyShellViewModel).LoadTravelAppContent(true, true);
        }

        public void LoadOneReportFromNotif(PushNotificationParameters parameters)
        {
            NavigationParameters np = new NavigationParameters();
            // Every navigation from this method carries the FromNotif flag, and the report is
            // added only when it is found.
            np.Parameters.Add("FromNotif", true);

            if (parameters != null  && parameters.customParamType != null)
            {
                if (parameters.customParamType == "Report")
                {
                    try
                    {

                        // .Result blocks the caller until the fetch ends. A failed fetch goes to
                        // the catch and opens the home page, while a null report leaves navigation
                        // unchanged.
                        Report report = HozintOperations.GetReportsById(parameters.customParamId).Result;
                        if (report != null)
                        {
                            np.Parameters.Add("report", report);

                            ShellViewModel.NavigateToModulePage("DorveNo.Hozint.Views.ReportDetails, DorveNo.Hozint", false, np);
                        }
                    }
                    catch (Exception e)
                    {
                        ShellViewModel.NavigateToHome();
                    }
                }
            }

        }

        public void LoadTripStartsSoonFromNotif(PushNotificationParameters parameters)
        {
            try
            {
                // Logged-out users get no navigation and no stored trip id.
                if (!ShellViewModel.IsLoggedIn())
                    return;

                int navStackSize = (ShellViewModel.PagesManager.NavigationPage as Xamarin.Forms.NavigationPage).Navigation.NavigationStack.Count;
                // With only the root page on the stack, the trip id is stored and
                // TripStartsSoonGoToTrip is raised so that a subscriber can handle the navigation.
                if (navStackSize == 1)
                {
                    if (parameters != null && parameters.customParamType == "TripStartsSoon")
                    {
                        ShellViewModel.SetApplicationProperty("TripStartsSoon", parameters.customParamId);

                        if (TripStartsSoonGoToTrip != null)
                            TripStartsSoonGoToTrip(this, null);
                    }
                }
                else
                {
                    var pagesList = ShellViewModel.PagesManager.Pages;
                    // The page just below the top is removed until two remain. With four pages,
                    // index 2 is removed, then Pages.Count is re-read (3) and index 1 is removed,
                    // leaving 2. After the first pass the count comes from PagesManager.Pages, not
                    // the NavigationStack.
                    for (; navStackSize > 2; navStackSize = ShellViewModel.PagesManager.Pages.Count) // > 2 because 0 is  home page and 1 is the page to remove
                    {
                        (ShellViewModel.PagesManager.NavigationPage as Xamarin.Forms.NavigationPage).Navigation.RemovePage(ShellViewModel.PagesManager.Pages[navStackSize - 2]);
                        pagesList.RemoveAt(navStackSize - 2);
                    }

                    // The same "TripStartsSoon" key is used as in the root-page branch.
                    ShellViewModel.SetApplicationProperty("TripStartsSoon", parameters.customParamId);

                    // After the loop, navStackSize is 2 whenever the stack started with two or
                    // more pages, so popping once returns to the root.
                    if (navStackSize == 2) // SmartPhone
                        ShellViewModel.NavigateToPrevious(false, null);


                }
            }
            catch (Exception e) { }
        }

        public static string GetNotificationToken()
        {
            // Blocks on the async load with .Result and returns the stored value unchanged.
            var token = ShellViewModel.LoadPersistentPropertyAsync<string>("key_NotificationToken").Result;
            return token;
        }

        public static string GetIdentityToken()
        {
            return ShellViewModel.GetUserToken();
        }

        public static async void SaveNotificationToken(string token)
        {
            try
            {
                // Null or empty tokens are ignored, so an earlier saved token is kept.
                if (!string.IsNullOrEmpty(token))
                {
                    await ShellViewModel.SavePersistentPropertyAsync("key_NotificationToken", token);
                }
            }
            catch (Exception e)
            { }
        }

        public static async void TryToSendNotificationToken()
        {
            try
            {
                string tokenUser = ShellViewModel.GetUserToken();

                // Without a user token nothing is sent, and the notification token stays stored
                // for a later call.
                if (string.IsNullOrEmpty(tokenUser))
                    return;
                string notificationToken = await ShellViewModel.LoadPersistentPropertyAsync<string>("key_NotificationToken");

                // When offline the send is skipped silently. Errors from the service are also
                // swallowed by the catch.
                if (ShellViewModel.ConnectivityService.IsConnected())
                    await ProfileOperations.SaveTokenAndOS(tokenUser, notificationToken, Xamarin.Forms.Device.OS.ToString(), ShellViewModel.GetApplicationIdentifier());
            }
            catch (Exception e) { }
        }



        public void RaiseMasterDetailReady()
        {
            // The null check avoids a NullReferenceException when nobody has subscribed.
            if (MasterDetailReady != null)
                MasterDetailReady(this, null);
        }

        public override void RegisterShellViewModel()
        {
            // A single HttpClient instance is shared by everything the container resolves.
            Container.RegisterInstance(typeof(HttpClient), new HttpClient(), new Microsoft.Practices.Unity.ContainerControlledLifetimeManager());



            Container.RegisterType<WhiteLabelResourcesManager>(new Microsoft.Practices.Unity.ContainerControlledLifetimeManager());
            // Registered as a container-controlled singleton, so every resolve of IShellViewModel
            // returns the same MyShellViewModel.
            Container.RegisterType<MobileFabric.Infrastructure.Interfaces.IShellViewModel, MyShellViewModel>(new Microsoft.Practices.Unity.ContainerControlledLifetimeManager());
            // ParameterOverride fills MyShellViewModel's constructor parameter named
            // whiteLabelIdentifier. The resolved instance is the ShellViewModel used throughout
            // this class.
            ShellViewModel = Container.Resolve<MobileFabric.Infrastructure.Interfaces.IShellViewModel>(new Microsoft.Practices.Unity.ResolverOverride[] { new Microsoft.Practices.Unity.ParameterOverride("whiteLabelIdentifier", _whiteLabelIdentifier) });
        }

        public override void RegisterModules(ModulesManager ModulesManager)
        {
            // These six modules are registered for every variant. Any identifier other than
            // DorveNo gets only these.
            ModulesManager.RegisterModule(typeof(Onboarding.Module));
            ModulesManager.RegisterModule(typeof(Profile.Module));
            ModulesManager.RegisterModule(typeof(Services.Module));
            ModulesManager.RegisterModule(typeof(Terms.Module));
            ModulesManager.RegisterModule(typeof(Call.Module));
            ModulesManager.RegisterModule(typeof(MyApps.Module));

            // Handle ends with the six common modules. DorveNo adds the fourteen modules below.
            if (ShellViewModel.GetApplicationIdentifier() == (int)ApplicationIdentifiers.Handle)
            {
                // That's it no  more modules shoukd be added
            }
            else if (ShellViewModel.GetApplicationIdentifier() == (int)ApplicationIdentifiers.DorveNo)
            {
                ModulesManager.RegisterModule(typeof(Vehicles.Module));
                ModulesManager.RegisterModule(typeof(Map.Module));
                ModulesManager.RegisterModule(typeof(Assistance.Module));
                ModulesManager.RegisterModule(typeof(TrackAndTrace.Module));
                ModulesManager.RegisterModule(typeof(Advices.Module));
                ModulesManager.RegisterModule(typeof(Accessibility.Module));
                ModulesManager.RegisterModule(typeof(AdminSettings.Module));
                ModulesManager.RegisterModule(typeof(ConnnectedCar.Module));
                ModulesManager.RegisterModule(typeof(FavoriteDealer.Module));
                ModulesManager.RegisterModule(typeof(Support.Module));
                ModulesManager.RegisterModule(typeof(FlyZen.Module));
                ModulesManager.RegisterModule(typeof(UserFeedback.Module));
                ModulesManager.RegisterModule(typeof(Notifications.Module));

                ModulesManager.RegisterModule(typeof(Interventions.Module));
            }
        }
        public override void RegisterTypes()
        {
            base.RegisterTypes();
            // Both managers become singletons, registered after the base registrations.
            Container.RegisterType<TripManager>(new Microsoft.Practices.Unity.ContainerControlledLifetimeManager());
            Container.RegisterType<HozintManager>(new Microsoft.Practices.Unity.ContainerControlledLifetimeManager());
        }

        public override void InitializeShell()
        {
            // The bootstrapper gets the push parameters and the shared container, and the
            // white-label identifier goes to Run.
            Bootstrapper bootstrapper = new Bootstrapper(this._parameters, Container);
            bootstrapper.Run(this._whiteLabelIdentifier);
        }

        /// <summary>
        /// En fonction des parametres, ouvre la bonne page pour affichage de l'ecran
        /// </summary>
        /// <param name="parameters"></param>
        public async void LoadNotifForUWP(PushNotificationParameters parameters)
        {
            string paramType = null;
            string paramId = null;
            // Both type and id must be non-empty. Otherwise paramType stays null and the final
            // else opens the home page.
            if (parameters != null && !string.IsNullOrEmpty(parameters.customParamType) && !string.IsNullOrEmpty(parameters.customParamId)) // valeurs de retour du backend
            {
                paramType = parameters.customParamType;
                paramId = parameters.customParamId;
            }

            NavigationParameters np = new NavigationParameters();
            np.Parameters.Add("FromNotif", true);

            if (paramType == "Report")
            {
                try
                {
                    Report report = await HozintOperations.GetReportsById(paramId);
                    // A missing report is turned into an exception so it shares the home-page
                    // fallback in the catch.
                    if (report == null)
                        throw new Exception();


                    np.Parameters.Add("report", report);

                    ShellViewModel.NavigateToModulePage("DorveNo.Hozint.Views.ReportDetails, DorveNo.Hozint", false, np);
                }
                catch (Exception e)
                {
                    ShellViewModel.NavigateToHome();
                }
            }
            else if (paramType == "TripStartsSoon")
            {
                // The trip id is stored before going home, using the same key as
                // LoadTripStartsSoonFromNotif.
                ShellViewModel.SetApplicationProperty("TripStartsSoon", paramId);
                ShellViewModel.NavigateToHome(); // Specifique UWP
            }
            else
                ShellViewModel.NavigateToHome();
        }


        public static async Task GetEvents(string _cidDos)
        {
            try
            {
                _cidDos = "2018BE221170";
                string date = DateTime.Now.ToString("HH:mm:ss");
                await VehiclesOperations.GetToken("_p_", "");
                // Shown only after GetToken completes. Any exception skips it without notice.
                CrossLocalNotifications.Current.Show("Local notif", "after WSS", 0);

            }
            catch (Exception e) { }
        }

        public void TakeActionAfterPushNotif(NotificationParameters parameters)
        {
            // The dialog is UI work, so it is marshalled to the main thread. Exceptions raised
            // while showing it are swallowed.
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    // The callback passed here awaits RedirectAfterPushNotifClick with mustWait
                    // set to false.
                    ShellViewModel.ShowOkCancelDialog(parameters.Title, parameters.Message, "OK", "Cancel", async () =>
                    {
                        await RedirectAfterPushNotifClick(parameters, false);
                    });

                }
                catch (Exception e) { }
            });
        }

        public async Task RedirectAfterPushNotifClick(NotificationParameters parameters, bool mustWait)
        {
            // Reads the current user's profile, and the check below treats a profile with a
            // non-empty email as logged in.
            LorreVikProfile userProfile = ShellViewModel.GetUser<LorreVikProfile>();
            if (userProfile != null && !string.IsNullOrEmpty(userProfile.Email)) // Is logged yes/no
            {
            }
        }

        public void RaisePushNotificationSubscriptionRequest()
        {
            // The null check avoids a NullReferenceException when nobody has subscribed.
            if (PushNotificationSubscriptionRequested != null)
                PushNotificationSubscriptionRequested(this, null);
        }

        #endregion Overidden Methods
        #endregion Public Methods

        /// <summary>
        ///  Called by the operating system when intercepting a URL. URL registration is declared with a URL scheme in platform projects
        /// </summary>
        /// <param name="uri"></param>
        protected override void OnAppLinkRequestReceived(Uri uri)
        {
            if (uri != null)
            {
                DeepLinkingDTO dlDTO = new DeepLinkingDTO();
                // The text after the first "code=", up to the next "&", becomes the code after URL
                // decoding: "?code=ab12&state=x" yields "ab12".
                var queryParts = uri.Query.Split(new[] { "code=" }, StringSplitOptions.None);
                // A URL without "code=" is ignored, and no event is raised.
                if (queryParts.Length < 2)
                    return;
                var code = Uri.UnescapeDataString(queryParts[1].Split('&')[0]);
                dlDTO.code = code;

                // The DTO is stored in the shared ContextHelper before the event is raised, so it
                // is already in place when handlers run.
                ContextHelper.deepLinking = dlDTO;

                (ShellViewModel as IDeepLinking).RaiseItsMeEvent(true);
            }
        }
    }
}
