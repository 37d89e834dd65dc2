/*
 * Backs the apps page. The constructor asks the platform's IManageApp service whether three fixed
 * companion apps are installed and counts them. It then builds the page's list from the
 * white-label settings, marks the installed entries, and adds at most one partner app picked from
 * the user's vehicles. The commands launch an installed app or send the user to its store. Partner
 * apps are found by URL scheme on iOS and by package name elsewhere. The installed flags must be
 * set before LoadApps runs, because it reads them to mark list entries.
 */
using MobileFabric.Infrastructure.Interfaces;
using Microsoft.Practices.Unity;
using System.Windows.Input;
using Xamarin.Forms;
using System.Linq;
using System.Collections.Generic;
using System;

using DorveNo.DataTransferObjects.DTO;
using DorveNo.Common.Enums;
using DorveNo.Common.Classes;
using DorveNo.Common.Interfaces;
using DorveNo.Common.Services;
using DorveNo.Common.Converters;
using App = DorveNo.Common.Classes.App;
using Partner = DorveNo.Common.Classes.Partner;

namespace DorveNo.MyApps.ViewModels
{
    public class MainPageViewModel : MyViewModel
    {
        #region defaultConstructor

        public MainPageViewModel(IUnityContainer container, IShellViewModel shellViewModel)
            : base(container, shellViewModel)
        {
            // Each check stores its result in the flag and bumps the count in one step, so
            // NbAppInstalled ends between 0 and 3.
            if (IsAssistInstalled = DependencyService.Get<IManageApp>().IsAppInstalled("touringAssist"))
                NbAppInstalled++;
            if (IsTravelInstalled = DependencyService.Get<IManageApp>().IsAppInstalled("touringTravel"))
                NbAppInstalled++;
            if (IsBellelioInstalled = DependencyService.Get<IManageApp>().IsAppInstalled("bellelio"))
                NbAppInstalled++;

            // The two success-text labels from the white-label settings are converted to strings
            // here and placed around the count in the summary below.
            IWhiteLabelMultiLanguageToStringConverter converter = new IWhiteLabelMultiLanguageToStringConverter();
            string label1 = converter.Convert((ShellViewModel as IWhiteLabelSettings).WhiteLabelSettings.appsPage.successText.label1, null, null, null) as string;
            string label2 = converter.Convert((ShellViewModel as IWhiteLabelSettings).WhiteLabelSettings.appsPage.successText.label2, null, null, null) as string;

            // LoadApps has to run before the summary is built, because ListApps.Count is the
            // summary's denominator.
            LoadApps();

            // The count covers only the three fixed apps, while the total is every configured
            // entry. With two installed and four entries, the text is label1, then 2/4, then
            // label2, joined by single spaces.
            NbAppInstalledToString = label1 + " " + NbAppInstalled + "/" + ListApps.Count + " " + label2;
        }

        #endregion

        #region Properties

        private bool _isAssistInstalled;
        public bool IsAssistInstalled
        {
            get
            {
                return _isAssistInstalled;
            }
            set
            {
                SetField(ref _isAssistInstalled, value);
            }
        }

        private bool _isTravelInstalled;
        public bool IsTravelInstalled
        {
            get
            {
                return _isTravelInstalled;
            }
            set
            {
                SetField(ref _isTravelInstalled, value);
            }
        }

        private bool _isBellelioInstalled;
        public bool IsBellelioInstalled
        {
            get
            {
                return _isBellelioInstalled;
            }
            set
            {
                SetField(ref _isBellelioInstalled, value);
            }
        }

        /// <summary>
        /// Because this is a double, the page's division by 3 gives a fraction rather than an
        /// integer quotient.
        /// </summary>
        private double _nbAppInstalled;
        public double NbAppInstalled
        {
            get
            {
                return _nbAppInstalled;
            }
            set
            {
                SetField(ref _nbAppInstalled, value);
            }
        }

        private string _nbAppInstalledToString;
        public string NbAppInstalledToString
        {
            get
            {
                return _nbAppInstalledToString;
            }
            set
            {
                SetField(ref _nbAppInstalledToString, value);
            }
        }

