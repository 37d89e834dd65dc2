/*
 * Runs the map home screen. It keeps the map center and the address found for it, an address
 * search with place predictions, a carousel of the user's vehicles, and a gray button that opens
 * either the TrackAndTrace module or the Advices module. The constructor runs StartScreen, which
 * reads shared application properties, loads the vehicles, picks a first center and starts the
 * device-location lookup. NavigatedTo then refreshes the profile, token, event labels and
 * assistance state on each arrival. Most state is shared with other modules through ShellViewModel
 * application properties such as Token, cidDos, BackToTT, MapCenter and SelectedVehicleId, and the
 * view is driven through events such as CenterChanged, VehicleseLoaded and ConstructorLoaded.
 * Several setters have side effects: SearchText starts a place search unless _movingMap is set,
 * and SelectedVehicleIndex picks the carousel item, its arrow buttons and its partner icon.
 */
using MobileFabric.Communication.Classes;
using MobileFabric.Infrastructure.Classes;
using MobileFabric.Infrastructure.Interfaces;
using Microsoft.Practices.Unity;
using PlacesAutoComplete;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using DorveNo.Common.Classes;
using DorveNo.DataTransferObjects.DTO;
using DorveNo.DataTransferObjects.DTO.TrackAndTrace;
using DorveNo.Operations.Assistance;
using DorveNo.Operations.Vehicles;
using TK.CustomMap.Api;
using TK.CustomMap.Api.Google;
using TK.CustomMap.Api.OSM;
using System.Threading.Tasks;
using DorveNo.Common.Constants;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.PlatformConfiguration.TizenSpecific;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Essentials;
using DorveNo.Operations.Profile;
using DorveNo.Common.Converters;
using DorveNo.Common.Interfaces;
using Location = Xamarin.Essentials.Location;
using Partner = DorveNo.Common.Classes.Partner;

namespace DorveNo.Map.ViewModels
{
    public class MainPageViewModel : MyViewModel, INavigated
    {
        #region private variables

        /// <summary>
        /// Set to true only while HidePatrolNumber raises PatrolNumberLoaded, and set back to false
        /// once the handlers return.
        /// </summary>
        bool _animationStarted;
        /// <summary>
        /// Copied from the UpdateProfile application property in StartScreen. When true, the next
        /// NavigatedTo does the full profile reload, then sets this back to false, so that reload
        /// happens once.
        /// </summary>
        private bool _firstPassage = false;
        /// <summary>
        /// Set to true by the constructor after StartScreen. SetCurrentPositionExecute acts only
        /// while it is true, so only the first position sent by the view moves the map.
        /// </summary>
        private bool _firstPositionPassage = false;
        /// <summary>
        /// False while StartScreen runs and true at its end, just before ConstructorLoaded is
        /// raised; GetAddressAndSetCenter checks it in its last callback.
        /// </summary>
        private bool _isConstructorLoaded = false;
        /// <summary>
        /// Created in StartScreen; each geocoding method creates a new one if it is found null.
        /// </summary>
        private Geocoder _geocoder;
        private ModulesManager _modulesManager;
        /// <summary>
        /// Device location, or the fallback coordinates, stored by GetCurrentLocation. It stays
        /// null until that asynchronous lookup stores a value, and GeolocClickCommandExecute reuses
        /// it to recenter without a new lookup.
        /// </summary>
        private Location _currentPosition;
        private bool _isLabelLoaded;
        /// <summary>
        /// Set to true only in StartScreen, when the connectivity check finds no Internet access.
        /// While it is true, NavigatedTo skips the address lookup and the event-label refresh.
        /// </summary>
        private bool _hasNoInternetConnection;
        /// <summary>
        /// True when StartScreen found a stored MapCenter property. GetCurrentLocation then leaves
        /// the map where it is instead of moving it to the device location.
        /// </summary>
        private bool _hasSavedPosition;
        /// <summary>
        /// The shell cast to IWhiteLabelSettings, source of the white-label button texts and
        /// partner list; null when the shell does not implement that interface.
        /// </summary>
        private IWhiteLabelSettings _wlsvm;

        #endregion private variables

        #region public variables

        /// <summary>
        /// While true, assigning SearchText (as reverse geocoding does) updates the text without
        /// starting a place search. StartScreen sets it to true before the first center and address
        /// are applied.
        /// </summary>
        public bool _movingMap;

        #endregion public variables

        #region events

        /// <summary>
        /// Raised at the end of LoadVehicles, after VehiclesList is rebuilt and the selection
        /// restored.
        /// </summary>
        public event EventHandler VehicleseLoaded;

        /// <summary>
        /// Raised by NavigatedFrom when the carousel holds items, before the list is cleared.
        /// </summary>
        public event EventHandler RemoveCarouselEvent;

        /// <summary>
        /// Raised by NavigatedTo: inside the profile reload on the first passage, or right after
        /// LoadVehicles otherwise.
        /// </summary>
        public event EventHandler ProfileLoaded;

        /// <summary>
        /// Raised as the last step of StartScreen, after _isConstructorLoaded is set.
        /// </summary>
        public event EventHandler ConstructorLoaded;

        public event EventHandler PatrolNumberLoaded;

        /// <summary>
        /// Raised with the target Position as the sender and null event args, so handlers read the
        /// new center from the sender argument.
        /// </summary>
        public event EventHandler CenterChanged;

        #endregion events

        #region bindable properties

        /// <summary>
        /// Mirrors the BackToTT application property; when true, GrayButtonActionExecute opens the
        /// TrackAndTrace module instead of Advices.
        /// </summary>
        private bool _backToTT;

        public bool BackToTT
        {
            get
            {
                return _backToTT;
            }
            set
            {
                SetField(ref _backToTT, value);
            }
        }

        /// <summary>
        /// Starts as the Token application property, which may be null. NavigatedTo's first passage
        /// and CheckForAssistance fetch a new one only when it is empty.
        /// </summary>
        private string _token;

        /// <summary>
        /// URL of the web map page with the current language and a map center. The constructor sets
        /// it with a default center, and GetCurrentLocation rebuilds it around the device position.
        /// </summary>
        private string _urlBellelioWeb;

        public string UrlBellelioWeb
        {
            get
            {
                return _urlBellelioWeb;
            }
            set
            {
                SetField(ref _urlBellelioWeb, value);
            }
        }

        private bool _areResourcesLoading;

        public bool AreResourcesLoading
        {
            get
            {
                return _areResourcesLoading;
            }
            set
            {
                SetField(ref _areResourcesLoading, value);
            }
        }

        /// <summary>
        /// True while the first-passage profile reload in NavigatedTo runs; its finally block sets
        /// it back to false.
        /// </summary>
        private bool _loadingProfile;

        public bool LoadingProfile
        {
            get
            {
                return _loadingProfile;
            }
            set
            {
                SetField(ref _loadingProfile, value);
            }
        }

        /// <summary>
        /// Get or set the value to true for showing the user location
        /// </summary>
        private bool _showUserLocation;

        /// <summary>
        /// Set by CheckPermission: true only when the location-when-in-use permission is granted.
        /// </summary>
        public bool ShowUserLocation
        {
            get
            {
                return _showUserLocation;
            }
            set
            {
                SetField(ref _showUserLocation, value);
            }
        }

        /// <summary>
        /// The registration number of the patrol
        /// </summary>
        private int _patrolNumber;

        public int PatrolNumber
        {
            get
            {
                return _patrolNumber;
            }
            set
            {
                SetField(ref _patrolNumber, value);
            }
        }

        /// <summary>
        /// Get or set the bottom text of the patrol number banner
        /// </summary>
        private string _patrolNumberText;

        public string PatrolNumberText
        {
            get
            {
                return _patrolNumberText;
            }
            set
            {
                SetField(ref _patrolNumberText, value);
            }
        }

        /// <summary>
        /// Get or set the text of the button on the bottom left corner of the map
        /// </summary>
        private string _grayButtonText;

