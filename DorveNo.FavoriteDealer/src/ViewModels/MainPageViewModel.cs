/*
 * Backs the favorite-dealer page. It first shows a cached dealer list from application properties,
 * then refreshes that list from the dealership service, sorts it by name and stores it back both
 * in memory and persistently. ResultDealers is the list the page displays; SearchDealer rebuilds
 * it from Dealers whenever the search text changes. Most commands only raise events the page
 * handles, while the favorite flow opens a confirm popup whose command makes
 * SetFavoriteDealerExecute save the choice and reload the list. LoadData reads the navigation
 * parameters to decide whether the page was reached from registration, which changes the back
 * icon, the back target and what happens after a favorite is chosen.
 */
using MobileFabric.Infrastructure.Classes;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Microsoft.Practices.Unity;
using DorveNo.DataTransferObjects.DTO;
using Xamarin.Forms;
using MobileFabric.Infrastructure.Interfaces;
using DorveNo.Operations.DealershipOperations;
using Xamarin.Forms.Maps;
using Xamarin.Essentials;
using System.Threading.Tasks;
using TK.CustomMap.Overlays;
using System;
using DorveNo.Common.Interfaces;
using DorveNo.Common.Converters;
using MobileFabric.UI.Services;
using FFImageLoading;
using DorveNo.Common.Classes;
using DorveNo.Common.Services;
using FFImageLoading.Forms;

namespace DorveNo.FavoriteDealer.ViewModels
{
    public class MainPageViewModel : BaseViewModel, INavigated
    {
        #region Attributes
        /// <summary>
        /// Set only in the constructor, when on iOS the display service reports an iPhone X; it
        /// raises the search grid offset.
        /// </summary>
        bool isiPhoneX = false;
        private string _token;
        /// <summary>
        /// The dealer flagged isFavoriteDealer in the last loaded list, or the dealer just chosen
        /// in SetFavoriteDealerExecute; null when there is none.
        /// </summary>
        public Dealer _favoriteDealer;
        /// <summary>
        /// Kept in step with _favoriteDealer, and decides which message OnlyFavoriteDealerDisplayed
        /// shows.
        /// </summary>
        public bool _hasFavoriteDealer;
        /// <summary>
        /// Set by LoadData when the navigation parameters contain IsFromRegister; it makes back and
        /// a successful favorite choice navigate home.
        /// </summary>
        private bool _isFromRegister;
        private IWhiteLabelSettings _wlsvm;

        private WhiteLabelImageToImageSourceConverter _converter;
        private bool _showUserLocation;
        private ImageSource _logoSource;
        private ImageSource _iconSource;
        private bool _isAppsTextVisible;
        private bool _isNotFromRegister;
        private ImageSource _backIcon;
        /// <summary>
        /// Full dealer list as last loaded; ResultDealers is always replaced by a new collection
        /// built from it, never edited in place.
        /// </summary>
        private List<Dealer> _dealers;
        private ObservableCollection<Dealer> _resultDealers;
        private string _searchText;
        private double _translationSearchGrid;
        private bool _isSearchOpen;
        private Dealer _selectedDealer;
        private string _selectedAddressDealer;
        private bool _showModifyDealerPopup;
        private ImageSource _logoListDealers;
        #endregion

        #region Events        
        /// <summary>
        /// Raised after each server load or favorite change, with null event args, so the view can
        /// react to the new list.
        /// </summary>
        public event System.EventHandler DealersSetEvent;
        public event System.EventHandler OpenSearchEvent;
        public event System.EventHandler CloseSearchEvent;
        public event System.EventHandler CloseDealerResumeEvent;
        #endregion

        #region Properties
        public bool ShowUserLocation
        {
            get => _showUserLocation;
            set => SetField(ref _showUserLocation, value);
        }

        public ImageSource LogoSource
        {
            get => _logoSource;
            set => SetField(ref _logoSource, value);
        }

        public ImageSource IconSource
        {
            get => _iconSource;
            set => SetField(ref _iconSource, value);
        }

        public bool IsAppsTextVisible
        {
            get => _isAppsTextVisible;
            set => SetField(ref _isAppsTextVisible, value);
        }

        public bool IsNotFromRegister
        {
            get => _isNotFromRegister;
            set => SetField(ref _isNotFromRegister, value);
        }

        public ImageSource BackIcon
        {
            get => _backIcon;
            set => SetField(ref _backIcon, value);
        }

        public IScreenSizeService ScreenSizeService { get; set; }

