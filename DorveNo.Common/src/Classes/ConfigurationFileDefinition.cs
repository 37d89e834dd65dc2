/*
 * Defines plain configuration classes for screens and features: user-facing texts as
 * MultiLangualText, images as Icon or Logo, colors, dates and versions as raw strings, and feature
 * switches as bools. None of the classes has logic, so every value comes from whoever fills the
 * properties, and the Newtonsoft JsonIgnore on Screen shows these types are read and written as
 * JSON. Some classes nest others: MyProfile holds MemberType, GDPR holds GDPROptin and GDPRTerms,
 * and WizardRoot holds Wizard. Lists hold repeated entries such as partners, applications, consent
 * options and icons. The Wizard namespace describes a tree of screens, and each screen carries
 * grid items and questions whose answers point to actions.
 */
using System.Collections.Generic;
using System.Runtime.Serialization.Json;

using MobileFabric.Infrastructure;
using Newtonsoft.Json;

namespace DorveNo.Common.Classes
{	
	/// <summary>
	/// Groups a link, its label and a rank held as a string; sorting by rank as text puts "10"
	/// before "9", so a numeric order needs parsing first, and _lastUpdate is likewise unparsed
	/// text.
	/// </summary>
	public class TouringService
	{
		public string _lastUpdate { get; set; }
        public MultiLangualText url { get; set; }
	    public MultiLangualText displayText { get; set; }
        public string rank { get; set; }
	}

	/// <summary>
	/// Texts shared across screens; any key absent from the JSON leaves its property null, so every
	/// reader must expect null here as in the other text classes.
	/// </summary>
	public class GeneralText
	{
		public MultiLangualText appDeactivated { get; set; }
		public MultiLangualText callsDeactivated { get; set; }
		public MultiLangualText oui { get; set; }
		public MultiLangualText non { get; set; }
	}

	/// <summary>
	/// Feature switches, all plain bool; under Newtonsoft.Json a key missing from the JSON leaves
	/// its flag false, so omitting a key turns that feature off instead of raising an error.
	/// </summary>
	public class Options
	{
		public bool appActive { get; set; }
		/// <summary>
		/// Only an on/off flag that shares its name with the ConnectMyCar class further down, which
		/// holds that feature's texts and settings.
		/// </summary>
		public bool ConnectMyCar { get; set; }
		public bool callsFromBelgium { get; set; }
		public bool callsFromAbroad { get; set; }
		public bool callIcon { get; set; }
		public bool appPage { get; set; }
		public bool dealerShip { get; set; }
		public bool addPhoto { get; set; }
		public bool escalation { get; set; }
		public bool showCar { get; set; }
		public bool showMotorbike { get; set; }
		public bool showBike { get; set; }
		public bool showTbs { get; set; }
		public bool showVip{ get; set; }
		public bool showReference{ get; set; }
		public bool call{ get; set; }
		public bool callBack{ get; set; }
		public bool callConfirm{ get; set; }
		public bool scheduleAppointment{ get; set; }
		public bool cancelMission { get; set; }
		public bool userFeedback { get; set; }
		public bool assistanceWizard { get; set; }
	}

	/// <summary>
	/// Versions kept as strings, so comparing them needs parsing into parts; compared as text,
	/// "1.10" sorts before "1.9".
	/// </summary>
	public class Versioning
	{
		public string androidLastVersion { get; set; }
		public string androidMinimumVersionRequired { get; set; }
		public string iOSLastVersion { get; set; }
		/// <summary>
		/// Spelled Minimal where the Android property says Minimum; with default Newtonsoft
		/// matching the property name is what pairs it with its JSON key, so renaming it would stop
		/// the value from loading.
		/// </summary>
		public string iOSMinimalVersionRequired { get; set; }
	}

	/// <summary>
	/// Terms texts; file is a MultiLangualText rather than a plain string, so the document
	/// reference arrives in the same shape as the labels.
	/// </summary>
	public class Terms
	{
		public MultiLangualText file { get; set; }
		public MultiLangualText labelTerms { get; set; }
		public MultiLangualText labelValidate { get; set; }
	}

