/*
 * Hosts the add-vehicle form, swapping a car, motorcycle or bicycle field panel and the scan or
 * VIN popups into its layout when the view model raises the matching events. Handlers are attached
 * in OnAppearing and detached in OnDisappearing, so the page reacts only while it is visible. Each
 * panel is built once and cached, with the iOS or Android variant chosen by platform. Loading one
 * vehicle type re-enables the buttons for the other two types.
 */
using System;
using System.Threading.Tasks;
using DorveNo.Common.Services;
using DorveNo.Vehicles.CustomControl;
using DorveNo.Vehicles.ViewModels;
using Xamarin.Forms;

namespace DorveNo.Vehicles.Views
{
    public partial class AddVehiclePage : ContentPage, MobileFabric.Infrastructure.Interfaces.IView
    {
        #region CustomControls
        /// <summary>
        /// Lazily created panels and popups, reused whenever the same vehicle type or popup is
        /// shown again; each vehicle type has an iOS and an Android variant.
        /// </summary>
        private MotorcycleProfileView _motorcycleView;
        private MotorcycleProfileViewDroid _motorcycleViewDroid;
        private BicycleProfileView _bicycleView;
        private BicycleProfileViewDroid _bicycleViewDroid;
        private CarProfileView _carView;
        private CarProfileViewDroid _carViewDroid;
        private PopupScan _popupScan;
        private PopupVinCode _popupVinCode;
        #endregion
        /// <summary>
        /// Wraps BindingContext, so assigning ViewModel is what binds the XAML to the view model.
        /// </summary>
        public MobileFabric.Infrastructure.Interfaces.IViewModel ViewModel
        {
            get
            {
                return (MobileFabric.Infrastructure.Interfaces.IViewModel)this.BindingContext;
            }
            set
            {
                this.BindingContext = value;
            }
        }

        public AddVehiclePage(AddVehiclePageViewModel viewModel)
        {
            NavigationPage.SetHasNavigationBar(this, false);
            DependencyService.Get<IGoogleAnalyticsService>().RegisterScreen("AddVehicle", typeof(AddVehiclePage).AssemblyQualifiedName);

            InitializeComponent();
            ViewModel = viewModel;
            // On an iPhone X under iOS the page gets 32 top and 20 bottom padding, and takes the
            // white-label background colour only when the shell view model carries global
            // white-label settings.
            if (Device.OS == TargetPlatform.iOS && DependencyService.Get<IDisplay>().isIPhoneX)
            {
                var whiteLabelGlobal = (viewModel.ShellViewModel as Common.Interfaces.IWhiteLabelSettings)?.WhiteLabelSettings?.@global;
                if (whiteLabelGlobal != null)
                    this.BackgroundColor = Color.FromHex(whiteLabelGlobal.backgroundColor);
                this.Padding = new Thickness(0, 32, 0, 20);
            }
        }

        /// <summary>
        /// The VIN popup is added only into an empty grid, so repeated events never stack a second
        /// copy; the cached instance is reused after the grid has been cleared.
        /// </summary>
        private void ViewModel_ShowVinPopupEvent(object sender, EventArgs e)
        {
            if (ShowVinPopupGrid.Children == null || ShowVinPopupGrid.Children.Count <= 0)
            {
                if (_popupVinCode == null)
                {
                    _popupVinCode = new PopupVinCode();
                }
                ShowVinPopupGrid.Children.Add(_popupVinCode);
            }
        }

        /// <summary>
        /// Same guard as the VIN popup: the scan popup goes into the grid only while the grid is
        /// empty.
        /// </summary>
        private void ViewModel_ShowScanPopupEvent(object sender, EventArgs e)
        {
            if (ShowScanPopupGrid.Children == null || ShowScanPopupGrid.Children.Count <= 0)
            {
                if (_popupScan == null)
                {
                    _popupScan = new PopupScan();
                }
                ShowScanPopupGrid.Children.Add(_popupScan);
            }
        }

        private void ViewModel_ClearPopupEvent(object sender, EventArgs e)
        {
        }

        private void ClearPopup()
        {
            if (ShowVinPopupGrid.Children != null && ShowVinPopupGrid.Children.Count > 0)
            {
                ShowVinPopupGrid.Children.Clear();
            }
        }

