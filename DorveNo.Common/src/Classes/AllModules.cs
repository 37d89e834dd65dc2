/*
 * Declares plain property classes that together describe the app's white-label configuration,
 * grouped by screen: home map, landing pages, shared styling, login, registration, vehicle setup,
 * assistance, track and trace, contacts, partner apps and the services menu. Global is the root
 * for shared styling and nests MainApplication, text formats, buttons, bars and input styles. The
 * per-screen classes such as VehicleConfig and Assistance nest the small button and checkbox
 * classes declared beside them. Most user-facing text is a MultiLangualText with French, Dutch and
 * English variants, colours are kept as strings, and pictures use Icon or a class with the same
 * five string members. The classes hold no logic; App's JsonIgnore attributes show Newtonsoft.Json
 * is used with them.
 */
using MobileFabric.UI;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using DorveNo.DataTransferObjects.DTO;

namespace DorveNo.Common.Classes
{
	#region Customer Class

	/// <summary>
	/// Home map settings: bar and pin colours, the labels of the assistance, advices and
	/// track-and-trace buttons, the three parts of the no-vehicle message, and one Icon per vehicle
	/// kind (car, motorbike, bike) plus left and right icons.
	/// </summary>
	public class HomePageMap
	{
		public string bottomBarColor { get; set; }
		public string bottomBarTextColor { get; set; }
		public string pinColor { get; set; }
		public string pinTextColor { get; set; }
		public MultiLangualText buttonAssistance { get; set; }
		public MultiLangualText buttonAdvices { get; set; }
		public MultiLangualText buttonTrackAndTrace { get; set; }
		/// <summary>
		/// These three start with a capital unlike their neighbours; Newtonsoft.Json matches member
		/// names case-insensitively by default when reading, so the casing alone does not keep them
		/// from being filled.
		/// </summary>
		public MultiLangualText NoVehicleTitle { get; set; }
		public MultiLangualText NoVehicleText { get; set; }
		public MultiLangualText NoVehicleOk { get; set; }
		public Icon pinTriangleIcon { get; set; }
		public Icon carIcon { get; set; }
		public Icon motorbikeIcon { get; set; }
		public Icon bikeIcon { get; set; }
		public Icon rightIcon { get; set; }
		public Icon leftIcon { get; set; }
	}

	/// <summary>
	/// Groups the landing pages: one overlay colour, a NextButton image shared by all pages, and
	/// the pages themselves in list order; pages stays null, not empty, when the source leaves it
	/// out.
	/// </summary>
	public class LandingPages
	{
		public string videoOverlayColor { get; set; }
		public NextButton nextButton { get; set; }
		public List<LandingPage> pages { get; set; }
	}

	/// <summary>
	/// Has the same five string members as Logo, BackgroungImage, Icon and IconSelected but is its
	/// own type, so adding a member here does not change the others and values cannot be assigned
	/// across them.
	/// </summary>
	public class NextButton : IWhiteLabelMultiResolution
	{
		/// <summary>
		/// Kept as raw text; nothing in these classes parses _lastUpdate, so whatever format the
		/// source sends is stored unchanged.
		/// </summary>
		public string _lastUpdate { get; set; }
		public string x1 { get; set; }
		public string x15 { get; set; }
		public string x2 { get; set; }
		public string x3 { get; set; }
	}

	#endregion

	#region Global Class

	/// <summary>
	/// Identifiers and settings for the app as a whole; every member is a string, callNumber
	/// included, so leading zeros or a plus sign in a phone number are kept exactly as given.
	/// </summary>
	public class MainApplication
	{
		public string appGuid { get; set; }
		public string iOSId { get; set; }
		public string androidPackageName { get; set; }
		public string callNumber { get; set; }
        /// <summary>
        /// Business ids and product groups come as three parallel pairs with the same suffixes,
        /// Belgium, Abroad and Tbs.
        /// </summary>
        public string businessIdBelgium { get; set; }
        public string businessIdAbroad { get; set; }
		public string businessIdTbs { get; set; }
		public string productGroupBelgium { get; set; }
		public string productGroupAbroad { get; set; }
		public string productGroupTbs { get; set; }
		public string origin { get; set; }
		public string wizard { get; set; }
	}

	/// <summary>
	/// Image variants for the shared background; Global holds it in a property also named
	/// backgroungImage, and with Newtonsoft.Json's default naming, renaming that property changes
	/// the key it is read from.
	/// </summary>
	public class BackgroungImage : IWhiteLabelMultiResolution
	{
		public string _lastUpdate { get; set; }
		public string x1 { get; set; }
		public string x15 { get; set; }
		public string x2 { get; set; }
		public string x3 { get; set; }
	}

