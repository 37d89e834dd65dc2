/*
 * Runs the screen where the user enters a dongle IMEI and links it to a Synevel account for the
 * current vehicle. LoadData takes the license plate, the Synevel car data and an opt-in flag from
 * navigation parameters. Confirming the IMEI either opens the opt-in list screen first or calls
 * CheckIfUserSynevelExist directly; NavigatedTo calls the same method when the user comes back
 * from the opt-in screen. That method finds, reuses or creates the Synevel account to get a
 * Synevel token and user uuid, then passes them to LinkDongleAndSaveOptins. That method links the
 * dongle, may save opt-ins, stores the IMEI and email as app properties and returns home.
 * IsCallingWS is set true around remote calls and cleared in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using DorveNo.Common.Classes;
using DorveNo.Common.Interfaces;
using DorveNo.DataTransferObjects.DTO;
using DorveNo.DataTransferObjects.DTO.Synevel;
using DorveNo.DataTransferObjects.DTO.Synevel.DtoApp;
using DorveNo.Operations.Synevel;
using MobileFabric.Communication;
using MobileFabric.Communication.Classes;
using MobileFabric.Infrastructure.Classes;
using MobileFabric.Infrastructure.Interfaces;
using DorveNo.Operations.Profile;
using DorveNo.ConnnectedCar.Views;
using Microsoft.Practices.Unity;
using Xamarin.Forms;

namespace DorveNo.ConnnectedCar.ViewModels
{
    public class LinkDongleSynevelViewModel : MyViewModel, INavigated
    {
        private bool _isCallingWS;
        private string _licensePlate;
        private string _iMei = "";
        private NavigationParameters _navigationParameters;
        /// <summary>
        /// Set only in the constructor from the "FromRegister" parameter and read only by
        /// NoImeiCommandExecute.
        /// </summary>
        private bool _fromRegister;
        /// <summary>
        /// When true, CheckIfUserSynevelExist skips the account lookup and creation, uses the
        /// encrypted password and uuid already on the profile, and leaves saveOptins false so
        /// opt-ins are not sent again.
        /// </summary>
        private bool _saveOptinAlreadyDone;

        /// <summary>
        /// App user token read once at construction and passed to every SynevelOperations and
        /// ProfileOperations call in this class.
        /// </summary>
        protected string _identityToken;
        protected IWhiteLabelSettings _wlsvm;
        /// <summary>
        /// Its licenseplate and uuid feed the link and opt-in requests, and it is forwarded to the
        /// DongleLocation and OptinsList pages; if no "SynevelCarData" parameter arrives it stays
        /// null, and the link step's read of it throws into that step's catch.
        /// </summary>
        protected DataTransferObjects.DTO.Synevel.DtoApp.SynevelCarData _synevelCarData;

        public bool IsCallingWS
        {
            get => _isCallingWS;
            set => SetField(ref _isCallingWS, value);
        }

        public ICommand BackCommand => new Command(BackExecute);

        public ICommand NoImeiCommand => new Command(NoImeiCommandExecute);

        public ICommand ConfirmImeiCommand => new Command(ConfirmImeiCommandExecute);

        public ICommand GoToDongleLocationCommand => new Command(GoToDongleLocationCommandExecute);

        public string LicensePlate
        {
            get => _licensePlate;
            set => SetField(ref _licensePlate, value);
        }

        public string IMei
        {
            get => _iMei;
            set => SetField(ref _iMei, value);
        }

        /// <summary>
        /// Each key is removed once read, so the value is consumed here and later readers of the
        /// same parameters object no longer see it.
        /// </summary>
        public LinkDongleSynevelViewModel(IUnityContainer container, IShellViewModel shellViewModel, NavigationParameters navigationParameters)
            : base(container, shellViewModel)
        {
            _identityToken = ShellViewModel.GetUserToken();

            if(navigationParameters.Parameters.ContainsKey("FromRegister"))
            {
                _fromRegister = (bool)navigationParameters.Parameters["FromRegister"];
                navigationParameters.Parameters.Remove("FromRegister");
            }
        }

        /// <summary>
        /// Each key is read and then removed, so a value passed by the previous page is taken only
        /// once; keys that are absent leave the fields as they were.
        /// </summary>
        public override void LoadData(NavigationParameters navigationParameters)
        {
            // Settings come from the shell through a cast; if the shell does not implement
            // IWhiteLabelSettings this is null and every command that reads the synevel settings will
            // throw.
            _wlsvm = ShellViewModel as IWhiteLabelSettings;

            _navigationParameters = navigationParameters;

            if(navigationParameters.Parameters.ContainsKey("CurentVehicule"))
            {
                var vehicule = navigationParameters.Parameters["CurentVehicule"] as Vehicle;
                navigationParameters.Parameters.Remove("CurentVehicule");
                LicensePlate = vehicule.licencePlate;
            }

            if(navigationParameters.Parameters.ContainsKey("SynevelCarData"))
            {
                _synevelCarData = navigationParameters.Parameters["SynevelCarData"] as DataTransferObjects.DTO.Synevel.DtoApp.SynevelCarData;
                navigationParameters.Parameters.Remove("SynevelCarData");
            }

            if(navigationParameters.Parameters.ContainsKey("SaveOptinAlreadyDone"))
            {
                _saveOptinAlreadyDone = (bool)navigationParameters.Parameters["SaveOptinAlreadyDone"];
                navigationParameters.Parameters.Remove("SaveOptinAlreadyDone");
            }
        }

        /// <summary>
        /// Only the "FromSaveOptinsScreen" key resumes the flow here, so returning from other pages
        /// does not start the account check.
        /// </summary>
        public void NavigatedTo(NavigationParameters navigationParameters)
        {
            if(navigationParameters.Parameters.ContainsKey("FromSaveOptinsScreen"))
            {
                CheckIfUserSynevelExist();
            }
        }

        public void NavigatedFrom()
        {
        }

        /// <summary>
        /// Hands the same car data on so the next page works on the same vehicle.
        /// </summary>
        public void GoToDongleLocationCommandExecute()
        {
            NavigationParameters navigationParam = new NavigationParameters();
            navigationParam.Parameters.Add("SynevelCarData", _synevelCarData);
            ShellViewModel.NavigateToPage(typeof(DongleLocation), true, navigationParam);
        }

        private void NoImeiCommandExecute(object obj)
        {
            IsCallingWS = true;
            if(_fromRegister)
                ShellViewModel.NavigateToHome();
            else
                ShellViewModel.NavigateToHome();
            IsCallingWS = false;
        }

        /// <summary>
        /// An empty IMEI does nothing. The requestOptinScreen setting chooses between showing the
        /// opt-in list first, which comes back through NavigatedTo, and linking straight away.
        /// </summary>
        private void ConfirmImeiCommandExecute(object obj)
        {
            if(string.IsNullOrEmpty(IMei))
                return;

            if(_wlsvm.WhiteLabelSettings.synevel.requestOptinScreen)
                GoToOptinScreen();
            else
                CheckIfUserSynevelExist();
        }

        /// <summary>
        /// The work runs inside CallAuthorizedService; the last delegate posts a translated
        /// no-internet warning to the main thread.
        /// </summary>
        private void GoToOptinScreen()
        {
            CallAuthorizedService(async () =>
            {
                IsCallingWS = true;
                try
                {
                    // Only applications flagged displayOptinApproval are sent; with three
                    // configured apps of which two are flagged, the request carries two.
                    var applicationSYNEVEL = _wlsvm.WhiteLabelSettings.synevel.applications.Where(x => x.displayOptinApproval).ToList();
                    SYNEVELAppContainer synevelApps = new SYNEVELAppContainer();
                    synevelApps.applications = applicationSYNEVEL;
                    synevelApps.appIndentifier = (int)_wlsvm.WhiteLabelIdentifier;

                    // The opt-in details and the car data go to OptinsList together, so that
                    // screen has what it needs when it returns here.
                    List<SynevelOptInDetail> lstSynevelOptInDetails = await SynevelOperations.GetApplicationsOptInDetails(_identityToken, synevelApps);
                    NavigationParameters navigationParameters = new NavigationParameters();
                    navigationParameters.Parameters.Add("SynevelOptIns", lstSynevelOptInDetails);
                    navigationParameters.Parameters.Add("SynevelCarData", _synevelCarData);
                    ShellViewModel.NavigateToPage(typeof(OptinsList), true, navigationParameters);
                }
                catch(Exception ex)
                {
                }
                finally
                {
                    IsCallingWS = false;
                }
            }, true, true, null, () =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Warning"), TranslatorManager.GetTranslation("NoInternetConnectionMessage"), "Ok");
                    return;
                });
            });
        }

        /// <summary>
        /// This method is async void, so callers cannot await it and its failures are handled
        /// inside. Both branches must end with a non-empty Synevel token before
        /// LinkDongleAndSaveOptins runs. The uuid comes from the found user, from a newly created
        /// account, or from the profile.
        /// </summary>
        private async void CheckIfUserSynevelExist()
        {
            // True only on the lookup path, which means opt-ins have not yet been saved for this
            // flow.
            bool saveOptins = false;
            string tokenSynevel = null;
            string synevelUuid = string.Empty;
            bool skipSynevelAccountCreation = false;

            var profile = ShellViewModel.GetUser<LorreVikProfile>();
            if(!_saveOptinAlreadyDone)
            {
                saveOptins = true;
                try
                {
                    IsCallingWS = true;

                    // Looks up an existing Synevel user by the profile email and the white-label
                    // identifier.
                    var synevelUser = await SynevelOperations.GetUserWithCarDataFromEmail(_identityToken, profile.Email, (int)_wlsvm.WhiteLabelIdentifier);

                    if(synevelUser != null)
                    {
                        // An existing account can be reused only if an encrypted password is
                        // known. The cached profile is checked first, then a fresh profile from
                        // the server; if neither has one, the flow stops with
                        // errorAccountAlreadyExist.
                        if(string.IsNullOrEmpty(profile.SynevelPassEncrypted))
                        {
                            var profileService = await ProfileOperations.GetProfile(_identityToken);

                            if(string.IsNullOrEmpty(profileService.SynevelPassEncrypted))
                            {
                                await ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Warning"), TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.synevel.errorAccountAlreadyExist), "Ok");
                                return;
                            }
                            else
                            {
                                tokenSynevel = await SynevelOperations.GetUserToken(profile.Email, profileService.SynevelPassEncrypted, _identityToken);
                                // Marks the account as reused so the creation block below is
                                // skipped.
                                skipSynevelAccountCreation = true;
                                synevelUuid = synevelUser.uuid;
                            }
                        }
                        else
                        {
                            tokenSynevel = await SynevelOperations.GetUserToken(profile.Email, profile.SynevelPassEncrypted, _identityToken);
                            skipSynevelAccountCreation = true;
                            synevelUuid = synevelUser.uuid;
                        }
                    }

                    // Reached when no Synevel user exists for the email.
                    if(!skipSynevelAccountCreation)
                    {
                        SynevelPostUser synevelPostUser = new SynevelPostUser();
                        synevelPostUser.username = profile.Email;
                        synevelPostUser.email = profile.Email;
                        // With an empty phone list FirstOrDefault yields null and reading number
                        // throws, which the catch below turns into the errorAccount message.
                        synevelPostUser.mobile = profile.Phones.FirstOrDefault().number;
                        synevelPostUser.language = TranslatorManager.GetLanguageStringAbrev(profile.LanguageId);
                        synevelPostUser.firstName = profile.FirstName;
                        synevelPostUser.lastName = profile.LastName;
                        // The informUser setting decides whether Synevel is asked to send a
                        // confirmation mail.
                        synevelPostUser.sendConfirmationMail = _wlsvm.WhiteLabelSettings.synevel.informUser;
                        synevelPostUser.appIndentifier = (int)_wlsvm.WhiteLabelIdentifier;

                        var synevelAccount = await SynevelOperations.CreateSynevelAccount(_identityToken, synevelPostUser);

                        if(synevelAccount != null)
                        {
                            // The token is obtained with the password returned by the creation
                            // call. The uuid is saved on the backend, and the cached user is then
                            // replaced with a freshly fetched profile.
                            tokenSynevel = await SynevelOperations.GetUserToken(profile.Email, synevelAccount.passwordEncrypted, _identityToken);
                            synevelUuid = synevelAccount.uuid;
                            await SynevelOperations.SaveSynevelUuid(synevelUuid, _identityToken);

                            var newProfile = await ProfileOperations.GetProfile(_identityToken);
                            ShellViewModel.SetUser<LorreVikProfile>(newProfile);
                        }
                        else
                        {
                            // A null account means creation gave nothing usable, so the flow stops
                            // before any token is requested.
                            await ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Warning"), TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.synevel.errorAccount), "Ok");
                            return;
                        }
                    }
                }
                catch(Exception ex)
                {
                    // Any exception during lookup or creation ends with errorAccount; the finally
                    // still clears IsCallingWS after this return.
                    await ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Warning"), TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.synevel.errorAccount), "Ok");
                    return;
                }
                finally
                {
                    IsCallingWS = false;
                }
            }
            else
            {
                // Opt-ins were already saved earlier, so the credentials and uuid stored on the
                // profile are reused and failures show errorDongle.
                try
                {
                    IsCallingWS = true;
                    tokenSynevel = await SynevelOperations.GetUserToken(profile.Email, profile.SynevelPassEncrypted, _identityToken);
                    synevelUuid = profile.SynevelUuid;
                }
                catch(Exception ex)
                {
                    await ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Warning"), TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.synevel.errorDongle), "Ok");
                    return;
                }
                finally
                {
                    IsCallingWS = false;
                }
            }

            // Every path that reaches this point without a token stops here rather than calling
            // the link service.
            if(string.IsNullOrEmpty(tokenSynevel))
            {
                await ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Warning"), TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.synevel.errorDongle), "Ok");
                return;
            }

            // Not awaited, because LinkDongleAndSaveOptins returns void and runs its own service
            // call.
            LinkDongleAndSaveOptins(tokenSynevel, profile.Email, synevelUuid, saveOptins);
        }

        /// <summary>
        /// Runs inside CallAuthorizedService with NotHandledExceptionManagmentForLinkDongle as the
        /// handler for exceptions that escape the inner try.
        /// </summary>
        private void LinkDongleAndSaveOptins(string tokenSynevel, string email, string synevelUuid, bool saveOptins)
        {
            CallAuthorizedService(async () =>
            {
                IsCallingWS = true;
                try
                {
                    // A fresh profile is read and, if it holds an encrypted password, a new token
                    // replaces the one passed in; otherwise the passed token is used unchanged.
                    var profileService = await ProfileOperations.GetProfile(_identityToken);

                    if(!string.IsNullOrEmpty(profileService.SynevelPassEncrypted))
                    {
                        string token = await SynevelOperations.GetUserToken(profileService.Email, profileService.SynevelPassEncrypted, _identityToken);
                        tokenSynevel = token;
                    }

                    // The plate sent comes from the Synevel car data, not from the LicensePlate
                    // property, and the IMEI is the one typed by the user.
                    await SynevelOperations.LinkDongle(new SynevelPostLinkDongle()
                    {
                        licenseplate = _synevelCarData.licenseplate,
                        imei = IMei,
                        userUuid = synevelUuid,
                        tokenSynevel = tokenSynevel
                    }, _identityToken);

                    // One input is built per configured application, not only those shown for
                    // approval; with three applications there are three inputs, each with the same
                    // car uuid.
                    if(saveOptins)
                    {
                        List<SynevelOptinInput> synevelInputs = new List<SynevelOptinInput>();
                        foreach(var application in _wlsvm.WhiteLabelSettings.synevel.applications)
                        {
                            synevelInputs.Add(new SynevelOptinInput(_synevelCarData.uuid, application.appId));
                        }
                        SynevelOptinInputContainer synevelOptinInputContainer = new SynevelOptinInputContainer();
                        synevelOptinInputContainer.synevelOptinInputs = synevelInputs;
                        synevelOptinInputContainer.tokenSynevel = tokenSynevel;
                        await SynevelOperations.SaveApplicationsOptInDetails(_identityToken, synevelOptinInputContainer);
                    }

                    // Both values are set in memory and persisted; LogsViewModel reads
                    // "DongleImei" through GetApplicationProperty when it is constructed.
                    ShellViewModel.SetApplicationProperty("DongleImei", IMei);
                    await ShellViewModel.SavePersistentPropertyAsync("DongleImei", IMei);

                    ShellViewModel.SetApplicationProperty("SyneVelEmail", email);
                    await ShellViewModel.SavePersistentPropertyAsync("SyneVelEmail", email);

                    // The success message is awaited, so home navigation happens only after it is
                    // dismissed.
                    await ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Information"), TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.synevel.successDongle), "Ok");
                    
                    ShellViewModel.NavigateToHome();
                }
                catch(Exception ex)
                {
                    // Errors caught here show errorDongle and leave the user on this page, unlike
                    // the unhandled-exception path.
                    await ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Warning"), TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.synevel.errorDongle), "Ok");
                }
                finally
                {
                    IsCallingWS = false;
                }
            }, true, true, NotHandledExceptionManagmentForLinkDongle, null);
        }

        /// <summary>
        /// Used for exceptions CallAuthorizedService reports; shows errorDongle and then returns to
        /// the home page.
        /// </summary>
        private async void NotHandledExceptionManagmentForLinkDongle(Exception obj)
        {
            await ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Warning"), TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.synevel.errorDongle), "Ok");
            ShellViewModel.NavigateToHome();
        }

        public void BackExecute()
        {
            ShellViewModel.NavigateToPrevious();
        }
    }
}
