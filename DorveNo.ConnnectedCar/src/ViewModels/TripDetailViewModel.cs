/*
 * Backs a trip detail screen for one TripSummaryData. The trip comes from container-resolved
 * navigation parameters at construction or, failing that, from the parameters passed to
 * NavigatedTo. The view model records whether both ignition-on and ignition-off positions exist
 * and raises LoadLocation with the trip when they do. It fills three driving-behaviour labels,
 * first with the translated caption only, then with event counts from three remote queries over
 * the trip's ignition window, or with a dash if any query fails.
 */
using DorveNo.DataTransferObjects.DTO.Synevel;
using DorveNo.Operations.Synevel;
using MobileFabric.Infrastructure.Classes;
using MobileFabric.Infrastructure.Interfaces;
using Microsoft.Practices.Unity;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using DorveNo.Common.Classes;
using DorveNo.ConnnectedCar;
using DorveNo.DataTransferObjects.DTO;
using DorveNo.Common.Interfaces;
using System.Linq;

namespace DorveNo.ConnnectedCar.ViewModels
{
    public class TripDetailViewModel : MyViewModel, INavigated
    {
        /// <summary>
        /// Raised only from NavigatedTo, with the trip as sender and null arguments, so a handler
        /// attached after navigation does not receive it.
        /// </summary>
        public EventHandler LoadLocation;
        public EventHandler LoadMap;
        
        private TripSummaryData _tripData;
        public TripSummaryData TripData { get { return _tripData; } set { SetField(ref _tripData, value); } }

        private bool _hasLocation;
        public bool HasLocation { get { return _hasLocation; } set { SetField(ref _hasLocation, value); } }

        private IWhiteLabelSettings _wlsvm;
        public TripDetailViewModel(IUnityContainer container, IShellViewModel shellViewModel)
            : base(container, shellViewModel)
        {
            _wlsvm = (ShellViewModel as IWhiteLabelSettings);

            // The constructor resolves its parameters from the container, so the trip can be known
            // before NavigatedTo runs.
            NavigationParameters navParams = container.Resolve<NavigationParameters>();
            if (navParams!=null)
            {
                if (navParams.Parameters.ContainsKey("Trips"))
                {
                    TripData = navParams.Parameters["Trips"] as TripSummaryData;

                    if (TripData.ignitionOffLocation!=null && TripData.ignitionOffLocation.position!=null && TripData.ignitionOnLocation!=null && TripData.ignitionOnLocation.position!=null)
                    {
                        HasLocation = true;
                    }
                }
            }
            // TripData can still be null here if the key was absent, leaving the labels to
            // NavigatedTo.
            if (TripData!=null)
            {
                // Captions are shown without counts until NavigatedTo fills them in.
                TripData.NumberOfRapidSharpTurnLabel = TranslatorManager.GetTranslationWhiteLabel((_wlsvm.WhiteLabelSettings.synevel.numberOfRapidSharpTurn)) + " : ";
                TripData.NumberOfRapidAccelerationLabel = TranslatorManager.GetTranslationWhiteLabel((_wlsvm.WhiteLabelSettings.synevel.numberOfRapidAcceleration)) + " : ";
                TripData.NumberOfRapidDecelerationLabel = TranslatorManager.GetTranslationWhiteLabel((_wlsvm.WhiteLabelSettings.synevel.numberOfRapidDeceleration)) + " : ";
            }
        }

        public void NavigatedFrom()
        {
            
        }

