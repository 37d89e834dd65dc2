/*
 * Backs the form that adds or edits one vehicle. LoadData reads the navigation parameters once,
 * then either fills the fields from an existing vehicle or picks a starting type from the
 * white-label options; on the first arrival NavigatedTo raises the event for that type's form.
 * Brand, model and partner lists open on pages that share this instance, and _viewDisplayed
 * records which one is showing so returning to the form does not reset it. Server calls run
 * through CallAuthorizedService, reusing a touring token kept in an application property. Saving
 * validates the form, writes the vehicle to the server and the cached profile, flags the vehicle
 * lists for reload, empties the form and then leaves.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using DorveNo.Common.Classes;
using DorveNo.Common.Interfaces;
using DorveNo.DataTransferObjects.DTO;
using DorveNo.Operations.Synevel;
using DorveNo.Operations.Vehicles;
using DorveNo.Vehicles.Views;
using Microsoft.Practices.Unity;
using MobileFabric.Communication.Classes;
using MobileFabric.Infrastructure.Classes;
using MobileFabric.Infrastructure.Interfaces;
using Xamarin.Forms;

namespace DorveNo.Vehicles.ViewModels
{
    /// <summary>
    /// Adds or edits one vehicle of the member. The same instance is the binding context of
    /// AddVehiclePage and of the brand, model and partner pages it opens, so the choices made
    /// there are written straight into the form.
    /// </summary>
    public class AddVehiclePageViewModel : MyViewModel, INavigated
    {
        /// <summary>
        /// Null when the shell view model does not implement IWhiteLabelSettings, which is why
        /// every read of the settings goes through null-conditional access.
        /// </summary>
        public IWhiteLabelSettings _wlsvm;

        /// <summary>
        /// Set to Brands or Models just before those pages open and back to AddVehicle on return,
        /// so NavigatedTo ignores arrivals on the list pages.
        /// </summary>
        private ViewDisplayed _viewDisplayed;
        /// <summary>
        /// The vehicle being edited, or null when adding; IsEditMode mirrors it, and ClearPage sets
        /// it back to null.
        /// </summary>
        private Vehicle _vehicle;
        /// <summary>
        /// Type id that is saved: "CAR", "MOTORCYCLE", or for cycles the sub-type held in BikeType,
        /// such as "E-BIKE".
        /// </summary>
        private string _vehicleTypeId;
        /// <summary>
        /// Keeps LoadData to a single run for this instance.
        /// </summary>
        private bool _isLoaded;
        /// <summary>
        /// Makes sure NavigatedTo queues the first SelectType only once.
        /// </summary>
        private bool _fieldsLoaded;
        /// <summary>
        /// Where the page was opened from; Leave and the connected-car step read these, and
        /// ClearPage leaves them as they are.
        /// </summary>
        private bool _fromRegister;
        private bool _fromAssistance;
        /// <summary>
        /// Bound to the type buttons; SelectType sets the chosen type's flag to false.
        /// </summary>
        private bool _carButtonEnabled = true;
        private bool _motoButtonEnabled = true;
        private bool _cycleButtonEnabled = true;
        private bool _isEditMode;
        private string _name;
        private string _licencePlate;
        private string _vinCode;
        private string _color;
        private Brand _selectedBrand;
        private Model _selectedModel;
        private string _bikeType;
        private MultiLangualText _bikeTypeText;
        private List<Brand> _brands;
        private List<Model> _models;
        private ObservableCollection<PartnerCell> _partners = new ObservableCollection<PartnerCell>();
        private bool _isOtherContractSelected;
        private string _tbsNumber;
        private Icon _partnerIcon;
        private int _partnerSelectedId;
        private bool _tbs;
        private bool _vip;
        private string _vipNumber;
        private string _referenceNumber;
        private ObservableCollection<TouringVehicleEntitlement> _coverages = new ObservableCollection<TouringVehicleEntitlement>();
        private bool _isScanPopupVisible;
        private bool _isVinPopupVisible;

        #region Events

        /// <summary>
        /// Raised by SelectType so the page can show the fields of the chosen type.
        /// </summary>
        public event EventHandler LoadCarFields;
        public event EventHandler LoadMotorbikeFields;
        public event EventHandler LoadBicycleFields;
        /// <summary>
        /// Raised together with the visibility flag that the matching command sets.
        /// </summary>
        public event EventHandler ShowScanPopupEvent;
        public event EventHandler ShowVinPopupEvent;

        #endregion

        #region Public properties

        public bool CarButtonEnabled { get => _carButtonEnabled; set => SetField(ref _carButtonEnabled, value); }
        public bool MotoButtonEnabled { get => _motoButtonEnabled; set => SetField(ref _motoButtonEnabled, value); }
        public bool CycleButtonEnabled { get => _cycleButtonEnabled; set => SetField(ref _cycleButtonEnabled, value); }
        public bool IsEditMode { get => _isEditMode; set => SetField(ref _isEditMode, value); }
        public string Name { get => _name; set => SetField(ref _name, value); }
        public string LicencePlate { get => _licencePlate; set => SetField(ref _licencePlate, value); }
        public string VINCode { get => _vinCode; set => SetField(ref _vinCode, value); }
        public string Color { get => _color; set => SetField(ref _color, value); }
        public Brand SelectedBrand { get => _selectedBrand; set => SetField(ref _selectedBrand, value); }
        public Model SelectedModel { get => _selectedModel; set => SetField(ref _selectedModel, value); }
        public string BikeType
        {
            get => _bikeType;
            // Only the four cycle sub-types give a text. "SCOOTER" is at index 2 and maps to
            // bikeType3; "CAR", or null, gives IndexOf -1, ElementAtOrDefault returns null, and
            // BikeTypeText is cleared.
            set
            {
                SetField(ref _bikeType, value);
                var vehicle = _wlsvm?.WhiteLabelSettings?.vehicle;
                BikeTypeText = new[] { vehicle?.bikeType1, vehicle?.bikeType2, vehicle?.bikeType3, vehicle?.bikeType4 }
                    .ElementAtOrDefault(Array.IndexOf(new[] { "BIKE", "E-BIKE", "SCOOTER", "E-SCOOTER" }, value));
            }
        }
        // The chosen type's text, as on its button.
        public MultiLangualText BikeTypeText { get => _bikeTypeText; set => SetField(ref _bikeTypeText, value); }
        public List<Brand> Brands { get => _brands; set => SetField(ref _brands, value); }
        public List<Model> Models { get => _models; set => SetField(ref _models, value); }
        public ObservableCollection<PartnerCell> Partners { get => _partners; set => SetField(ref _partners, value); }
        public bool IsOtherContractSelected { get => _isOtherContractSelected; set => SetField(ref _isOtherContractSelected, value); }
        public string TbsNumber { get => _tbsNumber; set => SetField(ref _tbsNumber, value); }
        public Icon PartnerIcon { get => _partnerIcon; set => SetField(ref _partnerIcon, value); }
        public bool Tbs { get => _tbs; set => SetField(ref _tbs, value); }
        public bool Vip { get => _vip; set => SetField(ref _vip, value); }
        public string VipNumber { get => _vipNumber; set => SetField(ref _vipNumber, value); }
        public string ReferenceNumber { get => _referenceNumber; set => SetField(ref _referenceNumber, value); }
        public ObservableCollection<TouringVehicleEntitlement> Coverages { get => _coverages; set => SetField(ref _coverages, value); }
        public bool IsScanPopupVisible { get => _isScanPopupVisible; set => SetField(ref _isScanPopupVisible, value); }
        public bool IsVinPopupVisible { get => _isVinPopupVisible; set => SetField(ref _isVinPopupVisible, value); }

        /// <summary>
        /// Only one partner is chosen: the other cells are unselected, the tapped one keeps the
        /// state the page gave it.
        /// </summary>
        public int PartnerSelectedId
        {
            get => _partnerSelectedId;
            // Setting 0, as ClearPage and SelectOtherContractExecute do, unselects every cell
            // whose PartnerId is not 0.
            set
            {
                SetField(ref _partnerSelectedId, value);
                foreach (var cell in Partners.Where(p => p.PartnerId != value))
                {
                    cell.IsSelected = false;
                }
            }
        }

        #endregion

        #region Public commands

        /// <summary>
        /// Each read of a command property builds a new Command; none of them holds state.
        /// </summary>
        public ICommand SelectCarCommand => new Command(() => SelectType("CAR"));
        public ICommand SelectMotorbikeCommand => new Command(() => SelectType("MOTORCYCLE"));
        public ICommand SelectBicycleCommand => new Command(() => SelectType("BIKE"));
        /// <summary>
        /// Sets _vehicleTypeId as well, so the sub-type picked, not "BIKE", is what SaveExecute
        /// stores.
        /// </summary>
        public ICommand SelectBikeTypeCommand => new Command<string>(t => { BikeType = t; _vehicleTypeId = t; });
        public ICommand ChooseBrandCommand => new Command(ChooseBrandExecute);
        public ICommand BackChooseCommand => new Command(BackChooseExecute);
        public ICommand ChoosePartnerCommand => new Command(ChoosePartnerExecute);
        public ICommand SelectOtherContractCommand => new Command(SelectOtherContractExecute);
        public ICommand ValidatePartnerCommand => new Command(ValidatePartnerExecute);
        public ICommand ShowScanPopupCommand => new Command(() => { IsScanPopupVisible = true; ShowScanPopupEvent?.Invoke(this, EventArgs.Empty); });
        public ICommand ShowVinPopupCommand => new Command(() => { IsVinPopupVisible = true; ShowVinPopupEvent?.Invoke(this, EventArgs.Empty); });
        public ICommand ClosePopupCommand => new Command(() => { IsScanPopupVisible = false; IsVinPopupVisible = false; });
        /// <summary>
        /// The scan page sends the VIN back under "VINCode", and NavigatedTo reads it there.
        /// </summary>
        public ICommand StartScanCommand => new Command(() => { IsScanPopupVisible = false; ShellViewModel.NavigateToPage(typeof(CustomScan), false); });
        public ICommand SaveCommand => new Command(SaveExecute);
        public ICommand DeleteCommand => new Command(DeleteExecute);
        public ICommand BackCommand => new Command(BackExecute);

        #endregion

        #region Constructor

        public AddVehiclePageViewModel(IUnityContainer container, IShellViewModel shellViewModel)
            : base(container, shellViewModel)
        {
            _wlsvm = ShellViewModel as IWhiteLabelSettings;
        }

        #endregion

        #region Navigated

        /// <summary>
        /// Runs once per visit: the pages opened from here share this view model and bring it
        /// back through LoadData, which must leave the form as it is.
        /// </summary>
        public override void LoadData(NavigationParameters navigationParameters)
        {
            if (_isLoaded)
            {
                return;
            }

            _isLoaded = true;
            // A missing parameter set is treated as empty, which makes this a new vehicle that
            // does not come from registration or assistance.
            var parameters = navigationParameters?.Parameters ?? new Dictionary<string, object>();
            _fromRegister = parameters.ContainsKey("FromRegister");
            _fromAssistance = parameters.ContainsKey("FromAssistance");
            _vehicle = parameters.ContainsKey("Vehicle") ? parameters["Vehicle"] as Vehicle : null;
            IsEditMode = _vehicle != null;

            if (_vehicle == null)
            {
                var options = _wlsvm?.WhiteLabelSettings?.global?.options;
                // Car unless the options are present and hide it; then motorbike if it is shown,
                // otherwise bicycle.
                _vehicleTypeId = options == null || options.showCar ? "CAR" : options.showMotorbike ? "MOTORCYCLE" : "BIKE";
                return;
            }

            // An edited vehicle without a type entry is treated as a car.
            _vehicleTypeId = _vehicle.vehicleTypeEntry?.id ?? "CAR";
            // For cycle types this restores the sub-type and its text; for a car or motorbike,
            // BikeTypeText is null.
            BikeType = _vehicleTypeId;
            Name = _vehicle.Name;
            LicencePlate = _vehicle.licencePlate;
            VINCode = _vehicle.vin;
            Color = _vehicle.color;
            SelectedBrand = _vehicle.brand;
            SelectedModel = _vehicle.model;
            Tbs = _vehicle.Tbs;
            TbsNumber = _vehicle.TbsNumber;
            // Partners is still empty at this point, so this only records the id;
            // ChoosePartnerExecute later marks the matching cell.
            PartnerSelectedId = _vehicle.TbsPartnerId;
            // The icon comes from the white-label partner list, matched on the stored partner id;
            // an unknown id leaves it null.
            PartnerIcon = _wlsvm?.WhiteLabelSettings?.b2b?.partners?.FirstOrDefault(p => p.partnerId == _vehicle.TbsPartnerId)?.mapIcon;
            Vip = _vehicle.Vip;
            VipNumber = _vehicle.VipNumber;
            ReferenceNumber = _vehicle.ReferenceNumber;
            // Shows the coverage of the edited vehicle right away, from its VIN and plate.
            CheckVehicleCoverage(VINCode, LicencePlate);
        }

        /// <summary>
        /// The vehicle form of the type chosen in LoadData is shown on the first arrival. Coming
        /// back from the scan page brings the VIN read, whose brand and model are looked up.
        /// </summary>
        public void NavigatedTo(NavigationParameters navigationParameters)
        {
            // Arrivals on the brand, model or partner pages, which share this view model, must not
            // reload the form.
            if (_viewDisplayed != ViewDisplayed.AddVehicle)
            {
                return;
            }

            // Queued so that the page, which subscribes when it appears, gets the first form.
            if (!_fieldsLoaded)
            {
                _fieldsLoaded = true;
                // SelectType sets default brands and raises events, so it runs one time only;
                // edits the user makes later survive returns from the other pages.
                Device.BeginInvokeOnMainThread(() => SelectType(_vehicleTypeId));
            }

            if (navigationParameters != null && navigationParameters.Parameters.ContainsKey("VINCode"))
            {
                var vin = navigationParameters.Parameters["VINCode"] as string;
                // Removed so that, if the same parameters reach this method again, the lookup is
                // not repeated.
                navigationParameters.Parameters.Remove("VINCode");
                if (!string.IsNullOrEmpty(vin))
                {
                    VINCode = vin;
                    LookUpVin(vin);
                }
            }
        }

        public void NavigatedFrom()
        {
        }

        #endregion

        #region Vehicle form

        private void SelectType(string typeId)
        {
            // Any id other than "CAR" or "MOTORCYCLE", including the sub-types stored on edited
            // cycles, falls through to the bicycle branch.
            _vehicleTypeId = typeId;
            var vehicleConfig = _wlsvm?.WhiteLabelSettings?.vehicle;
            if (typeId == "CAR")
            {
                CarButtonEnabled = false;
                SetDefaultBrand(vehicleConfig?.defaultCarBrand);
                LoadCarFields?.Invoke(this, EventArgs.Empty);
            }
            else if (typeId == "MOTORCYCLE")
            {
                MotoButtonEnabled = false;
                SetDefaultBrand(vehicleConfig?.defaultMotorbikeBrand);
                LoadMotorbikeFields?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                CycleButtonEnabled = false;
                // Keeps a known sub-type (all four contain BIKE or SCOOTER) and otherwise starts
                // on "BIKE"; the && binds first, so a null BikeType never reaches Contains.
                if (BikeType == null || !BikeType.Contains("BIKE") && !BikeType.Contains("SCOOTER"))
                {
                    BikeType = "BIKE";
                }
                // Overwrites the "BIKE" passed in with the sub-type, so for example "E-SCOOTER" is
                // what gets saved.
                _vehicleTypeId = BikeType;
                LoadBicycleFields?.Invoke(this, EventArgs.Empty);
            }
        }

        private void SetDefaultBrand(Brand defaultBrand)
        {
            // A default brand is applied only to a new vehicle that has no brand yet, so edits and
            // brands chosen earlier are left alone.
            if (!IsEditMode && SelectedBrand == null && defaultBrand != null)
            {
                SelectedBrand = defaultBrand;
            }
        }

        /// <summary>
        /// Fills the coverage list for the VIN and plate given; either one alone is enough.
        /// </summary>
        public void CheckVehicleCoverage(string vin, string plate)
        {
            // With neither value there is nothing to query, so the list is emptied without a
            // server call.
            if (string.IsNullOrEmpty(vin) && string.IsNullOrEmpty(plate))
            {
                Coverages = new ObservableCollection<TouringVehicleEntitlement>();
                return;
            }

            CallAuthorizedService(async () =>
            {
                var token = await GetTouringToken();
                // Missing values are sent as empty strings, which is how one of the two alone is
                // enough.
                var coverages = await VehiclesOperations.GetTouringCoverage(token, vin ?? string.Empty, plate ?? string.Empty, _wlsvm?.WhiteLabelSettings?.global?.application?.origin);
                foreach (var coverage in coverages ?? new List<TouringVehicleEntitlement>())
                {
                    coverage.ParentViewModel = this;
                    if (coverage.endDate != null)
                    {
                        // Day and month are zero-padded to two digits, giving day/month/year.
                        coverage.DisplayEndDate = $"{coverage.endDate.day:00}/{coverage.endDate.month:00}/{coverage.endDate.year}";
                        // Compared with today's date, so a coverage that ends today still counts
                        // as valid.
                        coverage.IsCoverageValid = new DateTime(coverage.endDate.year, coverage.endDate.month, coverage.endDate.day) >= DateTime.Today;
                    }
                }
                Coverages = new ObservableCollection<TouringVehicleEntitlement>(coverages ?? new List<TouringVehicleEntitlement>());
            }, false, false, ex => { });
        }

        private void LookUpVin(string vin)
        {
            CallAuthorizedService(async () =>
            {
                var token = await GetTouringToken();
                var result = await VehiclesOperations.GetVINResult(token, vin);
                // Brand and model are changed only when the lookup returns a result whose
                // ExceptionNumber is 0.
                if (result != null && result.ExceptionNumber == 0)
                {
                    SelectedBrand = result.brand;
                    SelectedModel = result.model;
                }
            });
            // Called once CallAuthorizedService returns, with the new VIN and whatever plate the
            // form holds.
            CheckVehicleCoverage(vin, LicencePlate);
        }

        /// <summary>
        /// The touring token is shared with the other screens through the "Token" property.
        /// </summary>
        private async Task<string> GetTouringToken()
        {
            var token = ShellViewModel.GetApplicationProperty("Token") as string;
            if (string.IsNullOrEmpty(token))
            {
                // Fetched only when no token is stored yet; later calls reuse the stored one.
                token = await VehiclesOperations.GetToken("_p_");
                ShellViewModel.SetApplicationProperty("Token", token);
            }
            return token;
        }

        /// <summary>
        /// Empties the form so the next visit starts blank.
        /// </summary>
        public void ClearPage()
        {
            _vehicle = null;
            // Puts the view marker back on the form so the next NavigatedTo is not skipped.
            _viewDisplayed = ViewDisplayed.AddVehicle;
            IsEditMode = false;
            // The chained assignment nulls every string field; setting BikeType to null also
            // clears BikeTypeText through its setter.
            Name = LicencePlate = VINCode = Color = TbsNumber = VipNumber = ReferenceNumber = BikeType = null;
            SelectedBrand = null;
            SelectedModel = null;
            Tbs = Vip = IsOtherContractSelected = IsScanPopupVisible = IsVinPopupVisible = false;
            PartnerSelectedId = 0;
            PartnerIcon = null;
            Coverages = new ObservableCollection<TouringVehicleEntitlement>();
        }

        #endregion

        #region Brand and model

        private void ChooseBrandExecute()
        {
            CallAuthorizedService(async () =>
            {
                var token = await GetTouringToken();
                var brands = await VehiclesOperations.GetBrands(token) ?? new List<Brand>();
                // Each brand is given this view model as its parent, the same link the list
                // templates use to reach it.
                brands.ForEach(b => b.ParentViewModel = this);
                Brands = brands;
                // Set before navigating so that NavigatedTo ignores the brand page.
                _viewDisplayed = ViewDisplayed.Brands;
                ShellViewModel.NavigateToPage(new ChooseBrand(this));
            });
        }

        public void ToModelSelectionExecute(Brand brand)
        {
            if (brand == null)
            {
                return;
            }

            CallAuthorizedService(async () =>
            {
                var token = await GetTouringToken();
                var models = await VehiclesOperations.GetModels(token, brand.id) ?? new List<Model>();
                models.ForEach(m => m.ParentViewModel = this);
                // The brand is committed only once its models have loaded, and the old model is
                // cleared because it belonged to the previous brand.
                SelectedBrand = brand;
                SelectedModel = null;
                Models = models;
                _viewDisplayed = ViewDisplayed.Models;
                ShellViewModel.NavigateToPage(new ChooseModel(this));
            });
        }

        /// <summary>
        /// The model closes both lists and goes back to the form.
        /// </summary>
        public void FillBrandAndModelFieldsExecute(Model model)
        {
            SelectedModel = model;
            _viewDisplayed = ViewDisplayed.AddVehicle;
            // Two steps back: the first leaves the model page and the second the brand page, which
            // lands on the form.
            ShellViewModel.NavigateToPrevious(false);
            ShellViewModel.NavigateToPrevious(false);
        }

        public void BackChooseExecute()
        {
            // From the models, back goes to the brands; from the brands, back goes to the form.
            _viewDisplayed = _viewDisplayed == ViewDisplayed.Models ? ViewDisplayed.Brands : ViewDisplayed.AddVehicle;
            ShellViewModel.NavigateToPrevious(false);
        }

        #endregion

        #region Partner

        private void ChoosePartnerExecute()
        {
            var partners = _wlsvm?.WhiteLabelSettings?.b2b?.partners ?? new List<DorveNo.Common.Classes.Partner>();
            // The cells are rebuilt on every opening; the one whose id equals PartnerSelectedId
            // starts selected, and names are translated from the white-label labels.
            Partners = new ObservableCollection<PartnerCell>(partners.Select(p => new PartnerCell(p.partnerId, p.partnerId == PartnerSelectedId, p.mapIcon) { Name = TranslatorManager.GetTranslationWhiteLabel(p.appLabel) }));
            ShellViewModel.NavigateToPage(new ChoosePartner(this));
        }

        private void SelectOtherContractExecute()
        {
            IsOtherContractSelected = true;
            PartnerSelectedId = 0;
            PartnerIcon = null;
            TbsNumber = null;
        }

        private void ValidatePartnerExecute()
        {
            // Passes with a chosen partner id, or with "other contract" and a number. Partner 0
            // with other contract and an empty TbsNumber shows the white-label error.
            if (PartnerSelectedId == 0 && (!IsOtherContractSelected || string.IsNullOrEmpty(TbsNumber)))
            {
                ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Warning"), TranslatorManager.GetTranslationWhiteLabel(_wlsvm?.WhiteLabelSettings?.b2b?.selectPhoneError), "Ok");
                return;
            }

            // Tbs is turned on only here, after a partner or contract passes the check.
            Tbs = true;
            ShellViewModel.NavigateToPrevious(false);
        }

        #endregion

        #region Save and delete

        /// <summary>
        /// Returns the translated message of the first failed rule, checked in the order plate,
        /// TBS, VIP; null means the form is valid.
        /// </summary>
        private string CheckForm()
        {
            var vehicleConfig = _wlsvm?.WhiteLabelSettings?.vehicle;
            // A plate is required only for cars and motorbikes, so cycle sub-types skip this
            // check.
            if (_vehicleTypeId == "CAR" || _vehicleTypeId == "MOTORCYCLE")
            {
                if (string.IsNullOrWhiteSpace(LicencePlate))
                {
                    return TranslatorManager.GetTranslationWhiteLabel(vehicleConfig?.plateError);
                }
            }
            if (Tbs && string.IsNullOrEmpty(TbsNumber))
            {
                return TranslatorManager.GetTranslationWhiteLabel(vehicleConfig?.tbsErrorMessage);
            }
            if (Vip && string.IsNullOrEmpty(VipNumber))
            {
                return TranslatorManager.GetTranslationWhiteLabel(vehicleConfig?.vipErrorMessage);
            }
            return null;
        }

        /// <summary>
        /// Stores the vehicle on the server, then in the cached profile, and asks the lists of
        /// vehicles to reload.
        /// </summary>
        private void SaveExecute()
        {
            var error = CheckForm();
            if (error != null)
            {
                ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Warning"), error, "Ok");
                return;
            }

            CallAuthorizedService(async () =>
            {
                // An edited vehicle is saved as a new copy, so the lists set its type flags afresh.
                var vehicle = _vehicle == null ? new Vehicle() : new Vehicle(new VehicleToStore(_vehicle));
                // Worked out before ClearPage sets _vehicle to null further down, which is why the
                // connected-car check uses this local value.
                var isNewCar = _vehicle == null && _vehicleTypeId == "CAR";
                vehicle.Name = Name;
                vehicle.licencePlate = LicencePlate;
                vehicle.vin = VINCode;
                vehicle.color = Color;
                vehicle.brand = SelectedBrand;
                vehicle.model = SelectedModel;
                vehicle.vehicleTypeEntry = new VehicleType { id = _vehicleTypeId };
                vehicle.Tbs = Tbs;
                // A TBS number or partner is saved only while Tbs is on, and the same holds for
                // the VIP number below.
                vehicle.TbsNumber = Tbs ? TbsNumber : null;
                vehicle.TbsPartnerId = Tbs ? PartnerSelectedId : 0;
                vehicle.Vip = Vip;
                vehicle.VipNumber = Vip ? VipNumber : null;
                vehicle.ReferenceNumber = ReferenceNumber;

                var token = ShellViewModel.GetUserToken();
                // An id above 0 is one the server already knows, so it is edited; anything else is
                // added, and the id returned is stored.
                if (vehicle.id > 0)
                {
                    await VehiclesOperations.EditVehicle(new VehicleToStore(vehicle), token);
                }
                else
                {
                    vehicle.id = await VehiclesOperations.AddVehicle(new VehicleToStore(vehicle), token);
                    // Leaves the new id in the shared properties for other screens to read.
                    ShellViewModel.SetApplicationProperty("NewVehicleId", (int?)vehicle.id);
                }

                var profile = ShellViewModel.GetUser<LorreVikProfile>();
                if (profile != null)
                {
                    profile.Vehicles = profile.Vehicles ?? new List<VehicleToStore>();
                    // Removing by id and then adding keeps exactly one stored entry for this
                    // vehicle.
                    profile.Vehicles.RemoveAll(v => v.Id == vehicle.id);
                    profile.Vehicles.Add(new VehicleToStore(vehicle));
                    profile.VehiclesList = profile.VehiclesList ?? new List<Vehicle>();
                    // In this list an existing entry is replaced at its own position; an entry is
                    // added only when the id is not there yet.
                    var index = profile.VehiclesList.FindIndex(v => v.id == vehicle.id);
                    if (index >= 0)
                    {
                        profile.VehiclesList[index] = vehicle;
                    }
                    else
                    {
                        profile.VehiclesList.Add(vehicle);
                    }
                    // Writes the changed profile back so the cached copy matches the server.
                    ShellViewModel.SetUser(profile);
                }

                // Tells the vehicle lists to reload the next time they show.
                ShellViewModel.SetApplicationProperty("MustUpdateVehiclesList", true);
                // Runs before either way out, so the form is empty whether it goes to the dongle
                // page or through Leave.
                ClearPage();

                // A new car of a brand with the connected car goes on to link its dongle when the platform has the car
                // without one; a car added from the request goes back to it.
                if (isNewCar && !_fromAssistance && _wlsvm?.WhiteLabelSettings?.global?.options?.ConnectMyCar == true)
                {
                    var carData = await SynevelOperations.GetCarDataFromPlate(token, vehicle.licencePlate, (int)_wlsvm.WhiteLabelIdentifier);
                    // A car that is known there but has no IMEI goes on to the dongle linking
                    // page; in any other case the normal exit is taken.
                    if (carData != null && string.IsNullOrEmpty(carData.imei))
                    {
                        var navParam = new NavigationParameters();
                        navParam.Parameters.Add("CurentVehicule", vehicle);
                        navParam.Parameters.Add("SynevelCarData", carData);
                        navParam.Parameters.Add("FromRegister", _fromRegister);
                        ShellViewModel.NavigateToModulePage("DorveNo.ConnnectedCar.Views.LinkDongleSynevel, DorveNo.ConnnectedCar", false, navParam);
                        // Skips Leave, since the linking page is reached instead.
                        return;
                    }
                }
                Leave(vehicle);
            });
        }

        private void DeleteExecute()
        {
            // Only an edited vehicle can be deleted.
            if (_vehicle == null)
            {
                return;
            }

            var vehicleConfig = _wlsvm?.WhiteLabelSettings?.vehicle;
            ShellViewModel.ShowOkCancelDialog(TranslatorManager.GetTranslationWhiteLabel(vehicleConfig?.deleteTitle), TranslatorManager.GetTranslationWhiteLabel(vehicleConfig?.deleteText),
                TranslatorManager.GetTranslationWhiteLabel(vehicleConfig?.deleteYes), TranslatorManager.GetTranslationWhiteLabel(vehicleConfig?.deleteNo), () =>
            {
                // Copied while the dialog is confirmed, because ClearPage later sets _vehicle to
                // null while the async call still needs its id.
                var vehicle = _vehicle;
                CallAuthorizedService(async () =>
                {
                    await VehiclesOperations.DeleteVehicle(vehicle.id, ShellViewModel.GetUserToken());
                    var profile = ShellViewModel.GetUser<LorreVikProfile>();
                    if (profile != null)
                    {
                        // Both cached lists drop the vehicle by id, and a list that is null is
                        // skipped.
                        profile.Vehicles?.RemoveAll(v => v.Id == vehicle.id);
                        profile.VehiclesList?.RemoveAll(v => v.id == vehicle.id);
                        ShellViewModel.SetUser(profile);
                    }
                    ShellViewModel.SetApplicationProperty("MustUpdateVehiclesList", true);
                    ClearPage();
                    // Deleting always goes back one page, even when the form was opened from
                    // registration.
                    ShellViewModel.NavigateToPrevious(false);
                });
            });
        }

        private void BackExecute()
        {
            // Cancelling empties the form and leaves with no saved vehicle, so the request page
            // receives no parameters.
            ClearPage();
            Leave();
        }

        /// <summary>
        /// After the registration the member goes on to the favourite dealer when the brand has
        /// dealers, else home; from anywhere else back to the page that opened this one, and the
        /// request page gets the vehicle saved.
        /// </summary>
        private void Leave(Vehicle saved = null)
        {
            if (!_fromRegister)
            {
                NavigationParameters navParam = null;
                // Only the assistance request is sent the saved vehicle; every other caller gets
                // null parameters.
                if (_fromAssistance && saved != null)
                {
                    navParam = new NavigationParameters();
                    navParam.Parameters.Add("Vehicle", saved);
                }
                ShellViewModel.NavigateToPrevious(false, navParam);
            }
            else if (_wlsvm?.WhiteLabelSettings?.global?.options?.dealerShip == true)
            {
                var navParam = new NavigationParameters();
                navParam.Parameters.Add("IsFromRegister", true);
                ShellViewModel.NavigateToModulePage("DorveNo.FavoriteDealer.Views.MainPage, DorveNo.FavoriteDealer", false, navParam);
            }
            else
            {
                ShellViewModel.NavigateToHome();
            }
        }

        #endregion

        #region MyViewModel override

        public override async void ActionNoConnexionException()
        {
            // A lost connection gets its own message; service and unhandled errors below share the
            // same "try again" text.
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

        #endregion
    }
}
