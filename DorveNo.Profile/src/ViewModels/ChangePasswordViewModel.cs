/*
 * Backs the change-password screen. SaveCommand runs SaveExecute, which runs CheckField: it
 * validates the three passwords against a remote form check and a local equality test, and only
 * when both pass does it call ContinueSaveExecute. That method sends the change with the user
 * token captured in the constructor. On success it waits for the confirmation dialog and then
 * navigates back. Failures raised inside CallAuthorizedService reach the Action*Exception
 * overrides, which turn them into translated messages.
 */
using Microsoft.Practices.Unity;
using MobileFabric.Communication.Classes;
using MobileFabric.Communication.Interfaces;
using MobileFabric.Infrastructure.Classes;
using MobileFabric.Infrastructure.Interfaces;
using System;
using System.Linq;
using System.Windows.Input;
using DorveNo.Common.Classes;
using DorveNo.Common.Helpers;
using DorveNo.DataTransferObjects.DTO.Mulesoft;
using DorveNo.DataTransferObjects.DTO.Mulesoft.Form.Enum;
using DorveNo.DataTransferObjects.DTO.Mulesoft.Form.RequestForm;
using DorveNo.Operations.Mulesoft;
using DorveNo.Operations.Profile;
using Xamarin.Forms;

namespace DorveNo.Profile.ViewModels
{
    public class ChangePasswordViewModel : MyViewModel, INavigated
    {
        /// <summary>
        /// Fetched once at construction, so every save attempt on this instance reuses the same
        /// token.
        /// </summary>
        private string _token;
        public string OldPassword { get { return _oldPassword; } set { _oldPassword = value; } }
        public string NewPassword { get { return _newPassword; } set { _newPassword = value; } }
        public string ConfirmPassword { get { return _confirmPassword; } set { _confirmPassword = value; } }

        /// <summary>
        /// Each read builds a new Command around SaveExecute, so no command state carries over
        /// between bindings.
        /// </summary>
        public ICommand SaveCommand
        {
            get
            {
                return new Command(SaveExecute);
            }
        }

        public ICommand BackCommand
        {
            get
            {
                return new Command(BackExecute);
            }
        }

        #region ******** Fields ********

        /// <summary>
        /// Field identifiers under which each password value is sent to the form check.
        /// </summary>
        const string newPasswordID = "NewPasswordID";

        const string oldPasswordID = "OldPasswordID";

        const string confirmPasswordID = "ConfirmPasswordID";

        private string _oldPassword;

        private string _newPassword;

        private string _confirmPassword;

        #endregion

        #region ******** Constructors ********
        public ChangePasswordViewModel(IUnityContainer container, IShellViewModel shellViewModel) : base(container, shellViewModel)
        {
            this._token = base.ShellViewModel.GetUserToken(true);
        }
        #endregion

        #region ******** INavigated methods ********

        public void NavigatedFrom()
        {
        }

        public void NavigatedTo(NavigationParameters navigationParameters)
        {
        }

        #endregion

        #region ******** private fonctions ********

        /// <summary>
        /// Runs the validation inside CallAuthorizedService. The final lambda is its no-internet
        /// handler. The callback runs only when neither the remote check nor the local comparison
        /// produced a message.
        /// </summary>
        private void CheckField(Action callbackAfterMuleSoftCheck)
        {
            this.CallAuthorizedService(async () =>
            {
                string title = TranslatorManager.GetTranslation("Warning");

                //Check MuleSoft
                MulesoftResponse responseMulesoft = await MulesoftOperations.GetTokenMulesoft("_p_");
                MuleSoftFormsRequestDTO form = MuleSoftHelper.CreateForm();
                // Builds a single request for the Profile module, tagged with the current language
                // abbreviation in lower case.
                MuleSoftFormRequest request = MuleSoftHelper.CreateRequest((int)MuleSoftModuleId.Profile, TranslatorManager.GetLanguageStringAbrev(TranslatorManager.GetLanguage()).ToLower());

                //Request
                request.fields.Add(MuleSoftHelper.AddField(newPasswordID, MuleSoftTypes.Password, NewPassword, true));
                request.fields.Add(MuleSoftHelper.AddField(oldPasswordID, MuleSoftTypes.Password, OldPassword, true));
                request.fields.Add(MuleSoftHelper.AddField(confirmPasswordID, MuleSoftTypes.Password, ConfirmPassword, true));
                form.forms.Add(request);

                // Takes the value of the first entry of the converted check response. An empty or
                // null value means the form check raised nothing.
                string result = MuleSoftHelper.ConvertResponse(await MulesoftOperations.CheckForm(form, responseMulesoft.access_token)).FirstOrDefault().Value;

                // The local mismatch check runs after the remote check and overwrites its message.
                // For example, New "abc" with Confirm "abd" always yields the
                // "PasswordConfirmation" text, whatever the service returned.
                if (NewPassword != ConfirmPassword)
                {
                    result = TranslatorManager.GetTranslation("PasswordConfirmation");
                }

                //Check content
                if (!string.IsNullOrEmpty(result))
                {
                    base.ShellViewModel.ShowMessage(title, result, "Ok");
                }
                else
                {
                    callbackAfterMuleSoftCheck();
                }

            }, true, true, null, () =>
            {
                //No internet exception
                Device.BeginInvokeOnMainThread(() =>
                {
                    base.ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Warning"),
                        TranslatorManager.GetTranslation("NoInternetConnectionMessage"), "Ok");
                });
            });
        }