        public string GrayButtonText
        {
            get
            {
                return _grayButtonText;
            }
            set
            {
                SetField(ref _grayButtonText, value);
            }
        }

        /// <summary>
        /// Get or set if the patrol number has to be shown or not
        /// </summary>
        private bool _showPatrolNumber;

        public bool ShowPatrolNumber
        {
            get
            {
                return _showPatrolNumber;
            }
            set
            {
                SetField(ref _showPatrolNumber, value);
            }
        }

        /// <summary>
        /// True if somebody had assistance in the last 24 hurs
        /// </summary>
        private bool _isAssistanceExist;

        public bool IsAssistanceExist
        {
            get
            {
                return _isAssistanceExist;
            }
            set
            {
                SetField(ref _isAssistanceExist, value);
            }
        }

        /// <summary>
        /// Get or set the current center of the map
        /// </summary>
        private Position _mapCenter;

        public Position MapCenter
        {
            get
            {
                return _mapCenter;
            }
            set
            {
                // Each assignment also stores the center in SMCurrentLocation as a DTO with lat
                // and lng, so other modules can read it.
                SetField(ref _mapCenter, value);

                ShellViewModel.SetApplicationProperty("SMCurrentLocation", new DataTransferObjects.DTO.Location { lng = value.Longitude, lat = value.Latitude });
            }
        }

        /// <summary>
        /// Get or set the predictions list builded with the related word
        /// </summary>
        private IEnumerable<IPlaceResult> _predictions;

        /// <summary>
        /// Replaced only when a search returns at least one result; an empty result keeps the
        /// previous list on screen.
        /// </summary>
        public IEnumerable<IPlaceResult> Predictions
        {
            get
            {
                return _predictions;
            }
            set
            {
                SetField(ref _predictions, value);
            }
        }

        /// <summary>
        /// Get or set the places API used to search the predictions
        /// </summary>
        public PlacesApi ApiToUse { get; set; }

        /// <summary>
        /// Get or set the bounds of the research of places
        /// </summary>
        private MapSpan _bounds;

        /// <summary>
        /// Passed only to the native places API as the search area. StartScreen sets a span of one
        /// degree of latitude by one degree of longitude around the fallback coordinates.
        /// </summary>
        public MapSpan Bounds
        {
            get
            {
                return _bounds;
            }
            set
            {
                SetField(ref _bounds, value);
            }
        }

        /// <summary>
        /// Get or set the text entered in the search bar
        /// </summary>
        private string _searchText;

        public string SearchText
        {
            get
            {
                return _searchText;
            }
            set
            {
                SetField(ref _searchText, value);

                // The address is shared through SMCurrentAddress before any search starts.
                // SearchPlaces is async void and is not awaited, so the setter returns at once.
                ShellViewModel.SetApplicationProperty("SMCurrentAddress", value);

                if (!_movingMap)
                {
                    // Skipped while _movingMap is true, so text written by reverse geocoding does
                    // not open the predictions list.
                    SearchPlaces();
                }
            }
        }

        /// <summary>
        /// Get or set the visibility of the predictions list
        /// </summary>
        private bool _isShowingPredictions;

        public bool IsShowingPredictions
        {
            get
            {
                return _isShowingPredictions;
            }
            set
            {
                SetField(ref _isShowingPredictions, value);
            }
        }

        /// <summary>
        /// Get or set the tutorial phrase
        /// </summary>
        private string _tutorial;

        public string Tutorial
        {
            get
            {
                return _tutorial;
            }
            set
            {
                SetField(ref _tutorial, value);
            }
        }

        /// <summary>
        /// Get or set the visibility of the tutorial view
        /// </summary>
        private bool _isTutorial;

        public bool IsTutorial
        {
            get
            {
                return _isTutorial;
            }
            set
            {
                SetField(ref _isTutorial, value);
            }
        }

        /// <summary>
        /// True while GoToAssistanceCommandExecute runs; its finally block resets it 200 ms after
        /// the work ends, including after early returns.
        /// </summary>
        private bool _askingAssistanceBusy;

        //When we want to ask for asisstance.
        public bool AskingAssistanceBusy
        {
            get
            {
                return _askingAssistanceBusy;
            }
            set
            {
                SetField(ref _askingAssistanceBusy, value);
            }
        }

        /// <summary>
        /// True only when the white-label option ConnectMyCar is on and the SyneVelEmail
        /// application property is non-empty; StartScreen and NavigatedTo both apply this rule.
        /// </summary>
        private bool _isConnectedCarActivated = false;

        public bool IsConnectedCarActivated
        {
            get
            {
                return _isConnectedCarActivated;
            }
            set
            {
                SetField(ref _isConnectedCarActivated, value);
            }
        }

        private bool _showPartnerIcon;

        public bool ShowPartnerIcon
        {
            get
            {
                return _showPartnerIcon;
            }
            set
            {
                SetField(ref _showPartnerIcon, value);
            }
        }

        /// <summary>
        /// Get or set the vehicles list for the carousel view
        /// </summary>
        private ObservableCollection<Vehicle> _vehiclesList;

        public ObservableCollection<Vehicle> VehiclesList
        {
            get
            {
                return _vehiclesList;
            }
            set
            {
                SetField(ref _vehiclesList, value);
            }
        }

        /// <summary>
        /// Get or set the selected vehicleItem (in the carousel view)
        /// </summary>
        private Vehicle _selectedVehicleItem;

        public Vehicle SelectedVehicleItem
        {
            get
            {
                return _selectedVehicleItem;
            }
            set
            {
                // VehiclesList must hold at least one item here, since First and Last are called
                // on it; LoadVehicles always appends the Add item, which keeps the list non-empty.
                SetField(ref _selectedVehicleItem, value);

                // Both arrows are shown first and then hidden at the ends. With [A, B, Add],
                // selecting A hides Previous, selecting Add hides Next, and selecting B shows
                // both.
                ShowNextButton = true;
                ShowPreviousButton = true;

                if (VehiclesList.First().Equals(_selectedVehicleItem))
                {
                    ShowPreviousButton = false;
                }

                if (VehiclesList.Last().Equals(_selectedVehicleItem))
                {
                    ShowNextButton = false;
                }

                // The Add item has no vehicle to remember, so only real vehicles are written to
                // SelectedVehicleId, which LoadVehicles reads to restore the selection.
                if (!SelectedVehicleItem.IsAddVehicle)
                {
                    ShellViewModel.SetApplicationProperty("SelectedVehicleId", SelectedVehicleItem.id);
                }
            }
        }

        /// <summary>
        /// Get of set the selected vehicle index (in the carousel view)
        /// </summary>
        private int _selectedVehicleIndex;

        public int SelectedVehicleIndex
        {
            get
            {
                return _selectedVehicleIndex;
            }
            set
            {
                SetField(ref _selectedVehicleIndex, value);


                // An index past the end falls back to the first item, but the stored index keeps
                // its value. With 3 items, index 5 selects item 0 while SelectedVehicleIndex still
                // reads 5.
                if (SelectedVehicleIndex < VehiclesList.Count)
                {
                    SelectedVehicleItem = VehiclesList.ElementAt(SelectedVehicleIndex);
                }
                else
                {
                    SelectedVehicleItem = VehiclesList.FirstOrDefault();
                }
                
                // A vehicle with a non-zero TbsPartnerId is matched against the white-label b2b
                // partners. A match shows that partner's map icon and stores its partnerId; no
                // match hides the icon and stores -1.
                if (SelectedVehicleItem != null && SelectedVehicleItem.TbsPartnerId != 0)
                {
                    // When the settings, b2b section or partner list is missing, nothing changes,
                    // and the icon state from the previous selection stays.
                    if (_wlsvm != null && _wlsvm.WhiteLabelSettings.b2b != null && _wlsvm.WhiteLabelSettings.b2b.partners != null)
                    {
                        Partner partnerToDisplay = _wlsvm.WhiteLabelSettings.b2b.partners.FirstOrDefault(p => p.partnerId == SelectedVehicleItem.TbsPartnerId);

                        if (partnerToDisplay != null)
                        {
                            ShowTbsPartnerIcon = true;
                            // The converter turns the partner's mapIcon setting into a URL string,
                            // which becomes the image source.
                            string imgUrl = new WhiteLabelImageToStringConverter().Convert(partnerToDisplay.mapIcon, null, null, null) as string;
                            TbsPartnerIcon = ImageSource.FromUri(new Uri(imgUrl));
                            ShellViewModel.SetApplicationProperty("SelectedVehiculePartnerNumberKey", partnerToDisplay.partnerId);
                        }
                        else
                        {
                            ShowTbsPartnerIcon = false;
                            TbsPartnerIcon = null;
                            // -1 in SelectedVehiculePartnerNumberKey stands for a vehicle without
                            // a matching partner.
                            ShellViewModel.SetApplicationProperty("SelectedVehiculePartnerNumberKey", -1);
                        }
                    }
                }
                else
                {
                    ShowTbsPartnerIcon = false;
                    TbsPartnerIcon = null;
                    // Vehicles with TbsPartnerId 0, and a null selection, always clear the partner
                    // icon.
                    ShellViewModel.SetApplicationProperty("SelectedVehiculePartnerNumberKey", -1);
                }
            }
        }