	/// <summary>
	/// Holds the number-confirmation texts together with the SMS login and double-authentication
	/// pairs, so a change to any of those flows edits this one class.
	/// </summary>
	public class NumberConfirmation
	{
		public MultiLangualText title { get; set; }
		public MultiLangualText text1 { get; set; }
		public MultiLangualText text2 { get; set; }
		public MultiLangualText explain1 { get; set; }
		public MultiLangualText phoneNumberHolder { get; set; }
		public MultiLangualText buttonText { get; set; }
		public MultiLangualText newSmsText { get; set; }
		public MultiLangualText laterText { get; set; }
		public MultiLangualText codeSuccess { get; set; }
		public MultiLangualText codeFailed { get; set; }
		public MultiLangualText touringInfo { get; set; }
		public MultiLangualText confirmTouringInfo { get; set; }
		public MultiLangualText confirmationCancel { get; set; }
		public MultiLangualText confirmationOk { get; set; }
		public MultiLangualText titleDoubleAuth { get; set; }
		public MultiLangualText textDoubleAuth { get; set; }
		public MultiLangualText titleLoginSms { get; set; }
		public MultiLangualText textLoginSms { get; set; }
		public MultiLangualText userUnknown { get; set; }
		public MultiLangualText errorLoginSms { get; set; }
        public MultiLangualText numberLoginSms { get; set; }
	}

	public class PasswordForgotten
	{
		public MultiLangualText title { get; set; }
		public MultiLangualText text { get; set; }
		public MultiLangualText button { get; set; }
	}

	/// <summary>
	/// Mixes raw color strings with texts and nests MemberType; if the JSON has no memberType
	/// object, that property is null rather than an empty MemberType.
	/// </summary>
	public class MyProfile
	{
        public string backgroundColor { get; set; }
        public string textColor { get; set; }
        public string labelColor { get; set; }
        public string labelFormColor { get; set; }
        public string borderColor { get; set; }
        public string textHolderColor { get; set; }
        public MultiLangualText title { get; set; }
		public MemberType memberType { get; set; }
		public MultiLangualText firstNameHolder { get; set; }
		public MultiLangualText lastNameHolder { get; set; }
		public MultiLangualText emailHolder { get; set; }
		public MultiLangualText phoneHolder { get; set; }
		public MultiLangualText buttonPassword { get; set; }
		public MultiLangualText buttonPersonalData { get; set; }
		public MultiLangualText buttonLogout { get; set; }
		public MultiLangualText buttonValidate { get; set; }
		public MultiLangualText passwordTitle { get; set; }
		public MultiLangualText passwordLabelOld { get; set; }
		public MultiLangualText passwordLabelNew { get; set; }
		public MultiLangualText passwordExplain { get; set; }
		public MultiLangualText passwordLabelConfirm { get; set; }
		public MultiLangualText genderLabel { get; set; }
		public MultiLangualText genderMale { get; set; }
		public MultiLangualText genderFemale { get; set; }
		public MultiLangualText genderMandatoryLabel { get; set; }
		public MultiLangualText doubleAuthenticationLabel { get; set; }
		public MultiLangualText memberLabel { get; set; }
	}

    /// <summary>
    /// showMember defaults to false when absent while the four texts default to null; nothing ties
    /// the flag to whether the texts exist.
    /// </summary>
    public class MemberType
    {
        public bool showMember { get; set; }
        public MultiLangualText member { get; set; }
        public MultiLangualText company { get; set; }
        public MultiLangualText nonMember { get; set; }
        public MultiLangualText dontHaveNumber { get; set; }
    }

	/// <summary>
	/// breakdown1 to breakdown3 are three fixed slots rather than a list, so a fourth entry would
	/// need a new property.
	/// </summary>
	public class ShareBreakdown
	{
		public string _lastUpdate { get; set; }
		public string mainColor { get; set; }
		public string backgroundColor { get; set; }
		public string boxColor { get; set; }
		public string textColor { get; set; }
		public MultiLangualText title { get; set; }
		public MultiLangualText breakdown1 { get; set; }
		public MultiLangualText breakdown2 { get; set; }
		public MultiLangualText breakdown3 { get; set; }
	}

