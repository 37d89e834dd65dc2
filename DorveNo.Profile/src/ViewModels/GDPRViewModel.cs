/*
 * Drives the profile's GDPR consent screen, with colours, consent options and mailing buttons
 * taken from the white-label settings. Each option cell starts from the acceptance stored in the
 * current user profile. Tapping an option whose help must be read first opens the Terms page and
 * passes the option along. NavigatedTo later applies the acceptance that page returns. The
 * next-step command checks that mandatory options are accepted, saves every option, reloads the
 * profile into the shell and navigates back. Mailing buttons ask for confirmation before the mail
 * request is sent.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Microsoft.Practices.Unity;
using Xamarin.Forms;
using MobileFabric.Infrastructure.Classes;
using MobileFabric.Infrastructure.Interfaces;
using MobileFabric.Communication.Classes;
using DorveNo.Common.Classes;
using DorveNo.Common.Converters;
using DorveNo.Common.Interfaces;
using DorveNo.DataTransferObjects.DTO;
using DorveNo.Operations.Profile;

namespace DorveNo.Profile.ViewModels
{
    public class GDPRViewModel : MyViewModel, INavigated
    {
        #region attribute
        WhiteLabelSettings _wlsvm;
        string _token;
        LorreVikProfile _profile;

        ObservableCollection<GDPRMailingButton> _functions;

        bool _isRegister;
        bool _isOptionsVisible;
        string _titleColor;
        string _buttonColor;
        string _buttonTextColor;
        string _textColor;
        ImageSource _backgroundImage;
        ObservableCollection<GDPROptionCell> _gdprOptions;
        GDPROptionCell _gdprPrivacyNote;
        bool _isTermsAccepted;

        #endregion

        #region public properties

        public ObservableCollection<GDPRMailingButton> Functions
        {
            get { return _functions; }
            set { SetField(ref _functions, value, nameof(Functions)); }
        }

        public bool IsRegister
        {
            get { return _isRegister; }
            set { SetField(ref _isRegister, value, nameof(IsRegister)); }
        }

        public bool IsOptionsVisible
        {
            get { return _isOptionsVisible; }
            set { SetField(ref _isOptionsVisible, value, nameof(IsOptionsVisible)); }
        }

        public string TitleColor
        {
            get { return _titleColor; }
            set { SetField(ref _titleColor, value, nameof(TitleColor)); }
        }

        public string ButtonColor
        {
            get { return _buttonColor; }
            set { SetField(ref _buttonColor, value, nameof(ButtonColor)); }
        }

        public string ButtonTextColor
        {
            get { return _buttonTextColor; }
            set { SetField(ref _buttonTextColor, value, nameof(ButtonTextColor)); }
        }

        public string TextColor
        {
            get { return _textColor; }
            set { SetField(ref _textColor, value, nameof(TextColor)); }
        }

        public ImageSource BackgroundImage
        {
            get { return _backgroundImage; }
            set { SetField(ref _backgroundImage, value, nameof(BackgroundImage)); }
        }

        public ObservableCollection<GDPROptionCell> GdprOptions
        {
            get => _gdprOptions;
            set { SetField(ref _gdprOptions, value, nameof(GdprOptions)); }
        }

        public GDPROptionCell GdprPrivacyNote
        {
            get => _gdprPrivacyNote;
            set { SetField(ref _gdprPrivacyNote, value, nameof(GdprPrivacyNote)); }
        }

        public bool IsTermsAccepted
        {
            get { return _isTermsAccepted; }
            set { SetField(ref _isTermsAccepted, value, nameof(IsTermsAccepted)); }
        }

        #endregion

        #region Command
        public ICommand SelectAcceptedCommand
        {
            get
            {
                // Each read of a command property builds a new Command instance around the private
                // handler.
                return new Command<GDPROptionCell>(SelectAcceptedExecute);
            }
        }

        public ICommand SelectTermsAccepted
        {
            get
            {
                return new Command<GDPROptionCell>(SelectTermsAcceptedExecute);
            }
        }

        public ICommand NextStepCommand
        {
            get
            {
                return new Command(NextStepExecute);
            }
        }

        public ICommand GDPRMailCommand
        {
            get
            {
                return new Command<GDPRMailingButton>(GDPRMailExecute);
            }
        }

        public ICommand BackCommand
        {
            get
            {
                return new Command(() => ShellViewModel.NavigateToPrevious());
            }
        }
        #endregion

        #region constructor
        public GDPRViewModel(IUnityContainer container, IShellViewModel shellViewModel) : base(container, shellViewModel)
        {
            // The settings come from the shell only when it implements IWhiteLabelSettings. Only
            // functions flagged profileVisible become mailing buttons.
            _wlsvm = (ShellViewModel as IWhiteLabelSettings)?.WhiteLabelSettings;
            Functions = new ObservableCollection<GDPRMailingButton>(_wlsvm.gdpr.gdprOptin.gdprFunctions.Where(o => o.profileVisible));

            // The token is fetched once here and reused for every save, profile and mail call made
            // from this screen.
            _token = ShellViewModel.GetUserToken(true);
            _profile = ShellViewModel.GetUser<LorreVikProfile>();
            new WhiteLabelImageToImageSourceConverter();

            BackgroundImage = null;

            TitleColor = _wlsvm.global.primaryButton.textColor;
            ButtonColor = _wlsvm.global.secondaryButton.backgroundColor;
            ButtonTextColor = _wlsvm.global.secondaryButton.textColor;
            TextColor = _wlsvm.MyProfile.labelColor;

            List<GDPROptionCell> optionCells = new List<GDPROptionCell>();

            // Each missing link in the settings chain falls back to an empty list. With no visible
            // options, GdprOptions is empty and IsOptionsVisible below becomes false.
            foreach (var option in _wlsvm?.gdpr?.gdprOptin?.gdprOptions?.Where(o => o.profileVisible) ?? (new List<GDPROption>()))
            {
                // The initial acceptance is found by matching the profile's Code to the setting's
                // code. For example, a setting with code "A" and a profile entry "A" with
                // IsAccepted true gives a cell that starts accepted. With no match or no profile,
                // the cell starts unaccepted.
                optionCells.Add(new GDPROptionCell(option, _profile?.GDPROptions?.FirstOrDefault(o => o.Code == option.code)?.IsAccepted ?? false));
            }

            GdprOptions = new ObservableCollection<GDPROptionCell>(optionCells);
            IsOptionsVisible = GdprOptions.Count > 0;
            // The privacy note is a separate cell built from the terms settings and created
            // already accepted. It is not in GdprOptions, so CheckFields and the save step never
            // see it.
            GdprPrivacyNote = new GDPROptionCell(new GDPROption()
            {
                code = "PrivacyNoteNothingToValidateShouldntBeUsed",
                isMandatory = true,
                isHelpMandatory = true,
                label = _wlsvm.gdpr.gdprTerms.privacyNoteTitle,
                title = _wlsvm.gdpr.gdprTerms.privacyNoteTitle,
                helpFileLocation = _wlsvm.gdpr.gdprTerms.privacyNote
            }, true);
        }
        #endregion

        #region INavigatedImplementation

        /// <summary>
        /// This method is called on the viewModel during the navigation From.
        /// </summary>
        public void NavigatedFrom() {}

        /// <inheritdoc />
        /// <summary>
        /// This method is called on the viewModel during the navigation To.
        /// </summary>
        /// <param name="navigationParameters"></param>
        public void NavigatedTo(NavigationParameters navigationParameters)
        {
            // The Terms page hands the option back under the same key that
            // SelectTermsAcceptedExecute uses to send it.
            if (navigationParameters.Parameters.ContainsKey("ValidatingGDPROption"))
            {
                var temp = navigationParameters.Parameters["ValidatingGDPROption"] as GDPROption;
                if (temp != null)
                {
                    // The returned object is matched by code rather than by reference, so an
                    // option that was copied on the way back still updates the right cell.
                    var option = GdprOptions.FirstOrDefault(o => o.GDPROption.code == temp.code);
                    if (option != null)
                    {
                        // Both flags take the returned value. If the user declines, the cell is
                        // unaccepted and its help counts as unseen, so the next tap opens the
                        // Terms page again.
                        option.IsAccepted = temp.isAccepted;
                        option.isHelpSeen = temp.isAccepted;
                    }
                }
            }
        }
        #endregion

        #region event listener
        /// <summary>
        /// Only an unaccepted option whose help is mandatory and not yet seen is redirected to the
        /// Terms page. Every other tap toggles it, so an accepted option can be switched off
        /// without reopening its help.
        /// </summary>
        void SelectAcceptedExecute(GDPROptionCell option)
        {
            if (!option.IsAccepted && option.GDPROption.isHelpMandatory && !option.isHelpSeen)
            {
                SelectTermsAcceptedExecute(option);
                return;
            }

            option.IsAccepted = !option.IsAccepted;
        }

        void SelectTermsAcceptedExecute(GDPROptionCell option)
        {
            // With no help file there is nothing to show, so the tap is ignored. An option that
            // needs its help seen but has no help file stays unaccepted after a tap.
            if (option?.GDPROption?.helpFileLocation == null)
            {
                return;
            }
            var nvgParameterToGDPRValidatingPage = new NavigationParameters();
            // The same GDPROption object is passed to the Terms page, which is expected to return
            // it with isAccepted set.
            nvgParameterToGDPRValidatingPage.Parameters.Add("ValidatingGDPROption", option.GDPROption);
            ShellViewModel.NavigateToModulePage("DorveNo.Terms.Views.Terms, DorveNo.Terms", parameters: nvgParameterToGDPRValidatingPage);
        }

        void NextStepExecute()
        {
            string informationTitle = TranslatorManager.GetTranslation("Information");
            // CheckFields returns an empty string when the form is valid, and otherwise the first
            // error message.
            string checkFields = CheckFields();

            if (!string.IsNullOrEmpty(checkFields))
            {
                ShellViewModel.ShowMessage(informationTitle, checkFields);
            }
            else
            {
                CallAuthorizedService(async () =>
                {
                    // Every option in GdprOptions is sent with its current state, not only those
                    // the user changed.
                    List<GDPROptionDTO> changedOptions = new List<GDPROptionDTO>();
                    foreach (GDPROptionCell item in GdprOptions)
                    {
                        changedOptions.Add(new GDPROptionDTO() { Code = item.GDPROption.code, IsAccepted = item.IsAccepted });
                    }

                    // The save finishes before the profile is fetched again. The refreshed
                    // profile, stored in the shell, then holds the new acceptances for later
                    // screens.
                    await ProfileOperations.SaveGDPROptions(changedOptions, _token);

                    LorreVikProfile profile = await ProfileOperations.GetProfile(_token);
                    ShellViewModel.SetUser(profile);
                    ShellViewModel.NavigateToPrevious();
                });
            }
        }

        void GDPRMailExecute(GDPRMailingButton button)
        {
            string okLabel = TranslatorManager.GetTranslationWhiteLabel(button.confirmationOk);
            string cancelLabel = TranslatorManager.GetTranslationWhiteLabel(button.confirmationCancel);
            string informationTitle = TranslatorManager.GetTranslation("Information");
            string confirmationText = TranslatorManager.GetTranslationWhiteLabel(button.confirmationText);
            // The mail request is made only from the OK callback, so cancelling sends nothing.
            ShellViewModel.ShowOkCancelDialog(informationTitle, confirmationText, okLabel, cancelLabel,
            () => 
            {
                CallAuthorizedService(async () =>
                {
                    await ProfileOperations.SendMail(button, _token);
                });
            });
        }

        string CheckFields()
        {
            // Options are checked in collection order, and the first mandatory one that is still
            // unaccepted wins. For example, with mandatory options A and B both unaccepted, only
            // A's error message is shown.
            foreach (GDPROptionCell go in GdprOptions)
            {
                if (go.GDPROption.isMandatory && go.IsAccepted == false)
                {
                    // errorMessage is a white-label multi-language value, so it is turned into
                    // display text through the converter before it is returned.
                    return new IWhiteLabelMultiLanguageToStringConverter().Convert(go.GDPROption.errorMessage, null, null, null) as string;
                }
            }
            // An empty result also covers an empty GdprOptions collection, so a screen with no
            // options always passes the check.
            return string.Empty;
        }
        #endregion
    }
}
