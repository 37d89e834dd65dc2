/*
 * Runs a phone-number check in which the user enters a four-part SMS code, has it verified, and is
 * then sent on according to how the page was reached. NavigatedTo must run first. It picks the
 * phone from the navigation parameters or the stored profile and records the entry flags and
 * assistance data that later steps read. After a successful check, profile and login entries look
 * up a cidDos and open the track-and-trace tabs or home. Assistance entries go through
 * GoToAssistance, and all other entries go through ContinueRegister, which chooses a registration
 * page. Shared state includes _profile, _identityToken, a lazily fetched _touringToken that is
 * kept for reuse, _infoProspect, and _customerInfo, which ContinueRegister fills and
 * ValidateCustomerInfoExecute reads.
 */
using MobileFabric.Infrastructure.Classes;
using MobileFabric.Infrastructure.Interfaces;
using Microsoft.Practices.Unity;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DorveNo.DataTransferObjects.DTO;
using DorveNo.Operations.Profile;
using Xamarin.Forms;
using System.Windows.Input;
using DorveNo.Onboarding.Views;
using DorveNo.Operations.Vehicles;
using DorveNo.Common.Services;
using MobileFabric.Communication.Classes;
using System.Linq;
using DorveNo.Common.Interfaces;
using DorveNo.Common.Classes;
using DorveNo.Operations.Assistance;
using DorveNo.Common.Converters;
using DorveNo.Common.Classes.Wizard;

namespace DorveNo.Onboarding.ViewModels
{
    /// <summary>
    /// Implementing INavigated gives the shell the NavigatedTo and NavigatedFrom hooks, and this
    /// class uses them in place of LoadData to set up and tear down its state.
    /// </summary>
    public class CheckPhoneNumberPageViewModel : BaseAuthViewModel, INavigated
    {

        #region Private members
        /// <summary>
        /// Assistance request data taken from the "InfoProspect" parameter. It stays null unless a
        /// caller passes it, yet GoToAssistance, CallExecute, CallMeBackExecute and
        /// ContinueAfterCallAssistance all read or change its members.
        /// </summary>
        private CallProspectGeoLocalized _infoProspect = null;
        /// <summary>
        /// Read from the "IsTTAvailable" parameter and passed on as "isTTAvailable". It also
        /// decides, together with the tester flag, whether the follow-up dialog appears after a
        /// call.
        /// </summary>
        private bool _isTTAvailable;
        /// <summary>
        /// When this or _fromLogin is true, both a successful check and a cancel lead to the
        /// tracking page or home instead of the registration pages.
        /// </summary>
        private bool _fromProfile;
        private bool _fromLogin;
        /// <summary>
        /// Read in the constructor and again in NavigatedTo. An empty value selects the VerifyCode
        /// overload that takes no token.
        /// </summary>
        private string _identityToken;
        /// <summary>
        /// Starts from the "Token" application property. When it is null, it is fetched with
        /// VehiclesOperations.GetToken and kept, so later lookups on this page reuse it.
        /// </summary>
        private string _touringToken;
        private LorreVikProfile _profile;
        /// <summary>
        /// This is an "as" cast of the shell, so it is null when the shell does not implement
        /// IWhiteLabelSettings. ContinueRegister, ValidatePromoAction and
        /// ValidateCustomerInfoExecute read its settings.
        /// </summary>
        private IWhiteLabelSettings _wlsvm = null;
        /// <summary>
        /// Set only by ContinueRegister when the verified number is looked up.
        /// ValidateCustomerInfoExecute reads its names and customer number, so that command relies
        /// on the lookup having run first.
        /// </summary>
        private TouringCustomerEntitlement _customerInfo;
        private ContentView _popupView;
        private bool _isCheckingPhoneNumber;
        private bool _fromAssistance;
        private bool _popupEnabled;

        #endregion

        /// <summary>
        /// Setting the popup also refreshes PopupEnabled: any view makes it true, and null makes it
        /// false.
        /// </summary>
        public ContentView PopupView
        {
            get => _popupView;
            set
            {
                SetField(ref _popupView, value);
                PopupEnabled = PopupView != null;
            }
        }

        /// <summary>
        /// Set to true while a code check or ContinueRegister is running, and reset in their
        /// finally blocks so it clears even when the work throws.
        /// </summary>
        public bool IsCheckingPhoneNumber
        {
            get => _isCheckingPhoneNumber;
            set => SetField(ref _isCheckingPhoneNumber, value);
        }

        public bool FromAssistance
        {
            get => _fromAssistance;
            set => SetField(ref _fromAssistance, value);
        }

        public bool PopupEnabled
        {
            get => _popupEnabled;
            set => SetField(ref _popupEnabled, value);
        }

        #region private properties

        private string _lastName;

        public string LastName
        {
            get => _lastName; set => SetField(ref _lastName, value);
        }


        private string _firstName;

        public string FirstName
        {
            get => _firstName; set => SetField(ref _firstName, value);
        }

        private string _phoneNumber;

        public string PhoneNumber
        {
            get => _phoneNumber; set => SetField(ref _phoneNumber, value);
        }

        /// <summary>
        /// The number being verified. PhoneNumber holds a copy of its number string, taken in
        /// NavigatedTo.
        /// </summary>
        private PhoneNumber _phone = null;

        public PhoneNumber Phone
        {
            get => _phone; set => SetField(ref _phone, value);
        }

        private string _assistanceDeclarationTitle;
        /// <summary>
        /// Passed through unchanged to the ChooseAssistType page under "AssistanceTitleKey", as are
        /// IsDigitalIntake and PaviCode under their own keys.
        /// </summary>
        public string AssistanceDeclarationTitle
        {
            get => _assistanceDeclarationTitle;
            set => SetField(ref _assistanceDeclarationTitle, value);
        }