	public class SupportRequest
	{
		public string _lastUpdate { get; set; }
		public string mainColor { get; set; }
		public string backgroundColor { get; set; }
		public string textColor { get; set; }
		public string entryBackgroundColor { get; set; }
		public string entryBorderColor { get; set; }
		public string entryTextColor { get; set; }
		/// <summary>
		/// A double, so a fractional radius such as 8.5 is kept exactly as given.
		/// </summary>
		public double entryRadius { get; set; }
		public MultiLangualText title { get; set; }
		public MultiLangualText explanation { get; set; }
		public MultiLangualText textHolder { get; set; }
		public MultiLangualText buttonSend { get; set; }
		public MultiLangualText emptyField { get; set; }
		public MultiLangualText messageSent { get; set; }
		public Icon icon { get; set; }
        public string attachmentButtonColor { get; set; }
        public string attachmentButtonTextColor { get; set; }
        /// <summary>
        /// Add and Replace come as parallel text and icon pairs for the same attachment button, and
        /// both pairs must be filled for both states to show content.
        /// </summary>
        public MultiLangualText attachmentButtonTextAdd { get; set; }
        public MultiLangualText attachmentButtonTextReplace { get; set; }
        public Icon attachmentButtonIconAdd { get; set; }
        public Icon attachmentButtonIconReplace { get; set; }
	}

	/// <summary>
	/// The largest styling block: raw color strings, Icon images and texts for the search, detail,
	/// favorite and popup parts of the dealership views.
	/// </summary>
	public class Dealership
	{
		public string _lastUpdate { get; set; }
		public Icon pinIcon { get; set; }
        public Icon favoriteDealerPinIcon { get; set; }
        public MultiLangualText favoriteDealer { get; set; }
        public MultiLangualText addFavoriteDealer { get; set; }
        public MultiLangualText favoriteDealerRegistered { get; set; }
		public string searchBackgroundColor { get; set; }
		public string searchLabelColor { get; set; }
		public string searchBoxColor { get; set; }
		/// <summary>
		/// Typed as Icon despite the Color in its name, so its JSON value must have Icon's shape,
		/// not a plain color string.
		/// </summary>
		public Icon searchBoxTopColor { get; set; }
		public string searchHolderColor { get; set; }
		public string detailBackgroundColor { get; set; }
		public string detailLabelColor { get; set; }
		public string detailTitleColor { get; set; }
        public Icon detailCloseButtonIcon { get; set; }
        public Icon detailMailIcon { get; set; }
		public Icon detailPhoneIcon { get; set; }
		public Icon detailFaxIcon { get; set; }
		public Icon detailAddressIcon { get; set; }
		public Icon detailFavoriteUnselectedIcon { get; set; }
		public Icon detailFavoriteSelectedIcon { get; set; }
        /// <summary>
        /// Favorite button colors come in Unselected and Selected pairs, while one corner radius
        /// below serves both states.
        /// </summary>
        public string favoriteUnselectedButtonBackgroundColor { get; set; }
        public string favoriteSelectedButtonBackgroundColor { get; set; }
        public string favoriteUnselectedButtonBorderColor { get; set; }
        public string favoriteSelectedButtonBorderColor { get; set; }
        public string favoriteUnselectedButtonTextColor { get; set; }
        public string favoriteSelectedButtonTextColor { get; set; }
        public double favoriteButtonCornerRadius { get; set; }
		public MultiLangualText searchHolder { get; set; }
		public MultiLangualText cancelButton { get; set; }
		public string listTextColorTitle { get; set; }
		public string listTextColorAddress { get; set; }
		public Icon listIcon { get; set; }
		public Icon searchIcon { get; set; }
		public string popupBackgroundColor { get; set; }
		public string popupCancelButtonBackgroundColor { get; set; }
		public string popupOkButtonBackgroundColor { get; set; }
		public string popupCancelButtonTextColor { get; set; }
		public string popupOkButtonTextColor { get; set; }
		public string popupTextColor { get; set; }
		public string popupDealerNameTextColor { get; set; }
		public MultiLangualText popupCancelButton { get; set; }
		public MultiLangualText okButton { get; set; }
		/// <summary>
		/// The popup message comes as three separate parts rather than one text, each a fixed slot.
		/// </summary>
		public MultiLangualText popupTextPart1 { get; set; }
		public MultiLangualText popupTextPart2 { get; set; }
		public MultiLangualText popupTextPart3 { get; set; }

	}