        /// <summary>
        /// Sends old, new and confirmation passwords with the stored token. A true result shows a
        /// translated confirmation. A false result shows a fixed, untranslated error and leaves the
        /// user on the page.
        /// </summary>
        private void ContinueSaveExecute()
        {
            this.CallAuthorizedService(async () =>
            {
                string title = TranslatorManager.GetTranslation("Warning");

                bool response = await ProfileOperations.ChangePassword(this.OldPassword, this.NewPassword, this.ConfirmPassword, this._token);

                if (response)
                {
                    title = TranslatorManager.GetTranslation("Information");
                    string body = TranslatorManager.GetTranslation("PasswordChanged");

                    // Awaited so that navigation back happens only after the user dismisses the
                    // confirmation.
                    await base.ShellViewModel.ShowMessage(title, body, "Ok");

                    this.ShellViewModel.NavigateToPrevious(false, null, true);
                }
                else
                {
                    this.ShellViewModel.ShowMessage(title, "Error while changing password", "Ok");
                }
            }, true, true, null, () =>
            {
                //No internet exception
                Device.BeginInvokeOnMainThread(() =>
                {
                    base.ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Warning"),
                        TranslatorManager.GetTranslation("NoInternetConnectionMessage"), "Ok");
                });
            });
        }

        /// <summary>
        /// Validation always precedes the change call, and ContinueSaveExecute is passed in as the
        /// continuation.
        /// </summary>
        private void SaveExecute()
        {
            this.CheckField(() =>
            {
                ContinueSaveExecute();
            });
        }

        /// <summary>
        /// Leaves without saving. The entered values stay in the fields of this instance.
        /// </summary>
        public void BackExecute()
        {
            this.ShellViewModel.NavigateToPrevious(false, null, true);
        }
        #endregion

        public override void LoadData(NavigationParameters navigationParameters)
        {
        }

        public override async void ActionNoConnexionException()
        {
            await base.ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Warning"),
                TranslatorManager.GetTranslation("NoInternetConnectionMessage"),
                "Ok");
        }

        public override async void ActionServiceException(ServiceException ex)
        {
            await base.ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Information"),
                TranslatorManager.GetTranslation("ErrorTryAgain"),
                "Ok");
        }

        /// <summary>
        /// Maps the exception text to a message with case-sensitive substring checks, tested in
        /// order. A message containing both "unknown" and "OldPasswordIncorrect" shows
        /// EmailUnknown. A null or empty message falls through to ErrorTryAgain.
        /// </summary>
        public override async void ActionUnHandledException(Exception ex)
        {
            if (!string.IsNullOrEmpty(ex.Message) && ex.Message.Contains("unknown"))
            {
                await base.ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Information"),
                                TranslatorManager.GetTranslation("EmailUnknown"),
                                "Ok");
            }
            else if (!string.IsNullOrEmpty(ex.Message) && ex.Message.Contains("OldPasswordIncorrect"))
            {
                await base.ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Information"),
                                TranslatorManager.GetTranslation("OldPasswordIncorrect"),
                                "Ok");
            }
            else
            {
                await base.ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Information"),
                                TranslatorManager.GetTranslation("ErrorTryAgain"),
                                "Ok");
            }
        }
    }
}
