/*
 * Runs a screen where the user enters a mobile number, in one of two modes: SMS login or checking
 * a number during registration. LoadData records the mode and picks the title and description from
 * white-label settings. Outside SMS login, NavigatedTo reads FromLogin and any prefilled number,
 * copies the current user and token, and reports registration progress. NextStepCommand first
 * validates the number through a Mulesoft form check. Only when that check returns no message does
 * control go on, either to requesting an SMS code or to checking the number and sending a
 * verification code, each followed by navigation.
 */
using MobileFabric.Infrastructure.Classes;
using MobileFabric.Infrastructure.Interfaces;

using System;
using System.Windows.Input;
using DorveNo.Common.Converters;
using Microsoft.Practices.Unity;
using DorveNo.Common.Classes;
using DorveNo.Common.Helpers;
using Xamarin.Forms;
using DorveNo.Onboarding.Views;
using System.Collections.Generic;
using DorveNo.DataTransferObjects.DTO.Mulesoft.Form.RequestForm;
using DorveNo.Operations.Mulesoft;
using DorveNo.DataTransferObjects.DTO.Mulesoft;
using DorveNo.DataTransferObjects.DTO.Mulesoft.Form.ResponseForm;
using System.Linq;
using DorveNo.DataTransferObjects.DTO.Mulesoft.Form.Enum;
using DorveNo.Common.Interfaces;
using DorveNo.Operations.Vehicles;
using System.Text.RegularExpressions;
using DorveNo.DataTransferObjects.DTO;
using DorveNo.Operations.Profile;
using MobileFabric.Communication.Classes;

namespace DorveNo.Onboarding.ViewModels
{
    public class SubscribePhoneNumberViewModel : BaseAuthViewModel, INavigated
    {
        #region Variables

        /// <summary>
        /// Copied from the shell in NavigatedTo and written back to it just before
        /// CheckPhoneNumberPage opens, so the shell holds this user and token when that page
        /// starts.
        /// </summary>
        private DorveNo.DataTransferObjects.DTO.LorreVikProfile _profile;
        private string _token;

        /// <summary>
        /// Used both as the Mulesoft field id in the check request and as the dictionary key that
        /// ChangeValues reads back.
        /// </summary>
        private const string PhoneNumberID = "PhoneNumberId";

        private bool _isCheckingPhoneNumber;

        private bool _fromLogin = false;

        private string _phoneNumber;

        /// <summary>
        /// Turned on in LoadData by the mere presence of the "LoginWithSms" parameter, whose value
        /// is not read. It picks the branch in ContinueNextStepCommandExecute and makes NavigatedTo
        /// do nothing.
        /// </summary>
        private bool _loginWithSms = false;

        private IWhiteLabelMultiLanguageToStringConverter _converter;
        private IWhiteLabelSettings _wlsvm;

        #endregion

        #region Public Properties

        public bool IsCheckingPhoneNumber
        {
            get { return _isCheckingPhoneNumber; }
            set { SetField(ref _isCheckingPhoneNumber, value); }
        }


        public bool FromLogin
        {
            get { return _fromLogin; }
            set { SetField(ref _fromLogin, value); }
        }


        public string PhoneNumber
        {
            get { return _phoneNumber; }
            set { SetField(ref _phoneNumber, value); }
        }

        /// <summary>
        /// Each read of the property builds a new Command instance.
        /// </summary>
        public ICommand BackCommand
        {
            get
            {
                return new Command(() =>
                {
                    ShellViewModel.NavigateToPrevious();
                });
            }
        }

        public ICommand NextStepCommand
        {
            get
            {
                return new Command(NextStepCommandExecute);
            }
        }

        #endregion

        #region Public Methods

        public SubscribePhoneNumberViewModel(IUnityContainer container, IShellViewModel shellViewModel) : base(container, shellViewModel)
        {
            // Uses an "as" cast, so this is null when the shell does not implement
            // IWhiteLabelSettings. The direct casts elsewhere in the class would throw in that
            // case instead.
            _wlsvm = ShellViewModel as IWhiteLabelSettings;
        }