	/// <summary>
	/// timeLimit is an int with no unit stated here; a missing key leaves it at 0.
	/// </summary>
	public class CallBackMessage
	{
		public int timeLimit { get; set; }
		public MultiLangualText title { get; set; }
		public MultiLangualText timeLabel { get; set; }
	}

    /// <summary>
    /// Groups the texts, logos and switches of the car-data feature by section, plus the list of
    /// SYNEVELApp entries; Logo is used here where most other classes use Icon.
    /// </summary>
    public class ConnectMyCar
    {
        public MultiLangualText back { get; set; }
		public MultiLangualText loginMaj { get; set; }
        public MultiLangualText enterSynevelCredentials { get; set; }
        public MultiLangualText email { get; set; }
        public MultiLangualText password { get; set; }
        public MultiLangualText current { get; set; }
        public MultiLangualText lastHour { get; set; }
        public MultiLangualText lastDay { get; set; }
        public MultiLangualText noLocationAvailable { get; set; }
        public MultiLangualText fuelLevel { get; set; }
        public MultiLangualText voltage { get; set; }
        public MultiLangualText lastIgnitionOn { get; set; }
        public MultiLangualText lastIgnitionOff { get; set; }
        public MultiLangualText rPM { get; set; }
        public MultiLangualText engineCoolantTemperature { get; set; }
        public MultiLangualText throttlePosition { get; set; }
        public MultiLangualText engineDuty { get; set; }
        public MultiLangualText intakeAirflow { get; set; }
        public MultiLangualText intakeAirTemperature { get; set; }
        public MultiLangualText intakeAirPressure { get; set; }
        public MultiLangualText malfunctionLampIndicator { get; set; }
        public MultiLangualText speed { get; set; }
        public MultiLangualText arrival { get; set; }
        public MultiLangualText at { get; set; }
        public MultiLangualText departure { get; set; }
        public MultiLangualText drivingDistance { get; set; }
        public MultiLangualText maxSpeed { get; set; }
        public MultiLangualText ErrorRetrievingData { get; set; }
        public MultiLangualText carCreation { get; set; }

        //Optins
        public Logo synevelLogo { get; set; }
        public Logo imeiLogo { get; set; }
        /// <summary>
        /// Three switches sit among the texts; each is false when its key is absent.
        /// </summary>
        public bool informUser { get; set; }
        public bool showTechnicalInfo { get; set; }
        public bool requestOptinScreen { get; set; }
        public MultiLangualText plate { get; set; }

        //DataOptin
        public MultiLangualText  enterDongle { get; set; }
        public MultiLangualText dongleExample { get; set; }
        public MultiLangualText dongleHolder { get; set; }
        public MultiLangualText confirmButton { get; set; }
        public MultiLangualText noImeiButton { get; set; }
        public MultiLangualText errorAccount { get; set; }
        public MultiLangualText errorSaveOptins { get; set; }
        public MultiLangualText errorAccountAlreadyExist { get; set; }
        public MultiLangualText explainErrorDongle { get; set; }
        public MultiLangualText errorDongle { get; set; }
        public MultiLangualText successDongle { get; set; }
        public MultiLangualText dongleInstall { get; set; }
        public MultiLangualText dongleInstallDetail { get; set; }
        public MultiLangualText dongleInstallGeneral { get; set; }
        public Logo dongleDefaultImage { get; set; }
        /// <summary>
        /// Null when the key is missing and empty when the JSON gives [], so code that loops over
        /// it must handle both.
        /// </summary>
        public List<SYNEVELApp> applications { get; set; }

