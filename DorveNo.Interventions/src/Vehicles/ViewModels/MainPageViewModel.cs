/*
 * Holds the state behind the intervention list and detail pages: the claim list, the selected
 * claim, its car and technician labels, and the busy and empty flags the views bind to.
 * NavigatedTo decides whether to fetch. It keeps any AdditionalParameters, returns early on GoTo,
 * and otherwise loads unless BackExecute's FromBack flag is present. LoadInterventionsExecute gets
 * a token and sends one request entry per stored vehicle that has a plate. It replaces ClaimList
 * with the result, and when AdditionalParameters names a claim id it opens that claim's detail
 * page directly.
 */
using Microsoft.Practices.Unity;
using MobileFabric.Communication.Classes;
using MobileFabric.Infrastructure.Classes;
using MobileFabric.Infrastructure.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using DorveNo.Common.Classes;
using DorveNo.Common.Interfaces;
using DorveNo.DataTransferObjects.DTO;
using DorveNo.DataTransferObjects.DTO.Mulesoft.Claim;
using DorveNo.Common.Helpers;
using DorveNo.Operations.Mulesoft;

namespace DorveNo.Vehicles.ViewModels
{
    public class MainPageViewModel : MyViewModel, INavigated
    {
        /// <summary>
        /// Assigned only in LoadData; LoadInterventionsExecute reads it to fill each request's
        /// source.
        /// </summary>
        IWhiteLabelSettings _wlsvm;
        ObservableCollection<Claim> _claimList;
        Claim _claimDetail;
        string _carModel;
        string _technitianName;
        bool _isCallingWS;
        bool _isListEmpty;
        string _vinCode;
        string _licensePlate;
        /// <summary>
        /// A new Command wrapping BackExecute is created on every read of the property.
        /// </summary>
        public ICommand BackCommand { get { return new Command(BackExecute); } }
        /// <summary>
        /// The whole collection is replaced on each load rather than edited item by item, so
        /// bindings see one ClaimList change.
        /// </summary>
        public ObservableCollection<Claim> ClaimList
        {
            get { return _claimList; }
            set
            {
                SetField(ref _claimList, value, "ClaimList");
            }
        }
        public Claim ClaimDetail
        {
            get { return _claimDetail; }
            set
            {
                SetField(ref _claimDetail, value, "ClaimDetail");
            }
        }
        public string CarModel
        {
            get { return _carModel; }
            set
            {
                SetField(ref _carModel, value, "CarModel");
            }
        }
        public string TechnitianName
        {
            get { return _technitianName; }
            set
            {
                SetField(ref _technitianName, value, "TechnitianName");
            }
        }
        public bool IsCallingWS
        {
            get { return _isCallingWS; }
            set
            {
                SetField(ref _isCallingWS, value, "IsCallingWS");
            }
        }
        public bool IsListEmpty
        {
            get { return _isListEmpty; }
            set
            {
                SetField(ref _isListEmpty, value, "IsListEmpty");
            }
        }


        public AdditionalParameterDTO AdditionalParameters { get; set; }

        /// <summary>
        /// Registering this instance with ContainerControlledLifetimeManager makes later
        /// resolutions of MainPageViewModel from this container return it, so both pages share one
        /// state.
        /// </summary>
        public MainPageViewModel(IUnityContainer container, IShellViewModel shellViewModel, NavigationParameters navigationParameters) : base(container, shellViewModel)
        {
            this.Container.RegisterInstance(this, new ContainerControlledLifetimeManager());
        }