        private bool _isDigitalIntake;
        public bool IsDigitalIntake
        {
            get => _isDigitalIntake;
            set => SetField(ref _isDigitalIntake, value);
        }

        PaviCode _paviCode;
        public PaviCode PaviCode
        {
            get => _paviCode;
            set => SetField(ref _paviCode, value);
        }
        #endregion

        /// <summary>
        /// Each of these getters builds a new Command instance on every read, bound to the matching
        /// private method.
        /// </summary>
        public ICommand ValidateCustomerInfoCommand
        {
            get { return new Command(ValidateCustomerInfoExecute); }

        }
        public ICommand RegisterWithNoCustomerInfoCommand
        {
            get { return new Command(RegisterWithNoCustomerInfoExecute); }

        }
        public ICommand NextStepCommand
        {
            get { return new Command(NextStepCommandExecute); }

        }

        public ICommand NewSmsRequestCommand
        {
            get { return new Command(NewSmsRequestCommandExecute); }

        }
        public ICommand CancelVerificationCommand
        {
            get { return new Command(CancelVerificationCommandExecute); }

        }


        public ICommand BackCommand
        {
            get { return new Command(BackCommandExecute); }
        }

        /// <summary>
        /// Caches the white-label view of the shell, the current user, the identity token and the
        /// stored touring token before any navigation happens.
        /// </summary>
        public CheckPhoneNumberPageViewModel(IUnityContainer container, IShellViewModel shellViewModel)
            : base(container, shellViewModel)
        {
            _wlsvm = ShellViewModel as IWhiteLabelSettings;
            _profile = ShellViewModel.GetUser<LorreVikProfile>();
            _identityToken = ShellViewModel.GetUserToken(true);
            _touringToken = ShellViewModel.GetApplicationProperty("Token") as string;

        }
        /// <summary>
        /// Copies the navigation parameters into the page state. Keys that are absent leave the
        /// earlier values as they were.
        /// </summary>
        public void NavigatedTo(NavigationParameters navigationParameters)
        {
           
            // An explicit "PhoneNumber" parameter takes precedence over the profile's phones, and
            // only the first profile phone is used.
            if (navigationParameters.Parameters.ContainsKey("PhoneNumber"))
            {
                Phone = navigationParameters.Parameters["PhoneNumber"] as PhoneNumber;
                PhoneNumber = Phone.number;
            }
            else
            {
                // With neither a parameter nor a profile phone, the page sends the user to
                // SubscribePhoneNumber, yet the rest of the method still reads the remaining
                // parameters.
                if (_profile != null && _profile.Phones != null && _profile.Phones.Count > 0)
                {
                    Phone = _profile.Phones.FirstOrDefault();
                    PhoneNumber = Phone.number;
                }
                else
                {
                    //no phone
                    ShellViewModel.NavigateToPage(typeof(SubscribePhoneNumber), false);
                }
            }
            // Profile and token are read again here because they may have changed since the
            // constructor ran.
            _profile = ShellViewModel.GetUser<LorreVikProfile>();
            _identityToken = ShellViewModel.GetUserToken(true);
            if (navigationParameters.Parameters.ContainsKey("FromProfile"))
            {
                // The "as bool?" conversion leaves the flag unchanged when the stored value is not
                // a bool. The same pattern is used for FromLogin, FromAssistance and
                // IsTTAvailable.
                var fromProfile = navigationParameters.Parameters.Where(o => o.Key == "FromProfile").FirstOrDefault().Value as bool?;
                if (fromProfile.HasValue)
                {
                    _fromProfile = fromProfile.Value;
                }
            }
            if (navigationParameters.Parameters.ContainsKey("FromLogin"))
            {
                var fromLogin = navigationParameters.Parameters.Where(o => o.Key == "FromLogin").FirstOrDefault().Value as bool?;
                if (fromLogin.HasValue)
                {
                    _fromLogin = fromLogin.Value;
                }
            }
            if (navigationParameters.Parameters.ContainsKey("FromAssistance"))
            {
                var fromLogin = navigationParameters.Parameters.Where(o => o.Key == "FromAssistance").FirstOrDefault().Value as bool?;
                if (fromLogin.HasValue)
                {
                    FromAssistance = fromLogin.Value;
                }
            }

            // A value of another type gives null here, so the assistance steps then have no
            // prospect data.
            if (navigationParameters.Parameters.ContainsKey("InfoProspect"))
            {
                _infoProspect = navigationParameters.Parameters.Where(o => o.Key == "InfoProspect").FirstOrDefault().Value as CallProspectGeoLocalized;
            }
            if (navigationParameters.Parameters.ContainsKey("IsTTAvailable"))
            {
                var tt = navigationParameters.Parameters.Where(o => o.Key == "IsTTAvailable").FirstOrDefault().Value as bool?;
                if (tt.HasValue)
                {
                    _isTTAvailable = tt.Value;
                }
            }
            if (navigationParameters.Parameters.ContainsKey("AssistanceTitleKey"))
            {
                var fromProfile = navigationParameters.Parameters.Where(o => o.Key == "AssistanceTitleKey").FirstOrDefault().Value as string;
                AssistanceDeclarationTitle = fromProfile ;
            }

            // These two values are taken by direct cast and only passed onward to
            // ChooseAssistType.
            if (navigationParameters.Parameters.ContainsKey("IsDigitalIntakeKey") )
            {
                IsDigitalIntake = (bool)navigationParameters.Parameters["IsDigitalIntakeKey"];
            }
            if (navigationParameters.Parameters.ContainsKey("PaviCodeKey"))
            {
                PaviCode = (PaviCode)navigationParameters.Parameters["PaviCodeKey"];
            }

        }

