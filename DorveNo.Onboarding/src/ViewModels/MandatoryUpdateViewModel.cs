/*
 * Drives a screen whose only action is an app update: the update command asks the platform's
 * IManageApp implementation, resolved through Xamarin's DependencyService, to open a store
 * listing, and LoadData ignores its navigation input. The three exception hooks override the base
 * handlers, so a lost connection shows a translated warning while service and unhandled errors
 * show one shared translated retry message through the shell.
 */
using System;
using System.Windows.Input;
using MobileFabric.Communication.Classes;
using MobileFabric.Infrastructure.Classes;
using MobileFabric.Infrastructure.Interfaces;
using DorveNo.Common.Classes;
using DorveNo.Common.Helpers;
using DorveNo.Common.Interfaces;
using DorveNo.Common.Services;
using Xamarin.Forms;

namespace DorveNo.Onboarding.ViewModels
{
    public class MandatoryUpdateViewModel : BaseViewModel
    {
        string _token;

        public MandatoryUpdateViewModel(Microsoft.Practices.Unity.IUnityContainer container, IShellViewModel shellViewModel) : base(container, shellViewModel)
        {
            _token = ShellViewModel.GetUserToken(true);
        }

        /// <summary>
        /// The expression body builds a new Command on every read of the property, so each binding
        /// gets its own instance.
        /// </summary>
        public ICommand UpdateAppClickCommand => new Command(UpdateAppClickExecute);

        void UpdateAppClickExecute()
        {
            DependencyService.Get<IManageApp>().LoadStore("touringAssist");
        }

        public override void LoadData(NavigationParameters navigationParameters)
        {
        }

        public override async void ActionNoConnexionException()
        {
            await ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Warning"), TranslatorManager.GetTranslation("NoInternetConnectionMessage"), "Ok");
        }

        public override async void ActionServiceException(ServiceException ex)
        {
            await ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Information"), TranslatorManager.GetTranslation("ErrorTryAgain"), "Ok");
        }

        public override async void ActionUnHandledException(Exception ex)
        {
            await ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Information"), TranslatorManager.GetTranslation("ErrorTryAgain"), "Ok");
        }
    }
}