        //Applications
        public MultiLangualText appAccess { get; set; }
        public MultiLangualText appLogin { get; set; }
        public MultiLangualText appProfile { get; set; }
        public MultiLangualText appCarInfo { get; set; }
        public MultiLangualText appCarDiagnostic { get; set; }
        public MultiLangualText appCarLocation { get; set; }
        public MultiLangualText appBehavior { get; set; }
        public MultiLangualText appQuestion { get; set; }
        public MultiLangualText appDescription { get; set; }
        public MultiLangualText appOptin1 { get; set; }
        public MultiLangualText appOptin2 { get; set; }
        public MultiLangualText appAccept { get; set; }
        public MultiLangualText appTermsUrl { get; set; }
        public MultiLangualText appTermsLabel { get; set; }

        //Behavior
        public MultiLangualText averageSpeed { get; set; }
        public MultiLangualText numberOfRapidAcceleration { get; set; }
        public MultiLangualText numberOfRapidDeceleration { get; set; }
        public MultiLangualText numberOfRapidSharpTurn { get; set; }
    }

    /// <summary>
    /// mandatory is an int, not a bool like displayOptinApproval, so it can hold values other than
    /// 0 and 1; this class gives them no meaning.
    /// </summary>
    public class SYNEVELApp
    {
        public bool displayOptinApproval { get; set; }
        public int mandatory { get; set; }
        public string appName { get; set; }
        public string appId { get; set; }
    }

    /// <summary>
    /// Wraps the same kind of SYNEVELApp list as ConnectMyCar.applications with one extra int,
    /// appIndentifier, whose spelling is also its JSON key.
    /// </summary>
    public class SYNEVELAppContainer
    {
        public List<SYNEVELApp> applications { get; set; }
        public int appIndentifier { get; set; }
    }

    /// <summary>
    /// ratePageUrl is a MultiLangualText, not a string, so the link comes in the same shape as the
    /// labels.
    /// </summary>
    public class UserFeedback
    {
        public MultiLangualText title { get; set; }
        public MultiLangualText message { get; set; }
        public MultiLangualText rateNow { get; set; }
        public MultiLangualText later { get; set; }
        public MultiLangualText rateScreenTitle { get; set; }
        public MultiLangualText ratePageUrl { get; set; }
    }

    /// <summary>
    /// Groups the opt-in and terms parts; either is null if its key is absent.
    /// </summary>
    public class GDPR
    {
        public GDPROptin gdprOptin { get; set; }
        public GDPRTerms gdprTerms { get; set; }
    }

    /// <summary>
    /// Exactly two consent slots, each with a checkbox text, title, string code and terms text;
    /// unlike GDPROptin's list, more consents would need new properties.
    /// </summary>
    public class GDPRTerms
    {
        public MultiLangualText checkBox1 { get; set; }
        public MultiLangualText checkBox1Title { get; set; }
        public string code1 { get; set; }
        public MultiLangualText terms1 { get; set; }
        public MultiLangualText checkBox2 { get; set; }
        public MultiLangualText checkBox2Title { get; set; }
        public string code2 { get; set; }
        public MultiLangualText terms2 { get; set; }
        public MultiLangualText explanation { get; set; }
        public MultiLangualText privacyNote { get; set; }
        public MultiLangualText privacyNoteTitle { get; set; }
        public MultiLangualText conditions { get; set; }
        public MultiLangualText conditionsTitle { get; set; }
        public MultiLangualText title { get; set; }
        public MultiLangualText validateButton { get; set; }
    }

