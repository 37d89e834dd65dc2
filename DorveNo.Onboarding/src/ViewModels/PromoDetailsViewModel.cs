/*
 * Collects a member's address for a promotion and saves it. LoadData keeps the navigation
 * parameters and pulls the MemberInfo out of them. The next-step command first checks the four
 * address fields, then gets an access token and posts the member with the white-label promo id.
 * Only after that does it open the names page with the same parameters.
 */
using System;
using System.Windows.Input;
using MobileFabric.Communication.Classes;
using MobileFabric.Infrastructure.Classes;
using MobileFabric.Infrastructure.Interfaces;
using DorveNo.Common.Classes;
using DorveNo.Common.Helpers;
using DorveNo.Common.Interfaces;
using DorveNo.DataTransferObjects.DTO.Mulesoft.Member;
using DorveNo.Operations.Mulesoft;
using Xamarin.Forms;

namespace DorveNo.Onboarding.ViewModels
{
    public class PromoDetailsViewModel : MyViewModel, INavigated
    {
        bool _isCallingWS;
        bool _changeAddress;
        MemberInfo _memberInfo;
        IWhiteLabelSettings _wlsvm;
        /// <summary>
        /// Kept from LoadData so NextStepExecute can pass the same parameters, including
        /// MemberInfoKey, on to the next page.
        /// </summary>
        NavigationParameters _navigationParameters;
        public ICommand NextStepCommand => new Command(NextStepExecute);
        public ICommand BackCommand => new Command(BackCommandExecute);
        public ICommand ChangeAddressCommand => new Command(ChangeAddressCommandExecute);
        public bool IsCallingWS
        {
            get => _isCallingWS;
            set => SetField(ref _isCallingWS, value);
        }
        public bool ChangeAddress
        {
            get => _changeAddress;
            set => SetField(ref _changeAddress, value);
        }
        public MemberInfo MemberInfo
        {
            get => _memberInfo;
            set => SetField(ref _memberInfo, value);
        }

        public PromoDetailsViewModel(Microsoft.Practices.Unity.IUnityContainer container, IShellViewModel shellViewModel) : base(container, shellViewModel)
        {
            _wlsvm = ShellViewModel as IWhiteLabelSettings;
        }

        public override void LoadData(NavigationParameters navigationParameters)
        {
            _navigationParameters = navigationParameters;

            // A missing key leaves MemberInfo unchanged, and the as cast yields null when the
            // value is not a MemberInfo.
            if (navigationParameters.Parameters.ContainsKey("MemberInfoKey"))
            {
                MemberInfo = navigationParameters.Parameters["MemberInfoKey"] as MemberInfo;
            }
        }

        public void NavigatedTo(NavigationParameters navigationParameters)
        {

        }

        public void NavigatedFrom()
        {

        }

        void NextStepExecute()
        {
            NavigationParameters np = _navigationParameters;


            if (ValidateFields())
            {
                // IsCallingWS is set inside the call and cleared in finally, so it resets even
                // when the token request or the save throws.
                CallAuthorizedService(async () =>
                {
                    try
                    {
                        IsCallingWS = true;
                        // The value goes as-is to the token request, then
                        // StringUtils.GetRealMulesoftEnv turns it into the host prefix of the save
                        // URL.
                        string env = "_p_";
                        var tokenM = await MulesoftOperations.GetTokenMulesoft(env);
                        var promoCode = _wlsvm.WhiteLabelSettings.promoAction.promoId;

                        // The flags are stored as the strings "True" and "False", not booleans,
                        // and install is set to "True" on every save.
                        if (ChangeAddress)
                        {
                            MemberInfo.UseNewAddress = "True";
                        }
                        else
                        {
                            MemberInfo.UseNewAddress = "False";
                        }
                        MemberInfo.install = "True";

                        env = StringUtils.GetRealMulesoftEnv(env);
                        // The token comes first because its access_token goes into the save, and
                        // navigation runs only once the save completes, so an exception from
                        // either call skips the page change.
                        await MulesoftOperations.SaveMemberContractInfos(MemberInfo, promoCode, tokenM.access_token, "https://" + env + "api.roadhelp.example/web-claim/v1/promo/");

                        ShellViewModel.NavigateToPage(typeof(Views.RegisterNamesPage), false, np, true);
                    }
                    finally
                    {
                        IsCallingWS = false;
                    }
                }, true, true, (e) =>
                {

                }, null, (Action<ServiceException>)null);

            }
        }


        /// <summary>
        /// All four sent address fields must be non-empty. For example, an empty sentCity shows the
        /// message and returns false, so no service call is made. The message is not awaited and
        /// its strings are not translated.
        /// </summary>
        bool ValidateFields()
        {
            if (string.IsNullOrEmpty(MemberInfo.sentHouseNumber) ||
                string.IsNullOrEmpty(MemberInfo.sentCity) ||
                string.IsNullOrEmpty(MemberInfo.sentPostalCode) ||
                string.IsNullOrEmpty(MemberInfo.sentStreet))
            {
                ShellViewModel.ShowMessage("info", "please check all fields", "Ok");
                return false;
            }

            return true;
        }

        void BackCommandExecute()
        {
            ShellViewModel.NavigateToPrevious(false, null, true);
        }

        void ChangeAddressCommandExecute()
        {
            // Each press flips the flag, and NextStepExecute reads it only when saving.
            ChangeAddress = !ChangeAddress;
        }
    }
}
