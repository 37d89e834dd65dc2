/*
 * Drives the profile editing screen: it loads the signed-in user's profile from the shell, exposes
 * it as bindable properties and commands, and writes edits back through ProfileOperations. Saving
 * runs in three stages. SaveExecute sends the name, email and phone fields to
 * MulesoftOperations.CheckForm through CheckField. ContinueSaveExecute applies a pending language
 * change and, if the phone changed, checks the number and opens the phone-check page. FinishSaving
 * copies the fields into the shared _customer object and posts it. The constructor sets _customer,
 * _phone and the original-value snapshots, and the later stages read them, while the three
 * Action*Exception overrides turn failures into translated messages.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using MobileFabric.Infrastructure.Classes;
using MobileFabric.Infrastructure.Interfaces;
using MobileFabric.Communication.Classes;
using DorveNo.Profile.Views;
using DorveNo.DataTransferObjects.DTO;
using DorveNo.Operations.Profile;
using Xamarin.Forms;
using System.Text.RegularExpressions;
using Microsoft.Practices.Unity;
using DorveNo.Common.Classes;
using DorveNo.Common.Interfaces;
using DorveNo.Common.Mappers;
using DorveNo.Operations.CountryInfoPage;
using DorveNo.Operations.Hozint;
using DorveNo.Operations.SurvivalGuides;
using DorveNo.DataTransferObjects.DTO.Mulesoft.Form;
using System.Threading.Tasks;
using DorveNo.DataTransferObjects.DTO.Mulesoft;
using DorveNo.Common.Helpers;
using DorveNo.Common.Enums;
using DorveNo.DataTransferObjects.DTO.Mulesoft.Form.Enum;
using System.Linq;
using DorveNo.Operations.Vehicles;
using DorveNo.DataTransferObjects.DTO.Mulesoft.Form.RequestForm;
using DorveNo.Operations.Mulesoft;
using DorveNo.Common.Managers;
using DorveNo.Common.Settings;
using DorveNo.DataTransferObjects.DTO.Travel;
using DorveNo.Operations.NotificationReport;

namespace DorveNo.Profile.ViewModels
{
    /// <summary>
    /// Represents the main view model for Profile
    /// </summary>
    public class MyProfileViewModel : MyViewModel, INavigated
    {
        #region PROPERTIES
        
        /// <summary>
        /// Event to indicate to update isPopup property and show/hide it on the view
        /// </summary>
		public EventHandler ShowLanguagePopUpExecuted;

        /// <summary>
        /// Default frame color; the constructor replaces it with the white-label
        /// toggleControlBackgroundColor, so this value is only seen before construction finishes.
        /// </summary>
        Color _backgroundFrameColor = Color.FromHex("#cccccc");

        /// <summary>
        /// Value of the gender toggle
        /// </summary>
        public int GenderValue { get => _genderValue; set => SetField(ref _genderValue, value); }

        /// <summary>
        /// property for the two factor authentication switch
        /// </summary>
        public int IsTwoFactorEnabled { get => _isTwoFactorEnabled; set => SetField(ref _isTwoFactorEnabled, value); }

        /// <summary>
        /// Customer object to retrieve from service
        /// </summary>
        private LorreVikProfile _customer;

        /// <summary>
        /// User token
        /// </summary>
        private string _token;

        /// <summary>
        /// Phone entry being edited: the first of _customer.Phones, or a new default entry when
        /// that list is empty. ContinueSaveExecute replaces it with the checked number, and
        /// FinishSaving writes it back as the only phone.
        /// </summary>
        private PhoneNumber _phone;
        /// <summary>
        /// Phone number as loaded. ContinueSaveExecute and FinishSaving compare PhoneNumber with it
        /// to decide whether the number is checked and verified and whether the phone list is
        /// rebuilt.
        /// </summary>
        private string _originalPhoneNumber;
        private string _originalMemberNumber;
        private string _originalLastName;
        private string _originalFirstName;
        private string _originalEmail;
        private bool _isPhoneVerified;
        private bool _isEditValidated;
        private HozintManager _hozintManager;
        private bool _isLoading;
        /// <summary>
        /// Language id active when the page opened. ContinueSaveExecute compares _newLanguage with
        /// it, so the app language only switches on save, not when a language is picked.
        /// </summary>
        private int _initialLanguage;
        /// <summary>
        /// Language picked in the popup; it starts equal to _initialLanguage and only
        /// ChooseLanguageExecute changes it.
        /// </summary>
        private int _newLanguage;
        /// <summary>
        /// These four ids tag the fields sent in CheckField and key the result dictionary read by
        /// ChangeValues, so both places must use the same constant for a returned value to reach
        /// its property.
        /// </summary>
        private const string lastnameID = "LastNameID";
        private const string firstnameID = "FirstNameID";
        private const string emailID = "EmailID";
        private const string mobileID = "MobileNumberID";
        /// <summary>
        /// Backing int for the gender toggle; ToggleMapper converts between it and the profile's
        /// Gender in the constructor and again in FinishSaving.
        /// </summary>
        private int _genderValue;
        /// <summary>
        /// Backing int for the two-factor toggle; FinishSaving maps it back through ToggleMapper
        /// and sends it with EnableTwoFactorAuth.
        /// </summary>
        private int _isTwoFactorEnabled;
        private bool _showPassword;
        private bool _showMemberSection;
        private bool _isBusiness;
        private bool _noMemberNumber;
        private bool _isDeafMute;
        private string _memberNumber;
        private string _firstName;
        private string _lastName;
        private string _email;
        private string _phoneNumber;
        private string _password;
        private bool _showLanguages;
        private string _memberNumberLabel;
        private string _firstNamePlaceholder;
        private string _lastNamePlaceholder;
        private string _emailPlaceholder;
        private string _phoneNumberPlaceholder;
        private string _changePasswordNumberLabel;
        private string _deafMuteLabel;
        private string _myVehiclesLabel;
        private string _languageLabel;
        private string _titleLabel;
        private string _validateLabel;
        private string _passwordPlaceholder;
        private bool _hasAcceptHozintReports;

        /// <summary>
        /// True, if a person's login is neither from Facebook nor Google
        /// Otherwise, False
        /// </summary>
        public bool ShowPassword { get => _showPassword; set => SetField(ref _showPassword, value); }

        /// <summary>
        /// True, if a person is a member
        /// </summary>
        public bool ShowMemberSection { get => _showMemberSection; set => SetField(ref _showMemberSection, value); }

        /// <summary>
        /// Property to manage the color of the frame
        /// </summary>
        public Color BackgroundFrameColor { get => _backgroundFrameColor; set => SetField(ref _backgroundFrameColor, value); }

        /// <summary>
        /// Command to toggle the deaf mute option
        /// </summary>
        public ICommand DeafMute
        {
            get
            {
                // A new Command is created on each read of this property, and the same holds for
                // the other command properties; none of them keeps state, so every instance
                // behaves alike.
                return new Command(DeafMuteExecute);
            }
        }

        /// <summary>
        /// Navigate to the gdpr page
        /// </summary>
        public ICommand GoToPersonalDataCommand
        {
            get
            {
                return new Command(GoToPersonalDataExecute);
            }
        }

        /// <summary>
        /// Command to select a business product
        /// </summary>
        public ICommand SelectBusiness
        {
            get
            {
                return new Command(SelectBusinessExecute);
            }
        }

        /// <summary>
        /// Command to toggle the no member number option
        /// </summary>
        public ICommand SelectNoMemberNumber
        {
            get
            {
                return new Command(SelectNoMemberNumberExecute);
            }
        }

        /// <summary>
        /// Command to save the page if information has been changed
        /// </summary>
        public ICommand SaveCommand
        {
            get
            {
                return new Command(SaveExecute);
            }
        }

        /// <summary>
        /// Command to logout
        /// </summary>
        public ICommand LogoutCommand
        {
            get
            {
                return new Command(LogoutExecute);
            }
        }

        /// <summary>
        /// Command to open popup to change language
        /// </summary>
        public ICommand OpenLanguage
        {
            get
            {
                return new Command(OpenLanguageExecute);
            }
        }

        /// <summary>
        /// Command to cancel popup
        /// </summary>
        public ICommand CancelPopup
        {
            get
            {
                return new Command(CancelPopupExecute);
            }
        }

        /// <summary>
        /// Command to modify password
        /// </summary>
        public ICommand ModifyPassword
        {
            get
            {
                return new Command(ModifyPasswordExecute);
            }
        }

        /// <summary>
        /// Command to choose a language
        /// </summary>
        public ICommand ChooseLanguage
        {
            get
            {
                return new Command<string>(ChooseLanguageExecute);
            }
        }

        /// <summary>
        /// True, if the account is a business account
        /// </summary>
        public bool IsBusiness { get => _isBusiness; set => SetField(ref _isBusiness, value); }

        /// <summary>
        /// True, if a person has no member number
        /// </summary>
        public bool NoMemberNumber { get => _noMemberNumber; set => SetField(ref _noMemberNumber, value); }

        /// <summary>
        /// True, if the customer is deaf mute
        /// </summary>
        public bool IsDeafMute { get => _isDeafMute; set => SetField(ref _isDeafMute, value); }

        /// <summary>
        /// Member number
        /// </summary>
        public string MemberNumber { get => _memberNumber; set => SetField(ref _memberNumber, value); }

        /// <summary>
        /// FirstName
        /// </summary>
        public string FirstName { get => _firstName; set => SetField(ref _firstName, value); }

        /// <summary>
        /// LastName
        /// </summary>
        public string LastName { get => _lastName; set => SetField(ref _lastName, value); }

        /// <summary>
        /// Email
        /// </summary>
        public string Email { get => _email; set => SetField(ref _email, value); }

        /// <summary>
        /// Phone number
        /// </summary>
        public string PhoneNumber { get => _phoneNumber; set => SetField(ref _phoneNumber, value); }

        /// <summary>
        /// Password
        /// </summary>
        public string Password { get => _password; set => SetField(ref _password, value); }

        /// <summary>
        /// Manage the visibility of languages button
        /// </summary>
        public bool ShowLanguages { get => _showLanguages; set => SetField(ref _showLanguages, value); }

        /// <summary>
        /// Member number Label
        /// </summary>
        public string MemberNumberLabel { get => _memberNumberLabel; set => SetField(ref _memberNumberLabel, value); }

        /// <summary>
        /// First name placeholder
        /// </summary>
        public string FirstNamePlaceholder { get => _firstNamePlaceholder; set => SetField(ref _firstNamePlaceholder, value); }

        /// <summary>
        /// Last name placeholder
        /// </summary>
        public string LastNamePlaceholder { get => _lastNamePlaceholder; set => SetField(ref _lastNamePlaceholder, value); }

        /// <summary>
        /// Email placeholder
        /// </summary>
        public string EmailPlaceholder { get => _emailPlaceholder; set => SetField(ref _emailPlaceholder, value); }

        /// <summary>
        /// Phone number placeholder
        /// </summary>
        public string PhoneNumberPlaceholder { get => _phoneNumberPlaceholder; set => SetField(ref _phoneNumberPlaceholder, value); }

        /// <summary>
        /// Change password label
        /// </summary>
        public string ChangePasswordLabel { get => _changePasswordNumberLabel; set => SetField(ref _changePasswordNumberLabel, value); }

        /// <summary>
        /// Deaf mute label
        /// </summary>
        public string DeafMuteLabel { get => _deafMuteLabel; set => SetField(ref _deafMuteLabel, value); }

        /// <summary>
        /// My vehicles label on page
        /// </summary>
        public string MyVehiclesLabel { get => _myVehiclesLabel; set => SetField(ref _myVehiclesLabel, value); }

        /// <summary>
        /// Language label on page
        /// </summary>
        public string LanguageLabel { get => _languageLabel; set => SetField(ref _languageLabel, value); }

        /// <summary>
        /// Title label on page
        /// </summary>
        public string TitleLabel { get => _titleLabel; set => SetField(ref _titleLabel, value); }

        /// <summary>
        /// Validate label
        /// </summary>
        public string ValidateLabel { get => _validateLabel; set => SetField(ref _validateLabel, value); }

        /// <summary>
        /// Password placeholder label
        /// </summary>
        public string PasswordPlaceholder { get => _passwordPlaceholder; set => SetField(ref _passwordPlaceholder, value); }

        /// <summary>
        /// Tells whether the user has accepted hozint reports
        /// </summary>
        public bool HasAcceptHozintReports { get => _hasAcceptHozintReports; set => SetField(ref _hasAcceptHozintReports, value); }
        
        /// <summary>
        /// Command to allow the user to acept hozint reports
        /// </summary>
        public ICommand AcceptHozintReportsCommand
        {
            get
            {
                return new Command(AcceptHozintReportsCommandExecute);
            }
        }
        #endregion
        
        #region CONSTRUCTOR

        /// <summary>
        /// Construct for MyProfile View Model
        /// </summary>
        /// <param name="container">The Unity container</param>
        /// <param name="shellViewModel">The parent Window</param>
        public MyProfileViewModel(IUnityContainer container, IShellViewModel shellViewModel) : base(container, shellViewModel)
        {
            // The shell is cast to IWhiteLabelSettings here; whitelabel is read at the end of the
            // constructor for the member section flag and the frame color.
            IWhiteLabelSettings whitelabel = ShellViewModel as IWhiteLabelSettings;
            
            ShellViewModel.IsBusy = false;
            // The token and profile are read once; every later save edits this same _customer
            // object in place and sends it with this token.
            _token = ShellViewModel.GetUserToken();
            _customer = ShellViewModel.GetUser<LorreVikProfile>();
            _hozintManager = container.Resolve<HozintManager>();

            // Password editing is offered only when neither IsGoogle nor IsFacebook is set on the
            // profile.
            ShowPassword = !_customer.IsGoogle && !_customer.IsFacebook;

            ShellViewModel.GetApplicationIdentifier();

            // A null or empty phone list gets a single MOBILE entry whose number is "+32", which
            // is also added to _customer.Phones, so _phone is never null afterwards and
            // PhoneNumber has a starting value.
            if (_customer.Phones == null || _customer.Phones.Count == 0)
            {
                _phone = new PhoneNumber
                {
                    number = "+32",
                    numberTypeEnum = "MOBILE"
                };
                _customer.Phones = new List<PhoneNumber>();
                _customer.Phones.Add(_phone);
            }
            else
            {
                // With existing phones only the first is shown and edited; the others stay in
                // _customer.Phones unless FinishSaving rebuilds the list.
                _phone = _customer.Phones.FirstOrDefault();
            }

            // Both toggles are int values built from the profile by ToggleMapper; FinishSaving
            // maps them back the other way before posting.
            GenderValue = ToggleMapper.GetToggleGenderValueFromProfile(_customer);
            IsTwoFactorEnabled = ToggleMapper.GetToggleTwoFactorValueFromProfile(_customer);

            _isPhoneVerified = true;
            // The stored HasAcceptHozintReports value is unboxed with a direct cast, so it must
            // hold a bool when the key exists; when the key is missing the flag stays false.
            if (ShellViewModel.ApplicationProperties.ContainsKey("HasAcceptHozintReports"))
            {
                HasAcceptHozintReports = (bool)ShellViewModel.GetApplicationProperty("HasAcceptHozintReports");
            }
            // IsDeafMute is read with "as bool?", so a missing key or a non-bool value leaves
            // IsDeafMute false; LoadData repeats this read on each navigation to the page.
            if (ShellViewModel.ApplicationProperties.ContainsKey("IsDeafMute"))
            {
                bool? isDeafMute = ShellViewModel.GetApplicationProperty("IsDeafMute") as bool?;
                if (isDeafMute != null)
                {
                    IsDeafMute = (bool)isDeafMute;
                }
            }

            // Captures the current language both as the baseline and as the pending choice, then
            // fills every label in that language.
            _initialLanguage = TranslatorManager.GetLanguage();
            _newLanguage = _initialLanguage;
            SetText(_initialLanguage);

            // Each editable value is copied into its bound property and into an _original field,
            // which snapshots the values at load time.
            MemberNumber = _customer.MemberShipId;
            _originalMemberNumber = _customer.MemberShipId;
            _isLoading = true;
            FirstName = _customer.FirstName;
            _originalFirstName = _customer.FirstName;
            LastName = _customer.LastName;
            _originalLastName = _customer.LastName;
            _isLoading = false;
            Email = _customer.Email;
            _originalEmail = _customer.Email;
            // PhoneNumber shows the number of _phone, which is the default "+32" entry when the
            // profile had no phones.
            PhoneNumber = _phone.number;
            _originalPhoneNumber = _phone.number;
            // The member section appears only when the white-label register settings enable
            // members and the profile has a non-empty MemberShipId; for example, showMembers true
            // with MemberShipId null hides it.
            ShowMemberSection = whitelabel.WhiteLabelSettings.register.showMembers && !String.IsNullOrEmpty(_customer.MemberShipId);
            
            BackgroundFrameColor = Color.FromHex(whitelabel.WhiteLabelSettings.global.toggleControlBackgroundColor);
        }

        #endregion

        #region METHODS

        /// <summary>
        /// Modify the Company checkbox value (If it's a business acccount or not)
        /// </summary>
        private void SelectBusinessExecute()
        {
            // Flips the flag that FinishSaving copies into _customer.IsBusiness.
            IsBusiness = !IsBusiness;
        }

        /// <summary>
        /// Modify the no member number checkbox value
        /// </summary>
        private void SelectNoMemberNumberExecute()
        {
            NoMemberNumber = !NoMemberNumber;
        }

        /// <summary>
        /// Check if the string is only composed of digits
        /// </summary>
        /// <param name="str">String to check</param>
        /// <returns></returns>
        private bool IsDigitsOnly(string str)
        {
            // Walks the string one character at a time and rejects anything outside '0' to '9', so
            // "0475" gives true and "+32" gives false at the '+'. An empty string gives true
            // because the loop never runs, and a null string throws when the foreach starts.
            foreach (char c in str)
            {
                if (c < '0' || c > '9')
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Changes MuleSoft values
        /// </summary>
        /// <param name="objects">Objects to validate/change</param>
        private void ChangeValues(Dictionary<string, string> objects){
            // Only the four field ids are recognised and any other key is skipped. Each recognised
            // key overwrites its bound property with the dictionary value, including an empty
            // string if that entry was never filled.
            foreach(var s in objects.Keys){
                // s.ToString() on a string key returns the same string, so each test is plain
                // ordinal equality with an id constant.
                if(String.Equals(s.ToString(), firstnameID)){
                    FirstName = objects[s];
                } else if(String.Equals(s.ToString(), lastnameID)){
                    LastName = objects[s];
                } else if(String.Equals(s.ToString(), emailID)){
                    Email = objects[s];
                } else if(String.Equals(s.ToString(), mobileID)){
                    PhoneNumber = objects[s];
                }
            }
        }

        /// <summary>
        /// Launch checking fields with mulesoft
        /// </summary>
        private void CheckField(Action callbackAfterCheckMulesoft)
        {
            // Runs the check through CallAuthorizedService. callbackAfterCheckMulesoft runs only
            // when the returned message is empty, so the next save stage is skipped whenever a
            // warning is shown or an exception is caught.
            this.CallAuthorizedService(
                async () =>
                {
                    try
                    {
                        // A fresh access token is requested on every check and passed to
                        // CheckForm.
                        var response = await MulesoftOperations.GetTokenMulesoft();

                        var form = MuleSoftHelper.CreateForm();

                        // The request carries the Profile module id and the lower-cased short
                        // language string that TranslatorManager gives for the current language.
                        var request = MuleSoftHelper.CreateRequest((int)MuleSoftModuleId.Profile, TranslatorManager.GetLanguageStringAbrev(TranslatorManager.GetLanguage()).ToLower());

                        // Each field is added with its id constant, its MuleSoftTypes kind, the
                        // current bound value and true as the last argument; the ids let the reply
                        // be matched back to the field.
                        request.fields.Add(MuleSoftHelper.AddField(lastnameID, MuleSoftTypes.LastName, LastName, true));
                        request.fields.Add(MuleSoftHelper.AddField(firstnameID, MuleSoftTypes.FirstName, FirstName, true));
                        request.fields.Add(MuleSoftHelper.AddField(emailID, MuleSoftTypes.Email, Email, true));
                        request.fields.Add(MuleSoftHelper.AddField(mobileID, MuleSoftTypes.MobilePhone, PhoneNumber, true));

                        form.forms.Add(request);

                        var checkForm = await MulesoftOperations.CheckForm(form, response.access_token);
                        
                        // The dictionary starts with all four ids mapped to empty strings.
                        // PutCorrectValue fills it from checkForm, and ChangeValues then writes
                        // each entry back to its property, so the bound fields show what the check
                        // returned.
                        var list = new Dictionary<string, string>();
                        
                        list.Add(lastnameID, "");
                        list.Add(firstnameID, "");
                        list.Add(emailID, "");
                        list.Add(mobileID, "");
                        
                        MuleSoftHelper.PutCorrectValue(list, checkForm);
                        
                        ChangeValues(list);
                        
                        // Only the first converted entry decides the outcome: a non-empty Value is
                        // shown as a warning and stops the save, and an empty one lets it
                        // continue.
                        var result = MuleSoftHelper.ConvertResponse(checkForm).FirstOrDefault();

                        var title = TranslatorManager.GetTranslation("Warning");

                        if (!String.IsNullOrEmpty(result.Value))
                        {
                            ShellViewModel.ShowMessage(title, result.Value, "Ok");
                        }
                        else
                        {
                            callbackAfterCheckMulesoft();
                        }
                    }
                    catch (Exception)
                    {
                        //all is already handle with mulesoft (too many requests don't matters).
                    }
                },true, true, null, () => {Device.BeginInvokeOnMainThread(() => ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Warning"), TranslatorManager.GetTranslation("NoInternetConnectionMessage"), "Ok"));});
        }

        /// <summary>
        /// Check if one of the required fields is empty
        /// </summary>
        /// <returns></returns>
        private string CheckFields()
        {
            // Validates in a fixed order and returns the translated message for the first failure,
            // or string.Empty when all pass. The order is first name empty, first name pattern,
            // last name empty, last name pattern, email empty, phone empty, then email pattern.
            if (String.IsNullOrEmpty(FirstName))
            {
                return TranslatorManager.GetTranslation("EmptyFirstName");
            }
            // Trimming happens after the empty check and writes back to the bound property. A
            // first name of "   " therefore passes IsNullOrEmpty and trims to "", then fails the
            // pattern, which needs at least one character, giving InvalidFirstName.
            FirstName = FirstName.Trim();
            // The allowed set is ASCII letters, a range of accented Latin letters, space, comma,
            // period, apostrophe and hyphen, and the match is anchored at both ends.
            if (!Regex.IsMatch(FirstName, @"^[a-zA-ZàáâäãåąčćęèéêëėįìíîïłńòóôöõøùúûüųūÿýżźñçčšžÀÁÂÄÃÅĄĆČĖĘÈÉÊËÌÍÎÏĮŁŃÒÓÔÖÕØÙÚÛÜŲŪŸÝŻŹÑßÇŒÆČŠŽ∂ð ,.'-]+$", RegexOptions.IgnoreCase))
            {
                return TranslatorManager.GetTranslation("InvalidFirstName");
            }
            if (String.IsNullOrEmpty(LastName))
            {
                return TranslatorManager.GetTranslation("EmptyLastName");
            }
            LastName = LastName.Trim();
            if (!Regex.IsMatch(LastName, @"^[a-zA-ZàáâäãåąčćęèéêëėįìíîïłńòóôöõøùúûüųūÿýżźñçčšžÀÁÂÄÃÅĄĆČĖĘÈÉÊËÌÍÎÏĮŁŃÒÓÔÖÕØÙÚÛÜŲŪŸÝŻŹÑßÇŒÆČŠŽ∂ð ,.'-]+$", RegexOptions.IgnoreCase))
            {
                return TranslatorManager.GetTranslation("InvalidLastName");
            }
            if (String.IsNullOrEmpty(Email))
            {
                return TranslatorManager.GetTranslation("EmptyEmail");
            }
            // The phone is only checked for emptiness here; ProfileOperations.CheckNumber checks
            // the number itself during ContinueSaveExecute.
            if (String.IsNullOrEmpty(PhoneNumber))
            {
                return TranslatorManager.GetTranslation("EmptyPhone");
            }

            //Control over the email
            Email = Email.Trim();
            // Runs on the trimmed email, after both emptiness checks, so "  " trims to "" and
            // fails here as InvalidEmail rather than EmptyEmail.
            if (!Regex.IsMatch(Email, @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z", RegexOptions.IgnoreCase))
            {
                return TranslatorManager.GetTranslation("InvalidEmail");
            }
            return string.Empty;
        }

        /// <summary>
        /// Save information in currentuser
        /// </summary>
        private void SaveExecute()
        {
            // Saving starts with the remote field check; ContinueSaveExecute runs only if
            // CheckField invokes the callback.
            CheckField(() => {
                ContinueSaveExecute();
            });
            
            
        }

        /// <summary>
        /// Save information in currentuser
        /// </summary>
        private void ContinueSaveExecute()
        {
            // The language change is applied before the phone check, so it takes effect even if
            // the number is then rejected and nothing else is saved.
            if (_newLanguage != _initialLanguage)
            {
                TranslatorManager.ChangeLanguage(_newLanguage, ShellViewModel);
                _customer.LanguageId = _newLanguage;
            }

            // Compares the bound text with the loaded number; any difference, including a
            // different spelling of the same number, goes through CheckNumber.
            if (_originalPhoneNumber != PhoneNumber)
            {
                _isPhoneVerified = false;

                this.CallAuthorizedService(
                async () =>
                {
                    string title = TranslatorManager.GetTranslation("Warning");

                    // Reuses the "Token" application property when it is set and otherwise asks
                    // VehiclesOperations for one; CheckNumber receives this token, not _token.
                    var token = ShellViewModel.GetApplicationProperty("Token") as string;
                    if(String.IsNullOrEmpty(token)){
                        token = await VehiclesOperations.GetToken();
                    }
                    // A null result means the number was rejected: a warning is shown and
                    // FinishSaving is not called, so no profile fields are saved.
                    var phone = await ProfileOperations.CheckNumber(PhoneNumber, token);

                    if (phone == null)
                    {
                        string mes = TranslatorManager.GetTranslation("InvalidPhone");
                        await ShellViewModel.ShowMessage(title, mes, "Ok");
                    }
                    else
                    {
                        // The returned number replaces the bound text, so the field shows the
                        // number in the form CheckNumber returned.
                        _phone = phone;
                        PhoneNumber = _phone.number;
                        // If the checked number equals the original after all, no verification
                        // code is sent and the save completes with navigation to home.
                        if (_phone.number != _originalPhoneNumber)
                        {
                            WhiteLabelIdentifiers identifier = (ShellViewModel as IWhiteLabelSettings).WhiteLabelIdentifier;
                            // The code is requested for the new number in the current language,
                            // with the white-label identifier passed as an int, before the check
                            // page opens.
                            await ProfileOperations.SendVerificationCode(_phone.number, TranslatorManager.GetLanguage(), (int)identifier);
                            NavigationParameters navigationParameters = new NavigationParameters();
                            navigationParameters.Parameters.Add("FromProfile", true);
                            // The check page receives the checked PhoneNumber object along with
                            // the FromProfile flag.
                            navigationParameters.Parameters.Add("PhoneNumber", _phone);
                            ShellViewModel.NavigateToModulePage("DorveNo.Onboarding.Views.CheckPhoneNumberPage, DorveNo.Onboarding", false, navigationParameters); // On doit aller sur cette page puis revenir dans la finishsaving.
                            // The profile is saved right away with mustNavigateToHome false, so
                            // FinishSaving does not navigate away from the check page that was
                            // just opened.
                            FinishSaving(false);
                        }
                        else
                        {
                            FinishSaving();
                        }
                    }
                }, true , true, null, () => {Device.BeginInvokeOnMainThread(() => ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Warning"), TranslatorManager.GetTranslation("NoInternetConnectionMessage"), "Ok"));});
            }
            else
            {
                FinishSaving();
            }
        }

        /// <summary>
        /// Last step of saving
        /// </summary>
        private void FinishSaving(bool mustNavigateToHome = true)
        {
            // All steps run inside one CallAuthorizedService call. An exception from an awaited
            // call stops the remaining steps, so SetUser and navigation happen only after both
            // profile service calls complete.
            this.CallAuthorizedService(async () =>
            {
                _customer.FirstName = FirstName;
                _customer.LastName = LastName;
                _customer.Email = Email;
                // Membership comes only from MemberShipId: "A123" gives IsMember true and
                // IsNotMember false, while null or "" gives the reverse.
                _customer.IsMember = !String.IsNullOrEmpty(_customer.MemberShipId);
                _customer.IsNotMember = !_customer.IsMember;
                _customer.IsBusiness = IsBusiness;
                _customer.Gender = ToggleMapper.GetProfileGenderValueFromToggle(_customer, GenderValue);
                _customer.TwoFactorEnabled = ToggleMapper.GetProfileTwoFactorValueFromToggle(IsTwoFactorEnabled);

                // When the number changed, the phone list is replaced by a new list holding only
                // the checked _phone.
                if (_originalPhoneNumber != PhoneNumber)
                {
                    _customer.Phones = new List<PhoneNumber>();
                    _customer.Phones.Add(_phone);
                }
                // Two-factor is sent in its own call before EditProfile, using the value just
                // mapped into _customer.TwoFactorEnabled.
                await ProfileOperations.EnableTwoFactorAuth(_customer.TwoFactorEnabled, _token);

                // Deaf_Mute is an int on the profile: 1 when IsDeafMute is true, 0 otherwise.
                _customer.Deaf_Mute = IsDeafMute ? 1 : 0;
                _customer.AppId = (int)(ShellViewModel as IWhiteLabelSettings).WhiteLabelIdentifier;
                await ProfileOperations.EditProfile(_customer, _token);

                // The shell's user is replaced only after EditProfile returns, and IsDeafMute is
                // written both to the in-memory application properties and to persistent storage.
                ShellViewModel.SetUser<LorreVikProfile>(_customer);
                ShellViewModel.SetApplicationProperty("IsDeafMute", IsDeafMute);
                ShellViewModel.SavePersistentPropertyAsync("IsDeafMute", IsDeafMute);

                // The travel-safety refresh runs only in the travel edition (ACPL). It
                // follows the profile save so the data is fetched again under the current language
                // and settings.
                if (ShellViewModel.GetApplicationIdentifier() == (int)ApplicationIdentifiers.Handle)
                {
                    // HasAcceptHozintReports is stored only in this branch; in other editions this
                    // method does not persist the toggle.
                    ShellViewModel.SavePersistentPropertyAsync("HasAcceptHozintReports", HasAcceptHozintReports);
                    ShellViewModel.SetApplicationProperty("HasAcceptHozintReports", HasAcceptHozintReports);
                    // This task is not awaited: the detail refresh runs in the background
                    // alongside the awaited steps below, and this method does not observe its
                    // completion or failure.
                    Task.Run(async () =>
                    {
                        var travelDetails = await CountryInfoPageOperations.GetAllDetails(TranslatorManager.GetLanguage());
                        await _hozintManager.UpdateInfosPage(travelDetails);
                    });
                    // Two report sets are fetched, one with "" and true and one with "" and false,
                    // and each goes to its own HozintManager update method; each await finishes
                    // before the next request starts.
                    var reports = await HozintOperations.GetReports("", true, TranslatorManager.GetLanguage());
                    await _hozintManager.UpdateElements(reports);

                    var noHozintReports = await HozintOperations.GetReports("", false, TranslatorManager.GetLanguage());
                    await _hozintManager.UpdateNoHozintElements(noHozintReports);

                    var guides = await SurvivalGuidesOperations.GetAllSurvivalGuides(TranslatorManager.GetLanguage());
                    await _hozintManager.UpdateGuides(guides);

                    var countries = await CountryInfoPageOperations.GetCountries(TranslatorManager.GetLanguage());
                    await _hozintManager.UpdateCountries(countries);

                    // The notification report is requested with the profile token loaded in the
                    // constructor.
                    var notifs = await NotificationReportOperations.GetNotificationReport(_token);
                    await _hozintManager.UpdateNotifications(notifs);
                }

                // This "if" is to prevent a navigation loop
                if (mustNavigateToHome)
                {
                    // When FinishSaving is reached from the phone-change path, this call is
                    // skipped and the check page stays in front.
                    ShellViewModel.NavigateToHome();
                }
            },
            true, true, null, () => {
                Device.BeginInvokeOnMainThread(() => ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Warning"), TranslatorManager.GetTranslation("NoInternetConnectionMessage"), "Ok"));
            });
        }

        /// <summary>
        /// Logout and navigate to login page
        /// </summary>
        private void LogoutExecute()
        {
            // The logout confirmation uses translated Yes and No labels, and nothing happens
            // unless the user confirms.
            string title = TranslatorManager.GetTranslation("Warning");
            string mes = TranslatorManager.GetTranslation("LogoutConfirmation");
            string yes = TranslatorManager.GetTranslation("Yes");
            string no = TranslatorManager.GetTranslation("No");
            ShellViewModel.ShowOkCancelDialog(title, mes, yes, no, () =>
            {
                // On confirmation the app goes to the login page first. The Google sign-out
                // through DependencyService then runs only on iOS when the white-label identifier
                // is FB.
                ShellViewModel.NavigateToLogin();

                IWhiteLabelSettings wl = ShellViewModel as IWhiteLabelSettings;
                if (Xamarin.Forms.Device.OS == TargetPlatform.iOS
                    && wl.WhiteLabelIdentifier == WhiteLabelIdentifiers.FB)
                {
                    Xamarin.Forms.DependencyService.Get<IGoogleSigninService>().GoogleSignout();
                }

            });
        }

		/// <summary>
		/// Open the popup of message
		/// </summary>
		private void OpenLanguageExecute()
		{
			// Opening and closing both raise the same event with null args, so the view decides
			// from its current state whether to show or hide the popup.
			if (ShowLanguagePopUpExecuted != null)
			{
				ShowLanguagePopUpExecuted(this, null);
			}
		}

		/// <summary>
		/// Close the popup of message
		/// </summary>
        private void CancelPopupExecute()
		{
			// Raises the same signal as OpenLanguageExecute; ChooseLanguageExecute also calls it
			// after every choice.
			if (ShowLanguagePopUpExecuted != null)
			{
				ShowLanguagePopUpExecuted(this, null);
			}
		}

        /// <summary>
        /// Select a language and close the popup
        /// </summary>
        private void ChooseLanguageExecute(string language)
        {
            // Popup codes map to language ids: "nl" is Dutch, "fr" is French, and any other value,
            // including null, falls back to English.
            int languageId = (int)Languages.en;
            if(language == "nl")
            {
                languageId = (int)Languages.nl;
            } else if(language == "fr"){
                languageId = (int)Languages.fr;
            } else {
                languageId = (int)Languages.en;
            }

            // Picking the language that is already pending just closes the popup and leaves the
            // label unchanged.
            if(languageId == _newLanguage)
            {
                CancelPopupExecute();
                return;
            }
            // Only the pending id and LanguageLabel change here; TranslatorManager switches the
            // language in ContinueSaveExecute. For example, if the page opened in English and "fr"
            // is chosen, _newLanguage becomes French, the label shows FrenchMaj, and saving then
            // calls ChangeLanguage with the French id.
            _newLanguage = languageId;
            if(languageId == (int)Languages.fr)
            {
                LanguageLabel = TranslatorManager.GetTranslation("FrenchMaj");
            }
            else if (languageId == (int)Languages.nl)
            {
                LanguageLabel = TranslatorManager.GetTranslation("NdlsMaj");
            }
            else
            {
                LanguageLabel = TranslatorManager.GetTranslation("EnglishMaj");
            }
			CancelPopupExecute();
        }

        /// <summary>
        /// Set text
        /// </summary>
        private void SetText(int lang)
        {
            // lang only selects LanguageLabel; every other text is fetched from TranslatorManager
            // in whatever language is current.
            TitleLabel = TranslatorManager.GetTranslation("MyProfile");
            MemberNumberLabel = TranslatorManager.GetTranslation("MemberNumber");
            FirstNamePlaceholder = TranslatorManager.GetTranslation("FirstName");
            LastNamePlaceholder = TranslatorManager.GetTranslation("LastName");
            EmailPlaceholder = TranslatorManager.GetTranslation("Email");
            PhoneNumberPlaceholder = TranslatorManager.GetTranslation("PhoneNumber");
            ChangePasswordLabel = TranslatorManager.GetTranslation("edit");
            DeafMuteLabel = TranslatorManager.GetTranslation("DeafMute");
            MyVehiclesLabel = TranslatorManager.GetTranslation("myVehicles");
            PasswordPlaceholder = TranslatorManager.GetTranslation("password");
            ValidateLabel = TranslatorManager.GetTranslation("Validate");
            // Uses the same id-to-label mapping as ChooseLanguageExecute: French, Dutch, and
            // anything else is English.
            if(lang == (int)Languages.fr)
            {
                LanguageLabel = TranslatorManager.GetTranslation("FrenchMaj");
            }
            else if (lang == (int)Languages.nl)
            {
                LanguageLabel = TranslatorManager.GetTranslation("NdlsMaj");
            }
            else
            {
                LanguageLabel = TranslatorManager.GetTranslation("EnglishMaj");
            }
        }

        /// <summary>
        /// Set deafmute to application and preferences
        /// </summary>
        private void DeafMuteExecute()
        {
            // The deaf-mute flag is stored as soon as it is toggled, in memory and persistently,
            // without waiting for Save; FinishSaving writes it again and sends it with the
            // profile.
            IsDeafMute = !IsDeafMute;
            ShellViewModel.SetApplicationProperty("IsDeafMute", IsDeafMute);
            ShellViewModel.SavePersistentPropertyAsync("IsDeafMute", IsDeafMute);
        }

        /// <summary>
        /// Navigate to change password screen
        /// </summary>
        private void ModifyPasswordExecute()
        {
            ShellViewModel.NavigateToPage(typeof(ChangePassword));
        }

        /// <summary>
        /// Change the value of HasAcceptHozintReports
        /// </summary>
        private void AcceptHozintReportsCommandExecute()
        {
            // Only flips the flag; FinishSaving stores it, and only in its Handle application
            // branch.
            HasAcceptHozintReports = !HasAcceptHozintReports;
        }

        /// <summary>
        /// Nagigate to GDPR page
        /// </summary>
        private void GoToPersonalDataExecute()
        {
            ShellViewModel.NavigateToPage(typeof(GDPRPage));
        }

        /// <summary>
        /// Retrieve parameters
        /// </summary>
        /// <param name="navigationParameters">Parameters to get data.</param>
        public override void LoadData(NavigationParameters navigationParameters)
        {
            // Runs on each navigation to the page and refreshes only IsDeafMute from the
            // application properties; it reads neither the parameters nor the other fields.
            if (ShellViewModel.ApplicationProperties.ContainsKey("IsDeafMute"))
            {
                bool? isDeafMute = ShellViewModel.GetApplicationProperty("IsDeafMute") as bool?;
                if (isDeafMute != null)
                {
                    IsDeafMute = (bool)isDeafMute;
                }
            }
        }
        #endregion

        #region CODE FACTORISATION
        
        /// <summary>
        /// These overrides are async void: each awaits its message internally, but callers cannot
        /// await the override itself.
        /// </summary>
        public async override void ActionNoConnexionException()
        {
            // We show a message encouraging the user to verify their Internet connexion.
            await ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Warning"), TranslatorManager.GetTranslation("NoInternetConnectionMessage"), "Ok");
        }
        
        /// <summary>
        /// Every ServiceException produces the same generic ErrorTryAgain message, and ex is not
        /// inspected.
        /// </summary>
        public async override void ActionServiceException(ServiceException ex)
        {
            await ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Information"), TranslatorManager.GetTranslation("ErrorTryAgain"), "Ok");
        }

        /// <summary>
        /// The message is matched by case-sensitive substring, and "unknown" is tested first, so a
        /// message containing both "unknown" and "OldPasswordIncorrect" shows EmailUnknown.
        /// </summary>
        public async override void ActionUnHandledException(Exception ex)
        {
            if (!string.IsNullOrEmpty(ex.Message) && ex.Message.Contains("unknown"))
            {
                await ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Information"), TranslatorManager.GetTranslation("EmailUnknown"), "Ok");
            }
            else if (!string.IsNullOrEmpty(ex.Message) && ex.Message.Contains("OldPasswordIncorrect"))
            {
                await ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Information"), TranslatorManager.GetTranslation("OldPasswordIncorrect"), "Ok");
            }
            else
            {
                await ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Information"), TranslatorManager.GetTranslation("ErrorTryAgain"), "Ok");
            }
        }
        #endregion
    }
}