        public List<Dealer> Dealers
        {
            get => _dealers;
            set => SetField(ref _dealers, value);
        }

        public ObservableCollection<Dealer> ResultDealers
        {
            get => _resultDealers;
            set => SetField(ref _resultDealers, value);
        }

        public string SearchText
        {
            get => _searchText;
            set => SetField(ref _searchText, value);
        }

        public double TranslationSearchGrid
        {
            get => _translationSearchGrid;
            set => SetField(ref _translationSearchGrid, value);
        }

        public bool IsSearchOpen
        {
            get => _isSearchOpen;
            set => SetField(ref _isSearchOpen, value);
        }

        public Dealer SelectedDealer
        {
            get => _selectedDealer;
            set => SetField(ref _selectedDealer, value);
        }

        public string SelectedAddressDealer
        {
            get => _selectedAddressDealer;
            set => SetField(ref _selectedAddressDealer, value);
        }

        public bool ShowModifyDealerPopup
        {
            get => _showModifyDealerPopup;
            set => SetField(ref _showModifyDealerPopup, value);
        }

        public ImageSource LogoListDealers
        {
            get => _logoListDealers;
            set => SetField(ref _logoListDealers, value);
        }
        #endregion

        #region Commands
        /// <summary>
        /// Each getter creates a new Command on every read.
        /// </summary>
        public ICommand OpenSearchControlCommand => new Command(OpenSearchControlCommandExecute);
        public ICommand BackCommand => new Command(BackExecute);
        public ICommand CloseSearchControlCommand => new Command(CloseSearchControlCommandExecute);
        public ICommand CloseDealerResumeCommand => new Command(CloseDealerResumeCommandExecute);
        /// <summary>
        /// Receives the Dealer to make favorite as its command parameter.
        /// </summary>
        public ICommand SetFavoriteDealer => new Command<Dealer>(SetFavoriteDealerExecute);
        public ICommand FavoriteDealerClickButtonCommand => new Command(FavoriteDealerClickButtonCommandExecute);
        public ICommand CancelModifyDealerPopupCommand => new Command(CancelModifyDealerPopupCommandExecute);
        #endregion

        #region Ctor
        public MainPageViewModel(IUnityContainer container, IShellViewModel shellViewModel)
         : base(container, shellViewModel)
        {
            // Not awaited, so ShowUserLocation is set whenever the permission check completes,
            // which can be after the constructor returns.
            CheckPermission();

            _token = ShellViewModel.GetUserToken(true);

            ScreenSizeService = DependencyService.Get<IScreenSizeService>();
            Size screenSize = ScreenSizeService.GetScreenSize();
           

            if (Device.OS == TargetPlatform.iOS&& DependencyService.Get<IDisplay>().isIPhoneX)
            {
                isiPhoneX = true;
            }
            // On a screen 800 high, this gives 620 on iPhone X and 660 otherwise, keeping the
            // search grid near the bottom.
            TranslationSearchGrid = isiPhoneX? screenSize.Height - 180: screenSize.Height - 140;

            // Assumes the shell view model also implements IWhiteLabelSettings; its dealership
            // settings supply the list and address icons converted below.
            _wlsvm = ShellViewModel as IWhiteLabelSettings;

            _converter = new WhiteLabelImageToImageSourceConverter();

            LogoSource = _converter.Convert(_wlsvm.WhiteLabelSettings.dealership.listIcon, typeof(ImageSource), null, null) as ImageSource;
            IconSource = _converter.Convert(_wlsvm.WhiteLabelSettings.dealership.detailAddressIcon, typeof(ImageSource), null, null) as ImageSource;

            // Cached dealers load first so the list can appear at once; SetDealersList then
            // replaces them with the server result.
            LoadLogoArrays();
            LoadDealers();
            SetDealersList();
        }
        #endregion

        #region Implement INavigated
        public void NavigatedTo(NavigationParameters navigationParameters)
        {

        }
        public void NavigatedFrom()
        {

        }
        #endregion

        #region PermissionState
        async Task<bool> CheckPermission()
        {
            var hasPermission = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>() == PermissionStatus.Granted;
            ShowUserLocation = hasPermission;
            return hasPermission;
        }
        #endregion

        #region Logo
        private void LoadLogoArrays()
        {
            
        }
        #endregion

        #region LoadDealers

