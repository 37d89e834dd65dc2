/*
 * Backs the call page. The constructor builds a single list of call buttons: first the configured
 * white-label phone entries, then the first dealer flagged as favourite when the dealership option
 * is on, then one partner button chosen through the user's first vehicle that carries a partner
 * id. A button press runs CallCommandExecute, which either dials at once or, for a smartcall entry
 * with a user profile, first posts a geolocated assistance request inside CallAuthorizedService
 * and then dials. Call opens a tel: URI and tracks the event. The token, locations, address and
 * favourite dealer read in the constructor are reused at call time.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DorveNo.Common.Classes;
using DorveNo.Common.Converters;
using DorveNo.Common.Interfaces;
using DorveNo.Common.Services;
using DorveNo.DataTransferObjects.DTO;
using DorveNo.Operations.Assistance;
using MobileFabric.Infrastructure.Classes;
using MobileFabric.Infrastructure.Interfaces;
using Microsoft.Practices.Unity;
using System.Windows.Input;
using Xamarin.Forms;
using MobileFabric.Communication.Classes;

namespace DorveNo.Call.ViewModels
{
    public class MainPageViewModel : MyViewModel, INavigated
    {
        #region [Properties]
        /// <summary>
        /// Starts as an empty collection and is replaced as a whole once, at the end of the
        /// constructor, through the Phones setter; this class never adds items to it afterwards.
        /// </summary>
        ObservableCollection<ContactCustom> _phones = new ObservableCollection<ContactCustom>();
        public ObservableCollection<ContactCustom> Phones
        {
            get { return _phones; }
            set { SetField(ref _phones, value, nameof(Phones)); }
        }

        /// <summary>
        /// Each read of the getter builds a fresh command; its parameter is typed as Contact, whose
        /// phoneNumber and smartcall fields CallCommandExecute reads.
        /// </summary>
        public ICommand CallCommand
        {
            get { return new Command<Contact>(CallCommandExecute); }
        }
        public ICommand BackCommand
        {
            get { return new Command(BackExecute); }
        }

        /// <summary>
        /// These values are captured once in the constructor from application properties and never
        /// refreshed here, so anything changed after this view model is built is not seen when a
        /// call is made.
        /// </summary>
        private string _token;
        private Location _location;
        private Location _realLocation;
        private string _address;
        /// <summary>
        /// Set only when the dealership option is on and a dealer is flagged as favourite; it adds
        /// a button in the constructor and is later sent as the dealer of a smart call request.
        /// </summary>
        private Dealer _favDealer;

        #endregion

        #region [Constructor]

        public MainPageViewModel(IUnityContainer container, IShellViewModel shellViewModel) : base(container, shellViewModel)
        {
            // The shell is read through the white-label settings interface; the phone list, button
            // colours, options and partner list all come from these settings.
            var whiteLabelService = this.ShellViewModel as IWhiteLabelSettings;

            _token = ShellViewModel.GetApplicationProperty("Token") as string;
            _location = ShellViewModel.GetApplicationProperty("SMCurrentLocation") as Location;
            _realLocation = ShellViewModel.GetApplicationProperty("SMRealLocation") as Location;
            _address = ShellViewModel.GetApplicationProperty("SMCurrentAddress") as string;

            // Configured phone entries come first, in their configured order, each copied into a
            // ContactCustom with the primary button colours, centred and at font size 14.
            List<DorveNo.Common.Classes.Contact> phoneNumbersList = whiteLabelService.WhiteLabelSettings.contact.phones;
            List<ContactCustom> phones = new List<ContactCustom>();
            // A null list just yields no configured buttons; the dealer and partner buttons below
            // are still considered.
            if (phoneNumbersList != null)
            {
                foreach (var p in phoneNumbersList)
                {
                    ContactCustom phone = new ContactCustom()
                    {
                        label = p.label,
                        phoneNumber = p.phoneNumber,
                        smartcall = p.smartcall,
                        _lastUpdate = p._lastUpdate,
                        BackgroundColor = whiteLabelService.WhiteLabelSettings.global.primaryButton.backgroundColor,
                        TextColor = whiteLabelService.WhiteLabelSettings.global.primaryButton.textColor,
                        HorizontalOption = LayoutOptions.Center,
                        FontSize = 14
                    };

                    phones.Add(phone);
                }
            }

            // The dealer button needs both the dealership option and a Dealers property; the value
            // is read with as, so anything other than a List<Dealer> counts as no dealers.
            if (whiteLabelService.WhiteLabelSettings.global.options.dealerShip &&
                ShellViewModel.ApplicationProperties.ContainsKey("Dealers"))
            {
                List<Dealer> dealers = ShellViewModel.GetApplicationProperty("Dealers") as List<Dealer>;
                if (dealers != null && dealers.Count > 0)
                {
                    // Only the first dealer flagged as favourite is used; if none is flagged no
                    // button is added and _favDealer stays null.
                    _favDealer = dealers.FirstOrDefault(o => o.isFavoriteDealer);

                    if (_favDealer != null)
                    {
                        // The dealer name in upper case and its phone number fill all three
                        // languages alike; smartcall is left at its default of false, so this
                        // button always dials directly without an assistance request.
                        phones.Add(
                            new ContactCustom()
                            {
                                label = new DorveNo.Common.Classes.MultiLangualText()
                                {
                                    fr = _favDealer.DealerName.ToUpper(),
                                    nl = _favDealer.DealerName.ToUpper(),
                                    en = _favDealer.DealerName.ToUpper()
                                },
                                phoneNumber = new DorveNo.Common.Classes.MultiLangualText()
                                {
                                    fr = _favDealer.PhoneNumber,
                                    nl = _favDealer.PhoneNumber,
                                    en = _favDealer.PhoneNumber
                                },
                                BackgroundColor = whiteLabelService.WhiteLabelSettings.global.primaryButton.backgroundColor,
                                TextColor = whiteLabelService.WhiteLabelSettings.global.primaryButton.textColor,
                                HorizontalOption = LayoutOptions.Center,
                                FontSize = 14
                            }
                        );
                    }
                }
            }

            // A partner button is only added when the settings list b2b partners and the user
            // profile has a vehicle list.
            if (whiteLabelService != null && (whiteLabelService.WhiteLabelSettings.b2b != null) && (whiteLabelService.WhiteLabelSettings.b2b.partners != null) && (whiteLabelService.WhiteLabelSettings.b2b.partners != null))
            {
                LorreVikProfile user = ShellViewModel.GetUser<DorveNo.DataTransferObjects.DTO.LorreVikProfile>();
                if (user != null && user.VehiclesList != null)
                {
                    // The first vehicle with a nonzero partner id picks the partner: for vehicles
                    // with ids 0, 7 and 3, partner 7 is looked up, and if no configured partner
                    // has id 7 no button is added.
                    Vehicle firstPartnerVehicle = user.VehiclesList.FirstOrDefault(x => x.TbsPartnerId != 0);
                    if (firstPartnerVehicle != null)
                    {
                        int partnerId = firstPartnerVehicle.TbsPartnerId;
                        DorveNo.Common.Classes.Partner partner = whiteLabelService.WhiteLabelSettings.b2b.partners.FirstOrDefault(p => p.partnerId == partnerId);
                        if (partner != null)
                        {
                            IDisplay display = Xamarin.Forms.DependencyService.Get<DorveNo.Common.Services.IDisplay>();
                            // Its phoneNumber holds the partner business id in all three
                            // languages, so that value is what gets dialled; it uses the partner's
                            // colour and map icon, is aligned to the end, and starts with offsets
                            // -25 and 15 at font size 12.
                            ContactCustom roadSideAssistanceButton = new ContactCustom()
                            {
                                label = new DorveNo.Common.Classes.MultiLangualText()
                                {
                                    fr = partner.phoneListButtonLabel.fr.ToUpper(),
                                    nl = partner.phoneListButtonLabel.nl.ToUpper(),
                                    en = partner.phoneListButtonLabel.en.ToUpper()
                                },
                                phoneNumber = new DorveNo.Common.Classes.MultiLangualText()
                                {
                                    fr = partner.partnerBusinessId,
                                    nl = partner.partnerBusinessId,
                                    en = partner.partnerBusinessId
                                },
                                BackgroundColor = partner.phoneListButtonColor,
                                TextColor = whiteLabelService.WhiteLabelSettings.global.primaryButton.textColor,
                                HorizontalOption = LayoutOptions.End,
                                TranslationX = -25,
                                TranslationXImg = 15,
                                Logo = partner.mapIcon,
                                IsPartner = true,
                                FontSize = 12
                            };
                            // Offsets are tuned per platform: on iOS, unless the display reports
                            // isIPhone4 or isIPhone5, they become -35 and 23 with font 14; Android
                            // gets -40 and 30 and keeps font 12; other platforms keep the
                            // defaults.
                            if (Xamarin.Forms.Device.OS == TargetPlatform.iOS)
                            {
                                if ((display.isIPhone4 == false) && (display.isIPhone5 == false))
                                {
                                    roadSideAssistanceButton.TranslationXImg = 23;
                                    roadSideAssistanceButton.TranslationX = -35;
                                    roadSideAssistanceButton.FontSize = 14;
                                }
                            }
                            else if (Xamarin.Forms.Device.OS == TargetPlatform.Android)
                            {
                                roadSideAssistanceButton.TranslationXImg = 30;
                                roadSideAssistanceButton.TranslationX = -40;
                            }

                            phones.Add(roadSideAssistanceButton);
                        }
                    }
                }
            }

            // The collection is assigned once, so the order on screen is configured phones, then
            // the favourite dealer, then the partner button.
            this.Phones = new ObservableCollection<ContactCustom>(
                phones
            );
        }

        /// <summary>
        /// Handles a tapped entry; the multilingual phoneNumber is turned into one string by the
        /// converter, and the same Call is reached on both paths.
        /// </summary>
        private void CallCommandExecute(Contact phone)
        {
            var converter = new IWhiteLabelMultiLanguageToStringConverter();

            string information = DorveNo.Common.Classes.TranslatorManager.GetTranslation("information");
            string callMessagePopup = DorveNo.Common.Classes.TranslatorManager.GetTranslation("callMessagePopup");
            string callTouring = DorveNo.Common.Classes.TranslatorManager.GetTranslation("callTouring");
            string cancel = DorveNo.Common.Classes.TranslatorManager.GetTranslation("Cancel");

            // A smart call needs both the entry's smartcall flag and a user profile; without
            // either, the number is dialled at once and no request is sent.
            LorreVikProfile profile = ShellViewModel.GetUser<LorreVikProfile>();
            if (phone.smartcall && profile != null)
            {
                // The request is built and posted inside CallAuthorizedService; dialling comes
                // only after PostAssistance has returned and its result has been stored.
                this.CallAuthorizedService(async () =>
                {
                    Customer customer = profile != null ? new Customer(profile) : null;
                    Vehicle veh = null;
                    // The selected vehicle is looked up by id; if the property is missing or no
                    // vehicle matches, veh stays null, and businessId and productGroup then stay
                    // empty.
                    if (ShellViewModel.ApplicationProperties.ContainsKey("SelectedVehicleId"))
                    {
                        int index = (int)ShellViewModel.GetApplicationProperty("SelectedVehicleId");
                        veh = profile.VehiclesList.FirstOrDefault(o => o.id == index);
                    }

                    string callContext = string.Empty;

                    // With no stored location, GetCountry is not called and the Belgium settings
                    // apply below.
                    bool outOfbelgium = false;
                    if (_location != null)
                    {
                        // GetCountry returns true in Belgium; outside it the context is ABROAD,
                        // and outOfbelgium feeds the branches below.
                        var result = await AssistanceOperations.GetCountry(_location.lat.ToString(), _location.lng.ToString());
                        outOfbelgium = !result;
                        if (outOfbelgium)
                        {
                            callContext = "ABROAD";
                        }
                    }
                    string businessId = string.Empty;
                    string productGroup = string.Empty;

                    // Picks businessId and productGroup from the vehicle: a Tbs vehicle uses its
                    // own TbsNumber when that is non-empty, else the configured Tbs business id,
                    // with product group 910 for a bicycle or the configured Tbs group otherwise.
                    // For example, a non-Tbs car with a location outside Belgium gets
                    // businessIdAbroad and productGroupAbroad.
                    if (veh != null)
                    {
                        if (veh.Tbs)
                        {
                            businessId = !string.IsNullOrEmpty(veh.TbsNumber) ? veh.TbsNumber : (ShellViewModel as IWhiteLabelSettings).WhiteLabelSettings.global.application.businessIdTbs;
                            if (veh.IsBicycle)
                                productGroup = "910";
                            else
                                productGroup = (ShellViewModel as IWhiteLabelSettings).WhiteLabelSettings.global.application.productGroupTbs;
                        }
                        else
                        {
                            // A non-Tbs bicycle gets product group 028 and keeps an empty
                            // businessId, wherever it is.
                            if (veh.IsBicycle)
                                productGroup = "028";
                            else if (outOfbelgium)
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

                    // The dealer sent with the request is the favourite dealer captured in the
                    // constructor, reduced to its name and postal address; it stays null when
                    // there is no favourite.
                    SmartCallDealer dealer = null;
                    if (_favDealer != null)
                    {
                        if (_favDealer != null)
                        {
                            dealer = new SmartCallDealer()
                            {
                                name = _favDealer.DealerName,
                                address = new PostalAddress()
                                {
                                    city = _favDealer.City,
                                    street = _favDealer.Street,
                                    zipCode = _favDealer.PostalCode
                                }
                            };
                        }
                    }

                    // The request carries the stored and real locations, the current address as
                    // additional location information, the profile's first phone number, a fixed
                    // occupant count of 1, the configured origin and app guid, and the vehicle's
                    // reference number when a vehicle is selected.
                    CallProspectGeoLocalized callInfo = new CallProspectGeoLocalized()
                    {
                        location = this._location,
                        origin = (ShellViewModel as IWhiteLabelSettings).WhiteLabelSettings.global.application.origin,
                        realLocation = this._realLocation,
                        remark = string.Empty,
                        vehicle = veh,
                        prospect = customer,
                        synevelUuid = profile?.SynevelUuid,
                        callContext = callContext,
                        numberOfOccupants = 1,
                        phoneNumber = profile?.Phones?.FirstOrDefault(),
                        dealer = dealer,
                        additionalLocationInformation = this._address,
                        businessId = businessId,
                        productGroup = productGroup,
                        reference = veh?.ReferenceNumber,
                        appGuid = (ShellViewModel as IWhiteLabelSettings).WhiteLabelSettings.global.application.appGuid
                    };

                    // The token read in the constructor is passed along with the request.
                    var temp = await AssistanceOperations.PostAssistance(callInfo, this._token);
                    // The value returned by the post is kept under the SmartCallId application
                    // property.
                    ShellViewModel.SetApplicationProperty("SmartCallId", temp);

                    Call(converter.Convert(phone.phoneNumber, null, null, null).ToString());

                });
            }
            else
            {
                Call(converter.Convert(phone.phoneNumber, null, null, null).ToString());
            }
        }

        /// <summary>
        /// Dials by opening a tel: URI, for example number 123 becomes tel:123. The analytics event
        /// is tracked only after the URI opened without throwing; any exception, including one from
        /// building the Uri, shows the translated ImpossibleCall warning instead.
        /// </summary>
        private void Call(string number)
        {
            var uri = "tel:" + number;
            try
            {
                Device.OpenUri(new Uri(uri));
                DependencyService.Get<IGoogleAnalyticsService>().TrackEvent("Contact", "Call", number, "TrackContactCallNumber", 1);
            }
            catch (System.Exception e)
            {
                string warningTitle = DorveNo.Common.Classes.TranslatorManager.GetTranslation("Warning");
                string errorMessage = DorveNo.Common.Classes.TranslatorManager.GetTranslation("ImpossibleCall");
                ShellViewModel.ShowMessage(warningTitle, errorMessage, "Ok");

            }
        }

        #endregion

        /// <summary>
        /// Goes back through the shell's navigation history rather than to a fixed page.
        /// </summary>
        private void BackExecute()
        {
            ShellViewModel.NavigateToPrevious();
        }

        /// <summary>
        /// Nothing to load here, since all data is gathered in the constructor.
        /// </summary>
        public override void LoadData(NavigationParameters navigationParameters)
        {
        }

        /// <summary>
        /// Clears the incoming navigation parameters on arrival; this view model reads none of
        /// them.
        /// </summary>
        public void NavigatedTo(NavigationParameters navigationParameters)
        {
            navigationParameters.Parameters.Clear();
        }

        public void NavigatedFrom()
        {

        }

        /// <summary>
        /// Lack of a connection gets a Warning title and a no-connection message, while the service
        /// and unhandled exception overrides below share the Information and ErrorTryAgain texts
        /// and ignore the exception details.
        /// </summary>
        public override async void ActionNoConnexionException()
        {
            string warningTitle = DorveNo.Common.Classes.TranslatorManager.GetTranslation("Warning");
            string errorMessage = DorveNo.Common.Classes.TranslatorManager.GetTranslation("NoInternetConnectionMessage");
            await ShellViewModel.ShowMessage(warningTitle, errorMessage, "Ok");
        }

        public override async void ActionServiceException(ServiceException ex)
        {
            string errorTitle = DorveNo.Common.Classes.TranslatorManager.GetTranslation("Information");
            string errorMessage = DorveNo.Common.Classes.TranslatorManager.GetTranslation("ErrorTryAgain");
            await ShellViewModel.ShowMessage(errorTitle, errorMessage, "Ok");
        }

        public override async void ActionUnHandledException(Exception ex)
        {
            string errorTitle = DorveNo.Common.Classes.TranslatorManager.GetTranslation("Information");
            string errorMessage = DorveNo.Common.Classes.TranslatorManager.GetTranslation("ErrorTryAgain");
            await ShellViewModel.ShowMessage(errorTitle, errorMessage, "Ok");
        }
    }
}