	public class Logo : IWhiteLabelMultiResolution
	{
		public string _lastUpdate { get; set; }
		public string x1 { get; set; }
		public string x15 { get; set; }
		public string x2 { get; set; }
		public string x3 { get; set; }
	}

	/// <summary>
	/// A text style made of a colour string and a font family name; Global uses it three times, for
	/// primary, secondary and tertiary text.
	/// </summary>
	public class TextFormat
	{
		public string _lastUpdate { get; set; }
		public string color { get; set; }
		public string fontFamily { get; set; }
	}

	/// <summary>
	/// Xamarin.Forms, imported above, also declares Button and MenuItem. Inside this namespace the
	/// local classes take precedence, so Global.primaryButton is this Button, but a file outside
	/// the namespace that imports both must qualify the name. radius is a double, so a missing
	/// value reads as 0.
	/// </summary>
	public class Button
	{
		public string _lastUpdate { get; set; }
		public string backgroundColor { get; set; }
		public string textColor { get; set; }
		public double radius { get; set; }
	}

	/// <summary>
	/// Has exactly the same members as Button but is a distinct type, so a Button value cannot be
	/// put in Global.alertButton without copying its fields one by one.
	/// </summary>
	public class AlertButton
	{
		public string _lastUpdate { get; set; }
		public string backgroundColor { get; set; }
		public string textColor { get; set; }
		public double radius { get; set; }
	}

	/// <summary>
	/// The image type used across the configuration. Its _lastUpdate has no access modifier and is
	/// therefore private, so no other class can read or set it.
	/// </summary>
	public class Icon : IWhiteLabelMultiResolution
	{
		string _lastUpdate { get; set; }
		public string x1 { get; set; }
		public string x15 { get; set; }
		public string x2 { get; set; }
		public string x3 { get; set; }
	}

	/// <summary>
	/// A button with a text colour, an Icon and a MultiLangualText label; VehicleConfig uses it for
	/// its add action.
	/// </summary>
	public class AddButton
	{
		public string _lastUpdate { get; set; }
		public string textColor { get; set; }
		public Icon icon { get; set; }
		public MultiLangualText text { get; set; }
	}

	/// <summary>
	/// Holds only an Icon; MenuBar uses it for the back, burger and both notification buttons.
	/// </summary>
	public class IconButton
	{
		public string _lastUpdate { get; set; }
		public Icon icon { get; set; }
	}

	/// <summary>
	/// Same members as IconButton but a separate type, used only for MenuBar.phoneButton.
	/// </summary>
	public class PhoneIconButton
	{
		public string _lastUpdate { get; set; }
		public Icon icon { get; set; }
	}

	/// <summary>
	/// text1 and text2 are plain strings, not MultiLangualText, so they carry a single value
	/// whatever the language.
	/// </summary>
	public class AppsButton
	{
		public string _lastUpdate { get; set; }
		public string text1 { get; set; }
		public string text2 { get; set; }
		public string textColor { get; set; }
	}

	/// <summary>
	/// Menu bar style: two colours plus six buttons, four of them IconButton, one PhoneIconButton
	/// and one AppsButton.
	/// </summary>
	public class MenuBar
	{
		public string _lastUpdate { get; set; }
		public string backgroundColor { get; set; }
		public string textColor { get; set; }
		public IconButton backButton { get; set; }
		public IconButton burgerButton { get; set; }
		public PhoneIconButton phoneButton { get; set; }
		public AppsButton appsButton { get; set; }
		public IconButton notificationButton { get; set; }
		/// <summary>
		/// A second IconButton beside notificationButton, so each of the two needs its own icon in
		/// the source.
		/// </summary>
		public IconButton notificationRedButton { get; set; }
	}

	public class TitleBar
	{
		public string _lastUpdate { get; set; }
		public string backgroundColor { get; set; }
		public string textColor { get; set; }
	}

	/// <summary>
	/// Input field style; placeholderItalic is a string rather than a bool, so whatever text the
	/// source sends is kept as it is, and radius reads as 0 when missing.
	/// </summary>
	public class TextEdit
	{
		public string _lastUpdate { get; set; }
		public string borderColor { get; set; }
		public string placeholderColor { get; set; }
		public string placeholderItalic { get; set; }
		public string textColor { get; set; }
		public double radius { get; set; }
	}

