/*
 * Finishes user registration for several sign-in routes: it fills a shared profile, sends it to
 * the profile services, signs the user in and navigates onward. Derived view models set _profile,
 * _identityToken, _ciddos and _wlsvm, then call one of the Manage...Register methods. The ItsMe
 * and Google routes run ManageCommonRegister and then ManageClassicRegister, while Facebook runs
 * ManageCommonRegister and its own edit-and-save flow. ManageCommonRegister must come first
 * because it loads the GDPR options into _options, which the Facebook branches read. On success
 * the token and user are handed to the shell and login flags are set; the next page depends on
 * _ciddos and the white-label GDPR settings.
 */
using Microsoft.AppCenter.Crashes;
using Microsoft.Practices.Unity;
using MobileFabric.Communication.Classes;
using MobileFabric.Infrastructure.Classes;
using MobileFabric.Infrastructure.Interfaces;
using System;
using System.Collections.Generic;
using DorveNo.Common.Classes;
using DorveNo.Common.Interfaces;
using DorveNo.Common.Mappers;
using DorveNo.DataTransferObjects.DTO;
using DorveNo.Operations.Profile;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DorveNo.Onboarding.ViewModels
{
    public class BaseRegisterViewModel : MyViewModel
    {
        #region Members

        /// <summary>
        /// Profile being registered; it must be assigned before any Manage...Register call, since
        /// each of them writes to it without a null check.
        /// </summary>
        protected LorreVikProfile _profile;
        /// <summary>
        /// Identity token for the signed-in user. The Facebook routes send the value already held
        /// here; the classic route overwrites it from the registration, login or Google check
        /// result before handing it to the shell.
        /// </summary>
        protected string _identityToken;
        /// <summary>
        /// When non-empty, a successful registration opens the track-and-trace tabbed page with
        /// this value as the cidDos parameter, instead of the GDPR or vehicle pages.
        /// </summary>
        protected string _ciddos;

        /// <summary>
        /// White-label settings whose gdpr.gdprOptin.showScreen decides whether the GDPR opt-in
        /// page follows registration; they are dereferenced without a null check during navigation.
        /// </summary>
        protected IWhiteLabelSettings _wlsvm;
        protected NavigationParameters _navigationParameters;

        private bool _isRegistering;

        private bool _isFacebook;

        private bool _isGoogle;

        private int _genderValue;

        private List<GDPROptionDTO> _options;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the  <see cref="BaseRegisterViewModel"/> class.
        /// </summary>
        /// <param name="container">IUnityContainer</param>
        public BaseRegisterViewModel(IUnityContainer container, IShellViewModel shellViewModel) : base(container, shellViewModel)
        {

        }

        #endregion
        #region Properties

        /// <summary>
        /// True only while ManageClassicRegister's service body runs; its finally block resets it
        /// even on an early return or an exception.
        /// </summary>
        public bool IsRegistering
        {
            get { return _isRegistering; }
            set { this.SetField(ref this._isRegistering, value); }
        }

        /// <summary>
        /// Selects ManageClassicRegister's branch that edits an existing profile with the current
        /// token, instead of registering a new one.
        /// </summary>
        public bool IsFacebook
        {
            get { return _isFacebook; }
            set { this.SetField(ref this._isFacebook, value); }
        }

        /// <summary>
        /// ManageClassicRegister branches on _profile.IsGoogle, not on this property.
        /// </summary>
        public bool IsGoogle
        {
            get { return _isGoogle; }
            set { this.SetField(ref this._isGoogle, value); }
        }

        /// <summary>
        /// Toggle value that ManageGoogleRegister converts into _profile.Gender through
        /// ToggleMapper before submitting.
        /// </summary>
        public int GenderValue
        {
            get { return _genderValue; }
            set { this.SetField(ref this._genderValue, value); }
        }

        #endregion
        #region Private methods

        /// <summary>
        /// Fills the fields every route shares: GDPR choices from the application properties,
        /// non-member status with an empty membership id, the current language, and the white-label
        /// id as AppId. The shell must implement IWhiteLabelSettings, or the cast throws.
        /// </summary>
        protected void ManageCommonRegister()
        {

            try
            {
                // The as cast yields null when the stored value is not a List<GDPROptionDTO>. A
                // failed lookup is reported to App Center and leaves _options unchanged, and that
                // value is still copied to the profile.
                _options = ShellViewModel.ApplicationProperties["GDPROptions"] as List<GDPROptionDTO>;

            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }

            _profile.GDPROptions = _options;

            _profile.IsBusiness = false;
            _profile.IsMember = false;
            _profile.IsNotMember = true;
            _profile.MemberShipId = string.Empty;


            int currLang = TranslatorManager.GetLanguage();
            _profile.LanguageId = currLang;

            _profile.Deaf_Mute = 0;
            _profile.AppId = (int)((IWhiteLabelSettings)ShellViewModel).WhiteLabelIdentifier;

        }
        /// <summary>
        /// Submits _profile and signs the user in inside CallAuthorizedService. A failed
        /// registration shows a message and stops before any token or user is stored. On success it
        /// stores the token and user, sets the login flags, starts the pre-registration link
        /// without awaiting it, and routes by the application identifier.
        /// </summary>
        protected void ManageClassicRegister()
        {
            CallAuthorizedService(async () =>
            {
                try
                {
                    IsRegistering = true;
                    // A membership number stored under MustValidateMemberNumber replaces the empty
                    // MemberShipId set by ManageCommonRegister; the same key later triggers
                    // ValidateMemberId.
                    if (ShellViewModel.ApplicationProperties.ContainsKey("MustValidateMemberNumber"))
                    {
                        string memberNumber = ShellViewModel.GetApplicationProperty("MustValidateMemberNumber") as string;
                        if (!string.IsNullOrEmpty(memberNumber))
                        {
                            _profile.MemberShipId = memberNumber;
                        }
                    }

                    _profile.Vehicles = new List<VehicleToStore>();
                    int appId = (int)((IWhiteLabelSettings)ShellViewModel).WhiteLabelIdentifier;
                    // On this branch the profile is edited with the current token, and no new
                    // token is obtained.
                    if (IsFacebook)
                    {
                        await ProfileOperations.EditProfile(_profile, _identityToken);

                        if (_options != null)
                        {
                            await ProfileOperations.SaveGDPROptions(_options, _identityToken);
                        }
                    }
                    else
                    {
                        string socialToken = await ProfileOperations.Register(_profile);

                        // Register returns either text containing the %#OK#% marker or an error
                        // text. The error text is compared against translated messages: a result
                        // equal to the ExistingEmail translation shows that message, and any
                        // unmatched text falls back to ErrorTryAgain.
                        if (!socialToken.Contains("%#OK#%"))
                        {
                            string login = TranslatorManager.GetTranslation("login");
                            string cancel = TranslatorManager.GetTranslation("Cancel");

                            if (socialToken == TranslatorManager.GetTranslation("ExistingEmail"))
                            {
                                await ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Information"), TranslatorManager.GetTranslation("ExistingEmail"), "Ok");
                            }
                            else if (socialToken == TranslatorManager.GetTranslation("EmptyFirstName"))
                            {
                                await ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Information"), TranslatorManager.GetTranslation("EmptyFirstName"), "Ok");
                            }
                            else if (socialToken == TranslatorManager.GetTranslation("EmptyLastName"))
                            {
                                await ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Information"), TranslatorManager.GetTranslation("EmptyLastName"), "Ok");
                            }

                            else
                            {
                                await ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Information"), TranslatorManager.GetTranslation("ErrorTryAgain"), "Ok");
                            }
                            // Returning here skips storing the token and user; the finally block
                            // still clears IsRegistering.
                            return;
                        }
                        else
                        {
                            if (!_profile.IsGoogle)
                            {
                                if (_profile.IsItsMe)
                                {
                                    // ItsMe registrations take the token from the success result
                                    // by dropping its first six characters, so a result of
                                    // abcdefTOKEN yields TOKEN.
                                    _identityToken = socialToken.Substring(6);
                                }
                                else
                                {
                                    // Other email registrations log in with the submitted email
                                    // and password, which must happen before the passwords are
                                    // cleared further down.
                                    string userkey = await ProfileOperations.Login(_profile.Email, _profile.Password, appId);

                                    _identityToken = userkey;

                                    try
                                    {
                                        // Credentials are saved under fixed SecureStorage keys
                                        // only on this route; a storage failure is ignored and
                                        // sign-in continues.
                                        await SecureStorage.SetAsync("login_touring_xe", _profile.Email);
                                        await SecureStorage.SetAsync("password_touring_xe", _profile.Password);
                                    }
                                    catch (Exception ex) { }
                                }
                            }
                            else
                            {
                                // If the Google check returns an empty key, the generic retry
                                // message is shown and the user is not signed in.
                                string googleKey = await ProfileOperations.CheckGoogleToken(DependencyService.Get<DorveNo.Common.Interfaces.IGoogleSigninService>().GetIDToken());

                                if (string.IsNullOrEmpty(googleKey))
                                {
                                    await ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Information"), TranslatorManager.GetTranslation("ErrorTryAgain"), "Ok");
                                    return;
                                }
                                _identityToken = googleKey;

                            }
                        }
                    }

                    // The token is set first because ValidateMemberId reads it back through
                    // GetUserToken.
                    ShellViewModel.SetUserToken(_identityToken);

                    if (ShellViewModel.ApplicationProperties.ContainsKey("MustValidateMemberNumber"))
                    {
                        await ProfileOperations.ValidateMemberId(ShellViewModel.GetUserToken());
                    }

                    // Passwords are nulled before the profile goes to the shell, so the user
                    // object handed over carries none.
                    _profile.Password = null;
                    _profile.ConfirmPassword = null;
                    ShellViewModel.SetUser(_profile);


                    ShellViewModel.SetApplicationProperty("IsTester", _profile.IsTester);
                    ShellViewModel.SetApplicationProperty("IsLoggedIn", true);


                    // Declared async void and not awaited, so the navigation below proceeds at
                    // once, and any failure inside is swallowed by its own catch.
                    UpdateUserRegisteringWithProfileCreated();
                    // Identifier 0 follows the same routing as CheckCidDosExistance, 1 goes to the
                    // home page, and any other value leaves the current page showing.
                    if (ShellViewModel.GetApplicationIdentifier() == 0)
                    {
                        if (!string.IsNullOrEmpty(_ciddos))
                        {
                            NavigationParameters navigationParameters = new NavigationParameters();
                            navigationParameters.Parameters.Add("cidDos", _ciddos);
                            ShellViewModel.NavigateToModulePage("DorveNo.TrackAndTrace.Views.MainTabbedPage, DorveNo.TrackAndTrace", false, navigationParameters);
                        }
                        else
                        {
                            var show = _wlsvm.WhiteLabelSettings.gdpr.gdprOptin.showScreen;
                            // A missing showScreen setting counts as true, so the GDPR opt-in page
                            // is shown unless the white label sets it to false.
                            if (show is null || (bool)show == true)
                            {
                                ShellViewModel.NavigateToPage(typeof(DorveNo.Onboarding.Views.GDPROptins));
                            }
                            else
                            {
                                NavigationParameters navigationParameters = new NavigationParameters();
                                navigationParameters.Parameters.Add("FromRegister", true);
                                ShellViewModel.NavigateToModulePage("DorveNo.Vehicles.Views.AddVehiclePage, DorveNo.Vehicles", false, navigationParameters);
                            }

                        }


                    }
                    else if (ShellViewModel.GetApplicationIdentifier() == 1)
                    {
                        ShellViewModel.NavigateToHome();
                    }
                }
                finally
                {
                    IsRegistering = false;
                }
            },
        true, true, e =>
        {
            // Only a ServiceException carrying FromImportMessage produces a message; other
            // ServiceExceptions show nothing, while any other exception shows its own message as a
            // warning.
            if (e is ServiceException serviceException)
            {
                if (serviceException.ServiceExceptionMessage == "FromImportMessage")
                {
                    ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Information"), TranslatorManager.GetTranslation("ExistingEmail") + TranslatorManager.GetTranslation("FromImportMessage"), "Ok");

                }
            }
            else
            {
                ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Warning"), e.Message, "Ok");
            }
        },
        () =>
        {
            // The no-connection alert is dispatched onto the main thread before it is shown.
            Device.BeginInvokeOnMainThread(() =>
            {

                ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Warning"), TranslatorManager.GetTranslation("NoInternetConnectionMessage"), "Ok");
            });
        });

        }
        /// <summary>
        /// Runs the common setup, then resets the vehicles and fills Password and ConfirmPassword
        /// with a fixed value. ManageClassicRegister then submits the profile through the same
        /// Register call used for email sign-ups.
        /// </summary>
        protected void ManageItsMeRegister()
        {
            ManageCommonRegister();

            _profile.Vehicles = new List<VehicleToStore>();

            _profile.Password = "DUMMY_PASSWORD_PLACEHOLDER";
            _profile.ConfirmPassword = "DUMMY_PASSWORD_PLACEHOLDER";
            ManageClassicRegister();
        }

        /// <summary>
        /// Gender is mapped from the toggle before the common setup. As for ItsMe, vehicles are
        /// reset and fixed password values are set before the classic flow; with _profile.IsGoogle
        /// set, that flow verifies the Google ID token to obtain the identity token.
        /// </summary>
        protected void ManageGoogleRegister()
        {
            _profile.Gender = ToggleMapper.GetProfileGenderValueFromToggle(_profile, GenderValue);

            ManageCommonRegister();

            _profile.Vehicles = new List<VehicleToStore>();
            _profile.Password = "DUMMY_PASSWORD_PLACEHOLDER";
            _profile.ConfirmPassword = "DUMMY_PASSWORD_PLACEHOLDER";
            ManageClassicRegister();
        }

        /// <summary>
        /// Edits the existing account with the token already in _identityToken, saves the GDPR
        /// choices when present, stores the token and user, then routes through
        /// CheckCidDosExistance. Unlike the classic flow, it has no application-identifier check
        /// and does not link a pre-registration record.
        /// </summary>
        protected void ManageFacebookRegister()
        {
            ManageCommonRegister();

            CallAuthorizedService(async () => {


                await ProfileOperations.EditProfile(_profile, _identityToken);

                if (_options != null)
                {
                    await ProfileOperations.SaveGDPROptions(_options, _identityToken);
                }


                ShellViewModel.SetUserToken(_identityToken);

                ShellViewModel.SetUser(_profile);

                ShellViewModel.SetApplicationProperty("IsTester", _profile.IsTester);
                ShellViewModel.SetApplicationProperty("IsLoggedIn", true);

                CheckCidDosExistance();
            },
        true, true, e =>
        {
            if (e is ServiceException serviceException)
            {
                // For the FromImportMessage case an OK/Cancel dialog is shown with the translated
                // login and cancel labels; other ServiceExceptions show nothing.
                if (serviceException.ServiceExceptionMessage == "FromImportMessage")
                {
                    // Import msg existing email
                    string login = TranslatorManager.GetTranslation("login");
                    string cancel = TranslatorManager.GetTranslation("Cancel");

                    ShellViewModel.ShowOkCancelDialog(TranslatorManager.GetTranslation("Information"),
                        TranslatorManager.GetTranslation("ExistingEmail") + TranslatorManager.GetTranslation("FromImportMessage"), login, cancel);
                }
            }
            else
            {
                ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Warning"), e.Message, "Ok");
            }
        },
        () =>
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Warning"), TranslatorManager.GetTranslation("NoInternetConnectionMessage"), "Ok");
            });
        });
        }

        /// <summary>
        /// Chooses the page after registration: track-and-trace when _ciddos is set; otherwise the
        /// GDPR opt-in page, unless showScreen is false, in which case the vehicle page opens with
        /// FromRegister set.
        /// </summary>
        private void CheckCidDosExistance()
        {
            if (!string.IsNullOrEmpty(_ciddos))
            {
                NavigationParameters navigationParameters = new NavigationParameters();
                navigationParameters.Parameters.Add("cidDos", _ciddos);
                ShellViewModel.NavigateToModulePage("DorveNo.TrackAndTrace.Views.MainTabbedPage, DorveNo.TrackAndTrace", false, navigationParameters);
            }
            else
            {
                var show = _wlsvm.WhiteLabelSettings.gdpr.gdprOptin.showScreen;
                if (show is null || (bool)show == true)
                {
                    ShellViewModel.NavigateToPage(typeof(DorveNo.Onboarding.Views.GDPROptins));
                }
                else
                {
                    NavigationParameters navigationParameters = new NavigationParameters();
                    navigationParameters.Parameters.Add("FromRegister", true);
                    ShellViewModel.NavigateToModulePage("DorveNo.Vehicles.Views.AddVehiclePage, DorveNo.Vehicles", false, navigationParameters);
                }
            }
        }

        /// <summary>
        /// Links a pre-registration record to the new user once. It acts only when PreUserGuidKey
        /// holds a value and VehiculeAddedKey is unset, then clears the step keys and requests a
        /// push-notification subscription. Any failure, including a cast failure on
        /// Application.Current, is swallowed.
        /// </summary>
        private async void UpdateUserRegisteringWithProfileCreated()
        {
            try
            {

                string vehiculeAdd = await ShellViewModel.LoadPersistentPropertyAsync<string>("VehiculeAddedKey");


                var preguid = await MobileFabricApplication.ShellViewModel.LoadPersistentPropertyAsync<string>("PreUserGuidKey");

                if (!string.IsNullOrEmpty(preguid) && vehiculeAdd == null)
                {
                    var currLang = TranslatorManager.GetLanguage();

                    await ProfileOperations.LinkUserRegisteringToUser(new UserRegistering(preguid, null, (int)DorveNo.Common.Enums.RegisteringStatus.ProfileCreated, currLang, (int)((IWhiteLabelSettings)ShellViewModel).WhiteLabelIdentifier), _identityToken);

                    await MobileFabricApplication.ShellViewModel.SavePersistentPropertyAsync("ProfileCreatedStepKey", string.Empty);

                    // Clearing the GUID stops this link from running again on a later
                    // registration.
                    MobileFabricApplication.ShellViewModel.SavePersistentProperty("PreUserGuidKey", null);

                    ((IPushNotificationApplication)Application.Current).RaisePushNotificationSubscriptionRequest();

                }

            }
            catch
            {

            }

        }
        #endregion
    }
}