        private void ViewModel_LoadMotorbikeFields(object sender, EventArgs e)
        {
            // Clearing first leaves only the motorcycle panel in VehicleFields, whichever panel
            // was shown before.
            VehicleFields.Children.Clear();
            if (Device.OS == TargetPlatform.iOS)
            {
                if (_motorcycleView == null)
                {
                    _motorcycleView = new MotorcycleProfileView();
                }
                VehicleFields.Children.Add(_motorcycleView);
            }
            else
            {
                if (_motorcycleViewDroid == null)
                {
                    _motorcycleViewDroid = new MotorcycleProfileViewDroid();
                }
                VehicleFields.Children.Add(_motorcycleViewDroid);
            }
            // The motorcycle button itself is left as it is; only the car and bicycle buttons are
            // enabled.
            AddVehiclePageViewModel avpvm = this.ViewModel as AddVehiclePageViewModel;
            avpvm.CarButtonEnabled = true;
            avpvm.CycleButtonEnabled = true;
        }

        private async void ViewModel_LoadCarFields(object sender, EventArgs e)
        {
            VehicleFields.Children.Clear();
            if (Device.OS == TargetPlatform.iOS)
            {
                if (_carView == null)
                {
                    _carView = new CarProfileView();
                }
                // The panel is added after a 150 ms pause, and because this handler is async void,
                // the button enabling below also runs only after that pause.
                await Task.Delay(150);
                VehicleFields.Children.Add(_carView);
            }
            else
            {
                if (_carViewDroid == null)
                {
                    _carViewDroid = new CarProfileViewDroid();
                }
                await Task.Delay(150);
                VehicleFields.Children.Add(_carViewDroid);
            }

            AddVehiclePageViewModel avpvm = this.ViewModel as AddVehiclePageViewModel;
            avpvm.MotoButtonEnabled = true;
            avpvm.CycleButtonEnabled = true;
        }

        private void ViewModel_LoadBicycleFields(object sender, EventArgs e)
        {
            VehicleFields.Children.Clear();
            if (Device.OS == TargetPlatform.iOS)
            {
                if (_bicycleView == null)
                {
                    _bicycleView = new BicycleProfileView();
                }
                VehicleFields.Children.Add(_bicycleView);
            }
            else
            {
                if (_bicycleViewDroid == null)
                {
                    _bicycleViewDroid = new BicycleProfileViewDroid();
                }
                VehicleFields.Children.Add(_bicycleViewDroid);
            }

            AddVehiclePageViewModel avpvm = this.ViewModel as AddVehiclePageViewModel;
            avpvm.MotoButtonEnabled = true;
            avpvm.CarButtonEnabled = true;
        }

        private void ViewModel_VehicleLoaded(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Calls ClearPage on the view model before the default back handling, whose result is
        /// returned unchanged.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            (this.ViewModel as AddVehiclePageViewModel).ClearPage();
            return base.OnBackButtonPressed();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            var avpvm = this.ViewModel as AddVehiclePageViewModel;

            // Pairing these with the removals in OnDisappearing keeps one subscription per
            // appearance; without the removals, each reappearance would add another handler and
            // every event would run it once more.
            avpvm.LoadBicycleFields += ViewModel_LoadBicycleFields;
            avpvm.LoadCarFields += ViewModel_LoadCarFields;
            avpvm.LoadMotorbikeFields += ViewModel_LoadMotorbikeFields;
            avpvm.ShowScanPopupEvent += ViewModel_ShowScanPopupEvent;
            avpvm.ShowVinPopupEvent += ViewModel_ShowVinPopupEvent;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            var avpvm = this.ViewModel as AddVehiclePageViewModel;
            avpvm.LoadBicycleFields -= ViewModel_LoadBicycleFields;
            avpvm.LoadCarFields -= ViewModel_LoadCarFields;
            avpvm.LoadMotorbikeFields -= ViewModel_LoadMotorbikeFields;
            avpvm.ShowScanPopupEvent -= ViewModel_ShowScanPopupEvent;
            avpvm.ShowVinPopupEvent -= ViewModel_ShowVinPopupEvent;
        }
    }
}