	/// <summary>
	/// Three icons for a check box: checkedIcon, a second checked variant checkedIcon2, and
	/// uncheckedIcon.
	/// </summary>
	public class CheckBox
	{
		public string _lastUpdate { get; set; }
		public Icon checkedIcon { get; set; }
		public Icon checkedIcon2 { get; set; }
		public Icon uncheckedIcon { get; set; }
	}

	/// <summary>
	/// Four colour strings for radio buttons, for the circle, the surface and the checked and
	/// unchecked states.
	/// </summary>
	public class RadioButton
	{
		public string _lastUpdate { get; set; }
		public string circleColor { get; set; }
		public string surfaceColor { get; set; }
		public string checkedColor { get; set; }
		public string uncheckedColor { get; set; }
	}

	/// <summary>
	/// Root of the shared styling. Every member is a reference type, so any section the source
	/// leaves out stays null; reading a chain such as menuBar.phoneButton.icon throws a
	/// NullReferenceException if menuBar is missing.
	/// </summary>
	public class Global
	{
		public MainApplication application { get; set; }
		public string backgroundColor { get; set; }
		public MultiLangualText noInternetError { get; set; }
		public BackgroungImage backgroungImage { get; set; }
		public Logo logo { get; set; }
		public TextFormat primaryText { get; set; }
		public TextFormat secondaryText { get; set; }
		public TextFormat tertiaryText { get; set; }
		public Button primaryButton { get; set; }
		public Button secondaryButton { get; set; }
		public Button tertiaryButton { get; set; }
		/// <summary>
		/// closeButton is an Icon directly, not one of the button classes, so it carries no colours
		/// or radius.
		/// </summary>
		public Icon closeButton { get; set; }
		public AlertButton alertButton { get; set; }
		public MenuBar menuBar { get; set; }
		public TitleBar titleBar { get; set; }
		public TextEdit textEdit { get; set; }
		public CheckBox checkBox { get; set; }
		public RadioButton radioButton { get; set; }
		public SlidingBottomMenu slidingBottomMenu { get; set; }
        public GeneralText generalText { get; set; }
        public Options options { get; set; }
        public Versioning versioning { get; set; }
        /// <summary>
        /// Reuses the Logo type for a second logo beside logo.
        /// </summary>
        public Logo synevelLogo { get; set; }
        public Banner banner { get; set; }
        /// <summary>
        /// The five toggle control colours sit flat on Global as strings instead of in a nested
        /// class like MenuBar.
        /// </summary>
        public string toggleControlUnselectedBackgroundColor { get; set; }
        public string toggleControlUnselectedTextColor { get; set; }
        public string toggleControlSelectedBackgroundColor { get; set; }
        public string toggleControlSelectedTextColor { get; set; }
        public string toggleControlBackgroundColor { get; set; }
    }

    /// <summary>
    /// Banner style with colours, a radius that reads as 0 when absent, and two MultiLangualText
    /// lines.
    /// </summary>
    public class Banner
    {
        public string _lastUpdate { get; set; }
        public string backgroundColor { get; set; }
        public string textColor { get; set; }
        public double radius { get; set; }
        public MultiLangualText text1 { get; set; }
        public MultiLangualText text2 { get; set; }
    }

    /// <summary>
    /// One text in French, Dutch and English under the language codes fr, nl and en; a language the
    /// source leaves out stays null, and nothing here falls back to another language.
    /// </summary>
    public class MultiLangualText : IWhiteLabelMultiLanguage
	{
		public string fr { get; set; }
		public string nl { get; set; }
		public string en { get; set; }
	}

	/// <summary>
	/// Three colour strings for the sliding bottom menu; unlike most classes here it has no
	/// _lastUpdate.
	/// </summary>
	public class SlidingBottomMenu
	{
		public string backgroundColor { get; set; }
		public string overlayBackgroundColor { get; set; }
		public string slidingMenuSelectionColor { get; set; }
	}

	#endregion

	#region Login Class

	/// <summary>
	/// One entry of LandingPages.pages, with an icon, a title and a text.
	/// </summary>
	public class LandingPage
	{
		public string _lastUpdate { get; set; }
		public Icon icon { get; set; }
		public MultiLangualText title { get; set; }
		public MultiLangualText text { get; set; }
	}