        private string _title;
        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                SetField(ref _title, value);
            }
        }

        /// <summary>
        /// Set true only when LoadApps adds a partner app, and never reset to false in this class.
        /// </summary>
        private bool _isOtherAppVisible;
        public bool IsOtherAppVisible
        {
            get
            {
                return _isOtherAppVisible;
            }
            set
            {
                SetField(ref _isOtherAppVisible, value);
            }
        }

        private List<App> _listApps;
        public List<App> ListApps
        {
            get
            {
                return _listApps;
            }
            set
            {
                SetField(ref _listApps, value);
            }
        }

        /// <summary>
        /// Holds at most one entry, the partner app built in LoadApps.
        /// </summary>
        private List<App> _listAppsB2B;
        public List<App> ListAppsB2B
        {
            get
            {
                return _listAppsB2B;
            }
            set
            {
                SetField(ref _listAppsB2B, value);
            }
        }

        #endregion

        #region All the Commands

        /// <summary>
        /// Each read of a command property builds a new Command that wraps its handler.
        /// </summary>
        public ICommand GoToPartnerApp
        {
            get { return new Command<App>(GoToPartnerAppExecute); }
        }

        /// <summary>
        /// Finds the partner in the settings by the entry's PartnerId, and a tap with no match does
        /// nothing. An installed app is launched and a missing one opens its store page. On iOS
        /// this uses the URL scheme and the translated App Store URL, elsewhere the package name.
        /// </summary>
        private void GoToPartnerAppExecute(App b2bApp)
        {
            Partner partnerApp = (ShellViewModel as IWhiteLabelSettings).WhiteLabelSettings.b2b.partners.FirstOrDefault(p => p.partnerId == b2bApp.PartnerId);

            if (partnerApp != null)
            {
                if (b2bApp.IsAppInstalled)
                {
                    if (Device.RuntimePlatform == Device.iOS)
                        DependencyService.Get<IManageApp>().LoadOtherApp(partnerApp.urlScheme);
                    else
                        DependencyService.Get<IManageApp>().LoadOtherAppByPackage(partnerApp.packageName);
                }
                else
                {
                    if (Device.RuntimePlatform == Device.iOS)
                        DependencyService.Get<IManageApp>().LoadStoreByUrl(Common.Classes.TranslatorManager.GetTranslationWhiteLabel(partnerApp.urlAppleStore));
                    else
                        DependencyService.Get<IManageApp>().LoadStoreByPackage(partnerApp.packageName);
                }
            }
        }

        public ICommand GoTo
        {
            get { return new Command<string>(GoToExecute); }
        }

        private void GoToExecute(string app)
        {
            // Matching is case-insensitive and by substring, checked in the order assist, travel,
            // bellelio. The first match wins, and a string matching none does nothing. A null
            // argument would throw at ToLower.
            if (app.ToLower().Contains("assist"))
            {
                if (IsAssistInstalled)
                    DependencyService.Get<IManageApp>().LoadOtherApp("touringAssist");
                else
                    DependencyService.Get<IManageApp>().LoadStore("touringAssist");
            }
            else if(app.ToLower().Contains("travel"))
            {
                if (IsTravelInstalled)
                    DependencyService.Get<IManageApp>().LoadOtherApp("touringTravel");
                else
                    DependencyService.Get<IManageApp>().LoadStore("touringTravel");
            }
            else if (app.ToLower().Contains("bellelio"))
            {
                if (IsBellelioInstalled)
                    DependencyService.Get<IManageApp>().LoadOtherApp("bellelio");
                else
                    DependencyService.Get<IManageApp>().LoadStore("bellelio");
            }
        }

        /// <summary>
        /// GoToTravel, GoToAssist and GoToBellelio each handle one fixed app the same way as the
        /// matching branch of GoTo. If its flag says it is installed it is launched, otherwise its
        /// store page opens.
        /// </summary>
        public ICommand GoToTravel
        {
            get { return new Command(GoToTravelExecute); }
        }

        private void GoToTravelExecute()
        {
            if (IsTravelInstalled)
                DependencyService.Get<IManageApp>().LoadOtherApp("touringTravel");
            else
                DependencyService.Get<IManageApp>().LoadStore("touringTravel");
        }

        public ICommand GoToAssist
        {
            get { return new Command(GoToAssistExecute); }
        }

        private void GoToAssistExecute()
        {
            if (IsAssistInstalled)
            {
                DependencyService.Get<IManageApp>().LoadOtherApp("touringAssist");
            }
            else
            {
                DependencyService.Get<IManageApp>().LoadStore("touringAssist");
            }
        }

        public ICommand GoToBellelio
        {
            get { return new Command(GoToBellelioExecute); }
        }

        private void GoToBellelioExecute()
        {
            if (IsBellelioInstalled)
                DependencyService.Get<IManageApp>().LoadOtherApp("bellelio");
            else
                DependencyService.Get<IManageApp>().LoadStore("bellelio");
        }

        public ICommand Cancel
        {
            get { return new Command(CancelExecute); }
        }

        /// <summary>
        /// Returns to the previous page through the shell.
        /// </summary>
        private void CancelExecute()
        {
            ShellViewModel.NavigateToPrevious(true);
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Fills ListApps from the configured apps and ListAppsB2B from the user's partner vehicle.
        /// </summary>
        void LoadApps()
        {
            IWhiteLabelSettings whiteLabelSettings = ShellViewModel as IWhiteLabelSettings;

            IValueConverter converter = new WhiteLabelImageToImageSourceConverter();

            // The new list holds the same App objects as the settings, so setting IsAppInstalled
            // below also changes those objects.
            ListApps = new List<App>(whiteLabelSettings.WhiteLabelSettings.appsPage.apps);

            // For each installed fixed app, only the first entry whose label contains its name,
            // ignoring case, is marked. Any has already confirmed a match, so FirstOrDefault finds
            // one. Entries for apps that are not installed keep whatever flag they already had.
            if (IsAssistInstalled)
                if (ListApps.Any(o => o.label.ToLower().Contains("assist")))
                    ListApps.FirstOrDefault(o => o.label.ToLower().Contains("assist")).IsAppInstalled = true;

            if (IsTravelInstalled)
                if (ListApps.Any(o => o.label.ToLower().Contains("travel")))
                    ListApps.FirstOrDefault(o => o.label.ToLower().Contains("travel")).IsAppInstalled = true;

            if (IsBellelioInstalled)
                if (ListApps.Any(o => o.label.ToLower().Contains("bellelio")))
                    ListApps.FirstOrDefault(o => o.label.ToLower().Contains("bellelio")).IsAppInstalled = true;

            ListAppsB2B = new List<App>();
            // A partner app is added only when there are b2b settings with a partner list, a user
            // profile with vehicles, and a vehicle with a non-zero TbsPartnerId that matches a
            // partner. If any of these is missing, ListAppsB2B stays empty.
            if (whiteLabelSettings != null && whiteLabelSettings.WhiteLabelSettings.b2b != null && whiteLabelSettings.WhiteLabelSettings.b2b.partners != null)
            {
                LorreVikProfile myProfile = ShellViewModel.GetUser<LorreVikProfile>();
                if (myProfile != null && myProfile.VehiclesList != null)
                {
                    // Only the first vehicle with a non-zero partner id counts, and later vehicles
                    // are ignored even if they name other partners.
                    Vehicle vehicle = myProfile.VehiclesList.FirstOrDefault(x => x.TbsPartnerId != 0);
                    if (vehicle != null)
                    {
                        int idVehicle = vehicle.TbsPartnerId;
                        Partner partnerApp = whiteLabelSettings.WhiteLabelSettings.b2b.partners.FirstOrDefault(p => p.partnerId == idVehicle);
                        if (partnerApp != null)
                        {
                            App app = new App();
                            app.icon = partnerApp.appIcon;
                            app.label = Common.Classes.TranslatorManager.GetTranslationWhiteLabel(partnerApp.appLabel);
                            // Installation is checked by URL scheme on iOS and by package name
                            // elsewhere, the same keys GoToPartnerAppExecute later uses to launch
                            // the app.
                            if (Device.RuntimePlatform == Device.iOS)
                                app.IsAppInstalled = DependencyService.Get<IManageApp>().IsAppInstalled(partnerApp.urlScheme);
                            else
                                app.IsAppInstalled = DependencyService.Get<IManageApp>().IsAppInstalledByPackage(partnerApp.packageName);
                            // PartnerId lets GoToPartnerAppExecute find this partner again when
                            // the entry is tapped.
                            app.PartnerId = partnerApp.partnerId;

                            ListAppsB2B.Add(app);
                            IsOtherAppVisible = true;
                        }
                    }
                }
            }
        } 

        #endregion

        #region overrides

        /// <summary>
        /// Does nothing, since all page data is loaded in the constructor.
        /// </summary>
        public override void LoadData(MobileFabric.Infrastructure.Classes.NavigationParameters navigationParameters)
        {
        }

        //when there is an Exception
        public override async void ActionNoConnexionException()
        {
            // Each handler shows a translated message. Because the handler is async void, its
            // caller does not wait for the dialog.
            await ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Warning"), TranslatorManager.GetTranslation("NoInternetConnectionMessage"), "Ok");
        }

        /// <summary>
        /// Service errors and unhandled exceptions show the same generic try-again message.
        /// </summary>
        public override async void ActionServiceException(MobileFabric.Communication.Classes.ServiceException ex)
        {
            await ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Information"), TranslatorManager.GetTranslation("ErrorTryAgain"), "Ok");
        }

        public override async void ActionUnHandledException(Exception ex)
        {
            await ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Information"), TranslatorManager.GetTranslation("ErrorTryAgain"), "Ok");
        }
        #endregion

    }
}
