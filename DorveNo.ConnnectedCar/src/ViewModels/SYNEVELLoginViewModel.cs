/*
 * Signs a user into the Synevel service and stores what later screens need. ValidateExecute checks
 * the email and password, then inside CallAuthorizedService gets a Synevel token, saves the email
 * and an AES-encrypted password with its salt, looks up the user and their car, saves the user's
 * uuid, and stores the token and IMEI only when the car has an IMEI, before opening MainPage.
 * NavigatedTo prunes the pages below this one when arriving from the dashboard or logs, and
 * records whether the page was reached some other way, which decides where Back goes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using DorveNo.Common.Classes;
using DorveNo.DataTransferObjects.DTO.Synevel.DtoApp;
using Microsoft.Practices.Unity;
using MobileFabric.Infrastructure.Classes;
using MobileFabric.Infrastructure.Interfaces;
using DorveNo.ConnnectedCar.Views;
using Xamarin.Forms;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using DorveNo.Common.Converters;
using DorveNo.Common.Interfaces;
using DorveNo.DataTransferObjects.DTO.Synevel;
using DorveNo.Operations.Synevel;
using FFImageLoading.Forms;
using MobileFabric.Communication.Classes;
using DorveNo.Common.Helpers;

namespace DorveNo.ConnnectedCar.ViewModels
{
    public class SYNEVELLoginViewModel : MyViewModel, INavigated
    {
        public string Email { get { return _email; } set { SetField<string>(ref _email, value); } }
        public string Password { get { return _password; } set { SetField<string>(ref _password, value); } }

        private bool _fromNavBar;
        private string _userToken;
        private IWhiteLabelSettings _wlsvm;

        private string _email;
        private string _password;

        public ICommand BackCommand
        {
            get { return new Command(BackExecute); }
        }

        public ICommand ValidateCommand
        {
            get { return new Command(ValidateExecute); }
        }

        public SYNEVELLoginViewModel(IUnityContainer container, IShellViewModel shellViewModel)
            : base(container, shellViewModel)
        {
            // Read once here and later passed to SaveSynevelUuid; the identity token used for the
            // lookups is read afresh at validation time instead.
            _userToken = this.ShellViewModel.GetUserToken();
            // Prefills the email stored by an earlier login; the as-cast yields null if the
            // property is missing or not a string.
            Email = this.ShellViewModel.GetApplicationProperty("SyneVelEmail") as string;
        }

        public void NavigatedFrom()
        {
        }

        public async void NavigatedTo(NavigationParameters navigationParameters)
        {
            _wlsvm = this.ShellViewModel as IWhiteLabelSettings;

            if (navigationParameters.Parameters.ContainsKey("FromSynevelDashboard"))
            {
                bool? fromSynevelDashboard = navigationParameters.Parameters["FromSynevelDashboard"] as bool?;
                if (fromSynevelDashboard.HasValue && fromSynevelDashboard.Value)
                {
                    // At least two pages are needed so that index Count - 2, the page just below
                    // this one, exists.
                    if (ShellViewModel.PagesManager.Pages.Count >= 2)
                    {
                        await Task.Delay(2000);
                        List<Page> auxPages = ShellViewModel.PagesManager.Pages;
                        int realPageIndex = ShellViewModel.PagesManager.Pages.Count;

                        // The page is removed both from the Xamarin navigation stack and from the
                        // PagesManager list so the two stay in step; e.g. with [Home, Dashboard,
                        // Login], Count is 3 and index 1, the dashboard, goes.
                        ShellViewModel.PagesManager.NavigationPage.Navigation.RemovePage(ShellViewModel.PagesManager.Pages[realPageIndex - 2]);
                        auxPages.RemoveAt(realPageIndex - 2);
                    }
                }
            }

            if (navigationParameters.Parameters.ContainsKey("FromSynevelLogs"))
            {
                bool? fromSynevelLogs = navigationParameters.Parameters["FromSynevelLogs"] as bool?;
                // The stack must hold at least three pages here, as index Count - 3 is used.
                if (fromSynevelLogs.HasValue && fromSynevelLogs.Value)
                {
                    // Removes the two pages just below the top, the logs page and then the
                    // dashboard, which the first removal leaves one index lower.
                    await Task.Delay(2000);
                    List<Page> auxPages = ShellViewModel.PagesManager.Pages;
                    int realPageIndex = ShellViewModel.PagesManager.Pages.Count;
                    ShellViewModel.PagesManager.NavigationPage.Navigation.RemovePage(ShellViewModel.PagesManager.Pages[realPageIndex - 2]);
                    auxPages.RemoveAt(realPageIndex - 2);
                    ShellViewModel.PagesManager.NavigationPage.Navigation.RemovePage(ShellViewModel.PagesManager.Pages[realPageIndex - 3]);
                    auxPages.RemoveAt(realPageIndex - 3);
                }
            }
            // Only the presence of the keys is checked, so a flag passed as false still keeps
            // _fromNavBar false and Back then goes home.
            if (!navigationParameters.Parameters.ContainsKey("FromSynevelDashboard") && !navigationParameters.Parameters.ContainsKey("FromSynevelLogs"))
            {
                _fromNavBar = true;
            }
        }

        public void BackExecute()
        {
            if (_fromNavBar)
            {
                this.ShellViewModel.NavigateToPrevious();
            }
            else
            {
                this.ShellViewModel.NavigateToHome();
            }
        }

        public void ValidateExecute()
        {
            // CheckFields returns an empty string when all fields pass, otherwise the first
            // translated error, which is shown as a warning and stops validation.
            string message = CheckFields();
            string titleMessage = TranslatorManager.GetTranslation("Warning");
            if (!string.IsNullOrEmpty(message))
            {
                this.ShellViewModel.ShowMessage(titleMessage, message, "Ok");
                return;
            }
            this.CallAuthorizedService(
                async () =>
                {
                    // The token stays in a local and is stored only later, once a car with an IMEI
                    // has been found.
                    SynevelToken synevelToken = await SynevelOperations.GetToken(Email, Password);
                    string token = synevelToken.Token;

                    // Email, salt and encrypted password are saved before the user and car
                    // lookups, so they stay stored even if a lookup then fails.
                    this.ShellViewModel.SetApplicationProperty("SyneVelEmail", Email);
                    this.ShellViewModel.SavePersistentPropertyAsync("SyneVelEmail", Email);

                    //AES encryption inject
                    byte[] salt = CryptoHelper.CreateSalt(16);
                    // Only the stored copy is encrypted; the bound Password keeps what the user
                    // typed, so a retry sends it again.
                    string encryptedPassword = CryptoHelper.EncryptAes(Password, salt);

                    // A new salt is made on every login and saved next to the ciphertext, under
                    // SyneVelSalt.
                    this.ShellViewModel.SetApplicationProperty("SyneVelSalt", salt);
                    this.ShellViewModel.SavePersistentPropertyAsync("SyneVelSalt", salt);

                    this.ShellViewModel.SetApplicationProperty("SyneVelPassword", encryptedPassword);
                    this.ShellViewModel.SavePersistentPropertyAsync("SyneVelPassword", encryptedPassword);

                    string identityToken = ShellViewModel.GetUserToken();
                    // Looks the user up by email with the identity token and the white-label
                    // identifier cast to int; null ends the flow with the generic error and no
                    // navigation.
                    SynevelUserData currentSynevelUser = await SynevelOperations.GetUserWithCarDataFromEmail(identityToken, Email, (int)_wlsvm.WhiteLabelIdentifier);

                    if (currentSynevelUser == null)
                    {
                        await this.ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Information"), TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.synevel.ErrorRetrievingData), "Ok");
                        return;
                    }

                    // The uuid is saved with the token read in the constructor, not the identity
                    // token.
                    await SynevelOperations.SaveSynevelUuid(currentSynevelUser.uuid, _userToken);

                    SynevelCarData currentCar = await SynevelOperations.GetCarDataFromUserUUID(identityToken, currentSynevelUser.uuid, (int)_wlsvm.WhiteLabelIdentifier);
                    if (currentCar == null)
                    {
                        this.ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Information"), TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.synevel.ErrorRetrievingData), "Ok");
                        return;
                    }

                    // A null or empty IMEI is treated like a missing car: neither token nor IMEI
                    // is stored and no navigation happens.
                    if (!string.IsNullOrEmpty(currentCar.imei))
                    {

                        this.ShellViewModel.SetApplicationProperty("SynevelToken", token);
                        this.ShellViewModel.SavePersistentPropertyAsync("SynevelToken", token);

                        this.ShellViewModel.SavePersistentPropertyAsync("DongleImei", currentCar.imei);
                        this.ShellViewModel.SetApplicationProperty("DongleImei", currentCar.imei);
                    }
                    else
                    {
                        this.ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Information"), TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.synevel.ErrorRetrievingData), "Ok");
                        return;
                    }
                    NavigationParameters navigationParameters = new NavigationParameters();
                    // Marks the next page's navigation as coming from this login.
                    navigationParameters.Parameters.Add("FromSynevelLogin", true);
                    this.ShellViewModel.NavigateToPage(typeof(MainPage), false, navigationParameters);

                    return;
                }, true, true, NotHandledExceptionManagment);

        }

        /// <summary>
        /// Reads _wlsvm, which is set only in NavigatedTo, so it relies on NavigatedTo having run
        /// first.
        /// </summary>
        private void NotHandledExceptionManagment(Exception obj)
        {
            this.ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Information"), TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.synevel.ErrorRetrievingData), "Ok");
        }

        private string CheckFields()
        {

            // Checks run in order and return on the first failure: empty email, malformed email,
            // empty password.
            if (string.IsNullOrEmpty(Email))
            {
                return TranslatorManager.GetTranslation("EmptyEmail");
            }

            // Trimming writes back through the Email property, so the bound field and the value
            // later sent and stored are both trimmed.
            Email = Email.Trim();

            if (!Regex.IsMatch(Email, @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:" +
                    "[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\\Z",
                        RegexOptions.IgnoreCase))
            {
                return TranslatorManager.GetTranslation("InvalidEmail");
            }

            // The password is not trimmed, so one made only of spaces passes.
            if (string.IsNullOrEmpty(Password))
            {
                return TranslatorManager.GetTranslation("EmptyPassword");
            }

            return string.Empty;
        }
    }
}
