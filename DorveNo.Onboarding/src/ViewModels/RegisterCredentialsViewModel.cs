/*
 * Collects the email, password and password confirmation for one registration step and checks them
 * remotely before registration continues. The constructor fills its state from the shell's stored
 * profile. Accounts that came from Facebook or Google keep their profile password fields
 * unchanged. The Register command runs CheckField, which sends the three fields to the form-check
 * service. When that check returns no message, ContinueRegisterExecute copies the values into the
 * profile and hands off to ManageCommonRegister and ManageClassicRegister. Each arrival on the
 * page also runs UpdateUserRegistering, which reports a cancel-before-saving status when a
 * pre-user guid exists but no profile step has been saved.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;
using System.Collections.Generic;
using System.Linq;
using DorveNo.Common.Classes;
using Microsoft.Practices.Unity;
using DorveNo.Common.Helpers;
using DorveNo.DataTransferObjects.DTO;
using DorveNo.DataTransferObjects.DTO.Mulesoft;
using DorveNo.DataTransferObjects.DTO.Mulesoft.Form.Enum;
using DorveNo.DataTransferObjects.DTO.Mulesoft.Form.RequestForm;
using DorveNo.DataTransferObjects.DTO.Mulesoft.Form.ResponseForm;
using DorveNo.Operations.Mulesoft;
using MobileFabric.Infrastructure.Classes;
using MobileFabric.Infrastructure.Interfaces;
using DorveNo.Common.Interfaces;
using DorveNo.Operations.Profile;

namespace DorveNo.Onboarding.ViewModels
{
    public class RegisterCredentialsViewModel : BaseRegisterViewModel, INavigated
    {
        /// <summary>
        /// These ids name the fields sent to the form check and are the keys of the dictionary read
        /// back from its response. ChangeValues acts only on emailID.
        /// </summary>
        private const string emailID = "EmailID";
        private const string passwordID = "PasswordID";
        private const string confirmPasswordID = "ConfirmPasswordID";

        #region Properties
        private bool _showCheckPhoneNumber;
        public bool ShowCheckPhoneNumber
        {
            get { return _showCheckPhoneNumber; }
            set { SetField(ref _showCheckPhoneNumber, value); }
        }

        private string _phoneNumber;
        public string PhoneNumber
        {
            get { return _phoneNumber; }
            set { SetField(ref _phoneNumber, value); }
        }

        private string _email;
        public string Email
        {
            get { return _email; }
            set { SetField(ref _email, value); }
        }

        private string _password;
        public string Password
        {
            get { return _password; }
            set { SetField(ref _password, value); }
        }

        private string _passwordConfirmation;
        public string PasswordConfirmation
        {
            get { return _passwordConfirmation; }
            set { SetField(ref _passwordConfirmation, value); }
        }

        private string _helloMessage;
        public string HelloMessage
        {
            get { return _helloMessage; }
            set { SetField(ref _helloMessage, value); }
        }

        /// <summary>
        /// Set once in the constructor to true when the profile is a Facebook or Google one.
        /// </summary>
        private bool _showPassword;
        public bool ShowPassword
        {
            get { return _showPassword; }
            set { SetField(ref _showPassword, value); }
        }

        /// <summary>
        /// Each read of this property builds a new Command around RegisterExecute.
        /// </summary>
        public ICommand Register => new Command(RegisterExecute);

        #region Backbutton method
        public ICommand BackCommand
        {
            get { return new Command(BackExecute); }
        }

        //constructor
        public RegisterCredentialsViewModel(IUnityContainer container, IShellViewModel shellViewModel) : base(container, shellViewModel)
        {
            // The token, the cidDos property and the profile are read from the shell once, at
            // construction, and kept for later use.
            _identityToken = ShellViewModel.GetUserToken();
            _ciddos = ShellViewModel.GetApplicationProperty("cidDos") as string;
            _profile = ShellViewModel.GetUser<LorreVikProfile>();
            IsFacebook = _profile?.IsFacebook ?? false;
            IsGoogle = _profile?.IsGoogle ?? false;
            ShowPassword = IsFacebook || IsGoogle;
            // The profile email fills Email only when nothing has set it yet. LoadData can still
            // overwrite it later from navigation parameters.
            if (String.IsNullOrEmpty(Email))
            {
                Email = _profile?.Email;
            }
            // Only the first phone is used. The check mark shows only when that phone's isVerified
            // equals 1.
            var phone = _profile?.Phones?.FirstOrDefault();
            if (phone != null)
            {
                PhoneNumber = phone.number;
                if (phone.isVerified == 1)
                {
                    ShowCheckPhoneNumber = true;
                }
            }
            _wlsvm = ShellViewModel as IWhiteLabelSettings;
            if (_wlsvm != null)
            {
                // The greeting is the white-label translation plus a space and the first name. For
                // example, a translation "Hello" and a first name "X" give "Hello X". With no
                // profile, the result ends in a bare space.
                HelloMessage = TranslatorManager.GetTranslationWhiteLabel(_wlsvm?.WhiteLabelSettings?.register.hello);
                HelloMessage += " " + _profile?.FirstName;
            }
        }

        #region Custom implementations
        /// <summary>
        /// The email parameter is removed once read, so a later LoadData with the same parameters
        /// object does not apply it again.
        /// </summary>
        public override void LoadData(NavigationParameters navigationParameters)
        {
            if (navigationParameters.Parameters.ContainsKey("EmailInfoKey"))
            {
                Email = navigationParameters.Parameters["EmailInfoKey"] as string;
                navigationParameters.Parameters.Remove("EmailInfoKey");
            }
        }

        public void NavigatedFrom()
        {

        }

        /// <summary>
        /// This is async void and is not awaited, so navigation goes on while the registering
        /// status is updated.
        /// </summary>
        public void NavigatedTo(NavigationParameters navigationParameters)
        {
            UpdateUserRegistering();
        }
        #endregion

        #region ICommand implementation
        private void BackExecute()
        {
            ShellViewModel.NavigateToPrevious(false);
        }
        #endregion
        #endregion
        #endregion

        #region Mulesoft
        /// <summary>
        /// The status goes out only when a pre-user guid is saved and the profile-created step is
        /// absent. After sending it, the method stores an empty-string marker under the
        /// cancel-before-saving key. Any exception, including one from the shell cast, is swallowed
        /// by the empty catch.
        /// </summary>
        private async void UpdateUserRegistering() 
        {
            try {
                string stepSaved = await ShellViewModel.LoadPersistentPropertyAsync<string>("ProfileCreatedStepKey");
                string userGuid = await ShellViewModel.LoadPersistentPropertyAsync<string>("PreUserGuidKey");
                if (!String.IsNullOrEmpty(userGuid) && stepSaved == null)
                {
                    var language = TranslatorManager.GetLanguage();
                    ProfileOperations.CreateOrUpdateUserRegistering(new UserRegistering(userGuid, null, (int)DorveNo.Common.Enums.RegisteringStatus.CancelBeforeSaving, language, (int)(ShellViewModel as IWhiteLabelSettings).WhiteLabelIdentifier));
                    await ShellViewModel.SavePersistentPropertyAsync("CancelBeforeSavingStepKey", string.Empty);
                }
            } catch { }
        }

        /// <summary>
        /// Values come from PutCorrectValue filling the dictionary from the check response.
        /// Password entries are ignored, so only Email can change here.
        /// </summary>
        private void ChangeValues(Dictionary<string, string> objects)
        {
            foreach (var key in objects.Keys)
            {
                if(key.ToString() == emailID)
                {
                    Email = objects[key];
                }
            }
        }
        #endregion

        #region CreateOrUpdateUserRegistering operations
        /// <summary>
        /// Validation runs first. ContinueRegisterExecute is passed in as the callback and runs
        /// only when the check produces no message.
        /// </summary>
        private void RegisterExecute()
        {
            CheckField(() => {
                ContinueRegisterExecute();
            });
        }

        private void CheckField(System.Action callbackAfterMuleSoftCheck)
        {
            // This work is handed to CallAuthorizedService as an async lambda, together with a
            // callback for when there is no internet connection.
            CallAuthorizedService(async () => {
                try
                {
                    IsRegistering = true;

                    // The token is fetched fresh for each check and used only for the CheckForm
                    // call below.
                    var token = await MulesoftOperations.GetTokenMulesoft(MuleSoftHelper.formTenant);

                    var form = MuleSoftHelper.CreateForm();
                    // The request targets the Profile module and carries the current language's
                    // abbreviation in lower case.
                    var request = MuleSoftHelper.CreateRequest((int)MuleSoftModuleId.Profile, TranslatorManager.GetLanguageStringAbrev(TranslatorManager.GetLanguage()).ToLower());


                    request.fields.Add(MuleSoftHelper.AddField(emailID, MuleSoftTypes.Email, Email, true));
                    request.fields.Add(MuleSoftHelper.AddField(passwordID, MuleSoftTypes.Password, Password, true));
                    request.fields.Add(MuleSoftHelper.AddField(confirmPasswordID, MuleSoftTypes.Password, PasswordConfirmation, true));

                    form.forms.Add(request);

                    var response = await MulesoftOperations.CheckForm(form, token.access_token);

                    var myDic = new Dictionary<string, string>
                    {
                        {emailID, "" },
                        {passwordID, "" },
                        { confirmPasswordID, ""}
                    };
                    MuleSoftHelper.PutCorrectValue(myDic, response);
                    ChangeValues(myDic);
                    // The last entry of the converted response becomes the message. If the
                    // conversion has no entries, text is null, which counts as no error.
                    var text = MuleSoftHelper.ConvertResponse(response).LastOrDefault().Value;
                    // A local mismatch replaces any server message. For example, "abc" against
                    // "abd" always shows the PasswordConfirmation translation.
                    if(Password != PasswordConfirmation)
                    {
                        text = TranslatorManager.GetTranslation("PasswordConfirmation");
                    }
                    var caption = TranslatorManager.GetTranslation("Warning");
                    if (!String.IsNullOrEmpty(text))
                    {
                        ShellViewModel.ShowMessage(caption, text, "Ok");
                    } else
                    {
                        callbackAfterMuleSoftCheck();
                    }
                } catch(Exception exception)
                {
                    // The error is shown through Device.BeginInvokeOnMainThread.
                    Device.BeginInvokeOnMainThread(() => {
                        ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Warning"), exception.Message, "Ok");
                    });
                } finally
                {
                    // IsRegistering is reset whether the check succeeds, shows a warning or
                    // throws.
                    IsRegistering = false;
                }
            },
            networkImpactful: true,
            prioritary: true,
            callbackNoInternet: () => Device.BeginInvokeOnMainThread(() => {
                ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Warning"), TranslatorManager.GetTranslation("NoInternetConnectionMessage"), "Ok");
            }));
        }

        /// <summary>
        /// _profile is dereferenced without a null check. If ManageCommonRegister or the copying
        /// throws, the finally resets IsRegistering and ManageClassicRegister is skipped.
        /// </summary>
        private void ContinueRegisterExecute()
        {
            try
            {
                IsRegistering = true;

                ManageCommonRegister();

                _profile.Email = Email;
                // For social accounts, Password and PasswordConfirmation are not written into the
                // profile.
                if(!IsFacebook && !IsGoogle)
                {
                    _profile.Password = Password;
                    _profile.ConfirmPassword = PasswordConfirmation;
                }
            }
            finally
            {
                IsRegistering = false;
            }

            // This runs after IsRegistering has already been reset to false.
            ManageClassicRegister();
        }
        #endregion
    }
}
