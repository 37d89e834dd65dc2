/*
 * Builds and drives the app's side menu. The constructor reads the app version, builds the menu
 * from the loaded app modules (filtered by the white-label settings and the current user), then
 * preselects the first entry without navigating. Later assignments to MenuSelected run
 * SelectItemCommandExecute, which picks the page to open and closes the master-detail flyout. The
 * _loading flag is the state they share: code that must change the selection without navigating
 * sets it around the assignment, as the constructor, TermsClickExecute and ProfileExecute do.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using MobileFabric.Communication.Classes;
using MobileFabric.Infrastructure.Classes;
using MobileFabric.Infrastructure.Interfaces;
using Microsoft.Practices.Unity;
using DorveNo.Common.Interfaces;
using DorveNo.Common.Classes;
using DorveNo.Common.Enums;
using DorveNo.DataTransferObjects.DTO;
using DorveNo.Common.Services;
using DorveNo.Common.Converters;

namespace DorveNo.ViewModels
{
    //Sliding Menu of the application
    public class SlidingMenuViewModel : BaseViewModel
    {
        #region Attributes

        /// <summary>
        /// While true, assigning MenuSelected only stores the value and skips navigation; each
        /// place in this class that sets it to true resets it to false right after the assignment.
        /// </summary>
        public bool _loading;
        private ObservableCollection<MenuItem> _menuList;
        private MenuItem _menuTerms;
        private MenuItem _menuSelected;
        private string _versionumber;
        private string _myProfileTitle;

        #endregion

        #region Properties
        public ObservableCollection<MenuItem> MenuList
        {
            get { return _menuList; }
            set { SetField(ref _menuList, value); }
        }

        public MenuItem MenuTerms
        {
            get { return _menuTerms; }
            set { SetField(ref _menuTerms, value); }
        }

        public MenuItem MenuSelected
        {
            get { return _menuSelected; }
            set
            {
                // Null and the item that is already selected are ignored, so selecting the current
                // entry again does not navigate a second time.
                if (value != null && value != _menuSelected)
                {
                    SetField(ref _menuSelected, value);
                    if (!_loading)
                        SelectItemCommandExecute(_menuSelected);
                }
            }
        }

        public string Versionumber
        {
            get { return _versionumber; }
            set { SetField(ref _versionumber, value); }
        }

        public string MyProfileTitle
        {
            get { return _myProfileTitle; }
            set { SetField(ref _myProfileTitle, value); }
        }

        #endregion

        #region Commands
        public ICommand TermsClickCommand
        {
            get { return new Command(TermsClickExecute); }
        }

        public ICommand ProfileCommand
        {
            get { return new Command(ProfileExecute); }
        }

        #endregion

        #region Constructor
        public SlidingMenuViewModel(IUnityContainer container, IShellViewModel shellViewModel, ModulesManager modulesManager) : base(container, shellViewModel)
        {
            Title = "My menu";

            Versionumber = DependencyService.Get<IPlatformSpecificUtils>().GetVersion();

            //add list
            SetMenuList();

            //select homepage
            _loading = true;
            // SetMenuList leaves MenuList non-null, either the built list or an empty one from its
            // catch. When it is empty, a blank MenuItem is selected so MenuSelected is not null
            // afterwards; _loading keeps this startup selection from navigating.
            MenuSelected = MenuList.FirstOrDefault() ?? new MenuItem();
            _loading = false;

            // IsLoggedInLight only reads the stored IsLoggedIn property. An anonymous user sees
            // the translated label of the first white-label menu item as profile title, a
            // logged-in one sees the first name.
            if (!IsLoggedInLight())
            {
                MyProfileTitle = TranslatorManager.GetTranslationWhiteLabel((ShellViewModel as IWhiteLabelSettings).WhiteLabelSettings.menuItems[0].label);
            }
            else
            {
                LorreVikProfile userContext = ShellViewModel.GetUser<LorreVikProfile>();
                MyProfileTitle = userContext.FirstName;
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Instantiates every module and keeps those that a white-label menu item lists by moduleId
        /// with isToLoadInMenu, plus adminSettings on the MasterApp white label; per-title user
        /// checks can still drop a kept module. It then appends the optional RateApp entry, sorts
        /// by order and builds MenuTerms. Any exception is swallowed, leaving MenuList as it was or
        /// empty.
        /// </summary>
        private void SetMenuList()
        {
            try
            {
                var menuList = new List<MenuItem>();
                var WLSVM = ShellViewModel as IWhiteLabelSettings;

                foreach (var moduleInfo in ShellViewModel.ModulesManager.ModulesInfo)
                {
                    var module = ShellViewModel.ModulesManager.InstanciateAppModule(moduleInfo) as AppModule;

                    if (WLSVM.WhiteLabelSettings.menuItems.Any(mItem => (mItem.moduleId == module.Title && mItem.isToLoadInMenu)) || ((ShellViewModel as IWhiteLabelSettings).WhiteLabelIdentifier == Common.Enums.WhiteLabelIdentifiers.MasterApp && module.Title == "adminSettings" ))
                    {
                        if(module.Title == "userFeedback")
                        {
                            var userContext = ShellViewModel.GetUser<DorveNo.DataTransferObjects.DTO.LorreVikProfile>();
                            // userFeedback is shown only to a profile flagged as tester; with no
                            // profile it is skipped.
                            if(userContext == null || userContext.IsTester == false)
                                continue;
                        }

                        if (module.Title == "FlyZen")
                        {
                            var userContext = ShellViewModel.GetUser<DorveNo.DataTransferObjects.DTO.LorreVikProfile>();
                        }

                        ///Display the module incidentID for testers
                        if (module.Title == "enterIncidentID")
                        {
                            var userContext = ShellViewModel.GetUser<DorveNo.DataTransferObjects.DTO.LorreVikProfile>();
                            // Same tester-only rule as userFeedback.
                            if (userContext == null || userContext.IsTester == false)
                                continue;
                        }

                        if (module.Title == "adminSettings")
                        {
                            var userContext = ShellViewModel.GetUser<DorveNo.DataTransferObjects.DTO.LorreVikProfile>();
                            // adminSettings additionally requires a profile whose Skins is set.
                            if(userContext == null || userContext.Skins == null)
                                continue;
                        }

                        // The SYNEVEL entry also depends on the ConnectMyCar option being enabled.
                        if (module.Title == "SYNEVEL" && !WLSVM.WhiteLabelSettings.global.options.ConnectMyCar)
                            continue;

                        // The filter above guarantees a match here except for adminSettings kept
                        // through the MasterApp rule. In that case the normal icon falls back to
                        // the module's ImageNotSelected setting instead of the item's x3 icon; the
                        // selected icon always comes from ImageSelected.
                        var menuItem = WLSVM.WhiteLabelSettings.menuItems.FirstOrDefault(x => x.moduleId == module.Title);

                        //Assign the same images for all applications
                        var iconSource = menuItem == null ? module.Settings.FirstOrDefault(o => o.Key == "ImageNotSelected").Value.ToString() : menuItem.icon.x3;
                        var iconSelectedSource = module.Settings.FirstOrDefault(o => o.Key == "ImageSelected").Value.ToString();

                        var order = 10000; //By default send all modules w/o an order at the end of the list

                        // The setting counts only when its value is an int; a missing or non-int
                        // value keeps 10000. Example: Order 3 sorts before RateApp (17), while a
                        // module without Order goes after it.
                        var nullableOrder = module.Settings.FirstOrDefault(o => o.Key == "Order").Value as int?;

                        if (nullableOrder.HasValue)
                        {
                            order = nullableOrder.Value;
                        }


                        // pageTitle is the translated module title; SelectItemCommandExecute
                        // compares pageTitle with "RateApp", so only the RateApp entry may carry
                        // that value.
                        var MenuItem = new MenuItem()
                        {
                            Module = module,
                            image = iconSource,
                            image_selected = iconSelectedSource,
                            pageTitle = TranslatorManager.GetTranslation(module.Title),
                            order = order,
                        };

                        //Set title
                        if (ShellViewModel.GetApplicationIdentifier() == (int)ApplicationIdentifiers.Touring)
                        {
                            // The Touring application always uses the translated module title.
                            MenuItem.title = TranslatorManager.GetTranslation(module.Title);
                        }
                        else
                        {
                            // Other applications prefer the translated white-label label of the
                            // matching item and fall back to pageTitle when no item matches.
                            var whitelabelItem = WLSVM.WhiteLabelSettings.menuItems.FirstOrDefault(x => x.moduleId == module.Title);

                            if (whitelabelItem != null)
                            {
                                MenuItem.title = TranslatorManager.GetTranslationWhiteLabel(whitelabelItem.label);
                            }
                            else
                            {
                                MenuItem.title = MenuItem.pageTitle;
                            }
                        }

                        // Only a bool setting changes NeedToBeLoggedIn; otherwise it stays false
                        // and the entry opens for anonymous users too.
                        var needTobeLoggedIn = module.Settings.FirstOrDefault(o => o.Key == "NeedToBeLoggedIn").Value as bool?;

                        if (needTobeLoggedIn.HasValue)
                        {
                            MenuItem.NeedToBeLoggedIn = needTobeLoggedIn.Value;
                        }

                        menuList.Add(MenuItem);
                    }
                }

                //Add Rate the App
                var converter = new WhiteLabelImageToImageSourceConverter();
                // RateApp is not a module. It is added only when the white label lists it with
                // isToLoadInMenu, with a fixed order of 17 and no Module, which is why
                // SelectItemCommandExecute handles it before reading Module.
                var rateApp = WLSVM.WhiteLabelSettings.menuItems.FirstOrDefault(x => x.moduleId == "RateApp");

                if (rateApp != null && rateApp.isToLoadInMenu)
                {
                    var rateAppMenuItem = new MenuItem()
                    {
                        image = converter.Convert(WLSVM.WhiteLabelSettings.menuItems.FirstOrDefault(x => x.moduleId == "RateApp").icon, null, null, null) as ImageSource,
                        image_selected = converter.Convert(WLSVM.WhiteLabelSettings.menuItems.FirstOrDefault(x => x.moduleId == "RateApp").iconSelected, null, null, null) as ImageSource,
                        title = TranslatorManager.GetTranslationWhiteLabel(WLSVM.WhiteLabelSettings.menuItems.FirstOrDefault(x => x.moduleId == "RateApp").label),
                        pageTitle = "RateApp",
                        order = 17,
                    };

                    menuList.Add(rateAppMenuItem);
                }

                foreach(MenuItem item in menuList)
                {
                    // Every entry, RateApp included, gets this view model as parent.
                    item.ParentViewModel = this;
                }

                // OrderBy is a stable sort. Entries with equal order keep the module enumeration
                // order, so all modules defaulting to 10000 stay in ModulesInfo order at the end.
                MenuList = new ObservableCollection<MenuItem>(menuList.OrderBy(o => o.order));

                // Touring uses bundled image files and a translated key. Other applications build
                // the entry from the TermsAndConditions white-label item inside a main-thread
                // callback, so MenuTerms may still be null when the constructor continues.
                // Exceptions thrown inside that callback are not caught by the catch below.
                if (ShellViewModel.GetApplicationIdentifier() == (int)ApplicationIdentifiers.Touring)
                {
                    MenuTerms = new MenuItem()
                    {
                        image = "TermsIcon_white.png",
                        image_selected = "TermsIcon_yellow.png",
                        title = TranslatorManager.GetTranslation("TermsAndConditions"),
                        pageTitle = "Terms"
                    };
                }
                else
                {
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                    {
                        MenuTerms = new MenuItem()
                        {
                            image = converter.Convert(WLSVM.WhiteLabelSettings.menuItems.FirstOrDefault(x => x.moduleId == "TermsAndConditions").icon, null, null, null) as ImageSource,
                            image_selected = converter.Convert(WLSVM.WhiteLabelSettings.menuItems.FirstOrDefault(x => x.moduleId == "TermsAndConditions").iconSelected, null, null, null) as ImageSource,
                            title = TranslatorManager.GetTranslationWhiteLabel(WLSVM.WhiteLabelSettings.menuItems.FirstOrDefault(x => x.moduleId == "TermsAndConditions").label),
                            pageTitle = "Terms"
                        };
                    });
                }
            }
            catch(Exception)
            {
                // Keeps any list assigned before the failure; an exception before the assignment
                // leaves an empty list.
                if (MenuList == null)
                    MenuList = new ObservableCollection<MenuItem>();
            }
        }

        /// <summary>
        /// Marks Terms as selected under _loading so the setter does not run
        /// SelectItemCommandExecute, then opens the Terms page directly and closes the flyout. If
        /// MenuTerms is still null, the setter ignores it and the previous selection stays.
        /// </summary>
        private void TermsClickExecute()
        {
            _loading = true;
            MenuSelected = MenuTerms;
            _loading = false;
            ShellViewModel.NavigateToModulePage("DorveNo.Terms.Views.MainPage, DorveNo.Terms", false);
            ShellViewModel.PagesManager.MasterDetailPage.IsPresented = false;      
        }

        /// <summary>
        /// Check order matters. The login gate returns silently, leaving the entry selected with
        /// nothing opened. RateApp is handled before any Module access because it has no Module. It
        /// opens the store review with the white-label iOS id and Android package name, then
        /// returns home.
        /// </summary>
        private void SelectItemCommandExecute(MenuItem module)
        {
            if (module.NeedToBeLoggedIn && !ShellViewModel.IsLoggedIn())
            { return; }
            if (module.pageTitle == "RateApp")
            {
                var WLSVM = ShellViewModel as IWhiteLabelSettings;
                DependencyService.Get<IManageApp>().LoadStoreReview(WLSVM.WhiteLabelSettings.global.application.iOSId, WLSVM.WhiteLabelSettings.global.application.androidPackageName);
                ShellViewModel.NavigateToHome();
                return;
            }
            // Homepage opens the track-and-trace tabbed page instead, but only when the IsTTActive
            // property holds a bool true.
            if (module.Module.Title == "Homepage" && ShellViewModel.ApplicationProperties.ContainsKey("IsTTActive"))
            {
                var isttactive = ShellViewModel.GetApplicationProperty("IsTTActive") as bool?;
                if (isttactive.HasValue && isttactive.Value)
                {
                    ShellViewModel.NavigateToModuleDetailPage("DorveNo.TrackAndTrace.Views.MainTabbedPage, DorveNo.TrackAndTrace");
                    return;
                }
            }
            if (module.Module.Title == "SYNEVEL")
            {
                // A profile without SynevelUuid opens the start page with DisplayExplainMessage so
                // it shows its explanation; with a uuid, the flow falls through to the normal
                // start page below.
                var profile = ShellViewModel.GetUser<LorreVikProfile>();

                // A profile without SynevelUuid opens the SYNEVEL start page with DisplayExplainMessage so
                // it shows its explanation.
                if (String.IsNullOrEmpty(profile.SynevelUuid))
                {
                    NavigationParameters navigationParameters = new NavigationParameters();
                    navigationParameters.Parameters.Add("DisplayExplainMessage", true);
                    ShellViewModel.NavigateToPage(module.Module.StartPage, false, navigationParameters);
                    ShellViewModel.PagesManager.MasterDetailPage.IsPresented = false;
                    return;
                }
            }
            // enterIncidentID opens the module's secondary start page; every other module opens
            // its StartPage, and both paths close the flyout.
            if (module.Module.Title == "enterIncidentID")
            {
                ShellViewModel.NavigateToPage(module.Module.SecondaryStartPage, false);
                ShellViewModel.PagesManager.MasterDetailPage.IsPresented = false;
            }
            else
            {
                ShellViewModel.NavigateToPage(module.Module.StartPage, false);
                ShellViewModel.PagesManager.MasterDetailPage.IsPresented = false;
            }
        }

        public void SelectItem(string title)
        {
        }

        #endregion

        #region #region Command Methods

        /// <summary>
        /// Clears the selection flags, then selects a new blank item, which always differs from the
        /// current one so the setter accepts it without navigating. It opens the profile page only
        /// when IsLoggedIn reports a session, unlike the property check used for the title.
        /// </summary>
        private void ProfileExecute()
        {
            DeselectItems();
            _loading = true;
            MenuSelected = new MenuItem();
            _loading = false;

            if (ShellViewModel.IsLoggedIn())
            {
                ShellViewModel.NavigateToModulePage("DorveNo.Profile.Views.MyProfile, DorveNo.Profile", false);
                ShellViewModel.PagesManager.MasterDetailPage.IsPresented = false;
            }
        }

        /// <summary>
        /// Flags are cleared only once MenuTerms exists; before the Terms entry is built, nothing
        /// is cleared, menu entries included.
        /// </summary>
        public void DeselectItems()
        {
            if(MenuTerms != null)
            {
                MenuTerms.IsSelected = false;
                foreach (var menuItem in MenuList)
                {
                    menuItem.IsSelected = false;
                }
            }
        }

        #endregion

        /// <summary>
        /// The menu is built in the constructor, so loading on navigation does nothing.
        /// </summary>
        public override void LoadData(NavigationParameters navigationParameters)
        {
        }

        /// <summary>
        /// Connection, service and unhandled exceptions reported through the base class are ignored
        /// by this view model.
        /// </summary>
        public override void ActionNoConnexionException()
        {
        }

        public override void ActionServiceException(ServiceException ex)
        {
        }

        public override void ActionUnHandledException(Exception ex)
        {
        }

        /// <summary>
        /// Returns true only when the IsLoggedIn application property exists and holds a bool true;
        /// a missing key, a non-bool value or false all give false.
        /// </summary>
        public bool IsLoggedInLight()
        {
            if (ShellViewModel.ApplicationProperties.ContainsKey("IsLoggedIn"))
            {
                var isLoggedIn = ShellViewModel.GetApplicationProperty("IsLoggedIn") as bool?;

                if (isLoggedIn.HasValue)
                {
                    if (!isLoggedIn.Value)
                    {
                        return false;
                    }

                    return isLoggedIn.Value;
                }
            }

            return false;
        }

        /// <summary>
        /// Bindable menu entry. Only ParentViewModel, IsSelected and NeedToBeLoggedIn go through
        /// SetField; the remaining auto-properties are meant to be filled once when the entry is
        /// created. Module is null for RateApp, Terms and blank entries.
        /// </summary>
        public class MenuItem : NotifyPropertyChangedViewModel, IParentViewModel
        {

            #region Attributes

            private BaseViewModel _parentViewModel;
            private bool _isSelected;
            private bool _needToBeLoggedIn;

            #endregion

            #region Properties

            /// <summary>
            /// String file names assigned here become image sources through the implicit string
            /// conversion of Xamarin.Forms ImageSource.
            /// </summary>
            public ImageSource image { get; set; }
            public ImageSource image_selected { get; set; }
            public string title { get; set; }
            public string pageTitle { get; set; }
            public int order { get; set; }
            public AppModule Module { get; set; }

            public BaseViewModel ParentViewModel
            {
                get { return _parentViewModel; }
                set { SetField(ref _parentViewModel, value); }
            }

            public bool IsSelected
            {
                get { return _isSelected; }
                set { SetField(ref _isSelected, value); }
            }

            public bool NeedToBeLoggedIn
            {
                get { return _needToBeLoggedIn; }
                set { SetField(ref _needToBeLoggedIn, value); }
            }

            #endregion
        }
    }
}
