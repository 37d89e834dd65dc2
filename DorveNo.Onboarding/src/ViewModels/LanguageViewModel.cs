/*
 * Runs the first onboarding screen. It either completes a pending deep-link sign-in or offers a
 * fixed list of three languages. Picking a language applies it to the translator, persists it and
 * replaces the root page with the carousel. It then reports the choice in the background for a
 * pre-registered user who has not yet reached the consent step.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Practices.Unity;
using MobileFabric.Infrastructure.Classes;
using MobileFabric.Infrastructure.Interfaces;
using Xamarin.Forms;
using DorveNo.Common.Classes;
using DorveNo.Common.Helpers;
using DorveNo.Onboarding.Views;
using DorveNo.Common.Interfaces;
using DorveNo.DataTransferObjects;
using DorveNo.DataTransferObjects.DTO;
using DorveNo.Common.Resources;
using DorveNo.Operations.Itsme;
using DorveNo.Operations.Profile;
using DorveNo.DataTransferObjects.DTO.Itsme;

namespace DorveNo.Onboarding.ViewModels
{
    public class LanguageViewModel : MyViewModel, INavigated
    {
        private ObservableCollection<LanguageItem> _languages;
        public ObservableCollection<LanguageItem> Languages
        {
            get
            {
                return _languages;
            }
            set
            {
                SetField(ref _languages, value);
            }
        }

        public ICommand ChooseLanguageCommand
        {
            get { return new Command<LanguageItem>(ChooseLanguageExecute); }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LanguageViewModel"/> class.
        /// </summary>
        /// <param name="container">Used for DependencyInjection</param>
        /// <param name="shellViewModel">Used for DependencyInjection</param>
        public LanguageViewModel(IUnityContainer container, IShellViewModel shellViewModel) : base(container, shellViewModel)
        {
            // When a deep link is pending, the language list is never filled and Languages stays
            // null; the code exchange leads straight to Login.
            var deepLinking = ContextHelper.deepLinking;

            if (deepLinking != null)
            {
                handleItsme(deepLinking);
            }
            else
            {
                // CultureInfo holds the code that is passed to TranslatorManager.RefreshCulture
                // and persisted when the item is chosen.
                var list = new List<LanguageItem>()
                {
                    new LanguageItem ()
                    {
                        Label = "Français",
                        CultureInfo = "fr"
                    },
                    new LanguageItem ()
                    {
                        Label = "Nederlands",
                        CultureInfo = "nl"
                    },
                    new LanguageItem ()
                    {
                        Label = "English",
                        CultureInfo = "en"
                    }
                };

                Languages = new ObservableCollection<LanguageItem>(list);
            }
        }

        public async Task handleItsme(DeepLinkingDTO deepLinking)
        {
            // The code exchange runs inside CallAuthorizedService, and its response reaches Login
            // under the ItsmeVerificationResponse key. handleItsme is not awaited by the
            // constructor.
            CallAuthorizedService(async () =>
            {
                ItsmeVerificationResponse itsmeVerificationResponse = await ItsmeOperations.ExchangeCode(new ItsmeAuthorizationDTO
                {
                    AuthorizationCode = deepLinking.code,
                    RedirectURI = "https://app-backend.example/itsme"
                });

                var navParams = new NavigationParameters();
                navParams.Parameters.Add("ItsmeVerificationResponse", itsmeVerificationResponse);
                ShellViewModel.NavigateToPage(typeof(Login), parameters: navParams);
            });
        }

        public void NavigatedFrom()
        {
        }

        public void NavigatedTo(NavigationParameters navigationParameters)
        {
        }

        public void ChooseLanguageExecute(LanguageItem lI)
        {
            // The culture is applied first and then saved under the ChoosenLanguage key; the save
            // is not awaited.
            TranslatorManager.RefreshCulture(lI.CultureInfo);

            ShellViewModel.SavePersistentPropertyAsync("ChoosenLanguage", lI.CultureInfo);

            ShellViewModel.SetRootPage(typeof(Views.CarouselPage));

            // Not awaited, so it runs after the root page has already changed and none of its
            // failures reach this method.
            UpdateUserRegistering();
        }

        /// <summary>
        /// Update the user registering with choosen language
        /// </summary>
        private async void UpdateUserRegistering()
        {
            try
            {
                // Both values are read with a null default, so an absent key gives null.
                var consentStepKey = MobileFabricApplication.ShellViewModel.LoadPersistentProperty<string>("ConsentStepKey", null);
                var preUserGuid = MobileFabricApplication.ShellViewModel.LoadPersistentProperty<string>("PreUserGuidKey", null);
                // Reports only when a pre-user GUID is stored and no consent step has been
                // recorded. For example, a stored GUID with ConsentStepKey already set sends
                // nothing.
                if (!string.IsNullOrEmpty(preUserGuid) && consentStepKey == null)
                {
                    var currentLanguage = TranslatorManager.GetLanguage();
                    // Sends status AppInstalled with the language now active in the translator and
                    // the white-label identifier cast to int; the call is not awaited.
                    ProfileOperations.CreateOrUpdateUserRegistering(new UserRegistering
                    (
                        preUserGuid,
                        null,
                        (int)DorveNo.Common.Enums.RegisteringStatus.AppInstalled,
                        currentLanguage,
                        (int)(MobileFabricApplication.ShellViewModel as IWhiteLabelSettings).WhiteLabelIdentifier
                    ));
                }
            }
            catch(Exception)
            {

            }
        }
    }

    /// <summary>
    /// One entry of the language list: Label is the text shown, and CultureInfo is the code applied
    /// when the entry is chosen.
    /// </summary>
    public class LanguageItem
    {
        public string Label { get; set; }

        public string CultureInfo { get; set; }
    }
}