    public class GDPROptin
    {
        /// <summary>
        /// Nullable so that a missing key (null) can be told apart from an explicit false; each
        /// reader decides what null means.
        /// </summary>
        public bool? showScreen { get; set; }
        public MultiLangualText title { get; set; }
        public MultiLangualText explanation { get; set; }
        public MultiLangualText titleRegister { get; set; }
        public MultiLangualText explanationRegister { get; set; }
        public MultiLangualText validateButton { get; set; }
        public List<GDPROption> gdprOptions { get; set; }
        /// <summary>
        /// Despite the name, entries are GDPRMailingButton, one per button.
        /// </summary>
        public List<GDPRMailingButton> gdprFunctions { get; set; }
        public Icon helpButton { get; set; }
        public MultiLangualText additionalText { get; set; }
        public MultiLangualText additionalTextTitle { get; set; }
        public MultiLangualText additionalFileLocation { get; set; }
        public MultiLangualText channelLabel { get; set; }
        public MultiLangualText channelNone { get; set; }
        public MultiLangualText channelList { get; set; }
    }

    /// <summary>
    /// One consent row; isAccepted, isChecked, isMandatory and isHelpMandatory are separate bools,
    /// each false by default, and nothing here keeps them consistent with one another.
    /// </summary>
    public class GDPROption
    {
        public MultiLangualText label { get; set; }
        public MultiLangualText title { get; set; }
        public string code { get; set; }
        public bool isAccepted { get; set; }
        public MultiLangualText errorMessage { get; set; }
        public MultiLangualText helpFileLocation { get; set; }
        public bool isChecked { get; set; }
        public bool isHelpMandatory { get; set; }
        public bool isMandatory { get; set; }
        /// <summary>
        /// profileVisible and signupVisible are independent, so an option can be flagged for
        /// either, both or neither.
        /// </summary>
        public bool profileVisible { get; set; }
        public bool signupVisible { get; set; }
    }

    /// <summary>
    /// The confirmation texts are MultiLangualText, but emailTitle, emailText and emailRecipient
    /// are single plain strings.
    /// </summary>
    public class GDPRMailingButton
    {
        public MultiLangualText buttonText { get; set; }
        public MultiLangualText confirmationCancel { get; set; }
        public MultiLangualText confirmationOk { get; set; }
        public MultiLangualText confirmationText { get; set; }
        public string emailTitle { get; set; }
        public string emailText { get; set; }
        public string emailRecipient { get; set; }
        public bool profileVisible { get; set; }
    }

	public class Appointment
	{
		public string backgroundColor { get; set; }
		public string separatorColor { get; set; }
		public string textColor { get; set; }
		public MultiLangualText title { get; set; }
	}

    /// <summary>
    /// A single int that is 0 when absent; no bound is applied here, so a negative value passes
    /// through unchanged.
    /// </summary>
    public class AgentTool
    {
        public int nbLastDossiers { get; set; }
    }

	/// <summary>
	/// Active and inactive icons plus the texts of the cancel flow, including two prefix texts.
	/// </summary>
	public class CancelMission
	{
		public Icon iconCancelActive { get; set; }
		public Icon iconCancelInactive { get; set; }
		public MultiLangualText iconCancelLabel { get; set; }
		public MultiLangualText buttonText { get; set; }
		public MultiLangualText confirmationText { get; set; }
	    public MultiLangualText confirmationOkButton { get; set; }
		public MultiLangualText confirmationErrorMessage { get; set; }
		public MultiLangualText confirmCheckBoxText { get; set; }
		public MultiLangualText explanation { get; set; }
		public MultiLangualText cancelReasonTextHolder { get; set; }
		public MultiLangualText webserviceMessagePrefix { get; set; }
        public MultiLangualText webServiceTitlePrefix { get; set; }
    }

    /// <summary>
    /// Colors and texts for picking a make and then a model; each of the two lists has its own
    /// holder and title.
    /// </summary>
    public class MakeModel
    {
        public MultiLangualText backButton { get; set; }
        public string backButtonColor { get; set; }
        public string backGroundColor { get; set; }
        public string searchBackGroundColor { get; set; }
        public string searchBorderColor { get; set; }
        public MultiLangualText searchMakeHolder { get; set; }
        public MultiLangualText searchModelHolder { get; set; }
        public string searchTextColor { get; set; }
        public string searchTextHolderColor { get; set; }
        public string separatorColor { get; set; }
        public string textColor { get; set; }
        public MultiLangualText titleMake { get; set; }
        public MultiLangualText titleModel { get; set; }
    }

