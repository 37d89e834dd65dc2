/*
 * View model for the assistance request screen. It gathers the vehicle, position, address, phone
 * number, occupant counts, problem type and photos or videos. From these it builds a
 * CallProspectGeoLocalized and sends the user on to the incident picture page, an optional wizard,
 * a phone verification page, a direct call or a call-back request. NavigatedTo reads parameters
 * handed over by other pages, and InitCars fills the picker from the stored profile. Pictures
 * survive leaving the page through the AssistanceMediasList application property.
 * ChooseAssistanceTypeExecute, CallExecute and CallMeBackExecute read _infoProspect, which
 * ContinueToIncidentPictureExecute builds or NavigatedTo receives as the InfoProspect parameter.
 */
using MobileFabric.Communication.Classes;
using MobileFabric.Infrastructure.Classes;
using MobileFabric.Infrastructure.Interfaces;
using Newtonsoft.Json;
using PCLCrypto;
using PCLStorage;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using DorveNo.Assistance.Views;
using DorveNo.Common.Classes;
using DorveNo.Common.Classes.Wizard;
using DorveNo.Common.Converters;
using DorveNo.Common.CustomControls;
using DorveNo.Common.Extensions;
using DorveNo.Common.Helpers;
using DorveNo.Common.Interfaces;
using DorveNo.Common.Services;
using DorveNo.DataTransferObjects.DTO;
using DorveNo.DataTransferObjects.DTO.Mulesoft;
using DorveNo.DataTransferObjects.DTO.Mulesoft.Form.Enum;
using DorveNo.DataTransferObjects.DTO.Mulesoft.Form.RequestForm;
using DorveNo.DataTransferObjects.DTO.Mulesoft.Form.ResponseForm;
using GridType = DorveNo.Assistance.ViewModels.EditEntryType;
using DorveNo.Operations.Assistance;
using DorveNo.Operations.Mulesoft;
using DorveNo.Operations.Profile;
using Microsoft.Practices.Unity;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace DorveNo.Assistance.ViewModels
{
    public class MainPageViewModel : MyViewModel, INavigated
    {
        /// <summary>
        /// Key naming the single phone field in the form check request and the dictionary entry
        /// that ChangeValues looks up afterwards. Both uses must keep the same text, or the
        /// corrected number never reaches PopupEntry.
        /// </summary>
        private const string PhoneNumberID = "PhoneNumberId";

        /// <summary>
        /// The adult count starts at 1 and the children count at 0. This way the constructor's
        /// label, and a prospect built without touching the counters, report one adult.
        /// </summary>
        private int _occupantsNumberAdults = 1;
        /// <summary>
        /// White-label settings cast from the shell in the constructor. Nearly every translated
        /// text, option flag and business code below is read through it, and most places
        /// dereference it without a null check.
        /// </summary>
        private IWhiteLabelSettings _wlsvm;
        /// <summary>
        /// User token from GetUserToken(true). It is used for media upload through PostImage, the
        /// deaf-mute email and GetCiddosWith401Case.
        /// </summary>
        public string _token;
        /// <summary>
        /// Token read from the "Token" application property. CheckNumber and PostAssistance use it
        /// instead of the user token.
        /// </summary>
        public string _touringToken;
        /// <summary>
        /// Field that the open edit popup is editing. EditFieldExecute sets it,
        /// ValidateEditFieldExecute reads it, and ClearPopup puts it back to PhoneNumber.
        /// </summary>
        public EditEntryType _entryType;
        /// <summary>
        /// SHA-1 hex of the prospect's phone number, set in GoToWizardScreens. The wizard analytics
        /// labels start with it rather than with the raw number.
        /// </summary>
        private string _hashPhoneNumber = string.Empty;
        /// <summary>
        /// Wizard loaded from the persisted "WizardAssistKey" property in
        /// ContinueToIncidentPictureExecute. CheckDigitalIntake reads its double-localization flag,
        /// and the distance check reads its tolerance.
        /// </summary>
        WizardRoot _wizardRoot = null;
        /// <summary>
        /// The request being assembled. It is created in ContinueToIncidentPictureExecute or
        /// received in NavigatedTo, then given its remark, callback flag and verification state
        /// before PostAssistance sends it.
        /// </summary>
        CallProspectGeoLocalized _infoProspect;
        /// <summary>
        /// The profile phone number when the page was opened. If Phone.number differs from it when
        /// the prospect is built, the phone is marked unverified, which routes the user through
        /// verification.
        /// </summary>
        string _oldPhoneNumber;
        LorreVikProfile _profile;
        ModulesManager _modulesManager;
        bool _focused;
        string _situationLabel;
        bool _hasNoVehicle;
        bool _isDigitalIntake;
        PaviCode _paviCode;
        bool _isOccupantNumber1;
        bool _isOccupantNumber2;
        bool _isOccupantNumber3;
        bool _isOccupantNumber4;
        string _address;
        string _popupTitle;
        string _popupEntry;
        int _occupantsNumber;
        int _occupantsNumberChildren;
        string _occupantsLabel;
        string _occupantsLabelChildrenAndAdults;
        string _additionalLocationInformation;
        Vehicle _selectedVehicle;
        string _selectedCarName;
        List<AssistanceMedia> _pictures;
        ObservableCollection<Vehicle> _cars;
        Position _position;
        bool _showPicturePopUp;
        bool _showPopupVehicles;
        bool _showPopupPreview;
        bool _isEditAddress;
        bool _isBreakdown;
        bool _isAccident;
        bool _isFlatTyre;
        bool _isOnHighway;
        bool _isInTunnel;
        bool _isInParking;
        bool _isContentViewNull;
        AssistanceMedia _selectedPicture;
        bool _isOtherSituation;
        PhoneNumber _phone;
        string _phoneNumber;
        ContentView _popupToDisplay;
        string _assistanceDeclarationTitle;
        bool _isButtonClicked;
        bool _isCallingWS;
        /// <summary>
        /// Translated placeholder text of the free-text location field. A value equal to it counts
        /// as empty, both when the field gains focus and when the remark is built.
        /// </summary>
        private string _textFreeEntry;

        /// <summary>
        /// Raised for listeners outside this class. The two popup events open or close the
        /// add-media and preview popups, ReloadPictureVideoDisplay asks for the thumbnails to be
        /// redrawn, and the Nbr events follow a change of an occupant count.
        /// </summary>
        public event EventHandler ShowAddMediaPopUpExecuted;
        public event EventHandler ShowPickVehiclePopUpExecuted;
        public event EventHandler ShowPreviewPopUpExecuted;
        public event EventHandler ReloadPictureVideoDisplay;
        public event EventHandler NbrAdultEvent;
        public event EventHandler NbrChildrenEvent;
        public bool Focused
        {
            get
            {
                return _focused;
            }
            set
            {
                SetField(ref _focused, value);
                // When the field gains focus while still holding the placeholder, the text is
                // cleared by a background task after a 100 ms delay. Any other value is left
                // exactly as typed.
                if (_focused)
                {
                    if (AdditionalLocationInformation == _textFreeEntry)
                    {
                        Task.Run(async () =>
                        {
                            await Task.Delay(100);
                            AdditionalLocationInformation = string.Empty;
                        });
                    }
                }
            }
        }
        public string SituationLabel
        {
            get
            {
                return _situationLabel;
            }

            set
            {
                SetField(ref _situationLabel, value);
            }
        }
        public bool HasNoVehicle
        {
            get
            {
                return _hasNoVehicle;
            }

            set
            {
                SetField(ref _hasNoVehicle, value);
            }
        }
        public bool IsDigitalIntake
        {
            get
            {
                return _isDigitalIntake;
            }

            set
            {
                SetField(ref _isDigitalIntake, value);
            }
        }
        public PaviCode PaviCode
        {
            get
            {
                return _paviCode;
            }

            set
            {
                SetField(ref _paviCode, value);
            }
        }
        public bool IsOccupantNumber1
        {
            get
            {
                return _isOccupantNumber1;
            }

            set
            {
                SetField(ref _isOccupantNumber1, value);
            }
        }
        public bool IsOccupantNumber2
        {
            get
            {
                return _isOccupantNumber2;
            }

            set
            {
                SetField(ref _isOccupantNumber2, value);
            }
        }
        public bool IsOccupantNumber3
        {
            get
            {
                return _isOccupantNumber3;
            }

            set
            {
                SetField(ref _isOccupantNumber3, value);
            }
        }
        public bool IsOccupantNumber4
        {
            get
            {
                return _isOccupantNumber4;
            }

            set
            {
                SetField(ref _isOccupantNumber4, value);
            }
        }
        public string Address
        {
            get
            {
                return _address;
            }

            set
            {
                SetField(ref _address, value);
            }
        }
        public string PopupTitle
        {
            get
            {
                return _popupTitle;
            }

            set
            {
                SetField(ref _popupTitle, value);
            }
        }
        public string PopupEntry
        {
            get
            {
                return _popupEntry;
            }

            set
            {
                SetField(ref _popupEntry, value);
            }
        }
        public int OccupantsNumber
        {
            get
            {
                return _occupantsNumber;
            }

            set
            {
                SetField(ref _occupantsNumber, value);
            }
        }
        public int OccupantsNumberAdults
        {
            get
            {
                return _occupantsNumberAdults;
            }

            set
            {
                SetField(ref _occupantsNumberAdults, value);
            }
        }
        public int OccupantsNumberChildren
        {
            get
            {
                return _occupantsNumberChildren;
            }

            set
            {
                SetField(ref _occupantsNumberChildren, value);
            }
        }
        public string OccupantsLabel
        {
            get
            {
                return _occupantsLabel;
            }

            set
            {
                SetField(ref _occupantsLabel, value);
            }
        }
        public string OccupantsLabelChildrenAndAdults
        {
            get
            {
                return _occupantsLabelChildrenAndAdults;
            }

            set
            {
                SetField(ref _occupantsLabelChildrenAndAdults, value);
            }
        }
        public string AdditionalLocationInformation
        {
            get
            {
                return _additionalLocationInformation;
            }

            set
            {
                // Text over 500 characters is refused and a warning is shown. The stored text
                // stays as it was, so pasting 501 characters leaves the earlier content in place;
                // exactly 500 is accepted.
                if (value.Length > 500)
                {
                    var aLert = TranslatorManager.GetTranslation("Warning");
                    ShellViewModel.ShowMessage(aLert, "Max 500 caracteres", "Ok");
                }
                else
                {
                    SetField(ref _additionalLocationInformation, value);
                }
            }
        }
        public Vehicle SelectedVehicle
        {
            get
            {
                return _selectedVehicle;
            }

            set
            {
                SetField(ref _selectedVehicle, value);
            }
        }
        public string SelectedCarName
        {
            get
            {
                return _selectedCarName;
            }

            set
            {
                SetField(ref _selectedCarName, value);
            }
        }
        public List<AssistanceMedia> Pictures
        {
            get
            {
                return _pictures;
            }

            set
            {
                SetField(ref _pictures, value);
            }
        }
        public ObservableCollection<Vehicle> Cars
        {
            get
            {
                return _cars;
            }

            set
            {
                SetField(ref _cars, value);
            }
        }
        public Position Position
        {
            get
            {
                return _position;
            }

            set
            {
                SetField(ref _position, value);
            }
        }
        public bool ShowPicturePopUp
        {
            get
            {
                return _showPicturePopUp;
            }

            set
            {
                SetField(ref _showPicturePopUp, value);
            }
        }
        public bool ShowPopupVehicles
        {
            get
            {
                return _showPopupVehicles;
            }

            set
            {
                SetField(ref _showPopupVehicles, value);
            }
        }
        public bool ShowPopupPreview
        {
            get
            {
                return _showPopupPreview;
            }

            set
            {
                SetField(ref _showPopupPreview, value);
            }
        }
        public bool IsEditAddress
        {
            get
            {
                return _isEditAddress;
            }

            set
            {
                SetField(ref _isEditAddress, value);
            }
        }
        public bool IsBreakdown
        {
            get
            {
                return _isBreakdown;
            }

            set
            {
                SetField(ref _isBreakdown, value);
            }
        }
        public bool IsAccident
        {
            get
            {
                return _isAccident;
            }

            set
            {
                SetField(ref _isAccident, value);
            }
        }
        public bool IsFlatTyre
        {
            get
            {
                return _isFlatTyre;
            }

            set
            {
                SetField(ref _isFlatTyre, value);
            }
        }
        public bool IsOnHighway
        {
            get
            {
                return _isOnHighway;
            }

            set
            {
                SetField(ref _isOnHighway, value);
            }
        }
        public bool IsInTunnel
        {
            get
            {
                return _isInTunnel;
            }

            set
            {
                SetField(ref _isInTunnel, value);
            }
        }
        public bool IsInParking
        {
            get
            {
                return _isInParking;
            }

            set
            {
                SetField(ref _isInParking, value);
            }
        }
        public bool IsContentViewNull
        {
            get
            {
                return _isContentViewNull;
            }

            set
            {
                SetField(ref _isContentViewNull, value);
            }
        }
        public AssistanceMedia SelectedPicture
        {
            get
            {
                return _selectedPicture;
            }

            set
            {
                SetField(ref _selectedPicture, value);
            }
        }
        public bool IsOtherSituation
        {
            get
            {
                return _isOtherSituation;
            }

            set
            {
                SetField(ref _isOtherSituation, value);
            }
        }
        public PhoneNumber Phone
        {
            get
            {
                return _phone;
            }

            set
            {
                SetField(ref _phone, value);
            }
        }
        public string PhoneNumber
        {
            get
            {
                return _phoneNumber;
            }

            set
            {
                SetField(ref _phoneNumber, value);
                // Writes the number through to the Phone object that the prospect later sends.
                // Phone must therefore be assigned before this setter runs, which is why
                // NavigatedTo sets Phone first.
                Phone.number = _phoneNumber;
            }
        }
        public ContentView PopupToDisplay
        {
            get
            {
                return _popupToDisplay;
            }

            set
            {
                SetField(ref _popupToDisplay, value);
            }
        }
        public string AssistanceDeclarationTitle
        {
            get
            {
                return _assistanceDeclarationTitle;
            }

            set
            {
                SetField(ref _assistanceDeclarationTitle, value);
            }
        }
        public bool IsButtonClicked
        {
            get
            {
                return _isButtonClicked;
            }

            set
            {
                SetField(ref _isButtonClicked, value);
            }
        }
        public bool IsCallingWS
        {
            get
            {
                return _isCallingWS;
            }

            set
            {
                SetField(ref _isCallingWS, value);
            }
        }
        /// <summary>
        /// Every getter returns a new Command instance. ChooseProblem and ChooseSituation both
        /// route to ChooseProblemExecute, which tells the choices apart by the code string passed
        /// as parameter.
        /// </summary>
        public ICommand ChooseAssistanceTypeCommand => new Command(ChooseAssistanceTypeExecute);
        public ICommand BackCommand => new Command(BackExecute);
        public ICommand OpenPreviewCommand => new Command<AssistanceMedia>(OpenPreviewExecute);
        public ICommand ChooseProblem => new Command<string>(ChooseProblemExecute);
        public ICommand ChooseSituation => new Command<string>(ChooseProblemExecute);
        public ICommand Cancel => new Command(CancelExecute);
        public ICommand EditVehicleCommand => new Command(EditVehicleExecute);
        public ICommand OpenPictureCommand => new Command(OpenPictureExecute);
        public ICommand TakePicture => new Command(TakePictureExecute);
        public ICommand SelectPicture => new Command(SelectPictureExecute);
        public ICommand MakeVideo => new Command(MakeVideoExecute);
        public ICommand SelectVideo => new Command(SelectVideoExecute);
        public ICommand CancelPopup => new Command(CancelPopupExecute);
        public ICommand SelectCar => new Command<Vehicle>(SelectCarExecute);
        public ICommand AddVehicle => new Command(AddVehicleExecute);
        public ICommand ValidatePick => new Command(ValidatePickExecute);
        public ICommand ValidateOccupants => new Command(ValidateOccupantsExecute);
        public ICommand DeletePicture => new Command<AssistanceMedia>(DeletePictureExecute);
        public ICommand ContinueToIncidentPictureCommand => new Command(ContinueToIncidentPictureExecute);
        public ICommand EditFieldCommand => new Command<string>(EditFieldExecute);
        public ICommand EditAdressWithMapPopupCommand => new Command(EditAdressWithMapPopupCommandExecute);
        public ICommand ValidateEditFieldCommand => new Command(ValidateEditFieldExecute);
        public ICommand ChooseOccupantNumberCommand => new Command<string>(ChooseOccupantNumberExecute);
        public ICommand ModifyOccupantsNumberAdultsCommand => new Command<string>(ModifyOccupantsNumberAdultsExecute);
        public ICommand ModifyOccupantsNumberChildrenCommand => new Command<string>(ModifyOccupantsNumberChildrenExecute);
        public ICommand ActionScreenCommand => new Command<ActionScreen>(ActionScreenCommandExecute);
        public MainPageViewModel(IUnityContainer container, IShellViewModel shellViewModel, ModulesManager modulesManager, NavigationParameters navigationParameters) : base(container, shellViewModel)
        {
            // The rest of the constructor dereferences _wlsvm.WhiteLabelSettings, so the shell is
            // expected to implement IWhiteLabelSettings.
            _wlsvm = ShellViewModel as IWhiteLabelSettings;

            _textFreeEntry = TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.assistance.additionalInformationText);

            // Breakdown is the default problem, the same state ChooseProblemExecute sets for code
            // "00", with the matching label.
            IsBreakdown = true;
            SituationLabel = TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.assistance.breakdownType1Text);
            _modulesManager = modulesManager;
            // Restores media added before the user left the page, as stored by NavigatedFrom. A
            // new empty list is used when nothing is stored, so Pictures is never null afterwards.
            Pictures = ShellViewModel.GetApplicationProperty("AssistanceMediasList") as List<AssistanceMedia> ?? new List<AssistanceMedia>();
            SelectedPicture = new AssistanceMedia();
            _profile = ShellViewModel.GetUser<LorreVikProfile>();
            _token = ShellViewModel.GetUserToken(true);
            _touringToken = ShellViewModel.GetApplicationProperty("Token") as string;
            OccupantsNumber = 1;
            // Concatenates the count directly with the translated text. For example, count 1 gives
            // "1" followed by the occupants text with no space in between.
            OccupantsLabel = OccupantsLabel = _occupantsNumber + (TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.assistance.occupantsLabel));
            // Brings the four occupant flags in line with OccupantsNumber 1, so IsOccupantNumber1
            // starts true.
            ChangeNumberSelected();
            IsContentViewNull = true;
            // The initial label always uses the singular words, for example "1 adult / 0 child"
            // with the translated words lower-cased. ValidateOccupantsExecute later switches
            // between singular and plural.
            OccupantsLabelChildrenAndAdults = OccupantsNumberAdults.ToString() + " " + TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.assistance.occupantAdult).ToLower() + " / " + OccupantsNumberChildren.ToString() + " " + TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.assistance.occupantChild).ToLower();

            // A heading passed by the calling page is shown at once. NavigatedTo replaces it when
            // a "Vehicle" parameter arrives.
            if (navigationParameters.Parameters.ContainsKey("AssistanceTitleKey"))
                AssistanceDeclarationTitle = navigationParameters.Parameters.FirstOrDefault(o => o.Key == "AssistanceTitleKey").Value as string;
        }
        public void NavigatedTo(NavigationParameters navigationParameters)
        {
            // Collects the id of the vehicle to mark when InitCars runs at the end. It stays 0
            // when no vehicle is passed, which makes InitCars mark the first vehicle.
            long idCar = 0;

            if (navigationParameters.Parameters.ContainsKey("Vehicle"))
            {
                // Clears the mark of the previously chosen vehicle in Cars before SelectedVehicle
                // is replaced, so that only the new vehicle ends up marked.
                if (SelectedVehicle != null)
                {
                    var oldVehicle = Cars.FirstOrDefault(o => o.id == SelectedVehicle.id);

                    if (oldVehicle != null)
                        oldVehicle.IsSelected = false;
                }

                SelectedVehicle = navigationParameters.Parameters.FirstOrDefault(o => o.Key == "Vehicle").Value as Vehicle;

                if (SelectedVehicle != null)
                {
                    if (SelectedVehicle.licencePlate != null)
                    {
                        // Display text is "Name / plate", for example "Van / 1-ABC-123", or just
                        // the name when the plate is null. The same format is used in InitCars.
                        SelectedVehicle.NameAndLicencePlateStr = SelectedVehicle.Name + " / " + SelectedVehicle.licencePlate;
                    }
                    else
                    {
                        SelectedVehicle.NameAndLicencePlateStr = SelectedVehicle.Name;
                    }
                    SelectedCarName = SelectedVehicle.NameAndLicencePlateStr;
                    idCar = SelectedVehicle.id;

                    // The title comes from the partner whose partnerId equals the vehicle's
                    // nonzero TbsPartnerId in the b2b partner list. Every other case falls back to
                    // the default assistance title.
                    if (SelectedVehicle.TbsPartnerId != 0 && _wlsvm != null && _wlsvm.WhiteLabelSettings.b2b != null && _wlsvm.WhiteLabelSettings.b2b.partners != null)
                    {
                        var partner = _wlsvm.WhiteLabelSettings.b2b.partners.FirstOrDefault(p => p.partnerId == SelectedVehicle.TbsPartnerId);

                        if (partner != null)
                        {
                            AssistanceDeclarationTitle = TranslatorManager.GetTranslationWhiteLabel(partner.assistanceRequestTitle);
                        }  
                        else
                        {
                            AssistanceDeclarationTitle = TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.assistance.title);
                        }
                    }
                    else
                    {
                        AssistanceDeclarationTitle = TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.assistance.title);
                    }
                }
            }

            if (navigationParameters.Parameters.ContainsKey("Position"))
            {
                // A value that is not a Position makes the unboxing cast throw. The exception is
                // swallowed and the previous Position stays in place.
                try
                {
                    Position = (Position)navigationParameters.Parameters.FirstOrDefault(o => o.Key == "Position").Value;
                }
                catch (Exception)
                {}
            }

            if (navigationParameters.Parameters.ContainsKey("InfoProspect"))
            {
                // Resuming with an existing prospect makes its vehicle the selection. The phone
                // fields are then not reloaded from the profile, so _oldPhoneNumber keeps its
                // earlier value.
                _infoProspect = navigationParameters.Parameters.FirstOrDefault(o => o.Key == "InfoProspect").Value as CallProspectGeoLocalized;
                SelectedVehicle = _infoProspect.vehicle;
                idCar = SelectedVehicle.id;
            }
            else
            {
                // Without a prospect, the first profile phone is loaded and its number remembered
                // for the change check in ContinueToIncidentPictureExecute. A new empty
                // PhoneNumber is used when the profile has none.
                _oldPhoneNumber = string.Empty;

                if (_profile != null && _profile.Phones != null)
                {
                    Phone = _profile.Phones.FirstOrDefault();
                    _oldPhoneNumber = Phone.number;
                }

                if (Phone == null)
                {
                    Phone = new PhoneNumber();
                }


                // Must come after Phone is assigned, because the PhoneNumber setter writes into
                // Phone.
                PhoneNumber = Phone.number;
            }


            if (navigationParameters.Parameters.ContainsKey("Address"))
                Address = navigationParameters.Parameters.FirstOrDefault(o => o.Key == "Address").Value as string;
            // "NewAdress" is read after "Address", so when both are passed the new address wins.
            if (navigationParameters.Parameters.ContainsKey("NewAdress"))
                Address = navigationParameters.Parameters.FirstOrDefault(o => o.Key == "NewAdress").Value as string;
            // Digital intake flag and PaviCode come back when a later page returns to this one,
            // for example after phone verification.
            if (navigationParameters.Parameters.ContainsKey("IsDigitalIntakeKey"))
                IsDigitalIntake = (bool)navigationParameters.Parameters["IsDigitalIntakeKey"];

            if (navigationParameters.Parameters.ContainsKey("PaviCodeKey"))
                PaviCode = (PaviCode)navigationParameters.Parameters["PaviCodeKey"];

            // Runs after SelectedVehicle and _infoProspect are updated, because InitCars reads
            // both to decide whether to rebuild and which vehicle to mark.
            InitCars(idCar);

            // Empties the passed parameters so that the same object handed in again does not
            // reapply old values.
            navigationParameters.Parameters.Clear();
        }
        public void NavigatedFrom()
        {
            // Stores the current list, which the constructor of the next instance reads back under
            // the same key.
            ShellViewModel.SetApplicationProperty("AssistanceMediasList", Pictures);
        }
        public override void LoadData(NavigationParameters navigationParameters)
        {
        }
        void InitCars(long id = 0)
        {
            // With no cars loaded yet and a prospect already present, the list is not built at all
            // and Cars stays as it is.
            if ((Cars == null || Cars.Count <= 0) && _infoProspect != null)
                return;

            List<Vehicle> vehiclesList;

            // When vehicles are already loaded, only the selection mark of SelectedVehicle is
            // restored and the method returns. The profile is not read again on this path.
            if (Cars != null && Cars.Count > 0)
            {
                if (SelectedVehicle != null)
                {
                    var selVehicle = Cars.FirstOrDefault(o => o.id == SelectedVehicle.id);

                    if (selVehicle != null)
                        selVehicle.IsSelected = true;
                }

                return;
            }

            vehiclesList = null;
            LorreVikProfile t = ShellViewModel.GetUser<LorreVikProfile>();

            if (t != null)
            {
                vehiclesList = t.VehiclesList;
            }

            // HasNoVehicle is true for an empty or missing list and for a single entry whose id is
            // 0. ContinueToIncidentPictureExecute refuses to go on while it is true.
            if (vehiclesList == null || vehiclesList.Count <= 0)
            {
                HasNoVehicle = true;
                vehiclesList = new List<Vehicle>();
            }
            else if (vehiclesList.Count == 1 && vehiclesList.FirstOrDefault().id == 0)
            {
                HasNoVehicle = true;
            }
            else
            {
                HasNoVehicle = false;
            }

            // Each vehicle gets its selection mark by comparing with the requested id, a back
            // reference to this view model, and the display text used by the picker.
            foreach (Vehicle item in vehiclesList)
            {
                item.IsSelected = item.id == id;
                item.ParentViewModel = this;

                if (item.licencePlate != null)
                {
                    item.NameAndLicencePlateStr = item.Name + " / " + item.licencePlate;
                }
                else
                {
                    item.NameAndLicencePlateStr = item.Name;
                }
            }

            // With no requested id, the first vehicle is marked and its name shown.
            // SelectedVehicle itself is not assigned on this path.
            if (id == 0)
            {
                var firstCar = vehiclesList.FirstOrDefault();
                if (firstCar != null)
                {
                    firstCar.IsSelected = true;
                    SelectedCarName = firstCar.NameAndLicencePlateStr;
                }
            }

            if (vehiclesList != null)
            {
                // Drops the first entry flagged IsAddVehicle, so the picker shows only real
                // vehicles.
                var firstToRemove = vehiclesList.FirstOrDefault(o => o.IsAddVehicle);

                if (firstToRemove != null)
                    vehiclesList.Remove(firstToRemove);
            }

            // Replacing Cars with a new collection raises the property change that rebinds the
            // picker list.
            Cars = vehiclesList != null ? new ObservableCollection<Vehicle>(vehiclesList) : new ObservableCollection<Vehicle>();
        }
        async void OpenPictureExecute()
        {
            // Runs the full camera and storage request in CheckPermissions first. If that fails,
            // the camera alone is checked and requested again, and this time the rationale message
            // is awaited before the request.
            bool hasPermission = await CheckPermissions();

            PermissionStatus cameraStatus = PermissionStatus.Unknown;
            if (!hasPermission)
            {
                cameraStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);

                if (cameraStatus != PermissionStatus.Granted)
                {
                    if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Camera))
                    {
                        var title = TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.assistance.camera);
                        var text = TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.assistance.cameraPermissionNeeded);
                        await ShellViewModel.ShowMessage(title, text, "Ok");
                    }
                    cameraStatus = (await CrossPermissions.Current.RequestPermissionsAsync(Permission.Camera))[Permission.Camera];
                }
            }
            else
                cameraStatus = PermissionStatus.Granted;


            // The add-media event is raised only once camera access is granted. Storage is not
            // checked again on the fallback path.
            if (ShowAddMediaPopUpExecuted != null && cameraStatus == PermissionStatus.Granted)
                ShowAddMediaPopUpExecuted.Invoke(this, null);
        }
        public async Task<bool> CheckPermissions()
        {
            // Handles the camera first, then storage. For each missing permission, the rationale
            // is shown on the main thread without waiting and the permission is requested. The
            // method returns false as soon as a result is not Granted, and true otherwise,
            // including when the result lacks the key.
            if (await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera) != PermissionStatus.Granted)
            {
                if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Camera))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        var title = TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.assistance.camera);
                        var text = TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.assistance.cameraPermissionNeeded);
                        ShellViewModel.ShowMessage(title, text, "Ok");
                    });
                }

                var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Camera);

                if (results.ContainsKey(Permission.Camera) && results[Permission.Camera] != PermissionStatus.Granted)
                {
                    return false;
                }
            }

            if (await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage) != PermissionStatus.Granted)
            {
                if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Storage))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        var title = TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.assistance.camera);
                        var text = TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.assistance.cameraPermissionNeeded);
                        ShellViewModel.ShowMessage(title, text, "Ok");
                    });
                }

                var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Storage);

                if (results.ContainsKey(Permission.Storage) && results[Permission.Storage] != PermissionStatus.Granted)
                {
                    return false;
                }
            }
            return true;
        }
        void ChooseProblemExecute(string problem)
        {
            var settings = ShellViewModel as IWhiteLabelSettings;

            // Codes map as follows: "00" is breakdown, "10" flat tyre, "01" accident and "11"
            // other. Each code sets its flag true, the other three false, and the matching
            // translated label. An unknown code changes nothing.
            switch (problem)
            {
                case "00":
                    IsAccident = false;
                    IsFlatTyre = false;
                    IsBreakdown = true;
                    IsOtherSituation = false;
                    SituationLabel = TranslatorManager.GetTranslationWhiteLabel(settings.WhiteLabelSettings.assistance.breakdownType1Text);
                    break;
                case "10":
                    IsAccident = false;
                    IsBreakdown = false;
                    IsFlatTyre = true;
                    IsOtherSituation = false;
                    SituationLabel = TranslatorManager.GetTranslationWhiteLabel(settings.WhiteLabelSettings.assistance.breakdownType2Text);
                    break;
                case "01":
                    IsFlatTyre = false;
                    IsBreakdown = false;
                    IsAccident = true;
                    IsOtherSituation = false;
                    SituationLabel = TranslatorManager.GetTranslationWhiteLabel(settings.WhiteLabelSettings.assistance.breakdownType3Text);
                    break;
                case "11":
                    IsAccident = false;
                    IsBreakdown = false;
                    IsFlatTyre = false;
                    IsOtherSituation = true;
                    SituationLabel = TranslatorManager.GetTranslationWhiteLabel(settings.WhiteLabelSettings.assistance.breakdownType4Text);
                    break;
                default:
                    break;
            }
        }
        void CancelExecute()
        {
            ShellViewModel.NavigateToPrevious(false);
        }
        void EditVehicleExecute()
        {
            // Shows the vehicle picker through the PopupToDisplay host. Setting IsContentViewNull
            // to false makes that host visible.
            PopupToDisplay = new DorveNo.Assistance.UserControl.ChooseCarPopup();
            IsContentViewNull = false;
        }
        public void AddPictureToList(AssistanceMedia file)
        {
            // The list holds at most 8 items. With 7 items the media is added and the count
            // becomes 8; with 8, tooMuchPicturesError is shown and the media is dropped.
            if (Pictures.Count < 8)
            {
                Pictures.Add(file);

                // Asks for the thumbnails to be rebuilt, since a List<T> raises no change
                // notifications of its own.
                if (ReloadPictureVideoDisplay != null)
                    ReloadPictureVideoDisplay.Invoke(this, null);
            }
            else
            {
                var aLert = TranslatorManager.GetTranslation("Information");
                var content = TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.assistance.tooMuchPicturesError);
                ShellViewModel.ShowMessage(aLert, content, "Ok");
            }


        }
        async void TakePictureExecute()
        {
            // Only checks the permissions; asking for them is done by OpenPictureExecute before
            // the add-media popup opens. A missing camera or storage permission shows the denied
            // message and stops.
            var cameraStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);
            var storageStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);

            if (cameraStatus != PermissionStatus.Granted || storageStatus != PermissionStatus.Granted)
            {
                var aLert = TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.assistance.permissionsDeniedError);
                var content = TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.assistance.unableTakePictures);
                await ShellViewModel.ShowMessage(aLert, content, "Ok");
                return;
            }

            await CrossMedia.Current.Initialize();

            // Stop if devices doesn't not have camera support
            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
            {
                return;
            }

            // Raised before the camera opens. It is the same event OpenPictureExecute raises to
            // open the popup.
            if (ShowAddMediaPopUpExecuted != null)
                ShowAddMediaPopUpExecuted.Invoke(this, null);

            // Get the disk
            using (var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions { SaveToAlbum = false }))
            {
                // Check if any file is returned
                if (file == null)
                {
                    return;
                }

                AssistanceMedia asstMedia = new AssistanceMedia
                {
                    Source = ImageSource.FromFile(file.Path),
                    Name = StringUtils.GetUniqueAssistanceMediaName(file.Path),
                    IsPicture = true
                };

                // On iOS, the photo bytes are passed to the platform IResizeImage service with a
                // maximum of 1920 by 1080. The original bytes are kept if resizing returns
                // nothing. The result is then posted at once through UploadPicture.
                if (Device.OS == TargetPlatform.iOS)
                {
                    byte[] data = file.GetStream().ReadToEnd();
                    float maxWidth = 1920, maxHeight = 1080;

                    byte[] resized = DependencyService.Get<IResizeImage>().ResizeImageByte(data, maxWidth, maxHeight);

                    if (resized == null || resized.Count() <= 0)
                        resized = data;


                    asstMedia.Data = resized;
                    // isRemovePlaceholder is false because nothing was added to Pictures for this
                    // photo before the upload.
                    UploadPicture(asstMedia, false);
                    // Returns so the iOS photo is not also added by the local path below.
                    return;
                }

                // Other platforms add the local file without posting it in this method, flagged
                // MustCreateImage.
                CallAuthorizedService(async () =>
                {    
                    asstMedia.IsPicture = true;
                    asstMedia.MustCreateImage = true;

                    AddPictureToList(asstMedia);
                }, true, true);
            }
        }
        /// <summary>
        /// Posts the media and then appends the server's copy, which carries the Id later saved
        /// under "AssistanceMedias". With isRemovePlaceholder set, the media's local placeholder is
        /// removed first; one already replaced by an earlier upload adds nothing again.
        /// </summary>
        public void UploadPicture(AssistanceMedia aM, bool isRemovePlaceholder = true)
        {
            // Keeps the local object because aM is reassigned to the server copy inside the
            // callback. Removal must target the object that actually sits in Pictures.
            var placeholder = aM;
            CallAuthorizedService(async () =>
            {
                aM = await AssistanceOperations.PostImage(aM, _token);
                if (isRemovePlaceholder && !Pictures.Remove(placeholder))
                    return;
                // The server copy is flagged as a picture before it joins the list.
                // OpenPreviewExecute relies on this flag to show the image rather than the fixed
                // icon.
                aM.IsPicture = true;

                AddPictureToList(aM);

            }, true, true);
        }
        async void SelectPictureExecute()
        {
            // Gallery pick, so only storage permission is needed. The iOS resize-and-upload path
            // and the local path below match TakePictureExecute.
            var storageStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
            if (storageStatus != PermissionStatus.Granted)
            {
                var aLert = TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.assistance.permissionsDeniedError);
                var content = TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.assistance.unableTakePictures);
                await ShellViewModel.ShowMessage(aLert, content, "Ok");
                return;
            }

            await CrossMedia.Current.Initialize();

            // Stop if photo selection not supported
            if (!CrossMedia.Current.IsPickPhotoSupported)
            {
                return;
            }


            if (ShowAddMediaPopUpExecuted != null)
                ShowAddMediaPopUpExecuted.Invoke(this, null);

            // Pick the photo
            using (var file = await CrossMedia.Current.PickPhotoAsync(null))
            {
                // Check if any photo is returned
                if (file == null)
                {
                    return;
                }

                AssistanceMedia asstMedia = new AssistanceMedia
                {
                    Source = ImageSource.FromFile(file.Path),
                    Name = StringUtils.GetUniqueAssistanceMediaName(file.Path),
                    IsPicture = true
                };

                if (Device.OS == TargetPlatform.iOS)
                {
                    byte[] data = file.GetStream().ReadToEnd();
                    float maxWidth = 1920, maxHeight = 1080;

                    byte[] resized = DependencyService.Get<IResizeImage>().ResizeImageByte(data, maxWidth, maxHeight);

                    if (resized == null || resized.Count() <= 0)
                        resized = data;

                    asstMedia.Data = resized;
                    UploadPicture(asstMedia, false);
                    return;

                }

                CallAuthorizedService(async () =>
                {
                    asstMedia.IsPicture = true;
                    asstMedia.MustCreateImage = true;

                    AddPictureToList(asstMedia);

                }, true, true);
            }
        }
        async void MakeVideoExecute()
        {
            // Recording needs both camera and storage. As with photos, this method only checks and
            // never requests them.
            var cameraStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);
            var storageStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);

            if (cameraStatus != PermissionStatus.Granted || storageStatus != PermissionStatus.Granted)
            {
                var aLert = TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.assistance.permissionsDeniedError);
                var content = TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.assistance.unableTakeVideos);
                await ShellViewModel.ShowMessage(aLert, content, "Ok");
                return;
            }

            await CrossMedia.Current.Initialize();


            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakeVideoSupported)
            {
                return;
            }

            if (ShowAddMediaPopUpExecuted != null)
                ShowAddMediaPopUpExecuted.Invoke(this, null);


            using (var file = await CrossMedia.Current.TakeVideoAsync(new StoreVideoOptions { Quality = VideoQuality.Medium }))
            {
                if (file == null || string.IsNullOrEmpty(file.Path))
                {
                    return;
                }

                await Task.Delay(6000);

                // A recording whose reported duration is above 20000 is deleted from local storage
                // and a retry dialog is shown. Its action calls MakeVideoExecute again from the
                // start, permission checks included.
                if (DependencyService.Get<IVideoUtils>().GetVideoDuration(file.Path) > 20000)
                {
                    var videoFile = await FileSystem.Current.LocalStorage.GetFileAsync(file.Path);
                    await videoFile.DeleteAsync();

                    var aLert = TranslatorManager.GetTranslation("Information");
                    var title = TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.assistance.videoTooLong);
                    var question = TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.assistance.retry);
                    var answer = TranslatorManager.GetTranslation("Cancel");
                    ShellViewModel.ShowOkCancelDialog(aLert, title, question, answer, MakeVideoExecute);

                    return;
                }

                // Video bytes are sent as read, with no resizing. The thumbnail path from
                // IVideoUtils becomes the image shown in the list.
                byte[] data = file.GetStream().ReadToEnd();

                var path = DependencyService.Get<IVideoUtils>().GetVideoThumbnail(file.Path);

                AssistanceMedia asstMedia = new AssistanceMedia
                {
                    Data = data,
                    Name = StringUtils.GetUniqueAssistanceMediaName(file.Path),
                    Source = ImageSource.FromFile(path)
                };

                // A recording with no bytes is dropped without any message.
                if (asstMedia.Data.Count() <= 0)
                {
                    var aLert = TranslatorManager.GetTranslation("Information");
                    return;
                }

                CallAuthorizedService(async () =>
                {
                    // PostImage returns a new object, so the thumbnail Source is set again on it
                    // before it joins the list.
                    asstMedia = await AssistanceOperations.PostImage(asstMedia, _token);
                    asstMedia.Source = ImageSource.FromFile(path);
                    AddPictureToList(asstMedia);
                }, true, true);
            }
        }
        async void SelectVideoExecute()
        {
            var storageStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);

            if (storageStatus != PermissionStatus.Granted)
            {
                var aLert = TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.assistance.permissionsDeniedError);
                var content = TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.assistance.unableTakeVideos);
                await ShellViewModel.ShowMessage(aLert, content, "Ok");
                return;
            }

            await CrossMedia.Current.Initialize();


            if (!CrossMedia.Current.IsPickVideoSupported)
            {
                return;
            }

            if (ShowAddMediaPopUpExecuted != null)
                ShowAddMediaPopUpExecuted.Invoke(this, null);


            using (var file = await CrossMedia.Current.PickVideoAsync())
            {
                if (file == null)
                {
                    return;
                }

                // A picked video over the duration limit is refused with the same retry dialog.
                // The picked file is not deleted, unlike a recorded one.
                if (DependencyService.Get<IVideoUtils>().GetVideoDuration(file.Path) > 20000)
                {
                    var aLert = TranslatorManager.GetTranslation("Information");
                    var title = TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.assistance.videoTooLong);
                    var question = TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.assistance.retry);
                    var answer = TranslatorManager.GetTranslation("Cancel");
                    ShellViewModel.ShowOkCancelDialog(aLert, title, question, answer, SelectVideoExecute);
                    return;
                }

                byte[] data = file.GetStream().ReadToEnd();

                var path = DependencyService.Get<IVideoUtils>().GetVideoThumbnail(file.Path);

                AssistanceMedia asstMedia = new AssistanceMedia
                {
                    Data = data,
                    Name = StringUtils.GetUniqueAssistanceMediaName(file.Path),
                    Source = ImageSource.FromFile(path)
                };

                // Picked videos are posted at once on every platform, and the server copy gets the
                // local thumbnail as its Source.
                CallAuthorizedService(async () =>
                {
                    asstMedia = await AssistanceOperations.PostImage(asstMedia, _token);
                    asstMedia.Source = ImageSource.FromFile(path);
                    AddPictureToList(asstMedia);
                }, true, true);

            }
        }
        void CancelPopupExecute()
        {
            // Closes whichever popup is open, checking in this order: add-media, preview, then
            // vehicle picker. The first two are closed by raising their events for the view.
            if (ShowPicturePopUp)
            {
                if (ShowAddMediaPopUpExecuted != null)
                    ShowAddMediaPopUpExecuted.Invoke(this, null);
            }
            else if (ShowPopupPreview)
            {
                if (ShowPreviewPopUpExecuted != null)
                    ShowPreviewPopUpExecuted.Invoke(this, null);
            }
            else if (ShowPopupVehicles)
            {
                // Reapplying SelectedVehicle discards any pick made in the list but not confirmed
                // with ValidatePickExecute.
                SelectCarExecute(SelectedVehicle);
                PopupToDisplay = null;
                IsContentViewNull = true;
            }
            // The content popup host is cleared in every case, including when none of the three
            // flags is set.
            PopupToDisplay = null;
            IsContentViewNull = true;
        }
        void SelectCarExecute(Vehicle vehicle)
        {
            // Marks only the car whose id equals the given vehicle's id and unmarks the rest. Null
            // entries are skipped.
            if (vehicle == null) return;

            if (Cars == null)
                return;

            foreach (var car in Cars)
            {
                if (car != null)
                {
                    if (car.id == vehicle.id)
                    {
                        car.IsSelected = true;
                    }
                    else
                    {
                        car.IsSelected = false;
                    }
                }
            }
        }
        void OpenPreviewExecute(AssistanceMedia picture)
        {
            SelectedPicture = picture;

            // Videos get a fixed icon path for the preview, since their Source is a thumbnail.
            if (!SelectedPicture.IsPicture)
            {
                SelectedPicture.Path = "pictureicon.png";
            }

            if (ShowPreviewPopUpExecuted != null)
                ShowPreviewPopUpExecuted.Invoke(this, null);
        }
        void ChooseAssistanceTypeExecute()
        {
            // IsButtonClicked stays true while the request runs. The finally block and the offline
            // callback both clear it.
            IsButtonClicked = true;

            CallAuthorizedService(async () =>
            {
                try
                {
                    // Validates the prospect's number with the "Token" application value, and a
                    // null result stops with invalidPhoneError. _infoProspect must already exist
                    // at this point.
                    var valResult = await ProfileOperations.CheckNumber(_infoProspect.phoneNumber.number, _touringToken);
                    if (valResult == null)
                    {
                        var invalidTitle = TranslatorManager.GetTranslation("Information");
                        var invalidContent = TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.assistance.invalidPhoneError);
                        await ShellViewModel.ShowMessage(invalidTitle, invalidContent, "Ok");
                        return;
                    }

                    var isTTAvailable = await AssistanceOperations.IsTTAvailable();

                    // Saves the ids of the listed media. SendImages reads this list back to attach
                    // the files to the SmartCall id returned by PostAssistance.
                    ShellViewModel.SavePersistentPropertyAsync("AssistanceMedias", (Pictures.Select(o => o.Id)).ToList(), false);
                    // Text still equal to the placeholder is sent as an empty remark.
                    var remark = AdditionalLocationInformation == _textFreeEntry ? string.Empty : AdditionalLocationInformation;
                    _infoProspect.remark = remark;

                    // The verified path requires at least one profile phone and a prospect number
                    // marked verified (isVerified 1). Anything else falls to the verification step
                    // below.
                    if (_profile.Phones != null && _profile.Phones.Count > 0 && _infoProspect.phoneNumber.isVerified == 1)
                    {
                        // For Deaf_Mute 1, an email is sent first. If it fails, the user is asked
                        // to retry and nothing is posted; on success the request is posted and the
                        // confirmation page opens with no call step.
                        if (_profile.Deaf_Mute == 1)
                        {
                            _infoProspect.deafMute = true;
                            bool sent = await AssistanceOperations.SendDeafMuteEmail(_infoProspect, _token);
                            if (!sent)
                            {
                                var aLert = TranslatorManager.GetTranslation("Information");
                                var title = TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.assistance.errorTryAgain);
                                await ShellViewModel.ShowMessage(aLert, title, "Ok");
                                return;
                            }
                            var deafMuteRemark = AdditionalLocationInformation == _textFreeEntry ? string.Empty : AdditionalLocationInformation;
                            _infoProspect.remark = deafMuteRemark;

                            await AssistanceOperations.PostAssistance(_infoProspect, _touringToken);

                            ShellViewModel.SetApplicationProperty("PhoneNumber", _infoProspect.phoneNumber.number);
                            ShellViewModel.SavePersistentPropertyAsync("PhoneNumber", _infoProspect.phoneNumber.number, false);

                            NavigationParameters deafMuteParameters = new NavigationParameters();
                            deafMuteParameters.Parameters.Add("isTTAvailable", isTTAvailable);
                            deafMuteParameters.Parameters.Add("AssistanceTitleKey", AssistanceDeclarationTitle);

                            ShellViewModel.NavigateToPage(typeof(DeafMuteConfirmedSend), false, deafMuteParameters);
                            return;
                        }

                        // The number is cached for the session and also saved persistently.
                        ShellViewModel.SetApplicationProperty("PhoneNumber", _infoProspect.phoneNumber.number);
                        ShellViewModel.SavePersistentPropertyAsync("PhoneNumber", _infoProspect.phoneNumber.number, false);

                        // With callConfirm off, the enabled call options decide the next step.
                        // Only callBack enabled goes straight to CallMeBackExecute, and only call
                        // enabled goes to CallExecute. Both enabled, or both disabled, lead to
                        // ChooseAssistType; in the both-disabled case, both options are first
                        // switched on in the shared settings object.
                        if (!_wlsvm.WhiteLabelSettings.global.options.callConfirm)
                        {
                            bool callMeBackAvailable = _wlsvm.WhiteLabelSettings.global.options.callBack;
                            bool callAvailable = _wlsvm.WhiteLabelSettings.global.options.call;

                            if (!callAvailable && !callMeBackAvailable)
                            {
                                _wlsvm.WhiteLabelSettings.global.options.call = true;
                                _wlsvm.WhiteLabelSettings.global.options.callBack = true;
                            }
                            else
                            {
                                if (!callAvailable && callMeBackAvailable)
                                {
                                    _infoProspect.callback = true;
                                    CallMeBackExecute();
                                    return;
                                }
                                if (callAvailable && !callMeBackAvailable)
                                {
                                    _infoProspect.callback = false;
                                    CallExecute(isTTAvailable);
                                    return;
                                }
                            }
                        }

                        NavigationParameters chooseParameters = new NavigationParameters();
                        chooseParameters.Parameters.Add("isTTAvailable", isTTAvailable);
                        chooseParameters.Parameters.Add("InfoProspect", _infoProspect);
                        chooseParameters.Parameters.Add("AssistanceTitleKey", AssistanceDeclarationTitle);
                        chooseParameters.Parameters.Add("IsDigitalIntakeKey", IsDigitalIntake);
                        chooseParameters.Parameters.Add("PaviCodeKey", PaviCode);

                        ShellViewModel.NavigateToPage(typeof(ChooseAssistType), false, chooseParameters);
                        return;
                    }

                    // Unverified path: the flag is reset to 0 and a code is sent for the current
                    // language and white label. The phone check page gets the prospect and the
                    // current options so the flow can resume.
                    _infoProspect.phoneNumber.isVerified = 0;

                    var whiteLabelId = (int)(ShellViewModel as IWhiteLabelSettings).WhiteLabelIdentifier;
                    await ProfileOperations.SendVerificationCode(_infoProspect.phoneNumber.number, TranslatorManager.GetLanguage(), whiteLabelId);

                    NavigationParameters np = new NavigationParameters();
                    np.Parameters.Add("FromAssistance", true);
                    np.Parameters.Add("PhoneNumber", _infoProspect.phoneNumber);
                    np.Parameters.Add("InfoProspect", _infoProspect);
                    np.Parameters.Add("IsTTAvailable", isTTAvailable);
                    np.Parameters.Add("AssistanceTitleKey", AssistanceDeclarationTitle);
                    np.Parameters.Add("IsDigitalIntakeKey", IsDigitalIntake);
                    np.Parameters.Add("PaviCodeKey", PaviCode);

                    ShellViewModel.NavigateToModulePage("DorveNo.Onboarding.Views.CheckPhoneNumberPage, DorveNo.Onboarding", false, np);
                }
                finally
                {
                    IsButtonClicked = false;
                }
            }, true, true, null, () =>
            {
                // Offline callback: clears the button lock and shows the no-connection message on
                // the main thread.
                IsButtonClicked = false;

                Device.BeginInvokeOnMainThread(() =>
                {
                    ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Warning"), TranslatorManager.GetTranslation("NoInternetConnectionMessage"), "Ok");
                });
            });
        }
        public void BackExecute()
        {
            // Back closes the add-media popup if its flag is set, otherwise the content popup. The
            // page is left only when neither is open.
            if (ShowPicturePopUp)
            {
                if (ShowAddMediaPopUpExecuted != null)
                    ShowAddMediaPopUpExecuted.Invoke(this, null);
            }
            else
            {
                if (PopupToDisplay != null)
                {
                    PopupToDisplay = null;
                    IsContentViewNull = true;
                    return;
                }
                ShellViewModel.NavigateToPrevious(false);
            }
        }
        void AddVehicleExecute()
        {
            // Closes the picker first, then opens the add-vehicle page with FromAssistance set.
            CancelPopupExecute();

            var navParams = new NavigationParameters();
            navParams.Parameters.Add("FromAssistance", true);
            ShellViewModel.NavigateToModulePage("DorveNo.Vehicles.Views.AddVehiclePage, DorveNo.Vehicles", false, navParams);
        }
        void ValidatePickExecute()
        {
            // Commits the vehicle marked in the picker and stores its id as "SelectedVehicleId",
            // which CheckDigitalIntake uses for the vehicle-type rules. With nothing marked, the
            // selection stays as it was and the popup still closes.
            var selectedVehicle = Cars.FirstOrDefault(o => o.IsSelected);

            if (selectedVehicle != null)
            {
                SelectedVehicle = selectedVehicle;
                SelectedCarName = selectedVehicle.NameAndLicencePlateStr;

                ShellViewModel.SetApplicationProperty("SelectedVehicleId", SelectedVehicle.id);
            }
            CancelPopupExecute();
        }
        void ValidateOccupantsExecute()
        {
            // Uses the singular adult word for exactly 1 and the plural otherwise, 0 included.
            // Children take the singular for 0 or 1 and the plural from 2. For example, 2 adults
            // and 1 child give "2 adults / 1 child" in the translated, lower-cased words.
            OccupantsLabelChildrenAndAdults = OccupantsNumberAdults.ToString() + " ";
            if (OccupantsNumberAdults == 1)
                OccupantsLabelChildrenAndAdults += TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.assistance.occupantAdult).ToLower();
            else
                OccupantsLabelChildrenAndAdults += TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.assistance.occupantAdults).ToLower();
            OccupantsLabelChildrenAndAdults += " / " + OccupantsNumberChildren.ToString() + " ";
            if (OccupantsNumberChildren < 2)
                OccupantsLabelChildrenAndAdults += TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.assistance.occupantChild).ToLower();
            else
                OccupantsLabelChildrenAndAdults += TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.assistance.occupantChildren).ToLower();
            CancelPopupExecute();
        }
        void DeletePictureExecute(AssistanceMedia picture)
        {
            // Removes that exact object, lets the view redraw the thumbnails, then closes the
            // preview through CancelPopupExecute.
            Pictures.Remove(picture);
            if (ReloadPictureVideoDisplay != null)
                ReloadPictureVideoDisplay.Invoke(this, null);

            CancelPopupExecute();
        }
        public void EditAdressWithMapPopupCommandExecute()
        {
            ShellViewModel.NavigateToModulePage("DorveNo.Map.Views.MapPopupView, DorveNo.Map", false, null);
        }
        public void EditFieldExecute(string type)
        {
            // The parameter is the integer value of an EditEntryType written as text. A phone edit
            // opens the string popup prefilled with the current number.
            if (type == ((int)(GridType.PhoneNumber)).ToString())
            {
                _entryType = EditEntryType.PhoneNumber;
                PopupEntry = PhoneNumber;
                PopupTitle = TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.assistance.phoneLabel);
                PopupToDisplay = new DorveNo.Assistance.UserControl.EditStringPopup();
            }
            else if (type == ((int)(GridType.Occupant)).ToString())
            {
                // An occupant edit opens the number popup prefilled with OccupantsNumber, and sets
                // no new title. ValidateEditFieldExecute only closes it.
                _entryType = EditEntryType.Occupant;
                PopupEntry = _occupantsNumber.ToString();
                PopupToDisplay = new DorveNo.Assistance.UserControl.EditNumberPopup();
            }
            else if (type == ((int)(GridType.Location)).ToString())
            {
                _entryType = EditEntryType.Location;
                PopupEntry = Address;
                PopupTitle = TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.assistance.addressLabel);
                PopupToDisplay = new DorveNo.Assistance.UserControl.EditStringPopup();
            }
            // Shows the popup host in every case, even when the type matches none of the three
            // branches.
            IsContentViewNull = false;
        }
        private void ChangeValues(Dictionary<string, string> objects)
        {
            foreach (var item in objects.Keys)
            {
                // Copies the value returned for the phone field into PopupEntry. A corrected form
                // of the number therefore replaces the typed one before the callback reads it.
                if (item.ToString() == PhoneNumberID)
                {
                    PopupEntry = objects[item];
                }
            }
        }
        private void CheckField(Action callbackAfterMulesoftCheck)
        {
            CallAuthorizedService(async () =>
            {
                try
                {
                    // Stays true for the whole check and is cleared in finally, even after an
                    // exception.
                    IsCallingWS = true;
                    // Fetches an access token for the form service, then builds one form for the
                    // Profile module in the current language. The form holds a single mobile phone
                    // field containing PopupEntry.
                    var myMulesoft = await MulesoftOperations.GetTokenMulesoft("_p_");
                    var request = MuleSoftHelper.CreateForm();
                    var dTO = MuleSoftHelper.CreateRequest((int)MuleSoftModuleId.Profile, TranslatorManager.GetLanguageStringAbrev(TranslatorManager.GetLanguage()).ToLower());
                    dTO.fields.Add(MuleSoftHelper.AddField(PhoneNumberID, MuleSoftTypes.MobilePhone, PopupEntry, true));
                    request.forms.Add(dTO);

                    MuleSoftFormsResponseDTO response = await MulesoftOperations.CheckForm(request, myMulesoft.access_token);

                    // The dictionary is seeded with the phone key and an empty value.
                    // PutCorrectValue fills it from the response, and ChangeValues then moves it
                    // into PopupEntry.
                    var itemObject = new Dictionary<string, string>();
                    itemObject.Add(PhoneNumberID, "");
                    MuleSoftHelper.PutCorrectValue(itemObject, response);
                    ChangeValues(itemObject);

                    var errors = MuleSoftHelper.ConvertResponse(response);

                    var warning = TranslatorManager.GetTranslation("Warning");
                    // A null response shows a generic warning. With errors, the text of the last
                    // one is shown. The callback runs only with a response and zero errors.
                    if (response == null)
                    {
                        ShellViewModel.ShowMessage(warning, "A problem has occured", "Ok");
                    }
                    else
                    {
                        if (errors.Count == 0)
                        {
                            callbackAfterMulesoftCheck();
                        }
                        else
                        {
                            ShellViewModel.ShowMessage(warning, errors.LastOrDefault().Value, "Ok");
                        }
                    }
                }
                catch (Exception)
                {
                    // Any exception ends the check silently, and the popup stays open with the
                    // typed value.
                    return;
                }
                finally
                {
                    IsCallingWS = false;
                }
            },
            true, true, null, () =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Warning"), TranslatorManager.GetTranslation("NoInternetConnectionMessage"), "Ok");
                });
            });
        }
        public void ValidateEditFieldExecute()
        {
            // A phone edit is checked remotely and applied in the callback, so the popup stays
            // open until the check passes. A location edit is applied at once. Any other type
            // changes nothing and just closes the popup.
            switch (_entryType)
            {
                case EditEntryType.PhoneNumber:
                    CheckField(() =>
                    {
                        PhoneNumber = PopupEntry;
                        ClearPopup();
                    });
                    return;
                case EditEntryType.Location:
                    Address = PopupEntry;
                    break;
            }
            ClearPopup();
        }
        void ClearPopup()
        {
            PopupEntry = string.Empty;
            // Resets to PhoneNumber so that a stale type is not reused by the next validation.
            _entryType = EditEntryType.PhoneNumber;
            PopupToDisplay = null;
            IsContentViewNull = true;
        }
        private void ContinueToIncidentPictureExecute()
        {
            // no car is registered for this user
            if (HasNoVehicle)
            {
                // Stops with a message when the user has no real vehicle. The guard relies on
                // HasNoVehicle as set by InitCars.
                string msgContent = TranslatorManager.GetTranslation("NoVehicleRegistered");
                string msgTitle = TranslatorManager.GetTranslation("Information");
                ShellViewModel.ShowMessage(msgTitle, msgContent, "Ok");
                return;
            }

            if (_profile == null)
            {
                string msgTitle = TranslatorManager.GetTranslation("Information");
                string msgContent = TranslatorManager.GetTranslation("GoProfile");
                ShellViewModel.ShowMessage(msgTitle, msgContent, "Ok");
                return;
            }

            string callContext = string.Empty;

            // A true "IsAbroad" sets callContext to "ABROAD". A missing or non-bool value counts
            // as not abroad.
            bool isAbroad = false;
            if (ShellViewModel.ApplicationProperties.ContainsKey("IsAbroad"))
            {
                var isAbroadTemp = ShellViewModel.GetApplicationProperty("IsAbroad") as bool?;
                if (isAbroadTemp != null)
                {
                    isAbroad = isAbroadTemp.Value;
                    if (isAbroad)
                    {
                        callContext = "ABROAD";
                    }
                }
            }

            string businessId = string.Empty;
            string productGroup = string.Empty;


            // Tbs vehicles use their own TbsNumber, or the businessIdTbs setting when it is empty.
            // Their productGroup is "910" for a bicycle and productGroupTbs otherwise. Other
            // bicycles get "028" with an empty businessId, and other vehicles use the Abroad or
            // Belgium settings according to isAbroad. SelectedVehicle must be set here.
            if (SelectedVehicle.Tbs)
            {
                if (!string.IsNullOrEmpty(SelectedVehicle.TbsNumber))
                {
                    businessId = SelectedVehicle.TbsNumber;
                }
                else
                {
                    businessId = (ShellViewModel as IWhiteLabelSettings).WhiteLabelSettings.global.application.businessIdTbs;
                }

                if (SelectedVehicle.IsBicycle)
                    productGroup = "910";
                else
                    productGroup = (ShellViewModel as IWhiteLabelSettings).WhiteLabelSettings.global.application.productGroupTbs;
            }
            else
            {
                if (SelectedVehicle.IsBicycle)
                {
                    productGroup = "028";
                }
                else
                {
                    if (isAbroad)
                    {
                        businessId = (ShellViewModel as IWhiteLabelSettings).WhiteLabelSettings.global.application.businessIdAbroad;
                        productGroup = (ShellViewModel as IWhiteLabelSettings).WhiteLabelSettings.global.application.productGroupAbroad;
                    }
                    else
                    {
                        businessId = (ShellViewModel as IWhiteLabelSettings).WhiteLabelSettings.global.application.businessIdBelgium;
                        productGroup = (ShellViewModel as IWhiteLabelSettings).WhiteLabelSettings.global.application.productGroupBelgium;
                    }
                }
            }

            // The device location goes into realLocation, while location comes from Position, the
            // point chosen on the map or passed in. The wizard compares the two through
            // CheckDistanceBetweenRealLocationAndVehiculeLocation.
            var realPosition = (Xamarin.Essentials.Location)ShellViewModel.GetApplicationProperty("CurrentLocationKey");
            DataTransferObjects.DTO.Location realPositionForAc;
            if (realPosition == null)
            {
                realPositionForAc = null;
            }
            else
            {
                realPositionForAc = new DataTransferObjects.DTO.Location
                {
                    lat = realPosition.Latitude,
                    lng = realPosition.Longitude,

                };
            }


            var customer = new Customer(_profile);

            var dealers = ShellViewModel.GetApplicationProperty("Dealers") as List<Dealer>;

            SmartCallDealer smartCallDealer = null;
            if (dealers != null && dealers.Count > 0)
            {
                // Only a dealer marked as favourite is sent. When there is none, dealer stays
                // null.
                var selectedDealer = dealers.FirstOrDefault(o => o.isFavoriteDealer);

                if (selectedDealer != null)
                {
                    smartCallDealer = new SmartCallDealer()
                    {
                        name = selectedDealer.DealerName,
                        address = new DataTransferObjects.DTO.PostalAddress
                        {
                            city = selectedDealer.City,
                            street = selectedDealer.Street,
                            zipCode = selectedDealer.PostalCode
                        }
                    };
                }
            }

            // A number that differs from the one loaded in NavigatedTo loses its verified mark.
            // This sends ChooseAssistanceTypeExecute down the verification path.
            if (_oldPhoneNumber != Phone.number)
            {
                Phone.isVerified = 0;
            }

            // numberOfOccupants is the sum of both counters, for example 2 adults and 1 child give
            // 3. remark is left null here and filled in ChooseAssistanceTypeExecute.
            _infoProspect = new CallProspectGeoLocalized
            {
                phoneNumber = Phone,
                location = new DataTransferObjects.DTO.Location
                {
                    lat = Position.Latitude,
                    lng = Position.Longitude,
                },
                origin = (ShellViewModel as IWhiteLabelSettings).WhiteLabelSettings.global.application.origin,
                realLocation = realPositionForAc,
                additionalLocationInformation = Address,
                remark = null,
                vehicle = SelectedVehicle,
                prospect = customer,
                callContext = callContext,
                businessId = businessId,
                productGroup = productGroup,
                appGuid = (ShellViewModel as IWhiteLabelSettings).WhiteLabelSettings.global.application.appGuid,
                numberOfOccupants = OccupantsNumberChildren + OccupantsNumberAdults,
                numberOfOccupantsAdult = OccupantsNumberAdults,
                numberOfOccupantsChild = OccupantsNumberChildren,
                synevelUuid = _profile?.SynevelUuid,
                dealer = smartCallDealer,
                reference = SelectedVehicle.ReferenceNumber
            };

            NavigationParameters np = new NavigationParameters();
            np.Parameters.Add("InfoProspect", _infoProspect);
            np.Parameters.Add("AssistanceTitleKey", AssistanceDeclarationTitle);

            // The wizard is used only when the assistanceWizard option is on and a wizard setting
            // is present. The persisted wizard is read synchronously through Result, and a missing
            // one falls back to the picture page.
            if ((ShellViewModel as IWhiteLabelSettings).WhiteLabelSettings.global.options.assistanceWizard && !string.IsNullOrEmpty((ShellViewModel as IWhiteLabelSettings).WhiteLabelSettings.global.application.wizard))
            {
                _wizardRoot = ShellViewModel.LoadPersistentPropertyAsync<WizardRoot>("WizardAssistKey", null, false).Result;

                if (_wizardRoot != null && _wizardRoot.wizard != null)
                    GoToWizardScreens(_wizardRoot.wizard, np);
                else
                    ShellViewModel.NavigateToPage(typeof(IncidentPicturePage), false, np);
            }
            else
                ShellViewModel.NavigateToPage(typeof(IncidentPicturePage), false, np);
        }
        private void GoToWizardScreens(Wizard wizard, NavigationParameters np)
        {
            // The hash needs _infoProspect, which is why this runs only after the prospect has
            // been built.
            _hashPhoneNumber = CalculateSha1Hash(_infoProspect.phoneNumber.number);
            // The start screen is looked up by name. If no screen matches, the picture page opens
            // with digital intake off.
            Screen firstScreen = wizard.screens.FirstOrDefault(x => x.name == wizard.startScreen);

            // If firstScreen condition ensure the wizard logic
            if (firstScreen != null)
            {
                firstScreen.AssistanceTitle = AssistanceDeclarationTitle;

                WizardScreen wizardScreen = new WizardScreen(firstScreen, ShellViewModel as IWhiteLabelSettings);

                // True shows the wizard and false skips it. CheckDigitalIntake may already have
                // added IsDigitalIntakeKey as false, but its false returns never add it, so the
                // Add below puts the key in only once.
                if (CheckDigitalIntake(wizard, np))
                {
                    // Grid items on the first screen lead to ManageGridActionScreen with the same
                    // parameter object, so later steps see the key set here.
                    wizardScreen.GridItemCommand = new Command<GridItem>((gridItem) => { ManageGridActionScreen(gridItem, np, wizard); });
                    ShellViewModel.NavigateToPage(wizardScreen);
                }
                else
                {
                    np.Parameters.Add("IsDigitalIntakeKey", false);
                    ShellViewModel.NavigateToPage(typeof(IncidentPicturePage), false, np);
                }
            }
            else
            {
                np.Parameters.Add("IsDigitalIntakeKey", false);
                ShellViewModel.NavigateToPage(typeof(IncidentPicturePage), false, np);
            }
        }
        private bool CheckDigitalIntake(Wizard wizard, NavigationParameters np)
        {
            // Decides whether the wizard is shown and, by adding IsDigitalIntakeKey false to np,
            // whether the final step may still be digital. Checks run in order: region, double
            // localization, vehicle type, deaf-mute. The first failing check returns, so the key
            // is added at most once. "IsAbroad" is unboxed directly here, so it must exist and
            // hold a bool.
            if ((bool)ShellViewModel.GetApplicationProperty("IsAbroad"))
            {
                if (!wizard.digitalAbroad)
                {
                    np.Parameters.Add("IsDigitalIntakeKey", false);
                    Microsoft.AppCenter.Analytics.Analytics.TrackEvent(DateTime.UtcNow.ToString("yyyy-MM-dd hh:mm:ss") + " web-claims/CheckDigitalIntake FALSE", new Dictionary<string, string>
                    {
                        {"IsAbroadKey" ,"" + ShellViewModel.GetApplicationProperty("IsAbroad").ToString()},
                        {"wizard.digitalAbroad","" + wizard.digitalAbroad.ToString()}
                    });
                    return true;
                }
            }
            else
            {
                if (!wizard.digitalBelgium)
                {
                    np.Parameters.Add("IsDigitalIntakeKey", false);
                    Microsoft.AppCenter.Analytics.Analytics.TrackEvent(DateTime.UtcNow.ToString("yyyy-MM-dd hh:mm:ss") + " web-claims/CheckDigitalIntake FALSE", new Dictionary<string, string>
                    {
                        {"IsAbroadKey" ,"" + ShellViewModel.GetApplicationProperty("IsAbroad") .ToString()},
                        {"wizard.digitalBelgium","" + wizard.digitalBelgium.ToString()}
                    });
                    return true;
                }
            }

            // With digitalForDoubleLocalization off, the device location must lie within tolerance
            // of the chosen position, otherwise digital intake is turned off.
            if (!_wizardRoot.wizard.digitalForDoubleLocalization)
            {
                var resultCheckDistance = CheckDistanceBetweenRealLocationAndVehiculeLocation(_infoProspect.realLocation, _infoProspect.location);
                if (!resultCheckDistance)
                {
                    np.Parameters.Add("IsDigitalIntakeKey", false);
                    Microsoft.AppCenter.Analytics.Analytics.TrackEvent(DateTime.UtcNow.ToString("yyyy-MM-dd hh:mm:ss") + " web-claims/CheckDigitalIntake FALSE", new Dictionary<string, string>
                    {
                        {"DoubleLocalization"  ,"" +resultCheckDistance.ToString()}
                    });
                    return true;
                }
            }

            Vehicle selectedVehicle = null;

            var profile = ShellViewModel.GetUser<LorreVikProfile>();

            // The vehicle is looked up in the profile by the id stored by ValidatePickExecute.
            // Without that property, selectedVehicle stays null.
            if (ShellViewModel.ApplicationProperties.ContainsKey("SelectedVehicleId"))
            {
                int idSelectedVehicle = (int)ShellViewModel.GetApplicationProperty("SelectedVehicleId");
                selectedVehicle = profile.VehiclesList.FirstOrDefault(o => o.id == idSelectedVehicle);
            }

            if (selectedVehicle != null)
            {
                // A bicycle with digitalBike off, or no stored vehicle, returns false and skips
                // the wizard altogether. Car and motorbike mismatches keep the wizard but disable
                // digital intake.
                if (selectedVehicle.IsBicycle && !wizard.digitalBike)
                {
                    Microsoft.AppCenter.Analytics.Analytics.TrackEvent(DateTime.UtcNow.ToString("yyyy-MM-dd hh:mm:ss") + " web-claims/CheckDigitalIntake FALSE", new Dictionary<string, string>
                    {
                        {"selectedVehicle.IsBicycle" ,"TRUE"}
                    });
                    return false;
                }
                if (selectedVehicle.IsCar && !wizard.digitalCar)
                {
                    np.Parameters.Add("IsDigitalIntakeKey", false);
                    Microsoft.AppCenter.Analytics.Analytics.TrackEvent(DateTime.UtcNow.ToString("yyyy-MM-dd hh:mm:ss") + " web-claims/CheckDigitalIntake FALSE", new Dictionary<string, string>
                    {
                        {"selectedVehicle.IsCar","" +selectedVehicle.IsCar.ToString()},
                        {"wizard.digitalCar","" +wizard.digitalCar.ToString()}
                    });
                    return true;
                }
                if (selectedVehicle.IsMotorbike && !wizard.digitalMotorBike)
                {
                    np.Parameters.Add("IsDigitalIntakeKey", false);
                    Microsoft.AppCenter.Analytics.Analytics.TrackEvent(DateTime.UtcNow.ToString("yyyy-MM-dd hh:mm:ss") + " web-claims/CheckDigitalIntake FALSE", new Dictionary<string, string>
                    {
                        {"selectedVehicle.IsMotorbike","" +selectedVehicle.IsMotorbike.ToString()},
                        {"wizard.digitalMotorBike","" +wizard.digitalMotorBike.ToString()}
                    });
                    return true;
                }
            }
            else
            {
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent(DateTime.UtcNow.ToString("yyyy-MM-dd hh:mm:ss") + " web-claims/CheckDigitalIntake FALSE", new Dictionary<string, string>
                {
                    {"selectedVehicle" ,"Is NULL"}
                });
                return false;
            }

            // A deaf-mute user with digitalDeafMute off keeps the wizard without digital intake. A
            // missing or non-bool value is ignored.
            if (ShellViewModel.ApplicationProperties.ContainsKey("IsDeafMute"))
            {
                var isDeafMute = ShellViewModel.GetApplicationProperty("IsDeafMute") as bool?;
                if (isDeafMute != null)
                {
                    if (isDeafMute.Value && !wizard.digitalDeafMute)
                    {
                        np.Parameters.Add("IsDigitalIntakeKey", false);
                        Microsoft.AppCenter.Analytics.Analytics.TrackEvent(DateTime.UtcNow.ToString("yyyy-MM-dd hh:mm:ss") + " web-claims/CheckDigitalIntake FALSE", new Dictionary<string, string>
                        {
                            {"isDeafMute" ,"" +isDeafMute.Value.ToString()},
                            {"wizard.digitalDeafMute","" +wizard.digitalDeafMute.ToString()}
                        });
                        return true;
                    }
                }
            }

            // All checks passed: the wizard is shown and the key is left unset, so the final
            // answer's own digital flag decides.
            return true;
        }
        private void ManageGridActionScreen(GridItem gridItem, NavigationParameters np, Wizard wizard)
        {
            bool isDigitalIntake = false;
            // An item with no action does nothing when tapped.
            if (gridItem.action == null)
            {
                return;
            }

            if (!string.IsNullOrEmpty(gridItem.action.gotoScreen))
            {
                // An item with gotoScreen opens the named screen, whose answers lead to
                // ManageAnswerActionScreen. An item without one ends the wizard on the picture
                // page.
                Screen screen = wizard.screens.FirstOrDefault(x => x.name == gridItem.action.gotoScreen);
                screen.AssistanceTitle = AssistanceDeclarationTitle;

                WizardScreen wizardScreen = new WizardScreen(screen, ShellViewModel as IWhiteLabelSettings);

                wizardScreen.AnswerCommand = new Command<Answer>((answer) => { ManageAnswerActionScreen(answer, np, wizard); });
                var msg = screen.name;
                // The analytics label is the screen name, plus the paviCode cause, type and
                // description joined by "-" when present, for example "Name | a-b-c".
                if (gridItem.paviCode != null)
                {
                    msg = msg + " | " + gridItem.paviCode.cause + "-" + gridItem.paviCode.causeType + "-" + gridItem.paviCode.causeDescription;

                }
                DependencyService.Get<IGoogleAnalyticsService>().TrackEvent("Assistance", "Wizard", msg , "TrackAssistanceWizard",0);
                DependencyService.Get<IGoogleAnalyticsService>().TrackEvent("Assistance", "WizardBehaviour", _hashPhoneNumber + " - L1 - " + gridItem.label.en + " clicked", "", 0);
                ShellViewModel.NavigateToPage(wizardScreen);
            }
            else
            {
                // Final digital flag: a stored false from CheckDigitalIntake always wins, while a
                // stored true or a missing key lets gridItem.action.digital decide. The key is
                // removed before being added again, so it appears only once.
                if (np.Parameters.ContainsKey("IsDigitalIntakeKey"))
                {
                    bool navDigital = (bool)np.Parameters.FirstOrDefault(o => o.Key == "IsDigitalIntakeKey").Value;
                    np.Parameters.Remove("IsDigitalIntakeKey");
                    if (!navDigital)
                        isDigitalIntake = false;
                    else
                        isDigitalIntake = gridItem.action.digital;
                }
                else
                {
                    isDigitalIntake = gridItem.action.digital;
                }
                var msg = gridItem.label.en;
                if (gridItem.paviCode != null)
                {
                    msg = msg + " | " + gridItem.paviCode.cause + "-" + gridItem.paviCode.causeType + "-" + gridItem.paviCode.causeDescription;

                }
                DependencyService.Get<IGoogleAnalyticsService>().TrackEvent("Assistance", "Wizard", msg , "TrackAssistanceWizard",0);
                // Passes the chosen digital flag and paviCode to the picture page. The prospect
                // and title are added only when np does not already hold them.
                np.Parameters.Add("IsDigitalIntakeKey", isDigitalIntake);
                np.Parameters.Add("PaviCodeKey", gridItem.paviCode);
                if (!np.Parameters.ContainsKey("InfoProspect"))
                {
                    np.Parameters.Add("InfoProspect", _infoProspect);
                }
                if (!np.Parameters.ContainsKey("AssistanceTitleKey"))
                {
                    np.Parameters.Add("AssistanceTitleKey", AssistanceDeclarationTitle);
                }
                DependencyService.Get<IGoogleAnalyticsService>().TrackEvent("Assistance", "WizardBehaviour", _hashPhoneNumber + " - L1 - " + gridItem.label.en + " clicked","TrackAssistanceWizardBehaviour",0);
                ShellViewModel.NavigateToPage(typeof(IncidentPicturePage), false, np);
            }
        }
        private void ManageAnswerActionScreen(Answer answer, NavigationParameters np, Wizard wizard)
        {
            bool isDigitalIntake = false;
            if (answer.action == null)
            {
                return;
            }

            // Same handling as ManageGridActionScreen for deeper levels. Each new screen's answers
            // call this method again, so the wizard can have any number of levels.
            if (!string.IsNullOrEmpty(answer.action.gotoScreen))
            {
                Screen screen = wizard.screens.FirstOrDefault(x => x.name == answer.action.gotoScreen);
                screen.AssistanceTitle = AssistanceDeclarationTitle;

                WizardScreen wizardScreen = new WizardScreen(screen, ShellViewModel as IWhiteLabelSettings);

                wizardScreen.AnswerCommand = new Command<Answer>((answerr) => { ManageAnswerActionScreen(answerr, np, wizard); });

                var msg = screen.name;
                if (answer.paviCode != null)
                {
                    msg = msg + " | " + answer.paviCode.cause + "-" + answer.paviCode.causeType + "-" + answer.paviCode.causeDescription;

                }
                DependencyService.Get<IGoogleAnalyticsService>().TrackEvent("Assistance", "Wizard", msg , "TrackAssistanceWizard", 0);
                // The behaviour label uses the next screen's boxLabel, while the final branch
                // below uses the answer's own label.
                DependencyService.Get<IGoogleAnalyticsService>().TrackEvent("Assistance", "WizardBehaviour", _hashPhoneNumber + " - L2 - " + screen.boxLabel.en + " clicked", "TrackAssistanceWizardBehaviour", 0);
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent(DateTime.UtcNow.ToString("yyyy-MM-dd hh:mm:ss") + " web-claims/Answer", new Dictionary<string, string>
                {
                    {"answer" ,"" +JsonConvert.SerializeObject(answer) }
                });
                ShellViewModel.NavigateToPage(wizardScreen);
            }
            else
            {
                // Same final-flag rule as for grid items: a stored false overrides the answer's
                // digital flag.
                if (np.Parameters.ContainsKey("IsDigitalIntakeKey"))
                {
                    bool navDigital = (bool)np.Parameters.FirstOrDefault(o => o.Key == "IsDigitalIntakeKey").Value;
                    np.Parameters.Remove("IsDigitalIntakeKey");
                    if (!navDigital)
                        isDigitalIntake = false;
                    else
                        isDigitalIntake = answer.action.digital;
                }
                else
                {
                    isDigitalIntake = answer.action.digital;
                }
                var msg = answer.label.en;
                if (answer.paviCode != null)
                {
                    msg = msg + " | " + answer.paviCode.cause + "-" + answer.paviCode.causeType + "-" + answer.paviCode.causeDescription;

                }
                DependencyService.Get<IGoogleAnalyticsService>().TrackEvent("Assistance", "Wizard", msg,"TrackAssistanceWizard",0);
                np.Parameters.Add("IsDigitalIntakeKey", isDigitalIntake);
                np.Parameters.Add("PaviCodeKey", answer.paviCode);
                if (!np.Parameters.ContainsKey("InfoProspect"))
                {
                    np.Parameters.Add("InfoProspect", _infoProspect);
                }
                if (!np.Parameters.ContainsKey("AssistanceTitleKey"))
                {
                    np.Parameters.Add("AssistanceTitleKey", AssistanceDeclarationTitle);
                }
                DependencyService.Get<IGoogleAnalyticsService>().TrackEvent("Assistance", "WizardBehaviour", _hashPhoneNumber + " - L2 - " + answer.label.en + " clicked", "TrackAssistanceWizardBehaviour", 0);

                ShellViewModel.NavigateToPage(typeof(IncidentPicturePage), false, np);
            }
        }
        private bool CheckDistanceBetweenRealLocationAndVehiculeLocation(DataTransferObjects.DTO.Location realLocation, DataTransferObjects.DTO.Location vehiculePosition)
        {
            // Returns true only when both locations and the wizard are present and the distance is
            // strictly below digitalDoubleLocalizationTolerance. The distance is in whatever unit
            // GeoHelper.CalculateDistance returns, and a distance equal to the tolerance counts as
            // too far. Any missing input gives false. Every call logs the phone, plate and
            // positions to analytics.
            if (realLocation != null && vehiculePosition != null && _wizardRoot != null)
            {
                var dist = GeoHelper.CalculateDistance(realLocation.lat, realLocation.lng, vehiculePosition.lat, vehiculePosition.lng);
                var output = dist < _wizardRoot.wizard.digitalDoubleLocalizationTolerance;
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent(DateTime.UtcNow.ToString("yyyy-MM-dd hh:mm:ss") + " web-claims/DigitalForDoubleLocalization " + output.ToString().ToUpper(), new Dictionary<string, string>
                {
                    {"Output","" +output.ToString()},
                    {"phone", _infoProspect.phoneNumber.number},
                    {"licencePlate", _infoProspect.vehicle.licencePlate},
                    {"realLocation","" +JsonConvert.SerializeObject(_infoProspect.realLocation)},
                    {"vehiculeLocation","" +JsonConvert.SerializeObject(_infoProspect.location)},
                    {"distInMeter","" +dist.ToString()}
                });
                return output;
            }
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent(DateTime.UtcNow.ToString("yyyy-MM-dd hh:mm:ss") + " web-claims/DigitalForDoubleLocalization FALSE", new Dictionary<string, string>
            {
                {"Output","false"},
                {"phone", _infoProspect.phoneNumber.number},
                {"licencePlate", _infoProspect.vehicle.licencePlate},
                {"realLocation","" +"null"},
                {"vehiculeLocation","" +JsonConvert.SerializeObject(_infoProspect.location)},
                {"distInMeter","" +"null"}
            });
            return false;
        }
        static string CalculateSha1Hash(string input)
        {
            // Returns the SHA-1 of the UTF-8 text as hex. The 20 hash bytes become 40 uppercase
            // hex digits, two per byte, so byte 10 gives "0A".
            var algProvider = WinRTCrypto.HashAlgorithmProvider.OpenAlgorithm(HashAlgorithm.Sha1);
            byte[] inputBytes = Encoding.UTF8.GetBytes(input);
            byte[] hash = algProvider.HashData(inputBytes);

            var sb = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                sb.Append(hash[i].ToString("X2"));
            }
            return sb.ToString();
        }
        void ActionScreenCommandExecute(ActionScreen actionScreen)
        {
        }
        public void RaiseNbrAdultEvent()
        {
            // Lets the view react after the adult count changes.
            if (NbrAdultEvent != null)
                NbrAdultEvent(this, null);
        }
        public void RaiseNbrChildrenEvent()
        {
            if (NbrChildrenEvent != null)
                NbrChildrenEvent(this, null);
        }


        public void ModifyOccupantsNumberAdultsExecute(string number)
        {
            // Adds the parsed text to the count, so "1" adds one and "-1" removes one; for
            // example, 2 adults with "-1" become 1. Text that is not an integer makes int.Parse
            // throw.
            OccupantsNumberAdults += int.Parse(number);
            RaiseNbrAdultEvent();
        }
        public void ModifyOccupantsNumberChildrenExecute(string number)
        {
            OccupantsNumberChildren += int.Parse(number);
            RaiseNbrChildrenEvent();
        }
        public void ChooseOccupantNumberExecute(string number)
        {
            // "1" to "4" set the count, and any other text keeps the current one. The flags are
            // refreshed in both cases.
            switch (number)
            {
                case "1":
                    OccupantsNumber = 1;
                    break;
                case "2":
                    OccupantsNumber = 2;
                    break;
                case "3":
                    OccupantsNumber = 3;
                    break;
                case "4":
                    OccupantsNumber = 4;
                    break;
                default:
                    break;
            }
            ChangeNumberSelected();
        }
        void ChangeNumberSelected()
        {
            // At most one flag is true: exactly one for counts 1 to 4, none for any other count.
            IsOccupantNumber1 = OccupantsNumber == 1;
            IsOccupantNumber2 = OccupantsNumber == 2;
            IsOccupantNumber3 = OccupantsNumber == 3;
            IsOccupantNumber4 = OccupantsNumber == 4;
        }
        /// <summary>
        /// Overrides of the base view model's error hooks. Each one shows a translated message: no
        /// connection, or a generic retry.
        /// </summary>
        public override async void ActionNoConnexionException()
        {
            await ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Warning"), 
                TranslatorManager.GetTranslation("NoInternetConnectionMessage"), "Ok");
        }
        public override async void ActionServiceException(ServiceException ex)
        {
            await ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Information"), 
                TranslatorManager.GetTranslation("ErrorTryAgain"), 
                "Ok");
        }
        public override async void ActionUnHandledException(Exception ex)
        {
            await ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Information"), TranslatorManager.GetTranslation("ErrorTryAgain"), "Ok");
        }
        private void CallExecute(bool isTTAvailable)
        {
            CallAuthorizedService(async () =>
            {
                // Starts true, so a failure while posting still dials in finally. Only the region
                // check clears it.
                bool isCallAvailable = true;
                try
                {
                    bool isAbroad = false;
                    if (ShellViewModel.ApplicationProperties.ContainsKey("IsAbroad"))
                    {
                        var isAbroadTemp = ShellViewModel.GetApplicationProperty("IsAbroad") as bool?;
                        if (isAbroadTemp != null)
                        {
                            isAbroad = isAbroadTemp.Value;
                        }
                    }

                    var toStringConverter = new IWhiteLabelMultiLanguageToStringConverter();
                    string title = toStringConverter.Convert((ShellViewModel as IWhiteLabelSettings).WhiteLabelSettings.assistance.popup.title, null, null, null) as string;
                    string content = toStringConverter.Convert((ShellViewModel as IWhiteLabelSettings).WhiteLabelSettings.global.generalText.callsDeactivated, null, null, null) as string;

                    // Calls can be switched off separately abroad (callsFromAbroad) and at home
                    // (callsFromBelgium). When off, the deactivated message is shown and no call
                    // is made.
                    if (isAbroad && !(ShellViewModel as IWhiteLabelSettings).WhiteLabelSettings.global.options.callsFromAbroad)
                    {
                        isCallAvailable = false;
                        await ShellViewModel.ShowMessage(title, content, "Ok");
                        return;
                    }
                    if (!isAbroad && !(ShellViewModel as IWhiteLabelSettings).WhiteLabelSettings.global.options.callsFromBelgium)
                    {
                        isCallAvailable = false;
                        await ShellViewModel.ShowMessage(title, content, "Ok");
                        return;
                    }

                    // Posts the request and attaches the saved media to the returned SmartCall id.
                    // Any exception is swallowed, so the call still goes through.
                    string smartCallId = await AssistanceOperations.PostAssistance(_infoProspect, _touringToken);

                    await SendImages(smartCallId);
                }
                catch
                {
                }
                finally
                {
                    if (isCallAvailable)
                    {
                        ContinueAfterCallAssistance(isTTAvailable);
                    }
                }
            }, true, true, null,
            () =>
            {
                // Offline callback: dials without posting the request.
                ContinueAfterCallAssistance(isTTAvailable);
            });
        }
        async void ContinueAfterCallAssistance(bool isTTAvailable)
        {
            // The number comes from callNumber, or from the vehicle's VipNumber when showVip is on
            // and the vehicle is Vip.
            string uri = "tel:" + (ShellViewModel as IWhiteLabelSettings).WhiteLabelSettings.global.application.callNumber;
            if ((ShellViewModel as IWhiteLabelSettings).WhiteLabelSettings.global.options.showVip)
            {
                if (_infoProspect.vehicle.Vip)
                {
                    uri = "tel:" + _infoProspect.vehicle.VipNumber;
                }
            }
            try
            {
                bool isAbroad = false;
                if (ShellViewModel.ApplicationProperties.ContainsKey("IsAbroad"))
                {
                    var isAbroadTemp = ShellViewModel.GetApplicationProperty("IsAbroad") as bool?;
                    if (isAbroadTemp != null)
                    {
                        isAbroad = isAbroadTemp.Value;
                    }
                }

                // Opens the dialer. A malformed number makes the Uri constructor throw, which is
                // caught below with the ImpossibleCallAssistance message.
                Device.OpenUri(new Uri(uri));

                bool isTester = false;

                var b = ShellViewModel.GetApplicationProperty("IsTester") as bool?;
                if (b != null)
                {
                    isTester = b.Value;
                }

                // The follow-up dialog appears when TT is available or the IsTester property is
                // true. Both operands are bool, so | gives the same result as ||.
                if (isTTAvailable | isTester)
                {
                    var toStringConverter = new IWhiteLabelMultiLanguageToStringConverter();
                    string content = toStringConverter.Convert((ShellViewModel as IWhiteLabelSettings).WhiteLabelSettings.assistance.popup.text, null, null, null) as string;
                    string title = toStringConverter.Convert((ShellViewModel as IWhiteLabelSettings).WhiteLabelSettings.assistance.popup.title, null, null, null) as string;
                    string yes = TranslatorManager.GetTranslation("Yes");
                    string no = TranslatorManager.GetTranslation("No");
                    ShellViewModel.ShowOkCancelDialog(title, content, yes, no, async () =>
                    {
                        // Choosing yes at home sets IsTTActive and returns home. Abroad, a cidDos
                        // is fetched for the number and shown in the tracking text, or the plain
                        // text is shown when none comes back.
                        if (!isAbroad)
                        {
                            ShellViewModel.SetApplicationProperty("IsTTActive", true);
                            ShellViewModel.NavigateToHome();
                        }
                        else
                        {
                            var cidDos = await AssistanceOperations.GetCiddosWith401Case(_token,
                                _infoProspect.phoneNumber.number, (ShellViewModel as IWhiteLabelSettings).WhiteLabelSettings.global.application.origin);
                            if (string.IsNullOrEmpty(cidDos))
                            {
                                content = TranslatorManager.GetTranslation("AbroadCallTrackingInformation");
                            }
                            else
                            {
                                content = string.Format(TranslatorManager.GetTranslation("AbroadCallTrackingInformationWithCidDos"), cidDos);
                            }

                            await ShellViewModel.ShowMessage(title, content, "Ok");
                            ShellViewModel.NavigateToHome();
                        }
                    });
                }
            }
            catch (Exception)
            {
                string title = TranslatorManager.GetTranslation("Warning");
                string message = TranslatorManager.GetTranslation("ImpossibleCallAssistance");
                await ShellViewModel.ShowMessage(title, message, "Ok");
            }
        }
        void CallMeBackExecute()
        {
            // Call-back request: the prospect is posted with callback true, the media are
            // attached, SmartCallId is cached, and the call-back page opens with the number.
            CallAuthorizedService(async () =>
            {
                _infoProspect.callback = true;

                string smartCallId = await AssistanceOperations.PostAssistance(_infoProspect, _touringToken);

                await SendImages(smartCallId);
                ShellViewModel.SetApplicationProperty("SmartCallId", smartCallId);

                NavigationParameters np = new NavigationParameters();
                np.Parameters.Add("PhoneNumber", _infoProspect.phoneNumber.number);
                ShellViewModel.NavigateToModulePage("DorveNo.Assistance.Views.CallMeBack, DorveNo.Assistance", false, np);
            }, true, true);
        }
        private async Task SendImages(string smartCallId)
        {
            // Device id from the platform IPlatformSpecificUtils service, sent with the upload and
            // then stored.
            var deviceId = DependencyService.Get<IPlatformSpecificUtils>().GetDeviceId();

            // Media ids saved by ChooseAssistanceTypeExecute, read synchronously through Result.
            var persistedFileIds = ShellViewModel.LoadPersistentPropertyAsync<List<long>>("AssistanceMedias", null, false).Result;
            // The upload info is sent with the user token, not _touringToken.
            await AssistanceOperations.SendImages(new SmartCallMediaUploadInfo()
            {
                AppGuid = (ShellViewModel as IWhiteLabelSettings).WhiteLabelSettings.global.application.appGuid,
                DeviceId = deviceId,
                FileIds = persistedFileIds,
                SmartCallId = smartCallId
            }, ShellViewModel.GetUserToken(true));
            // DeviceId and SmartCallId are saved persistently and also cached as application
            // properties for this session.
            ShellViewModel.SavePersistentPropertyAsync("DeviceId", deviceId, false);
            ShellViewModel.SavePersistentPropertyAsync("SmartCallId", smartCallId, false);
            ShellViewModel.SetApplicationProperty("DeviceId", deviceId);
            ShellViewModel.SetApplicationProperty("SmartCallId", smartCallId);
        }
    }
}
