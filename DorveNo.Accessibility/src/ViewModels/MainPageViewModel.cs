/*
 * Backs the accessibility page, which has a single deaf/mute toggle. The constructor restores
 * IsDeafMute from the shell's application properties. The DeafMute command flips both the user
 * profile flag and IsDeafMute. It then sends the edited profile through an authorized service call
 * and, once that finishes, stores the user and the flag back in the shell. Failures of that call
 * are reported through the overridden exception handlers as translated messages.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Microsoft.Practices.Unity;
using MobileFabric.Communication.Classes;
using MobileFabric.Infrastructure.Classes;
using MobileFabric.Infrastructure.Interfaces;
using DorveNo.Common.Classes;
using DorveNo.Common.Interfaces;
using DorveNo.Operations.Profile;
using DorveNo.DataTransferObjects.DTO;

namespace DorveNo.Accessibility.ViewModels
{
    public class MainPageViewModel : MyViewModel
    {

        bool _isDeafMute;
        public bool IsDeafMute
        {
            get { return _isDeafMute; }
            set { SetField<bool>(ref _isDeafMute, value, "IsDeafMute"); }
        }

        public ICommand DeafMute
        {
            // A new Command is built on every get, and each one runs DeafMuteExecute.
            get { return new Command(DeafMuteExecute); }
        }


        public MainPageViewModel(IUnityContainer container, IShellViewModel shellViewModel) : base(container, shellViewModel)
        {


            // Because of the key check and the as-cast, a missing entry or a non-bool value leaves
            // IsDeafMute at its default of false.
            if (ShellViewModel.ApplicationProperties.ContainsKey("IsDeafMute"))
            {
                bool? isDeafMute = ShellViewModel.GetApplicationProperty("IsDeafMute") as bool?;

                if (isDeafMute.HasValue)
                {
                    IsDeafMute = isDeafMute.Value;
                }
            }
        }

        private void DeafMuteExecute()
        {
            // When no user is logged in, the toggle does nothing.
            if (!ShellViewModel.IsLoggedIn()) return;
            var profile = ShellViewModel.GetUser<LorreVikProfile>();

            if (profile != null)
            {
                // Deaf_Mute is an int: 0 becomes 1, and any other value, such as 2, becomes 0.
                profile.Deaf_Mute = profile.Deaf_Mute == 0 ? 1 : 0;
            }

            // The local flag flips before the service call and apart from the profile value, so
            // the page updates at once.
            IsDeafMute = !IsDeafMute;

            CallAuthorizedService(async () =>
            {
                profile.AppId = (int)(ShellViewModel as IWhiteLabelSettings).WhiteLabelIdentifier;
                var acc_Token = ShellViewModel.GetUserToken(true);
                await ProfileOperations.EditProfile(profile, acc_Token);

                // The user and both stored copies of the flag are updated only if EditProfile
                // completes without throwing.
                ShellViewModel.SetUser<LorreVikProfile>(profile);
                ShellViewModel.SetApplicationProperty("IsDeafMute", IsDeafMute);
                ShellViewModel.SavePersistentPropertyAsync("IsDeafMute", IsDeafMute, false);
            }, showLoading: true, hideLoading: true);
        }

        public override void LoadData(NavigationParameters navigationParameters)
        {
        }

        /// <summary>
        /// Runs when the service call fails for lack of a connection; the other two overrides show
        /// the same retry message.
        /// </summary>
        public async override void ActionNoConnexionException()
        {
            await ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Warning"), TranslatorManager.GetTranslation("NoInternetConnectionMessage"), "Ok");
        }

        public async override void ActionServiceException(ServiceException ex)
        {
            await ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Information"), TranslatorManager.GetTranslation("ErrorTryAgain"), "Ok");
        }

        public async override void ActionUnHandledException(Exception ex)
        {
            await ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Information"), TranslatorManager.GetTranslation("ErrorTryAgain"), "Ok");
        }
    }
}