        /// <summary>
        /// Leaving the page clears the popup, which through the PopupView setter also sets
        /// PopupEnabled to false.
        /// </summary>
        public void NavigatedFrom()
        {
            PopupView = null;
        }

        /// <summary>
        /// Does nothing unless all four code parts are filled. A blank part leaves the page waiting
        /// with no message.
        /// </summary>
        private void NextStepCommandExecute()
        {
            if (!string.IsNullOrEmpty(CodeNum1) && !string.IsNullOrEmpty(CodeNum2) && !string.IsNullOrEmpty(CodeNum3) && !string.IsNullOrEmpty(CodeNum4))
            {
                string titleWarning = TranslatorManager.GetTranslation("Warning");
                string titleInformation = TranslatorManager.GetTranslation("Information");
                string messageSuccess = TranslatorManager.GetTranslation("CodeSuccess");
                string messageFailed = TranslatorManager.GetTranslation("CodeFailed");

                // The parts are joined in order, so entries "1", "2", "3" and "4" give the code
                // "1234".
                var code = CodeNum1 + CodeNum2 + CodeNum3 + CodeNum4;
                CallAuthorizedService(async () =>
                {
                    // The finally block below clears this flag, including on a failed check or an
                    // exception.
                    IsCheckingPhoneNumber = true;
                    try
                    {
                        // The two branches differ only in the VerifyCode overload used: with the
                        // identity token when one exists, and without it otherwise.
                        if (!string.IsNullOrEmpty(_identityToken))
                        {
                            var result = await ProfileOperations.VerifyCode(this.Phone.number, code, _identityToken);
                            if (result)
                            {
                                // UpdateUserRegistering is an async void method, so it starts here
                                // and the routing below does not wait for it.
                                UpdateUserRegistering();

                                //save the phone number validity
                                this.Phone.isVerified = 1;
                                // The profile's phone list is replaced with a list that holds only
                                // the verified phone, and the updated user is stored back in the
                                // shell.
                                if (_profile != null)
                                {
                                    _profile.Phones = new List<PhoneNumber>();
                                    _profile.Phones.Add(this.Phone);
                                    ShellViewModel.SetUser(_profile);

                                }

                                // Routing order: profile or login entry first, then assistance
                                // entry, then the registration flow for every other entry.
                                if (_fromProfile || _fromLogin)
                                {
                                    // A missing touring token is fetched once and kept, so later
                                    // lookups on this page skip the request.
                                    if (_touringToken == null)
                                    {
                                        var token = await VehiclesOperations.GetToken("_p_", "");
                                        _touringToken = token;
                                    }
                                    var cidDos = await AssistanceOperations.GetCiddosWith401Case(_touringToken, Phone.number,((IWhiteLabelSettings) ShellViewModel).WhiteLabelSettings.global.application.origin);
                                    // A cidDos that is non-empty and not the literal "401" opens
                                    // the track-and-trace tabs with it as "cidDos". Empty, null or
                                    // "401" leads home instead.
                                    if (!string.IsNullOrEmpty(cidDos) && cidDos != "401")
                                    {
                                        var np= new NavigationParameters();
                                        np.Parameters.Add("cidDos", cidDos);
                                        // Navigation is posted to the main thread because this
                                        // code runs after an await inside the service callback.
                                        Device.BeginInvokeOnMainThread(() =>
                                        { 
                                            ShellViewModel.NavigateToModulePage(
                                                           "DorveNo.TrackAndTrace.Views.MainTabbedPage, DorveNo.TrackAndTrace",
                                                           false,
                                                           np);
                                        }
                                                    );
                                    }
                                    else
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            ShellViewModel.NavigateToHome();
                                        }
                                                     );
                                }
                                else if (this.FromAssistance)
                                {
                                    // The prospect's own phone is also marked as verified, so the
                                    // assistance request carries that state.
                                    if (_infoProspect != null)
                                    {
                                        _infoProspect.phoneNumber.isVerified = 1;
                                    }
                                    Device.BeginInvokeOnMainThread(() =>
                                     {
                                         GoToAssistance();
                                     }
                                                     );

                                }
                                else
                                {
                                    // Passing true lets ContinueRegister look up customer details
                                    // for the now verified number.
                                    ContinueRegister(true);                                
                                }
                            }
                            else
                            {
                                // A rejected code shows the CodeFailed message and stays on the
                                // page so the user can retry.
                                Device.BeginInvokeOnMainThread(() =>
                               {
                                   ShellViewModel.ShowMessage(titleWarning, messageFailed, "Ok");
                               }
                                                 ); ;


                            }

                        }
                        else
                        {
                            // This branch runs when no identity token is held and otherwise
                            // mirrors the steps above.
                            var result = await ProfileOperations.VerifyCode(this.Phone.number, code);
                            if (result)
                            {
                                UpdateUserRegistering();
                                //save the phone number validity
                                this.Phone.isVerified = 1;
                                if (_profile != null)
                                {
                                    _profile.Phones = new List<PhoneNumber>();
                                    _profile.Phones.Add(this.Phone);
                                    ShellViewModel.SetUser(_profile);

                                }


                                if (_fromProfile || _fromLogin)
                                {
                                    if (_touringToken == null)
                                    {
                                        var token = await VehiclesOperations.GetToken("_p_", "");
                                        _touringToken = token;
                                    }

                                    var cidDos = await AssistanceOperations.GetCiddosWith401Case(_touringToken,  Phone.number,  ((IWhiteLabelSettings)ShellViewModel).WhiteLabelSettings.global.application.origin);
                                    if (!string.IsNullOrEmpty(cidDos) && cidDos != "401")
                                    {
                                        var np= new NavigationParameters();
                                        np.Parameters.Add("cidDos", cidDos);
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            ShellViewModel.NavigateToModulePage(
                                                           "DorveNo.TrackAndTrace.Views.MainTabbedPage, DorveNo.TrackAndTrace",
                                                           false,
                                                           np);
                                        }
                                                     );
                                    }                                
                                    else
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            ShellViewModel.NavigateToHome();
                                        }
                                                     );
                                }
                                else if (this.FromAssistance)
                                {
                                    if (_infoProspect != null)
                                    {
                                        _infoProspect.phoneNumber.isVerified = 1;
                                    }
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        GoToAssistance();
                                    }
                                                     );
                                }
                                else
                                {
                                    ContinueRegister(true);
                                }
                            }
                            else
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    ShellViewModel.ShowMessage(titleWarning, messageFailed, "Ok");
                                }
                                                    );

                            }
                        }
                    }
                    finally
                    {
                        // Runs whether verification succeeds, fails or throws, so the busy flag
                        // always returns to false.
                        IsCheckingPhoneNumber = false;
                    }

                }, true, true);


            }
        }

        /// <summary>
        /// Records the PhoneVerified registering step, but only for an anonymous session: a stored
        /// "PreUserGuidKey" is required and "CancelBeforeSavingStepKey" must be absent. Any
        /// exception is caught, so failures never reach the caller.
        /// </summary>
        private async void UpdateUserRegistering()
        {
            try
            {
                string cancelBeforeSaving =
                    await ShellViewModel.LoadPersistentPropertyAsync<string>("CancelBeforeSavingStepKey", null);

                string anonymousGuid = await ShellViewModel.LoadPersistentPropertyAsync<string>("PreUserGuidKey", null);

                // For example, with a stored guid and a null cancel key the step is recorded. With
                // an empty guid, or with any cancel value including an empty string, nothing
                // happens.
                if (!string.IsNullOrEmpty(anonymousGuid) && cancelBeforeSaving == null)
                {
                    var languageId = TranslatorManager.GetLanguage();
                    // The phone-verified step is recorded for this screen. The request is not
                    // awaited.
                    ProfileOperations.CreateOrUpdateUserRegistering(new UserRegistering(anonymousGuid, null, (int)DorveNo.Common.Enums.RegisteringStatus.PhoneVerified, languageId, (int)((IWhiteLabelSettings)ShellViewModel).WhiteLabelIdentifier));
                    // An empty-string value under "PhoneNumberVerifiedStepKey" is written as a
                    // marker that this step has been passed.
                    await ShellViewModel.SavePersistentPropertyAsync("PhoneNumberVerifiedStepKey", string.Empty);
                }
            }
            catch (Exception)
            {

            }

        }


        /// <summary>
        /// Continues the assistance flow after the check or the cancel. It reads _profile and
        /// _infoProspect without null checks, so the assistance entry must supply both.
        /// </summary>
        private void GoToAssistance()
        {
           

            CallAuthorizedService(async () =>
            {
                
                // A Deaf_Mute value of 1 takes the email route. The prospect is flagged as
                // deafMute before it is sent.
                if (_profile.Deaf_Mute == 1)
                {
                    _infoProspect.deafMute = true;
                    // The assistance request is posted only after the email send reports success.
                    // A false result shows ErrorTryAgain and stays on the page.
                    var result = await AssistanceOperations.SendDeafMuteEmail(_infoProspect, _identityToken);
                    if (result)
                    {
                        var ticket = await AssistanceOperations.PostAssistance(_infoProspect, _identityToken);
                        ShellViewModel.SetApplicationProperty("PhoneNumber", this.Phone.number);
                        // The phone number is set in memory at once and persisted on a background
                        // task that is not awaited.
                        _ = Task.Run(() => { ShellViewModel.SavePersistentProperty("PhoneNumber", this.Phone.number); });
                        var navigationParameters = new NavigationParameters();
                        navigationParameters.Parameters.Add("isTTAvailable", _isTTAvailable);
                        ShellViewModel.NavigateToModulePage("DorveNo.Assistance.Views.DeafMuteConfirmedSend, DorveNo.Assistance", false, navigationParameters);
                    }
                    else
                    {

                        var title = TranslatorManager.GetTranslation("Information");
                        var message = TranslatorManager.GetTranslation("ErrorTryAgain");
                        ShellViewModel.ShowMessage(title, message, "Ok");
                    }
                }
                else
                {
                    ShellViewModel.SetApplicationProperty("PhoneNumber", this.Phone.number);
                    _ = Task.Run(() => { ShellViewModel.SavePersistentProperty("PhoneNumber", this.Phone.number); });
                    var navigationParameters = new NavigationParameters();
                    var wlsvm = ShellViewModel as IWhiteLabelSettings;
                    // When callConfirm is off, the call and callBack options choose the route.
                    // With only callBack set, the page goes straight to call-me-back. With only
                    // call set, it goes straight to the dialer. With both set, or both unset, it
                    // continues to ChooseAssistType.
                    if (!wlsvm.WhiteLabelSettings.global.options.callConfirm)
                    {
                        if (!wlsvm.WhiteLabelSettings.global.options.call && !wlsvm.WhiteLabelSettings.global.options.callBack)
                        {
                           // Both options are switched on in the shared settings object, so later
                           // readers of those settings see them enabled.
                           wlsvm.WhiteLabelSettings.global.options.call = true;
                            wlsvm.WhiteLabelSettings.global.options.callBack = true;
                        }
                        else if (!wlsvm.WhiteLabelSettings.global.options.call && wlsvm.WhiteLabelSettings.global.options.callBack)
                        {
                            _infoProspect.callback = true;
                            CallMeBackExecute();
                            return;
                        }
                        else if (wlsvm.WhiteLabelSettings.global.options.call && !wlsvm.WhiteLabelSettings.global.options.callBack)
                        {
                            _infoProspect.callback = false;
                            CallExecute(_isTTAvailable);
                            return;

                        }
                    }
                    
                    // The chooser page receives the prospect and the entry data collected in
                    // NavigatedTo, plus "FromPhoneNumberCheck" set to true.
                    navigationParameters.Parameters.Add("isTTAvailable",_isTTAvailable);
                    navigationParameters.Parameters.Add("InfoProspect", _infoProspect);
                    navigationParameters.Parameters.Add("FromPhoneNumberCheck", true);
                    navigationParameters.Parameters.Add("AssistanceTitleKey", AssistanceDeclarationTitle);
                    navigationParameters.Parameters.Add("IsDigitalIntakeKey", IsDigitalIntake);
                    navigationParameters.Parameters.Add("PaviCodeKey", PaviCode);
                    ShellViewModel.NavigateToModulePage("DorveNo.Assistance.Views.ChooseAssistType, DorveNo.Assistance", false, navigationParameters);
                }
            });
        }
        /// <summary>
        /// Sends a fresh verification SMS to the same number with the current language and
        /// white-label id, then calls ResetCodeNumbers.
        /// </summary>
        private void NewSmsRequestCommandExecute()
        {
            CallAuthorizedService(async () =>
            {
                var languageId = TranslatorManager.GetLanguage();
                var whiteLabelId = (int)((IWhiteLabelSettings)ShellViewModel).WhiteLabelIdentifier;
                await ProfileOperations.SendVerificationCode(this.Phone.number, languageId, whiteLabelId);
                ResetCodeNumbers();

            });
        }
        /// <summary>
        /// Uses the same routing order as a successful check but with no verification.
        /// ContinueRegister(false) skips the customer lookup.
        /// </summary>
        private void CancelVerificationCommandExecute()
        {
            if (_fromProfile || _fromLogin)
            {
                ShellViewModel.NavigateToHome();
                return;
            }
            if (FromAssistance)
            {
                GoToAssistance();
                return;
            }

            ContinueRegister(false);
        }
        /// <summary>
        /// Checks for an existing cidDos first. When there is none, a verified number is looked up
        /// for customer details, which decide between the member-number page, the name popup and
        /// the name-entry route.
        /// </summary>
        private void ContinueRegister(bool phoneNumberVerified)
        {
            CallAuthorizedService(async () =>
            {
                try
                {
                    IsCheckingPhoneNumber = true;

                    var titleWarning = TranslatorManager.GetTranslation("Warning");
                    var titleInformation = TranslatorManager.GetTranslation("Information");
                    var messageSuccess = TranslatorManager.GetTranslation("CodeSuccess");
                    var np = new NavigationParameters();
                    // As in the verification flow, an anonymous touring token is fetched only
                    // when none is stored, and it is kept for later calls on this page.
                    if (_touringToken == null)
                    {
                        var token = await VehiclesOperations.GetToken("_p_", "");
                        _touringToken = token;
                    }
                    // Uses the same cidDos test as the verification flow. A usable value opens
                    // track-and-trace and ends the registration branch.
                    var cidDos = await AssistanceOperations.GetCiddosWith401Case(_touringToken, Phone.number, ((IWhiteLabelSettings)ShellViewModel).WhiteLabelSettings.global.application.origin);
                    if (!string.IsNullOrEmpty(cidDos) && cidDos != "401")
                    {                        
                        np.Parameters.Add("cidDos", cidDos);
                        ShellViewModel.NavigateToModulePage(
                                       "DorveNo.TrackAndTrace.Views.MainTabbedPage, DorveNo.TrackAndTrace",
                                       false,
                                       np);
                    }
                    else
                    {
                        // An unverified number, from the cancel path, never triggers the customer
                        // lookup and goes straight to the no-customer-info route.
                        if (phoneNumberVerified)
                        {
                            var customerInfo = await ProfileOperations.GetCustomerInfo(_touringToken, Phone.number, _wlsvm.WhiteLabelSettings.global.application.origin);
                            _customerInfo = customerInfo;

                            // Customer data counts only when both last and first name are
                            // non-empty. Otherwise the user enters names themselves.
                            if (_customerInfo != null && !string.IsNullOrEmpty(_customerInfo.lastName) && !string.IsNullOrEmpty(_customerInfo.firstName))
                            {
                                // During an active promo the name check is skipped and the user
                                // goes to RegisterMemberNumber. Otherwise the found names are
                                // shown in ValidateCustomerNamePopup, whose command runs
                                // ValidateCustomerInfoExecute.
                                if (ValidatePromoAction())
                                {
                                    SetProfileInfo();
                                    np.Parameters.Add("PhoneNumber", this.Phone);
                                    ShellViewModel.NavigateToPage(typeof(RegisterMemberNumber), false, np);
                                }
                                else
                                {
                                    LastName=_customerInfo.lastName;
                                    FirstName=_customerInfo.firstName;
                                    PopupView = new ValidateCustomerNamePopup(this);
                                }

                            }
                            else
                                RegisterWithNoCustomerInfoExecute();
                        }
                        else
                            RegisterWithNoCustomerInfoExecute();
                    }

                }
                finally
                {

                    IsCheckingPhoneNumber = false;
                }
               
            }, true, true);

        }

        /// <summary>
        /// Accepts the names shown in the popup and copies them and the customer number into the
        /// profile, creating one if none exists. It needs _customerInfo from ContinueRegister.
        /// </summary>
        private void ValidateCustomerInfoExecute()
        {
            NavigationParameters navigationParameters = new NavigationParameters();
            if (_profile == null)
            {
                _profile = new LorreVikProfile();
            }
            _profile.LastName = _customerInfo.lastName;
            _profile.FirstName = _customerInfo.firstName;
            _profile.MemberShipId = _customerInfo.customerNumber;

            // A Facebook profile with an email finishes registration here on the server. Note that
            // MemberShipId, set just above, is cleared again on this path.
            if (_profile.IsFacebook && !string.IsNullOrEmpty(_profile.Email))
            {
                // The GDPR options come from the application properties. A value of another type
                // gives null, and that null is then both stored and sent.
                var options = ShellViewModel.ApplicationProperties["GDPROptions"] as List<GDPROptionDTO>;
                _profile.GDPROptions = options;
                _profile.IsBusiness = false;
                _profile.IsMember = true;
                _profile.IsNotMember = false;
                _profile.MemberShipId = string.Empty;
                var languageId = TranslatorManager.GetLanguage();
                _profile.LanguageId = languageId;
                _profile.Deaf_Mute = 0;

               
                CallAuthorizedService(async () =>
                {
                    _profile.AppId = (int)((IWhiteLabelSettings)ShellViewModel).WhiteLabelIdentifier;
                    // The profile edit is awaited before the GDPR options are saved. The local
                    // login state is set only after both calls return.
                    await ProfileOperations.EditProfile(_profile, _identityToken);
                    await ProfileOperations.SaveGDPROptions(options, _identityToken);

                    ShellViewModel.SetUserToken(_identityToken, true);
                    ShellViewModel.SetUser(_profile);
                    ShellViewModel.SetApplicationProperty("IsTester", _profile.IsTester);
                    ShellViewModel.SetApplicationProperty("IsLoggedIn", true);
                    var showOptin = _wlsvm.WhiteLabelSettings.gdpr.gdprOptin.showScreen;
                    // A showScreen value that is missing or true opens GDPROptins. Only an
                    // explicit false skips to AddVehiclePage with "FromRegister".
                    if (showOptin == null || showOptin == true)
                    {
                        ShellViewModel.NavigateToPage(typeof(GDPROptins), false);
                    }
                    else
                    {
                        var np = new NavigationParameters();
                        np.Parameters.Add("FromRegister", true);
                        ShellViewModel.NavigateToModulePage("DorveNo.Vehicles.Views.AddVehiclePage, DorveNo.Vehicles", false, np);
                    }
                }, true, true,
                (e) =>
                {
                    // A ServiceException shows a dialog only when its message is
                    // "FromImportMessage", and other service messages show nothing. Any other
                    // exception shows its own message.
                    var ex = e as ServiceException;

                    if (ex != null)
                    {
                        if (ex.ServiceExceptionMessage == "FromImportMessage")
                        {
                            var titleError = TranslatorManager.GetTranslation("login");
                            var cancel = TranslatorManager.GetTranslation("Cancel");
                            ShellViewModel.ShowOkCancelDialog(TranslatorManager.GetTranslation("Information"), TranslatorManager.GetTranslation("ExistingEmail") +TranslatorManager.GetTranslation("FromImportMessage"), titleError, cancel, null);
                        }
                    }
                    else
                    {
                        ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Warning"), e.Message, "Ok");
                    }

                }, () =>
                {
                    // This last callback shows the no-internet message on the main thread.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Warning"), TranslatorManager.GetTranslation("NoInternetConnectionMessage"), "Ok");
                    }
                                        );;

                });
            }
            else
            {
                // Any other profile keeps the phone and token and moves on to
                // RegisterCredentialsPage.
                _profile.Phones = new List<PhoneNumber>();
                _profile.Phones.Add(Phone);
                ShellViewModel.SetUser(_profile);
                ShellViewModel.SetUserToken(_identityToken, true);
                navigationParameters.Parameters.Add("PhoneNumber", Phone);
                ShellViewModel.NavigateToPage(typeof(RegisterCredentialsPage), false, navigationParameters);
            }
        }
        /// <summary>
        /// Stores the phone on the profile, then goes to RegisterMemberNumber during an active
        /// promo, or to RegisterNamesPage otherwise.
        /// </summary>
        private void RegisterWithNoCustomerInfoExecute()
        {
            NavigationParameters navigationParameters = new NavigationParameters();

            SetProfileInfo();
            navigationParameters.Parameters.Add("PhoneNumber", Phone);
            if (ValidatePromoAction())
            {
                ShellViewModel.NavigateToPage(typeof(RegisterMemberNumber), false, navigationParameters);
            }
            else
            {
                ShellViewModel.NavigateToPage(typeof(RegisterNamesPage), false, navigationParameters);
            }
        }

        /// <summary>
        /// Creates the profile if needed, stamps the white-label app id and a single-phone list,
        /// and stores both user and identity token in the shell.
        /// </summary>
        private void SetProfileInfo()
        {
            if (_profile == null)
            {
                _profile = new LorreVikProfile();
               
            }
            _profile.AppId=(int)((IWhiteLabelSettings)ShellViewModel).WhiteLabelIdentifier;
            _profile.Phones = new List<PhoneNumber>();
            _profile.Phones.Add(Phone);
            ShellViewModel.SetUser(_profile);
            ShellViewModel.SetUserToken(_identityToken, true);

        }

        /// <summary>
        /// Returns true only when a promo with a non-empty promoId exists and the current local
        /// time lies between its start and end, both ends included. A missing promo or an empty id
        /// returns false.
        /// </summary>
        private bool ValidatePromoAction()
        {
            if (_wlsvm.WhiteLabelSettings.promoAction != null && !string.IsNullOrEmpty(_wlsvm.WhiteLabelSettings.promoAction.promoId))
            {
                var startDate = Convert.ToDateTime(_wlsvm.WhiteLabelSettings.promoAction.startDate);
                var endDate = Convert.ToDateTime(_wlsvm.WhiteLabelSettings.promoAction.endDate);

                if (startDate <= DateTime.Now && endDate >= DateTime.Now)
                {
                    return true;
                }
                return false;
            }
            return false;
        }
        /// <summary>
        /// Goes back to the previous page without changing any state on this page.
        /// </summary>
        private void BackCommandExecute()
        {
            ShellViewModel.NavigateToPrevious();
        }


        /// <summary>
        /// Left empty; the page state comes from the constructor and NavigatedTo.
        /// </summary>
        public override void LoadData(NavigationParameters navigationParameters)
        {
           
        }

        /// <summary>
        /// Shows the translated no-internet message under a Warning title.
        /// </summary>
        public override async void ActionNoConnexionException()
        {
            var titleError = TranslatorManager.GetTranslation("Warning");
            await ShellViewModel.ShowMessage(titleError, TranslatorManager.GetTranslation("NoInternetConnectionMessage"), "Ok");
        }
        /// <summary>
        /// Every service exception gets the same generic ErrorTryAgain message, whatever its
        /// content.
        /// </summary>
        public override async void ActionServiceException(ServiceException ex)
        {
            var titleError = TranslatorManager.GetTranslation("Information");

            await ShellViewModel.ShowMessage(titleError, TranslatorManager.GetTranslation("ErrorTryAgain"), "Ok");
        }
        /// <summary>
        /// The message is tested in order with case-sensitive Contains. For example, "user unknown"
        /// shows EmailUnknown, a message holding "OldPasswordIncorrect" shows that text, and
        /// anything else shows ErrorTryAgain.
        /// </summary>
        public override async void ActionUnHandledException(Exception ex)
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


        /// <summary>
        /// Checks whether calls are allowed from the current location. It posts the assistance
        /// request and uploads images, then opens the dialer unless calls are disallowed.
        /// </summary>
        private void CallExecute(bool isTTAvailable)
        {
            CallAuthorizedService(async () => {

                // Only the disallowed-call branches set this to false. An exception from posting
                // or uploading is caught, leaves it true, and so the dialer still opens.
                bool isCallAvailable = true;

                try
                {

                    //verifier que l'appel est possible
                    var isAbroad = false;
                    // A missing "IsAbroad" property, or a non-bool value, counts as not abroad.
                    if (ShellViewModel.ApplicationProperties.ContainsKey("IsAbroad"))
                    {
                        var tmpIsAbroad = ShellViewModel.GetApplicationProperty("IsAbroad") as bool?;
                        if (tmpIsAbroad.HasValue)
                        {
                            isAbroad = tmpIsAbroad.Value;
                        }
                    }
                    var converter = new IWhiteLabelMultiLanguageToStringConverter();
                    var title = converter.Convert(((IWhiteLabelSettings)ShellViewModel).WhiteLabelSettings.assistance.popup.title, null, null, null) as string;
                    var message = converter.Convert(((IWhiteLabelSettings)ShellViewModel).WhiteLabelSettings.global.generalText.callsDeactivated, null, null, null) as string;
                    // Abroad, a call needs callsFromAbroad. Otherwise it needs callsFromBelgium.
                    // For example, with IsAbroad true and callsFromAbroad false, the
                    // callsDeactivated text is shown and nothing is dialled.
                    if (isAbroad && !((IWhiteLabelSettings)ShellViewModel).WhiteLabelSettings.global.options.callsFromAbroad)
                    {
                        isCallAvailable = false;
                        await ShellViewModel.ShowMessage(title, message, "Ok");
                        return;
                    }
                    else if (!isAbroad && !((IWhiteLabelSettings)ShellViewModel).WhiteLabelSettings.global.options.callsFromBelgium)
                    {
                        isCallAvailable = false;
                        await ShellViewModel.ShowMessage(title, message, "Ok");
                        return;
                    }

                    var smartCallId = await AssistanceOperations.PostAssistance(_infoProspect, _identityToken);
                    await SendImages(smartCallId);

                }
                catch (Exception)
                {

                }
                finally
                {
                    if (isCallAvailable)
                    {
                        ContinueAfterCallAssistance(isTTAvailable);
                    }
                }

            }
            , true, true, null, () =>
            {
                // This second callback also goes to the dialer, so the call can still be made when
                // the service call takes that path.
                ContinueAfterCallAssistance(isTTAvailable);

            }
            );
        }

        /// <summary>
        /// Opens the dialer and, for track-and-trace or tester users, offers a follow-up dialog.
        /// Any exception shows ImpossibleCallAssistance.
        /// </summary>
        private async void ContinueAfterCallAssistance(bool isTTAvailable)
        {
            // By default the number dialled is the white label's call number. A VIP vehicle is sent
            // to its own number when the settings allow VIP display.
            var uri = "tel:" + ((IWhiteLabelSettings)ShellViewModel).WhiteLabelSettings.global.application.callNumber;
            // A VIP number is used only when showVip is on and the prospect's vehicle is marked
            // Vip. The vehicle must be present for this check.
            if (((IWhiteLabelSettings)ShellViewModel).WhiteLabelSettings.global.options.showVip && _infoProspect.vehicle.Vip)
            {
                uri = "tel:" + _infoProspect.vehicle.VipNumber;
            }
            try
            {
                var isAbroad = false;
                if (ShellViewModel.ApplicationProperties.ContainsKey("IsAbroad"))
                {
                    var tmpIsAbroad = ShellViewModel.GetApplicationProperty("IsAbroad") as bool?;
                    if (tmpIsAbroad.HasValue)
                    {
                        isAbroad = tmpIsAbroad.Value;
                    }
                }

                // The dialer opens before the dialog is built, so the dialog appears even while
                // the call app is in front.
                Device.OpenUri(new Uri(uri));


                bool isTester = false;
                var tmpIsTester = ShellViewModel.GetApplicationProperty("IsTester") as bool?;
                if (tmpIsTester.HasValue)
                {
                    isTester = tmpIsTester.Value;
                }
                // Without track-and-trace and without tester status, the method ends after
                // dialling.
                if (isTTAvailable || isTester)
                {
                    var converter = new IWhiteLabelMultiLanguageToStringConverter();
                    var message = converter.Convert(((IWhiteLabelSettings)ShellViewModel).WhiteLabelSettings.assistance.popup.text, null, null, null) as string;
                    var title = converter.Convert(((IWhiteLabelSettings)ShellViewModel).WhiteLabelSettings.assistance.popup.title, null, null, null) as string;

                    var yesText = TranslatorManager.GetTranslation("Yes");
                    var noText = TranslatorManager.GetTranslation("No");
                    
                   ShellViewModel.ShowOkCancelDialog(title, message,yesText,noText,
                        async () =>
                        {
                            // Only the Yes action is given. At home it sets IsTTActive and goes
                            // home. Abroad it first reports the cidDos, looked up here with the
                            // identity token rather than the touring token.
                            if (!isAbroad)
                            {
                                ShellViewModel.SetApplicationProperty("IsTTActive", true);
                                ShellViewModel.NavigateToHome();
                            }
                            else
                            {
                                var cidDos = await AssistanceOperations.GetCiddosWith401Case(_identityToken, _infoProspect.phoneNumber.number, ((IWhiteLabelSettings)ShellViewModel).WhiteLabelSettings.global.application.origin);
                                if (string.IsNullOrEmpty(cidDos))
                                {
                                    message = TranslatorManager.GetTranslation("AbroadCallTrackingInformation");
                                }
                                else
                                {
                                    // The cidDos is placed into the format slots of the translated
                                    // text. An empty lookup uses the plain text instead.
                                    message = string.Format(TranslatorManager.GetTranslation("AbroadCallTrackingInformationWithCidDos"), cidDos);
                                }
                                await ShellViewModel.ShowMessage(title, message, "Ok");
                                ShellViewModel.NavigateToHome();

                            }
                        }
                   );                    
                }
                


            }
            catch (Exception)
            {

                // Covers an invalid tel URI or a failure while building the dialog, and replaces
                // the call with an error message.
                var titleError = TranslatorManager.GetTranslation("Warning");
                var messageError = TranslatorManager.GetTranslation("ImpossibleCallAssistance");
                await ShellViewModel.ShowMessage(titleError, messageError, "Ok");
            }
        }

        /// <summary>
        /// Posts the prospect as a callback request and uploads images. It stores the returned
        /// SmartCallId, then opens CallMeBack with the prospect's number.
        /// </summary>
        private void CallMeBackExecute()
        {
            CallAuthorizedService(async () =>
            {

                _infoProspect.callback = true;
                var smartCallId = await AssistanceOperations.PostAssistance(_infoProspect, _identityToken);
                await SendImages(smartCallId);
                ShellViewModel.SetApplicationProperty("SmartCallId", smartCallId);
                NavigationParameters navigationParameters = new NavigationParameters();
                navigationParameters.Parameters.Add("PhoneNumber", _infoProspect.phoneNumber.number);
                ShellViewModel.NavigateToModulePage("DorveNo.Assistance.Views.CallMeBack, DorveNo.Assistance", false, navigationParameters);
            });

        }



        /// <summary>
        /// Uploads the saved assistance media under the given smart call id, then records the
        /// device id and smart call id both in persistent storage and in the application
        /// properties.
        /// </summary>
        private async Task SendImages(string smartCallId)
        {
            var deviceId = DependencyService.Get<IPlatformSpecificUtils>().GetDeviceId();

            // The stored media ids are read by blocking on the load with Result rather than by
            // awaiting it.
            var medias = ShellViewModel.LoadPersistentPropertyAsync<List<long>>("AssistanceMedias", null).Result;

            await AssistanceOperations.SendImages(new SmartCallMediaUploadInfo
            {
                AppGuid = ((IWhiteLabelSettings)ShellViewModel).WhiteLabelSettings.global.application.appGuid,
                DeviceId = deviceId,
                FileIds = medias,
                SmartCallId = smartCallId
            }, _identityToken);
            // These two saves are started without being awaited, while the in-memory properties
            // below are set right away.
            ShellViewModel.SavePersistentPropertyAsync("DeviceId", deviceId);
            ShellViewModel.SavePersistentPropertyAsync("SmartCallId", smartCallId);
            ShellViewModel.SetApplicationProperty("DeviceId", deviceId);
            ShellViewModel.SetApplicationProperty("SmartCallId", smartCallId);
        }
    }
}
