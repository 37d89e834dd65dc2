/*
 * Base view model for the sign-in screens. It holds bindable email, password, four code fields,
 * title and description text, plus a busy flag. ContinueLoginExecute completes a login from a
 * token: it fetches the profile, merges phones from the persisted profile, stores flags, vehicles
 * and dongle data on the shell, then picks the next page. Failures are routed to
 * ManagenotHandledExceptionAction, which maps each exception to a translated message.
 * UpdateUserRegisteringWithProfileCreated runs without being awaited during login and links any
 * stored pre-registration to the new profile.
 */
using System;
using MobileFabric.Infrastructure.Interfaces;
using Microsoft.Practices.Unity;
using DorveNo.Common.Classes;
using MobileFabric.Infrastructure.Classes;
using DorveNo.Common.Interfaces;
using MobileFabric.Communication.Classes;
using System.Collections.Generic;
using Xamarin.Forms;
using DorveNo.Operations.Profile;
using DorveNo.DataTransferObjects.DTO;
using DorveNo.Operations.Synevel;
using System.Linq;
using DorveNo.Operations.Assistance;
using DorveNo.Common.Enums;
using DorveNo.DataTransferObjects.DTO.Synevel.DtoApp;
using Xamarin.Essentials;
using DorveNo.Operations.Vehicles;

namespace DorveNo.Onboarding.ViewModels
{
    public class BaseAuthViewModel: MyViewModel
    {
        /// <summary>
        /// Set once in the constructor with an "as" cast, so it is null when the shell does not
        /// implement IWhiteLabelSettings. The login reads the white label identifier from it when
        /// fetching car data.
        /// </summary>
        IWhiteLabelSettings _wlsvm_;
        public BaseAuthViewModel(IUnityContainer container, IShellViewModel shellViewModel) : base(container, shellViewModel)
        {
            this._wlsvm_ = this.ShellViewModel as IWhiteLabelSettings;
        }

        #region Properties

        /// <summary>
        /// Set true while the login lambda runs and reset in its finally block, so bindings can
        /// show progress for the whole call.
        /// </summary>
        private bool _isCallingWS;
        public bool IsCallingWS
        {
            get { return _isCallingWS; }
            set { SetField<bool>(ref this._isCallingWS, value); }
        }

        private string _email;
        public string Email
        {
            get { return _email; }
            set { SetField(ref this._email, value); }
        }

        private string _password;
        public string Password
        {
            get { return _password; }
            set { SetField(ref this._password, value); }
        }

        /// <summary>
        /// The four code fields are cleared together by ResetCodeNumbers.
        /// </summary>
        private string _codeNum1;
        public string CodeNum1
        {
            get { return _codeNum1; }
            set { SetField(ref this._codeNum1, value); }
        }

        private string _codeNum2;
        public string CodeNum2
        {
            get { return _codeNum2; }
            set { SetField(ref this._codeNum2, value); }
        }

        private string _codeNum3;
        public string CodeNum3
        {
            get { return _codeNum3; }
            set { SetField(ref this._codeNum3, value); }
        }

        private string _codeNum4;
        public string CodeNum4
        {
            get { return _codeNum4; }
            set { SetField(ref this._codeNum4, value); }
        }

        private string _titleScreen;
        public string TitleScreen
        {
            get { return _titleScreen; }
            set { SetField(ref this._titleScreen, value); }
        }

        private string _description;
        public string Description
        {
            get { return _description; }
            set { SetField(ref this._description, value); }
        }
        #endregion

        #region Commands and execution