        public override void LoadData(NavigationParameters navigationParameters)
        {
            _converter = new IWhiteLabelMultiLanguageToStringConverter();
            // Only the key's presence matters here. The texts come from numberConfirmation: the
            // titleLoginSms/numberLoginSms pair for SMS login, title/explain1 otherwise.
            if (navigationParameters.Parameters.ContainsKey("LoginWithSms"))
            {
                _loginWithSms = true;
                TitleScreen = _converter.Convert(((IWhiteLabelSettings)ShellViewModel).WhiteLabelSettings.numberConfirmation.titleLoginSms, null, null, null) as string;
                Description = _converter.Convert(((IWhiteLabelSettings)ShellViewModel).WhiteLabelSettings.numberConfirmation.numberLoginSms, null, null, null) as string;
            }
            else
            {
                TitleScreen = _converter.Convert(((IWhiteLabelSettings)ShellViewModel).WhiteLabelSettings.numberConfirmation.title, null, null, null) as string;
                Description = _converter.Convert(((IWhiteLabelSettings)ShellViewModel).WhiteLabelSettings.numberConfirmation.explain1, null, null, null) as string;
            }

        }


        #endregion

        public void NavigatedTo(NavigationParameters navigationParameters)
        {
            // In SMS login mode none of the state below is set, so FromLogin keeps its default and
            // the user/token copies stay unset.
            if (!_loginWithSms)
            {
                if (navigationParameters.Parameters.ContainsKey("FromLogin"))
                {
                    // A value that is not a bool yields null, and FromLogin then keeps its
                    // previous value.
                    bool? isLogin = navigationParameters.Parameters.FirstOrDefault(o => o.Key == "FromLogin").Value as bool?;
                    if (isLogin != null)
                    {
                        FromLogin = (bool)isLogin;
                    }
                }
                if (navigationParameters.Parameters.ContainsKey("PhoneNumber"))
                {
                    // Accepts either a PhoneNumber object, as passed by
                    // ManageTouringPhoneNumbercheck, or any other value turned into text, such as
                    // the string passed by GoToVerifySmsCode.
                    PhoneNumber phone = navigationParameters.Parameters["PhoneNumber"] as PhoneNumber;
                    if (phone == null)
                    {
                        PhoneNumber = navigationParameters.Parameters["PhoneNumber"].ToString();
                    }
                    else
                    {
                        PhoneNumber = phone.number;
                    }
                }
                _profile = ShellViewModel.GetUser<LorreVikProfile>();
                _token = ShellViewModel.GetUserToken();
                UpdateUserRegistering();
            }
        }

        public void NavigatedFrom()
        {
        }

        /// <summary>
        /// Maps the boolean mandatory flag to 1 or 0, the integer form the request carries.
        /// </summary>
        private MuleSoftFieldsRequest AddField(string id, string type, string value, bool mandatory)
        {
            return new MuleSoftFieldsRequest
            {
                fieldId = id,
                type = type,
                value = value,
                mandatory = mandatory ? 1 : 0
            };
        }

        /// <summary>
        /// Only the PhoneNumberId entry is copied into PhoneNumber; any other key is ignored.
        /// </summary>
        private void ChangeValues(Dictionary<string, string> objects)
        {
            foreach (var key in objects.Keys)
            {
                if (key.ToString() == PhoneNumberID)
                {
                    PhoneNumber = objects[key];
                }
            }
        }

