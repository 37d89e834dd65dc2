/*
 * View model behind the custom scan page. NavigatedTo re-arms a one-shot flag and makes sure
 * camera permission is granted, asking again if needed. The first scan result that reaches
 * BackToPrevious is normalised and sent back to the previous page as the "VINCode" parameter.
 * Later results are ignored until the page is shown again. BackCommand returns without a
 * parameter, and the three exception overrides show translated messages.
 */
using System;
using System.Windows.Input;
using MobileFabric.Communication.Classes;
using MobileFabric.Infrastructure.Classes;
using MobileFabric.Infrastructure.Interfaces;
using Microsoft.Practices.Unity;
using Xamarin.Forms;

using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using DorveNo.Common.Classes;

namespace DorveNo.Vehicles.ViewModels
{
    public class CustomScanViewModel : MyViewModel, INavigated
    {
        /// <summary>
        /// True from NavigatedTo until the first BackToPrevious call, so each visit sends at most
        /// one result back.
        /// </summary>
        private bool _isFirstPassage;

        /// <summary>
        /// A new Command is built on every read of the property.
        /// </summary>
        public ICommand BackCommand => new Command(() => {
            ShellViewModel.NavigateToPrevious(false);
        });

        // Constructeur.
        public CustomScanViewModel(IUnityContainer container, IShellViewModel shellViewModel)
            : base(container, shellViewModel)
        {
        } 
        #region maintain pages in memory : navigate from/to

        // Méthode appelée lorsque la page est quittée.
        public void NavigatedFrom()
        {
        }

        // Méthode appelée lorsque la page est affichée.
        public async void NavigatedTo(NavigationParameters navigationParameters)
        {
            // The flag is re-armed before the permission awaits, so a result that arrives while
            // the prompt is open is still accepted.
            _isFirstPassage = true;

            // Autorisation d'utiliser la caméra.
            var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);
            if (status != PermissionStatus.Granted)
            {
                // S'il faut, on affiche un popup expliquant pourquoi on veut l'accès à la caméra.
                if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Camera))
                {
                    ShellViewModel.ShowMessage("Camera", "Camera permission needed. If not activated, go in the settings.", "Ok");
                }

                // On redemande l'autorisation.
                var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Camera);
                status = results[Permission.Camera];
            }
        }

        #endregion

        // Action lorsqu'un résultat a été obtenu (VINCode ici car on divise par deux le temps mis pour afficher le résultat)
        public void BackToPrevious(string vINCode)
        {
            // Repeated scan callbacks after the first one return here, so navigation back happens
            // only once.
            if (!_isFirstPassage)
            {
                return;
            }

            _isFirstPassage = false;
            var retourVIN = string.Empty;
            // An empty value, or one shorter than 17 characters, sends an empty "VINCode" back,
            // and the page still navigates away.
            if (!string.IsNullOrEmpty(vINCode) && vINCode.Length >= 17)
            {
                retourVIN = vINCode;
                // Anything after the first 17 characters is dropped.
                retourVIN = retourVIN.Substring(0, 17);

                //inverse VIN
                var firstLetter = retourVIN.Substring(0, 1).ToCharArray()[0];
                retourVIN = retourVIN.Remove(0, 1);
                // The first character's code is raised by 11. For example, 'A' (65) becomes 'L'
                // (76); the other 16 characters are kept as they are.
                firstLetter = Convert.ToChar(Convert.ToUInt16(firstLetter) + 11);
                retourVIN = firstLetter + retourVIN;
            }

            var navParam = new NavigationParameters();
            // The previous page reads this value under the key "VINCode".
            navParam.Parameters.Add("VINCode", retourVIN);
            ShellViewModel.NavigateToPrevious(false, navParam);
        }

        #region MyViewModel override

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

        #endregion
    }
}
