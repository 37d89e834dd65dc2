/*
 * Shows the user's vehicles as a full-screen Xamarin.Forms page bound to a MyVehiclesViewModel.
 * Tapping a row passes the selected Vehicle to the view model's edit action, and the back button
 * goes to its back action.
 */
using DorveNo.Common.CustomControls;
using DorveNo.Common.Services;
using DorveNo.DataTransferObjects.DTO;
using DorveNo.Vehicles.DataTemplates;
using DorveNo.Vehicles.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveNo.Vehicles.Views
{
    public partial class MyVehicles : GenericPage, MobileFabric.Infrastructure.Interfaces.IView
    {
        public MobileFabric.Infrastructure.Interfaces.IViewModel ViewModel
        {
            get { return (MobileFabric.Infrastructure.Interfaces.IViewModel)BindingContext; }
            set { BindingContext = value; }
        }

        public MyVehicles(MyVehiclesViewModel viewModel)
        {
            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);

            DependencyService.Get<IGoogleAnalyticsService>().RegisterScreen("Vehicles", typeof(MyVehicles).AssemblyQualifiedName);
            InitializeComponent();
            ViewModel = viewModel;
            // VehiclesList exists only after InitializeComponent, so this must follow it.
            VehiclesList.ItemTemplate = new VehicleDataTemplateSelector();
        }

        void VehiclesList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e == null) return;
            // Setting SelectedItem to null below raises ItemSelected again with a null item; this
            // check keeps that second event from calling edit.
            if ((sender as ListView).SelectedItem != null)
            {
                (ViewModel as MyVehiclesViewModel).EditVehicleExecute((sender as ListView).SelectedItem as Vehicle);
                (sender as ListView).SelectedItem = null;
            }
        }

        protected override bool OnBackButtonPressed()
        {
            (ViewModel as MyVehiclesViewModel).BackCommandExecute();
            // Returning true marks the back press as handled, so the page's default pop does not
            // run.
            return true;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Adding the handler here and removing it in OnDisappearing leaves one subscription
            // per visit.
            VehiclesList.ItemSelected += VehiclesList_ItemSelected;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            VehiclesList.ItemSelected -= VehiclesList_ItemSelected;
        }
    }
}
