/*
 * Runs the login screen. It checks and submits an email and password, and offers SMS, Apple,
 * Google, FBLogin external-provider and itsme sign-in. Each path ends either in
 * ContinueLoginExecute with a token or in navigation to a registration or code-verification page.
 * Most network work runs inside CallAuthorizedService, often with a no-connection callback that
 * shows a translated warning on the main thread. A password login saves the credentials to
 * SecureStorage, and they are read back into the form when the shell raises BioMetricAnalyseDone
 * with true. An itsme result arrives either through navigation parameters, held until NavigatedTo,
 * or through the shell's ItsMeEvent after the browser redirect; both paths meet in HandleItsme.
 */
using MobileFabric.Communication.Classes;
using MobileFabric.Communication.Models;
using MobileFabric.Infrastructure.Classes;
using MobileFabric.Infrastructure.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using DorveNo.Common.Classes;
using DorveNo.Common.Helpers;
using DorveNo.Common.Interfaces;
using DorveNo.Common.Services;
using DorveNo.DataTransferObjects.DTO;
using DorveNo.DataTransferObjects.DTO.Apple;
using DorveNo.DataTransferObjects.DTO.Itsme;
using DorveNo.DataTransferObjects.DTO.Mulesoft;
using DorveNo.DataTransferObjects.DTO.Mulesoft.Form.Enum;
using DorveNo.DataTransferObjects.DTO.Mulesoft.Form.RequestForm;
using DorveNo.DataTransferObjects.DTO.Mulesoft.Form.ResponseForm;
using DorveNo.Operations.Itsme;
using DorveNo.Operations.Mulesoft;
using DorveNo.Operations.Profile;
using Microsoft.AppCenter.Analytics;
using Microsoft.Practices.Unity;
using Newtonsoft.Json;
using DorveNo.Onboarding.Views;
using Xamarin.AppleSignIn;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DorveNo.Onboarding.ViewModels
{
    public class LoginViewModel : BaseAuthViewModel, INavigated
    {
        /// <summary>
        /// Serves both as the field name sent in the form-check request and as the key used when
        /// reading the checked email back in CheckField and ChangeValues.
        /// </summary>
        private const string emailID = "EmailID";

        private string _forgottenEmail;
        private bool _isEmailVisible;
        /// <summary>
        /// Set by GoToLogin when itsme answers with code 3, so the view can react to that outcome.
        /// </summary>
        private bool _isItsMeCase3;
        /// <summary>
        /// Shows or hides the forgotten-password popup; ShowForgotPasswordPopup sets it, and
        /// CancelPasswordPopup or a successful send clears it.
        /// </summary>
        private bool _isPasswordForgotten;
        private ModulesManager _modulesManager;
        /// <summary>
        /// The shell cast to IWhiteLabelSettings; GoToLogin reads the itsme error text keys from it
        /// with null-conditional access.
        /// </summary>
        protected IWhiteLabelSettings _wlsvm;
        /// <summary>
        /// An itsme result passed in at construction, kept here until NavigatedTo hands it to
        /// HandleItsme.
        /// </summary>
        private ItsmeVerificationResponse _itsmeVerificationResponse;
        /// <summary>
        /// Raised with the current IsEmailVisible value boxed as the sender and null event args, so
        /// a handler must cast the sender to bool.
        /// </summary>
        public event EventHandler SwitchLoginRequested;

        public string ForgottenEmail
        {
            get { return _forgottenEmail; }
            set { SetField(ref _forgottenEmail, value, nameof(ForgottenEmail)); }
        }
        public bool IsEmailVisible
        {
            get { return _isEmailVisible; }
            set
            {
                SetField(ref _isEmailVisible, value, nameof(IsEmailVisible));
            }
        }

        public bool IsItsMeCase3
        {
            get { return _isItsMeCase3; }
            set
            {
                SetField(ref _isItsMeCase3, value, nameof(IsItsMeCase3));
            }
        }
        public bool IsPasswordForgotten
        {
            get { return _isPasswordForgotten; }
            set
            {
                SetField(ref _isPasswordForgotten, value, nameof(IsPasswordForgotten));
            }
        }
        /// <summary>
        /// Each command property builds a new Command on every read, bound to the matching Execute
        /// method below.
        /// </summary>
        public ICommand Signin => new Command(LoginExecute);
        public ICommand CallTouringCommand => new Command(CallTouringExecute);
        public ICommand DisplayDorveNosCommand => new Command(DisplayDorveNosExecute);
        public ICommand LoginWithSmsCommand => new Command(LoginWithSmsCommandExecute);
        public ICommand LoginWithItsmeCommand => new Command(LoginWithItsmeCommandExecute);
        public ICommand LoginWithAppleCommand => new Command(LoginWithAppleCommandExecute);
        public ICommand SwitchLoginCommand => new Command(() => {
            SwitchLoginRequested?.Invoke(IsEmailVisible, null);
        });
        public ICommand BackCommand => new Command(BackExecute);
        public ICommand Register => new Command(RegisterExecute);
        public ICommand FBLogin => new Command(FBLoginExecute);
        public ICommand GoogleLogin => new Command(LoginWithGoogleCommandExecute);
        public ICommand ShowForgotPasswordPopup => new Command(ShowForgotPasswordPopupExecute);
        public ICommand CancelPasswordPopup => new Command(CancelPasswordPopupExecute);
        public ICommand SendInstructions => new Command(SendInstructionsExecute);
        /// <summary>
        /// Clears both visibility flags, starts the location permission check and subscribes to the
        /// shell's biometric result. An itsme result found in the parameters is taken out, so a
        /// later read of the same parameters does not see it again; it is stored and handled in
        /// NavigatedTo.
        /// </summary>
        public LoginViewModel(IUnityContainer container, IShellViewModel shellViewModel, ModulesManager modulesManager, NavigationParameters navigationParameters) : base(container, shellViewModel)
        {
            _wlsvm = ShellViewModel as IWhiteLabelSettings;
            _modulesManager = modulesManager;
            IsEmailVisible = false;
            IsPasswordForgotten = false;
            CheckPermissions();
            (ShellViewModel as IWhiteLabelSettings).BioMetricAnalyseDone += BioMetricAnalyseDone;
            if (navigationParameters.Parameters.ContainsKey("ItsmeVerificationResponse"))
            {
                _itsmeVerificationResponse = (ItsmeVerificationResponse)navigationParameters.Parameters["ItsmeVerificationResponse"];
                navigationParameters.Parameters.Remove("ItsmeVerificationResponse");
            }
        }

        /// <summary>
        /// Checks and, if needed, requests the when-in-use location permission on the main thread,
        /// because permission prompts need the UI thread; the method returns once the work is
        /// queued.
        /// </summary>
        private async void CheckPermissions()
        {
            try
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>() != PermissionStatus.Granted)
                    {
                        await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
                    }
                });
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Runs on arrival at the page. It clears the busy flag left by earlier calls, copies an
        /// Email parameter into the form and raises SwitchLoginRequested. All parameters are then
        /// cleared, so stale values are not read on the next arrival.
        /// </summary>
        public void NavigatedTo(NavigationParameters navigationParameters)
        {
            ShellViewModel.IsBusy = false;
            if (navigationParameters.Parameters.ContainsKey("Email"))
            {
                Email = navigationParameters.Parameters.FirstOrDefault(o => o.Key == "Email").Value.ToString();
                if (SwitchLoginRequested != null)
                {
                    SwitchLoginRequested.Invoke(IsEmailVisible, null);
                }
            }
            navigationParameters.Parameters.Clear();
            // The stored itsme result is cleared before handling, so it is handled only once.
            if (_itsmeVerificationResponse != null)
            {
                var itsmeResponse = _itsmeVerificationResponse;
                _itsmeVerificationResponse = null;
                HandleItsme(itsmeResponse);
            }
        }

        public override void LoadData(NavigationParameters navigationParameters)
        {
        }
        public void NavigatedFrom()
        {
        }

        /// <summary>
        /// Fetches the external login providers, takes the last one in the list and opens the
        /// ExternalLogin page with the backend address joined to that provider's relative Url. An
        /// empty provider list makes Last throw inside the service call.
        /// </summary>
        private void FBLoginExecute()
        {
            CallAuthorizedService(async () =>
           {
               List<ExternalLoginModel> externalLoginModels = await ProfileOperations.GetExternalLoginProviders();
               NavigationParameters np = new NavigationParameters();
               np.Parameters.Add("url", $"https://backend.example/{externalLoginModels.Last().Url}");
               ShellViewModel.NavigateToPage(typeof(ExternalLogin), false, np, true);

           }, actionNoConnexion: () =>
           {
               Device.BeginInvokeOnMainThread(() =>
               {
                   ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Warning"),
                   TranslatorManager.GetTranslation("NoInternetConnectionMessage"),
                   "Ok");
               });
           });
        }
        private void CancelPasswordPopupExecute()
        {
            IsPasswordForgotten = false;
        }
        private void ShowForgotPasswordPopupExecute()
        {
            IsPasswordForgotten = true;
        }

        /// <summary>
        /// Sends a reset request for the current Email under the shell's white-label identifier.
        /// True shows "EmailSent" and closes the popup; false shows "InexistingEmail" and leaves
        /// the popup open for another try.
        /// </summary>
        private void ContinueSendInstructionsExecute()
        {
            CallAuthorizedService(async () =>
            {

                if (await ProfileOperations.ForgottenPassword(Email, (int)(ShellViewModel as IWhiteLabelSettings).WhiteLabelIdentifier))
                {
                    string title = TranslatorManager.GetTranslation("Information");
                    string message = TranslatorManager.GetTranslation("EmailSent");
                    await ShellViewModel.ShowMessage(title, message, "Ok");
                    CancelPasswordPopupExecute();

                }
                else
                {
                    string title = TranslatorManager.GetTranslation("Warning");
                    string message = TranslatorManager.GetTranslation("InexistingEmail");
                    await ShellViewModel.ShowMessage(title, message, "Ok");

                }

            }, actionNoConnexion: () =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Warning"),
                    TranslatorManager.GetTranslation("NoInternetConnectionMessage"),
                    "Ok");
                });
            });
        }
        /// <summary>
        /// The email is first checked through CheckField, and the reset request is only sent when
        /// that check returns no error text.
        /// </summary>
        private void SendInstructionsExecute()
        {
            CheckField(() =>
            {
                ContinueSendInstructionsExecute();
            });
        }
        /// <summary>
        /// Returns to the other login view by raising SwitchLoginRequested with the current
        /// IsEmailVisible value.
        /// </summary>
        public void BackExecute()
        {
            if (SwitchLoginRequested != null)
            {
                SwitchLoginRequested.Invoke(IsEmailVisible, null);
            }
        }
        /// <summary>
        /// Opens the shared code-verification page in two-factor mode. It passes the user id, plus
        /// the email and password, so the verification page has them for the login that follows.
        /// </summary>
        private void GoToVerifyDoubleAuthCode(string userId)
        {
            NavigationParameters np = new NavigationParameters();
            np.Parameters.Add("DoubleAuth", true);
            np.Parameters.Add("userId", userId);
            np.Parameters.Add("Email", Email);
            np.Parameters.Add("Password", Password);
            ShellViewModel.NavigateToPage(typeof(VerifyCodeGeneric), false, np, true);
        }
        /// <summary>
        /// Copies the value stored under the EmailID key into Email; any other keys in the
        /// dictionary are ignored.
        /// </summary>
        private void ChangeValues(Dictionary<string, string> objects)
        {
            foreach (var key in objects.Keys.ToList())
            {
                if (key.ToString() == emailID)
                {
                    this.Email = objects[key];
                }
            }
        }
        /// <summary>
        /// Sends the current Email to the form-check service as one field of a Profile-module form,
        /// in the current language abbreviation lowercased. The first value of the converted
        /// response is taken as the error text. When that text is non-empty it is shown as a
        /// warning and the callback is skipped; otherwise the callback runs. IsBusy is set for the
        /// whole call and reset in finally, and exceptions inside the block are swallowed.
        /// </summary>
        private void CheckField(Action callbackAfterMuleSoftCheck)
        {
            CallAuthorizedService(async () =>
            {
                try
                {
                    ShellViewModel.IsBusy = true;

                    var token = await MulesoftOperations.GetTokenMulesoft("_p_");
                    MuleSoftFormsRequestDTO form = MuleSoftHelper.CreateForm();
                    MuleSoftFormRequest request = MuleSoftHelper.CreateRequest((int)MuleSoftModuleId.Profile, TranslatorManager.GetLanguageStringAbrev(TranslatorManager.GetLanguage()).ToLower());

                    var field = MuleSoftHelper.AddField(emailID, MuleSoftTypes.Email, this.Email, true);
                    request.fields.Add(field);
                    form.forms.Add(request);
                    var formsResponse = await MulesoftOperations.CheckForm(form, token.access_token);
                    var dictionary = MuleSoftHelper.ConvertResponse(formsResponse);

                    // Email is overwritten with whatever PutCorrectValue leaves under the EmailID
                    // key, before the error check below.
                    var emptyDictionnary = new Dictionary<string, string>();
                    emptyDictionnary.Add(emailID, "");
                    MuleSoftHelper.PutCorrectValue(emptyDictionnary, formsResponse);
                    ChangeValues(emptyDictionnary);
                    var result = dictionary.FirstOrDefault().Value;
                    string title = TranslatorManager.GetTranslation("Warning");
                    if (!string.IsNullOrEmpty(result))
                    {
                        ShellViewModel.ShowMessage(title, result, "Ok");
                    }
                    else
                    {
                        callbackAfterMuleSoftCheck();
                    }
                }
                catch (Exception ex)
                {

                }
                finally
                {
                    ShellViewModel.IsBusy = false;

                }
            }, actionException: null);

        }
        /// <summary>
        /// Validation runs locally first and stops with its message, so no network call is made for
        /// an empty or malformed email or an empty password.
        /// </summary>
        private async void LoginExecute()
        {
            string messageError = ValidateLoginFields();
            if (!string.IsNullOrEmpty(messageError))
            {
                string title = TranslatorManager.GetTranslation("Attention");

                await ShellViewModel.ShowMessage(title, messageError, "Ok");
                return;
            }
            else
            {
                CallAuthorizedService(async () =>
                {
                    var wl = (int)(ShellViewModel as IWhiteLabelSettings).WhiteLabelIdentifier;
                    // Credentials are stored before the token is inspected, so they are kept even
                    // when two-factor verification follows. Storage failures are ignored and do
                    // not block the login.
                    var token = await ProfileOperations.Login(Email, Password, wl);
                    try
                    {
                        await SecureStorage.SetAsync("login_touring_xe", this.Email);
                        await SecureStorage.SetAsync("password_touring_xe", this.Password);
                    }
                    catch (Exception ex)
                    {
                    }
                    if (!string.IsNullOrEmpty(token) && token.Contains("DoubleAuthNeeded"))
                    {
                        // The user id is the text after the last colon, so the token
                        // "DoubleAuthNeeded:42" gives "42". Control then leaves for the
                        // verification page without calling ContinueLoginExecute.
                        var userId = token.Substring(token.LastIndexOf(':') + 1);
                        GoToVerifyDoubleAuthCode(userId);
                        return;
                    }
                    ContinueLoginExecute(token);
                }, actionException: (e) => ManagenotHandledExceptionAction(e), actionNoConnexion: () =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Warning"),
                        TranslatorManager.GetTranslation("NoInternetConnectionMessage"),
                        "Ok");
                    });
                });

            }
        }
        /// <summary>
        /// Opens the GDPR page only when the shell's application identifier is 0; for any other
        /// identifier the command does nothing.
        /// </summary>
        private void RegisterExecute()
        {
            NavigationParameters np = new NavigationParameters();
            if (ShellViewModel.GetApplicationIdentifier() == 0)
            {
                ShellViewModel.NavigateToPage(typeof(GDPRPage), false, np, true);
            }
        }
        /// <summary>
        /// Returns the translated text of the first failed check, or null when all pass. The order
        /// is empty email, pattern mismatch, then empty password. As a side effect Email is trimmed
        /// before the pattern test.
        /// </summary>
        private string ValidateLoginFields()
        {
            string message;
            if (string.IsNullOrEmpty(Email) == true)
            {
                message = TranslatorManager.GetTranslation("EmptyEmail");
                return message;
            }
            Email = Email.Trim();
            // The pattern is anchored with \A and \Z and matched ignoring case, so the whole
            // trimmed string must be one address.
            if (!System.Text.RegularExpressions.Regex.IsMatch(Email, "\\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\\Z", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
            {
                message = TranslatorManager.GetTranslation("InvalidEmail");
                return message;
            }
            if (string.IsNullOrEmpty(Password) == true)
            {
                message = TranslatorManager.GetTranslation("EmptyPassword");
                return message;
            }
            return null;
        }
        public ICommand GoHomeCommand => new Command(GoHomeCommandExecute);

        private void GoHomeCommandExecute()
        {
            ShellViewModel.NavigateToHome();
        }
        /// <summary>
        /// Opens a page in another module by its assembly-qualified type name, resolved by the
        /// shell at run time.
        /// </summary>
        private void CallTouringExecute()
        {
            ShellViewModel.NavigateToModulePage("DorveNo.Call.Views.MainPage, DorveNo.Call", false, null, true);

        }
        private void DisplayDorveNosExecute()
        {
            ShellViewModel.NavigateToModulePage("DorveNo.MyApps.Views.MainPage, DorveNo.MyApps", true, null, true);
        }

        /// <summary>
        /// Asks the platform biometric service to start a check; its result comes back later
        /// through BioMetricAnalyseDone. Any exception here is swallowed.
        /// </summary>
        public void AskForBiometric()
        {
            try
            {
                DependencyService.Get<IBiometricServices>().AskBiometric();
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// The sender carries the biometric outcome as a boxed bool. Only true loads the saved
        /// credentials into the form; a non-bool sender would throw on the cast.
        /// </summary>
        private void BioMetricAnalyseDone(object sender, EventArgs e)
        {
            if ((bool)sender)
            {

                LoadAndFillCredentialFormSecureStorage();
            }
        }


        private async void LoginWithAppleCommandExecute()
        {
            var account = await DependencyService.Get<IAppleSignInService>().SignInAsync();

            OnLoginCompletedAppleSignIn(account);
        }

        /// <summary>
        /// Reads the "sub" and "email" claims from the Apple ID token into the account and builds
        /// an AppleUser with the raw JWT, then asks the backend for a login. The backend's answer
        /// is a JSON ServiceResult&lt;string&gt;.
        /// </summary>
        private async void OnLoginCompletedAppleSignIn(AppleAccount account)
        {
            try
            {
                if (account == null)
                {
                    return;
                }

                var id = account.IdToken.Payload.FirstOrDefault(x => x.Key == "sub");
                // An empty subject or email is reported through ActionServiceException with its
                // own code; the value is still copied into the account afterwards.
                if (string.IsNullOrEmpty(id.Value.ToString()))
                {
                    ActionServiceException(new ServiceException("Apple User Id Empty", "AppleUserIdEmpty", null));
                }

                account.UserId = id.Value.ToString();

                var email = account.IdToken.Payload.FirstOrDefault(x => x.Key == "email");

                if (string.IsNullOrEmpty(email.Value.ToString()))
                {
                    ActionServiceException(new ServiceException("Apple User Email Empty", "AppleUserEmailEmpty", null));
                }

                account.Email = email.Value.ToString();

                AppleUser appleUser = new AppleUser
                {
                    Email = account.Email,
                    Name = account.Name,
                    RealUserStatus = account.RealUserStatus,
                    UserId = account.UserId,
                    JwtRaw = account.IdToken.Raw,
                    IsApple = true
                };

                // Names are expected as "first;last". A name that is only separators is skipped,
                // so "Ann;Lee" gives Ann and Lee. A name with no separator gives only a first name.
                if (!string.IsNullOrWhiteSpace(account.Name?.Replace(";", "")))
                {
                    var nameParts = account.Name.Split(';');
                    appleUser.FirstName = nameParts[0];
                    appleUser.LastName = nameParts.Length > 1 ? nameParts[1] : null;
                }

                var result = await ProfileOperations.GetAppleLogin(appleUser);
                if (result != null)
                {
                    // A non-empty result data is treated as a login token. An empty one means no
                    // account exists, and the message is expected as "prefix:email", so
                    // "UserUnknownApple:value" sends "value" on to registration. A message with no
                    // colon shows the retry message.
                    var tokenOrEmail = JsonConvert.DeserializeObject<ServiceResult<string>>(result).ServiceResultData;
                    if (!string.IsNullOrEmpty(tokenOrEmail))
                    {
                        ContinueLoginExecute(tokenOrEmail);
                    }
                    else
                    {
                        var emailFromApple = JsonConvert.DeserializeObject<ServiceResult<string>>(result).ServiceResultMessage.Split(':');
                        if (emailFromApple != null && emailFromApple.Length > 1)
                        {
                            RedirectToRegisterAfterAppleLogin(emailFromApple[1]);
                        }
                        else
                        {
                            await ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Information"),
                                       TranslatorManager.GetTranslation("ErrorTryAgain"),
                                       "Ok");
                        }
                    }
                }
            }
            catch (ServiceException ex)
            {
                ActionServiceException(ex);
            }
            catch (Exception ex)
            {
                ActionUnHandledException(ex);
            }
        }

        /// <summary>
        /// Moves to the phone-number page with a LoginWithSms flag, so that page runs in login mode
        /// rather than sign-up.
        /// </summary>
        private void LoginWithSmsCommandExecute()
        {
            var np = new NavigationParameters();
            np.Parameters.Add("LoginWithSms", true);
            ShellViewModel.NavigateToPage(typeof(SubscribePhoneNumber), false, np, true);
        }

        private void LoginWithItsmeCommandExecute()
        {
            launchItsme();
        }
        /// <summary>
        /// Asks the backend for the itsme authorization address, then opens it in the browser with
        /// the "UrlRedirectUrl" placeholder replaced by the returned redirect address. Nothing
        /// opens unless the result, its data, url and redirectUrl are all non-null.
        /// </summary>
        private async Task launchItsme()
        {
            CallAuthorizedService(async () =>
           {
               try
               {
                   IsCallingWS = true;
                   var result = await ItsmeOperations.GetUrl("https://backend.example/itsme");
                   if (result != null && result.data != null && result.data.url != null && result.data.redirectUrl != null)
                   {
                       IDeepLinking deepLinkingHandlerEvent = ShellViewModel as IDeepLinking;
                       // Removing before adding keeps a single subscription when the command is
                       // pressed more than once.
                       deepLinkingHandlerEvent.ItsMeEvent -= HandleItsmeExecute;
                       deepLinkingHandlerEvent.ItsMeEvent += HandleItsmeExecute;
                       Device.OpenUri(new Uri(result.data.url.Replace("UrlRedirectUrl", result.data.redirectUrl)));
                   }
               }
               finally
               {
                   IsCallingWS = false;
               }
           });
        }

        /// <summary>
        /// Handles the deep link that itsme returns to. It exchanges the stored authorization code,
        /// using the same redirect address given to GetUrl, for a verification response and routes
        /// it through HandleItsme. It does nothing when no deep link has been stored.
        /// </summary>
        public void HandleItsmeExecute(object sender, EventArgs e)
        {
            var deeplinkResponse = ContextHelper.deepLinking;
            if (deeplinkResponse != null)
            {
                CallAuthorizedService(async () =>
                {
                    try
                    {
                        var result = await ItsmeOperations.ExchangeCode(new ItsmeAuthorizationDTO { AuthorizationCode = deeplinkResponse.code, RedirectURI = "https://backend.example/itsme" });
                        HandleItsme(result);
                    }
                    finally
                    {
                        IsCallingWS = false;
                    }
                });
            }
        }

        /// <summary>
        /// Routes on the response code: 1 logs in with the returned token, 2 goes to itsme
        /// registration, and 3 returns to the login view with the white-label error texts. -1 only
        /// records an Analytics event, and 0 or any other value does nothing.
        /// </summary>
        public void HandleItsme(ItsmeVerificationResponse response)
        {
            switch (response.code)
            {

                case 1:
                    {
                        LoginWithItsMe(response);
                        break;
                    }
                case 2:
                    {
                        GoToRegisterWithItsMe(response);
                        break;
                    }
                case 3:
                    {
                        GoToLogin();
                        break;
                    }
                case -1:
                    {
                        Analytics.TrackEvent($"{DateTime.UtcNow.ToString("yyyy-MM-dd hh:mm:ss")} ERROR -1 ItsMe User is Null");
                        break;
                    }
                case 0:
                default:
                    {
                        break;
                    }
            }
        }
        /// <summary>
        /// Runs only when a handler is attached to SwitchLoginRequested. It joins the three
        /// white-label itsme error texts with line breaks, shows them, sets IsItsMeCase3 and
        /// switches the login view.
        /// </summary>
        private void GoToLogin()
        {
            if (SwitchLoginRequested != null)
            {
                string msg = $"{TranslatorManager.GetTranslationWhiteLabel(_wlsvm?.WhiteLabelSettings?.itsme.Error1)}\n{TranslatorManager.GetTranslationWhiteLabel(_wlsvm?.WhiteLabelSettings?.itsme.Error2)}\n{TranslatorManager.GetTranslationWhiteLabel(_wlsvm?.WhiteLabelSettings?.itsme.Error3)}";
                ShellViewModel.ShowMessage("ItsMe", msg, "OK");
                IsItsMeCase3 = true;
                SwitchLoginRequested.Invoke(IsEmailVisible, null);
            }
        }
        /// <summary>
        /// Continues only when the response carries a non-empty token; otherwise nothing happens
        /// and no message is shown.
        /// </summary>
        private void LoginWithItsMe(ItsmeVerificationResponse response)
        {
            CallAuthorizedService(async () =>
            {
                if (!string.IsNullOrEmpty(response.token))
                {
                    ContinueLoginExecute(response.token);
                }
            });
        }
        /// <summary>
        /// Passes the whole response to the RegisterWithItsMe page. Navigation happens on the main
        /// thread, and only when the response includes user data.
        /// </summary>
        private void GoToRegisterWithItsMe(ItsmeVerificationResponse response)
        {
            NavigationParameters np = new NavigationParameters();
            np.Parameters.Add("ItsmeVerificationResponse", response);
            if (response.user != null)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ShellViewModel.NavigateToPage(typeof(RegisterWithItsMe), false, np, true);
                });
            }
        }
        

        /// <summary>
        /// The UserIsLoaded handler is attached only when no Google id is known yet, removed first
        /// so it is never attached twice; then sign-in is started either way.
        /// </summary>
        private void LoginWithGoogleCommandExecute()
        {

            if (DependencyService.Get<IGoogleSigninService>().GetGoogleId() == null)
            {
                DependencyService.Get<IGoogleSigninService>().UserIsLoaded -= GoogleUserLoaded;
                DependencyService.Get<IGoogleSigninService>().UserIsLoaded += GoogleUserLoaded;
            }
            DependencyService.Get<IGoogleSigninService>().GoogleSignin();
        }

        /// <summary>
        /// True only when both a stored email and a stored password are non-empty; any storage
        /// exception gives false.
        /// </summary>
        public async Task<bool> CheckIfCredentialsExist()
        {
            try
            {
                var email = await SecureStorage.GetAsync("login_touring_xe");
                var password = await SecureStorage.GetAsync("password_touring_xe");
                if (!string.IsNullOrEmpty(email) && !string.IsNullOrEmpty(password))
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                return false;
            }
            return false;
        }
        /// <summary>
        /// Fills Email and Password from secure storage. Each field is only overwritten when its
        /// stored value is non-empty, and storage errors are ignored.
        /// </summary>
        public async void LoadAndFillCredentialFormSecureStorage()
        {
            try
            {
                var email = await SecureStorage.GetAsync("login_touring_xe");
                if (!string.IsNullOrEmpty(email))
                {
                    Email = email;
                }

                var password = await SecureStorage.GetAsync("password_touring_xe");
                if (!string.IsNullOrEmpty(password))
                {
                    Password = password;
                }
            }
            catch (Exception ex)
            {
            }
        }
        private LorreVikProfile _userTouringFilledByGoogle;
        /// <summary>
        /// The sender is the profile the Google service filled in. It is kept so
        /// RedirectToRegisterAfterGoogleLogin can prefill registration when the backend answers
        /// UserUnknownGoogle. The ID token is checked by the backend, and a non-empty result
        /// continues the login.
        /// </summary>
        private void GoogleUserLoaded(object sender, EventArgs e)
        {
            _userTouringFilledByGoogle = (LorreVikProfile)sender;
            string idToken = DependencyService.Get<IGoogleSigninService>().GetIDToken();
            CallAuthorizedService(async () =>
            {
                var token = await ProfileOperations.CheckGoogleToken(idToken);

                if (!string.IsNullOrEmpty(token))
                {
                    ContinueLoginExecute(token);
                }
            });
        }

        private LorreVikProfile _userTouringFilledByApple;
        /// <summary>
        /// Hands the Google-filled profile, or an empty one if none was loaded, to the shell as the
        /// current user, then opens the GDPR page to start registration.
        /// </summary>
        public  void RedirectToRegisterAfterGoogleLogin()
        {
            if (_userTouringFilledByGoogle == null)
            {
                _userTouringFilledByGoogle = new LorreVikProfile();
            }
            ShellViewModel.SetUser<LorreVikProfile>(_userTouringFilledByGoogle);
            ShellViewModel.NavigateToPage(typeof(GDPRPage), false, null, true);
        }


        /// <summary>
        /// Reuses a single profile object across calls, sets only its email, and makes it the
        /// shell's user before opening the GDPR page.
        /// </summary>
        public void RedirectToRegisterAfterAppleLogin(string email)
        {
            if (_userTouringFilledByApple == null)
            {
                _userTouringFilledByApple = new LorreVikProfile();
            }
            _userTouringFilledByApple.Email = email;
            ShellViewModel.SetUser<LorreVikProfile>(_userTouringFilledByApple);
            ShellViewModel.NavigateToPage(typeof(GDPRPage), false, null, true);
        }

        public async override void ActionNoConnexionException()
        {
            await ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Warning"),
                                             TranslatorManager.GetTranslation("NoInternetConnectionMessage"),
                                             "Ok");
        }
        /// <summary>
        /// Maps service errors by message. "User unknown" shows the unknown-email text, and
        /// "UserUnknownGoogle" signs out of Google and starts registration. A message containing
        /// "UserUnknownApple" is split on colons and its second part, the email, starts Apple
        /// registration. Anything else shows the retry text.
        /// </summary>
        public async override void ActionServiceException(ServiceException ex)
        {
            if (ex != null && ex.ServiceExceptionMessage == "User unknown")
            {
                await ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Information"),
                                         TranslatorManager.GetTranslation("InexistingEmail"),
                                         "Ok");
            }
            else if (ex != null && ex.ServiceExceptionMessage == "UserUnknownGoogle")
            {
                DependencyService.Get<IGoogleSigninService>().GoogleSignout();
                RedirectToRegisterAfterGoogleLogin();
            }
            else if (ex != null && ex.ServiceExceptionMessage.Contains("UserUnknownApple"))
            {
                var tab = ex.ServiceExceptionMessage.Split(':');
                RedirectToRegisterAfterAppleLogin(tab[1]);
            }
            else
            {
                await ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Information"),
                                              TranslatorManager.GetTranslation("ErrorTryAgain"),
                                              "Ok");
            }

        }
        /// <summary>
        /// Chooses a message by substring of the exception text, case-sensitive. "User unknown"
        /// contains "unknown" and shows EmailUnknown, "OldPasswordIncorrect" shows its own text,
        /// and anything else, including an empty message, shows the retry text.
        /// </summary>
        public async override void ActionUnHandledException(Exception ex)
        {
            if (!string.IsNullOrEmpty(ex.Message) && ex.Message.Contains("unknown"))
            {
                await ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Information"),
                                        TranslatorManager.GetTranslation("EmailUnknown"),
                                        "Ok");
            }
            else if (!string.IsNullOrEmpty(ex.Message) && ex.Message.Contains("OldPasswordIncorrect"))
            {
                await ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Information"),
                                      TranslatorManager.GetTranslation("OldPasswordIncorrect"),
                                      "Ok");
            }
            else
            {
                await ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Information"),
                     TranslatorManager.GetTranslation("ErrorTryAgain"),
                     "Ok");
            }
        }
    }

}
