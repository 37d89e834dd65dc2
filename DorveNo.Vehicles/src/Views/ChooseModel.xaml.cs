/*
 * Lists vehicle models for the add-vehicle flow. Picking one hands the Model to
 * FillBrandAndModelFieldsExecute on the view model, and hardware back is routed to
 * BackChooseExecute. Selection handling is wired in OnAppearing and removed in OnDisappearing.
 */
using DorveNo.Common.Interfaces;
using DorveNo.Common.Services;
using DorveNo.DataTransferObjects.DTO;
using DorveNo.Vehicles.ViewModels;
using Xamarin.Forms;

namespace DorveNo.Vehicles.Views
{
    public partial class ChooseModel : ContentPage, MobileFabric.Infrastructure.Interfaces.IView
    {

        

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

        public ChooseModel(AddVehiclePageViewModel viewModel)
        {
            NavigationPage.SetHasNavigationBar(this, false);

            InitializeComponent();
            ViewModel = viewModel;


            // Every iOS device takes the white-label global background colour; iPhone X alone also
            // gets 32 top and 20 bottom padding.
            if (Device.OS == TargetPlatform.iOS) {
                if (DependencyService.Get<IDisplay>().isIPhoneX)
                {
                    this.Padding = new Thickness(0, 32, 0, 20);
                }

                this.BackgroundColor = Color.FromHex((viewModel.ShellViewModel as IWhiteLabelSettings).WhiteLabelSettings.@global.backgroundColor);
            }
        }

        private void listModels_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            // Clearing SelectedItem after use lets the same model be picked again; the nested
            // ItemSelected raised by that clearing carries a null item and is skipped here.
            if (((ListView)sender).SelectedItem != null)
            {
                (this.ViewModel as AddVehiclePageViewModel).FillBrandAndModelFieldsExecute(((ListView)sender).SelectedItem as Model);
                ((ListView)sender).SelectedItem = null;
            }
        }

        /// <summary>
        /// True stops the default back navigation, so BackChooseExecute decides where the user
        /// goes.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            (this.ViewModel as AddVehiclePageViewModel).BackChooseExecute();
            return true;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            var avpvm = this.ViewModel as AddVehiclePageViewModel;

            listModels.ItemSelected += listModels_ItemSelected;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            var avpvm = this.ViewModel as AddVehiclePageViewModel;
            listModels.ItemSelected -= listModels_ItemSelected;
        }
    }
}
