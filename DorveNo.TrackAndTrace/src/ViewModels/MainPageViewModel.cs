/*
 * Runs a track-and-trace screen for one assistance case. The constructor reads white-label
 * settings, tokens, the tester flag and cached ETA and first-event data, seeds the event list with
 * greeting events, and shows the status view. NavigatedTo then finds the case's cidDos in one of
 * three places: application properties first, then navigation parameters, and otherwise a lookup
 * by phone number and SmartCall ID. It then loads the events. State is shared with the rest of the
 * app through the ShellViewModel's in-memory application properties and its persistent store,
 * under string keys such as "cidDos", "ETA", "FirstEventDate" and "EventLabelsKey". Several
 * loaders are async void, so they can finish after the constructor or NavigatedTo has returned.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Microsoft.Practices.Unity;
using MobileFabric.Communication.Classes;
using MobileFabric.Infrastructure.Classes;
using MobileFabric.Infrastructure.Interfaces;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using DorveNo.Common.Classes;
using DorveNo.Common.Interfaces;
using DorveNo.DataTransferObjects.DTO;
using DorveNo.DataTransferObjects.DTO.TrackAndTrace;
using DorveNo.Operations.Assistance;
using DorveNo.Operations.Vehicles;
using DorveNo.TrackAndTrace.UserControls;
using TK.CustomMap;

namespace DorveNo.TrackAndTrace.ViewModels
{
    public partial class MainPageViewModel : MyViewModel, INavigated
    {
        /// <summary>
        /// OpenPictureCommand raises this with null EventArgs, so handlers must not read the
        /// argument.
        /// </summary>
        public event EventHandler ShowAddMediaPopUpExecuted;
        public event EventHandler ShowPreviewPopUpExecuted;
        private bool _hasBackClicked = false;
        public event EventHandler ShowArrivalTimeExecuted;
        public event EventHandler ShowStatusExecuted;
        public event EventHandler ReloadPictureVideoDisplay;

        private List<DataTransferObjects.DTO.TrackAndTrace.Action> _actions;
        DataTransferObjects.DTO.TrackAndTrace.Action _action;
        /// <summary>
        /// Minutes or other ETA units are not interpreted here; the value is copied from the "ETA"
        /// application property or the persistent store, and stays 0 when neither holds an int.
        /// </summary>
        private int _eta;
        private IWhiteLabelSettings _wlsvm;

        /// <summary>
        /// Stays default(DateTime) when neither the "FirstEventDate" application property nor the
        /// persistent store supplies a value.
        /// </summary>
        private DateTime _firstEventDateTime;
        /// <summary>
        /// Comes from the "cidDos" application property, a navigation parameter, or the GetCiddos
        /// lookup; while it is null, the one-minute timer skips the event refresh.
        /// </summary>
        private string _cidDos;
        /// <summary>
        /// Read from the "Token" application property by SetTokens, or fetched by
        /// GetAllEventsLabels when that left it null.
        /// </summary>
        private string _touringToken;
        private string _token;
        private int _exceptionWaitingDelay = 1000;
        /// <summary>
        /// Both refresh timers stop at their next tick once this is false, because each callback
        /// returns it.
        /// </summary>
        public bool IsTimerRunning = false;
        private List<Event> _events;

        /// <summary>
        /// The 15-second patrol refresh runs only while this is non-empty.
        /// </summary>
        private string _patrolID;
        
        /// <summary>
        /// Tick counters; they grow on every tick, including ticks that skip the refresh.
        /// </summary>
        int ievent = 0;
        int ipatrol = 0;
      
        /// <summary>
        /// While true, the patrol-location refresh is skipped even if the map is shown.
        /// </summary>
        bool has005B = false;
        int _lastCountEvent = 0;
        private bool _isSendingEscalation = false;

        private bool _isEscalationAlreadySent = false;

        private TTCancel _ttCancel;
        private TTStatus _ttStatus;
        private TTAddPicture _ttAddPicture;

        /// <summary>
        /// Filled from TranslatorManager.GetLanguage during construction.
        /// </summary>
        int language = 0;
        /// <summary>
        /// Cached label list shared through the "EventLabelsKey" application property and persisted
        /// under the same key.
        /// </summary>
        List<EventLabels> labels;
        public EventHandler ShowMapRequested;
        public EventHandler HideMapRequested;


        #region Properties


        ObservableCollection<Event> _eventList;
        public ObservableCollection<Event> EventList
        {
            get { return _eventList; }
            set { SetField(ref _eventList, value); }
        }

        private bool _isMap;
        public bool IsMap
        {
            get { return _isMap; }
            set { SetField(ref _isMap, value); }
        }

        private bool _isStatus;
        public bool IsStatus
        {
            get { return _isStatus; }
            set { SetField(ref _isStatus, value); }
        }

        private bool _isCancel;
        public bool IsCancel
        {
            get { return _isCancel; }
            set { SetField(ref _isCancel, value); }
        }

        private bool _isCancelCheckboxSelected;

        public bool IsCancelCheckboxSelected
        {
            get { return _isCancelCheckboxSelected; }
            set { SetField(ref _isCancelCheckboxSelected, value); }
        }

        private bool _isEscalationVisible;

        public bool IsEscalationVisible
        {
            get { return _isEscalationVisible; }
            set { SetField(ref _isEscalationVisible, value); }
        }

        private bool _isPicture;

        public bool IsPicture
        {
            get { return _isPicture; }
            set { SetField(ref _isPicture, value); }
        }

        private bool _isContentViewNull;

        public bool IsContentViewNull
        {
            get { return _isContentViewNull; }
            set { SetField(ref _isContentViewNull, value); }
        }


        private bool _isArrivalTimeShown;
        public bool IsArrivalTimeShown
        {
            get { return _isArrivalTimeShown; }
            set { SetField(ref _isArrivalTimeShown, value); }
        }

        private bool _isStatusShown;
        public bool IsStatusShown
        {
            get { return _isStatusShown; }
            set { SetField(ref _isStatusShown, value); }
        }

        private bool _isTester;
        /// <summary>
        /// Read from the "IsTester" application property in the constructor, after SetTabContent
        /// has already run.
        /// </summary>
        public bool IsTester
        {
            get { return _isTester; }
            set { SetField(ref _isTester, value); }
        }

        private ContentView _mainContent;

        public ContentView MainContent
        {
            get { return _mainContent; }
            set { SetField(ref _mainContent, value); }
        }

        private AssistanceMedia _selectedPicture;
        public AssistanceMedia SelectedPicture
        {
            get { return _selectedPicture; }
            set { SetField(ref _selectedPicture, value); }
        }

        private List<AssistanceMedia> _pictures;
        public List<AssistanceMedia> Pictures
        {
            get { return _pictures; }
            set { SetField(ref _pictures, value); }
        }

        private string _displayETA;
        public string DisplayETA
        {
            get { return _displayETA; }
            set { SetField(ref _displayETA, value); }
        }

        private string _arrivalTimeMessage;
        public string ArrivalTimeMessage
        {
            get { return _arrivalTimeMessage; }
            set { SetField(ref _arrivalTimeMessage, value); }
        }

        private int _arrivalTime;
        public int ArrivalTime
        {
            get { return _arrivalTime; }
            set { SetField(ref _arrivalTime, value); }
        }

        private string _statusMessage;
        public string StatusMessage
        {
            get { return _statusMessage; }
            set { SetField(ref _statusMessage, value); }
        }

        private bool _isShowMap;
        public bool IsShowMap
        {
            get { return _isShowMap; }
            set { SetField(ref _isShowMap, value); }
        }

        private Position _sinisterLocation;
        public Position SinisterLocation
        {
            get { return _sinisterLocation; }
            set { SetField(ref _sinisterLocation, value); }
        }

        private Position _mapCenter;
        public Position MapCenter
        {
            get { return _mapCenter; }
            set { SetField(ref _mapCenter, value); }
        }

        private Position _patrolPosition;
        public Position PatrolPosition
        {
            get { return _patrolPosition; }
            set { SetField(ref _patrolPosition, value); }
        }

        private string _lastRefreshDate;
        public string LastRefreshDate
        {
            get { return _lastRefreshDate; }
            set { SetField(ref _lastRefreshDate, value); }
        }

        private bool _showPicturePopUp;
        public bool ShowPicturePopUp
        {
            get { return _showPicturePopUp; }
            set { SetField(ref _showPicturePopUp, value); }
        }

        private bool _showPopupPreview;
        public bool ShowPopupPreview
        {
            get { return _showPopupPreview; }
            set { SetField(ref _showPopupPreview, value); }
        }

        private string _FreeTextCancelMission;
        public string FreeTextCancelMission
        {
            get { return _FreeTextCancelMission; }
            set { SetField(ref _FreeTextCancelMission, value); }
        }

        private bool _isListRefreshing;
        public bool IsListRefreshing
        {
            get { return _isListRefreshing; }
            set { SetField(ref _isListRefreshing, value); }
        }

        private ContentView _popupToDisplay;
        public ContentView PopupToDisplay
        {
            get { return _popupToDisplay; }
            set { SetField(ref _popupToDisplay, value); }
        }

        private ContentView _tabContent;
        public ContentView TabContent
        {
            get { return _tabContent; }
            set { SetField(ref _tabContent, value); }
        }

        private bool _isDigitalIntake;
        public bool IsDigitalIntake
        {
            get { return _isDigitalIntake; }
            set { SetField(ref _isDigitalIntake, value); }
        }

        #endregion

        #region Command
        /// <summary>
        /// Each command is an expression-bodied property, so every read builds a new Command
        /// instance; a binding keeps whichever instance it read.
        /// </summary>
        public ICommand OpenPictureCommand => new Command(() => { ShowAddMediaPopUpExecuted?.Invoke(this, null); });
        public ICommand OpenPreviewCommand => new Command<AssistanceMedia>(OpenPreviewExecute);
        public ICommand SendPictureCommand => new Command(SendPictureExecute);
        public ICommand TakePicture => new Command(TakePictureExecute);
        public ICommand SelectPicture => new Command(SelectPictureExecute);
        public ICommand MakeVideo => new Command(MakeVideoExecute);
        public ICommand SelectVideo => new Command(SelectVideoExecute);
        public ICommand CancelPopup => new Command(CancelPopupExecute);
        public ICommand BackCommand => new Command(BackExecute);

        public ICommand OpenTTMapCommand => new Command(OpenTTMapExecute);
        public ICommand OpenTTStatusCommand => new Command(OpenTTStatusExecute);
        public ICommand OpenTTCancelCommand => new Command(OpenTTCancelCommandExecute);
        public ICommand TTCancelCommand => new Command(TTCancelCommandExecute);
        public ICommand SelectIsCancelCheckboxCommand => new Command(SelectIsCancelCheckboxCommandExecute);
        public ICommand OpenTTAddPictureCommand => new Command(OpenTTAddPictureExecute);
        public ICommand OpenArrivalTimeMessageCommand => new Command(OpenArrivalTimeMessageExecute);
        public ICommand RefreshCommand => new Command(RefreshCommandExecute);
        public ICommand PracticalAdviceCommand => new Command(PracticalAdviceExecute);
        public ICommand EscalationCommand => new Command(EscalationExecute);
    
    #endregion

    #region TrackAndTrace
        /// <summary>
        /// The order of steps matters. _wlsvm must be set before SetTabContent and SetFirstEvents
        /// read it, and SetTokens must run before GetAllEventsLabels so the label fetch can reuse
        /// the stored token. SetFirstEvents and LoadEscalationAndFeedbackData are async void, so
        /// EventList stays null until SetFirstEvents reaches its end.
        /// </summary>
        public MainPageViewModel(IUnityContainer container, IShellViewModel shellViewModel,
            NavigationParameters navigationParameters) : base(container, shellViewModel)
        {
            // Set before anything starts timers, so the first timer ticks do not stop immediately.
            IsTimerRunning = true;
            // If ShellViewModel does not implement IWhiteLabelSettings, _wlsvm is null, and
            // SetTabContent and SetFirstEvents dereference it.
            _wlsvm = ShellViewModel as IWhiteLabelSettings; // white label settings 
            SetTabContent();

            IsEscalationVisible = false;
            // This loads the cached ETA and first-event date, then calls SetEscalationTimer;
            // escalation starts hidden.
            LoadEscalationAndFeedbackData();
            _lastCountEvent = 0;
            SetTokens();

            // The "as bool?" cast yields null for a missing or non-bool value, which leaves
            // IsTester false.
            if (ShellViewModel.ApplicationProperties.ContainsKey("IsTester"))
            {
                bool? testerTemp = ShellViewModel.GetApplicationProperty("IsTester") as bool?;
                if (testerTemp != null)
                {
                    IsTester = testerTemp.Value;
                }
            }

            // get events for the cidDos

            _events = new List<Event>();
            // SetFirstEvents fills this list and copies it into a new EventList; _events itself
            // stays empty here.
            List<Event> listTemp = new List<Event>();
            SetFirstEvents(navigationParameters, listTemp);

            // A parameterless Position is latitude 0 and longitude 0 until real coordinates
            // arrive.
            SinisterLocation = new Position();
            MapCenter = new Position();
            PatrolPosition = new Position();
            language = TranslatorManager.GetLanguage();
           

            // get labels
            GetAllEventsLabels();
        

            // Starts empty so bindings have a list before any media is added.
            Pictures = new List<AssistanceMedia>();
            _ttStatus = new TTStatus();

            // The status view is the first content shown, which is why IsStatus is set true and
            // IsContentViewNull false.
            MainContent = _ttStatus;

            IsContentViewNull = false;
            IsStatus = true;
        }

    /// <summary>
    /// Left empty; this screen loads its data in the constructor and in NavigatedTo.
    /// </summary>
    public override void LoadData(NavigationParameters navigationParameters)
    {
    }
    
    /// <summary>
    /// This marks track-and-trace as active, then picks the cidDos source in priority order. A
    /// non-null stored "cidDos" wins over a navigation parameter, and only when neither exists is
    /// the ID looked up from phone number and SmartCall ID. In the first two cases the ID is
    /// persisted and events load at once.
    /// </summary>
    public async void NavigatedTo(NavigationParameters navigationParameters)
        {
            ShellViewModel.SetApplicationProperty("IsTTActive",true);
            // if cid dos already exist
            if(ShellViewModel.ApplicationProperties.ContainsKey("cidDos") && ShellViewModel.GetApplicationProperty("cidDos") != null)
            {
                // The "as string" cast yields null if the stored value is not a string.
                _cidDos = ShellViewModel.GetApplicationProperty("cidDos") as string;
                ShellViewModel.SavePersistentPropertyAsync("cidDos", _cidDos);
                GetEventsForCidDos(true);
            }
            
            // if cid dos from notification
            else if (navigationParameters.Parameters.ContainsKey("cidDos"))
            {
                // Same entry as the dictionary indexer; ToString turns whatever object was passed
                // into the ID text.
                _cidDos = navigationParameters.Parameters.First(o => o.Key == "cidDos").Value.ToString();
                ShellViewModel.SavePersistentPropertyAsync("cidDos", _cidDos);
                GetEventsForCidDos(true);
            }
            
            // for the tester
            else
            {
                // The map is hidden before the lookup, because no patrol or case location is known
                // yet.
                RaiseHideMapRequested();
                //Get cidDos with phone number and smartCall
              
                string phoneNumber = ShellViewModel.GetApplicationProperty("PhoneNumber") as string;
                string smartCallId = ShellViewModel.GetApplicationProperty("SmartCallId") as string;
                CheckIfCidDosExist(phoneNumber, smartCallId);
            }
            
            // remove all parameters, because after navigation occured there is a chance that
            // these parameters would be set again
            navigationParameters.Parameters.Clear();
        }

        /// <summary>
        /// Does nothing; IsTimerRunning is left unchanged when the page is left.
        /// </summary>
        public void NavigatedFrom()
        {
        }

        /// <summary>
        /// Also serves as the retry action of the timeout dialog in GetCiddos.
        /// </summary>
        private void CheckIfCidDosExist(string phoneNumber, string smartCallId)
        {
            // GetCiddos is synchronous inside this async lambda, so GetEvents and both refresh
            // timers start only after _cidDos has been looked up from the phone number and
            // SmartCall ID.
            CallAuthorizedService(async ()  =>
            {
                // If this throws, GetEvents and StartGetEventsTimer are skipped and the exception
                // leaves the lambda into CallAuthorizedService.
                GetCiddos(phoneNumber, smartCallId);

                // Get the events from the server

                GetEvents();

                // Start refreshing the events
                StartGetEventsTimer();
            }, false, true);        
        }
        
        /// <summary>
        /// Labels come from the in-memory "EventLabelsKey" property when it holds a non-empty list.
        /// Otherwise they are fetched from the server and stored both in application properties and
        /// in the persistent store. The empty final callback means a failed fetch has no extra
        /// handling here.
        /// </summary>
        private void GetAllEventsLabels()
        {
            // The "as List<EventLabels>" cast yields null when the key is absent or holds another
            // type, which triggers the fetch below.
            labels = ShellViewModel.GetApplicationProperty("EventLabelsKey") as List<EventLabels>;
            CallAuthorizedService(async () =>
            {
                // A token is fetched only when SetTokens found no "Token" property.
                if (_touringToken == null)
                {
                    _touringToken = await VehiclesOperations.GetToken("_p_");
                }

                if (labels == null || labels.Count == 0)
                {
                    labels = await AssistanceOperations.GetPotentialAllEventLabels(_touringToken);
                    ShellViewModel.SetApplicationProperty("EventLabelsKey", labels);
                    ShellViewModel.SavePersistentPropertyAsync("EventLabelsKey", labels);
                }
            }, false, true, null, () =>
            {
            });
        }

        /// <summary>
        /// A non-empty persisted "IsDigitalIntakeKey" forces the digital-intake flag into the
        /// navigation parameters unless a value is already there. For digital intake, a greeting
        /// containing the cidDos is added before the default greeting. Example: digital intake with
        /// cidDos "A1" gives two events, the first with "%s" replaced by "A1", IsFirst and
        /// IsNotLastEvent set; otherwise only the default greeting is added and marked IsFirst.
        /// </summary>
        private async void SetFirstEvents(NavigationParameters navigationParameters, List<Event> events)
        {
            var test = await ShellViewModel.LoadPersistentPropertyAsync<string>("IsDigitalIntakeKey", null);
            if (!string.IsNullOrEmpty(test))
            {
                if (!navigationParameters.Parameters.ContainsKey("IsDigitalIntakeKey"))
                {
                    navigationParameters.Parameters.Add("IsDigitalIntakeKey", true);
                }
            }

            // Check if this a digital intake or not (coming from the map)
            if (navigationParameters.Parameters.ContainsKey("IsDigitalIntakeKey"))
            {
                // This unboxing cast requires the stored value to be a bool; any other type throws
                // InvalidCastException.
                IsDigitalIntake = (bool) navigationParameters.Parameters["IsDigitalIntakeKey"];
                if (IsDigitalIntake)
                {
                    // Extract the cidDos from navignationParameters
                    if (navigationParameters.Parameters.ContainsKey("cidDos"))
                    {
                        // Without a "cidDos" parameter, _cidDos keeps its earlier value.
                        _cidDos = navigationParameters.Parameters.First(o => o.Key == "cidDos").Value.ToString();
                    }

                    var text = TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.trackAndTrace.firstMessageDigital);
                    // If _cidDos is null, string.Replace with a null new value removes each "%s"
                    // instead of inserting text.
                    text = text.Replace("%s", _cidDos);

                    events.Add(new Event()
                    {
                        EventLabel = text,
                        IsNotLastEvent = true
                    });
                }
            }

            var textDefault = TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.trackAndTrace.firstMessage);
            events.Add(new Event()
            {
                EventLabel = textDefault
            });

            // The default greeting was just added, so this holds and the earliest event in the
            // list gets IsFirst.
            if (events.Count > 0)
            {
                events.First().IsFirst = true;
            }
            foreach (var evt in events)
            {
                // Each event gets a back-reference to this view model.
                evt.ParentViewModel = this;
            }


            // A new collection replaces EventList rather than adding to the old one.
            EventList = new ObservableCollection<Event>(events);
        }

        private void SetTokens()
        {
            // Without a "Token" property, _touringToken stays as it was, and GetAllEventsLabels
            // fetches one.
            if (ShellViewModel.ApplicationProperties.ContainsKey("Token"))
            {
                _touringToken = ShellViewModel.GetApplicationProperty("Token") as string;
            }
            _token = ShellViewModel.GetUserToken(true);
        }

        /// <summary>
        /// The tabs are picked from white-label options. addPhoto or the tester flag gives
        /// NormalTabs; otherwise cancelMission gives the map/status/cancel tabs, and anything else
        /// gives map/status tabs. For example, addPhoto false and cancelMission true gives
        /// MapStatusCanceTabs. With null WhiteLabelSettings, TabContent is not set.
        /// </summary>
        private void SetTabContent()
        {
            if (_wlsvm.WhiteLabelSettings != null)
            {
            
                if (_wlsvm.WhiteLabelSettings.global.options.addPhoto || IsTester)
                {
                    TabContent = new NormalTabs();
                }
                else if (_wlsvm.WhiteLabelSettings.global.options.cancelMission)
                {
                    TabContent = new MapStatusCanceTabs(ShellViewModel);
                }
                else
                {
                    TabContent = new MapStatusTabs(ShellViewModel);
                }

            }
        }

        /// <summary>
        /// For both values, an existing in-memory property takes precedence. The persistent store
        /// is read only when the key is absent, and a value found there is copied back into
        /// application properties for later reads. SetEscalationTimer runs after both loads even
        /// when neither value was found.
        /// </summary>
        private async void LoadEscalationAndFeedbackData()
        {
            if( ShellViewModel.ApplicationProperties.ContainsKey("FirstEventDate"))
            {
                DateTime? e = ShellViewModel.GetApplicationProperty("FirstEventDate") as DateTime?;
                // If the key exists but holds a non-DateTime, the persistent store is not
                // consulted.
                if (e != null)
                {
                    _firstEventDateTime = e.Value;
                }
            }
            else
            {
                var firstEventDateTemp = await ShellViewModel.LoadPersistentPropertyAsync<DateTime?>("FirstEventDate", null);
                if (firstEventDateTemp != null)
                {
                    _firstEventDateTime = firstEventDateTemp.Value;
                    ShellViewModel.SetApplicationProperty("FirstEventDate",_firstEventDateTime);
                }
            }

            if (ShellViewModel.ApplicationProperties.ContainsKey("ETA"))
            {
                int? e = ShellViewModel.GetApplicationProperty("ETA") as int?;
                if (e != null)
                {
                    _eta = e.Value;
                }
            }
            else
            {
                var etaTemp = await ShellViewModel.LoadPersistentPropertyAsync<int?>("ETA", null);
                if (etaTemp != null)
                {
                    _eta = etaTemp.Value;
                    ShellViewModel.SetApplicationProperty("ETA", _eta);
                }
            }
            
            SetEscalationTimer();
        }

        /// <summary>
        /// Camera permission is checked first, then storage. Each one is requested only when not
        /// already granted, and the rationale message is shown first when the platform asks for it.
        /// The method returns false as soon as a request result is present and not Granted.
        /// Example: camera granted and storage denied on request gives false.
        /// </summary>
        private async Task<bool> CheckPermissions()
        {
            var cameraStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);
            if (cameraStatus != PermissionStatus.Granted)
            {
                if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Camera))
                {
                    // BeginInvokeOnMainThread keeps the message on the UI thread wherever the
                    // await resumed.
                    Device.BeginInvokeOnMainThread(() => { MessageShowUser("message"); });
                }

                var results = await CrossPermissions.Current.RequestPermissionsAsync(new[] {Permission.Camera});
                //Best practice to always check that the key exists
                if (results.ContainsKey(Permission.Camera) && results[Permission.Camera] != PermissionStatus.Granted)
                    return false;
            }

            var storageStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
            if (storageStatus != PermissionStatus.Granted)
            {
                if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Storage))
                {
                    Device.BeginInvokeOnMainThread(() => { MessageShowUser("message"); });
                }

                var results =
                    await CrossPermissions.Current.RequestPermissionsAsync(new[]
                        {Permission.Storage});
                //Best practice to always check that the key exists
                if (results.ContainsKey(Permission.Storage) && results[Permission.Storage] != PermissionStatus.Granted)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Blocking lookup of the cidDos. It runs inside CheckIfCidDosExist's lambda so that later
        /// steps see the new value.
        /// </summary>
        public void GetCiddos(string phoneNumber, string smartCallId)
        {
            try
            {
                // Result blocks until the lookup finishes and wraps any failure in an
                // AggregateException, which is why the catch looks at InnerException.
                _cidDos = AssistanceOperations.GetCiddos(_touringToken, phoneNumber, smartCallId).Result;
            }
            catch (Exception ex)
            {
                // Only a cancelled request (a timeout) is handled here. It offers a retry dialog
                // and then rethrows the inner exception so the caller's error path still runs. Any
                // other exception is rethrown as well, and _cidDos keeps its previous value.
                if (ex.InnerException is TaskCanceledException)
                {
                    string title = TranslatorManager.GetTranslation("Information");
                    string body = TranslatorManager.GetTranslation("RetryTT");
                    string yes = TranslatorManager.GetTranslation("Ok");
                    string no = TranslatorManager.GetTranslation("Cancel");
                    // The retry goes through CheckIfCidDosExist, so a successful retry also runs
                    // GetEvents and starts the timers.
                    ShellViewModel.ShowOkCancelDialog(title, body,yes, no, () => { CheckIfCidDosExist(phoneNumber, smartCallId); });
                    throw ex.InnerException;
                }
                throw;
            }
        }

        /// <summary>
        /// Starts a one-minute event refresh and a 15-second patrol refresh. Device.StartTimer
        /// repeats a callback while it returns true and first fires after one interval. Example: a
        /// first call captures pair 1 and a second call captures pair 2; the first pair's callbacks
        /// then see 1 != 2, skip their work and return false at their next tick.
        /// </summary>
        private void StartGetEventsTimer()
        {
            // A new pair of timers ends the pair started before it.
            var pair = ++_timerPair;
            // Refreshes GetEvents every minute
            Device.StartTimer(new TimeSpan(0, 1, 0), () =>
            {
                if ((_cidDos != null) && IsTimerRunning && pair == _timerPair)
                {
                    // The refresh is marshalled to the main thread; false tells GetEventsForCidDos
                    // that this is a timer refresh, not the first load.
                    Device.BeginInvokeOnMainThread(() => { GetEventsForCidDos(false); });
                }
                ievent++;
                return IsTimerRunning && pair == _timerPair;
            });

            // Refreshes the patrol location
            Device.StartTimer(new TimeSpan(0, 0, 15), () =>
            {
                // The patrol position is fetched only when the map is shown, has005B is false, a
                // patrol ID is known, and this timer pair is still current.
                if (IsShowMap && !has005B && !string.IsNullOrEmpty(_patrolID) && IsTimerRunning && pair == _timerPair)
                {
                    Device.BeginInvokeOnMainThread(() => { GetPatrolLocation(); });
                }

                ipatrol = ipatrol + 1;

                return IsTimerRunning && pair == _timerPair;
            });
        }
        
    #endregion  
    }

}
