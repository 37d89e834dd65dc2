/*
 * Backs the registration step where the user enters a first and last name. The constructor fills
 * the names, phone and gender toggle from the stored profile, and LoadData can then replace the
 * names with values from the navigation parameters. The Register command sends both names to the
 * Mulesoft form check, writes the returned values back into the properties and stops on the first
 * message returned. Only when no message comes back are the names copied into the shared profile.
 * Then either the Google or Facebook handler runs, or the credentials page opens with the
 * parameters LoadData stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Input;
using Microsoft.Practices.Unity;
using MobileFabric.Infrastructure.Classes;
using MobileFabric.Infrastructure.Interfaces;
using DorveNo.Common.Enums;
using DorveNo.Common.Mappers;
using DorveNo.DataTransferObjects.DTO;
using DorveNo.DataTransferObjects.DTO.Mulesoft;
using DorveNo.DataTransferObjects.DTO.Mulesoft.Form.Enum;
using DorveNo.DataTransferObjects.DTO.Mulesoft.Form.RequestForm;
using DorveNo.Onboarding.Views;
using DorveNo.Operations.Mulesoft;
using DorveNo.Operations.Profile;
using Xamarin.Forms;
using DorveNo.Common.Helpers;
using DorveNo.Common.Classes;
using DorveNo.Common.Interfaces;

namespace DorveNo.Onboarding.ViewModels
{
    public class RegisterNamesViewModel : BaseRegisterViewModel, INavigated
    {
        // attribute
        private string _firstName, _lastName, _phoneNumber;
        private Color _backgroundFrameColor;
        private bool _showCheckPhoneNumber;
        /// <summary>
        /// Field ids sent with the Mulesoft form fields; ChangeValues matches the returned
        /// dictionary keys against the same two strings, so they must stay in step.
        /// </summary>
        private const string lastnameID = "LastNameID";
        private const string firstnameID = "FirstNameID";

        // property
        public string FirstName
        {
            get { return _firstName; }
            set { SetField(ref _firstName, value); }
        }
        public string LastName
        {
            get { return _lastName; }
            set { SetField(ref _lastName, value); }
        }

        public string PhoneNumber
        {
            get { return _phoneNumber; }
            set { SetField(ref _phoneNumber, value); }
        }

        public bool ShowCheckPhoneNumber
        {
            get { return _showCheckPhoneNumber; }
            set { SetField(ref _showCheckPhoneNumber, value); }
        }

        public Color BackgroundFrameColor
        {
            get { return _backgroundFrameColor; }
            set { SetField(ref _backgroundFrameColor, value); }
        }

        /// <summary>
        /// Each read builds a new Command instance; nothing is cached between bindings.
        /// </summary>
        public ICommand Register => new Xamarin.Forms.Command(RegisterExecute);
        public ICommand BackCommand => new Xamarin.Forms.Command(BackExecute);

        // constructor
        public RegisterNamesViewModel(IUnityContainer container, IShellViewModel shellViewModel)
            : base(container, shellViewModel)
        {
            _backgroundFrameColor = Color.Transparent;
            // The token, the cidDos property and the profile are read once here, so later changes
            // to the shell's user are not seen until a new instance is built.
            _identityToken = ShellViewModel.GetUserToken();
            _ciddos = ShellViewModel.GetApplicationProperty("cidDos") as string;
            _profile = ShellViewModel.GetUser<LorreVikProfile>();
            GenderValue = ToggleMapper.GetToggleGenderValueFromProfile(_profile);
            IsFacebook = _profile?.IsFacebook ?? false;
            IsGoogle = _profile?.IsGoogle ?? false;

            // Only the first phone in the profile is shown; the check mark appears only when
            // isVerified is exactly 1, and any other value leaves it hidden.
            PhoneNumber phone = _profile?.Phones?.FirstOrDefault();
            if (phone != null)
            {
                PhoneNumber = phone.number;
                if (phone.isVerified == 1)
                    ShowCheckPhoneNumber = true;
            }

            _wlsvm = ShellViewModel as IWhiteLabelSettings;

            // For a Google profile the profile names are copied in when either field is still
            // empty; a null profile yields null names through the null-conditional reads.
            if (IsGoogle)
            {
                if (string.IsNullOrEmpty(FirstName) || string.IsNullOrEmpty(LastName))
                {
                    LastName = _profile?.LastName;
                    FirstName = _profile?.FirstName;
                }
            }

            // Non-default white labels take the frame colour from a hex string in their settings;
            // the default label keeps the transparent colour set above.
            if (_wlsvm.WhiteLabelIdentifier != WhiteLabelIdentifiers.Default)
                BackgroundFrameColor = Color.FromHex(_wlsvm.WhiteLabelSettings.global.toggleControlBackgroundColor);
        }

        // override
        public override void LoadData(NavigationParameters navigationParameters)
        {
            // The same parameters object is later passed on to the credentials page, so the name
            // keys are removed once read to keep later screens from applying them again.
            _navigationParameters = navigationParameters;
            if (navigationParameters.Parameters.ContainsKey("LastNameInfoKey"))
            {
                LastName = navigationParameters.Parameters["LastNameInfoKey"] as string;
                navigationParameters.Parameters.Remove("LastNameInfoKey");
            }
            if (navigationParameters.Parameters.ContainsKey("FirstNameInfoKey"))
            {
                FirstName = navigationParameters.Parameters["FirstNameInfoKey"] as string;
                navigationParameters.Parameters.Remove("FirstNameInfoKey");
            }
        }

        public void NavigatedFrom() { }
        public void NavigatedTo(NavigationParameters navigationParameters) { }

        // method
        private void BackExecute()
        {
            ShellViewModel.NavigateToPrevious();
        }

        /// <summary>
        /// Marks the pending registration as cancelled before saving only when a pre-user guid
        /// exists and no profile-created step was stored; the language and white-label id go with
        /// it. Any exception ends the method silently.
        /// </summary>
        private async void UpdateUserRegistering()
        {
            try
            {
                var profileCreated = await ShellViewModel.LoadPersistentPropertyAsync<string>("ProfileCreatedStepKey", null);
                var preuserguid = await ShellViewModel.LoadPersistentPropertyAsync<string>("PreUserGuidKey", null);
                if (!String.IsNullOrEmpty(preuserguid) && profileCreated == null)
                {
                    var language = TranslatorManager.GetLanguage();
                    ProfileOperations.CreateOrUpdateUserRegistering(new UserRegistering(preuserguid, null, (int)DorveNo.Common.Enums.RegisteringStatus.CancelBeforeSaving, language, (int)((IWhiteLabelSettings)ShellViewModel).WhiteLabelIdentifier));
                    await ShellViewModel.SavePersistentPropertyAsync("CancelBeforeSavingStepKey", string.Empty);
                }
            }
            catch { }
        }

        /// <summary>
        /// Validation is asynchronous; ContinueRegisterExecute runs only if the Mulesoft check
        /// returns no message.
        /// </summary>
        private void RegisterExecute()
        {
            CheckField(() =>
            {
                ContinueRegisterExecute();
            });
        }

        private void ContinueRegisterExecute()
        {
            // Names are written into the profile before branching, so every path below sees the
            // checked values.
            _profile.FirstName = FirstName;
            _profile.LastName = LastName;

            // Google is tested before Facebook, and each path needs a non-empty profile email;
            // without one the flow falls through to the credentials page.
            if (IsGoogle)
            {
                if (!string.IsNullOrEmpty(_profile?.Email))
                {
                    ManageGoogleRegister();
                    return;
                }
            }
            if (IsFacebook)
            {
                if (!string.IsNullOrEmpty(_profile?.Email))
                {
                    ManageFacebookRegister();
                    return;
                }
            }

            GoToCredentialPage();
        }

        private void GoToCredentialPage()
        {
            // Maps the toggle back to a profile gender; if the white label requires gender and the
            // mapping gives null, a warning is shown and navigation stops.
            _profile.Gender = ToggleMapper.GetProfileGenderValueFromToggle(_profile, GenderValue);
            if (_wlsvm.WhiteLabelSettings.register.showGender && _profile.Gender == null)
            {
                ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Warning"), TranslatorManager.GetTranslationWhiteLabel(_wlsvm.WhiteLabelSettings.MyProfile.genderMandatoryLabel), "Ok");
                return;
            }
            var navigationParameters = _navigationParameters;
            // The updated profile is stored on the shell before navigating, so the credentials
            // page reads these names and gender.
            ShellViewModel.SetUser(_profile);
            ShellViewModel.NavigateToPage(typeof(RegisterCredentialsPage), false, navigationParameters);
        }

        /// <summary>
        /// Returns a translated error for the first failing check, or an empty string when both
        /// names pass. Each name is trimmed before matching, and the stored property is trimmed as
        /// a side effect. The pattern accepts Latin letters, including many accented ones, plus
        /// space, comma, period, apostrophe and hyphen, so "Anne-Marie O'Neil" passes but a digit
        /// fails.
        /// </summary>
        private string CheckFields()
        {
            if (string.IsNullOrEmpty(FirstName))
                return TranslatorManager.GetTranslation("EmptyFirstName");
            FirstName = FirstName.Trim();
            if (!Regex.IsMatch(FirstName, "^[a-zA-ZàáâäãåąčćęèéêëėįìíîïłńòóôöõøùúûüųūÿýżźñçčšžÀÁÂÄÃÅĄĆČĖĘÈÉÊËÌÍÎÏĮŁŃÒÓÔÖÕØÙÚÛÜŲŪŸÝŻŹÑßÇŒÆČŠŽ∂ð ,.'-]+$", RegexOptions.IgnoreCase))
                return TranslatorManager.GetTranslation("InvalidFirstName");

            if (string.IsNullOrEmpty(LastName))
                return TranslatorManager.GetTranslation("EmptyLastName");
            LastName = LastName.Trim();
            if (!Regex.IsMatch(LastName, "^[a-zA-ZàáâäãåąčćęèéêëėįìíîïłńòóôöõøùúûüųūÿýżźñçčšžÀÁÂÄÃÅĄĆČĖĘÈÉÊËÌÍÎÏĮŁŃÒÓÔÖÕØÙÚÛÜŲŪŸÝŻŹÑßÇŒÆČŠŽ∂ð ,.'-]+$", RegexOptions.IgnoreCase))
                return TranslatorManager.GetTranslation("InvalidLastName");

            return String.Empty;
        }

        /// <summary>
        /// Keys other than the two field ids are ignored; a matching key always overwrites the
        /// property, even with an empty string.
        /// </summary>
        private void ChangeValues(Dictionary<string,string> objects)
        {
            foreach (var key in objects.Keys)
            {
                if (key.ToString() == lastnameID) LastName = objects[key];
                else if (key.ToString() == firstnameID) FirstName = objects[key];
            }
        }


        private void CheckField(Action callbackAfterMulesoftCheck)
        {
            CallAuthorizedService(async () =>
            {
                try
                {
                    // A fresh Mulesoft token is fetched for every check and used only for the
                    // CheckForm call below.
                    MulesoftResponse mulesoftResponse = await MulesoftOperations.GetTokenMulesoft();

                    var muleSoftMasterForm = MuleSoftHelper.CreateForm();
                    // The request is built for the Profile module and uses the current language
                    // abbreviation in lower case.
                    var muleSoftRequest = MuleSoftHelper.CreateRequest((int)MuleSoftModuleId.Profile,
                        TranslatorManager.GetLanguageStringAbrev(TranslatorManager.GetLanguage()).ToLower());

                    muleSoftRequest.fields.Add(MuleSoftHelper.AddField(lastnameID,
                        MuleSoftTypes.LastName, LastName, true));
                    muleSoftRequest.fields.Add(MuleSoftHelper.AddField(firstnameID,
                        MuleSoftTypes.FirstName, FirstName, true));

                    muleSoftMasterForm.forms.Add(muleSoftRequest);
                    var returnedValues = await MulesoftOperations.CheckForm(muleSoftMasterForm, mulesoftResponse.access_token);

                    // Both ids start as empty strings, so if PutCorrectValue leaves a key
                    // unchanged, ChangeValues blanks that name.
                    var dictionary = new Dictionary<string, string> { { lastnameID, "" }, { firstnameID, "" } };
                    MuleSoftHelper.PutCorrectValue(dictionary,returnedValues);
                    ChangeValues(dictionary);

                    var listvalues = MuleSoftHelper.ConvertResponse(returnedValues);
                    // Only the first converted response entry is shown; a non-empty message shows
                    // a warning and stops the flow before the callback.
                    var message = listvalues.FirstOrDefault().Value;
                    var title = TranslatorManager.GetTranslation("Warning");

                    if (!String.IsNullOrEmpty(message))
                    {
                        ShellViewModel.ShowMessage(title, message,
                                    "Ok");
                        return;
                    }

                    callbackAfterMulesoftCheck();
                }
                catch (Exception) { }
            },
            true, true, null, () =>
            {
                // This last callback shows the no-connection warning on the main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Warning"), TranslatorManager.GetTranslation("NoInternetConnectionMessage"), "Ok");
                });
            });
        }
    }
}