        private bool _showTbsPartnerIcon;

        public bool ShowTbsPartnerIcon
        {
            get
            {
                return _showTbsPartnerIcon;
            }
            set
            {
                SetField(ref _showTbsPartnerIcon, value);
            }
        }

        private ImageSource _tbsPartnerIcon;

        public ImageSource TbsPartnerIcon
        {
            get
            {
                return _tbsPartnerIcon;
            }
            set
            {
                SetField(ref _tbsPartnerIcon, value);
            }
        }
        
        /// <summary>
        /// Get or set the visibility of the previous button
        /// </summary>
        private bool _showPreviousButton;

        public bool ShowPreviousButton
        {
            get
            {
                return _showPreviousButton;
            }
            set
            {
                SetField(ref _showPreviousButton, value);
            }
        }

        /// <summary>
        /// Get or set the visibility of the next button
        /// </summary>
        private bool _showNextButton;

        public bool ShowNextButton
        {
            get
            {
                return _showNextButton;
            }
            set
            {
                SetField(ref _showNextButton, value);
            }
        }
        #endregion bindable properties

        /// <summary>
        /// Get the command to get the device positon
        /// </summary>
        public ICommand GeolocClickCommand
        {
            get
            {
                // Each read of a command property builds a new Command around the same method.
                return new Command(GeolocClickCommandExecute);
            }
        }

        /// <summary>
        /// Get the command to set the tutorial shown
        /// </summary>
        public ICommand TutorialShowedCommand
        {
            get
            {
                return new Command(TutorialShowedCommandExecute);
            }
        }

        /// <summary>
        /// Get the command to call the assistance
        /// </summary>
        public ICommand GrayButtonAction
        {
            get
            {
                return new Command(GrayButtonActionExecute);
            }
        }

        /// <summary>
        /// Get the command to add a new vehicle
        /// </summary>
        public ICommand AddVehicleCommand
        {
            get
            {
                return new Command(AddVehicleCommandExecute);
            }
        }

        public ICommand BackCommand
        {
            get
            {
                return new Command(BackExecute);
            }
        }

        /// <summary>
        /// Get the command to confirm the selected address
        /// </summary>
        public ICommand ConfirmAdressCommand
        {
            get
            {
                return new Command(ConfirmAdressExecute);
            }
        }

        /// <summary>
        /// Get the command to display the previous vehicle (in the carousel)
        /// </summary>
        public ICommand PreviousCommand
        {
            get
            {
                // Wraps around: with 3 vehicles, Previous from index 0 goes to index 2.
                return new Command(() =>
                {
                    if (SelectedVehicleIndex > 0)
                    {
                        SelectedVehicleIndex--;
                    }
                    else
                    {
                        SelectedVehicleIndex = VehiclesList.Count - 1;
                    }
                });
            }
        }

        /// <summary>
        /// Get the command to display the next vehicle (in the carousel)
        /// </summary>
        public ICommand NextCommand
        {
            get
            {
                // Wraps around: with 3 vehicles, Next from index 2 goes back to index 0.
                return new Command(() =>
                {
                    if (SelectedVehicleIndex < VehiclesList.Count - 1)
                    {
                        SelectedVehicleIndex++;
                    }
                    else
                    {
                        SelectedVehicleIndex = 0;
                    }
                });
            }
        }

        public ICommand SetCurrentPositionCommand
        {
            get
            {
                // The typed command passes the command parameter, a Position, on to
                // SetCurrentPositionExecute.
                return new Command<Position>(SetCurrentPositionExecute);
            }
        }

        /// <summary>
        /// Get the command to get assistance
        /// </summary>
        public ICommand GoToAssistanceCommand
        {
            get
            {
                return new Command(GoToAssistanceCommandExecute);
            }
        }

        public MainPageViewModel(IUnityContainer container, IShellViewModel shellViewModel, ModulesManager modulesManager)
                : base(container, shellViewModel)
        {
            // Must be set before StartScreen, because SetGrayButtonTexxt reads the white-label
            // texts through _wlsvm.
            _wlsvm = ShellViewModel as IWhiteLabelSettings;

            StartScreen(modulesManager);

            // Set after StartScreen, so the first position sent by the view through
            // SetCurrentPositionCommand still recenters the map.
            _firstPositionPassage = true;

            // The first web map URL uses the current language and a default center;
            // GetCurrentLocation replaces it once a position is known.
            var urlLanguage = TranslatorManager.GetLanguageStrForBellelioWeb(TranslatorManager.GetLanguage());

            UrlBellelioWeb = $"https://atlas.be-mobile.biz/?config=YOUR_ATLAS_CONFIG_ID&language.language={urlLanguage}&futureEvents=true&tmcBasedEvents=true&@=map_50.838614,4.360111,13.7153";
        }