	/// <summary>
	/// Login screen settings; ExploreButton is reused for the explore, Facebook and Google buttons,
	/// so all three have the same colour-and-text members.
	/// </summary>
	public class LoginPage
	{
		public string _lastUpdate { get; set; }
		public AlreadyAccountButton alreadyAccountButton { get; set; }
		public SignupButton signupButton { get; set; }
		public ExploreButton exploreButton { get; set; }
		public ExploreButton faceBookButton { get; set; }
		public ExploreButton googleButton { get; set; }
		/// <summary>
		/// The show flags are bools, so any flag missing from the source reads as false.
		/// </summary>
		public bool showFacebook { get; set; }
		public bool showGoogle { get; set; }
		public bool showDoubleAuth { get; set; }
		public bool showItsme { get; set; }
		public bool showApple { get; set; }
		public MultiLangualText loginWithSMS { get; set; }
		public MultiLangualText orUseText { get; set; }
		public MultiLangualText itsmeVerificationText { get; set; }
		public MultiLangualText itsmeErrorText1 { get; set; }
		public MultiLangualText itsmeErrorText2 { get; set; }
		public MultiLangualText itsmeErrorText3 { get; set; }
	}

	/// <summary>
	/// Only a text, while AlreadyAccountButton below adds border and text colours.
	/// </summary>
	public class SignupButton
	{
		public MultiLangualText text { get; set; }
	}

	public class AlreadyAccountButton
	{
		public string borderColor { get; set; }
		public string textColor { get; set; }
		public MultiLangualText text { get; set; }
	}

	public class ExploreButton
	{
		public string backgroundColor { get; set; }
		public string textColor { get; set; }
		public MultiLangualText text { get; set; }
	}
	#endregion

	#region Register Class

	/// <summary>
	/// Registration screen texts with three show flags that read as false when the source omits
	/// them.
	/// </summary>
	public class Register
	{
		public string _lastUpdate { get; set; }
        public bool showOptin { get; set; }
        public bool showMembers { get; set; }
        public bool showGender { get; set; }
        public MultiLangualText confirmation { get; set; }
		public MultiLangualText askInformationTitle { get; set; }
		public MultiLangualText askInformationText { get; set; }
		public MultiLangualText askInformationQuestion { get; set; }
		public MultiLangualText hello { get; set; }
		public MultiLangualText askName { get; set; }
		public MultiLangualText askEmailPassword { get; set; }
		public MultiLangualText yes { get; set; }
		public MultiLangualText no { get; set; }
		public MultiLangualText memberText1 { get; set; }
		public MultiLangualText memberText2 { get; set; }
		public MultiLangualText memberHolder { get; set; }
		public MultiLangualText continueText { get; set; }
	}
	#endregion

	#region VehicleConfig Class

	/// <summary>
	/// Vehicle setup settings: listing and form colours, scan screen texts, delete dialog texts and
	/// colours, one VehicleButton per vehicle kind, placeholder and help texts, coverage icons and
	/// default brands.
	/// </summary>
	public class VehicleConfig
	{
		public string _lastUpdate { get; set; }
		/// <summary>
		/// showTbs is a string, unlike the bool show flags on LoginPage and Register, so its value
		/// is whatever text the source sends.
		/// </summary>
		public string showTbs { get; set; }

		public string listingMainColor { get; set; }
		public string listingBackgroundColor { get; set; }
		public string listingBorderColor { get; set; }
		public string listingBoxColor { get; set; }
		public string listingVehicleNameColor { get; set; }
		public string listingVehicleDetailColor { get; set; }

