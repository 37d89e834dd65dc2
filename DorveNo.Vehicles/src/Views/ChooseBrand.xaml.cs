/*
 * Shows the brand list for the add-vehicle flow and passes a tapped Brand to the view model's
 * model-selection step. Hardware back is routed to the view model's back action instead of popping
 * the page. The list handler is attached only while the page is visible.
 */
using DorveNo.DataTransferObjects.DTO;
using DorveNo.Vehicles.ViewModels;
using Xamarin.Forms;
using DorveNo.Common.Services;
using DorveNo.Common.Interfaces;

namespace DorveNo.Vehicles.Views
{
    public partial class ChooseBrand : ContentPage, MobileFabric.Infrastructure.Interfaces.IView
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

        public ChooseBrand(AddVehiclePageViewModel viewModel)
        {
            NavigationPage.SetHasNavigationBar(this, false);

            InitializeComponent();
            ViewModel = viewModel;

            // On iOS every device gets the white-label global background colour, while only iPhone
            // X also gets 32 top and 20 bottom padding.
            if (Device.OS == TargetPlatform.iOS) {
                if (DependencyService.Get<IDisplay>().isIPhoneX)
                {
                    this.Padding = new Thickness(0, 32, 0, 20);
                }

                this.BackgroundColor = Color.FromHex((viewModel.ShellViewModel as IWhiteLabelSettings).WhiteLabelSettings.@global.backgroundColor);
            }
        }

        private void ListBrands_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            // Selection is reset to null after handling so that tapping the same brand again
            // raises ItemSelected; the reset itself raises the event with a null item, which this
            // check ignores.
            if(((ListView)sender).SelectedItem != null)
            {
                (this.ViewModel as AddVehiclePageViewModel).ToModelSelectionExecute(((ListView)sender).SelectedItem as Brand);
                ((ListView)sender).SelectedItem = null;
            }
        }

        /// <summary>
        /// Returning true marks the back press as handled, leaving navigation to BackChooseExecute.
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

            listBrands.ItemSelected += ListBrands_ItemSelected;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            var avpvm = this.ViewModel as AddVehiclePageViewModel;
            listBrands.ItemSelected -= ListBrands_ItemSelected;
        }
    }
}
