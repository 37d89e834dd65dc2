/*
 * Runs a ZXing camera scanner for Code 39, QR, PDF417 and Aztec codes and sends the first decoded
 * text of each appearance to the view model's BackToPrevious. A timer re-triggers autofocus every
 * 1.5 seconds while _isAutofocus stays true. OnAppearing re-arms scanning and the one-result
 * guard, and OnDisappearing stops the camera and ends the focus timer.
 */
using System;
using System.Collections.Generic;
using DorveNo.Common.Interfaces;
using DorveNo.Common.Services;
using DorveNo.Vehicles.ViewModels;
using Xamarin.Forms;
using ZXing;

namespace DorveNo.Vehicles.Views
{
    public partial class CustomScan : ContentPage, MobileFabric.Infrastructure.Interfaces.IView
    {
        /// <summary>
        /// Returned by the autofocus timer callback; the timer keeps running while this is true,
        /// and OnDisappearing sets it false to end the timer.
        /// </summary>
        public bool _isAutofocus;

        /// <summary>
        /// Continuous scanning can report more results before navigation completes, so this flag
        /// lets only the first result through.
        /// </summary>
        private bool _resultHandled;

        public CustomScan(CustomScanViewModel viewModel)
        {
            NavigationPage.SetHasNavigationBar(this, false);
            DependencyService.Get<IGoogleAnalyticsService>().RegisterScreen("ScanVIN", typeof(CustomScan).AssemblyQualifiedName);
            ViewModel = viewModel;
            InitializeComponent();

            _isAutofocus = true;

            zxing.Options.DelayBetweenAnalyzingFrames = 250;
            zxing.Options.DelayBetweenContinuousScans = 250;
            zxing.Options.PossibleFormats = new List<BarcodeFormat>
            {
                BarcodeFormat.CODE_39,
                BarcodeFormat.QR_CODE,
                BarcodeFormat.PDF_417,
                BarcodeFormat.AZTEC
            };
            zxing.Options.UseNativeScanning = true;
            zxing.Options.TryHarder = true;
            zxing.Options.TryInverted = true;

            Device.StartTimer(new TimeSpan(0, 0, 0, 1, 500), () =>
            {
                zxing.AutoFocus();
                return _isAutofocus;
            });

            // Results are handled on the main thread, so the check and set of _resultHandled
            // happen in order for each result and BackToPrevious runs on the UI thread.
            zxing.OnScanResult += (result) =>
                Device.BeginInvokeOnMainThread(async () =>                
                {
                    if (_resultHandled)
                        return;
                    _resultHandled = true;
                    viewModel.BackToPrevious(result.Text);
                });

            if (Device.OS == TargetPlatform.iOS && DependencyService.Get<IDisplay>().isIPhoneX)
            {
                this.BackgroundColor = Color.FromHex((viewModel.ShellViewModel as IWhiteLabelSettings).WhiteLabelSettings.vehicle.scanPageMainColor);
                this.Padding = new Thickness(0, 32, 0, 20);
            }
        }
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

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Resetting the flag here lets one new result through each time the page reappears.
            _resultHandled = false;
            zxing.IsScanning = true;
        }

        protected override void OnDisappearing()
        {
            zxing.IsScanning = false;
            _isAutofocus = false;
            base.OnDisappearing();
        }

        private void ToggleTorch(object sender, EventArgs e)
        {
            zxing.IsTorchOn = !zxing.IsTorchOn;
        }
    }
}