		public string textColor { get; set; }
		public string borderColor { get; set; }
		public string typeBorderColor { get; set; }
		public string questionMarkBoxColor { get; set; }
		public string questionMarkColor { get; set; }
		public string textHolderColor { get; set; }
		public string scanPopupTitelColor { get; set; }
		public string scanPageMainColor { get; set; }
		public string scanPageTextColor { get; set; }
		public MultiLangualText vehicleTypeLabel { get; set; }
		public MultiLangualText scanTitle { get; set; }
		public MultiLangualText scanFlash { get; set; }
		public MultiLangualText scanText { get; set; }
		public MultiLangualText scanStartButton { get; set; }
		public MultiLangualText scanPopupTitle { get; set; }
		public MultiLangualText scanPopupText { get; set; }
		public MultiLangualText plateError { get; set; }
		public MultiLangualText validateButton { get; set; }
		public MultiLangualText listTitle { get; set; }
		/// <summary>
		/// editButton and deleteButton share the EditButton type, so the delete action has the same
		/// textColor, icon and text members as edit.
		/// </summary>
		public EditButton editButton { get; set; }
		public AddButton addButton { get; set; }
		public EditButton deleteButton { get; set; }
		public MultiLangualText deleteTitle { get; set; }
		public MultiLangualText deleteText { get; set; }
		public MultiLangualText deleteNo { get; set; }
		public MultiLangualText deleteYes { get; set; }
		public string deleteTextColor { get; set; }
		public string deleteBackgroundColor { get; set; }
		public string deleteCloseButtonColor { get; set; }
		public string deleteCloseButtonTextColor { get; set; }
		public IconButton scanButton { get; set; }
		/// <summary>
		/// This checkBox is a CheckboxVehicle, a set of colours, not the icon-based CheckBox held
		/// by Global.
		/// </summary>
		public CheckboxVehicle checkBox { get; set; }
		public VehicleButton carButton { get; set; }
		public VehicleButton motorbikeButton { get; set; }
		public VehicleButton bikeButton { get; set; }
		public MultiLangualText plateHolder { get; set; }
		public MultiLangualText vinHolder { get; set; }
		public MultiLangualText brandHolder { get; set; }
		public MultiLangualText modelHolder { get; set; }
		public MultiLangualText colourHolder { get; set; }
		public MultiLangualText carNameHolder { get; set; }
		public MultiLangualText motoNameHolder { get; set; }
		public MultiLangualText bikeNameHolder { get; set; }
		public MultiLangualText tbsCheckBox { get; set; }
		public MultiLangualText tbsErrorMessage { get; set; }
		public MultiLangualText vipCheckBox { get; set; }
		public MultiLangualText vipPlaceholder { get; set; }
		public MultiLangualText vipHelp { get; set; }
		public MultiLangualText vipErrorMessage { get; set; }
		public MultiLangualText referencePlaceholder { get; set; }
		public MultiLangualText businessIdHolder { get; set; }
		public MultiLangualText businessIdHelp { get; set; }
		public MultiLangualText mandatoryLabel { get; set; }
		/// <summary>
		/// The default brands use Brand from the DataTransferObjects.DTO namespace rather than a
		/// class declared here.
		/// </summary>
		public DataTransferObjects.DTO.Brand defaultMotorbikeBrand { get; set; }
		public DataTransferObjects.DTO.Brand defaultCarBrand { get; set; }
		public MakeModel makeModel { get; set; }
		public MultiLangualText coverageTitle { get; set; }
		public Icon coverageValidIcon { get; set; }
		public Icon coverageOutdatedIcon { get; set; }
		public MultiLangualText idsButton { get; set; }
		/// <summary>
		/// Bike types are four numbered labels rather than a list, so the number of bike types is
		/// fixed by these properties.
		/// </summary>
		public MultiLangualText bikeType1 { get; set; }
		public MultiLangualText bikeType2 { get; set; }
		public MultiLangualText bikeType3 { get; set; }
		public MultiLangualText bikeType4 { get; set; }
		public MultiLangualText bikePlateHolder { get; set; }
		public MultiLangualText bikeIdentificationHolder { get; set; }
	}

	public class EditButton
	{
		public string textColor { get; set; }
		public Icon icon { get; set; }
		public MultiLangualText text { get; set; }
	}

	/// <summary>
	/// Five colour strings for vehicle check boxes; CheckboxAssistance has the same members in
	/// another order but is a separate type.
	/// </summary>
	public class CheckboxVehicle
	{
		public string backgroundColor { get; set; }
		public string unselectedTextColor { get; set; }
		public string selectedTextColor { get; set; }
		public string selectedBackgroundColor { get; set; }
		public string borderColor { get; set; }
	}

	/// <summary>
	/// One vehicle kind's button: its unselected colour and three icons, for the button itself, the
	/// detail page and the listing.
	/// </summary>
	public class VehicleButton
	{
		public string unselectedButtonColor { get; set; }
		public Icon icon { get; set; }
        public Icon iconDetailPage { get; set; }
        public Icon listingIcon { get; set; }
	}
	#endregion

	#region Assistance Class