        /// <summary>
        /// Runs the Mulesoft form check on PhoneNumber and invokes the callback only when the check
        /// returns no message text. A fresh Mulesoft token is requested on every check.
        /// </summary>
        private void CheckField(Action callbackAfterMulesoftCheck) 
        {
            CallAuthorizedService(
                async () =>
                {
                    IsCheckingPhoneNumber = true;
                    try
                    {
                        var responseToken = await MulesoftOperations.GetTokenMulesoft("_p_");
                        MuleSoftFormsRequestDTO form = MuleSoftHelper.CreateForm();
                        // The request targets the Profile module in the current language, using
                        // its abbreviation in lower case.
                        MuleSoftFormRequest request1 = MuleSoftHelper.CreateRequest((int)MuleSoftModuleId.Profile, TranslatorManager.GetLanguageStringAbrev(TranslatorManager.GetLanguage()).ToLower());

                        request1.fields.Add(MuleSoftHelper.AddField(PhoneNumberID, MuleSoftTypes.MobilePhone, PhoneNumber, true));

                        form.forms.Add(request1);

                        var valuecheck = await MulesoftOperations.CheckForm(form, responseToken.access_token);

                        Dictionary<string, string> keyValuePairs = new Dictionary<string, string>();
                        // Seeds the key with an empty value so PutCorrectValue has a slot to fill
                        // from the check response. ChangeValues then writes that value back to
                        // PhoneNumber, so the check can change the number the user typed.
                        keyValuePairs.Add(PhoneNumberID, "");
                        MuleSoftHelper.PutCorrectValue(keyValuePairs, valuecheck);
                        ChangeValues(keyValuePairs);

                        // A non-empty first message blocks the next step and is shown as a
                        // warning; an empty or null one lets the callback run.
                        string txt = MuleSoftHelper.ConvertResponse(valuecheck).FirstOrDefault().Value;
                        string title = TranslatorManager.GetTranslation("Warning");
                        if (!string.IsNullOrEmpty(txt))
                        {
                            ShellViewModel.ShowMessage(title, txt, "Ok");
                        }
                        else
                        {
                            callbackAfterMulesoftCheck();
                        }
                    }
                    catch (System.Exception) { }
                    finally
                    {
                        IsCheckingPhoneNumber = false;
                    }

                },
                true, true, null,
                () =>
                {
                    // The no-connection message is posted to the UI thread before it is shown.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Warning"),
                            TranslatorManager.GetTranslation("NoInternetConnectionMessage"), "Ok");
                    });
                },
                null);
        }

        #region Commands

        /// <summary>
        /// The chosen next step runs only after CheckField has accepted the number.
        /// </summary>
        private async void NextStepCommandExecute()
        {
            CheckField(() =>
            {
                ContinueNextStepCommandExecute();
            });
        }

        private void ContinueNextStepCommandExecute()
        {
            if (_loginWithSms)
            {
                ManageLoginWithSms();
            }
            else
            {
                ManageTouringPhoneNumbercheck();
            }
        }

        /// <summary>
        /// The app id and language are read before the service call, and the same values go into
        /// the SMS code request.
        /// </summary>
        private void ManageLoginWithSms()
        {
            var appId = (int) ((IWhiteLabelSettings) ShellViewModel).WhiteLabelIdentifier;
            var lang = TranslatorManager.GetLanguage();

            CallAuthorizedService(
                async () =>
                {
                    IsCheckingPhoneNumber = true;
                    try
                    {
                        // Runs before the request, so the reformatted number is both the one sent
                        // and the one passed to the verification page.
                        FormatPhoneNumber();

                        var isSent = await ProfileOperations.AskSmsTokenCode(PhoneNumber, appId, lang);
                        // Navigation follows the request without looking at isSent; only an
                        // exception from the request skips it.
                        GoToVerifySmsCode();
                        
                    }
                    finally
                    {
                        IsCheckingPhoneNumber = false;
                    }
                }, true);
        }

        /// <summary>
        /// Rewrites a leading "04" and leaves other numbers unchanged. For example, "0470123456"
        /// becomes "+32470123456". The count argument of 1 limits the replacement to the first
        /// match, which the StartsWith test places at the start.
        /// </summary>
        private void FormatPhoneNumber()
        {
            if (PhoneNumber.StartsWith("04"))
            {
                var regex = new Regex(Regex.Escape("04"));
                PhoneNumber = regex.Replace(PhoneNumber, "+324", 1);
            }
        }

        /// <summary>
        /// An error code containing "UserUnknown" shows the white-label userUnknown text. Every
        /// other case, including a null exception, shows the generic retry message.
        /// </summary>
        public override void ActionServiceException(ServiceException ex)
        {
            if (ex != null && !string.IsNullOrEmpty(ex.ErrorCode) && ex.ErrorCode.Contains("UserUnknown"))
            {
                this.ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Information"), TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.numberConfirmation.userUnknown), "Ok");
                return;
            }

            this.ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Information"), TranslatorManager.GetTranslation("ErrorTryAgain"), "Ok");
        }

        /// <summary>
        /// Passes the number as a string together with the LoginWithSms flag, so the code page gets
        /// the reformatted number.
        /// </summary>
        private void GoToVerifySmsCode()
        {
            NavigationParameters navigationParameters = new NavigationParameters();
            navigationParameters.Parameters.Add("LoginWithSms", true);
            navigationParameters.Parameters.Add("PhoneNumber", PhoneNumber);
            ShellViewModel.NavigateToPage(typeof(VerifyCodeGeneric), false, navigationParameters);
        }

        /// <summary>
        /// Checks the number with the profile service, sends a verification code and opens
        /// CheckPhoneNumberPage. The application-wide "Token" is reused when present; otherwise one
        /// is fetched from the vehicles service and cached.
        /// </summary>
        private void ManageTouringPhoneNumbercheck()
        {
            CallAuthorizedService(
                async () =>
                {
                    IsCheckingPhoneNumber = true;
                    try
                    {
                        var token = ShellViewModel.GetApplicationProperty("Token") as string;
                        if (string.IsNullOrEmpty(token))
                        {
                            token = await VehiclesOperations.GetToken();
                            ShellViewModel.SetApplicationProperty("Token", token);
                        }

                        var phone = await ProfileOperations.CheckNumber(PhoneNumber, token);

                        // A null result means the service did not accept the number. The
                        // white-label invalidPhoneError text is shown on the UI thread and no code
                        // is sent.
                        if (phone == null)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                string title = TranslatorManager.GetTranslation("Warning");
                                string message = TranslatorManager.GetTranslationWhiteLabel(
                                    ((IWhiteLabelSettings) ShellViewModel).WhiteLabelSettings.assistance
                                    .invalidPhoneError);
                                ShellViewModel.ShowMessage(title,
                                    message,
                                    "Ok");
                            });

                            return;
                        }

                        // When coming from login, the stored user's phone list is replaced by a
                        // list holding only the checked number.
                        if (_fromLogin)
                        {
                            var profile = ShellViewModel.GetUser<LorreVikProfile>();
                            if (profile != null)
                            {
                                profile.Phones = new List<PhoneNumber>();
                                profile.Phones.Add(phone);
                                ShellViewModel.SetUser(profile);
                            }
                        }

                        var np = new NavigationParameters();
                        int langId = TranslatorManager.GetLanguage();
                        int appId = (int)((IWhiteLabelSettings)this.ShellViewModel).WhiteLabelIdentifier;

                        // The code goes to the number returned by the service, not directly to the
                        // text the user typed.
                        await ProfileOperations.SendVerificationCode(phone.number, langId, appId);

                        // Here the PhoneNumber object itself is passed, not its string form.
                        np.Parameters.Add("PhoneNumber", phone);
                        np.Parameters.Add("FromLogin", _fromLogin);

                        ShellViewModel.SetUser(_profile);
                        ShellViewModel.SetUserToken(_token);

                        ShellViewModel.NavigateToPage(typeof(CheckPhoneNumberPage), false, np);
                    }
                    finally
                    {
                        IsCheckingPhoneNumber = false;
                    }

                },
                true);

        }

        /// <summary>
        /// Returns the translated "EmptyPhone" message for a null or empty number; an empty string
        /// means the field is acceptable.
        /// </summary>
        private string CheckFields()
        {
            if (string.IsNullOrEmpty(PhoneNumber))
            {
                return TranslatorManager.GetTranslation("EmptyPhone");
            }

            return string.Empty;
        }

        /// <summary>
        /// Runs without being awaited by NavigatedTo, and any exception is dropped. It sends a
        /// ConsentAccepted registering status only when a pre-user GUID is stored and the
        /// phone-verified key is absent (null, not just empty). It then stores an empty
        /// "ConsentStepKey". The registering update is started without being awaited before that
        /// key is saved.
        /// </summary>
        private async void UpdateUserRegistering()
        {
            try
            {
                string consent = await ShellViewModel.LoadPersistentPropertyAsync<string>("PhoneNumberVerifiedStepKey", null, false);
                string preuser = await ShellViewModel.LoadPersistentPropertyAsync<string>("PreUserGuidKey", null, false);

                if (!string.IsNullOrEmpty(preuser) && consent == null)
                {
                    int langId = TranslatorManager.GetLanguage();
                    ProfileOperations.CreateOrUpdateUserRegistering(new UserRegistering(preuser, null,
                        (int) DorveNo.Common.Enums.RegisteringStatus.ConsentAccepted, langId, (int)((IWhiteLabelSettings) ShellViewModel).WhiteLabelIdentifier));

                    await ShellViewModel.SavePersistentPropertyAsync("ConsentStepKey", string.Empty, false);
                }
            }
            catch { }
        }

        #endregion
    }
}
