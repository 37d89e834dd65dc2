/*
 * View model for a waiting screen that submits the assistance request and then moves on to a
 * confirmation page. LoadData copies the prospect, title, PaviCodeStrKey value, saving data,
 * digital-intake flag and token from the navigation parameters, then starts
 * ValidateWizardAnswerExecute. That method logs the wizard output and then either tries a digital
 * intake, which can yield a cid_dos, or posts a smart call, which yields a smart call id.
 * Whichever id is set decides what SendImages attaches and whether DigitalIntakeConfirm or
 * SmartCallConfirm opens. SendImages may renew the identity token with stored credentials before
 * it uploads the saved media ids. Each error handler shows a message, logs the prospect and goes
 * back one page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DorveNo.Assistance.Views;
using MobileFabric.Communication.Classes;
using MobileFabric.Infrastructure.Interfaces;
using Microsoft.Practices.Unity;
using MobileFabric.Infrastructure.Classes;
using Newtonsoft.Json;
using Xamarin.Essentials;
using DorveNo.Common;
using DorveNo.Common.Classes;
using DorveNo.Common.Helpers;
using DorveNo.Common.Interfaces;
using DorveNo.Common.Services;
using DorveNo.DataTransferObjects.DTO;
using DorveNo.DataTransferObjects.DTO.Mulesoft;
using DorveNo.Operations.Assistance;
using DorveNo.Operations.Mulesoft;
using DorveNo.Operations.Profile;
using Xamarin.Forms;

namespace DorveNo.Assistance.ViewModels
{
    public class WaitingScreenViewModel : MyViewModel, INavigated
    {
        private NavigationParameters _navigationParameters;
        private IWhiteLabelSettings _wlsvm;

        /// <summary>
        /// Prospect filled in by the wizard; its callback flag is set before each post and also
        /// decides the save at the end.
        /// </summary>
        private CallProspectGeoLocalized _infoProspect;
        private string _token;
        private string _smartCallId = string.Empty;
        /// <summary>
        /// Starts empty and is set only by a successful digital intake, so an empty value after the
        /// service call selects the smart call path.
        /// </summary>
        private string _cidos = string.Empty;
        private string _paviCodeStr;
        private bool _isDigitalIntake;

        #region Properties

        /// <summary>
        /// Data saved for later waiting-time queries, but only when the prospect ends with callback
        /// true.
        /// </summary>
        private SmartCallSaving _smartCallSaving;


        private string _assistanceDeclarationTitle;
        public string AssistanceDeclarationTitle
        {
            get => _assistanceDeclarationTitle;
            set => SetField(ref _assistanceDeclarationTitle, value);
        }

        #endregion

        public WaitingScreenViewModel(IUnityContainer container, IShellViewModel shellViewModel, NavigationParameters navigationParameters)
          : base(container, shellViewModel)
        {
        }

        public override void LoadData(NavigationParameters navigationParameters)
        {
            _wlsvm = ShellViewModel as IWhiteLabelSettings;
            _navigationParameters = navigationParameters;

            // Each key is optional; a missing key leaves its field at the default value or the
            // value set earlier.
            if (navigationParameters.Parameters.ContainsKey("InfoProspect"))
            {
                _infoProspect = navigationParameters.Parameters["InfoProspect"] as CallProspectGeoLocalized;
            }

            if (navigationParameters.Parameters.ContainsKey("AssistanceTitleKey"))
            {
                AssistanceDeclarationTitle = navigationParameters.Parameters["AssistanceTitleKey"] as string;
            }

            if (navigationParameters.Parameters.ContainsKey("PaviCodeStrKey"))
            {
                _paviCodeStr = navigationParameters.Parameters["PaviCodeStrKey"] as string;
            }

            if (navigationParameters.Parameters.ContainsKey("SmartCallSavingKey"))
            {
                _smartCallSaving = navigationParameters.Parameters["SmartCallSavingKey"] as SmartCallSaving;
            }

            if (navigationParameters.Parameters.ContainsKey("IsDigitalIntakeKey"))
            {
                _isDigitalIntake = (bool)navigationParameters.Parameters["IsDigitalIntakeKey"];
            }

            if (navigationParameters.Parameters.ContainsKey("Token"))
            {
                _token = navigationParameters.Parameters["Token"] as string;
            }

            // Starts the submission as soon as the parameters are loaded; because that method is
            // async void, LoadData returns before it finishes.
            ValidateWizardAnswerExecute();
        }

        public void NavigatedTo(NavigationParameters navigationParameters)
        {

        }
        public void NavigatedFrom()
        {

        }

        private async void ValidateWizardAnswerExecute()
        {
            // Delay in ms before each navigation, so the waiting screen stays up about 1.5 s after
            // the request returns.
            int waitingTime = 1500;

            await CallAuthorizedService(async () =>
            {
                // Only the cause fields, origin, licence plate and phone go into the analytics
                // event. _infoProspect, its vehicle and its phoneNumber must be non-null here.
                string lightInfoProspect = JsonConvert.SerializeObject(new CallProspectGeoLocalizedLight()
                {
                    cause = _infoProspect.cause,
                    causeDescription = _infoProspect.causeDescription,
                    causeType = _infoProspect.causeType,
                    origin = _infoProspect.origin,
                    licencePlate = _infoProspect.vehicle.licencePlate,
                    phone = _infoProspect.phoneNumber.number
                });

                // The event name carries the UTC time and the flag in upper case, for example
                // TRUE, while the WizardOutput property holds it as True.
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent(DateTime.UtcNow.ToString("yyyy-MM-dd hh:mm:ss") + " web-claims/WizardOutput " + _isDigitalIntake.ToString().ToUpper(), new Dictionary<string, string> 
                { 
                    { "WizardOutput", string.Empty + _isDigitalIntake.ToString() }, 
                    { "PaviCode", _paviCodeStr }, 
                    { "_infoProspect", lightInfoProspect } 
                });

                if (_isDigitalIntake)
                {
                    // This value goes to GetTokenMulesoft unchanged;
                    // StringUtils.GetRealMulesoftEnv then converts it into the prefix placed in
                    // front of the request host.
                    string env = "_p_";

                    MulesoftResponse tokenResponse = await MulesoftOperations.GetTokenMulesoft(env);

                    // need to reset callback here to false, because wizard doesn't need to make the distinction between waiting screen and callback
                    _infoProspect.callback = false;

                    // recalculate real env
                    env = StringUtils.GetRealMulesoftEnv(env);

                    WizardValidationDTO val = await MulesoftOperations.ValidateWizardAnswer(
                        _infoProspect, tokenResponse.access_token,
                        "https://" + env + "api.roadhelp.example/web-claim/v1/web-claims/cases-notifications");

                    // Digital intake counts only when a response came back, no cid_dos already
                    // exists, and isDigitalAssist is set; otherwise it falls back to a normal
                    // smart call post.
                    if (val != null && !val.cid_DosExist && val.isDigitalAssist)
                    {
                        _cidos = val.cid_dos;
                    }
                    else
                    {
                        // need to set back callback to true if it didn't go through the digital intake because we want to show the waiting screen
                        _infoProspect.callback = true;
                        _smartCallId = await AssistanceOperations.PostAssistance(_infoProspect, _token);
                        // After a successful upload, SendImages stores the id again, in persistent
                        // storage as well.
                        ShellViewModel.SetApplicationProperty("SmartCallId", _smartCallId);
                    }
                }
                else
                {
                    // if digital claim was not possible or was to not digital claim from the beginning we call
                    // the offline (S7Con) sc service, there is no need to call both
                    _infoProspect.callback = true;
                    _smartCallId = await AssistanceOperations.PostAssistance(_infoProspect, _token);
                    ShellViewModel.SetApplicationProperty("SmartCallId", _smartCallId);
                }
            });

            // A non-empty _cidos picks the digital confirmation page; otherwise the smart call
            // confirmation page opens.
            try
            {
                if (!string.IsNullOrEmpty(_cidos))
                {
                    // SendImages is not awaited, so the upload runs while this method waits and
                    // navigates; it catches its own exceptions. No smart call id is attached here.
                    SendImages(null, _cidos);
                    NavigationParameters np = new NavigationParameters();
                    np.Parameters.Add("cidDos", _cidos);
                    np.Parameters.Add("AssistanceTitleKey", AssistanceDeclarationTitle);
                    np.Parameters.Add("IsDigitalIntakeKey", true);

                    // Stored in persistent properties as the string "1".
                    await ShellViewModel.SavePersistentPropertyAsync("IsDigitalIntakeKey", "1", false);

                    await Task.Delay(waitingTime);
                    ShellViewModel.NavigateToPage(typeof(DigitalIntakeConfirm), false, np);
                }
                else
                {
                    // Passes only the smart call id, so the upload carries no cid_dos.
                    SendImages(_smartCallId);
                    NavigationParameters np = new NavigationParameters();
                    // These keys match the ones SmartCallViewModel reads: PhoneNumber starts its
                    // waiting-time refresh and AssistanceTitleKey sets its title.
                    np.Parameters.Add("PhoneNumber", _infoProspect.phoneNumber.number);
                    np.Parameters.Add("AssistanceTitleKey", AssistanceDeclarationTitle);

                    await Task.Delay(waitingTime);
                    ShellViewModel.NavigateToPage(typeof(SmartCallConfirm), false, np);
                }

                // save waiting time for later use, save here because we have complete _infoProspect entry from wizard, if we don't have this the save will not appear
                if (_smartCallSaving != null && _infoProspect.callback)
                {
                    // Callback is true only on the smart call paths, so a successful digital
                    // intake never triggers this save.
                    await AssistanceOperations.SaveForWaitingTimeOnDemand(_smartCallSaving);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Builds the upload info from the app GUID, the device id and the media ids stored under
        /// AssistanceMedias, and attaches whichever of the two ids was given.
        /// </summary>
        async Task SendImages(string smartCallId, string cidos = null)
        {
            // get deviceId here to add to stats
            var deviceId = DependencyService.Get<IPlatformSpecificUtils>().GetDeviceId();

            // Media ids saved earlier; null is the default when none were stored.
            var fileIds = ShellViewModel.LoadPersistentPropertyAsync<List<long>>("AssistanceMedias", null, false).Result;
            var info = new SmartCallMediaUploadInfo { AppGuid = (ShellViewModel as IWhiteLabelSettings).WhiteLabelSettings.global.application.appGuid, DeviceId = deviceId, FileIds = fileIds };

            if (smartCallId != null)
            {
                info.SmartCallId = smartCallId;
            }
            if (cidos != null)
            {
                info.Ciddos = cidos;
            }

            // Starts from the current token; a successful fresh login below replaces it.
            var identityToken = ShellViewModel.GetUserToken();

            try
            {
                // Users without two-factor authentication are logged in again with the credentials
                // kept in SecureStorage to get a fresh token; for two-factor users the stored
                // token is used as it is.
                var isTwoFactorAuthentication = ShellViewModel.GetUser<LorreVikProfile>().TwoFactorEnabled;

                if (!isTwoFactorAuthentication)
                {
                    var email = await SecureStorage.GetAsync("login_touring_xe");
                    var password = await SecureStorage.GetAsync("password_touring_xe");
                    // from login
                    if (!string.IsNullOrEmpty(email) && !string.IsNullOrEmpty(password))
                    {
                        var idpId = (int)(ShellViewModel as IWhiteLabelSettings).WhiteLabelIdentifier;
                        string tokensSucussess = await ProfileOperations.Login(email, password, idpId);

                        // A result containing DoubleAuthNeeded asks for a second factor, so it is
                        // not used as a token.
                        if (!string.IsNullOrEmpty(tokensSucussess) && !tokensSucussess.Contains("DoubleAuthNeeded"))
                        {
                            identityToken = tokensSucussess;
                            ShellViewModel.SetUserToken(tokensSucussess);
                        }
                    }
                }
            }
            catch (Exception) { }

            // Any failure in the renewal above falls through to here, and the upload uses the
            // token already held.
            try
            {
                // The ids below are saved only if this upload returns without throwing; on the
                // digital path smartCallId is null and is saved as null.
                await AssistanceOperations.SendImages(info, identityToken);

                // save deviceId here to be used later
                _ = ShellViewModel.SavePersistentPropertyAsync("DeviceId", deviceId, false);
                _ = ShellViewModel.SavePersistentPropertyAsync("SmartCallId", smartCallId, false);
                ShellViewModel.SetApplicationProperty("DeviceId", deviceId);
                ShellViewModel.SetApplicationProperty("SmartCallId", smartCallId);
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Shows a no-connection warning, logs the whole _infoProspect rather than the reduced
        /// form, then returns to the previous page.
        /// </summary>
        public override async void ActionNoConnexionException()
        {
            await ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Warning"),
                  TranslatorManager.GetTranslation("NoInternetConnectionMessage"),
                  "Ok");
            try
            {
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent(DateTime.UtcNow.ToString("yyyy-MM-dd hh:mm:ss") + " ActionNoConnexionException EXCEPTION", new Dictionary<string, string> { { "_infoProspect", JsonConvert.SerializeObject(_infoProspect) } });
            }
            catch { }
            ShellViewModel.NavigateToPrevious(false);
        }
        /// <summary>
        /// Shows ErrorTryAgain, logs the reduced prospect with the exception message, and goes
        /// back. A failure while logging is ignored, so the navigation still happens.
        /// </summary>
        public override async void ActionServiceException(ServiceException ex)
        {
            await ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Information"),
              TranslatorManager.GetTranslation("ErrorTryAgain"),
              "Ok");
            try
            {
                string lightInfoProspect = JsonConvert.SerializeObject(new CallProspectGeoLocalizedLight()
                {
                    cause = _infoProspect.cause,
                    causeDescription = _infoProspect.causeDescription,
                    causeType = _infoProspect.causeType,
                    origin = _infoProspect.origin,
                    licencePlate = _infoProspect.vehicle.licencePlate,
                    phone = _infoProspect.phoneNumber.number
                });
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent(DateTime.UtcNow.ToString("yyyy-MM-dd hh:mm:ss") + " ActionServiceException EXCEPTION", new Dictionary<string, string> { { "_infoProspect", lightInfoProspect }, { "message", ex.Message } });
            }
            catch { }
            ShellViewModel.NavigateToPrevious(false);
        }
        /// <summary>
        /// Behaves like ActionServiceException: the same message, the same reduced prospect with
        /// the exception message, then back to the previous page.
        /// </summary>
        public override async void ActionUnHandledException(Exception ex)
        {
            await ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Information"),
                      TranslatorManager.GetTranslation("ErrorTryAgain"),
                      "Ok");
            try
            {
                string lightInfoProspect = JsonConvert.SerializeObject(new CallProspectGeoLocalizedLight()
                {
                    cause = _infoProspect.cause,
                    causeDescription = _infoProspect.causeDescription,
                    causeType = _infoProspect.causeType,
                    origin = _infoProspect.origin,
                    licencePlate = _infoProspect.vehicle.licencePlate,
                    phone = _infoProspect.phoneNumber.number
                });
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent(DateTime.UtcNow.ToString("yyyy-MM-dd hh:mm:ss") + " ActionUnHandledException EXCEPTION", new Dictionary<string, string> { { "_infoProspect", lightInfoProspect }, { "message", ex.Message } });
            }
            catch { }
            ShellViewModel.NavigateToPrevious(false);
        }
    }
}
