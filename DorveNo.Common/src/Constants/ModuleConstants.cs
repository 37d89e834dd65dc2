/*
 * Shared constants, mostly string keys, together with service base URLs, notification templates,
 * validation patterns and a few numeric limits. Because they are const, their values are copied
 * into every calling assembly at compile time, so changing one requires rebuilding the callers.
 * Any value saved under the old key text is no longer found under the new one.
 * TranslatorManager.ChangeLanguage stores the language under SettingsLanguageKey.
 */
using Xamarin.Forms;

namespace DorveNo.Common.Constants
{
    public class ModuleConstants
    {
        public const string SettingsLanguageKey = "SettingsLanguage";

        public const string ChoosenLanguageKey = "ChoosenLanguage";
        public const string NotificationTokenKey = "key_NotificationToken";

        /// <summary>
        /// BearerKey and BasicKey are the standard HTTP authorization scheme names; an
        /// Authorization header is formed as the scheme, one space, then the credentials.
        /// </summary>
        public const string BearerKey = "Bearer";

        public const string BasicKey = "Basic";

        public const string Token = "Token";

        public const string IdentityTokenKey = "IdentityTokenKey";

        public const string SynevelTokenKey = "SynevelToken";

        public const string MapCenterKey = "MapCenter";

        public const string ToLoad = "ToLoad";

        public const string NeedToBeLoggedIn = "NeedToBeLoggedIn";

        public const string ImageSelected = "ImageSelected";

        public const string ImageNotSelected = "ImageNotSelected";

        public const string Order = "Order";

        public const string VehicleNameKey = "VehicleName";

        public const string VehicleKey = "Vehicle";

        public const string AddressKey = "Address";

        /// <summary>
        /// Lowercase "cidDos", unlike most keys here; matching keys by string equality is
        /// case-sensitive.
        /// </summary>
        public const string CidDosKey = "cidDos";

        public const string PositionKey = "Position";

        public const string PhoneNumberKey = "PhoneNumber";

        public const string CustomerKey = "Customer";

        public const string LorreVikProfileKey = "LorreVikProfile";

        public const string DeafMuteKey = "IsDeafMute";

        public const string LoggedInKey = "IsLoggedIn";

        public const string SmartCallIdKey = "SmartCallId";

        public const string EventLabelsKey = "EventLabelsKey";

        public const string PatrolNumberKey = "PatrolNumber";

        public const string PatrolDateKey = "PatrolDate";

        public const string PatrolDateRefreshKey = "PatrolDateRefresh";

        public const string IsTesterKey = "IsTester";

        public const string IsTTActiveKey = "IsTTActive";

        public const string EmailKey = "Email";

        public const string InsuranceBestFitKey = "InsuranceBestFit";

        public const string InsuranceNameKey = "InsuranceName";

        public const string InsuranceKey = "Insurance";

        public const string PromoInsuranceCodeKey = "PromoInsuranceCode";

        public const string PromoInsurancePercentageKey = "PromoInsurancePercentage";

        public const string ReportKey = "Report";

        public const string IdKey = "Id";

        public const string FromNotifKey = "FromNotif";

        public const string FromSynevelLoginKey = "FromSynevelLogin";

        public const string FromSynevelDashboardKey = "FromSynevelDashboard";

        public const string FromSynevelLogsKey = "FromSynevelLogs";

        public const string WebLinkKey = "WebLink";

        public const string TripStartsSoonKey = "TripStartsSoon";

        /// <summary>
        /// IsTutorialKey and TutorielHomePageAlreadyDisplay both hold "Tutorial", and
        /// IsTutorial1Key and TutorielTripAlreadyDisplay both hold "Tutorial1", so each pair reads
        /// and writes one shared entry.
        /// </summary>
        public const string IsTutorialKey = "Tutorial";

        public const string IsTutorial1Key = "Tutorial1";

        /// <summary>
        /// Several constants, like this one, have a value that differs from the member name (here
        /// an added "Key" suffix); stored data is addressed by the value, not the name.
        /// </summary>
        public const string IsFirstLaunch = "IsFirstLaunchKey";

        public const string BackToTTKey = "BackToTT";

        public const string UpdateProfileKey = "UpdateProfile";

        public const string LanguageServices = "LanguageServices";

        public const string TouringClaimsKey = "TouringClaims";

        public const string IsAbroadKey = "IsAbroad";

        public const string MustUpdateVehiclesListKey = "MustUpdateVehiclesList";

        public const string FromPhoneNumberCheckKey = "FromPhoneNumberCheck";

        public const string SelectedVehicleIdKey = "SelectedVehicleId";

        public const string NewVehicleIdKey = "NewVehicleId";

        public const string LogTypeKey = "LogType";

        public const string DeviceIdKey = "DeviceId";

