/*
 * Decides the app's first page at startup from persisted state. The constructor records a
 * push-notification target, and `Run` passes control to `InitializeShell`, which picks a flow by
 * application identifier: 0 runs `GenerateGuid` and `LoadAssist`, 1 runs `LoadTravel`. Both flows
 * copy stored values into application properties and read the cached profile through
 * `LoadProfile`. They then open home if the user is logged in, or the onboarding module's start
 * page if not. When the shell implements `IWhiteLabelSettings` and its resources are not ready,
 * `LoadingResources` becomes the root page, and a `ResourcesReady` handler that removes itself
 * finishes the navigation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Practices.Unity;
using MobileFabric.Infrastructure.Classes;
using MobileFabric.Infrastructure.Interfaces;
using DorveNo.Common.Classes;
using DorveNo.Common.Enums;
using DorveNo.Common.Settings;
using DorveNo.Common.Interfaces;
using DorveNo.DataTransferObjects.DTO;
using DorveNo.DataTransferObjects.DTO.TrackAndTrace;
using DorveNo.Operations.Hozint;
using DorveNo.Operations.Profile;
using DorveNo.ViewModels;
using DorveNo.Views;

namespace DorveNo
{
    public class Bootstrapper
    {
        private IUnityContainer _container { get; set; }

        public static ModulesManager ModulesManager { get; set; }

        /// <summary>
        /// True only when the constructor received both a non-empty custom type and a non-empty id;
        /// `LoadTravel` is the only reader of this and the two fields below.
        /// </summary>
        private bool _fromNotif { get; set; }

        private string _paramType { get; set; }

        private string _paramId { get; set; }

        public Bootstrapper(PushNotificationParameters parameters, IUnityContainer container)
        {
            // If either value is null or empty, all three fields keep their defaults (false and
            // null), and startup behaves as if no notification had arrived.
            if (parameters != null && !string.IsNullOrEmpty(parameters.customParamType) && !string.IsNullOrEmpty(parameters.customParamId))
            {
                _fromNotif = true;
                _paramType = parameters.customParamType;
                _paramId = parameters.customParamId;
            }

            _container = container;
        }

        public void Run(WhiteLabelIdentifiers whiteLabelIdentifier)
        {
            InitializeShell();
        }

        private void InitializeShell()
        {
            // Identifier 0 selects the assist flow and 1 the travel flow; any other value leaves
            // the root page unset by this class.
            if (MobileFabricApplication.ShellViewModel.GetApplicationIdentifier() == 0)
            {
                // `GenerateGuid` is async void and is not awaited, so it runs only up to its first
                // await before `LoadAssist` starts.
                GenerateGuid();
                LoadAssist();
                return;
            }

            if (MobileFabricApplication.ShellViewModel.GetApplicationIdentifier() == 1)
            {
                LoadTravel();
            }
        }

        private void LoadTravel()
        {
            string token = MobileFabricApplication.ShellViewModel.GetUserToken(true);

            // The stored value is read as object and cast only when present; a missing key becomes
            // false.
            object tutorial = MobileFabricApplication.ShellViewModel.LoadPersistentPropertyAsync<object>("Tutorial", null, false).Result;
            MobileFabricApplication.ShellViewModel.SetApplicationProperty("Tutorial", tutorial != null ? (bool)tutorial : false);

            object tutorial1 = MobileFabricApplication.ShellViewModel.LoadPersistentPropertyAsync<object>("Tutorial1", null, false).Result;
            MobileFabricApplication.ShellViewModel.SetApplicationProperty("Tutorial1", tutorial1 != null ? (bool)tutorial1 : false);

            // Passing true makes `LoadProfile` start a background server refresh when the token is
            // non-empty.
            LorreVikProfile profile = LoadProfile(token, true);

            // A stored choice always wins. With no stored value, a non-English language defaults
            // to false, while English defaults to true and also persists true in the background,
            // so the next launch takes the first branch.
            object hasAcceptReports = MobileFabricApplication.ShellViewModel.LoadPersistentPropertyAsync<object>("HasAcceptHozintReports", null, false).Result;
            if (hasAcceptReports != null)
            {
                MobileFabricApplication.ShellViewModel.SetApplicationProperty("HasAcceptHozintReports", (bool)hasAcceptReports);
            }
            else if (TranslatorManager.GetLanguage() != (int)Languages.en)
            {
                MobileFabricApplication.ShellViewModel.SetApplicationProperty("HasAcceptHozintReports", false);
            }
            else
            {
                MobileFabricApplication.ShellViewModel.SetApplicationProperty("HasAcceptHozintReports", true);
                Task.Run(() =>
                {
                    MobileFabricApplication.ShellViewModel.SavePersistentPropertyAsync("HasAcceptHozintReports", true, false);
                });
            }

            (MobileFabricApplication.ShellViewModel as MyShellViewModel).LoadTravelAppContent(true, true);

            // Login needs both the cached profile and a non-empty token. The profile is the cached
            // copy, not the result of the refresh started by `LoadProfile`, which may finish
            // later.
            bool isLoggedIn = profile != null && !string.IsNullOrEmpty(token);
            if (isLoggedIn)
            {
                MobileFabricApplication.ShellViewModel.SetUserToken(token, true);
            }

            // Users who are not logged in go to onboarding, and any notification target is
            // ignored.
            if (!isLoggedIn)
            {
                MobileFabricApplication.ShellViewModel.SetApplicationProperty("IsLoggedIn", false);
                var onboardingModule = _container.Resolve(typeof(Onboarding.Module)) as IAppModule;
                MobileFabricApplication.ShellViewModel.SetRootPage(onboardingModule.StartPage, true);
                return;
            }

            MobileFabricApplication.ShellViewModel.SetApplicationProperty("IsLoggedIn", true);

            if (!_fromNotif)
            {
                NavigateToHomeWhenResourcesReady();
                return;
            }

            var navigationParameters = new NavigationParameters();
            // Every notification route passes this flag to the page it opens.
            navigationParameters.Parameters.Add("FromNotif", true);

            // The report is fetched synchronously. A null result is thrown into the catch, so both
            // an unknown id and a failed fetch fall back to home.
            if (_paramType == "Report")
            {
                try
                {
                    var report = HozintOperations.GetReportsById(_paramId).Result;
                    if (report == null)
                    {
                        throw new Exception();
                    }

                    navigationParameters.Parameters.Add("report", report);
                    // The target page is named by an assembly-qualified type string, not by a type
                    // reference.
                    MobileFabricApplication.ShellViewModel.NavigateToModulePage("DorveNo.Hozint.Views.ReportDetails, DorveNo.Hozint", false, navigationParameters, true);
                }
                catch (Exception)
                {
                    NavigateToHomeWhenResourcesReady();
                }
            }
            else
            {
                // Only "TripStartsSoon" stores its id, as an application property. Any other type
                // goes straight home.
                if (_paramType == "TripStartsSoon")
                {
                    MobileFabricApplication.ShellViewModel.SetApplicationProperty("TripStartsSoon", _paramId);
                }

                NavigateToHomeWhenResourcesReady();
            }
        }

        /// <summary>
        /// The menu of home reads the branding: until it is loaded the loading page shows, as in LoadAssist.
        /// </summary>
        private void NavigateToHomeWhenResourcesReady()
        {
            // A shell that does not implement `IWhiteLabelSettings` counts as ready.
            var whiteLabelSettings = MobileFabricApplication.ShellViewModel as IWhiteLabelSettings;
            if (whiteLabelSettings == null || whiteLabelSettings.AreResourcesReady)
            {
                MobileFabricApplication.ShellViewModel.NavigateToHome();
                return;
            }

            MobileFabricApplication.ShellViewModel.SetRootPage(typeof(LoadingResources), true);
            // The handler unsubscribes itself on its first call, so home is opened once per
            // subscription.
            whiteLabelSettings.ResourcesReady += ShellViewModel_ResourcesReadyLoggedin;
        }

        /// <summary>
        /// Creates a pre-user GUID only when no GUID is stored and none of the four step keys
        /// exists. For example, if a stored "ConsentStepKey" is found, no GUID is made. Once a GUID
        /// is saved, later launches return at the first check.
        /// </summary>
        private async void GenerateGuid()
        {
            string preUserGuid = await MobileFabricApplication.ShellViewModel.LoadPersistentPropertyAsync<string>("PreUserGuidKey", null, false);
            if (preUserGuid != null)
            {
                return;
            }

            // These four reads are synchronous and run after the awaited GUID read.
            string consentStep = MobileFabricApplication.ShellViewModel.LoadPersistentProperty<string>("ConsentStepKey", null);
            string phoneNumberVerifiedStep = MobileFabricApplication.ShellViewModel.LoadPersistentProperty<string>("PhoneNumberVerifiedStepKey", null);
            string cancelBeforeSavingStep = MobileFabricApplication.ShellViewModel.LoadPersistentProperty<string>("CancelBeforeSavingStepKey", null);
            string profileCreatedStep = MobileFabricApplication.ShellViewModel.LoadPersistentProperty<string>("ProfileCreatedStepKey", null);

            if (consentStep == null && phoneNumberVerifiedStep == null && cancelBeforeSavingStep == null && profileCreatedStep == null)
            {
                preUserGuid = Guid.NewGuid().ToString();
                MobileFabricApplication.ShellViewModel.SavePersistentProperty("PreUserGuidKey", preUserGuid);
            }
        }

        private void LoadAssist()
        {
            // This stored value is replaced later from the profile's `Deaf_Mute` when the user is
            // logged in.
            bool isDeafMute = MobileFabricApplication.ShellViewModel.LoadPersistentProperty<bool>("IsDeafMute", false);
            MobileFabricApplication.ShellViewModel.SetApplicationProperty("IsDeafMute", isDeafMute);

            bool tutorial = MobileFabricApplication.ShellViewModel.LoadPersistentPropertyAsync<bool>("Tutorial", false, false).Result;
            MobileFabricApplication.ShellViewModel.SetApplicationProperty("Tutorial", tutorial);

            bool tutorial1 = MobileFabricApplication.ShellViewModel.LoadPersistentPropertyAsync<bool>("Tutorial1", false, false).Result;
            MobileFabricApplication.ShellViewModel.SetApplicationProperty("Tutorial1", tutorial1);

            // A missing list becomes an empty one, so this property holds a list after this line.
            List<EventLabels> eventLabels = MobileFabricApplication.ShellViewModel.LoadPersistentPropertyAsync<List<EventLabels>>("EventLabelsKey", null, false).Result ?? new List<EventLabels>();
            MobileFabricApplication.ShellViewModel.SetApplicationProperty("EventLabelsKey", eventLabels);
            // Reset to false on every assist launch.
            MobileFabricApplication.ShellViewModel.SetApplicationProperty("EventAlreadyadded", false);

            string token = MobileFabricApplication.ShellViewModel.GetUserToken(true);

            // `IsTTActive` is set to true only when "cidDos" is stored; otherwise this method
            // leaves it unset.
            string cidDos = MobileFabricApplication.ShellViewModel.LoadPersistentPropertyAsync<string>("cidDos", null, false).Result;
            if (cidDos != null)
            {
                MobileFabricApplication.ShellViewModel.SetApplicationProperty("cidDos", cidDos);
                MobileFabricApplication.ShellViewModel.SetApplicationProperty("IsTTActive", true);
            }

            int languageServices = MobileFabricApplication.ShellViewModel.LoadPersistentPropertyAsync<int>("LanguageServices", 0, false).Result;
            MobileFabricApplication.ShellViewModel.SetApplicationProperty("LanguageServices", languageServices);

            // Passing false skips the server refresh; `LoadProfile` instead sets the
            // "UpdateProfile" property to true.
            LorreVikProfile profile = LoadProfile(token, false);
            bool isLoggedIn = false;

            // The stored service values are copied only for a logged-in user, and each one only
            // when it is stored.
            if (profile != null && !string.IsNullOrEmpty(token))
            {
                string synevelToken = MobileFabricApplication.ShellViewModel.LoadPersistentPropertyAsync<string>("SynevelToken", null, false).Result;
                if (synevelToken != null)
                {
                    MobileFabricApplication.ShellViewModel.SetApplicationProperty("SynevelToken", synevelToken);
                }

                string dongleImei = MobileFabricApplication.ShellViewModel.LoadPersistentPropertyAsync<string>("DongleImei", null, false).Result;
                if (dongleImei != null)
                {
                    MobileFabricApplication.ShellViewModel.SetApplicationProperty("DongleImei", dongleImei);
                }

                List<Dealer> dealers = MobileFabricApplication.ShellViewModel.LoadPersistentPropertyAsync<List<Dealer>>("Dealers", null, false).Result;
                if (dealers != null)
                {
                    MobileFabricApplication.ShellViewModel.SetApplicationProperty("Dealers", dealers);
                }

                string synevelEmail = MobileFabricApplication.ShellViewModel.LoadPersistentPropertyAsync<string>("SyneVelEmail", null, false).Result;
                if (synevelEmail != null)
                {
                    MobileFabricApplication.ShellViewModel.SetApplicationProperty("SyneVelEmail", synevelEmail);
                }

                isLoggedIn = true;

                var vehicles = new List<Vehicle>();
                // A null `Vehicles` is treated as empty. Each stored vehicle is wrapped in a
                // `Vehicle`, and the new list replaces `VehiclesList`.
                foreach (VehicleToStore vehicleToStore in profile.Vehicles ?? new List<VehicleToStore>())
                {
                    vehicles.Add(new Vehicle(vehicleToStore));
                }
                profile.VehiclesList = vehicles;

                MobileFabricApplication.ShellViewModel.SetUser(profile);
                // A `Deaf_Mute` value of 1 gives true; any other value gives false.
                MobileFabricApplication.ShellViewModel.SetApplicationProperty("IsDeafMute", profile.Deaf_Mute == 1);
                MobileFabricApplication.ShellViewModel.SetUserToken(token, true);
            }

            var whiteLabelSettings = MobileFabricApplication.ShellViewModel as IWhiteLabelSettings;
            bool resourcesReady = whiteLabelSettings == null || whiteLabelSettings.AreResourcesReady;

            // There are four outcomes: logged in and ready opens home; logged in and not ready
            // shows loading and waits on the logged-in handler; logged out and ready opens
            // onboarding; logged out and not ready shows loading and waits on the logged-out
            // handler. "IsLoggedIn" is set only when the final page is chosen.
            if (isLoggedIn)
            {
                if (resourcesReady)
                {
                    MobileFabricApplication.ShellViewModel.SetApplicationProperty("IsLoggedIn", true);
                    MobileFabricApplication.ShellViewModel.NavigateToHome();
                    return;
                }

                MobileFabricApplication.ShellViewModel.SetRootPage(typeof(LoadingResources), true);
                // `whiteLabelSettings` is non-null here, because `resourcesReady` can be false
                // only when the cast succeeded.
                whiteLabelSettings.ResourcesReady += ShellViewModel_ResourcesReadyLoggedin;
                return;
            }

            if (resourcesReady)
            {
                MobileFabricApplication.ShellViewModel.SetApplicationProperty("IsLoggedIn", false);
                var onboardingModule = _container.Resolve(typeof(Onboarding.Module)) as IAppModule;
                MobileFabricApplication.ShellViewModel.SetRootPage(onboardingModule.StartPage, true);
                return;
            }

            MobileFabricApplication.ShellViewModel.SetRootPage(typeof(LoadingResources), true);
            whiteLabelSettings.ResourcesReady += ShellViewModel_ResourcesReadyNotLoggedin;
        }

        /// <summary>
        /// Detaches itself before navigating, so a later `ResourcesReady` raise does not navigate
        /// again through this subscription.
        /// </summary>
        private void ShellViewModel_ResourcesReadyLoggedin(object sender, EventArgs e)
        {
            (MobileFabricApplication.ShellViewModel as IWhiteLabelSettings).ResourcesReady -= ShellViewModel_ResourcesReadyLoggedin;
            MobileFabricApplication.ShellViewModel.SetApplicationProperty("IsLoggedIn", true);
            MobileFabricApplication.ShellViewModel.NavigateToHome();
        }

        private void ShellViewModel_ResourcesReadyNotLoggedin(object sender, EventArgs e)
        {
            (MobileFabricApplication.ShellViewModel as IWhiteLabelSettings).ResourcesReady -= ShellViewModel_ResourcesReadyNotLoggedin;
            MobileFabricApplication.ShellViewModel.SetApplicationProperty("IsLoggedIn", false);
            var onboardingModule = _container.Resolve(typeof(Onboarding.Module)) as IAppModule;
            MobileFabricApplication.ShellViewModel.SetRootPage(onboardingModule.StartPage, true);
        }

        /// <summary>
        /// Passes the cached profile to `SetUser` even when it is null, and applies its language
        /// and tester flag. It then either starts the refresh or sets "UpdateProfile". The return
        /// value is always the cached copy.
        /// </summary>
        private LorreVikProfile LoadProfile(string token, bool updateProfile = true)
        {
            LorreVikProfile profile = MobileFabricApplication.ShellViewModel.LoadPersistentPropertyAsync<LorreVikProfile>("LorreVikProfile", null, false).Result;
            MobileFabricApplication.ShellViewModel.SetUser(profile);

            if (profile != null)
            {
                ChangeLanguage(profile.LanguageId);
                MobileFabricApplication.ShellViewModel.SetApplicationProperty("IsTester", profile.IsTester);
            }

            if (!string.IsNullOrEmpty(token) && updateProfile)
            {
                UpdateProfile(token);
            }
            else
            {
                MobileFabricApplication.ShellViewModel.SetApplicationProperty("UpdateProfile", true);
            }

            return profile;
        }

        /// <summary>
        /// Fetches the profile from the server. On a non-null result it replaces the user, tester
        /// flag and language, and saves the token again. Any exception ends the refresh and leaves
        /// the cached values in place.
        /// </summary>
        private async void UpdateProfile(string token)
        {
            try
            {
                LorreVikProfile profile = await ProfileOperations.GetProfile(token);
                if (profile != null && !string.IsNullOrEmpty(token))
                {
                    MobileFabricApplication.ShellViewModel.SetUser(profile);
                    MobileFabricApplication.ShellViewModel.SetApplicationProperty("IsTester", profile.IsTester);
                    ChangeLanguage(profile.LanguageId);
                    profile.Phones.FirstOrDefault();
                    MobileFabricApplication.ShellViewModel.SetUserToken(token, true);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Maps "en" to 0, "nl" to 1 and "fr" to 2; any other string, including null, changes
        /// nothing.
        /// </summary>
        private void ChangeLanguage(string preferredLanguageEnum)
        {
            if (preferredLanguageEnum == "en")
            {
                TranslatorManager.ChangeLanguage(0, MobileFabricApplication.ShellViewModel);
                return;
            }

            if (preferredLanguageEnum == "nl")
            {
                TranslatorManager.ChangeLanguage(1, MobileFabricApplication.ShellViewModel);
                return;
            }

            if (preferredLanguageEnum == "fr")
            {
                TranslatorManager.ChangeLanguage(2, MobileFabricApplication.ShellViewModel);
            }
        }

        /// <summary>
        /// Passes the number through to `TranslatorManager` unchanged.
        /// </summary>
        private void ChangeLanguage(int preferredLanguageEnum)
        {
            TranslatorManager.ChangeLanguage(preferredLanguageEnum, MobileFabricApplication.ShellViewModel);
        }
    }
}
