/*
 * Base view model that checks the installed app version against version strings from the
 * white-label settings. Below the minimum version it replaces the root page with the onboarding
 * module's start page. Between the minimum and the latest version it recommends an update once per
 * newer version. CheckValidity fetches the settings, picks the platform's strings and calls
 * VersionCompare twice. GetLastVersionCheckProperty and UpdateLastVersionCheckProperty keep the
 * last announced version under "lastVersionCheck", both in memory and in persistent storage. The
 * base class's error hooks are mapped to translated message dialogs.
 */
using MobileFabric;
using MobileFabric.Communication.Classes;
using MobileFabric.Infrastructure.Classes;
using MobileFabric.Infrastructure.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using DorveNo.Common.Enums;
using DorveNo.Common.Interfaces;
using DorveNo.Common.Managers;
using DorveNo.Common.Services;
using Microsoft.Practices.Unity;
using Xamarin.Forms;

namespace DorveNo.Common.Classes
{
    public class MyViewModel : BaseViewModel
    {
        private WhiteLabelIdentifiers _whiteLabelIdentifier;
        
        public MyViewModel(IUnityContainer container, IShellViewModel shellViewModel) : base(container, shellViewModel)
        {
        }

        /// <summary>
        /// Declared async void, so callers cannot await it, and exceptions raised after the first
        /// await, such as a parse failure in VersionCompare, do not reach them.
        /// </summary>
        public async void CheckValidity()
        {
            var resourcesManager = Container.Resolve<WhiteLabelResourcesManager>();
            if (resourcesManager == null)
            {
                return;
            }

            WhiteLabelSettings whiteLabelSettings = (ShellViewModel as IWhiteLabelSettings).WhiteLabelSettings;

            // The identifier's enum name selects which element set the resources manager fetches.
            var obj = resourcesManager.GetElements(_whiteLabelIdentifier.ToString());

            whiteLabelSettings = await obj;

            string lastVersion;
            var versionCheck = DependencyService.Get<IPlatformSpecificUtils>().GetVersionNumber();
            string minimumVersionRequired = null;

            if (Device.OS == TargetPlatform.Android)
            {
                lastVersion = whiteLabelSettings.global.versioning.androidLastVersion;
                minimumVersionRequired = whiteLabelSettings.global.versioning.androidMinimumVersionRequired;
            }
            else if (Device.OS == TargetPlatform.iOS)
            {
                lastVersion = whiteLabelSettings.global.versioning.iOSLastVersion;
                minimumVersionRequired = whiteLabelSettings.global.versioning.iOSMinimalVersionRequired;
            }
            else
            {
                lastVersion = "0";
                minimumVersionRequired = "0";
                versionCheck = "0";
            }

            // Each flag is true when the installed version is at least the given one; see
            // VersionCompare.
            var isLastVersion = VersionCompare(lastVersion, versionCheck);
            var minimumVersionNeeded = VersionCompare(minimumVersionRequired, versionCheck);

            if (!isLastVersion)
            {
                // Below the minimum required version, the root page is replaced rather than a
                // dialog being shown.
                if (!minimumVersionNeeded)
                {
                    // The module is matched by its type's full name; if none is registered,
                    // nothing happens.
                    var onboarding =
                        ShellViewModel.ModulesManager.ModulesInfo.FirstOrDefault(
                            x => x.ModuleType.FullName == "DorveNo.Onboarding.Module");

                    if (onboarding != null)
                    {
                        IAppModule appModuleInstanciated = ShellViewModel.ModulesManager.InstanciateAppModule(onboarding);

                        // Settings must be a Dictionary<string, object> holding a
                        // TertiaryStartPage entry, otherwise the cast or the lookup throws; a
                        // value that is not a Type yields null.
                        var mandatoryPageType = ((Dictionary<string, object>) appModuleInstanciated.Settings)["TertiaryStartPage"] as Type;

                        // Skips the switch when that page type is already current, so repeated
                        // checks do not rebuild the root; the switch runs on the main thread and
                        // clears IsBusy first.
                        if (ShellViewModel.PagesManager?.CurrentPage == null ||
                            ((object) ShellViewModel.PagesManager.CurrentPage).GetType() != mandatoryPageType)
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ShellViewModel.IsBusy = false;
                                ShellViewModel.SetRootPage(mandatoryPageType, true);
                            });
                    }
                }
                else
                {
                    // At or above the minimum but below the latest version, the recommendation
                    // shows only if no version is recorded yet or the recorded one is older than
                    // lastVersion.
                    var lastVersionProperyValue = GetLastVersionCheckProperty();

                    if (string.IsNullOrEmpty(lastVersionProperyValue))
                    {
                        UpdateLastVersionCheckProperty(lastVersion);
                    }
                    else
                    {
                        var lastVersionNeeded =
                            VersionCompare(lastVersion, lastVersionProperyValue);

                        // Example: lastVersion "3.1" with stored "3.0" gives false, so the dialog
                        // shows and "3.1" is recorded; on the next check the stored "3.1" gives
                        // true and no dialog appears.
                        if (!lastVersionNeeded)
                        {
                            UpdateLastVersionCheckProperty(lastVersion);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when actualVersion is at least versionToCompare, comparing dot-separated
        /// integer parts left to right over versionToCompare's parts only; a null or empty argument
        /// also returns true.
        /// </summary>
        private bool VersionCompare(string versionToCompare, string actualVersion)
        {
            if (string.IsNullOrEmpty(versionToCompare) || string.IsNullOrEmpty(actualVersion))
            {
                return true;
            }

            string[] lastVersionArray = versionToCompare.Split('.');
            string[] versionCheckArray = actualVersion.Split('.');

            // Examples: required "2.3" with actual "2.10" is true, since 10 > 3 breaks the loop;
            // "2.3.1" with "2.3" is false, because the actual version runs out of parts; "2.3"
            // with "2.3.5" is true, since extra actual parts are never read.
            for (int i = 0; i < lastVersionArray.Length; i++)
            {
                if (versionCheckArray.Length <= i)
                {
                    return false;
                }

                // int.Parse throws FormatException on any non-numeric part such as "3-beta".
                var attempt = int.Parse(versionCheckArray[i]);
                var expectation = int.Parse(lastVersionArray[i]);

                if (attempt < expectation)
                {
                    return false;
                }

                if (attempt > expectation)
                {
                    break;
                }
            }

            return true;
        }

        /// <summary>
        /// The dialog callback opens the store through IManageApp. Recording the version below does
        /// not depend on that callback, so it happens whatever the user picks. As an async void
        /// method, its caller continues without waiting for the save.
        /// </summary>
        private async void UpdateLastVersionCheckProperty(string newLastVersionCheck)
        {
            var title = TranslatorManager.GetTranslation("Information");
            var message = TranslatorManager.GetTranslation("UpdateRecommended");
            var leftButtonTitle = TranslatorManager.GetTranslation("Download");
            var rightButtonTitle = TranslatorManager.GetTranslation("Ok");

            ShellViewModel.ShowOkCancelDialog(title, message, leftButtonTitle, rightButtonTitle, () =>
            {
                var manager = DependencyService.Get<IManageApp>();
                manager.LoadStore("touringAssist");
            });

            // Saved persistently first, then cached in the application property that
            // GetLastVersionCheckProperty checks before storage.
            await ShellViewModel.SavePersistentPropertyAsync("lastVersionCheck", newLastVersionCheck, false);
            ShellViewModel.SetApplicationProperty("lastVersionCheck", newLastVersionCheck);
        }

        private string GetLastVersionCheckProperty()
        {
            // The cast throws InvalidCastException if a non-string value was stored under this
            // key.
            var lastVersionProperyValue = (string) ShellViewModel.GetApplicationProperty("lastVersionCheck");
            if (string.IsNullOrEmpty(lastVersionProperyValue))
            {
                // Falls back to persistent storage and blocks on .Result until the load finishes;
                // a value that is found is cached in memory, so later calls skip storage.
                var lastVersionProperyValueTaks = ShellViewModel.LoadPersistentPropertyAsync("lastVersionCheck", (string) null);
                if (string.IsNullOrEmpty(lastVersionProperyValueTaks.Result))
                {
                    return null;
                }

                ShellViewModel.SetApplicationProperty("lastVersionCheck", lastVersionProperyValueTaks.Result);
                lastVersionProperyValue = lastVersionProperyValueTaks.Result;
            }

            return lastVersionProperyValue;
        }

        public override void LoadData(NavigationParameters navigationParameters)
        {
        }

        /// <summary>
        /// Service and unhandled exceptions show the same generic retry message; only the
        /// no-connection case has its own text.
        /// </summary>
        public override void ActionNoConnexionException()
        {
            ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Warning"), TranslatorManager.GetTranslation("NoInternetConnectionMessage"), "Ok");
        }

        public override void ActionServiceException(ServiceException ex)
        {
            ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Information"), TranslatorManager.GetTranslation("ErrorTryAgain"), "Ok");
        }

        public override void ActionUnHandledException(Exception ex)
        {
            ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Information"), TranslatorManager.GetTranslation("ErrorTryAgain"), "Ok");
        }
    }
}