        public const string AssistanceMediasKey = "AssistanceMedias";

        public const string AssistanceMediasListKey = "AssistanceMediasList";

        public const string DongleImeiKey = "DongleImei";

        public const string SyneVelEmailKey = "SyneVelEmail";

        public const string SyneVelPasswordKey = "SyneVelPassword";

        public const string SyneVelSaltKey = "SyneVelSalt";

        public const string IsDigitalIntake = "IsDigitalIntakeKey";

        public const string PaviCode = "PaviCodeKey";

        public const string PaviCodeStr = "PaviCodeStrKey";

        public const string WizardAssist = "WizardAssistKey";

        public const string AssistanceTitle = "AssistanceTitleKey";

        public const string SelectedVehiculePartnerId = "SelectedVehiculePartnerNumberKey";

        public const string SmartCallSaving = "SmartCallSavingKey";

        public const string SMCurrentLocationKey = "SMCurrentLocation";

        public const string SMCurrentAddressKey = "SMCurrentAddress";

        public const string SMRealLocationKey = "SMRealLocation";

        public const string Picture = "Picture";

        public const string Video = "Video";

        public const string SkinKey = "Skin";

        public const string DealersKey = "Dealers";

        public const string IsFromRegisterKey = "IsFromRegister";

        public const string FeedbackAlreadyAskedKey = "FeedbackAlreadyAsked";

        public const string ETAKey = "ETA";

        public const string FirstEventDateKey = "FirstEventDate";

        public const string GDPROptionsKey = "GDPROptions";

        public const string ValidatingGDPROptionKey = "ValidatingGDPROption";

        public const string SelectedAppointmentKey = "SelectedAppointment";

        public const string PreUserGuid = "PreUserGuidKey";

        public const string ConsentAcceptedStep = "ConsentStepKey";

        public const string PhoneNumberVerifiedStep = "PhoneNumberVerifiedStepKey";

        public const string CancelBeforeSavingStep = "CancelBeforeSavingStepKey";

        public const string ProfileCreatedStep = "ProfileCreatedStepKey";

        public const string VehiculeAddedStep = "VehiculeAddedKey";

        public const string EventAlreadyAdded = "EventAlreadyadded";

        public const int TimoutHttpClient = 35;

        public const string InfoProspectKey = "InfoProspect";

        /// <summary>
        /// Key for api Version in app setting
        /// </summary>
        public const string ServiceVersion = "2.0";

        /// <summary>
        /// Static fields rather than const, so they can be reassigned at run time and are read
        /// afresh on each access instead of being compiled into callers.
        /// </summary>
        public static double TouringLat = 50.845148;
        public static double TouringLon = 4.371024;

        /// <summary>
        /// WebView width limit to be considered small
        /// </summary>
        public const int SmallDeviceWidth = 374;

        public const string ClientSecret = "";

        /// <summary>
        /// Each base URL here ends with a slash. With System.Uri, a relative path such as "items"
        /// keeps the base path, while "/items" replaces it; so against the base below, a leading
        /// slash would drop its "v2/" segment.
        /// </summary>
        public const string UrlBackend = "https://backend.example/";

        public const string UrlTouring = "https://mediation.example/v2/";

        public const string UrlMuleSoft = "https://api.example/";
        public const string Client = "_p_";
        public const string EnvMulesoft = "_p_";

        public const int TimerMinute = 1;
        public const int TimerSecond = 0;
        public const string GoogleProdKey = "YOUR_GOOGLE_API_KEY";

        public const string GoogleLocationKey = "YOUR_GOOGLE_LOCATION_API_KEY";

        public const string UrlSynevel = "https://api.connectmy.car/";

        public const string NoReportsHozint = "NoReportsHozintKey";

        public const string ReportsHozint = "ReportsHozintKey";

        public const string CategoriesHozint = "CategoriesHozintKey";

        public const string NotificationsReport = "Notifications";

        public const string MapIsReadyTrip = "MapIsReadyTripKey";

        public const string CurrentLatitude = "CurrentLatitudeKey";

        public const string CurrentLongitude = "CurrentLongitudeKey";

        public const string TripsKey = "Trips";

        public const string Countries = "Countries";

        public const string InfosPage = "InfosPage";

        public const string Guides = "Guides";

        public const string MapIsReady = "MapIsReadyKey";

        public const string TravelDocumentList = "TravelDocumentListKey";

        public const string NoDataRefreshNeededKey = "NoDataRefreshNeeded";

        public const string HasAcceptHozintReports = "HasAcceptHozintReports";

        public const string TutorielHomePageAlreadyDisplay = "Tutorial";

        public const string TutorielTripAlreadyDisplay = "Tutorial1";

        public const string MustCallHozintWebServicesOnResume = "MustCallHozintWebServicesOnResume";