	/// <summary>
	/// Texts, icons and two flags for the confirmation step: an agenda section, a digital intake
	/// section, a call intake section and two waiting texts.
	/// </summary>
	public class Confirm
	{
		public MultiLangualText agendaDateTitle { get; set; }
		public MultiLangualText agendaExplain { get; set; }
		public MultiLangualText agendaOption1 { get; set; }
		public MultiLangualText agendaOption2 { get; set; }
		public MultiLangualText agendaTitle { get; set; }
		public MultiLangualText agendaTodayText { get; set; }
		/// <summary>
		/// Both flags are plain bools, so each is false when the source omits it.
		/// </summary>
		public bool agendaScheduledAppointmentSelected { get; set; }
		public bool immediateAssistanceFirst { get; set; }
		public MultiLangualText agendaConfirmButton { get; set; }
		public Icon digitalIntakeIcon { get; set; }
		public MultiLangualText digitalIntakeText1 { get; set; }
		public MultiLangualText digitalIntakeText2 { get; set; }
		public MultiLangualText digitalIntakeButton { get; set; }
		public Icon callIntakeIcon { get; set; }
		public MultiLangualText callIntakeText1 { get; set; }
		public MultiLangualText callIntakeText2 { get; set; }
		public MultiLangualText callIntakeText3 { get; set; }
		public MultiLangualText callIntakeButton { get; set; }
		public MultiLangualText waitText1 { get; set; }
		public MultiLangualText waitText2 { get; set; }
	}

	/// <summary>
	/// A title and text pair, used by Assistance.popup.
	/// </summary>
	public class Popup
	{
		public MultiLangualText title { get; set; }
		public MultiLangualText text { get; set; }
	}

	/// <summary>
	/// Assistance form settings: about twenty colour strings, form labels, breakdown type texts,
	/// error messages, occupant labels and icons, callback messages, and the nested Confirm and
	/// Popup sections.
	/// </summary>
	public class Assistance
	{
		public string _lastUpdate { get; set; }
		public string formMainColor { get; set; }
		public string titleColor { get; set; }
		public string titleBackgroundColor { get; set; }
		public string popupBackgroundColor { get; set; }
		public string backgroundColor { get; set; }
		public string textColor { get; set; }
		public string boxColor { get; set; }
		public string checkboxBackgroundColor { get; set; }
		public string checkboxSelectedBackgroundColor { get; set; }
		public string checkboxUnselectedTextColor { get; set; }
		public string checkboxSelectedTextColor { get; set; }
		public string labelColor { get; set; }
		public string agendaExplainColor { get; set; }
		public string additionalInfosTextColor { get; set; }
		public string additionalInfosBackgroundColor { get; set; }
		public string cancelLabelColor { get; set; }
		public string editColor { get; set; }
		public string editBackgroundColor { get; set; }
		public string editTextColor { get; set; }
		public string editPlaceholderColor { get; set; }
		public MultiLangualText validateButton { get; set; }
		public MultiLangualText title { get; set; }
		public MultiLangualText addButton { get; set; }
		public MultiLangualText addressLabel { get; set; }
		public MultiLangualText phoneLabel { get; set; }
        public MultiLangualText vehicleLabel { get; set; }
        public MultiLangualText persoInformation { get; set; }
        public MultiLangualText confirmPhoneNumberLabel { get; set; }
		public MultiLangualText confirmCarLabel { get; set; }
		public MultiLangualText addPicturesLabel { get; set; }
		public MultiLangualText location { get; set; }
		public MultiLangualText additionalInformation { get; set; }
		public MultiLangualText continueButton { get; set; }
		public MultiLangualText startButton { get; set; }
		public MultiLangualText additionalInformationText { get; set; }
		/// <summary>
		/// Breakdown types come as numbered Label and Text pairs, 1 to 4, so their count is fixed
		/// by the property set.
		/// </summary>
		public MultiLangualText breakdownTypeTitle { get; set;}
		public MultiLangualText breakdownType1Label { get; set;}
		public MultiLangualText breakdownType1Text { get; set;}
		public MultiLangualText breakdownType2Label { get; set;}
		public MultiLangualText breakdownType2Text { get; set;}
		public MultiLangualText breakdownType3Label { get; set;}
		public MultiLangualText breakdownType3Text { get; set;}
		public MultiLangualText breakdownType4Label { get; set;}
		public MultiLangualText breakdownType4Text { get; set;}
		public CheckboxAssistance checkBox { get; set; }
		public MultiLangualText invalidPhoneError { get; set; }
		public MultiLangualText errorTryAgain { get; set; }
		public MultiLangualText okLabel { get; set; }
		public MultiLangualText noVehicleRegisteredError { get; set; }
		public MultiLangualText camera { get; set; }
		public MultiLangualText cameraPermissionNeeded { get; set; }
		public MultiLangualText videoTooLong { get; set; }
		public MultiLangualText retry { get; set; }
		public MultiLangualText permissionsDeniedError { get; set; }
		public MultiLangualText unableTakeVideos { get; set; }
		public MultiLangualText unableTakePictures { get; set; }
		public MultiLangualText tooMuchPicturesError { get; set; }
		/// <summary>
		/// Singular and plural labels are kept apart for occupants, adults and children; picking
		/// one by count is left to the code that reads them.
		/// </summary>
		public MultiLangualText occupantLabel { get; set; }
		public MultiLangualText occupantsLabel { get; set; }
		public MultiLangualText occupantAdult { get; set; }
		public MultiLangualText occupantAdults { get; set; }
		public MultiLangualText occupantChild { get; set; }
		public MultiLangualText occupantChildren { get; set; }
		public Icon occupantAdultIcon { get; set; }
		public Icon occupantChildIcon { get; set; }
		public Icon occupantPlusIcon { get; set; }
		public Icon occupantMinusIcon { get; set; }
		public Icon iconArrow { get; set; }
		public Icon iconEdit { get; set; }
		public Icon iconEditVehicle { get; set; }
		public Icon iconEditAddress { get; set; }
		public Icon iconCamera { get; set; }
		public Confirm confirm { get; set; }
		public Popup popup { get; set; }
		public MultiLangualText callBackConfirmTitle { get; set; }
		public MultiLangualText callBackConfirmMessage { get; set; }
		/// <summary>
		/// An int that reads as 0 when missing; its unit is not stated here. callBackMessages below
		/// stays null, not empty, when absent.
		/// </summary>
		public int callBackMessagesRefreshTime { get; set; }
		public List<CallBackMessage> callBackMessages { get; set; }
		public Icon cancelButtonIcon { get; set; }
		public Icon pictureIcon { get; set; }
		public Icon BoxTopImage { get; set; }
		public Icon BoxBottomImage { get; set; }
		public MultiLangualText confirmAddressBtnLbl { get; set; }
	}

