/*
 * A Xamarin.Forms view model that lets the user settle on a case identifier (CidDos) by looking it
 * up from a phone number, typing it, or picking it from a list of recent cases. Once chosen, the
 * identifier is stored as an application property and the main tabbed page is opened. An auth
 * token is read from the shell's application properties or fetched in the constructor. Each
 * service command fetches the token again whenever it is still empty, and the recent-case list is
 * reloaded every time the page is navigated to.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using MobileFabric.Communication.Classes;
using MobileFabric.Infrastructure.Classes;
using MobileFabric.Infrastructure.Interfaces;
using DorveNo.TrackAndTrace.Views;
using Microsoft.Practices.Unity;
using DorveNo.Common.Classes;
using DorveNo.Common.Interfaces;
using DorveNo.DataTransferObjects.DTO.TrackAndTrace;
using DorveNo.Operations.Assistance;
using DorveNo.Operations.Vehicles;
using Xamarin.Forms;
using Action = DorveNo.DataTransferObjects.DTO.TrackAndTrace.Action;

namespace DorveNo.TrackAndTrace.ViewModels
{
    public class GetCidDosViewModel : MyViewModel , INavigated
    {
        #region Fields
        /// <summary>
        /// Auth token shared by all service calls; a null or empty value means it must be fetched
        /// again before calling the assistance operations.
        /// </summary>
        private string _token;
        private string _phoneNumber;
        private string _cidDos;
        private ObservableCollection<string> _cidDosList;
        #endregion

        #region Properties

        public string PhoneNumber
        {
            get { return _phoneNumber; }
            set { SetField(ref _phoneNumber, value, nameof(PhoneNumber)); }
        }

        public string CidDos
        {
            get { return _cidDos; }
            set { SetField(ref _cidDos, value, nameof(CidDos)); }
        }

        public ObservableCollection<string> CidDosList
        {
            get { return _cidDosList; }
            set { SetField(ref _cidDosList, value, nameof(CidDosList)); }
        }

        #endregion

        #region Commands

        public ICommand UsePhone => new Command(UsePhoneExecute);
        public ICommand UseCidDos => new Command(UseCidDosExecute);
        public ICommand SelectCidDos => new Command<string>(SelectCidDosExecute);
        public ICommand GetLatestCidDos => new Command(GetLatestCidDosExecute);
        public ICommand BackCommand => new Command(BackExecute);
        #endregion

        #region Constructors

        public GetCidDosViewModel(IUnityContainer container, IShellViewModel shellViewModel) : base(container, shellViewModel)
        {
            // A token saved earlier under "Token" is reused; otherwise it is fetched and saved for
            // other pages, and the last callback shows the no-internet warning on the main thread.
            object tokenObject = ShellViewModel.GetApplicationProperty("Token");
            if (tokenObject == null)
            {
                CallAuthorizedService(async () =>
                {
                    _token = await VehiclesOperations.GetToken("_p_", "");
                    ShellViewModel.SetApplicationProperty("Token", _token);
                }, true, true, null, () =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Warning"), TranslatorManager.GetTranslation("NoInternetConnectionMessage"), "Ok");
                    });
                });
            }
            else _token = tokenObject.ToString();
            // The defaults are only prefixes: the current year followed by "BE" is exactly the
            // value UseCidDosExecute rejects as "not entered".
            PhoneNumber = "+32";
            CidDos = DateTime.Now.Year + "BE";
        }
        #endregion

        #region Methods

        public void NavigatedFrom()
        {
        }

        public void NavigatedTo(NavigationParameters navigationParameters)
        {
            // Refreshing here rather than in LoadData means the recent list is reloaded on every
            // visit to the page.
            GetLatestCidDosExecute();
        }

        private void UsePhoneExecute()
        {
            CallAuthorizedService(async () =>
                {
                    // Covers the case where the constructor's token fetch has not run or has left
                    // the token empty.
                    if (string.IsNullOrEmpty(_token))
                    {
                        _token = await VehiclesOperations.GetToken("_p_", "");
                        ShellViewModel.SetApplicationProperty("Token", _token);
                    }
                    // The service result overwrites CidDos directly, so the field shows whatever
                    // came back, including the literal "401".
                    CidDos = await AssistanceOperations.GetCiddosWith401Case(_token, PhoneNumber, ((ShellViewModel as IWhiteLabelSettings)).WhiteLabelSettings.global.application.origin);
                    // An empty result or "401" is treated as an unknown phone number.
                    if (string.IsNullOrEmpty(CidDos) || CidDos == "401")
                    {
                        await ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Warning"), TranslatorManager.GetTranslation("InvalidPhone"), "Ok");
                        // Resetting to the bare prefix keeps UseCidDosExecute from accepting the
                        // failed lookup.
                        CidDos = DateTime.Now.Year + "BE";
                    }
                    else UseCidDosExecute();
                });
        }
        void UseCidDosExecute()
        {
            // Rejects both an empty value and the untouched default prefix, so only an edited or
            // looked-up identifier can proceed.
            if (string.IsNullOrEmpty(CidDos) || CidDos.Equals(DateTime.Now.Year + "BE"))
            {
                ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Warning"), TranslatorManager.GetTranslation("InvalidCisDos"), "Ok");
                return;
            }
            // Both properties are set before navigating so the main page can read them when it
            // loads.
            ShellViewModel.SetApplicationProperty("cidDos", CidDos);
            ShellViewModel.SetApplicationProperty("IsTester", true);
            ShellViewModel.NavigateToPage(typeof(MainTabbedPage));
        }

        void SelectCidDosExecute(string ciddos)
        {
            // A picked entry goes through the same validation and navigation as a typed one.
            CidDos = ciddos;
            UseCidDosExecute();
        }

        void GetLatestCidDosExecute()
        {
            CallAuthorizedService(async () =>
            {
                if (string.IsNullOrEmpty(_token))
                {
                    _token = await VehiclesOperations.GetToken("_p_", "");
                    ShellViewModel.SetApplicationProperty("Token", _token);
                }
                var wiLabelSettings = (ShellViewModel as IWhiteLabelSettings)?.WhiteLabelSettings;
                // Falls back to 20 when the shell does not implement IWhiteLabelSettings;
                // otherwise the configured nbLastDossiers is used.
                int nbrToTake = 20;
                if (wiLabelSettings != null)
                {
                    nbrToTake = wiLabelSettings.agentTool.nbLastDossiers;
                }
                List<Action> latestCidDos = await AssistanceOperations.GetLatestCiddos(_token);
                List<Action> selectedCidDos = null;
                if (latestCidDos != null && latestCidDos.Count > 0)
                {
                    // Sorts the identifiers as strings, highest first, then keeps at most
                    // nbrToTake; for example, 30 actions with nbrToTake 20 leave the 20 highest.
                    selectedCidDos = latestCidDos.OrderByDescending(o => o.cidDos).ToList().Take(nbrToTake).ToList();
                }
                // CidDosList is replaced only when at least one entry remains, so an empty or null
                // service result keeps the previous list on screen.
                if (selectedCidDos != null && selectedCidDos.Count() > 0)
                {
                    List<string> strList = new List<string>();
                    foreach (var cd in selectedCidDos)
                    {
                        strList.Add(cd.cidDos);
                    }
                    CidDosList = new ObservableCollection<string>(strList);
                }
            });
        }

        public void BackExecute()
        {
            ShellViewModel.NavigateToPrevious();
        }
        #endregion

        /// <summary>
        /// Nothing is loaded here; the recent list is fetched in NavigatedTo.
        /// </summary>
        public override void LoadData(NavigationParameters navigationParameters)
        {
        }

        /// <summary>
        /// Each of these handler overrides shows a translated message: a no-connection warning
        /// here, and a generic "try again" notice in the two handlers below.
        /// </summary>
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
