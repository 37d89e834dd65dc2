/*
 * Serves a four-digit code verification screen for two flows, picked by navigation flags: checking
 * a second authentication factor, or logging in with an SMS code. LoadData reads the flag and sets
 * the localized title and description, and NavigatedTo keeps the user id, email, password and
 * phone number for later service calls. The next-step command joins the four digits and either
 * validates the code and then logs in with the stored credentials, or trades phone number and code
 * for a login result; either result goes to ContinueLoginExecute. The resend command repeats the
 * matching request, and service errors show a localized warning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using MobileFabric.Communication.Classes;
using MobileFabric.Infrastructure.Classes;
using Microsoft.Practices.Unity;
using MobileFabric.Infrastructure.Interfaces;
using Xamarin.Forms;
using DorveNo.DataTransferObjects.DTO;
using DorveNo.Operations.Profile;
using DorveNo.Common;
using DorveNo.Common.Interfaces;
using DorveNo.Common.Classes;
using DorveNo.Common.Converters;

namespace DorveNo.Onboarding.ViewModels
{
    public class VerifyCodeGenericViewModel : BaseAuthViewModel, INavigated
    {
        private string _identityToken;
        private LorreVikProfile _profile;
        /// <summary>
        /// These are expression-bodied properties, so every read builds a new Command instance.
        /// </summary>
        public ICommand NextStepCommand => new Command(NextStepCommandExecute);
        public ICommand NewSmsRequestCommand => new Command(NewSmsRequestCommandExecute);
        public ICommand BackCommand => new Command(BackCommandExecute);

        private IWhiteLabelSettings _wlsvm;
        /// <summary>
        /// Set only by LoadData; when neither flag is set, the next-step and resend commands do
        /// nothing.
        /// </summary>
        private bool _doubleAuth;
        private bool _loginWithSms;
        
        private string _userId;
        private string _phoneNumber;

        private IWhiteLabelMultiLanguageToStringConverter _converter;

        public VerifyCodeGenericViewModel(IUnityContainer container, IShellViewModel shellViewModel) : base(container, shellViewModel)
        {
            _wlsvm = ShellViewModel as IWhiteLabelSettings;
            _profile = ShellViewModel.GetUser<LorreVikProfile>();
            _identityToken = ShellViewModel.GetUserToken(true);
        }

        public override void LoadData(NavigationParameters navigationParameters)
        {
            _converter = new IWhiteLabelMultiLanguageToStringConverter();
            
            // When both keys are present, both flags end up true and the LoginWithSms texts
            // overwrite these ones. NextStepCommandExecute checks _doubleAuth first, so the
            // double-auth flow runs.
            if (navigationParameters.Parameters.ContainsKey("DoubleAuth"))
            {
                _doubleAuth = true;
                TitleScreen = _converter.Convert((ShellViewModel as IWhiteLabelSettings).WhiteLabelSettings.numberConfirmation.titleDoubleAuth, null, null, null) as string;
                Description = _converter.Convert((ShellViewModel as IWhiteLabelSettings).WhiteLabelSettings.numberConfirmation.textDoubleAuth, null, null, null) as string;
                // The key is removed after it is read, so later reads of the same parameter object
                // no longer see it.
                navigationParameters.Parameters.Remove("DoubleAuth");
            }
            
            if (navigationParameters.Parameters.ContainsKey("LoginWithSms"))
            {
                _loginWithSms = true;
                TitleScreen = _converter.Convert((ShellViewModel as IWhiteLabelSettings).WhiteLabelSettings.numberConfirmation.titleLoginSms, null, null, null) as string;
                Description = _converter.Convert((ShellViewModel as IWhiteLabelSettings).WhiteLabelSettings.numberConfirmation.textLoginSms, null, null, null) as string;
                navigationParameters.Parameters.Remove("LoginWithSms");
            }
        }

        public void NavigatedTo(NavigationParameters navigationParameters)
        {
            // Email and Password are read only inside this branch, so they are ignored when no
            // userId key is present. Unlike userId, they are left in the dictionary.
            if (navigationParameters.Parameters.ContainsKey("userId"))
            {
                var userId = navigationParameters.Parameters.FirstOrDefault(o => o.Key == "userId").Value as string;
                // A null or non-string value leaves any earlier _userId unchanged, but the key is
                // still removed.
                if (userId != null)
                {
                    _userId = userId;
                }
                navigationParameters.Parameters.Remove("userId");
                
                var email = navigationParameters.Parameters.FirstOrDefault(o => o.Key == "Email").Value as string;
                if (email != null)
                {
                    Email = email;
                }
                
                var password = navigationParameters.Parameters.FirstOrDefault(o => o.Key == "Password").Value as string;
                if (password != null)
                {
                    Password = password;
                }
            }

            if (navigationParameters.Parameters.ContainsKey("PhoneNumber"))
            {
                var phoneNumber = navigationParameters.Parameters.FirstOrDefault(o => o.Key == "PhoneNumber").Value as string;
                if (phoneNumber != null)
                {
                    _phoneNumber = phoneNumber;
                }
                navigationParameters.Parameters.Remove("PhoneNumber");
            }
        }

        public void NavigatedFrom()
        {
        }

        private void BackCommandExecute()
        {
            ShellViewModel.NavigateToPrevious(false, null, true);
        }

        private void NextStepCommandExecute()
        {
            // All four digit fields must be non-empty, or the command does nothing. For example,
            // "4", "0", "7" and "1" give the code "4071".
            if (!string.IsNullOrEmpty(CodeNum1) && (!string.IsNullOrEmpty(CodeNum2) && !string.IsNullOrEmpty(CodeNum3) && !string.IsNullOrEmpty(CodeNum4)))
            {
                var code = CodeNum1 + CodeNum2 + CodeNum3 + CodeNum4;
                this.CallAuthorizedService(async () =>
                {
                    // The flag is set inside the callback and cleared in the finally block, so it
                    // is reset even when a service call throws.
                    IsCallingWS = true;

                    var appId = (int)(ShellViewModel as IWhiteLabelSettings).WhiteLabelIdentifier;
                    try
                    {
                        if (_doubleAuth)
                        {
                            var valid = await ProfileOperations.ValidateDoubleAuthCode(new DoubleAuthDTO
                            {
                                Code = code,
                                UserId = _userId
                            });
                            // An invalid code ends the flow silently, with no message and no reset
                            // of the digits.
                            if (valid)
                            {
                                // Uses the Email and Password captured in NavigatedTo to finish
                                // the login once the second factor passes.
                                var loginResult = await ProfileOperations.Login(Email, Password, appId);
                                ContinueLoginExecute(loginResult);
                            }
                        }
                        else if (_loginWithSms)
                        {
                            // In this flow the phone number and code replace the password as the
                            // credentials.
                            var loginResult = await ProfileOperations.RetrieveSmsToken(_phoneNumber, code, appId);
                            ContinueLoginExecute(loginResult);
                        }
                    }
                    finally
                    {
                        IsCallingWS = false;
                    }
                });
            }
        }

        /// <summary>
        /// Whichever flow is running, the message always comes from the errorLoginSms setting.
        /// ResetCodeNumbers is called after the message is shown.
        /// </summary>
        public override void ActionServiceException(ServiceException ex)
        {
            var title = TranslatorManager.GetTranslation("Warning");
            var message = TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.numberConfirmation.errorLoginSms);
            ShellViewModel.ShowMessage(title, message, "Ok");
            ResetCodeNumbers();
        }

        private void NewSmsRequestCommandExecute()
        {
            if (_doubleAuth)
            {
                // Double-auth resend calls Login again with the stored credentials and ignores its
                // result. The digits are reset only after that call completes, and IsCallingWS is
                // not set here.
                this.CallAuthorizedService(async () =>
                {
                    var appId = (int)(ShellViewModel as IWhiteLabelSettings).WhiteLabelIdentifier;

                    await ProfileOperations.Login(Email, Password, appId);
                    ResetCodeNumbers();
                });
            }
            else if (_loginWithSms)
            {
                SendNewLoginWithSms();
            }
        }

        private void SendNewLoginWithSms()
        {
            // The app id and current language are read when the command runs, before the service
            // call starts, not inside the callback.
            var appId = (int)(ShellViewModel as IWhiteLabelSettings).WhiteLabelIdentifier;
            var lang = TranslatorManager.GetLanguage();
            this.CallAuthorizedService(async () =>
            {
                IsCallingWS = true;
                try
                {
                    await ProfileOperations.AskSmsTokenCode(_phoneNumber, appId, lang);
                }
                finally
                {
                    IsCallingWS = false;
                }
            }); 
        }
    }
}
