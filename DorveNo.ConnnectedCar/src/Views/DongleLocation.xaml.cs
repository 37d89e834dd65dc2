using DorveNo.Common.CustomControls;
using DorveNo.ConnnectedCar.ViewModels;
using MobileFabric.Infrastructure.Interfaces;
using Xamarin.Forms;

namespace DorveNo.ConnnectedCar.Views
{
    /// <summary>
    /// Shows where the OBD dongle goes in the car (picture and text of the view model).
    /// </summary>
    public partial class DongleLocation : GenericPage, IView
    {
        public IViewModel ViewModel
        {
            get { return (IViewModel)BindingContext; }
            set { BindingContext = value; }
        }

        public DongleLocation(DongleLocationViewModel viewModel)
        {
            // The page has its own back button, bound to the view model.
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();
            ViewModel = viewModel;
        }
    }
}
