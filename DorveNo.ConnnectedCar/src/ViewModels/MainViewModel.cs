/*
 * Drives the connected-car dashboard screen. It finds the DongleImei and the service tokens, then
 * fills the location, engine, trips and logs modes from SynevelOperations calls. NavigatedTo picks
 * a path from the navigation keys, and ManageSynevelConnection or GetSynevelImei finds the IMEI.
 * OpenLocationExecute then loads positions, which reach the map through the LoadLocation event
 * with either car data or a trip list as sender. Token, IMEI and login data are kept both in
 * ShellViewModel application properties and in persistent storage, and values loaded from storage
 * are copied into application properties. Remote calls run through CallAuthorizedService with an
 * error callback, and several loaders widen a date window day by day until the service returns
 * data.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using MobileFabric.Infrastructure.Classes;
using MobileFabric.Infrastructure.Interfaces;
using Newtonsoft.Json;
using DorveNo.Common.Classes;
using DorveNo.Common.Helpers;
using DorveNo.Common.Interfaces;
using DorveNo.ConnnectedCar.UserControls;
using DorveNo.ConnnectedCar.Views;
using DorveNo.DataTransferObjects.DTO;
using DorveNo.DataTransferObjects.DTO.Synevel;
using DorveNo.DataTransferObjects.DTO.Synevel.DtoApp;
using DorveNo.Operations.Synevel;
using Xamarin.Forms;



namespace DorveNo.ConnnectedCar.ViewModels
{
    /// <summary>
    /// The tab commands set one of IsLocation, IsEngine, IsTrips and IsLogs to true and the rest to
    /// false, and swap MainContent. Data already loaded for a tab is reused rather than fetched
    /// again.
    /// </summary>
    public class MainViewModel : MyViewModel, INavigated
    {
        #region Variables
        /// <summary>
        /// _lastDateTimeAfter and _lastTimestampAfter hold the oldest window start that
        /// RefreshTrips reached. IsAddingTripsNeeded pages backwards from there, moving the old
        /// start into _lastTimestampBefore.
        /// </summary>
        int _lastTimestampAfter;
        DateTime _lastDateTimeAfter;
        int _lastTimestampBefore;
        /// <summary>
        /// The tab views are created on first use, and the same instance is assigned to MainContent
        /// on every later switch.
        /// </summary>
        TripsView _tripsView;
        EngineView _engineView;
        LogsView _logsView;
        /// <summary>
        /// _synevelToken is replaced by RefreshToken. _imei is replaced by the cached or fetched
        /// DongleImei.
        /// </summary>
        string _synevelToken;
        /// <summary>
        /// _identityToken is only set in LoadData. It is the token sent by the trip, location,
        /// data-flow, GPS and IMEI queries.
        /// </summary>
        string _identityToken;
        string _imei;
        /// <summary>
        /// _profile is read again in LoadData. Its SynevelUuid decides which path
        /// ManageSynevelConnection takes.
        /// </summary>
        LorreVikProfile _profile;
        /// <summary>
        /// The shell view model cast to IWhiteLabelSettings. Its synevel settings supply the
        /// translation keys for most labels and messages here.
        /// </summary>
        IWhiteLabelSettings _wlsvm;
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the engine properties collection.
        /// </summary>
        /// <value>The engine properties collection.</value>
        public ObservableCollection<EngineProperty> EngineProperties
        {
            get { return _engineProperties; }
            set { SetField(ref _engineProperties, value); }
        }
        ObservableCollection<EngineProperty> _engineProperties;

        /// <summary>
        /// Holds the same list that MyTrips was built from, after reversal.
        /// </summary>
        List<TripSummaryData> _trips;

        /// <summary>
        /// Keeps the car data last fetched by RefreshLocations, so the current-location handlers
        /// can send it again without a new call.
        /// </summary>
        public SynevelCarData SynevelCarDataShared;

        /// <summary>
        /// IsCurrentLocation, IslastHourLocation and IslastDayLocation select the map mode. The
        /// three location Execute handlers and OpenLocationExecute leave only one of them true.
        /// </summary>
        bool _isCurrentLocation;
        public bool IsCurrentLocation
        {
            get { return _isCurrentLocation; }
            set { SetField(ref _isCurrentLocation, value); }
        }

        bool _isListRefreshing;
        public bool IsListRefreshing
        {
            get { return _isListRefreshing; }
            set { SetField(ref _isListRefreshing, value); }
        }

        bool _islastHourLocation;
        public bool IslastHourLocation
        {
            get { return _islastHourLocation; }
            set { SetField(ref _islastHourLocation, value); }
        }

        bool _islastDayLocation;
        public bool IslastDayLocation
        {
            get { return _islastDayLocation; }
            set { SetField(ref _islastDayLocation, value); }
        }

        bool _isLocation;
        public bool IsLocation
        {
            get { return _isLocation; }
            set { SetField(ref _isLocation, value); }
        }

        bool _isEngine;
        public bool IsEngine
        {
            get { return _isEngine; }
            set { SetField(ref _isEngine, value); }
        }

        bool _isTrips;
        public bool IsTrips
        {
            get { return _isTrips; }
            set { SetField(ref _isTrips, value); }
        }

        bool _isLogs;
        public bool IsLogs
        {
            get { return _isLogs; }
            set { SetField(ref _isLogs, value); }
        }

        /// <summary>
        /// To know if the WS is called, used for animation in the list view
        /// </summary>
        /// <value><c>true</c> if this instance is calling ws; otherwise, <c>false</c>.</value>
        public bool IsCallingWS
        {
            get { return _isCallingWS; }
            set { SetField(ref _isCallingWS, value); }
        }
        bool _isCallingWS;

        /// <summary>
        /// An ObservableRangeCollection, so IsAddingTripsNeeded can append a page of older trips
        /// with one AddRange instead of rebuilding the list.
        /// </summary>
        MvvmHelpers.ObservableRangeCollection<TripSummaryData> _myTrips;
        public MvvmHelpers.ObservableRangeCollection<TripSummaryData> MyTrips
        {
            get { return _myTrips; }
            set { SetField(ref _myTrips, value); }
        }

        bool _isContentViewNull;
        public bool IsContentViewNull
        {
            get { return _isContentViewNull; }
            set { SetField(ref _isContentViewNull, value); }
        }

        /// <summary>
        /// The payload travels as the sender argument, with null event arguments. It is a
        /// SynevelCarData (possibly null) for current position, or a List&lt;TripSummaryData&gt;
        /// for the hour and day modes, so handlers must check the sender's type.
        /// </summary>
        public event EventHandler LoadLocation;

        bool _hasLocation;
        public bool HasLocation
        {
            get { return _hasLocation; }
            set { SetField(ref _hasLocation, value); }
        }

        int _fuelLevel;
        public int FuelLevel
        {
            get { return _fuelLevel; }
            set { SetField(ref _fuelLevel, value); }
        }

        List<TripSummaryData> _locations;
        /// <summary>
        /// Holds only trips whose ignition-on and ignition-off positions are both non-null. A
        /// non-empty list makes OpenLocationExecute skip reloading.
        /// </summary>
        public List<TripSummaryData> Locations
        {
            get { return _locations; }
            set { SetField(ref _locations, value); }
        }

        public ICommand OpenLocationCommand
        {
            // Every command getter builds a new Command on each access, so a binding gets a fresh
            // instance each time it reads the property.
            get { return new Command(() => OpenLocationExecute()); }
        }

        public ICommand OpenDetailTripCommand
        {
            // The command parameter must be the TripSummaryData to open.
            get { return new Command<TripSummaryData>(OpenDetailTripExecute); }
        }

        public ICommand OpenEngineCommand
        {
            get { return new Command(OpenEngineExecute); }
        }

        public ICommand OpenLogsCommand
        {
            get { return new Command(OpenLogsExecute); }
        }

        public ICommand OpenLogTypeCommand
        {
            // The command parameter must be a LogType from LogTypes.
            get { return new Command<LogType>(OpenLogTypeExecute); }
        }


        public ICommand OpenTripsCommand
        {
            get { return new Command(OpenTripsExecute); }
        }


        public ICommand RefreshTripsCommand
        {
            // Pull-to-refresh on the trip list goes through LoadTrips, which always refetches,
            // unlike OpenTripsExecute.
            get { return new Command(LoadTrips); }
        }

        public ICommand RefreshLocationsCommand
        {
            get { return new Command(() => RefreshLocations()); }
        }

        public ICommand RefreshEngineInfosCommand
        {
            get { return new Command(() => RefreshEngineInfos()); }
        }

        public ICommand CurrentLocationCommand
        {
            get
            {
                return new Command(CurrentLocationExecute);
            }
        }

        public ICommand LastHourLocationCommand
        {
            get
            {
                return new Command(LastHourLocationExecute);
            }
        }

        public ICommand LastDayLocationCommand
        {
            get
            {
                return new Command(LastDayLocationExecute);
            }
        }

        List<LogType> _logTypes;
        public List<LogType> LogTypes
        {
            get { return _logTypes; }
            set { SetField(ref _logTypes, value); }
        }

        ContentView _mainContent;
        public ContentView MainContent
        {
            get { return _mainContent; }
            set
            {
                SetField(ref _mainContent, value);
                // IsContentViewNull is recomputed on every set. OpenLocationExecute clears
                // MainContent for the location tab, which makes it true.
                IsContentViewNull = value == null;
            }
        }

        ContentView _tabContent;

        public ContentView TabContent
        {
            get { return _tabContent; }
            set { SetField(ref _tabContent, value); }
        }

        public FormattedString FuelText
        {
            get { return _fuelText; }
            set { SetField(ref _fuelText, value); }
        }

        string _fuelRawText;

        public string FuelRawText
        {
            get { return _fuelRawText; }
            set { SetField(ref _fuelRawText, value); }
        }

        public FormattedString VoltageText
        {
            get { return _voltageText; }
            set { SetField(ref _voltageText, value); }
        }

        string _voltageRawText;

        public string VoltageRawText
        {
            get { return _voltageRawText; }
            set { SetField(ref _voltageRawText, value); }
        }

        public FormattedString LastIgnitionOnText
        {
            get { return _lastIgnitionOnText; }
            set { SetField(ref _lastIgnitionOnText, value); }
        }

        string _lastIgnitionOnRawText;

        public string LastIgnitionOnRawText
        {
            get { return _lastIgnitionOnRawText; }
            set { SetField(ref _lastIgnitionOnRawText, value); }
        }

        public FormattedString LastIgnitionOffText
        {
            get { return _lastIgnitionOffText; }
            set { SetField(ref _lastIgnitionOffText, value); }
        }

        string _lastIgnitionOffRawText;

        public string LastIgnitionOffRawText
        {
            get { return _lastIgnitionOffRawText; }
            set { SetField(ref _lastIgnitionOffRawText, value); }
        }

        FormattedString _fuelText;
        FormattedString _voltageText;
        FormattedString _lastIgnitionOnText;
        FormattedString _lastIgnitionOffText;

        bool _isFuelValueNotEmpty;
        public bool IsFuelValueNotEmpty
        {
            get { return _isFuelValueNotEmpty; }
            set { SetField(ref _isFuelValueNotEmpty, value); }
        }
        #endregion

        #region Constructor

        public MainViewModel(Microsoft.Practices.Unity.IUnityContainer container, IShellViewModel shellViewModel)
            : base(container, shellViewModel)
        {
            // Starts true. It is cleared by the IMEI lookup, by the location load or by
            // ManageSynevelError.
            IsRefreshingToken = true;
            _profile = ShellViewModel.GetUser<LorreVikProfile>();
            _wlsvm = ShellViewModel as IWhiteLabelSettings;

            // The tab bar is chosen once. Testers get TesterTabBarView; otherwise the white-label
            // showTechnicalInfo flag picks TabBarView over TabBarViewAG.
            if (_profile.IsTester)
            {
                TabContent = new TesterTabBarView();
            }
			else if (_wlsvm.WhiteLabelSettings.synevel.showTechnicalInfo)
			{
				TabContent = new TabBarView();
			}
			else
			{
				TabContent = new TabBarViewAG();
			}
            // Location is the starting mode. IMEI and token come from application properties and
            // are null when absent, until ManageSynevelConnection or Login fills them.
            IsLocation = true;
            _imei = ShellViewModel.GetApplicationProperty("DongleImei") as string;
            _synevelToken = ShellViewModel.GetApplicationProperty("SynevelToken") as string;

            SetTheLogTypes();
        }

        /// <summary>
        /// Only refreshes the identity token and profile. No remote data is loaded here; that
        /// starts from NavigatedTo.
        /// </summary>
        public override async void LoadData(NavigationParameters navigationParameters)
        {
            _identityToken = ShellViewModel.GetUserToken(true);
            _profile = ShellViewModel.GetUser<LorreVikProfile>();
        }

        bool _isRefreshingToken;
        public bool IsRefreshingToken
        {
            get { return _isRefreshingToken; }
            set { SetField(ref _isRefreshingToken, value); }
        }

        public void NavigatedFrom()
        {
        }

        /// <summary>
        /// DisplayExplainMessage shows the dongle explanation and returns home. TripDetailShowed
        /// reloads locations without resetting the tab content. Anything else runs the full
        /// connection check. Each key is removed once handled, so the same parameters do not
        /// trigger that branch again.
        /// </summary>
        public async void NavigatedTo(NavigationParameters navigationParameters)
        {
            if (navigationParameters.Parameters.ContainsKey("DisplayExplainMessage"))
            {
                navigationParameters.Parameters.Remove("DisplayExplainMessage");
                await ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Information"), TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.synevel.explainErrorDongle), "Ok");
                ShellViewModel.NavigateToHome();
            }
            else if (navigationParameters.Parameters.ContainsKey("TripDetailShowed"))
            {
                navigationParameters.Parameters.Remove("TripDetailShowed");
                ManageSynevelConnection(true);
            }
            else
            {
                ManageSynevelConnection();
            }
        }

        /// <summary>
        /// letTripOpen reaches OpenLocationExecute only on the cached path. The fetched path in
        /// GetSynevelImei always resets to the location tab.
        /// </summary>
        async void ManageSynevelConnection(bool letTripOpen = false)
        {
            if (!string.IsNullOrEmpty(_profile.SynevelUuid))//He already connected to synevel, he has his user id in database
            {
                //Get the Imei from the local database or from the synevel server
                var cachedImei = await ShellViewModel.LoadPersistentPropertyAsync<string>("DongleImei", null, false);
                if (!string.IsNullOrEmpty(cachedImei))
                {
                    // A cached DongleImei is copied into application properties and into the
                    // field, then locations load without a remote lookup.
                    ShellViewModel.SetApplicationProperty("DongleImei", cachedImei);
                    _imei = cachedImei;
                    OpenLocationExecute(letTripOpen: letTripOpen);
                    return;
                }
                else
                {
                    GetSynevelImei();
                }
            }
            else
            {
                // Without a SynevelUuid, the user sees the dongle explanation and is taken back to
                // the previous page.
                await ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Information"), TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.synevel.explainErrorDongle), "Ok");
                ShellViewModel.NavigateToPrevious(false, null, true);
            }
        }

        /// <summary>
        /// Gets the synevel imei.
        /// </summary>
        void GetSynevelImei()
        {
            // The busy flags are set before the call and reset in finally, so they clear on
            // success, on a missing IMEI and on an exception. The last argument is the handler
            // given for failures.
            CallAuthorizedService<Task>(async () =>
            {
                IsCallingWS = true;
                IsRefreshingToken = true;

                try
                {
                    var car = await SynevelOperations.GetCarDataFromUserUUID(_identityToken, _profile.SynevelUuid, (int)_wlsvm.WhiteLabelIdentifier);

                    // A car with an empty imei is treated like no car: the explanation message is
                    // shown and nothing loads.
                    if (car != null && !string.IsNullOrEmpty(car.imei))
                    {
                        ShellViewModel.SetApplicationProperty("DongleImei", car.imei);
                        // The IMEI is kept in memory and persisted, so later visits take the
                        // cached path in ManageSynevelConnection.
                        ShellViewModel.SavePersistentPropertyAsync("DongleImei", car.imei, false);
                        _imei = car.imei;
                        OpenLocationExecute();
                    }
                    else
                    {
                        await ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Information"), TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.synevel.explainErrorDongle), "Ok");
                    }
                }
                finally
                {
                    IsCallingWS = false;
                    IsRefreshingToken = false;
                }
            },
                true, true, NotHandledExceptionManagmentForGetCarDataFromUserUUID);
        }

        /// <summary>
        /// Shows the same dongle explanation as the no-IMEI case, then leaves for the home page.
        /// </summary>
        async void NotHandledExceptionManagmentForGetCarDataFromUserUUID(Exception obj)
        {
            await ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Information"), TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.synevel.explainErrorDongle), "Ok");
            ShellViewModel.NavigateToHome();
        }

        /// <summary>
        /// Resets the busy flags first, so a failed load leaves no refresh indicator running.
        /// UnauthorizedAccessException, which DeserializeError throws for an access-denied reply,
        /// sends the user to the login page. Other errors show ErrorRetrievingData.
        /// </summary>
        void ManageSynevelError(Exception e)
        {
            IsListRefreshing = false;
            IsRefreshingToken = false;
            if (e is System.UnauthorizedAccessException)
            {
                GoToSynevelLogin();
            }
            else
            {
                var title = TranslatorManager.GetTranslation("Information");
                var message = TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.synevel.ErrorRetrievingData);
                ShellViewModel.ShowMessage(title, message, "Ok");
            }
        }

        /// <summary>
        /// Navigate to synevel login page.
        /// </summary>
        public void GoToSynevelLogin()
        {
            // Clears the token both in persistent storage and in application properties before
            // opening SYNEVELLoginPage, so no later load in this session finds the old one.
            ShellViewModel.SavePersistentPropertyAsync("SynevelToken", null, false);
            ShellViewModel.SetApplicationProperty("SynevelToken", null);
            var pars = new NavigationParameters();
            pars.Parameters.Add("FromSynevelDashboard", true);
            ShellViewModel.NavigateToPage(typeof(SYNEVELLoginPage), false, pars, true);
        }
        #endregion

        /// <summary>
        /// mustRefreshToken replaces the whole load with Login. With letTripOpen false, the tab
        /// flags and MainContent are reset to the location tab; with true they stay as they are.
        /// Locations already loaded end the method without a call, so a reload comes only through
        /// RefreshLocationsCommand.
        /// </summary>
        void OpenLocationExecute(bool mustRefreshToken = false, bool letTripOpen = false)
        {
            if (mustRefreshToken)
            {
                Login();
                return;
            }
            if(!letTripOpen)
            {
                MainContent = null;
                IsLocation = true;
                IsTrips = false;
                IsEngine = false;
                IsLogs = false;
            }
            // Cleared on every call, including the early return below.
            IsListRefreshing = false;

            if (Locations != null && Locations.Count > 0)
            {
                return;
            }

            CallAuthorizedService<Task>(async () =>
            {
                // The current-position mode is selected before RefreshLocations, so its
                // LoadLocation call sends the car data.
                IsCurrentLocation = true;
                IslastDayLocation = false;
                IslastHourLocation = false;
                await RefreshLocations();
                IsListRefreshing = false;
                IsRefreshingToken = false;
            },
                true, true, ManageSynevelError);
        }

        /// <summary>
        /// Exchanges the current token for a new one. On success the field, persistent storage and
        /// application properties are all updated and true is returned. A null reply starts Login
        /// instead and returns false.
        /// </summary>
        public async Task<bool> RefreshToken()
        {
            var token = await SynevelOperations.RefreshToken(_synevelToken);

            if (token != null)
            {
                _synevelToken = token.Token;
                ShellViewModel.SavePersistentPropertyAsync("SynevelToken", _synevelToken, false);
                ShellViewModel.SetApplicationProperty("SynevelToken", _synevelToken);
            }
            else
            {
                Login();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Signs in again from stored credentials. Email, salt and encrypted password are each
        /// taken from application properties, or loaded from persistent storage and cached there
        /// when missing. The password is decrypted with the salt, a new token is requested, and the
        /// user and car are looked up by email and uuid. Only a car with a non-empty imei stores
        /// the token and DongleImei; a missing car or imei, or any exception, goes to the login
        /// page.
        /// </summary>
        public void Login()
        {
            CallAuthorizedService<Task>(async () =>
            {
                var email = ShellViewModel.GetApplicationProperty("SyneVelEmail") as string;
                if (email == null)
                {
                    email = ShellViewModel.LoadPersistentPropertyAsync<string>("SyneVelEmail", null, false).Result;
                    ShellViewModel.SetApplicationProperty("SyneVelEmail", email);
                }

                var salt = ShellViewModel.GetApplicationProperty("SyneVelSalt") as byte[];
                if (salt == null)
                {
                    salt = ShellViewModel.LoadPersistentPropertyAsync<byte[]>("SyneVelSalt", null, false).Result;
                    ShellViewModel.SetApplicationProperty("SyneVelSalt", salt);
                }

                var pass = ShellViewModel.GetApplicationProperty("SyneVelPassword") as string;
                if (pass == null)
                {
                    pass = await ShellViewModel.LoadPersistentPropertyAsync<string>("SyneVelPassword", null, false);
                    ShellViewModel.SetApplicationProperty("SyneVelPassword", pass);
                }
                pass = CryptoHelper.DecryptAes(pass, salt);

                var token = await SynevelOperations.GetToken(email, pass);

                var tokenSynevel = token.Token;
                ShellViewModel.SetApplicationProperty("SyneVelEmail", email);
                ShellViewModel.SavePersistentPropertyAsync("SyneVelEmail", email, false);

                var identityToken = ShellViewModel.GetUserToken(true);

                var user = await SynevelOperations.GetUserWithCarDataFromEmail(identityToken, email, (int)_wlsvm.WhiteLabelIdentifier);

                // A missing user shows ErrorRetrievingData and stops before any uuid or token is
                // saved.
                if (user == null)
                {
                    await ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Information"), TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.synevel.ErrorRetrievingData), "Ok");
                    return;
                }

                // The uuid is saved before the car lookup, so it is recorded even when the car
                // then turns out to have no IMEI.
                await SynevelOperations.SaveSynevelUuid(user.uuid, _identityToken);

                var car = await SynevelOperations.GetCarDataFromUserUUID(identityToken, user.uuid, (int)_wlsvm.WhiteLabelIdentifier);

                if (car == null)
                {
                    GoToSynevelLogin();
                    return;
                }

                if (!string.IsNullOrEmpty(car.imei))
                {
                    ShellViewModel.SetApplicationProperty("SynevelToken", tokenSynevel);
                    ShellViewModel.SavePersistentPropertyAsync("SynevelToken", tokenSynevel, false);
                    ShellViewModel.SavePersistentPropertyAsync("DongleImei", car.imei, false);
                    ShellViewModel.SetApplicationProperty("DongleImei", car.imei);
                }
                else
                {
                    GoToSynevelLogin();
                    return;
                }

                var pars = new NavigationParameters();
                pars.Parameters.Add("FromSynevelLogin", true);
                // Reopening the main page with FromSynevelLogin reloads the screen using the new
                // token.
                ShellViewModel.NavigateToPage(typeof(MainPage), false, pars, false);
            },
                true, true, (e) =>
            {
                GoToSynevelLogin();
            });
        }

        /// <summary>
        /// Loads positions for the last 24 hours and the car's current data, then tells the map
        /// through LoadLocation. HasLocation is true when the car has a location, or else when any
        /// trip with both positions came back. Returns true whenever it runs to the end.
        /// </summary>
        public async Task<bool> RefreshLocations()
        {
            var dateXDayAgo = DateTime.UtcNow.AddDays(-1);

            // Unix seconds since 1970-01-01: a window start of 1970-01-02 00:00 would give 86400.
            var timestampAfter = (int)dateXDayAgo.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
            var listOfTrips = await SynevelOperations.GetLocationSummaryDatas(_imei, _identityToken, timestampAfter);

            SynevelCarDataShared = await GetCarInfos();
            HasLocation = SynevelCarDataShared != null && SynevelCarDataShared.location != null;

            if (listOfTrips != null)
            {
                // Trips missing either endpoint position are dropped. ignitionOffLocation and
                // ignitionOnLocation themselves must be non-null for this filter.
                Locations = listOfTrips.Where(o => o.ignitionOffLocation.position != null
                                            && o.ignitionOnLocation.position != null).ToList();

                if (!HasLocation)
                {
                    HasLocation = Locations != null && Locations.Count > 0;
                }

                // Nothing is raised when there is no subscriber or no location was found.
                // Otherwise the selected mode picks the payload, with car data as the fallback.
                if (HasLocation && LoadLocation != null)
                {
                    if (IsCurrentLocation)
                    {
                        LoadLocation?.Invoke(SynevelCarDataShared, null);
                    }
                    else if (IslastHourLocation)
                    {
                        // The last-hour mode keeps only trips whose ignition-off time is within
                        // the last hour.
                        var hourTimestampAfter = (int)DateTime.UtcNow.AddHours(-1).Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
                        // The payload is the filtered list, not Locations, so the hour mode can
                        // send an empty list.
                        LoadLocation?.Invoke(Locations.Where(o => o.ignitionOffTime >= hourTimestampAfter).ToList(), null);
                    }
                    else if (IslastDayLocation)
                    {
                        LoadLocation?.Invoke(Locations, null);
                    }
                    else
                    {
                        LoadLocation?.Invoke(SynevelCarDataShared, null);
                    }
                }
            }
            else
            {
                // When the day query returns null but the car has a position, the map gets the car
                // data. FindLocations then looks further back without being awaited.
                if (HasLocation)
                {
                    LoadLocation?.Invoke(SynevelCarDataShared, null);
                    FindLocations();
                }
            }

            IsListRefreshing = false;
            return true;
        }

        /// <summary>
        /// Searches older windows for trip data. The first query starts two days back and each
        /// further pass one more day, up to 30 passes, so the widest window starts 31 days back. It
        /// stops at the first non-null list, keeps only its first trip with both positions and
        /// replaces Locations with it; it raises no event.
        /// </summary>
        async void FindLocations()
        {
            var dateXDayAgo = DateTime.UtcNow.AddDays(-1);

            List<TripSummaryData> listOfTrips = null;
            var i = 0;
            do
            {
                dateXDayAgo = dateXDayAgo.AddDays(-1);

                var timestampAfter = (int)dateXDayAgo.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
                listOfTrips = await SynevelOperations.GetLocationSummaryDatas(_imei, _identityToken, timestampAfter);
                i++;
            } while (i < 30 && listOfTrips == null);

            if (listOfTrips == null)
            {
                return;
            }

            Locations = listOfTrips.Where(o => o.ignitionOffLocation.position != null
                                 && o.ignitionOnLocation.position != null).Take(1).ToList();
        }

        #region Engine
        /// <summary>
        /// Reuses EngineView and skips the load when EngineProperties already has entries.
        /// RefreshEngineInfosCommand forces a new load.
        /// </summary>
        void OpenEngineExecute()
        {
            if (_engineView == null)
            {
                _engineView = new EngineView();
            }
            IsLocation = false;
            IsTrips = false;
            IsEngine = true;
            IsLogs = false;
            MainContent = _engineView;
            IsListRefreshing = false;
            if (EngineProperties != null && EngineProperties.Count > 0)
            {
                return;
            }
            RefreshEngineInfos();
        }

        /// <summary>
        /// Builds the engine list in stages and publishes a new ObservableCollection after each
        /// stage, so the view shows diagnostics and ignition times before the data-flow search
        /// ends. Every stage adds to the same list, so each later collection repeats the earlier
        /// rows. A null data flow stops after the first stage. Any exception shows
        /// ErrorRetrievingData, and finally clears IsListRefreshing.
        /// </summary>
        public void RefreshEngineInfos()
        {
            CallAuthorizedService<Task>(async () =>
            {
                IsListRefreshing = true;
                try
                {
                    var car = await GetCarInfos();
                    var properties = new List<EngineProperty>();
                    if (car != null && car.diagnostics != null)
                    {
                        // Fuel is listed only above zero, so a zero reading hides the row.
                        if (car != null && car.diagnostics.fuelLevel > 0)
                        {
                            properties.Add(new EngineProperty
                            {
                                Property = TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.synevel.fuelLevel),
                                Value = car.diagnostics.fuelLevel + " %"
                            });
                        }
                        if (car != null && car.diagnostics.batteryVoltage != 0)
                        {
							// Voltage is shown by magnitude: a reading of -12 is flipped to 12
							// before formatting. Zero hides the row.
							if (car.diagnostics.batteryVoltage < 0)
							{
								car.diagnostics.batteryVoltage *= -1;
							}

							properties.Add(new EngineProperty
							{
								Property = TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.synevel.voltage),
								Value = car.diagnostics.batteryVoltage + " V"
							});
                        }
                    }

                    // The ignition rows come from the last element of Locations, so they are
                    // absent until RefreshLocations or FindLocations has filled it. A missing time
                    // is passed on as 0.
                    if (Locations != null)
                    {
                        var lastTrip = Locations.LastOrDefault();
                        if (lastTrip != null)
                        {
                            var lastIgnitionOn = DateHelper.UnixTimeStampToDateTime(lastTrip.ignitionOnTime.GetValueOrDefault()).ToString("dd/MM/yyyy, HH:mm");
                            properties.Add(new EngineProperty
                            {
                                Property = TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.synevel.lastIgnitionOn),
                                Value = lastIgnitionOn
                            });
                            var lastIgnitionOff = DateHelper.UnixTimeStampToDateTime(lastTrip.ignitionOffTime.GetValueOrDefault()).ToString("dd/MM/yyyy, HH:mm");
                            properties.Add(new EngineProperty
                            {
                                Property = TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.synevel.lastIgnitionOff),
                                Value = lastIgnitionOff
                            });
                        }
                    }
                    // First publish: diagnostics and ignition rows stay visible even if the
                    // data-flow search finds nothing.
                    EngineProperties = new ObservableCollection<EngineProperty>(properties);

                    // This call searches for a non-empty data flow; when none is found, the
                    // readings below are skipped.
                    var dataFlow = await GetLastDataFlow();
                    if (dataFlow == null)
                    {
                        return;
                    }

                    // Each data-flow reading is added only when greater than zero, so zero and
                    // negative values never produce a row.
                    if (dataFlow.rpm > 0)
                    {
                        properties.Add(new EngineProperty
                        {
                            Property = TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.synevel.rPM),
                            Value = dataFlow.rpm + ""
                        });
                    }
                    if (dataFlow.engineCoolantTemperature > 0)
                    {
                        properties.Add(new EngineProperty
                        {
                            Property = TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.synevel.engineCoolantTemperature),
                            Value = dataFlow.engineCoolantTemperature + "°C"
                        });
                    }
                    if (dataFlow.throttlePosition > 0)
                    {
                        properties.Add(new EngineProperty
                        {
                            Property = TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.synevel.throttlePosition),
                            Value = dataFlow.throttlePosition + " %"
                        });
                    }
                    if (dataFlow.engineDuty > 0)
                    {
                        properties.Add(new EngineProperty
                        {
                            Property = TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.synevel.engineDuty),
                            Value = dataFlow.engineDuty + " %"
                        });
                    }
                    if (dataFlow.intakeAirFlow > 0)
                    {
                        properties.Add(new EngineProperty
                        {
                            Property = TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.synevel.intakeAirflow),
                            Value = dataFlow.intakeAirFlow + " gr/sec"
                        });
                    }
                    if (dataFlow.intakeAirTemperature > 0)
                    {
                        properties.Add(new EngineProperty
                        {
                            Property = TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.synevel.intakeAirTemperature),
                            Value = dataFlow.intakeAirTemperature + "°C"
                        });
                    }
                    if (dataFlow.intakeAirPressure > 0)
                    {
                        properties.Add(new EngineProperty
                        {
                            Property = TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.synevel.intakeAirPressure),
                            Value = dataFlow.intakeAirPressure + " kPa"
                        });
                    }
                    if (dataFlow.malfunctionIndicatorLamp > 0)
                    {
                        properties.Add(new EngineProperty
                        {
                            Property = TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.synevel.malfunctionLampIndicator),
                            Value = dataFlow.malfunctionIndicatorLamp + " km"
                        });
                    }

                    EngineProperties = new ObservableCollection<EngineProperty>(properties);

                    // The speed row needs a GPS record from the last minute. Without one, the
                    // final publish repeats the rows from the data-flow stage.
                    var gpsRecord = await GetLastGpsData();

                    if (gpsRecord != null)
                    {
                        if (gpsRecord.gpsPosition.gpsSpeed > 0)
                        {
                            properties.Add(new EngineProperty
                            {
                                Property = TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.synevel.speed),
                                Value = dataFlow.speed / 10 * 3.6 + " km/h"
                            });
                        }
                    }

                    EngineProperties = new ObservableCollection<EngineProperty>(properties);

                }
                finally
                {
                    IsListRefreshing = false;
                }
            }, true, true, (e) =>
            {
                ShowSynevelErrorMessage();
            });
        }

        /// <summary>
        /// Reads the identity token and profile fresh on each call rather than using the fields.
        /// Any exception becomes null, so callers treat a failed call like a car without data.
        /// </summary>
        async Task<SynevelCarData> GetCarInfos()
        {
            try
            {
                var identityToken = ShellViewModel.GetUserToken(true);
                var profile = ShellViewModel.GetUser<LorreVikProfile>();
                return await SynevelOperations.GetCarDataFromUserUUID(identityToken, profile.SynevelUuid, (int)_wlsvm.WhiteLabelIdentifier);
            }
            catch (Exception) { }
            return null;
        }

        /// <summary>
        /// Asks for GPS records from the last 60 seconds. An empty reply, or one without records,
        /// gives null; otherwise the last record in the list is returned.
        /// </summary>
        async Task<GpsData> GetLastGpsData()
        {
            var dateInMinus = DateTime.UtcNow;
            dateInMinus = dateInMinus.AddMinutes(-1);
            var timestampAfter = (int)dateInMinus.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;

            var gpsDatasResult = await SynevelOperations.GetGpsDatas(_imei, _identityToken, timestampAfter);

            if (string.IsNullOrEmpty(gpsDatasResult))
            {
                return null;
            }
            var gpsDatas = JsonConvert.DeserializeObject<SynevelObject>(gpsDatasResult);

            if (gpsDatas != null
                && gpsDatas._embedded != null && gpsDatas._embedded.GpsDataList != null && gpsDatas._embedded.GpsDataList.Count > 0)
            {
                return gpsDatas._embedded.GpsDataList.LastOrDefault();
            }
            return null;
        }

        async Task<SynevelVehicleDataFlow> GetLastDataFlow()
        {
            var dateAfter = DateTime.UtcNow;
            SynevelObject dataFlows = null;
            var i = 0;
            // Each pass widens the window by one more day back from now (1, 2, 3... days), for at
            // most 30 passes, and a response that fails to parse is ignored so the next, wider
            // window is tried.
            do
            {
                dateAfter = dateAfter.AddDays(-1);
                var timestampAfter = (int)dateAfter.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
                var dataFlowsResult = await SynevelOperations.GetVehicleDataFlow(_identityToken, _imei, timestampAfter);
                i++;

                if (!string.IsNullOrEmpty(dataFlowsResult))
                {
	                try
	                {
		                dataFlows = JsonConvert.DeserializeObject<SynevelObject>(dataFlowsResult);
                    }
	                catch (Exception)
	                {
	                }
                }
            } while (i < 30 && (dataFlows == null || dataFlows._embedded == null || dataFlows._embedded.VehicleDataFlows == null || dataFlows._embedded.VehicleDataFlows.Count <= 0));

            // Like the others, the loop stops after 30 attempts; when no non-empty flow list was
            // parsed, null is returned.
            return dataFlows?._embedded?.VehicleDataFlows?.LastOrDefault();
        }
        #endregion

        #region Trips
        /// <summary>
        /// Reuses TripsView and loads trips only when MyTrips is empty. Pull-to-refresh goes
        /// through LoadTrips instead.
        /// </summary>
        void OpenTripsExecute()
        {
            if (_tripsView == null)
            {
                _tripsView = new TripsView();
            }
            IsLocation = false;
            IsTrips = true;
            IsEngine = false;
            IsLogs = false;
            MainContent = _tripsView;
            IsListRefreshing = false;
            if (MyTrips != null && MyTrips.Count > 0)
            {
                return;
            }
            LoadTrips();
        }

        /// <summary>
        /// Loads the trips as a service call, for the trips tab and its pull-to-refresh; a failure
        /// goes to ManageSynevelError.
        /// </summary>
        void LoadTrips()
        {
            CallAuthorizedService<Task>(async () =>
            {
                await RefreshTrips();
                IsListRefreshing = false;
            },
            true, true, ManageSynevelError);
        }

        /// <summary>
        /// Finds the newest non-empty trip window. The start begins at midnight two days before
        /// today and moves one day further back on each pass, so the first query covers from three
        /// days back and the 30th from 32 days back. The start it reaches stays in
        /// _lastDateTimeAfter and _lastTimestampAfter, which IsAddingTripsNeeded pages from, so
        /// this must run first.
        /// </summary>
        public async Task<bool> RefreshTrips()
        {
            IsListRefreshing = true;
            _lastDateTimeAfter = DateTime.Today.AddDays(-2);

            List<TripSummaryData> summaryDatas = null;
            var i = 0;
            do
            {
                _lastDateTimeAfter = _lastDateTimeAfter.AddDays(-1);
                _lastTimestampAfter = (int)_lastDateTimeAfter.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
                summaryDatas = await SynevelOperations.GetTripSummaryDatas(_imei, _identityToken, _lastTimestampAfter, 0);
                i++;
            } while (i < 30 && (summaryDatas == null || summaryDatas.Count <= 0));

            if (summaryDatas != null)
            {
                // Labels are built per trip: arrival and departure as date and time, and distance
                // divided by 1000 with every dot in that label turned into a comma. Average speed
                // is that distance over the hours between ignition on and off, rounded to two
                // decimals: 30000 becomes 30, and 30 over 0.5 hours gives 60 km/h.
                foreach (var item in summaryDatas)
                {
                    var date = DateHelper.UnixTimeStampToDateTime(item.ignitionOffTime.GetValueOrDefault());
                    item.ignitionOffLabel = TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.synevel.arrival) + " : " + date.ToString("dd/MM/yyyy") + " " + TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.synevel.at) + " " + date.ToString("HH:mm");
                    var date2 = DateHelper.UnixTimeStampToDateTime(item.ignitionOnTime.GetValueOrDefault());
                    item.ignitionOnLabel = TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.synevel.departure) + " : " + date2.ToString("dd/MM/yyyy") + " " + TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.synevel.at) + " " + date2.ToString("HH:mm");
                    item.drivingDistanceLabel = (TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.synevel.drivingDistance) + " : " + item.drivingDistance.Value / 1000 + " km").Replace('.', ',');
                    item.maxSpeedLabel = TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.synevel.maxSpeed) + " : " + item.maxSpeed + " km/h";

                    // hh holds the average speed in km/h, not a number of hours.
                    var hh = item.drivingDistance.Value / 1000 / date.Subtract(date2).TotalHours;

                    item.averageSpeedLabel = TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.synevel.averageSpeed) + " : " + Math.Round(hh, 2) + " km/h";
                }
                _trips = summaryDatas;
                // The service order is reversed before display. IsAddingTripsNeeded reverses each
                // older page the same way and appends it after.
                _trips.Reverse();
                // MyTrips is replaced, not updated, so a refresh drops any pages
                // IsAddingTripsNeeded appended.
                MyTrips = new MvvmHelpers.ObservableRangeCollection<TripSummaryData>(_trips);
                IsListRefreshing = false;
            }
            return true;
        }

        void OpenDetailTripExecute(TripSummaryData trip)
        {
            var pars = new NavigationParameters();
            pars.Parameters.Add("Trips", trip);
            // The trip goes to TripDetailPage under the Trips key.
            ShellViewModel.NavigateToPage(typeof(TripDetailPage), false, pars, true);
        }
        #endregion
        #region Logs
        /// <summary>
        /// Only switches the tab; no data is fetched here.
        /// </summary>
        void OpenLogsExecute()
        {
            if (_logsView == null)
            {
                _logsView = new LogsView();
            }
            IsLocation = false;
            IsTrips = false;
            IsEngine = false;
            IsLogs = true;
            MainContent = _logsView;
        }

        /// <summary>
        /// Opens LogsPage with the type identifier, not the display text, under the LogType key.
        /// </summary>
        public void OpenLogTypeExecute(LogType type)
        {
            var pars = new NavigationParameters();
            pars.Parameters.Add("LogType", type.Type);
            ShellViewModel.NavigateToPage(typeof(LogsPage), false, pars, true);
        }

        #endregion

        /// <summary>
        /// Always throws: an access-denied type from the service becomes
        /// UnauthorizedAccessException, which ManageSynevelError handles by sending the user to login,
        /// and anything else becomes a plain Exception carrying the service message.
        /// </summary>
        public void DeserializeError(string jsonError)
        {
            var e = JsonConvert.DeserializeObject<SynevelError>(jsonError);
            // Only this exact exceptionType string counts as access denied; any other value throws
            // the generic exception.
            if (e.exceptionType == "be.connectedcar.zuul.exception.AccessDeniedException")
            {
                throw new UnauthorizedAccessException();
            }
            throw new Exception(e.message);
        }

        /// <summary>
        /// Selecting the mode that is already active does nothing. Otherwise the cached car data is
        /// sent again without a new call, and it is null if no load has finished.
        /// </summary>
        public void CurrentLocationExecute()
        {
            if (IsCurrentLocation)
            {
                return;
            }
            IsCurrentLocation = true;
            IslastHourLocation = false;
            IslastDayLocation = false;
            LoadLocation?.Invoke(SynevelCarDataShared, null);
        }

        /// <summary>
        /// Keeps the cached Locations whose ignition-off time, in Unix seconds, is at or after one
        /// hour ago. With no Locations loaded, the car data is sent instead. No service call is
        /// made.
        /// </summary>
        public void LastHourLocationExecute()
        {
            if (IslastHourLocation)
            {
                return;
            }
            IsCurrentLocation = false;
            IslastHourLocation = true;
            IslastDayLocation = false;
            var dateInMinus = DateTime.UtcNow;
            dateInMinus = dateInMinus.AddHours(-1);

            var timestampAfter = (int)dateInMinus.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
            if (LoadLocation != null)
            {
                if (Locations != null)
                {
                    LoadLocation(Locations.Where(o => o.ignitionOffTime >= timestampAfter).ToList(), null);
                }
                else
                {
                    LoadLocation(SynevelCarDataShared, null);
                }
            }
        }

        /// <summary>
        /// Works like the hour mode with a 24-hour cutoff, again using only cached data.
        /// </summary>
        public void LastDayLocationExecute()
        {
            if (IslastDayLocation)
            {
                return;
            }
            IsCurrentLocation = false;
            IslastHourLocation = false;
            IslastDayLocation = true;
            var dateInMinus = DateTime.UtcNow;
            dateInMinus = dateInMinus.AddDays(-1);

            var timestampAfter = (int)dateInMinus.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
            if (LoadLocation != null)
            {
                if (Locations != null)
                {
                    LoadLocation(Locations.Where(o => o.ignitionOffTime >= timestampAfter).ToList(), null);
                }
                else
                {
                    LoadLocation(SynevelCarDataShared, null);
                }
            }
        }

        /// <summary>
        /// Called with a trip from the list. It pages older trips only when that trip's
        /// ignitionOnTime equals the last MyTrips entry's. Each pass moves the previous start into
        /// the upper bound and the start 7 days further back, so if RefreshTrips stopped at D the
        /// windows are D-7..D, then D-14..D-7, up to 8 passes or 56 days. A non-null reply, even an
        /// empty one, ends the loop.
        /// </summary>
        public void IsAddingTripsNeeded(TripSummaryData trip)
        {
            var lastTrip = MyTrips.LastOrDefault();
            // An empty list returns at once without loading.
            if (lastTrip == null)
            {
                return;
            }

            if (trip.ignitionOnTime == lastTrip.ignitionOnTime)
            {
                // Set outside the service call and cleared at the end of its body.
                IsListRefreshing = true;
                CallAuthorizedService<Task>(async () =>
                {
                    var i = 0;
                    bool needToCallOtherDay;
                    do
                    {
                        i++;
                        _lastTimestampBefore = _lastTimestampAfter;
                        _lastDateTimeAfter = _lastDateTimeAfter.AddDays(-7);
                        _lastTimestampAfter = (int)_lastDateTimeAfter.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;

                        var summaryDatas = await SynevelOperations.GetTripSummaryDatas(_imei, _identityToken, _lastTimestampAfter, _lastTimestampBefore);
                        if (summaryDatas != null)
                        {
                            foreach (var item in summaryDatas)
                            {
                                var date = DateHelper.UnixTimeStampToDateTime(item.ignitionOffTime.GetValueOrDefault());
                                item.ignitionOffLabel = TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.synevel.arrival) + " : " + date.ToString("dd/MM/yyyy") + " " + TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.synevel.at) + " " + date.ToString("HH:mm");
                                var date2 = DateHelper.UnixTimeStampToDateTime(item.ignitionOnTime.GetValueOrDefault());
                                item.ignitionOnLabel = TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.synevel.departure) + " : " + date2.ToString("dd/MM/yyyy") + " " + TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.synevel.at) + " " + date2.ToString("HH:mm");
                                item.drivingDistanceLabel = (TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.synevel.drivingDistance) + " : " + item.drivingDistance.Value / 1000 + "km").Replace('.', ',');
                                item.maxSpeedLabel = TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.synevel.maxSpeed) + " : " + item.maxSpeed.ToString() + " km/h";

                                var hh = item.drivingDistance.Value / 1000 / (date.Subtract(date2).TotalHours);

                                item.averageSpeedLabel = TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.synevel.averageSpeed) + " : " + Math.Round(hh, 2) + " km/h";
                            }
                            needToCallOtherDay = false;
                            // Older trips are labelled as in RefreshTrips, reversed and appended.
                            // ScrollEvent then receives the former last trip.
                            summaryDatas.Reverse();
                            MyTrips.AddRange(summaryDatas, NotifyCollectionChangedAction.Add);
                            RaiseScrollEvent(lastTrip);
                        }
                        else
                        {
                            needToCallOtherDay = true;
                        }
                    } while (needToCallOtherDay && i < 8);

                    IsListRefreshing = false;
                },
                true, true, ManageSynevelError);
            }
        }

        /// <summary>
        /// Carries its trip as the sender, with null event arguments.
        /// </summary>
        public event EventHandler ScrollEvent;

        public void RaiseScrollEvent(TripSummaryData trip)
        {
            ScrollEvent?.Invoke(trip, null);
        }

        /// <summary>
        /// Used by RefreshEngineInfos for any failure. Unlike ManageSynevelError, it never sends
        /// the user to login.
        /// </summary>
        public void ShowSynevelErrorMessage()
        {
            var title = TranslatorManager.GetTranslation("Information");
            var message = TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.synevel.ErrorRetrievingData);
            ShellViewModel.ShowMessage(title, message, "Ok");
        }

        void SetTheLogTypes()
        {
            // Each entry pairs a display text with the type identifier that OpenLogTypeExecute
            // sends to LogsPage. The list is fixed and is built once, from the constructor.
            LogTypes = new List<LogType>
            {
                new LogType
                {
                    Text = "Driving Tired",
                    Type = "be.connectedcar.interpreter.data.drivingbehavior.DrivingTired"
                },
                new LogType
                {
                    Text = "Exceed Idle",
                    Type = "be.connectedcar.interpreter.data.drivingbehavior.ExceedIdle"
                },
                new LogType
                {
                    Text = "Sharp Turn",
                    Type = "be.connectedcar.interpreter.data.drivingbehavior.SharpTurn"
                },
                new LogType
                {
                    Text = "Sudden Acceleration",
                    Type = "be.connectedcar.interpreter.data.drivingbehavior.SuddenAcceleration"
                },
                new LogType
                {
                    Text = "Sudden Deceleration",
                    Type = "be.connectedcar.interpreter.data.drivingbehavior.SuddenDeceleration"
                },
                new LogType
                {
                    Text = "Gps Data",
                    Type = "be.connectedcar.interpreter.data.gpsdata.GpsData"
                },
                new LogType
                {
                    Text = "Ignition Off",
                    Type = "be.connectedcar.interpreter.data.tripdata.IgnitionOff"
                },
                new LogType
                {
                    Text = "Ignition On",
                    Type = "be.connectedcar.interpreter.data.tripdata.IgnitionOn"
                },
                new LogType
                {
                    Text = "Trip Summary Data",
                    Type = "be.connectedcar.interpreter.data.tripdata.TripSummaryData"
                },
                new LogType
                {
                    Text = "Vin Code",
                    Type = "be.connectedcar.interpreter.data.vehicledata.VinCode"
                },
                new LogType
                {
                    Text = "Device Disconnect",
                    Type = "be.connectedcar.interpreter.data.vehiclesecuredata.DeviceDisconnect"
                },
                new LogType
                {
                    Text = "Dtc Data",
                    Type = "be.connectedcar.interpreter.data.vehiclesecuredata.DtcData"
                },
                new LogType
                {
                    Text = "Low Battery Voltage",
                    Type = "be.connectedcar.interpreter.data.vehiclesecuredata.LowBatteryVoltage"
                },
                new LogType
                {
                    Text = "Suspected Collision",
                    Type = "be.connectedcar.interpreter.data.vehiclesecuredata.SuspectedCollision"
                },
                new LogType
                {
                    Text = "Vibration After Ignition Off",
                    Type = "be.connectedcar.interpreter.data.vehiclesecuredata.VibrationAfterIgnitionOff"
                }
            };
        }
    }
}