        public const string TripSpanView = "TripSpanViewKey";

        public const string AccomodationView = "AccomodationViewKey";

        public const string EditAccomodationView = "EditAccomodationViewKey";

        public const string EditTransportView = "EditTransportViewKey";

        public const string ListTransportView = "ListTransportViewKey";

        public const string ListAccomodationView = "ListAccomodationViewKey";

        public const string MergeTripReports = "MergeTripReportsKey";

        public const string BoardingCode = "BoardingCodeKey";

        /// <summary>
        /// Anchored by \A and \Z, where \Z also accepts one trailing newline. The pattern is a
        /// local part of dot-separated runs of letters, digits and the listed symbols, then @, then
        /// dot-terminated domain labels and a final label. Labels may contain hyphens but cannot
        /// start or end with one. Only lowercase letters are listed, so uppercase input matches
        /// only with RegexOptions.IgnoreCase. A local part "a..b" fails because each dot must be
        /// followed by an allowed character, and a domain without a dot fails.
        /// </summary>
        public const string RegexEmail = @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z";
        /// <summary>
        /// Matches a whole string of one or more Latin letters, the listed accented letters,
        /// spaces, commas, periods, apostrophes and hyphens; "Ab-cd e'f" matches, while any digit
        /// or an empty string fails.
        /// </summary>
        public const string RegexName = @"^[a-zA-ZàáâäãåąčćęèéêëėįìíîïłńòóôöõøùúûüųūÿýżźñçčšžÀÁÂÄÃÅĄĆČĖĘÈÉÊËÌÍÎÏĮŁŃÒÓÔÖÕØÙÚÛÜŲŪŸÝŻŹÑßÇŒÆČŠŽ∂ð ,.'-]+$";

        public const long FreeMemoryLimit = 2500000;
        public const long MinAndroidVersionForScans = 21;

        public const string AppGroupId = "YOUR_APP_GROUP_ID";
        /// <summary>
        /// ScanWidht by ScanHeight is 1920 × 1080, a 16:9 landscape size; change both together to
        /// keep that ratio.
        /// </summary>
        public const int ScanWidht = 1920;
        public const int ScanHeight = 1080;
        public const string WhiteLabelLastUpdate = "WhiteLabelLastUpdateKey";
        public const string CurrentLocation = "CurrentLocationKey";
        /// <summary>
        /// Same text as the key MyViewModel.CheckValidity uses to read the onboarding module's
        /// start page type from its settings dictionary.
        /// </summary>
        public const string TertiaryStartPage = "TertiaryStartPage";
        public const string FourthStartPage = "FourthStartPage";
        public const string IsFirstLaunchAddVehicle = "IsFirstLaunchAddVehicle";

        /// <summary>
        /// Semicolon-separated Endpoint, SharedAccessKeyName and SharedAccessKey pairs, used with
        /// NotificationHubName to identify the hub.
        /// </summary>
        public const string ListenConnectionString = "Endpoint=sb://notificationhub.example/;SharedAccessKeyName=DefaultListenSharedAccessSignature;SharedAccessKey=YOUR_SHARED_ACCESS_KEY";
        public const string NotificationHubName = "AssistNotificationHub";

        /// <summary>
        /// Placeholders in $(name) form for message, title, itemType and id match the four
        /// NotificationParameters fields; the escaped quotes make the text valid JSON once the
        /// values are substituted.
        /// </summary>
        public const string TemplateiOS = "{\"aps\":{\"alert\":\"$(message)\", \"title\":\"$(title)\",\"itemType\":\"$(itemType)\",\"id\":\"$(id)\"}}";
        public const string TemplateName = "template_ios";

        /// <summary>
        /// The Android template carries only message and title, so itemType and id are delivered
        /// through the iOS template alone.
        /// </summary>
        public const string TemplateAndroid = "{\"data\":{\"message\":\"$(message)\",\"title\":\"$(title)\"}}";
        public const string TemplateAndroidName = "template_android";
        /// <summary>
        /// Four keys paired with the notification fields: title, message, item type and id.
        /// </summary>
        public const string NotificationTitle = "NotificationTitle";
        public const string NotificationMessage = "NotificationMessage";
        public const string NotificationItemType = "NotificationItemType";
        public const string NotificationId = "NotificationId";

        public const string NotificationHistory = "NotificationHistoryKey";

        public const string VINCode = "VINCode";

        public const string LicensePlate = "LicensePlate";

        public const string Claims = "ClaimsKey";

        public const string MemberInfo = "MemberInfoKey";

        public const string LastNameInfo = "LastNameInfoKey";

        public const string FirstNameInfo = "FirstNameInfoKey";

        public const string EmailInfo = "EmailInfoKey";

        public const string MustValidateMemberNumber = "MustValidateMemberNumber";
    }
}
