/*
 * Drives the GDPR consent step of onboarding, configured from the shell's white-label settings.
 * The constructor reads colours, the background, the sign-up-visible consent options and flags for
 * the help button, additional text and preferred channel, then builds display-only cells for the
 * privacy note and the terms. Document taps open the Terms page with a GDPROption under
 * "ValidatingGDPROption", and NavigatedTo copies a returned acceptance onto the matching cell in
 * GdprOptions. The next step checks mandatory options, saves all choices with the token taken at
 * construction, refreshes the shell's user and opens the add-vehicle page. GdprOptions is the
 * shared state read by validation, saving and navigation results.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Practices.Unity;
using MobileFabric.Communication.Classes;
using MobileFabric.Infrastructure.Classes;
using MobileFabric.Infrastructure.Interfaces;
using DorveNo.Common.Classes;
using DorveNo.Common.Converters;
using DorveNo.Common.Interfaces;
using DorveNo.DataTransferObjects.DTO;
using DorveNo.Operations.Profile;
using Xamarin.Forms;

namespace DorveNo.Onboarding.ViewModels
{
    public class GDPROptinsViewModel : MyViewModel, INavigated
    {

        #region Propriétés

        /// <summary>
        /// White-label settings taken from the shell; they supply the styling, option definitions
        /// and document locations used here and again when the additional text is opened.
        /// </summary>
        private WhiteLabelSettings _wlsvm;

        /// <summary>
        /// Read once in the constructor and reused for both the save call and the profile reload.
        /// </summary>
        private string _token;

        public bool IsRegister
        {
            get => _isRegister;
            set => SetField(ref _isRegister, value);
        }

        public string TitleColor
        {
            get => _titleColor;
            set => SetField(ref _titleColor, value);
        }

        public string ButtonColor
        {
            get => _buttonColor;
            set => SetField(ref _buttonColor, value);
        }

        public string ButtonTextColor
        {
            get => _buttonTextColor;
            set => SetField(ref _buttonTextColor, value);
        }

        public string TextColor
        {
            get => _textColor;
            set => SetField(ref _textColor, value);
        }


        public ImageSource BackgroundImage
        {
            get => _backgroundImage;
            set => SetField(ref _backgroundImage, value);
        }

        public ObservableCollection<GDPROptionCell> GdprOptions
        {
            get => _gdprOptions;
            set => SetField(ref _gdprOptions, value);
        }

        public GDPROptionCell GdprPrivacyNote
        {
            get => _gdprPrivacyNote;
            set => SetField(ref _gdprPrivacyNote, value);
        }

        public GDPROptionCell TermsAndConditions
        {
            get => _termsAndConditions;
            set => SetField(ref _termsAndConditions, value);
        }

        public bool IsTermsAccepted
        {
            get => _isTermsAccepted;
            set => SetField(ref _isTermsAccepted, value);
        }

        public bool IsHelpButtonVisible
        {
            get => _isHelpButtonVisible;
            set => SetField(ref _isHelpButtonVisible, value);
        }

        public bool IsAdditionalTextVisible
        {
            get => _isAdditionalTextVisible;
            set => SetField(ref _isAdditionalTextVisible, value);
        }

        public bool IsPreferedChannelVisible
        {
            get => _isPreferedChannelVisible;
            set => SetField(ref _isPreferedChannelVisible, value);
        }

        public List<string> PreferedChannelList
        {
            get => _preferedChannelList;
            set => SetField(ref _preferedChannelList, value);
        }

        public string SelectedChannel
        {
            get => _selectedChannel;
            set => SetField(ref _selectedChannel, value);
        }

        private bool _isRegister;
        private string _titleColor;
        private string _buttonColor;
        private string _buttonTextColor;
        private string _textColor;
        private ImageSource _backgroundImage;
        private ObservableCollection<GDPROptionCell> _gdprOptions;
        private GDPROptionCell _gdprPrivacyNote;
        private GDPROptionCell _termsAndConditions;
        private bool _isTermsAccepted;
        private bool _isHelpButtonVisible;
        private bool _isAdditionalTextVisible;
        private bool _isPreferedChannelVisible;
        private List<string> _preferedChannelList;
        private string _selectedChannel;

        #endregion

        #region Commandes

        /// <summary>
        /// Each getter returns a new Command; the three generic ones expect the tapped
        /// GDPROptionCell as their command parameter.
        /// </summary>
        public ICommand HelpButtonGdprOptinCommand => new Command<GDPROptionCell>(HelpButtonGdprOptinCommandExecute);
        public ICommand SelectAcceptedCommand => new Command<GDPROptionCell>(SelectAcceptedExecute);
        public ICommand SelectTermsAccepted => new Command<GDPROptionCell>(SelectTermsAcceptedExecute);
        public ICommand SelectAdditionnalText => new Command(SelectAdditionnalTextExecute);
        public ICommand NextStepCommand => new Command(NextStepExecute);
        public ICommand BackCommand => new Command(BackExecute);


        #endregion

        /// <summary>
        /// Constructeur
        /// </summary>
        public GDPROptinsViewModel(IUnityContainer container, IShellViewModel shellViewModel) : base(container, shellViewModel)
        {
            _wlsvm = (ShellViewModel as IWhiteLabelSettings)?.WhiteLabelSettings;

            WhiteLabelImageToImageSourceConverter ImageConverter = new WhiteLabelImageToImageSourceConverter();
            _token = ShellViewModel.GetUserToken();
            // The converter is called directly rather than through a binding, so every argument
            // except the value is null.
            BackgroundImage = ImageConverter.Convert(_wlsvm.global.backgroungImage, null, null, null) as Xamarin.Forms.ImageSource;
            TitleColor = _wlsvm.global.secondaryText.color;
            ButtonColor = _wlsvm.global.primaryButton.backgroundColor;
            ButtonTextColor = _wlsvm.global.primaryButton.textColor;
            TextColor = _wlsvm.global.primaryText.color;

            List<GDPROptionCell> OptionsList = new List<GDPROptionCell>();

            // Only options flagged signupVisible become cells, each starting from its own
            // isChecked value; a missing link anywhere in the chain gives an empty list rather
            // than an exception.
            foreach (GDPROption gdprOption in _wlsvm?.gdpr?.gdprOptin?.gdprOptions?.Where(o => o.signupVisible) ?? new List<GDPROption>())
            {
                OptionsList.Add(new GDPROptionCell(gdprOption, gdprOption.isChecked));
            }
            GdprOptions = new ObservableCollection<GDPROptionCell>(OptionsList);

            // The help button is shown only when the settings define one.
            IsHelpButtonVisible = (_wlsvm?.gdpr?.gdprOptin?.helpButton != null);

            string AdditionnalText = TranslatorManager.GetTranslationWhiteLabel(_wlsvm?.gdpr?.gdprOptin?.additionalText);
            // The additional-text row is shown only when its translation is non-empty.
            IsAdditionalTextVisible = (!string.IsNullOrEmpty(AdditionnalText));

            string PreferedChannel = TranslatorManager.GetTranslationWhiteLabel(_wlsvm?.gdpr?.gdprOptin?.channelLabel);
            IsPreferedChannelVisible = (!string.IsNullOrEmpty(PreferedChannel));
            if (IsPreferedChannelVisible)
            {
                // The channel choices arrive as one translated string split on ';', so "SMS;Email"
                // becomes the two entries "SMS" and "Email"; without a channel label
                // PreferedChannelList stays null.
                if (_wlsvm?.gdpr?.gdprOptin?.channelList != null)
                {
                    string ChanelList = TranslatorManager.GetTranslationWhiteLabel(_wlsvm?.gdpr?.gdprOptin?.channelList);
                    if (ChanelList != null)
                    {
                        PreferedChannelList = ChanelList.Split(';').ToList();
                    }
                }
            }

            // The privacy-note and terms cells start accepted and are not in GdprOptions, so
            // validation and saving never see them; they only carry the title and document
            // location shown on the Terms page.
            GdprPrivacyNote = new GDPROptionCell(new GDPROption
            {
                code = "PrivacyNoteNothingToValidateShouldntBeUsed",
                isMandatory = true,
                isHelpMandatory = true,
                label = _wlsvm.gdpr.gdprTerms.privacyNoteTitle,
                title = _wlsvm.gdpr.gdprTerms.privacyNoteTitle,
                helpFileLocation = _wlsvm.gdpr.gdprTerms.privacyNote
            }, true);

            TermsAndConditions = new GDPROptionCell(new GDPROption
            {
                code = "PrivacyNoteNothingToValidateShouldntBeUsed",
                isMandatory = true,
                isHelpMandatory = true,
                label = _wlsvm.gdpr.gdprTerms.conditionsTitle,
                title = _wlsvm.gdpr.gdprTerms.conditionsTitle,
                helpFileLocation = _wlsvm.gdpr.gdprTerms.conditions
            }, true);
        }

        public void NavigatedFrom()
        {
        }

        /// <summary>
        /// Called when the page is shown again, including on return from the Terms page.
        /// </summary>
        public void NavigatedTo(NavigationParameters navigationParameters)
        {
            if (navigationParameters.Parameters.ContainsKey("ValidatingGDPROption"))
            {
                if (navigationParameters.Parameters["ValidatingGDPROption"] is GDPROption temp)
                {
                    // The code match ties the returned option to its cell; options coded
                    // "HelpButton", such as the additional text, find no cell and leave every
                    // acceptance unchanged.
                    GDPROptionCell find = GdprOptions.FirstOrDefault(o => o.GDPROption.code == temp.code && temp.code != "HelpButton");
                    if (find != null)
                    {
                        // Going through the cell's setter also writes the value back into its
                        // GDPROption, so the later save sees it.
                        find.IsAccepted = temp.isAccepted;
                        find.isHelpSeen = true;
                    }
                }
            }
        }

        private void HelpButtonGdprOptinCommandExecute(GDPROptionCell option)
        {
            // Options without a document location do nothing on tap.
            if (option?.GDPROption?.helpFileLocation == null)
            {
                return;
            }
            NavigationParameters localNavigationParameters = new NavigationParameters();
            // The Terms page gets a copy coded "HelpButton", so it only shows the document and
            // NavigatedTo ignores its return; the cell's own option keeps its code for saving.
            localNavigationParameters.Parameters.Add("ValidatingGDPROption", new GDPROption { code = "HelpButton", label = option.GDPROption.label, title = option.GDPROption.title, helpFileLocation = option.GDPROption.helpFileLocation });
            ShellViewModel.NavigateToModulePage("DorveNo.Terms.Views.Terms, DorveNo.Terms", false, localNavigationParameters);
        }

        private void SelectAcceptedExecute(GDPROptionCell option)
        {
            // Flips acceptance in place; the cell's setter mirrors the new value into its
            // GDPROption.
            option.IsAccepted = !option.IsAccepted;
        }

        private void NextStepExecute()
        {
            // A mandatory option left unaccepted stops the step with its own error message.
            string message = CheckFields();
            // An empty message means every mandatory option in GdprOptions is accepted.
            if (!string.IsNullOrEmpty(message))
            {
                ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Warning"), message, "Ok");
                return;
            }
            // Order matters: the choices are saved before the profile is fetched, so the user set
            // on the shell reflects them, and only then does navigation leave the page.
            CallAuthorizedService(async () =>
            {
                // Every option is sent, accepted or not, and all carry the same SelectedChannel,
                // which is null if no channel was picked.
                List<GDPROptionDTO> optionDtos = new List<GDPROptionDTO>();
                foreach (GDPROptionCell optioncell in GdprOptions)
                {
                    optionDtos.Add(new GDPROptionDTO()
                    {
                        Code = optioncell.GDPROption.code,
                        IsAccepted = optioncell.IsAccepted,
                        PreferedChannel = SelectedChannel
                    });
                }

                await ProfileOperations.SaveGDPROptions(optionDtos, _token);
                LorreVikProfile profile = await ProfileOperations.GetProfile(_token);
                ShellViewModel.SetUser(profile);
                NavigationParameters navParam = new NavigationParameters();
                // Tells the add-vehicle page it was reached from registration.
                navParam.Parameters.Add("FromRegister", true);
                ShellViewModel.NavigateToModulePage("DorveNo.Vehicles.Views.AddVehiclePage, DorveNo.Vehicles", false, navParam);
            });
        }

        /// <summary>
        /// Builds a fresh option for each tap, coded "HelpButton", so the Terms page only displays
        /// the additional text and its return changes no cell.
        /// </summary>
        private void SelectAdditionnalTextExecute()
        {
            GDPROptionCell additionalTextCell = new GDPROptionCell(new GDPROption
            {
                code = "HelpButton",
                isMandatory = true,
                isHelpMandatory = true,
                label = _wlsvm.gdpr.gdprOptin.additionalText,
                title = _wlsvm.gdpr.gdprOptin.additionalTextTitle,
                helpFileLocation = _wlsvm.gdpr.gdprOptin.additionalFileLocation
            }, true);

            NavigationParameters localNavigationParameters = new NavigationParameters();
            localNavigationParameters.Parameters.Add("ValidatingGDPROption", additionalTextCell.GDPROption);
            ShellViewModel.NavigateToModulePage("DorveNo.Terms.Views.Terms, DorveNo.Terms", false, localNavigationParameters);
        }


        /// <summary>
        /// Unlike the help button, this passes the cell's own option with its real code, so when
        /// the Terms page returns it NavigatedTo can find the cell and update its acceptance.
        /// </summary>
        private void SelectTermsAcceptedExecute(GDPROptionCell option)
        {
            // Options without a document location do nothing on tap.
            if (option?.GDPROption?.helpFileLocation == null)
            {
                return;
            }
            NavigationParameters localNavigationParameters = new NavigationParameters();
            localNavigationParameters.Parameters.Add("ValidatingGDPROption", option.GDPROption);
            ShellViewModel.NavigateToModulePage("DorveNo.Terms.Views.Terms, DorveNo.Terms", false, localNavigationParameters);
        }

        /// <summary>
        /// Walks GdprOptions in order and returns the converted error message of the first
        /// mandatory option not accepted. With A mandatory and accepted and B mandatory and not
        /// accepted, it returns B's message. It returns an empty string when none fails.
        /// </summary>
        private string CheckFields()
        {
            foreach (GDPROptionCell option in GdprOptions)
            {
                if (option.GDPROption.isMandatory && !option.IsAccepted)
                {
                    IWhiteLabelMultiLanguageToStringConverter whitelabelConv = new IWhiteLabelMultiLanguageToStringConverter();
                    return whitelabelConv.Convert(option.GDPROption.errorMessage, null, null, null) as string;
                }
            }
            return string.Empty;
        }

        private void BackExecute()
        {
            // Leaves the page without saving anything.
            ShellViewModel.NavigateToPrevious();
        }

        private async Task NextStep()
        {
            List<GDPROptionDTO> optionDtos = new List<GDPROptionDTO>();
            foreach (GDPROptionCell optioncell in GdprOptions)
            {
                optionDtos.Add(new GDPROptionDTO()
                {
                    Code = optioncell.GDPROption.code,
                    IsAccepted = optioncell.IsAccepted,
                    PreferedChannel = SelectedChannel
                });
            }

            await ProfileOperations.SaveGDPROptions(optionDtos, _token);
            LorreVikProfile profile = await ProfileOperations.GetProfile(_token);
            ShellViewModel.SetUser(profile);
            NavigationParameters navParam = new NavigationParameters();
            navParam.Parameters.Add("FromRegister", true);
            ShellViewModel.NavigateToModulePage("DorveNo.Vehicles.Views.AddVehiclePage, DorveNo.Vehicles", false, navParam);
        }
    }
}