        void LoadDealers()
        {
            // If the key is absent, nothing changes; if the stored value is not a List<Dealer>,
            // Dealers becomes null and ResultDealers and the favorite fields keep their values.
            if (ShellViewModel.ApplicationProperties.ContainsKey("Dealers"))
            {
                var d = ShellViewModel.GetApplicationProperty("Dealers") as List<Dealer>;

                foreach (var dealer in d ?? new List<Dealer>())
                {
                    // Gives each dealer a reference back to this view model.
                    dealer.ParentViewModel = this;
                }

                Dealers = d;
                if (Dealers != null)
                {
                    ResultDealers = new ObservableCollection<Dealer>(Dealers);
                    _favoriteDealer = Dealers.FirstOrDefault(o => o.isFavoriteDealer);
                    _hasFavoriteDealer = _favoriteDealer != null;
                }
            }
        }

        void SetDealersList()
        {
            CallAuthorizedService(
                async () =>
                {
                    // With a stored Skin, dealers are requested by skin id and appId -1; without
                    // one, by white-label app id and skinId -1. For example, Skin Id 7 yields
                    // appId -1 and skinId 7.
                    var s = ShellViewModel.GetApplicationProperty("Skin") as Skin;
                    int appId = (int)(ShellViewModel as IWhiteLabelSettings).WhiteLabelIdentifier;
                    int skinId = -1;
                    if (s != null)
                    {
                        appId = -1;
                        skinId = (int)s.Id;
                    }
                    List<Dealer> dealers = await DealershipOperations.GetDealers(_token, appId, skinId);

                    foreach (var dealer in dealers ?? new List<Dealer>())
                    {
                        dealer.ParentViewModel = this;
                    }

                    Dealers = dealers;
                    // Sorted by DealerName before ResultDealers is built, so both the displayed
                    // list and the cached copy are in name order.
                    Dealers = Dealers.OrderBy(o => o.DealerName).ToList();
                    ResultDealers = new ObservableCollection<Dealer>(Dealers);
                    // Fires before _favoriteDealer is recomputed, so a handler that reads that
                    // field sees the previous value.
                    DealersSetEvent?.Invoke(this, null);

                    _favoriteDealer = Dealers.FirstOrDefault(o => o.isFavoriteDealer);
                    _hasFavoriteDealer = _favoriteDealer != null;
                    // The in-memory property is what LoadDealers reads the next time this view
                    // model is constructed; the persistent save stores the same list.
                    ShellViewModel.SetApplicationProperty("Dealers", Dealers);
                    ShellViewModel.SavePersistentPropertyAsync("Dealers", Dealers, false);
                }, true, true, null, OnlyFavoriteDealerDisplayed, null);
        }

        /// <summary>
        /// Passed to CallAuthorizedService as a callback; the message chosen depends on whether a
        /// favorite dealer is already known from the cache or an earlier load.
        /// </summary>
        void OnlyFavoriteDealerDisplayed()
        {
            string TitleMessage = TranslatorManager.GetTranslation("Information");
            if (!_hasFavoriteDealer)
            {
                string Message = TranslatorManager.GetTranslation("NoInternetConnectionMessage");
                ShellViewModel.ShowMessage(TitleMessage, Message, "Ok"); 
            }
            else
            {
                string Message = TranslatorManager.GetTranslation("NoInternetConnectionMessageFavoriteDealer");
                ShellViewModel.ShowMessage(TitleMessage, Message, "Ok");
            }
        }
        #endregion

        #region Search Command

        private void OpenSearchControlCommandExecute()
        {
            OpenSearchEvent?.Invoke(this, null);
        }

        private void CloseSearchControlCommandExecute()
        {
            CloseSearchEvent?.Invoke(this, null);
        }

        private void CloseDealerResumeCommandExecute(object obj)
        {
            CloseDealerResumeEvent?.Invoke(this, null);
        }
        #endregion

        #region Search Pin Command
        /// <summary>
        /// SelectedDealer must be set before this runs; if that dealer is already the favorite, no
        /// popup opens.
        /// </summary>
        private void FavoriteDealerClickButtonCommandExecute()
        {
            if (SelectedDealer.isFavoriteDealer)
                return;

            ShowModifyDealerPopup = true;
        }

        private void CancelModifyDealerPopupCommandExecute()
        {
            ShowModifyDealerPopup = false;
        }