	/// <summary>
	/// Five colour strings for assistance check boxes, a type separate from CheckboxVehicle.
	/// </summary>
	public class CheckboxAssistance
	{
		public string backgroundColor { get; set; }
		public string unselectedTextColor { get; set; }
		public string selectedBackgroundColor { get; set; }
		public string borderColor { get; set; }
		public string selectedTextColor { get; set; }
	}

	#endregion

	#region SectionMenu Class

	/// <summary>
	/// Track-and-trace screen settings: colours, escalation settings, labels, and icons for the
	/// map, status and picture tabs.
	/// </summary>
	public class TrackAndTrace
	{
		public string _lastUpdate { get; set; }
		public string mainColor { get; set; }
		public string backgroundColor { get; set; }
		public string boxColor { get; set; }
		public string textActiveColor { get; set; }
		public string textInactiveColor { get; set; }

		public string tabLabelColorActive { get; set; }
		public string tabLabelColorInactive { get; set; }

		/// <summary>
		/// escalationTime and escalationPriority are ints and escalationStatus a string; when
		/// missing they read as 0, 0 and null, and nothing here checks their range.
		/// </summary>
		public int escalationTime { get; set; }
		public string escalationStatus { get; set; }
		public int escalationPriority { get; set; }
		public MultiLangualText escalationButton { get; set; }
		public MultiLangualText escalationConfirmation { get; set; }
		public MultiLangualText title { get; set; }
		public MultiLangualText refreshLabel { get; set; }
		public MultiLangualText addPictureText { get; set; }
		public MultiLangualText shareButton { get; set; }
		public MultiLangualText advicesButton { get; set; }
		public MultiLangualText addPictureButton { get; set; }
		public MultiLangualText patrolmanNotOnMap { get; set; }
		/// <summary>
		/// Each of the map, status and picture tabs has an active and an inactive Icon plus a
		/// label, separate from mapTabIcon, statusTabIcon and pictureTabIcon further down.
		/// </summary>
		public Icon iconMapActive { get; set; }
		public Icon iconMapInactive { get; set; }
		public MultiLangualText iconMapLabel { get; set; }
		public Icon iconStatusActive { get; set; }
		public Icon iconStatusInactive { get; set; }
		public MultiLangualText iconStatusLabel { get; set; }
		public Icon iconPictureActive { get; set; }
		public Icon iconPictureInactive { get; set; }
		public MultiLangualText iconPictureLabel { get; set; }
		public MultiLangualText firstMessage { get; set; }
        public MultiLangualText firstMessageDigital { get; set; }
		public Icon sliderIcon { get; set; }
		public Icon pinIcon { get; set; }
		public Icon patrolIcon { get; set; }
		public Icon pictureIcon { get; set; }
		public Icon mapTabIcon { get; set; }
		public Icon statusTabIcon { get; set; }
		public Icon pictureTabIcon { get; set; }
		public Icon refreshIcon { get; set; }
	}

