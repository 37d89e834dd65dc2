using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using DorveNo.DataTransferObjects.DTO;
using DorveNo.Common.Interfaces;
using MobileFabric.Communication.Classes;
using MobileFabric.Infrastructure.Classes;
using MobileFabric.Infrastructure.Interfaces;
using Microsoft.Practices.Unity;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using DorveNo.Vehicles.Views;
using DorveNo.Common.Classes;

namespace DorveNo.Vehicles.ViewModels
{
    /// <summary>
    /// View model for the user's vehicle list. On each visit it rebuilds MyVehicles from the
    /// profile's VehiclesList. Each vehicle gets a reference to this view model and a display
    /// string; IsSynevel is cleared when ConnectMyCar is off, and the placeholder "add" entry is
    /// removed. Type flags are then set so that VehicleDataTemplateSelector can choose the right
    /// template. The add and edit commands open AddVehiclePage with different parameters. Back goes
    /// home instead of to the previous page while the "MustUpdateVehiclesList" property is true.
    /// </summary>
    public class MyVehiclesViewModel : MyViewModel, INavigated
    {
        /// <summary>
        /// Set on the first back press and not reset in this class, so any later back press on the
        /// same instance does nothing.
        /// </summary>
        private bool _isGoingBack;
        private ObservableCollection<Vehicle> _myVehicles;
        #region Public properties

        public ObservableCollection<Vehicle> MyVehicles {
            get { return _myVehicles; }
            set { SetField(ref _myVehicles, value); }
        }

        #endregion

        #region Public commands

        public ICommand AddVehicleCommand => new Command(AddVehicleCommandExecute);

        public ICommand EditVehicleCommand => new Command<Vehicle>(EditVehicleExecute);

        public ICommand BackCommand => new Command(BackCommandExecute);

        #endregion

        #region Constructor

        public MyVehiclesViewModel(IUnityContainer container, IShellViewModel shellViewModel)
            : base(container, shellViewModel)
        {
            
        }

        #endregion

        #region Navigated

        public void NavigatedTo(NavigationParameters navigationParameters)
        {
            // Stays null when there is no profile, which leads to an empty collection below.
            List<Vehicle> _myVehiclesList = null;

            var myprofile = ShellViewModel.GetUser<LorreVikProfile>();
            if (myprofile != null)
            {
                _myVehiclesList = myprofile.VehiclesList;
            }

            // MyVehicles is cleared and replaced on every visit, so bindings always receive a
            // fresh collection.
            MyVehicles = null;

            if (_myVehiclesList == null)
            {
                MyVehicles = new ObservableCollection<Vehicle>();
            }
            else
            {
                var connectMyCar = false;

                IWhiteLabelSettings whiteLabelVehicule = ShellViewModel as IWhiteLabelSettings;
                // Without white-label settings ConnectMyCar stays false, and IsSynevel is then cleared
                // on every vehicle.
                if (whiteLabelVehicule != null && whiteLabelVehicule.WhiteLabelSettings != null && whiteLabelVehicule.WhiteLabelSettings.global != null)
                {
                    connectMyCar = whiteLabelVehicule.WhiteLabelSettings.global.options.ConnectMyCar;
                }

                foreach (var v in _myVehiclesList ?? new List<Vehicle>())
                {
                    // Each vehicle gets a back-reference to this view model.
                    v.ParentViewModel = this;
                    // With brand "A", model "B" and colour "red", the result is "A | B | red".
                    // With no colour it is "A | B". With brand or model missing it is just "red",
                    // and when the colour is also missing ModelAndColorStr is left unchanged.
                    if (v.brand != null && v.brand.description != null && v.model != null)
                    {
                        if (v.color != null)
                        {
                            v.ModelAndColorStr = v.brand.description + " | " + v.model.description + " | " + v.color;
                        }
                        else
                        {
                            v.ModelAndColorStr = v.brand.description + " | " + v.model.description;
                        }
                    }
                    else if (v.color != null)
                    {
                        v.ModelAndColorStr = v.color;
                    }

                    if (!connectMyCar)
                    {
                        v.IsSynevel = false;
                    }
                }

                // Only the first entry flagged IsAddVehicle is removed. If there is none,
                // FirstOrDefault returns null and List.Remove(null) just returns false.
                _myVehiclesList.Remove(_myVehiclesList.FirstOrDefault(x => x.IsAddVehicle));
                MyVehicles = new ObservableCollection<Vehicle>(_myVehiclesList);
            }

            // Runs after MyVehicles has been assigned on both branches, so the collection it walks
            // is never null here.
            loadVehiclesIcon();
        }

        public void NavigatedFrom()
        {
        }       

        private void loadVehiclesIcon()
        {
            // Vehicles with no vehicleTypeEntry, or with an id not listed below, get no flag and
            // fall back to the car template.
            foreach (var v in MyVehicles.Where(x => x.vehicleTypeEntry != null))
            {
                // Flags are only ever set to true here and never cleared.
                if (v.vehicleTypeEntry.id == "CAR")
                {
                    // Car icon.
                    v.IsCar = true;
                } else if (v.vehicleTypeEntry.id == "MOTORCYCLE")
                {
                    // Motorbike icon.
                    v.IsMotorbike = true;
                } else if (v.vehicleTypeEntry.id == "BIKE" || v.vehicleTypeEntry.id == "E-BIKE" || v.vehicleTypeEntry.id == "SCOOTER" || v.vehicleTypeEntry.id == "E-SCOOTER")
                {
                    // Bicycle icon.
                    v.IsBicycle = true;
                }
            }
        }
        #endregion

        #region Commands

        private void AddVehicleCommandExecute()
        {
            var navParam = new NavigationParameters();
            // AddVehiclePage is told it was opened from this list, with no vehicle to edit.
            navParam.Parameters.Add("FromMyVehicle", true);

            ShellViewModel.NavigateToPage(typeof(AddVehiclePage), false, navParam);
        }

        public void EditVehicleExecute(Vehicle v)
        {
            var navParam = new NavigationParameters();
            // The same page is reused for editing, and the selected vehicle is passed under
            // "Vehicle".
            navParam.Parameters.Add("Vehicle", v);

            ShellViewModel.NavigateToPage(typeof(AddVehiclePage), false, navParam);
        }

        /// <summary>
        /// Shortens a string with an ellipsis: "Peugeot" with numChar 4 becomes "Peug...". Strings
        /// of numChar characters or fewer are returned unchanged.
        /// </summary>
        private string CropString(string s, int numChar)
        {
            var builder = new System.Text.StringBuilder();
            if (s.Length > numChar)
            {
                s = s.Remove(numChar);
                builder.Append(s).Append("...");

                return builder.ToString();
            }

            return s;
        }

        public void BackCommandExecute()
        {
            if (_isGoingBack)
            {
                return;
            }

            _isGoingBack = true;
            if (ShellViewModel.ApplicationProperties.ContainsKey("MustUpdateVehiclesList"))
            {
                // The "as bool?" cast gives null for a missing or non-bool value, so only a stored
                // true leads home.
                var value = ShellViewModel.GetApplicationProperty("MustUpdateVehiclesList") as bool?;
                if (value != null && value == true)
                {
                    // The flag is reset before going home, so the next back from this list takes
                    // the normal path.
                    ShellViewModel.SetApplicationProperty("MustUpdateVehiclesList", false);
                    ShellViewModel.NavigateToHome();
                    return;
                }
            }

            ShellViewModel.NavigateToPrevious(false);
        }

        #endregion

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
