/*
 * Drives the consent step of onboarding. It builds four option cells from the white-label settings
 * held by the shell, tracks which of the two checkboxes are shown and accepted, and colours and
 * enables the next button to match. Tapping a checkbox toggles its cell, while tapping a terms
 * link opens the terms module page with that option; the page's result comes back through
 * NavigatedTo, which matches it to a checkbox cell by code. Every change ends in
 * UpdateValidationButton, so IsValidationEnabled and the button colours stay in step with
 * acceptance. On next, the codes and states of the visible checkboxes are stored as an application
 * property before moving on to phone-number subscription.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using MobileFabric.Infrastructure.Classes;
using MobileFabric.Infrastructure.Interfaces;
using Microsoft.Practices.Unity;
using DorveNo.Common.Classes;
using DorveNo.Common.Interfaces;
using Xamarin.Forms;
using DorveNo.Common.Helpers;
using DorveNo.Common.Converters;
using DorveNo.Onboarding.Views;
using DorveNo.DataTransferObjects;
using DorveNo.DataTransferObjects.DTO;

namespace DorveNo.Onboarding.ViewModels
{
    public class GDPRViewModel : MyViewModel, INavigated
    {

        /// <summary>
        /// White-label settings are read once in the constructor. UpdateValidationButton reads its
        /// button colours from them, so they must be non-null whenever that method runs.
        /// </summary>
        private WhiteLabelSettings _wlsvm;

        private bool _isRegister;
        public bool IsRegister
        {
            get { return _isRegister; }
            set { SetField(ref _isRegister, value); }
        }

        /// <summary>
        /// Mirrors the decision made in UpdateValidationButton; NextStepExecute reads the backing
        /// field and does nothing while it is false.
        /// </summary>
        private bool _isValidationEnabled;
        public bool IsValidationEnabled
        {
            get { return _isValidationEnabled; }
            set { SetField(ref _isValidationEnabled, value); }
        }

        private string _titleColor;
        public string TitleColor
        {
            get { return _titleColor; }
            set { SetField(ref _titleColor, value); }
        }
        private GDPROptionCell _gdprTermsCell1;
        public GDPROptionCell GdprTermsCell1
        {
            get { return _gdprTermsCell1; }
            set { SetField(ref _gdprTermsCell1, value); }
        }

        private GDPROptionCell _gdprTermsCell2;
        public GDPROptionCell GdprTermsCell2
        {
            get { return _gdprTermsCell2; }
            set { SetField(ref _gdprTermsCell2, value); }
        }

        private GDPROptionCell _gdprPrivacyNote;
        public GDPROptionCell GdprPrivacyNote
        {
            get { return _gdprPrivacyNote; }
            set { SetField(ref _gdprPrivacyNote, value); }
        }

        private GDPROptionCell _termsAndConditions;
        public GDPROptionCell TermsAndConditions
        {
            get { return _termsAndConditions; }
            set { SetField(ref _termsAndConditions, value); }
        }

        private string _buttonColor;
        public string ButtonColor
        {
            get { return _buttonColor; }
            set { SetField(ref _buttonColor, value); }
        }

        private string _buttonTextColor;
        public string ButtonTextColor
        {
            get { return _buttonTextColor; }
            set { SetField(ref _buttonTextColor, value); }
        }

        private string _textColor;
        public string TextColor
        {
            get { return _textColor; }
            set { SetField(ref _textColor, value); }
        }

        private ImageSource _backgroundImage;
        public ImageSource BackgroundImage
        {
            get { return _backgroundImage; }
            set { SetField(ref _backgroundImage, value); }
        }

        private bool _isTermsAccepted;
        public bool IsTermsAccepted
        {
            get { return _isTermsAccepted; }
            set { SetField(ref _isTermsAccepted, value); }
        }

        /// <summary>
        /// Set to false in the constructor when the white-label label for checkbox 1 is null. A
        /// hidden checkbox is left out of the submitted options and no longer blocks the next
        /// button.
        /// </summary>
        private bool _isCheckBox1Visible;
        public bool IsCheckBox1Visible
        {
            get { return _isCheckBox1Visible; }
            set { SetField(ref _isCheckBox1Visible, value); }
        }

        /// <summary>
        /// Same rule as IsCheckBox1Visible, driven by the label for checkbox 2.
        /// </summary>
        private bool _isCheckBox2Visible;
        public bool IsCheckBox2Visible
        {
            get { return _isCheckBox2Visible; }
            set { SetField(ref _isCheckBox2Visible, value); }
        }

        /// <summary>
        /// Bound to the checkbox itself and toggles acceptance of the cell passed as parameter.
        /// Each read of the property builds a new Command.
        /// </summary>
        public ICommand SelectAcceptedCommand
        {
            get { return new Command<GDPROptionCell>(SelectAcceptedExecute); }
        }

        /// <summary>
        /// Bound to a terms link. It opens the terms page for the cell passed as parameter instead
        /// of changing acceptance directly.
        /// </summary>
        public ICommand SelectTermsAccepted
        {
            get { return new Command<GDPROptionCell>(SelectTermsAcceptedExecute); }
        }

        public ICommand NextStepCommand
        {
            get { return new Command(NextStepExecute); }
        }

        /// <summary>
        /// Returns to the previous page without storing any acceptance.
        /// </summary>
        public ICommand BackCommand
        {
            get { return new Command(OnButtonPress); }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GDPRViewModel"/> class.
        /// </summary>
        /// <param name="container">Used for DependencyInjection</param>
        /// <param name="shellViewModel">Used for DependencyInjection</param>
        public GDPRViewModel(IUnityContainer container, IShellViewModel shellViewModel)
            : base(container, shellViewModel)
        {
            // Default visibility of GDPR / Handled onboarding from white label !
            _isCheckBox1Visible = true;
            _isCheckBox2Visible = true;

            // Settings are only available when the shell implements IWhiteLabelSettings; otherwise
            // _wlsvm stays null and the else branch leaves the page.
            _wlsvm = (ShellViewModel as IWhiteLabelSettings)?.WhiteLabelSettings;

            var converter = new WhiteLabelImageToImageSourceConverter();

            if (_wlsvm != null)
            {
                BackgroundImage = converter.Convert(_wlsvm.global.backgroungImage, null, null, null) as ImageSource;

                TitleColor = _wlsvm.global.secondaryText.color;

                // The button starts in the tertiary style; UpdateValidationButton below switches
                // it to the primary style once the acceptance rule holds.
                ButtonColor = _wlsvm.global.tertiaryButton.backgroundColor;
                ButtonTextColor = _wlsvm.global.tertiaryButton.textColor;

                TextColor = _wlsvm.global.primaryText.color;

                // Both checkbox cells are mandatory and carry their own code, which NavigatedTo
                // and NextStepExecute use to identify them. helpFileLocation is the document the
                // terms page shows.
                GdprTermsCell1 = new GDPROptionCell(new GDPROption()
                {
                    code = _wlsvm.gdpr.gdprTerms.code1,
                    isMandatory = true,
                    isHelpMandatory = true,
                    label = _wlsvm.gdpr.gdprTerms.checkBox1,
                    title = _wlsvm.gdpr.gdprTerms.checkBox1Title,
                    helpFileLocation = _wlsvm.gdpr.gdprTerms.terms1
                });

                GdprTermsCell2 = new GDPROptionCell(new GDPROption()
                {
                    code = _wlsvm.gdpr.gdprTerms.code2,
                    isMandatory = true,
                    isHelpMandatory = true,
                    label = _wlsvm.gdpr.gdprTerms.checkBox2,
                    title = _wlsvm.gdpr.gdprTerms.checkBox2Title,
                    helpFileLocation = _wlsvm.gdpr.gdprTerms.terms2
                });

                // The privacy note and conditions cells act only as links. They share one code,
                // are never compared in NavigatedTo and are never added to the submitted options.
                GdprPrivacyNote = new GDPROptionCell(new GDPROption()
                {
                    code = "PrivacyNoteNothingToValidateShouldntBeUsed",
                    isMandatory = true,
                    isHelpMandatory = true,
                    label = _wlsvm.gdpr.gdprTerms.privacyNoteTitle,
                    title = _wlsvm.gdpr.gdprTerms.privacyNoteTitle,
                    helpFileLocation = _wlsvm.gdpr.gdprTerms.privacyNote
                }, true);

                TermsAndConditions = new GDPROptionCell(new GDPROption()
                {
                    code = "PrivacyNoteNothingToValidateShouldntBeUsed",
                    isMandatory = true,
                    isHelpMandatory = true,
                    label = _wlsvm.gdpr.gdprTerms.conditionsTitle,
                    title = _wlsvm.gdpr.gdprTerms.conditionsTitle,
                    helpFileLocation = _wlsvm.gdpr.gdprTerms.conditions
                }, true);

                // A missing label hides the checkbox. This has to happen before
                // UpdateValidationButton, so that a hidden checkbox is already treated as not
                // required.
                if (_wlsvm.gdpr.gdprTerms.checkBox1 == null)
                {
                    IsCheckBox1Visible = false;
                }

                if (_wlsvm.gdpr.gdprTerms.checkBox2 == null)
                {
                    IsCheckBox2Visible = false;
                }

                // With checkBox2 null and nothing accepted, checkbox 2 is hidden but cell 1 is not
                // accepted, so the button starts disabled. With both labels null it starts
                // enabled.
                UpdateValidationButton();
            }
            else
            {
                // Without settings the cells stay null, so the page goes back instead of showing.
                ShellViewModel.NavigateToPrevious();
            }
        }

        public override void LoadData(NavigationParameters navigationParameters)
        {

        }

        public void NavigatedFrom()
        {

        }

        public void NavigatedTo(NavigationParameters navigationParameters)
        {
            // Only the terms page's result carries this key; any other arrival changes nothing.
            if (navigationParameters.Parameters.ContainsKey("ValidatingGDPROption"))
            {
                var gdprOption = navigationParameters.Parameters["ValidatingGDPROption"] as GDPROption;
                if (gdprOption != null)
                {
                    GDPROptionCell gdprOptionCell = null;
                    // Matching is by code, and cell 1 is checked first, so if both codes were
                    // equal cell 1 would receive the result. An option whose code matches neither
                    // checkbox, such as the privacy note, is ignored.
                    if (GdprTermsCell1.GDPROption.code == gdprOption.code)
                    {
                        gdprOptionCell = GdprTermsCell1;
                    }
                    else if (GdprTermsCell2.GDPROption.code == gdprOption.code)
                    {
                        gdprOptionCell = GdprTermsCell2;
                    }

                    if (gdprOptionCell != null)
                    {
                        // The terms page's decision sets both acceptance and isHelpSeen, so
                        // declining there also clears isHelpSeen.
                        gdprOptionCell.IsAccepted = gdprOption.isAccepted;
                        gdprOptionCell.isHelpSeen = gdprOption.isAccepted;

                        UpdateValidationButton();
                    }
                }
            }
        }

        private void SelectAcceptedExecute(GDPROptionCell option)
        {
            // Flips the state, so tapping an accepted box unaccepts it. The button is re-evaluated
            // either way.
            option.IsAccepted = !option.IsAccepted;

            UpdateValidationButton();
        }

        /// <summary>
        /// The button turns active when every visible checkbox is accepted. If both checkboxes are
        /// hidden it is active without any tap.
        /// </summary>
        private void UpdateValidationButton()
        {
            // Example: checkbox 1 visible and accepted, checkbox 2 hidden; the second clause holds
            // and the primary style is applied. Both visible with only cell 2 accepted; no clause
            // holds and the tertiary style returns.
            if ((GdprTermsCell1.IsAccepted && GdprTermsCell2.IsAccepted)
            || (GdprTermsCell1.IsAccepted && !IsCheckBox2Visible)
            || (GdprTermsCell2.IsAccepted && !IsCheckBox1Visible)
            || (!IsCheckBox1Visible && !IsCheckBox2Visible))
            {
                ButtonColor = _wlsvm.global.primaryButton.backgroundColor;
                ButtonTextColor = _wlsvm.global.primaryButton.textColor;

                IsValidationEnabled = true;
            }
            else
            {
                ButtonColor = _wlsvm.global.tertiaryButton.backgroundColor;
                ButtonTextColor = _wlsvm.global.tertiaryButton.textColor;

                IsValidationEnabled = false;
            }
        }

        private void NextStepExecute()
        {

            // The command stays bound while the button is disabled, so this guard stops a tap from
            // advancing.
            if (!_isValidationEnabled)
                return;

            // Only visible checkboxes are sent; with both hidden the stored list is empty.
            var options = new List<GDPROptionDTO>();
            if (IsCheckBox1Visible)
            {
                options.Add(new GDPROptionDTO() { Code = GdprTermsCell1.GDPROption.code, IsAccepted = GdprTermsCell1.IsAccepted });
            }

            if (IsCheckBox2Visible)
            {
                options.Add(new GDPROptionDTO() { Code = GdprTermsCell2.GDPROption.code, IsAccepted = GdprTermsCell2.IsAccepted });
            }

            // Stored under GDPROptions before navigating, so the list is already in place when the
            // next page opens.
            ShellViewModel.SetApplicationProperty("GDPROptions", options);

            ShellViewModel.NavigateToPage(typeof(SubscribePhoneNumber));
        }
        private void SelectTermsAcceptedExecute(GDPROptionCell option)
        {
            // A null parameter, or a cell with no document to show, is ignored.
            if (option?.GDPROption?.helpFileLocation == null)
            {
                return;
            }

            var navParams = new NavigationParameters();
            navParams.Parameters.Add("ValidatingGDPROption", option.GDPROption);

            // Opened by assembly-qualified name, in the navigation stack as the Terms page goes back
            // (only its SYNEVEL case is modal); its result comes back through NavigatedTo under the same key.
            ShellViewModel.NavigateToModulePage("DorveNo.Terms.Views.Terms, DorveNo.Terms", parameters: navParams);
        }

        private void OnButtonPress()
        {
            ShellViewModel.NavigateToPrevious();
        }
    }
}