	/// <summary>
	/// A contact with a multilingual label and phone number and a smartcall flag that reads false
	/// when absent.
	/// </summary>
	public class Contact
	{
		public string _lastUpdate { get; set; }
		public MultiLangualText label { get; set; }
		public MultiLangualText phoneNumber { get; set; }
		public bool smartcall { get; set; }
	}

	/// <summary>
	/// Extends Contact with display values: colours, a logo Icon, an IsPartner flag and layout
	/// values.
	/// </summary>
	public class ContactCustom : Contact
	{
		public string BackgroundColor { get; set; }
		public string TextColor { get; set; }
		public Icon Logo { get; set; }
		public bool IsPartner { get; set; }
        /// <summary>
        /// LayoutOptions is a Xamarin.Forms struct, so this property is never null; the doubles
        /// below read as 0 when not set.
        /// </summary>
        public Xamarin.Forms.LayoutOptions HorizontalOption { get; set; }
        public double TranslationX { get; set; }
        public double TranslationXImg { get; set; }
        public double FontSize { get; set; }
	}

	public class AppsPageTitle
	{
		public string _lastUpdate { get; set; }
		public MultiLangualText label { get; set; }
	}

	/// <summary>
	/// One partner app entry with an icon and a plain string label.
	/// </summary>
	public class App
	{
		public string _lastUpdate { get; set; }
		public Icon icon { get; set; }
		public string label { get; set; }
		/// <summary>
		/// JsonIgnore keeps IsAppInstalled and PartnerId out of Newtonsoft.Json reading and
		/// writing, so after deserialising they start as false and 0 and hold only values set at
		/// run time.
		/// </summary>
		[Newtonsoft.Json.JsonIgnore]
		public bool IsAppInstalled { get; set; }
		[Newtonsoft.Json.JsonIgnore]
		public int PartnerId { get; set; }
	}
	/// <summary>
	/// isVisible reads as false when absent; title and titlePartner share the AppsPageTitle type.
	/// </summary>
	public class AppsPage
	{
		public bool isVisible { get; set; }
		public SuccessText successText { get; set; }
		public AppsPageTitle title { get; set; }
		public AppsPageTitle titlePartner { get; set; }
		public Icon appInstalled { get; set; }
		public List<App> apps { get; set; }
	}

	/// <summary>
	/// Two MultiLangualText labels for the success text of the apps page.
	/// </summary>
	public class SuccessText
	{
		public string _lastUpdate { get; set; }
		public MultiLangualText label1 { get; set; }
		public MultiLangualText label2 { get; set; }
	}
	#endregion

	#region Services Class

	/// <summary>
	/// The selected-state image of a MenuItem, with the same members as Icon but its own type.
	/// </summary>
	public class IconSelected : IWhiteLabelMultiResolution
	{
		public string _lastUpdate { get; set; }
		public string x1 { get; set; }
		public string x15 { get; set; }
		public string x2 { get; set; }
		public string x3 { get; set; }
	}

	/// <summary>
	/// A menu entry tied to a module by the moduleId string, with normal and selected icons;
	/// isToLoadInMenu reads as false when missing.
	/// </summary>
	public class MenuItem
	{
		public string _lastUpdate { get; set; }
		public string moduleId { get; set; }
		public Icon icon { get; set; }
		public MultiLangualText label { get; set; }
		public IconSelected iconSelected { get; set; }
        public bool isToLoadInMenu { get; set; }
    }

	/// <summary>
	/// Services screen: title, button colours, button icon and the TouringService entries;
	/// servicesList stays null when absent.
	/// </summary>
	public class Services
	{
		public MultiLangualText title { get; set; }
		public ButtonServices button { get; set; }
		public Icon buttonIcon { get; set; }
		public List<TouringService> servicesList { get; set; }
	}

	/// <summary>
	/// Border and text colours for the services button.
	/// </summary>
	public class ButtonServices
	{
		public string borderColor { get; set; }
		public string textColor { get; set; }
	}

    #endregion
}