    /// <summary>
    /// Selection texts plus the partner list, which is null when absent.
    /// </summary>
    public class B2b
    {
        public MultiLangualText selectOtherLabel { get; set; }
        public MultiLangualText selectPhoneTextHolder { get; set; }
        public MultiLangualText selectExplainText { get; set; }
        public MultiLangualText selectValidateButton { get; set; }
        public MultiLangualText selectTitle { get; set; }
        public MultiLangualText selectPhoneError { get; set; }
        public List<Partner> partners { get; set; }
    }

    /// <summary>
    /// Two separate identifiers, an int partnerId and a string partnerBusinessId; store links are
    /// MultiLangualText while urlScheme and packageName are plain strings.
    /// </summary>
    public class Partner
    {
        public int partnerId { get; set; }
        public string partnerBusinessId { get; set; }
        public MultiLangualText assistanceRequestTitle { get; set; }
        public MultiLangualText phoneListButtonLabel { get; set; }
        public string phoneListButtonColor { get; set; }
        public Icon mapIcon { get; set; }
        public Icon buttonIcon { get; set; }
        public Icon appIcon { get; set; }
        public MultiLangualText appLabel { get; set; }
        public MultiLangualText urlAppleStore { get; set; }
        public MultiLangualText urlGoogleStore { get; set; }
        public string urlScheme { get; set; }
        public string packageName { get; set; }
    }

    /// <summary>
    /// New and old titles each have their own background and text colors; iconType pairs message
    /// types with icons.
    /// </summary>
    public class Notification
    {
        public string newTitleBackgroundColor { get; set; }
        public string newTitleTextColor { get; set; }
        public string oldTitleBackgroundColor { get; set; }
        public string oldTitleTextColor { get; set; }
        public string messageBackgroundColor { get; set; }
        public string messageTextColor { get; set; }
        public MultiLangualText newTitle { get; set; }
        public MultiLangualText oldTitle { get; set; }
        public MultiLangualText hourAbrev { get; set; }
        public MultiLangualText dayAbrev { get; set; }
        /// <summary>
        /// A list rather than a dictionary, so nothing prevents two entries with the same
        /// messageType, and any lookup must decide which one wins.
        /// </summary>
        public List<IconType> iconType { get; set; }
    }

    public class IconType
    {
        public string messageType { get; set; }
        public Icon messageIcon { get; set; }
    }

    /// <summary>
    /// Colors and labels for a list view and its detail view.
    /// </summary>
    public class Ids
    {
        public string listBackgroundColor { get; set; }
        public string listTextColor { get; set; }
        public MultiLangualText title { get; set; }
        public MultiLangualText emptyList { get; set; }
        public MultiLangualText detailTitle { get; set; }
        public MultiLangualText labelDossier { get; set; }
        public MultiLangualText labelDate { get; set; }
        public MultiLangualText labelVehicle { get; set; }
        public MultiLangualText labelPlate { get; set; }
        public MultiLangualText labelVin { get; set; }
        public MultiLangualText labelCategory { get; set; }
        public MultiLangualText labelIncident { get; set; }
        public MultiLangualText labelODB { get; set; }
        public MultiLangualText labelIntervention { get; set; }
        public MultiLangualText labelPatrolman { get; set; }
    }

	/// <summary>
	/// startDate and endDate are raw strings that are never parsed here, so comparing them with a
	/// date needs parsing in a known format first.
	/// </summary>
	public class PromoAction
	{
		public string promoId { get; set; }
	    public string startDate { get; set; }
	    public string endDate { get; set; }
		public Icon promoGift { get; set; }
		public MultiLangualText promoText { get; set; }
		public MultiLangualText newAddressText { get; set; }
		public MultiLangualText streetHolder { get; set; }
		public MultiLangualText streetNumberHolder { get; set; }
		public MultiLangualText boxHolder { get; set; }
		public MultiLangualText zipHolder { get; set; }
		public MultiLangualText cityHolder { get; set; }
		public string promoAddressBoxColor { get; set; }
		public string promoAddressBackgroundColor { get; set; }
		public string promoAddressTextColor { get; set; }
	}

