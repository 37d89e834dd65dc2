/*
 * Runs a registration form that is pre-filled from an itsme verification response passed in the
 * navigation parameters and styled from white-label settings read through the shell view model.
 * The constructor builds four GDPR option cells, then copies the name, email, gender and phone
 * number from the response into bindable properties. Tapping a checkbox toggles its acceptance and
 * recomputes whether the next-step button is enabled and which colours it uses. The next step
 * validates the fields, stores the accepted GDPR options as an application property, builds a
 * profile flagged as itsme, and passes it to the inherited ManageItsMeRegister.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows.Input;
using MobileFabric.Infrastructure.Classes;
using MobileFabric.Infrastructure.Interfaces;
using DorveNo.Common.Classes;
using DorveNo.Common.Interfaces;
using DorveNo.Common.Mappers;
using DorveNo.DataTransferObjects.DTO;
using DorveNo.DataTransferObjects.DTO.Itsme;
using DorveNo.Onboarding.Views;
using Microsoft.Practices.Unity;
using Xamarin.Forms;

namespace DorveNo.Onboarding.ViewModels 
{
    public class RegisterWithItsMeViewModel : BaseRegisterViewModel, INavigated
	{
        #region props

        private string _firstName;
        public string FirstName { get => _firstName;
            set => SetField(ref _firstName, value); }

        private string _lastName;
        public string LastName { get => _lastName;
            set => SetField(ref _lastName, value); }

        private string _phoneNumber;
        public string PhoneNumber { get => _phoneNumber;
            set => SetField(ref _phoneNumber, value); }

        private string _email;
        public string Email { get => _email;
            set => SetField(ref _email, value); }

        private GDPROptionCell _gdprTermsCell1;
        public GDPROptionCell GdprTermsCell1 { get => _gdprTermsCell1;
            set => SetField(ref _gdprTermsCell1, value); }

        private GDPROptionCell _gdprTermsCell2;
        public GDPROptionCell GdprTermsCell2 { get => _gdprTermsCell2;
            set => SetField(ref _gdprTermsCell2, value); }

		private GDPROptionCell _gdprPrivacyNote;
		public GDPROptionCell GdprPrivacyNote { get => _gdprPrivacyNote;
			set => SetField(ref _gdprPrivacyNote, value); }

		private GDPROptionCell _termsAndConditions;
		public GDPROptionCell TermsAndConditions { get => _termsAndConditions;
			set => SetField(ref _termsAndConditions, value); }

		/// <summary>
		/// Both visibility flags are read by UpdateValidationButton, where a hidden checkbox counts
		/// as already accepted.
		/// </summary>
		private bool _isCheckBox1Visible;
		public bool IsCheckBox1Visible { get => _isCheckBox1Visible;
			set => SetField(ref _isCheckBox1Visible, value); }

		private bool _isCheckBox2Visible;
		public bool IsCheckBox2Visible { get => _isCheckBox2Visible;
			set => SetField(ref _isCheckBox2Visible, value); }

		private string _buttonColor;
        public string ButtonColor { get => _buttonColor;
            set => SetField(ref _buttonColor, value); }

        private string _buttonTextColor;
        public string ButtonTextColor { get => _buttonTextColor;
            set => SetField(ref _buttonTextColor, value); }

        private string _textColor;
        public string TextColor { get => _textColor;
            set => SetField(ref _textColor, value); }

        private string _titleColor;
        public string TitleColor { get => _titleColor;
            set => SetField(ref _titleColor, value); }

        private bool _isValidationEnabled;
        public bool IsValidationEnabled { get => _isValidationEnabled;
            set => SetField(ref _isValidationEnabled, value); }
        
        private Color _backgroundFrameColor;
        public Color BackgroundFrameColor {get => _backgroundFrameColor;
            set => SetField(ref _backgroundFrameColor, value); }
        
        #endregion

        #region commands

        /// <summary>
        /// Each getter builds a new Command instance on every read, so bindings get a fresh object
        /// rather than a shared one.
        /// </summary>
        public ICommand SelectAcceptedCommand => new Command<GDPROptionCell>(SelectAcceptedExecute);
        
        public ICommand SelectTermsAccepted => new Command<GDPROptionCell>(SelectTermsAcceptedExecute);

        public ICommand NextStepCommand => new Command(NextStepExecute);

        public ICommand BackCommand => new Command(BackExecute);

        #endregion

        #region Constructor

        public RegisterWithItsMeViewModel(IUnityContainer container, IShellViewModel shellViewModel, NavigationParameters navigationParameters): base(container, shellViewModel)
		{
			// Both checkboxes start visible, and SetupGdprValues may hide either one, so these
			// defaults must be set before that call.
			_isCheckBox1Visible = true;
			_isCheckBox2Visible = true;
			_backgroundFrameColor = Color.Transparent;
			// This must be assigned before SetupGdprValues, because that method and
			// UpdateValidationButton read every setting through it. If the shell view model does
			// not implement IWhiteLabelSettings, `as` yields null and the next call throws.
			_wlsvm = ShellViewModel as IWhiteLabelSettings;
			
			SetupGdprValues();
			
			// When the key is absent, the name, email and phone fields stay null and _itsmeUser is
			// not set.
			if (navigationParameters.Parameters.ContainsKey("ItsmeVerificationResponse"))
			{
				_itsmeUser = (ItsmeVerificationResponse)navigationParameters.Parameters["ItsmeVerificationResponse"];
				
				FirstName = _itsmeUser.user.Given_Name;
				LastName = _itsmeUser.user.Family_Name;
				Email = _itsmeUser.user.Email;

				GenderValue = ToggleMapper.GetToggleGenderValueFromString(_itsmeUser.user.Gender);
				
				// Spaces are stripped from the phone number and written back into the response, so
				// "+32 470 12 34 56" becomes "+32470123456". A null or empty number is passed
				// through unchanged.
				if (!string.IsNullOrEmpty(_itsmeUser.user.phone_number))
				{
					_itsmeUser.user.phone_number = _itsmeUser.user.phone_number.Replace(" ", "");
				}
				
				PhoneNumber = _itsmeUser.user.phone_number;
				
				// The response is removed once it has been read, so later readers of the same
				// parameters object no longer find it.
				navigationParameters.Parameters.Remove("ItsmeVerificationResponse");
			}

			// The Touring white label keeps the transparent frame set above. Any other one takes
			// the toggle background colour from the white-label settings.
			if (_wlsvm.WhiteLabelIdentifier != DorveNo.Common.Enums.WhiteLabelIdentifiers.Touring)
			{
				// Color.FromHex parses the configured string, so the setting must be a valid hex
				// colour.
				BackgroundFrameColor = Color.FromHex(_wlsvm.WhiteLabelSettings.global.toggleControlBackgroundColor);
			}			
		}
		
		#endregion
		
		/// <summary>
		/// The response is kept so NextStepExecute can copy the user's Sub value into the profile
		/// as its itsme user code.
		/// </summary>
		private ItsmeVerificationResponse _itsmeUser;
		
        private void SetupGdprValues()
        {
	        // The button starts with the tertiary colours, which mark the disabled look, and
	        // UpdateValidationButton at the end of this method may switch them to the primary
	        // ones.
	        TitleColor = _wlsvm.WhiteLabelSettings.global.secondaryText.color;

	        ButtonColor = _wlsvm.WhiteLabelSettings.global.tertiaryButton.backgroundColor;
	        ButtonTextColor = _wlsvm.WhiteLabelSettings.global.tertiaryButton.textColor;
	        TextColor = _wlsvm.WhiteLabelSettings.global.primaryText.color;
	        
	        // Only cells 1 and 2 carry configurable codes, and they are the only cells sent with
	        // the registration.
	        GdprTermsCell1 = new GDPROptionCell(new GDPROption
	        {
		        code = _wlsvm.WhiteLabelSettings.gdpr.gdprTerms.code1,
		        isMandatory = true,
		        isHelpMandatory = true,
		        label = _wlsvm.WhiteLabelSettings.gdpr.gdprTerms.checkBox1,
		        title = _wlsvm.WhiteLabelSettings.gdpr.gdprTerms.checkBox1Title,
		        helpFileLocation = _wlsvm.WhiteLabelSettings.gdpr.gdprTerms.terms1
	        }, false);
	        
			GdprTermsCell2 = new GDPROptionCell(new GDPROption
	        {
		        code = _wlsvm.WhiteLabelSettings.gdpr.gdprTerms.code2,
		        isMandatory = true,
		        isHelpMandatory = true,
		        label = _wlsvm.WhiteLabelSettings.gdpr.gdprTerms.checkBox2,
		        title = _wlsvm.WhiteLabelSettings.gdpr.gdprTerms.checkBox2Title,
		        helpFileLocation = _wlsvm.WhiteLabelSettings.gdpr.gdprTerms.terms2
	        }, false);
			
			// The privacy note and terms cells share one fixed code and are never added to the
			// GDPR option list. They exist only to open their documents through
			// SelectTermsAccepted.
			GdprPrivacyNote = new GDPROptionCell(new GDPROption
	        {
		        code = "PrivacyNoteNothingToValidateShouldntBeUsed",
		        isMandatory = true,
		        isHelpMandatory = true,
		        label = _wlsvm.WhiteLabelSettings.gdpr.gdprTerms.privacyNoteTitle,
		        title = _wlsvm.WhiteLabelSettings.gdpr.gdprTerms.privacyNoteTitle,
		        helpFileLocation = _wlsvm.WhiteLabelSettings.gdpr.gdprTerms.privacyNote
	        }, true);
			
			TermsAndConditions = new GDPROptionCell(new GDPROption
	        {
		        code = "PrivacyNoteNothingToValidateShouldntBeUsed",
		        isMandatory = true,
		        isHelpMandatory = true,
		        label = _wlsvm.WhiteLabelSettings.gdpr.gdprTerms.conditionsTitle,
		        title = _wlsvm.WhiteLabelSettings.gdpr.gdprTerms.conditionsTitle,
		        helpFileLocation = _wlsvm.WhiteLabelSettings.gdpr.gdprTerms.conditions
	        }, true);

	        // A checkbox is hidden only when its label setting is null. An empty label still
	        // leaves it visible.
	        if (_wlsvm.WhiteLabelSettings.gdpr.gdprTerms.checkBox1 == null)
	        	IsCheckBox1Visible = false;
			
	        if (_wlsvm.WhiteLabelSettings.gdpr.gdprTerms.checkBox2 == null)
	        	IsCheckBox2Visible = false;

	        // This call needs GdprTermsCell1 and GdprTermsCell2 to be built first, since it reads
	        // their IsAccepted values.
	        UpdateValidationButton();
			
        }

        public override void LoadData(NavigationParameters navigationParameters)
        {
	        // The parameters go into the inherited field, and the first and last name keys are
	        // removed if present, so they do not reach later readers of the same object.
	        _navigationParameters = navigationParameters;
	        if (navigationParameters.Parameters.ContainsKey("LastNameInfoKey"))
	        {
		        navigationParameters.Parameters.Remove("LastNameInfoKey");
	        }
	        
	        if (navigationParameters.Parameters.ContainsKey("FirstNameInfoKey")) 
	        {
		        navigationParameters.Parameters.Remove("FirstNameInfoKey");
	        }
        }
        
        /// <summary>
        /// Navigation events do nothing here, because the data arrives through the constructor and
        /// LoadData.
        /// </summary>
        public void NavigatedFrom()
		{
		}

		public void NavigatedTo(NavigationParameters navigationParameters)
		{
		}

		/// <summary>
		/// Returns the translated message for the first failing check, in this order: first name,
		/// last name, phone, email. It returns an empty string when every check passes. Trimmed
		/// values are written back to the bound properties.
		/// </summary>
		private string CheckFields()
        {
            if (string.IsNullOrEmpty(FirstName))
                return TranslatorManager.GetTranslation("EmptyFirstName");

            // A whitespace-only name passes the empty check but trims to "". The pattern needs at
            // least one character, so the user gets InvalidFirstName rather than EmptyFirstName.
            FirstName = FirstName.Trim();
            // Allows ASCII and accented letters plus space, comma, period, apostrophe and hyphen.
            // "Anne-Marie O'Neil" passes and "R2" fails.
            if (!Regex.IsMatch(FirstName, @"^[a-zA-ZàáâäãåąčćęèéêëėįìíîïłńòóôöõøùúûüųūÿýżźñçčšžÀÁÂÄÃÅĄĆČĖĘÈÉÊËÌÍÎÏĮŁŃÒÓÔÖÕØÙÚÛÜŲŪŸÝŻŹÑßÇŒÆČŠŽ∂ð ,.'-]+$", RegexOptions.IgnoreCase))
                return TranslatorManager.GetTranslation("InvalidFirstName");

            if (string.IsNullOrEmpty(LastName))
                return TranslatorManager.GetTranslation("EmptyLastName");

            LastName = LastName.Trim();
            if (!Regex.IsMatch(LastName, @"^[a-zA-ZàáâäãåąčćęèéêëėįìíîïłńòóôöõøùúûüųūÿýżźñçčšžÀÁÂÄÃÅĄĆČĖĘÈÉÊËÌÍÎÏĮŁŃÒÓÔÖÕØÙÚÛÜŲŪŸÝŻŹÑßÇŒÆČŠŽ∂ð ,.'-]+$", RegexOptions.IgnoreCase))
                return TranslatorManager.GetTranslation("InvalidLastName");

            // The phone number is checked only for presence, not for format.
            if (string.IsNullOrEmpty(PhoneNumber))
                return TranslatorManager.GetTranslation("EmptyPhone");

            if (string.IsNullOrEmpty(Email))
                return TranslatorManager.GetTranslation("EmptyEmail");

            Email = Email.Trim();
            if (!Regex.IsMatch(Email, @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z", RegexOptions.IgnoreCase))
                return TranslatorManager.GetTranslation("InvalidEmail");

            return string.Empty;
        }

        private void SelectAcceptedExecute(GDPROptionCell option)
        {
            // A tap flips the state, so a second tap on the same cell withdraws acceptance.
            option.IsAccepted = !option.IsAccepted;
            
            UpdateValidationButton();
        }
        
        /// <summary>
        /// Enables the next-step button only when every visible mandatory checkbox is accepted. A
        /// hidden checkbox counts as satisfied, so with checkbox 2 hidden, accepting checkbox 1
        /// alone is enough. If both are hidden, the button is enabled without any tap.
        /// </summary>
        private void UpdateValidationButton()
        {
	        if ((GdprTermsCell1.IsAccepted && GdprTermsCell2.IsAccepted) ||
	            (GdprTermsCell1.IsAccepted && !IsCheckBox2Visible) ||
	            (GdprTermsCell2.IsAccepted && !IsCheckBox1Visible) ||
	            (!IsCheckBox1Visible && !IsCheckBox2Visible))
	        {
				// The enabled state uses the primary button colours. The else branch restores the
				// tertiary ones set in SetupGdprValues.
				ButtonColor = _wlsvm.WhiteLabelSettings.global.primaryButton.backgroundColor;
				ButtonTextColor = _wlsvm.WhiteLabelSettings.global.primaryButton.textColor;
				IsValidationEnabled = true;
	        }
	        else
	        {
		        ButtonColor = _wlsvm.WhiteLabelSettings.global.tertiaryButton.backgroundColor;
		        ButtonTextColor = _wlsvm.WhiteLabelSettings.global.tertiaryButton.textColor;
		        IsValidationEnabled = false;
	        }
        }
        
        private void NextStepExecute()
		{
			// The flag stops a second tap from starting another run while one is in progress. The
			// finally block clears it on every exit path, including the early returns and
			// exceptions.
			if (IsRegistering)
				return;
			
			try
			{
	            IsRegistering = true;

	            // Even if the command fires, nothing happens while the mandatory checkboxes are
	            // not satisfied.
	            if (!_isValidationEnabled)
		            return;
	            
	            var error = CheckFields();
		        var errorTitle = TranslatorManager.GetTranslation("Warning");
	            if (!string.IsNullOrEmpty(error))
	            {
		            ShellViewModel.ShowMessage(errorTitle, error, "Ok");
	                return;
	            }
	            
	            // Only visible checkboxes are sent. With checkbox 2 hidden, the list holds a
	            // single entry for checkbox 1.
	            var opt = new List<GDPROptionDTO>();
	            if (IsCheckBox1Visible) 
	            	opt.Add(new GDPROptionDTO { Code = GdprTermsCell1.GDPROption.code, IsAccepted = GdprTermsCell1.IsAccepted });
	            
	            if (IsCheckBox2Visible) 
	            	opt.Add(new GDPROptionDTO { Code = GdprTermsCell2.GDPROption.code, IsAccepted = GdprTermsCell2.IsAccepted });
	           
	            // The list is stored under "GDPROptions" as an application property rather than on
	            // the profile.
	            ShellViewModel.SetApplicationProperty("GDPROptions", opt);

				// Set profile values
				_profile = new LorreVikProfile();
				_profile.Email = Email;
				_profile.LastName = LastName;
				_profile.FirstName = FirstName;
				_profile.Email = Email;
				// The gender comes from the toggle value, which the constructor set from the itsme
				// gender string.
				_profile.Gender = ToggleMapper.GetProfileGenderValueFromToggle(_profile, GenderValue);
				_profile.Phones = new List<PhoneNumber>();
				// The phone list holds exactly one entry, marked as a verified mobile number.
				var userPhoneNumber = new PhoneNumber();
				userPhoneNumber.number = PhoneNumber;
				userPhoneNumber.isVerified = 1;
				userPhoneNumber.numberTypeEnum = "MOBILE";
				_profile.Phones.Add(userPhoneNumber);
				_profile.IsItsMe = true;
				// The profile is linked to the itsme account through the response's Sub value.
				_profile.ItsMeUserCode = _itsmeUser.user.Sub;

	            // The inherited registration runs with the _profile built above, and IsRegistering
	            // stays true until this call returns.
	            ManageItsMeRegister();
			}
			finally
			{
	            IsRegistering = false;
			}
        }
        
        /// <summary>
        /// Opens the document behind a cell without changing its acceptance. A null option or a
        /// missing help file location does nothing.
        /// </summary>
        private void SelectTermsAcceptedExecute(GDPROptionCell option)
        {
	        if (option?.GDPROption?.helpFileLocation == null)
		        return;
	        
	        var navigationParams = new NavigationParameters();
	        navigationParams.Parameters.Add("ValidatingGDPROption", option.GDPROption);
	        // The terms page is addressed by its assembly-qualified type name, and it receives the
	        // option under "ValidatingGDPROption".
	        ShellViewModel.NavigateToModulePage("DorveNo.Terms.Views.Terms, DorveNo.Terms", false,
		        navigationParams, true);
        }

        private void BackExecute()
        {
            // Goes back to the previous page, with no navigation parameters passed.
            ShellViewModel.NavigateToPrevious(false, null, true);
        }
	}
}