        /// <summary>
        /// Because the method is async void, navigation does not wait for the queries, and the
        /// labels change when they complete.
        /// </summary>
        public async void NavigatedTo(NavigationParameters navigationParameters)
        {
            if (TripData!=null)
            {
                // Set only when both positions are known, as in the branch below.
                HasLocation = TripData.ignitionOffLocation != null && TripData.ignitionOffLocation.position != null && TripData.ignitionOnLocation != null && TripData.ignitionOnLocation.position != null;
                // Raised on every visit that has both positions, so a LoadLocation handler may run
                // more than once for the same trip.
                if (HasLocation && LoadLocation!=null)
                {
                    LoadLocation.Invoke(TripData, null);
                }
            }
            else
            {
                if (navigationParameters.Parameters.ContainsKey("Trips"))
                {
                    TripData = navigationParameters.Parameters["Trips"] as TripSummaryData;

                    if (TripData.ignitionOffLocation != null && TripData.ignitionOffLocation.position != null && TripData.ignitionOnLocation != null && TripData.ignitionOnLocation.position != null)
                    {
                        HasLocation = true;
                        if (LoadLocation != null)
                        {
                            LoadLocation.Invoke(TripData, null);
                        }
                    }
                }
            }
            

            // A stored value that is not a string becomes null through the as cast.
            string _imei = ShellViewModel.GetApplicationProperty("DongleImei") as String;
            string _identityToken = ShellViewModel.GetUserToken(true);
            try
            {
                // The three queries run one after another, each with its own event type name, over
                // ignitionOnTime to ignitionOffTime cast to int. A null time throws inside the try
                // and so ends in the catch.
                List<SharpTurn> sharpTurns = await SynevelOperations.GetSharpTurnsDetails(_imei, _identityToken, "be.connectedcar.interpreter.data.drivingbehavior.SharpTurn", (int)TripData.ignitionOnTime.Value, (int)TripData.ignitionOffTime.Value);
                List<SuddenAcceleration> suddenAccelerations = await SynevelOperations.GetRapidAccelerationDetails(_imei, _identityToken, "be.connectedcar.interpreter.data.drivingbehavior.SuddenAcceleration", (int)TripData.ignitionOnTime.Value, (int)TripData.ignitionOffTime.Value);
                List<SuddenDeceleration> suddenDecelerations = await SynevelOperations.GetRapidDecelerationDetails(_imei, _identityToken, "be.connectedcar.interpreter.data.drivingbehavior.SuddenDeceleration", (int)TripData.ignitionOnTime.Value, (int)TripData.ignitionOffTime.Value);

                // Example: two sharp turns give the translated caption followed by " : 2".
                TripData.NumberOfRapidSharpTurnLabel = TranslatorManager.GetTranslationWhiteLabel((_wlsvm.WhiteLabelSettings.synevel.numberOfRapidSharpTurn)) + " : " + sharpTurns.Count();
                TripData.NumberOfRapidAccelerationLabel = TranslatorManager.GetTranslationWhiteLabel((_wlsvm.WhiteLabelSettings.synevel.numberOfRapidAcceleration)) + " : " + suddenAccelerations.Count();
                TripData.NumberOfRapidDecelerationLabel = TranslatorManager.GetTranslationWhiteLabel((_wlsvm.WhiteLabelSettings.synevel.numberOfRapidDeceleration)) + " : " + suddenDecelerations.Count();
            }
            catch (Exception)
            {
                // All three counts show a dash even if some queries succeeded, since the counts
                // are assigned only after all three return.
                TripData.NumberOfRapidSharpTurnLabel = TranslatorManager.GetTranslationWhiteLabel((_wlsvm.WhiteLabelSettings.synevel.numberOfRapidSharpTurn)) + " : -";
                TripData.NumberOfRapidAccelerationLabel = TranslatorManager.GetTranslationWhiteLabel((_wlsvm.WhiteLabelSettings.synevel.numberOfRapidAcceleration)) + " : -";
                TripData.NumberOfRapidDecelerationLabel = TranslatorManager.GetTranslationWhiteLabel((_wlsvm.WhiteLabelSettings.synevel.numberOfRapidDeceleration)) + " : -";
            }

            // Added last, so it is reached only when nothing above threw outside the try.
            navigationParameters.Parameters.Add("TripDetailShowed", true);
        }
    }
}
