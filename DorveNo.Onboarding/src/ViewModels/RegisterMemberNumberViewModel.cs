/*
 * A view model for an onboarding step that takes an optional member number, looks it up through a
 * Mulesoft token request and a contract-info call, and picks the next page. LoadData stores the
 * navigation parameters, and NextStepExecute reuses that same instance, so LoadData is expected to
 * run before the next-step command. The lookup writes names, email or the whole response into
 * those parameters before navigating, so later pages read them from there. IsCallingWS is raised
 * while the remote calls run and is lowered again in a finally block.
 */
using MobileFabric.Infrastructure.Classes;
using MobileFabric.Infrastructure.Interfaces;
using DorveNo.Common.Classes;
using DorveNo.Common.Interfaces;
using DorveNo.Onboarding.Views;
using Microsoft.Practices.Unity;
using System;
using System.Collections.Generic;
using DorveNo.DataTransferObjects.DTO.Mulesoft;
using DorveNo.Common.Helpers;
using DorveNo.Operations.Mulesoft;
using DorveNo.Operations;
using System.Windows.Input;
using Xamarin.Forms;

namespace DorveNo.Onboarding.ViewModels
{
    public class RegisterMemberNumberViewModel : MyViewModel, INavigated
    {

        #region Variables

        private string _memberNumber;
        private bool _isCallingWS;
        /// <summary>
        /// Set with an `as` cast in the constructor, so it is null when the shell view model does
        /// not implement IWhiteLabelSettings; it is read only to get the promo id.
        /// </summary>
        private IWhiteLabelSettings _wlsvm;
        /// <summary>
        /// Shared state: the lookup changes this same object, and it is then handed to whichever
        /// page comes next.
        /// </summary>
        private NavigationParameters _navigationParameters;

        #endregion

        #region Properties

        public string MemberNumber
        {
            get { return _memberNumber; }
            set { SetField(ref _memberNumber, value, nameof(MemberNumber)); }
        }

        public bool IsCallingWS
        {
            get { return _isCallingWS; }
            set { SetField(ref _isCallingWS, value, nameof(IsCallingWS)); }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Each read builds a new Command, so two reads of the property return different instances.
        /// </summary>
        public ICommand NextStepCommand
        {
            get { return new Command(NextStepExecute); }
        }

        public ICommand BackCommand
        {
            get { return new Command(BackCommandExecute); }
        }

        #endregion

        #region Constructor

        public RegisterMemberNumberViewModel(IUnityContainer container, IShellViewModel shellViewModel) : base(container, shellViewModel)
        {
            _wlsvm = ShellViewModel as IWhiteLabelSettings;
        }

        #endregion

        #region Methods

        public override void LoadData(NavigationParameters navigationParameters)
        {
            _navigationParameters = navigationParameters;
        }


        public void NavigatedTo(NavigationParameters navigationParameters)
        {
        }

        public void NavigatedFrom()
        {
        }

        private void NextStepExecute()
        {
            var np = _navigationParameters;
            
            // A null or empty number skips the lookup and goes straight to the names page with the
            // parameters unchanged.
            if(string.IsNullOrEmpty(MemberNumber))
            {
                ShellViewModel.NavigateToPage(typeof(RegisterNamesPage), false, np, true);
            }
            else
            {
                 this.CallAuthorizedService(async () =>
                 {
                     try
                     {
                         IsCallingWS = true;
                         string env = DorveNo.Common.Constants.ModuleConstants.EnvMulesoft;
                         MulesoftResponse loginResponse = await MulesoftOperations.GetTokenMulesoft(env);
                         string promoId = _wlsvm.WhiteLabelSettings.promoAction.promoId;

                         // The converted value is placed directly before the host name in the URL
                         // below, so any separator has to be part of the returned string.
                         env = StringUtils.GetRealMulesoftEnv(env);
                         var value = await MulesoftOperations.GetMemberContractInfos(MemberNumber, promoId, loginResponse.access_token, "https://" + env + "api.roadclub.example/web-claim/v1/promo/");
                         if (value != null)
                         {
                             // The number is stored as an application property only when the
                             // lookup returned a result.
                             ShellViewModel.SetApplicationProperty("MustValidateMemberNumber", MemberNumber);
                             if (!string.IsNullOrEmpty(value.LastName))
                             {
                                 // The indexer replaces any value left from an earlier lookup.
                                 np.Parameters["LastNameInfoKey"] = value.LastName;
                             }
                             // Each field is copied only when it is non-empty, so an empty field
                             // leaves any earlier value under that key in place.
                             if (!string.IsNullOrEmpty(value.FirstName))
                             {
                                 np.Parameters["FirstNameInfoKey"] = value.FirstName;
                             }
                             if (!string.IsNullOrEmpty(value.EmailAddress))
                             {
                                 np.Parameters["EmailInfoKey"] = value.EmailAddress;
                             }

                             // This compares case-sensitively against "True" only, while Gift also
                             // accepts "true"; so install "true" or "TRUE" takes the else branch.
                             if (value.install == "True")
                             {
                                 ShellViewModel.NavigateToPage(typeof(RegisterNamesPage), false, np, true);
                             }
                             else
                             {
                                 if (value.Gift == "True" || value.Gift == "true")
                                 {
                                     // Removing the key first lets Add succeed when the lookup
                                     // runs again after the user comes back, because Add on a
                                     // dictionary rejects a key that already exists.
                                     if (np.Parameters.ContainsKey("MemberInfoKey"))
                                     { np.Parameters.Remove("MemberInfoKey"); }
                                     np.Parameters.Add("MemberInfoKey", value);
                                     // PromoDetails is reached only when install is not "True" and
                                     // Gift is "True" or "true".
                                     ShellViewModel.NavigateToPage(typeof(PromoDetails), false, np, true);
                                 }
                                 else
                                 {
                                     ShellViewModel.NavigateToPage(typeof(RegisterNamesPage), false, np, true);
                                 }
                             }
                         }
                         else
                         {
                             // A null result sends the user on to the names page without any
                             // prefilled fields.
                             ShellViewModel.NavigateToPage(typeof(RegisterNamesPage), false, np, true);
                         }
                     }
                     finally
                     {
                         // This runs even when a call throws, so the busy flag does not stay set.
                         IsCallingWS = false;
                     }

                 }, true, true, (e) => 
                 {

                 });
            }
        }

        private void BackCommandExecute()
        {
            ShellViewModel.NavigateToPrevious();
        }

        #endregion
    }
}