        public void NavigatedTo(NavigationParameters navigationParameters)
        {
            // Attaches the resume handler only while the EventAlreadyadded property is false, so
            // repeated visits do not stack handlers.
            RegisterResumeEvent();

            CheckValidity();

            // First passage: reload the profile from the server, resolve the assistance case for
            // the verified phone, then apply the fetched profile after a delay.
            if (_firstPassage == true)
            {
                CallAuthorizedService(async () =>
                {
                    try
                    {
                        LoadingProfile = true;

                        var identityToken = ShellViewModel.GetUserToken();

                        var profile = await Operations.Profile.ProfileOperations.GetProfile(identityToken);
                        var usr = profile;

                        var oldProfile = ShellViewModel.GetUser<LorreVikProfile>();

                        // A token is fetched only when none is cached; it is also shared through
                        // the Token property.
                        if (String.IsNullOrEmpty(_token))
                        { 
                            _token = await VehiclesOperations.GetToken("_p_", "");
                            ShellViewModel.SetApplicationProperty("Token", _token);
                        }


                        // Three cases, by the stored user's first phone: verified (isVerified ==
                        // 1) asks for a cidDos, present but unverified sends a code and opens the
                        // phone check page, and no phone opens the phone subscription page.
                        if (oldProfile.Phones != null && oldProfile.Phones.Count > 0 && (oldProfile.Phones.FirstOrDefault().isVerified == 1))
                        {
                            // GetCiddosWith401Case returns a string that decides the path: a
                            // non-empty value other than "401" is stored and opens TrackAndTrace,
                            // "401" changes nothing, and empty clears the stored case.
                            var cidDos = await AssistanceOperations.GetCiddosWith401Case(_token, oldProfile.Phones.FirstOrDefault().number, (ShellViewModel as IWhiteLabelSettings).WhiteLabelSettings.global.application.origin);

                            if (!string.IsNullOrEmpty(cidDos))
                            {
                                if (cidDos != "401")
                                {
                                    // cidDos is kept both in memory and in persistent storage, and
                                    // IsTTActive marks the TrackAndTrace case as active before
                                    // navigating.
                                    ShellViewModel.SetApplicationProperty("cidDos", cidDos);
                                    await ShellViewModel.SavePersistentPropertyAsync("cidDos", cidDos);
                                    ShellViewModel.SetApplicationProperty("IsTTActive", true);
                                    var np = new NavigationParameters();
                                    np.Parameters.Add("cidDos", cidDos);
                                    ShellViewModel.NavigateToModulePage("DorveNo.TrackAndTrace.Views.MainTabbedPage, DorveNo.TrackAndTrace", false, np, true);
                                }
                            }
                            else
                            {
                                // No case: cidDos and IsDigitalIntakeKey are cleared in persistent
                                // storage and IsTTActive is set to false.
                                ShellViewModel.SetApplicationProperty("cidDos", null);
                                await ShellViewModel.SavePersistentPropertyAsync("cidDos", null);
                                ShellViewModel.SetApplicationProperty("IsTTActive", false);

                                await ShellViewModel.SavePersistentPropertyAsync("IsDigitalIntakeKey", null);
                            }
                        }
                        else if (oldProfile.Phones != null && oldProfile.Phones.Count > 0)
                        {
                            // The white-label identifier is sent as an int with the verification
                            // code request.
                            var whiteLabelIdentifier = (int)((ShellViewModel as IWhiteLabelSettings).WhiteLabelIdentifier);

                            //Send verification code
                            await ProfileOperations.SendVerificationCode(oldProfile.Phones.FirstOrDefault().number, TranslatorManager.GetLanguage(), whiteLabelIdentifier);

                            var np = new NavigationParameters();
                            np.Parameters.Add("FromLogin", true);

                            ShellViewModel.NavigateToModulePage("DorveNo.Onboarding.Views.CheckPhoneNumberPage, DorveNo.Onboarding", false, np, true);
                        }
                        else
                        {
                            var np = new NavigationParameters();
                            np.Parameters.Add("FromLogin", true);

                            ShellViewModel.NavigateToModulePage("DorveNo.Onboarding.Views.SubscribePhoneNumber, DorveNo.Onboarding", false, np, true);
                        }

                        // Waits two seconds after the navigation calls before the fetched profile
                        // is applied.
                        await System.Threading.Tasks.Task.Delay(2000);

                        // The profile is applied only when one was returned and an identity token
                        // exists: tester flag and language first, then the vehicles.
                        if (usr != null && !String.IsNullOrEmpty(identityToken))
                        {
                            ShellViewModel.SetApplicationProperty("IsTester", usr.IsTester);
                            TranslatorManager.ChangeLanguage(usr.LanguageId, ShellViewModel);
                            var primaryPhoneNumber = usr.Phones.FirstOrDefault();

                            var vehiclesReceived = usr?.Vehicles;
                            var vehicles = new List<Vehicle>();

                            // Each VehicleToStore from the server becomes a Vehicle; a null list
                            // gives an empty one.
                            foreach (var v in vehiclesReceived ?? new List<VehicleToStore>())
                            {
                                vehicles.Add(new Vehicle(v));
                            }

                            usr.VehiclesList = vehicles;

                            if (oldProfile != null)
                            {
                                // Phones from the stored user replace those in the fetched
                                // profile.
                                usr.Phones = oldProfile.Phones;
                            }

                            // After a further 1250 ms on a background task, the user is stored and
                            // the vehicles are reloaded on the main thread, because LoadVehicles
                            // changes properties bound to the view.
                            Task.Run(async () =>
                            {
                                await Task.Delay(1250);
                                ShellViewModel.SetUser<LorreVikProfile>(usr);

                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    LoadVehicles();
                                });
                            });
                        }

                        // Raised without waiting for the background task above, so handlers run
                        // before the new vehicle list is loaded.
                        if (ProfileLoaded != null)
                        {
                            ProfileLoaded(this, null);
                        }
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                    finally
                    {
                        LoadingProfile = false;
                    }

                }, true, true, (e) => { }, () => 
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        LoadVehicles();
                    });
                });
                _firstPassage = false;
            }
            else
            {
                // Later passages reload the carousel from the stored user and recompute
                // IsConnectedCarActivated with the same rule as StartScreen.
                LoadVehicles();

                if (ProfileLoaded != null)
                {
                    ProfileLoaded(this, null);
                }

                bool connectMyCar = false;

                // Shell, settings and global section are checked for null before the ConnectMyCar
                // option is read.
                if (ShellViewModel as IWhiteLabelSettings != null && (ShellViewModel as IWhiteLabelSettings).WhiteLabelSettings != null && (ShellViewModel as IWhiteLabelSettings).WhiteLabelSettings.global != null)
                {
                    connectMyCar = (ShellViewModel as IWhiteLabelSettings).WhiteLabelSettings.global.options.ConnectMyCar;
                }
                if (connectMyCar)
                {
                    if (string.IsNullOrEmpty(ShellViewModel.GetApplicationProperty("SyneVelEmail") as string))
                    {
                        IsConnectedCarActivated = false;
                    }
                    else
                    {
                        IsConnectedCarActivated = true;
                    }
                }
            }

            var tutorial = ShellViewModel.GetApplicationProperty("Tutorial") as bool?;

            // A missing Tutorial property or a stored true sets IsTutorial to false; only a stored
            // false leaves it unchanged.
            if (!tutorial.HasValue || tutorial == true)
            {
                IsTutorial = false;
            }

            // The incoming parameters are cleared; nothing in this method reads them.
            navigationParameters.Parameters.Clear();

            GetPatrolNumber(false);

            // Skipped when StartScreen saw no Internet access. Otherwise the address for the
            // current center is looked up again, and a new token is fetched each time to load the
            // event labels.
            if (!_hasNoInternetConnection)
            {
                GetAddress(MapCenter);

                CallAuthorizedService(async () =>
                {
                    var token = await VehiclesOperations.GetToken("_p_", "");
                    // Only the Token property is updated here; the _token field keeps its earlier
                    // value.
                    ShellViewModel.SetApplicationProperty("Token", token);

                    var eventLabels = await AssistanceOperations.GetPotentialAllEventLabels(token);
                    ShellViewModel.SetApplicationProperty("EventLabelsKey", eventLabels);
                }, true, true, (e) => { }, () =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Warning"), TranslatorManager.GetTranslation("NoInternetConnectionMessage"), "Ok");
                    });
                });
            }
            
            // Runs on every passage: fetches the profile, copies only Gender and TwoFactorEnabled
            // into the stored user, and stores the Deaf_Mute flag as IsDeafMute.
            CallAuthorizedService(async () =>
            {
                var usr = await Operations.Profile.ProfileOperations.GetProfile(ShellViewModel.GetUserToken());

                var oldUsr = ShellViewModel.GetUser<LorreVikProfile>();
                oldUsr.Gender = usr.Gender;
                oldUsr.TwoFactorEnabled = usr.TwoFactorEnabled;

                ShellViewModel.SetApplicationProperty("IsDeafMute", usr.Deaf_Mute == 1);
                // The persistent save is not awaited; the in-memory value on the line before is
                // already set.
                ShellViewModel.SavePersistentPropertyAsync("IsDeafMute", usr.Deaf_Mute == 1);

                ShellViewModel.SetUser(oldUsr);
            }, true, true, (e) => { }, () =>
            {
            });

            // CheckForAssistance is async void, so this call does not wait for the gray button to
            // be updated.
            CheckForAssistance();

            (ShellViewModel as INotificationHistory).GetNotificationHistory();
        }

        public void NavigatedFrom()
        {
            // The event is raised before Clear, so handlers still see the carousel items; an empty
            // or null list raises nothing.
            if (VehiclesList != null && VehiclesList.Count > 0)
            {
                if (RemoveCarouselEvent != null)
                {
                    RemoveCarouselEvent(this, null);
                }

                VehiclesList.Clear();
            }
        }

        private void StartScreen(ModulesManager modulesManager)
        {
            // Kept false until the end of setup, where it is set to true just before
            // ConstructorLoaded.
            _isConstructorLoaded = false;

            // Restores the gray button text from the BackToTT property before any server call.
            SetGrayButtonTexxt();

            _firstPassage = false;

            _token = ShellViewModel.GetApplicationProperty("Token") as string;

            // UpdateProfile is read only for a logged-in user, copied into _firstPassage and reset
            // to false, so a single request triggers one full reload in NavigatedTo.
            if (ShellViewModel.ApplicationProperties.ContainsKey("IsLoggedIn"))
            {
                var isLoggedIn = ShellViewModel.GetApplicationProperty("IsLoggedIn") as bool?;

                if (isLoggedIn != null && isLoggedIn == true)
                {
                    var updateProfile = ShellViewModel.GetApplicationProperty("UpdateProfile") as bool?;

                    if (updateProfile != null)
                    {
                        _firstPassage = (bool)updateProfile;
                        ShellViewModel.SetApplicationProperty("UpdateProfile", false);
                    }
                }
            }

            // When a full reload is pending, vehicles are not loaded here; NavigatedTo loads them
            // after the profile arrives.
            if (_firstPassage == false)
            {
                LoadVehicles();
            }

            // Place searches use the native API within Bounds, and the predictions list starts
            // hidden.
            ApiToUse = PlacesApi.Native;
            Bounds = new MapSpan(new Position(ModuleConstants.TouringLat, ModuleConstants.TouringLon), 1, 1);
            IsShowingPredictions = false;
            _geocoder = new Geocoder();
            _modulesManager = modulesManager;

            // Set before MapCenter and GetAddress run, so the address written into SearchText does
            // not start a place search.
            _movingMap = true;

            IWhiteLabelSettings wls = ShellViewModel as IWhiteLabelSettings;

            // The banner reads white-label text1, then the stored PatrolNumber, then text2; with
            // texts A and B and number N, the result is A + N + B.
            if (ShellViewModel.ApplicationProperties.ContainsKey("PatrolNumber"))
            {
                var converter = new IWhiteLabelMultiLanguageToStringConverter();

                var beginString = converter.Convert(wls.WhiteLabelSettings.global.banner.text1, null, null, null) as string;
                var endString = converter.Convert(wls.WhiteLabelSettings.global.banner.text2, null, null, null) as string;

                var patrolNumber = ShellViewModel.GetApplicationProperty("PatrolNumber") as string;

                PatrolNumberText = beginString + patrolNumber + endString;
            }

            // ConnectMyCar turns the feature on only when the settings are present; without a
            // SyneVelEmail value it is turned off again below.
            if (wls != null && wls.WhiteLabelSettings != null && wls.WhiteLabelSettings.global != null)
            {
                IsConnectedCarActivated = wls.WhiteLabelSettings.global.options.ConnectMyCar;
            }

            if (IsConnectedCarActivated)
            {
                if (string.IsNullOrEmpty(ShellViewModel.GetApplicationProperty("SyneVelEmail") as string))
                {
                    IsConnectedCarActivated = false;
                }
            }

            // The center is chosen in order: a stored MapCenter, else a device position already
            // known, else the fallback coordinates.
            var position = ShellViewModel.GetApplicationProperty("MapCenter");

            // GetCurrentLocation is async void and returns at its first pending await, so the
            // check below sees only a position already stored by then.
            GetCurrentLocation();

            if (position != null)
            {
                MapCenter = (Position)position;
                // Marks the stored center as chosen, so GetCurrentLocation does not move the map
                // away from it.
                _hasSavedPosition = true;
            }
            else if (_currentPosition != null)
            {
                MapCenter = new Position(_currentPosition.Latitude, _currentPosition.Longitude);
            }
            else
            {
                MapCenter = new Position(ModuleConstants.TouringLat, ModuleConstants.TouringLon);
            }

            // With Internet access, the address and event labels are loaded. Without it, the
            // vehicles are loaded and NavigatedTo is told to skip those refreshes.
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                GetAddress(MapCenter);

                CallAuthorizedService(async () =>
                {
                    var token = await VehiclesOperations.GetToken("_p_", "");
                    ShellViewModel.SetApplicationProperty("Token", token);

                    var eventLabels = await AssistanceOperations.GetPotentialAllEventLabels(token);
                    ShellViewModel.SetApplicationProperty("EventLabelsKey", eventLabels);
                }, true, true, (e) => { }, () =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        LoadVehicles();
                    });
                });
            }
            else
            {
                LoadVehicles();

                _hasNoInternetConnection = true;
            }

            // Set just before the event, so handlers see setup as finished.
            _isConstructorLoaded = true;
            ConstructorLoaded?.Invoke(this, null);
        }

        private void SetGrayButtonTexxt()
        {
            // Nothing changes when the BackToTT property is missing; otherwise both BackToTT and
            // the button label follow it.
            var wasTT = ShellViewModel.GetApplicationProperty("BackToTT") as bool?;

            if (wasTT != null)
            {
                BackToTT = (bool)wasTT;

                if (BackToTT)
                {
                    GrayButtonText = TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.homePageMap.buttonTrackAndTrace);
                }
                else
                {
                    GrayButtonText = TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.homePageMap.buttonAdvices);
                }
            }
        }

        /// <summary>
        /// Check if the app is authorized to get location permission
        /// True if the app is authorized, else false
        /// </summary>
        private async Task<bool> CheckPermission()
        {
            // Checks the permission without requesting it, and updates ShowUserLocation from the
            // same status.
            PermissionStatus status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();

            ShowUserLocation = status == PermissionStatus.Granted ? true : false;

            return status == PermissionStatus.Granted;
        }

        /// <summary>
        /// Called when the app is resumed
        /// </summary>

        private void Mfa_Resumed(object sender, EventArgs e)
        {
            // A missing or non-bool IsLoggedIn value makes the cast throw, which the catch turns
            // into the same early return as a logged-out user.
            try
            {
                if (!(bool)ShellViewModel.GetApplicationProperty("IsLoggedIn"))
                {
                    return;
                }
            }
            catch
            {
                return;
            }

            // After a resume by a logged-in user, the assistance state and the notification
            // history are refreshed.
            GetPatrolNumber(true);

            CheckForAssistance();

            (ShellViewModel as INotificationHistory).GetNotificationHistory();
        }

        /// <summary>
        /// Register the event when the app is resumed
        /// </summary>
        private void RegisterResumeEvent()
        {
            // EventAlreadyadded must already hold a bool, since the cast throws when the property
            // is null.
            MobileFabricApplication app = Xamarin.Forms.Application.Current as MobileFabricApplication;
            if (app != null && (bool)ShellViewModel.GetApplicationProperty("EventAlreadyadded") == false)
            {
                app.Resumed += Mfa_Resumed;
                ShellViewModel.SetApplicationProperty("EventAlreadyadded", true);
            }
        }

        /// <summary>
        /// Unregister the event when the app is resumed
        /// </summary>
        private void UnRegisterResumeEvent()
        {
            MobileFabricApplication app = Xamarin.Forms.Application.Current as MobileFabricApplication;
            if (app != null)
            {
                app.Resumed -= Mfa_Resumed;
            }
        }

        /// <summary>
        /// Check if somebody had an assistance in the last 24 hurs
        /// </summary>
        private async void CheckForAssistance()
        {
            // Decides the gray button: no case or a false country check means Advices and BackToTT
            // false, while a case with a true country check means TrackAndTrace, BackToTT true and
            // the cidDos stored.
            try
            {
                var oldProfile = ShellViewModel.GetUser<LorreVikProfile>();

                string cidDos = null;

                // Without a stored user or first phone, cidDos stays null and the Advices branch
                // below is taken.
                if (oldProfile != null && oldProfile.Phones != null && oldProfile.Phones.FirstOrDefault() != null)
                {
                    if (String.IsNullOrEmpty(_token))
                    {
                        _token = await VehiclesOperations.GetToken("_p_", "");
                        ShellViewModel.SetApplicationProperty("Token", _token);
                    }

                    cidDos = await AssistanceOperations.GetCiddosWith401Case(_token, oldProfile.Phones.FirstOrDefault().number, (ShellViewModel as IWhiteLabelSettings).WhiteLabelSettings.global.application.origin);
                }

                if (String.IsNullOrEmpty(cidDos))
                {
                    GrayButtonText = TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.homePageMap.buttonAdvices);
                    ShellViewModel.SetApplicationProperty("BackToTT", false);
                    BackToTT = false;
                }
                else
                {
                    //Check if the use is in europe
                    bool isBelgium = await AssistanceOperations.GetCountry(_mapCenter.Latitude.ToString(), _mapCenter.Longitude.ToString());

                    if (!isBelgium)
                    {
                        GrayButtonText = TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.homePageMap.buttonAdvices);

                        ShellViewModel.SetApplicationProperty("BackToTT", false);
                        BackToTT = false;
                    }
                    else
                    {
                        GrayButtonText = TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.homePageMap.buttonTrackAndTrace);

                        ShellViewModel.SetApplicationProperty("BackToTT", true);
                        ShellViewModel.SetApplicationProperty("cidDos", cidDos);
                        BackToTT = true;
                    }
                }
            }
            catch (Exception) { }
            finally
            {
                // Runs after every outcome, so the button label always ends up matching the stored
                // BackToTT property.
                SetGrayButtonTexxt();
            }
        }

        /// <summary>
        /// Load vehicles for the carousel view
        /// </summary>
        private void LoadVehicles()
        {
            // Starts from the stored user's VehiclesList; without a user or with a null list an
            // empty list is used.
            LorreVikProfile p = ShellViewModel.GetUser<LorreVikProfile>();
            List<Vehicle> vehiclesModel = p == null ? new List<Vehicle>() : p.VehiclesList;

            if (vehiclesModel == null)
            {
                vehiclesModel = new List<Vehicle>();
            }

            loadVehiclesIcon(vehiclesModel);

            // When the stored user has an empty VehiclesList, it is rebuilt from the server
            // Vehicles and saved back to the user.
            if (p != null && vehiclesModel.Count <= 0)
            {
                var vehiclesReceived = p?.Vehicles;
                var vehicles = new List<Vehicle>();

                foreach (var v in vehiclesReceived ?? new List<VehicleToStore>())
                {
                    vehicles.Add(new Vehicle(v));
                }

                p.VehiclesList = vehiclesModel = vehicles;

                ShellViewModel.SetUser<LorreVikProfile>(p);
            }

            // Keeps exactly one Add item and always last, with its name in the current language.
            // [Add, A, B] becomes [A, B, Add]; [A, B] becomes [A, B, Add].
            if (!vehiclesModel.Any(x => x.IsAddVehicle))
            {
                vehiclesModel.Add(new Vehicle()
                {
                    Name = TranslatorManager.GetTranslation("AddVehicle"),
                    IsAddVehicle = true
                });
            }
            else
            {
                var addVehicle = vehiclesModel.FirstOrDefault(x => x.IsAddVehicle);
                vehiclesModel.Remove(addVehicle);
                addVehicle.Name = TranslatorManager.GetTranslation("AddVehicle");
                vehiclesModel.Add(addVehicle);
            }

            VehiclesList = new ObservableCollection<Vehicle>(vehiclesModel);

            // Each item gets this view model as its parent.
            foreach (var v in VehiclesList)
            {
                v.ParentViewModel = this;
            }

            var idToSelect = default(int?);

            // NewVehicleId wins over SelectedVehicleId and is removed once read, so a newly added
            // vehicle is selected a single time.
            if (ShellViewModel.ApplicationProperties.ContainsKey("SelectedVehicleId"))
            {
                idToSelect = (int?)ShellViewModel.GetApplicationProperty("SelectedVehicleId");
            }

            if (ShellViewModel.ApplicationProperties.ContainsKey("NewVehicleId"))
            {
                idToSelect = (int?)ShellViewModel.GetApplicationProperty("NewVehicleId");
                ShellViewModel.ApplicationProperties.Remove("NewVehicleId");
            }

            // Only a positive id is looked up. With ids [7, 9] plus Add, id 9 selects index 1, and
            // a missing id 4 falls back to the first item with a positive id, index 0.
            if (idToSelect != null && idToSelect > 0)
            {
                var vehicle = VehiclesList.FirstOrDefault(o => o.id == idToSelect.Value);
                if (vehicle != null)
                {
                    var index = VehiclesList.IndexOf(vehicle);
                    SelectedVehicleIndex = index;
                }
                else
                {
                    // When no item has a positive id, no index is set and the current selection
                    // stays.
                    vehicle = VehiclesList.FirstOrDefault(o => o.id > 0);

                    if (vehicle != null)
                    {
                        var index = VehiclesList.IndexOf(vehicle);
                        SelectedVehicleIndex = index;
                    }
                }
            }
            else
            {
                // With no stored id, the first item is selected; if the only item is Add, that is
                // Add.
                SelectedVehicleIndex = 0;
            }

            if (VehicleseLoaded != null)
            {
                VehicleseLoaded(this, null);
            }
        }

        /// <summary>
        /// Sets one flag from vehicleTypeEntry.id: CAR, MOTORCYCLE or BIKE. Other ids and entries
        /// without a type get no flag, and flags already true are not cleared.
        /// </summary>
        private void loadVehiclesIcon(List<Vehicle> vehicles)
        {
            foreach (Vehicle v in vehicles.Where(x => x.vehicleTypeEntry != null))
            {
                if (v.vehicleTypeEntry.id == "CAR")
                {
                    v.IsCar = true;
                }
                else if (v.vehicleTypeEntry.id == "MOTORCYCLE")
                {
                    v.IsMotorbike = true;
                }
                else if (v.vehicleTypeEntry.id == "BIKE")
                {
                    v.IsBicycle = true;
                }
            }
        }

        /// <summary>
        /// Get the current position of the device
        /// </summary>
        private async void GetCurrentLocation()
        {
            var status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
            
            // Permission is requested on the main thread because the platform dialog needs it;
            // the request is awaited, so the code below runs after the user answers.
            if (status != PermissionStatus.Granted)
            {
                await Device.InvokeOnMainThreadAsync(async () =>
                {
                    status = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();

                    if (status != PermissionStatus.Granted)
                    {
                        var title = TranslatorManager.GetTranslation("Warning");
                        var message = TranslatorManager.GetTranslation("GeolocNotActivated");
                        await System.Threading.Tasks.Task.Delay(2000);
                        await ShellViewModel.ShowMessage(title, message, "Ok");

                        // When permission is refused, the fallback coordinates are stored.
                        _currentPosition = new Location(ModuleConstants.TouringLat, ModuleConstants.TouringLon);
                    }
                });
            }

            // With permission, the device is asked for a medium-accuracy fix while the shell shows
            // busy. Any failure leaves _currentPosition as it was.
            if (status == PermissionStatus.Granted)
            {
                try
                {
                    ShellViewModel.SetIsBusy(true);

                    _currentPosition = await Geolocation.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.Medium));
                }
                catch (FeatureNotSupportedException fnsEx)
                {
                    // Handle not supported on device exception
                }
                catch (FeatureNotEnabledException fneEx)
                {
                    // Handle not enabled on device exception
                }
                catch (PermissionException pEx)
                {
                    // Handle permission exception
                }
                catch (Exception ex)
                {
                    // Unable to get location
                }
                finally
                {
                    ShellViewModel.SetIsBusy(false);
                }
            }

            try
            {
                // Still no position means the fallback coordinates, so the rest of the method
                // always has a value.
                if (_currentPosition == null)
                {
                    _currentPosition = new Location(ModuleConstants.TouringLat, ModuleConstants.TouringLon);
                }

                Console.WriteLine(String.Format("Latitude: {0}, Longitude: {1}, Altitude: {2}", _currentPosition.Latitude, _currentPosition.Longitude, _currentPosition.Altitude));

                var config = "YOUR_ATLAS_CONFIG_ID";
                var urlLanguage = TranslatorManager.GetLanguageStrForBellelioWeb(TranslatorManager.GetLanguage());
                bool futureEvent = true;
                bool tmcBasedEvent = true;

                // ToString follows the current culture, so a decimal comma is turned into a dot
                // for the URL; 4,5 becomes 4.5.
                string CPLat = (string.Empty + _currentPosition.Latitude.ToString()).Replace(",", ".");
                string CPLon = (string.Empty + _currentPosition.Longitude.ToString()).Replace(",", ".");

                // The booleans are written into the URL through ToString, as True.
                UrlBellelioWeb = string.Format(
                    $"https://atlas.be-mobile.biz/?config={config}&language.language={urlLanguage}&futureEvents={futureEvent}&tmcBasedEvents={tmcBasedEvent}&@=map_{CPLat},{CPLon},12.7153");

                // The position is shared both as CurrentLocationKey and as SMRealLocation, while
                // SMCurrentLocation keeps following MapCenter.
                ShellViewModel.SetApplicationProperty("CurrentLocationKey", _currentPosition);

                ShellViewModel.SetApplicationProperty("SMRealLocation", new DataTransferObjects.DTO.Location { lng = _currentPosition.Longitude, lat = _currentPosition.Latitude });

                // Only when no center was stored: the view is told to move first, and after 250 ms
                // the address is looked up and MapCenter updated.
                if (_hasSavedPosition == false)
                { 
                    var newPosition = new Position(_currentPosition.Latitude, _currentPosition.Longitude);

                    RaiseMoveMapToUserLocation(newPosition);

                    await System.Threading.Tasks.Task.Delay(250);

                    GetAddressAndSetCenter(newPosition);
                }
            }
            finally
            {
                // Clears the busy flag again at the end, whichever path was taken.
                ShellViewModel.SetIsBusy(false);
            }
        }

        /// <summary>
        /// Raise the RecenterMapAnimation
        /// </summary>
        public void RaiseMoveMapToUserLocation(Position location)
        {
            // The position travels as the event sender, with no event args.
            if (CenterChanged != null)
            {
                CenterChanged(location, null);
            }
        }

        /// <summary>
        /// Get the current position of the user and recenter the map to that localisation
        /// </summary>
        public async void GeolocClickCommandExecute()
        {
            // A known position recenters at once; otherwise a new lookup runs, which also asks for
            // permission when needed.
            if (_currentPosition != null)
            {
                var position = new Position(_currentPosition.Latitude, _currentPosition.Longitude);

                RaiseMoveMapToUserLocation(position);
            }
            else if (CheckPermission().Result)
            {
                GetCurrentLocation();
            }
            else
            {
                GetCurrentLocation();
            }
        }

        private async void GoToAssistanceCommandExecute()
        {
            IWhiteLabelSettings wls = ShellViewModel as IWhiteLabelSettings;

            // Does nothing for a user who is not logged in.
            if (!ShellViewModel.IsLoggedIn())
                return;

            try
            {
                // With no real vehicle selected, the user is told so and sent to the vehicle list
                // instead.
                if (SelectedVehicleItem == null || VehiclesList == null || SelectedVehicleItem.IsAddVehicle)
                {
                    await ShellViewModel.ShowMessage(TranslatorManager.GetTranslationWhiteLabel(wls.WhiteLabelSettings.homePageMap.NoVehicleTitle),
                                                     TranslatorManager.GetTranslationWhiteLabel(wls.WhiteLabelSettings.homePageMap.NoVehicleText), "Ok");
                    ShellViewModel.NavigateToModulePage("DorveNo.Vehicles.Views.MyVehicles, DorveNo.Vehicles", false);
                    return;
                }

                AskingAssistanceBusy = true;

                var np = new NavigationParameters();

                //Passing the selected vehicle if it's not the last element of the list (ie: "AddVehicle OR "Add a vehicle")
                if (SelectedVehicleItem != VehiclesList.Last())
                {
                    np.Parameters.Add("Vehicle", SelectedVehicleItem);
                }
                // The address text and map center are always passed on, so the assistance module
                // starts from the map's current place.
                np.Parameters.Add("Address", SearchText);
                np.Parameters.Add("Position", _mapCenter);

                // GetCountry gives a boolean for the map center. False needs the callsFromAbroad
                // option and true needs callsFromBelgium; when the needed option is off, a message
                // is shown and nothing else happens.
                bool isEurope = await AssistanceOperations.GetCountry(_mapCenter.Latitude.ToString(), _mapCenter.Longitude.ToString());

                if (!isEurope)
                {
                    if (wls != null && !wls.WhiteLabelSettings.global.options.callsFromAbroad)
                    {
                        string title = TranslatorManager.GetTranslation("Information");
                        string message = TranslatorManager.GetTranslationWhiteLabel(wls.WhiteLabelSettings.global.generalText.callsDeactivated);
                        await ShellViewModel.ShowMessage(title, message, "Ok");
                        return;
                    }
                    else
                    {
                        ShellViewModel.SetApplicationProperty("IsAbroad", true);
                    }
                }
                else
                {
                    if (wls != null && !wls.WhiteLabelSettings.global.options.callsFromBelgium)
                    {
                        string title = TranslatorManager.GetTranslation("Information");
                        string message = TranslatorManager.GetTranslationWhiteLabel(wls.WhiteLabelSettings.global.generalText.callsDeactivated);
                        await ShellViewModel.ShowMessage(title, message, "Ok");
                        return;
                    }
                    else
                    {
                        // Starts a new location lookup without waiting for it, and marks the call
                        // as not abroad.
                        GetCurrentLocation();
                        ShellViewModel.SetApplicationProperty("IsAbroad", false);
                    }
                }
                
                // Reached only after the country check allowed the call.
                ShellViewModel.NavigateToModulePage("DorveNo.Assistance.Views.MainPage, DorveNo.Assistance", false, np, true);

            }
            catch
            {
                // Any failure in the steps above, including the country check, shows the
                // white-label noInternetError text.
                if (wls != null)
                {
                    string title = TranslatorManager.GetTranslation("Information");
                    string message = TranslatorManager.GetTranslationWhiteLabel(wls.WhiteLabelSettings.global.noInternetError);
                    await ShellViewModel.ShowMessage(title, message, "Ok");
                    return;
                }
            }
            finally
            {
                // Runs after every path, including the early returns, so the busy flag is always
                // cleared after 200 ms.
                await Task.Delay(200);
                AskingAssistanceBusy = false;
            }
        }

        /// <summary>
        /// Call the phone number
        /// param: phoneNumber the phone number to call
        /// </summary>
        private void Call(string phoneNumber)
        {
            // Builds a tel: URI from the number. If opening it throws, a fixed English message is
            // shown.
            string uri = "tel:" + phoneNumber;
            try
            {
                Device.OpenUri(new Uri(uri));
            }
            catch (Exception)
            {
                ShellViewModel.ShowMessage("Warning", "Impossible to call the assistance", "Ok");
            }
        }

        /// <summary>
        /// Confirm the address and close the page
        /// </summary>

        public void ConfirmAdressExecute()
        {
            // Forward geocoding is started but not awaited; the page then goes back at once with
            // the address text as NewAdress.
            GetCoordinates();

            var np = new NavigationParameters();

            //Send the address to the previous window
            np.Parameters.Add("NewAdress", SearchText);

            ShellViewModel.NavigateToPrevious(false, np);
        }

        /// <summary>
        /// Close the page
        /// </summary>
        public void BackExecute()
        {
            ShellViewModel.NavigateToPrevious(false);
        }

        /// <summary>
        /// Execute the Add a vehicle action of carousel
        /// </summary>
        private void AddVehicleCommandExecute()
        {
            // Only logged-in users can add a vehicle; FromMap tells the vehicles module where the
            // request came from.
            if (!ShellViewModel.IsLoggedIn()) return;

            var np = new NavigationParameters();
            np.Parameters.Add("FromMap", true);
            ShellViewModel.NavigateToModulePage("DorveNo.Vehicles.Views.AddVehiclePage, DorveNo.Vehicles", false, np);
        }

        private async void GrayButtonActionExecute()
        {
            // BackToTT opens TrackAndTrace. When IsDigitalIntakeKey is non-empty in persistent
            // storage, the flag and any stored cidDos are passed along; otherwise the Advices page
            // opens with FromMap.
            if (BackToTT)
            {
                var np = new NavigationParameters();

                var isDigitalIntake = await ShellViewModel.LoadPersistentPropertyAsync<string>("IsDigitalIntakeKey");

                if (!string.IsNullOrEmpty(isDigitalIntake))
                {
                    np.Parameters.Add("IsDigitalIntakeKey", true);

                    if (ShellViewModel.ApplicationProperties.ContainsKey("cidDos"))
                    {
                        var cidDos = ShellViewModel.ApplicationProperties["cidDos"] as string;
                        np.Parameters.Add("cidDos", cidDos);
                    }
                }

                ShellViewModel.NavigateToModulePage("DorveNo.TrackAndTrace.Views.MainTabbedPage, DorveNo.TrackAndTrace", false, np, true);
            }
            else
            {
                var np = new NavigationParameters();
                np.Parameters.Add("FromMap", true);
                ShellViewModel.NavigateToModulePage("DorveNo.Advices.Views.MainPage, DorveNo.Advices", false, np, true);
            }
        }

        #region autocomplete

        /// <summary>
        /// Search the predictions with the actual word  (ie: the start of the searched word)
        /// </summary>
        private async void SearchPlaces()
        {
            try
            {
                IEnumerable<IPlaceResult> result = null;

                // The API is chosen by ApiToUse: Google, native within Bounds, or any other value
                // falling to OSM Nominatim.
                if (ApiToUse == PlacesApi.Google)
                {
                    GmsPlaceResult gmsResult = await GmsPlace.Instance.GetPredictions(SearchText);
                    if (gmsResult != null)
                        result = gmsResult.Predictions;

                }
                else if (ApiToUse == PlacesApi.Native)
                {
                    result = await TKNativePlacesApi.Instance.GetPredictions(SearchText, Bounds);
                }
                else
                {
                    result = await OsmNominatim.Instance.GetPredictions(SearchText);
                }

                // The list is shown only for at least one result; empty results and thrown errors
                // leave the predictions and their visibility unchanged.
                if (result != null && result.Any())
                {
                    Predictions = result;
                    IsShowingPredictions = true;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Get the coordinates of the address when selecting it in the predictions list
        /// </summary>
        public void PredictionSelected(IPlaceResult placeResult)
        {
            // The chosen description becomes the search text, the list is hidden, and the position
            // for that text is looked up.
            SearchText = placeResult.Description;
            IsShowingPredictions = false;

            GetCoordinates();
        }

        #endregion autocomplete

        #region geocoding

        /// <summary>
        /// Get the address corresponding to the map center position
        /// </summary>
        /// <param name="position">Center position for the map</param>
        public void GetAddress(Position position)
        {
            // A position with latitude or longitude exactly 0, such as (0, 4.3), is skipped, so
            // points on the equator or the zero meridian get no address.
            if (position.Latitude == 0 || position.Longitude == 0)
            {
                return;
            }

            CallAuthorizedService(async () =>
            {
                if (_geocoder == null)
                {
                    _geocoder = new Geocoder();
                }

                var addresses = await _geocoder.GetAddressesForPositionAsync(position);

                if (addresses == null)
                    return;
                // The first address is joined into one line, so "Street 1\nCity" becomes "Street
                // 1, City".
                string str = addresses.FirstOrDefault().Replace("\n", ", ");

                SearchText = str;

            }, true, true, (e) => { }, () =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Warning"), TranslatorManager.GetTranslation("NoInternetConnectionMessage"), "Ok");
                });
            });
        }

        /// <summary>
        /// Sets MapCenter at once and then reverse geocodes, with the same zero-coordinate rule as
        /// GetAddress.
        /// </summary>
        public void GetAddressAndSetCenter(Position position)
        {
            if (position.Latitude == 0 || position.Longitude == 0)
            {
                return;
            }

            MapCenter = position;

            CallAuthorizedService(async () =>
            {
                if (_geocoder == null)
                {
                    _geocoder = new Geocoder();
                }

                var addresses = await _geocoder.GetAddressesForPositionAsync(position);

                if (addresses == null)
                    return;

                string str = addresses.FirstOrDefault().Replace("\n", ", ");

                SearchText = str;

                // Stored as the MapCenter property, so a later StartScreen treats it as a saved
                // center and keeps it.
                ShellViewModel.SetApplicationProperty("MapCenter", position);

            }, true, true, (e) => { }, () =>
            {
                if (_isConstructorLoaded == true)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                    });
                }
            });
        }

        /// <summary>
        /// Get the coordinates of the address
        /// </summary>
        public void GetCoordinates()
        {
            // Forward geocodes SearchText, stores the first match as CurrentLocationKey and raises
            // CenterChanged with it; MapCenter itself is not set here.
            CallAuthorizedService(async () =>
            {
                if (_geocoder == null)
                {
                    _geocoder = new Geocoder();
                }

                var addresses = await _geocoder.GetPositionsForAddressAsync(SearchText);

                if (addresses == null || !addresses.Any())
                    return;

                // An address that cannot be found gives an empty result, which returns above.
                var position = addresses.FirstOrDefault();
                var pos = new Location(position.Latitude, position.Longitude);

                ShellViewModel.SetApplicationProperty("CurrentLocationKey", pos);

                if (CenterChanged != null)
                {
                    CenterChanged(position, null);
                }
            }, true, true, (e) => { }, () =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Warning"), TranslatorManager.GetTranslation("NoInternetConnectionMessage"), "Ok");
                });
            });
        }

        #endregion geocoding

        private void GetPatrolNumber(bool isResume = false)
        {
        }

        public void HidePatrolNumber()
        {
            if (PatrolNumberLoaded != null)
            {
                // The flag is true only during the synchronous event call; nothing is raised when
                // there are no handlers.
                _animationStarted = true;
                PatrolNumberLoaded(this, null);
                _animationStarted = false;
            }
        }

        /// <summary>
        /// Execute the tutorial close command
        /// </summary>
        private void TutorialShowedCommandExecute()
        {
            // The flag is set in memory first and saved to persistent storage on a background task
            // without waiting; the tutorial view is hidden at once.
            ShellViewModel.SetApplicationProperty("Tutorial", true);

            System.Threading.Tasks.Task.Run(() =>
            {
                ShellViewModel.SavePersistentProperty("Tutorial", true);
            });

            IsTutorial = false;
        }

        public void SetCurrentPositionExecute(Position p)
        {
            // Only the first call moves the map and centers it there; later positions from the
            // view are ignored.
            if (_firstPositionPassage == true)
            {
                MapCenter = p;
                RaiseMoveMapToUserLocation(p);
                _firstPositionPassage = false;
            }
        }

        public override void LoadData(NavigationParameters navigationParameters)
        {
        }

        public override async void ActionNoConnexionException()
        {
            // The no-connection case shows the translated warning; service errors and unhandled
            // errors below both show the same ErrorTryAgain text.
            await ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Warning"), TranslatorManager.GetTranslation("NoInternetConnectionMessage"), "Ok");
        }

        public override async void ActionServiceException(ServiceException ex)
        {
            await ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Information"), TranslatorManager.GetTranslation("ErrorTryAgain"), "Ok");
        }

        public override async void ActionUnHandledException(Exception ex)
        {
            await ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Information"), TranslatorManager.GetTranslation("ErrorTryAgain"), "Ok");
        }
    }
}