    public class FlyZen
    {
        public MultiLangualText Title { get; set; }
        public MultiLangualText Url { get; set; }
        /// <summary>
        /// Empty public parameterless constructor; Title and Url stay null until set.
        /// </summary>
        public FlyZen()
        {
        }
    }

    public class ItsMe
    {
        public MultiLangualText Error1 { get; set; }
        public MultiLangualText Error2 { get; set; }
        public MultiLangualText Error3 { get; set; }
        public MultiLangualText Url { get; set; }
        /// <summary>
        /// Empty public parameterless constructor; all four properties stay null until set.
        /// </summary>
        public ItsMe()
        {
        }
    }
}

namespace DorveNo.Common.Classes.Wizard
{
    /// <summary>
    /// Two bools and a gotoScreen string; nothing here checks gotoScreen against the name of any
    /// Screen.
    /// </summary>
    public class ActionScreen
    {
        public bool call { get; set; }
        public bool digital { get; set; }
        public string gotoScreen { get; set; }
    }

    /// <summary>
    /// radius is an int here, unlike the double radii in SupportRequest and Dealership.
    /// </summary>
    public class Answer
    {
        public MultiLangualText label { get; set; }
        public string backgroundColor { get; set; }
        public string textColor { get; set; }
        public int radius { get; set; }
        public PaviCode paviCode { get; set; }
        public ActionScreen action { get; set; }
    }

    /// <summary>
    /// Carries the same paviCode and action pair as Answer, so a grid tile and an answer hold the
    /// same kind of outcome.
    /// </summary>
    public class GridItem
    {
        public string textColor { get; set; }
        public MultiLangualText label { get; set; }
        public Icon icon { get; set; }
        public PaviCode paviCode { get; set; }
        public ActionScreen action { get; set; }
    }

    public class PaviCode
    {
        public string cause { get; set; }
        public string causeType { get; set; }
        public string causeDescription { get; set; }
    }

    /// <summary>
    /// answersAlignment is a free string, not an enum, so any value passes through.
    /// </summary>
    public class Question
    {
        public MultiLangualText label { get; set; }
        public string answersAlignment { get; set; }
        public List<Answer> answers { get; set; }
    }

    /// <summary>
    /// A screen can carry a grid, questions or both; each list is null when its key is absent.
    /// </summary>
    public class Screen
    {
        public string name { get; set; }
        public MultiLangualText title { get; set; }
        public string backgroundColor { get; set; }
        public bool box { get; set; }
        public MultiLangualText boxLabel { get; set; }
        public List<GridItem> grid { get; set; }
        public Icon image { get; set; }
        public List<Question> questions { get; set; }

        /// <summary>
        /// JsonIgnore makes Newtonsoft.Json skip this property both when reading and when writing,
        /// so it is only ever set by code and never appears in the wizard JSON.
        /// </summary>
        [JsonIgnore]
        public string AssistanceTitle { get; set; }
    }

    /// <summary>
    /// startScreen is a string that is not checked here against the names in screens.
    /// </summary>
    public class Wizard
    {
        public string startScreen { get; set; }
        public List<Screen> screens { get; set; }
        public bool digitalForDoubleLocalization { get; set; }
        /// <summary>
        /// An int that is 0 when absent; its unit is not stated here.
        /// </summary>
        public int digitalDoubleLocalizationTolerance { get; set; }
        public bool digitalBelgium { get; set; }
        public bool digitalAbroad { get; set; }
        public bool digitalCar { get; set; }
        public bool digitalBike { get; set; }
        public bool digitalMotorBike { get; set; }
        public bool digitalDeafMute { get; set; }
    }

    /// <summary>
    /// Matches a JSON document whose top level has a single wizard key.
    /// </summary>
    public class WizardRoot
    {
        public Wizard wizard { get; set; }
    }
}