        /// <summary>
        /// Choosing the current favorite again returns before any service call. Otherwise the
        /// choice is saved on the server and the whole list is fetched again, using the same skin
        /// and app id rule as SetDealersList. The list is then sorted, displayed and cached, and
        /// _favoriteDealer is set to the passed dealer object, not to its copy in the new list.
        /// </summary>
        private void SetFavoriteDealerExecute(Dealer d)
        {
            CallAuthorizedService(async () =>
            {
                if (_favoriteDealer != null && _favoriteDealer.DealerId == d.DealerId)
                    return;

                Skin s = ShellViewModel.GetApplicationProperty("Skin") as Skin;
                int appId = (int)(ShellViewModel as IWhiteLabelSettings).WhiteLabelIdentifier;
                int skinId = -1;
                if(s != null )
                { 
                    appId = -1;
                    skinId = (int)s.Id;
                }

                await DealershipOperations.SetFavoriteDealer(_token,
                      d.DealerId);

                List<Dealer> dealers = await DealershipOperations.GetDealers(_token, appId, skinId);
                foreach (var dealer in dealers ??new List<Dealer>())
                {
                    dealer.ParentViewModel = this;
                }

                Dealers = dealers;
                Dealers = Dealers.OrderBy(o => o.DealerName).ToList();
                ResultDealers = new ObservableCollection<Dealer>(Dealers);
                ShellViewModel.SetApplicationProperty("Dealers", Dealers);
                ShellViewModel.SavePersistentPropertyAsync("Dealers", Dealers, false);

                _favoriteDealer = d;
                _hasFavoriteDealer = true;
                // After registration, the user sees the registered message and is sent home before
                // the event fires and the popup closes.
                if (_isFromRegister)
                {

                    await ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Information"),
                    TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.dealership.favoriteDealerRegistered)
                    , "Ok");
                    ShellViewModel.NavigateToHome();
                }
                DealersSetEvent?.Invoke(this, null);

                ShowModifyDealerPopup = false;
            }, true, true, null, null, null);
        }
        #endregion

        #region Search by status

        /// <summary>
        /// Null or empty text restores the full list. Otherwise a dealer is kept when its name,
        /// city or postal code contains the text, ignoring case. For example, "par" matches a
        /// dealer in "Paris" or one named "Sparco". If Dealers is null, the result is empty.
        /// </summary>
        public void SearchDealer (string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                ResultDealers=new ObservableCollection<Dealer>(Dealers ?? new List<Dealer>());
                return;
            }

            List<Dealer> result = (Dealers ?? new List<Dealer>())
                .Where(o => o.DealerName.ToLower().Contains(text.ToLower())
                            || o.City.ToLower().Contains(text.ToLower())
                            || o.PostalCode.ToLower().Contains(text.ToLower()))
                .ToList() ?? new List<Dealer>();
            ResultDealers = new ObservableCollection<Dealer>(result);
        }
        #endregion

        #region Back
        /// <summary>
        /// From registration there is no previous page to return to, so back goes home; otherwise
        /// it returns to the previous page.
        /// </summary>
        public void BackExecute()
        {
            if (_isFromRegister)
            {
                ShellViewModel.NavigateToHome();
            }
            else
            {
                ShellViewModel.NavigateToPrevious(false);
            }
            
        }

        #endregion

        #region Load Data Command
        public override void ActionNoConnexionException()
        {

        }

        public override void ActionServiceException(MobileFabric.Communication.Classes.ServiceException ex)
        {

        }

        public override void ActionUnHandledException(System.Exception ex)
        {
            
        }
        #endregion

        #region Load data
        /// <summary>
        /// Reached from registration, the page shows the burger icon instead of the back icon and
        /// hides the apps text. Otherwise the apps text follows the appPage option. The parameters
        /// are cleared after reading, so the same object does not carry IsFromRegister into a later
        /// load.
        /// </summary>
        public override void LoadData(NavigationParameters navigationParameters)
        {
            var imageConv = new WhiteLabelImageToImageSourceConverter();
            if (navigationParameters.Parameters.ContainsKey("IsFromRegister"))
            {
                _isFromRegister = true;
                IsNotFromRegister = false;
                BackIcon = imageConv.Convert((ShellViewModel as IWhiteLabelSettings).WhiteLabelSettings.global.menuBar.burgerButton.icon, null, null, null)as ImageSource;
            }
            else
            {
                IsNotFromRegister = true;
                BackIcon = imageConv.Convert((ShellViewModel as IWhiteLabelSettings).WhiteLabelSettings.global.menuBar.backButton.icon, null, null, null) as ImageSource;
            }
            IsAppsTextVisible = IsNotFromRegister && (ShellViewModel as IWhiteLabelSettings).WhiteLabelSettings.global.options.appPage;
            navigationParameters.Parameters.Clear();
        }


        #endregion
    }
}