        /// <summary>
        /// Joins the first and last name of the first service's patrol driver, so "A" and "B" give
        /// "A B". If the first service, its servicePatrol or its interventionDriver is missing, the
        /// result is an empty string.
        /// </summary>
        public string GetTechnitianName()
        {
            var service = ClaimDetail.Services.FirstOrDefault();
            if (service != null)
            {
                if (service.servicePatrol != null)
                {
                    if (service.servicePatrol.interventionDriver != null)
                    {
                        return service.servicePatrol.interventionDriver.firstName + " " + service.servicePatrol.interventionDriver.lastName;
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// If the navigation carries a ClaimsRoot under ClaimsKey, ClaimList is filled from it
        /// without calling the service.
        /// </summary>
        public async override void LoadData(NavigationParameters navigationParameters)
        {
            _wlsvm = ShellViewModel as IWhiteLabelSettings;

            if (navigationParameters.Parameters.ContainsKey("ClaimsKey"))
            {
                var claims = navigationParameters.Parameters.FirstOrDefault(o => o.Key == "ClaimsKey").Value as ClaimsRoot;
                ClaimList = new ObservableCollection<Claim>(claims.Claims);
            }
        }

        /// <summary>
        /// AdditionalParameters is read before the GoTo check, so a deep link is kept even on an
        /// early return. Each flag is removed once consumed, so it takes effect only once.
        /// </summary>
        public void NavigatedTo(NavigationParameters navigationParameters)
        {
            //pick up data coming from navigation that was dish to open directly a detail pages
            if (navigationParameters.Parameters.ContainsKey("AdditionalParameters"))
            {
                AdditionalParameters = (AdditionalParameterDTO)navigationParameters.Parameters["AdditionalParameters"];
                navigationParameters.Parameters.Remove("AdditionalParameters");
            }

            // GoTo marks a move to the detail page, which already has its data, so nothing is
            // fetched.
            if (navigationParameters.Parameters.ContainsKey("GoTo"))
            {
                navigationParameters.Parameters.Remove("GoTo");
                return;
            }

            // A return through BackExecute carries FromBack, which keeps the current list instead
            // of fetching again.
            if (!navigationParameters.Parameters.ContainsKey("FromBack"))
            {
                LoadInterventionsExecute();
            }
            else
            {
                navigationParameters.Parameters.Remove("FromBack");
            }

        }

        public void NavigatedFrom()
        {
        }

        /// <summary>
        /// The work runs inside CallAuthorizedService. The first trailing callback handles errors
        /// and the second shows the no-internet warning.
        /// </summary>
        public async void LoadInterventionsExecute()
        {
            // The token call receives env as is; only the report address uses the value mapped by
            // GetRealMulesoftEnv.
            string env = "_p_";
            CallAuthorizedService(async () =>
            {
                try
                {
                    // The finally block resets IsCallingWS on every exit, including exceptions and
                    // skipped branches.
                    this.IsCallingWS = true;
                    this.IsListEmpty = false;
                    var tokenresult = await MulesoftOperations.GetTokenMulesoft(env);

                    // With no user, no phone list or no first phone number, no request is sent and
                    // ClaimList keeps its previous contents.
                    LorreVikProfile user = ShellViewModel.GetUser<LorreVikProfile>();
                    if (user != null)
                    {
                        if (user.Phones != null)
                        {
                            PhoneNumber num = user.Phones.FirstOrDefault();
                            if (num != null)
                            {
                                int lng = TranslatorManager.GetLanguage();

                                env = StringUtils.GetRealMulesoftEnv(env);

                                List<InterventionInput> claimInputList = new List<InterventionInput>();

                                // Vehicles without a licence plate are skipped, and a null or
                                // empty vin becomes an empty string. Every entry shares the first
                                // phone number and the language code as text, so language 2 gives
                                // lang "2".
                                foreach (VehicleToStore vehicle in user.Vehicles)
                                {
                                    if (!string.IsNullOrEmpty(vehicle.licencePlate))
                                    {
                                        InterventionInput claimInput = new InterventionInput();
                                        claimInput.source = _wlsvm.WhiteLabelSettings.global.application.origin;
                                        claimInput.plate = vehicle.licencePlate;
                                        claimInput.vin = string.IsNullOrEmpty(vehicle.vin) ? string.Empty : vehicle.vin;
                                        claimInput.gsm = num.number;
                                        claimInput.lang = string.Empty + lng.ToString();

                                        claimInputList.Add(claimInput);
                                    }
                                }

                                // The report address is the mapped env prefix followed by the
                                // fixed service host and path.
                                ClaimsRoot claims = await MulesoftOperations.GetInterventionReport(claimInputList, tokenresult.access_token, "https://" + env + "api.roadhelp.example/web-claim/v1/web-claims/reports");

                                if (claims != null && claims.Claims != null)
                                {
                                    ClaimList = new ObservableCollection<Claim>(claims.Claims);



                                    this.IsCallingWS = false;
                                    this.IsListEmpty = false;

                                    // An empty result shows the empty state, and so does a null
                                    // response or null Claims in the else branch.
                                    if (ClaimList.Count == 0)
                                    {
                                        IsListEmpty = true;
                                    }
                                    else
                                    {
                                        // This is the deep-link path. cid_dos is matched against
                                        // claimId, and on a match the detail fields are filled the
                                        // same way a tap in MainPage fills them before the detail
                                        // page opens. AdditionalParameters is cleared whether or
                                        // not a claim matched, so the jump is tried only once.
                                        if (AdditionalParameters != null)
                                        {
                                            var m = ClaimList.FirstOrDefault(x => x.claimId == AdditionalParameters.cid_dos);
                                            if (m != null)
                                            {
                                                ClaimDetail = m;
                                                CarModel = ClaimDetail.objects.VehicleDetails.model + " - " + ClaimDetail.objects.VehicleDetails.make;
                                                TechnitianName = GetTechnitianName();
                                                NavigationParameters np = new NavigationParameters();
                                                np.Parameters.Add("GoTo", true);
                                                ShellViewModel.NavigateToPage(typeof(Interventions.Views.InterventionReportDetail), false, np);
                                            }
                                            AdditionalParameters = null;
                                        }

                                    }
                                }
                                else
                                {
                                    IsListEmpty = true;
                                }
                            }
                        }
                    }
                }
                finally
                {
                    this.IsCallingWS = false;
                }
            }, true, true, (ex) =>
            {
                // Only errors whose message contains "cidos" show a translated warning, posted to
                // the main thread; other errors get no message from this callback.
                if (ex.Message != null && ex.Message.Contains("cidos"))
                {
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                    {
                        ShellViewModel.ShowMessage(DorveNo.Common.Classes.TranslatorManager.GetTranslation("Warning"), DorveNo.Common.Classes.TranslatorManager.GetTranslation("CidosMissing"), "Ok");
                    });
                }
            }, () =>
            {

                // The warning is posted to the main thread because this callback may run off the
                // UI thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    ShellViewModel.ShowMessage(TranslatorManager.GetTranslation("Warning"), TranslatorManager.GetTranslation("NoInternetConnectionMessage"), "Ok");
                });
            });

        }

        /// <summary>
        /// Going back with FromBack makes the previous page's NavigatedTo keep its current claims
        /// instead of fetching them again.
        /// </summary>
        public void BackExecute()
        {
            NavigationParameters np = new NavigationParameters();
            np.Parameters.Add("FromBack", true);
            ShellViewModel.NavigateToPrevious(false, np);
        }

    }
}