        /// <summary>
        /// The method is async void, so callers cannot await it; its outcome shows only through
        /// IsCallingWS, messages and navigation. The login body runs inside CallAuthorizedService,
        /// with an error action that passes the exception to ManagenotHandledExceptionAction and a
        /// final action that shows a translated no-connection warning on the main thread.
        /// </summary>
        protected async void ContinueLoginExecute(string token)
        {
            CallAuthorizedService(async () =>
            {
                IsCallingWS = true;

                try
                {
                    int whiteLabelId = (int)(this.ShellViewModel as IWhiteLabelSettings).WhiteLabelIdentifier;

                    // The token and IsLoggedIn are stored before the profile request, and the
                    // token is stored again once the user has been saved.
                    this.ShellViewModel.SetUserToken(token);
                    this.ShellViewModel.SetApplicationProperty("IsLoggedIn", true);

                    var usr = await ProfileOperations.GetProfile(token);

                    // Si alguna cosa falla i no es recupera el perfil
                    if (usr != null && !string.IsNullOrEmpty(token))
                    {
                        #region Validate if email currently registered is not equal that email user is typing now

                        // Phone merge rule: if the persisted profile has the same email as the one
                        // typed and has at least one phone, those phones replace the server's.
                        // Otherwise the server's phones are kept, and a null list becomes an empty
                        // one. Example: persisted "a@b" with one phone and typed "a@b" gives that
                        // one phone even if the server returned none.
                        var currentProfile = await this.ShellViewModel.LoadPersistentPropertyAsync<LorreVikProfile>("LorreVikProfile");
                        if (currentProfile != null && currentProfile.Email == this.Email && currentProfile.Phones != null && currentProfile.Phones.Count > 0)
                        {
                            usr.Phones = currentProfile.Phones ?? new List<PhoneNumber>();
                        }
                        else if (usr.Phones == null || usr.Phones.Count <= 0)
                            usr.Phones = new List<PhoneNumber>();
                        #endregion
                        // Deaf_Mute is numeric, and only the value 1 maps to true.
                        ShellViewModel.SetApplicationProperty("IsDeafMute", (usr.Deaf_Mute == 1));
                        ShellViewModel.SetApplicationProperty("IsTester", usr.IsTester);

                        ChangeLanguage(usr.LanguageId);
                        PhoneNumber phone = usr.Phones.FirstOrDefault();

                        // Each stored vehicle is wrapped in a Vehicle, and a null vehicle list
                        // yields an empty VehiclesList.
                        var vsList = usr?.Vehicles ?? new List<VehicleToStore>();
                        List<Vehicle> vList = new List<Vehicle>();
                        foreach (var v in vsList)
                        {
                            vList.Add(new Vehicle(v));
                        }
                        usr.VehiclesList = vList;

                        ShellViewModel.SetUser<LorreVikProfile>(usr);
                        ShellViewModel.SetUserToken(token);
                        ShellViewModel.SetApplicationProperty("UpdateProfile",false);

                        // This call is not awaited. It runs alongside the navigation below and
                        // swallows its own errors.
                        UpdateUserRegisteringWithProfileCreated(token);

                        #region Validación de Dongle


                        // The dongle check runs only when the profile carries a SynevelUuid. The
                        // IMEI and email are kept in memory and persisted only when car data comes
                        // back with a non-empty imei.
                        if (!string.IsNullOrEmpty(usr.SynevelUuid))
                        {
                            SynevelCarData carData = await SynevelOperations.GetCarDataFromUserUUID(token, usr.SynevelUuid, (int)_wlsvm_.WhiteLabelIdentifier);

                            if (carData != null && !string.IsNullOrEmpty(carData.imei))
                            {
                                ShellViewModel.SetApplicationProperty("DongleImei", carData.imei);
                                await ShellViewModel.SavePersistentPropertyAsync("DongleImei", carData.imei);
                                ShellViewModel.SetApplicationProperty("SyneVelEmail", usr.Email);
                                await ShellViewModel.SavePersistentPropertyAsync("SyneVelEmail", usr.Email);
                            }
                        }
                    }
                    #endregion

                    // A nonzero application identifier goes straight to home. This check comes
                    // before the null-profile check, so it applies even when no profile was
                    // loaded.
                    if (ShellViewModel.GetApplicationIdentifier() != 0)
                    {
                        ShellViewModel.NavigateToHome();
                        return;
                    }

                    // A missing profile reaches the error handler with null, which shows the
                    // generic "try again" warning.
                    if (usr == null)
                    {
                        ManagenotHandledExceptionAction(null);
                        return;
                    }

                    //Si hi ha algun numero de telefon aixi que està verificat es fa la crida a recuperar el nº de DOS 
                    //Si existeix i a la pagina tallem a la pàgina d'home 401 sinó si ha tingut algun error
                    if (usr.Phones != null && usr.Phones.Count > 0 && usr.Phones.FirstOrDefault().isVerified == 1)
                    {
                        //2. Recuperar Token de servicio
                        string wsToken = this.ShellViewModel.GetApplicationProperty("Token") as string;

                        //Si existeix ho guardem i si no fem la crida a la API per tenir-ho
                        if (wsToken == null)
                        {
                            // The service token comes from the "Token" application property and is
                            // requested from the API only when that property is absent.
                            wsToken = await VehiclesOperations.GetToken("_p_", String.Empty);
                        }

                        //3. Pasarle el número de telefono y la cid DOS
                        var cidDos = await AssistanceOperations.GetCiddosWith401Case(wsToken, usr.Phones.FirstOrDefault().number, (this.ShellViewModel as IWhiteLabelSettings).WhiteLabelSettings.global.application.origin);

                        // An empty result or the literal "401" sends the user home. Any other
                        // value opens the tracking tabbed page with cidDos as a parameter.
                        if (!string.IsNullOrEmpty(cidDos) && cidDos != "401")
                        {
                            //4. Todo correcto, pagina 401
                            var parameters = new NavigationParameters();
                            parameters.Parameters.Add("cidDos", cidDos);
                            this.ShellViewModel.NavigateToModulePage("DorveNo.TrackAndTrace.Views.MainTabbedPage, DorveNo.TrackAndTrace", false, parameters, true);
                        }
                        else
                        {
                            ShellViewModel.NavigateToHome();
                        }
                    }
                    else
                    {
                        // When the first phone is missing or unverified, the phone subscription
                        // page opens with FromLogin set to true. It receives the first phone's
                        // number, or an empty string if there are no phones.
                        NavigationParameters parameters = new NavigationParameters();
                        parameters.Parameters.Add("FromLogin", true);
                        string phoneToWrite = string.Empty;
                        if (usr.Phones != null && usr.Phones.Count > 0)
                            phoneToWrite = usr.Phones.FirstOrDefault().number;

                        parameters.Parameters.Add("PhoneNumber", phoneToWrite);
                        ShellViewModel.NavigateToModulePage("DorveNo.Onboarding.Views.SubscribePhoneNumber, DorveNo.Onboarding", false, parameters, true);
                    }

                }
                finally
                {
                    IsCallingWS = false;
                }
            }, true, true,
               (e) => ManagenotHandledExceptionAction(e),
               () => Device.BeginInvokeOnMainThread(() => { ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Warning"), TranslatorManager.GetTranslation("NoInternetConnectionMessage"), "Ok"); }));
        }

        /// <summary>
        /// Maps an exception to a message. A ServiceException whose message is "FromImportMessage"
        /// shows an information notice, and any other ServiceException shows the generic retry
        /// warning. Other exceptions whose message contains "password" show the wrong-credentials
        /// text, and the rest show their raw message. A null exception shows the generic retry
        /// warning.
        /// </summary>
        protected void ManagenotHandledExceptionAction(Exception e)
        {
            ServiceException se = e as ServiceException;
            if (se != null)
            {
                if (se.ServiceExceptionMessage == "FromImportMessage")
                {
                    this.ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Information"), TranslatorManager.GetTranslation("FromImportMessage"), "Ok");
                    return;
                }

                this.ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Warning"), TranslatorManager.GetTranslation("ErrorTryAgain"), "Ok");
                return;
            }

            if (e != null)
            {
                // string.Contains is ordinal and case-sensitive here, so a message containing only
                // "Password" falls through to the raw-message branch.
                if (e.Message.Contains("password"))
                {
                    this.ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Warning"), TranslatorManager.GetTranslation("WrongUserPassMesage"), "Ok");
                    return;
                }
                this.ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Warning"), e.Message, "Ok");
            }
            else
            {
                this.ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Warning"), TranslatorManager.GetTranslation("ErrorTryAgain"), "Ok");
            }
        }

        /// <summary>
        /// Actualizamos el registro del usuario que se ha registrado con el perfil creado
        /// </summary>
        /// <param name="token"></param>
        protected async void UpdateUserRegisteringWithProfileCreated(string token)
        {
            // Everything, including the push subscription request and the network call, sits
            // inside a catch-all, so any failure is silently ignored.
            try
            {
                ((Xamarin.Forms.Application.Current) as IPushNotificationApplication).RaisePushNotificationSubscriptionRequest();
                // The link happens only when a pre-registration GUID is persisted. It is sent with
                // the ProfileCreated status, the current language and the white label identifier.
                // Afterwards the step keys and the GUID are cleared, whatever flag the call
                // returns, so a later login does not repeat the link.
                string t = await this.ShellViewModel.LoadPersistentPropertyAsync<string>("PreUserGuidKey");
                if (!string.IsNullOrEmpty(t))
                {
                    int language = TranslatorManager.GetLanguage();
                    bool isLinked = await ProfileOperations.LinkUserRegisteringToUser(new UserRegistering(t, null, (int)DorveNo.Common.Enums.RegisteringStatus.ProfileCreated, language, (int)(this.ShellViewModel as IWhiteLabelSettings).WhiteLabelIdentifier), token);

                    await this.ShellViewModel.SavePersistentPropertyAsync("ProfileCreatedStepKey", string.Empty);
                    await this.ShellViewModel.SavePersistentPropertyAsync("ConsentStepKey", string.Empty);
                    await this.ShellViewModel.SavePersistentPropertyAsync("PreUserGuidKey", null);
                }

            }
            catch { }
        }

        /// <summary>
        /// Empties all four code fields, which raises a property change for each bound entry.
        /// </summary>
        protected void ResetCodeNumbers()
        {
            CodeNum1 = string.Empty;
            CodeNum2 = string.Empty;
            CodeNum3 = string.Empty;
            CodeNum4 = string.Empty;
        }


        #endregion

        #region Helpers

        /// <summary>
        /// Delegates to TranslatorManager and passes the shell, so the language switch is applied
        /// through the shell view model.
        /// </summary>
        protected void ChangeLanguage(int preferredLanguageEnum)
        {
            TranslatorManager.ChangeLanguage(preferredLanguageEnum, this.ShellViewModel);
        }
        #endregion
    }
}
